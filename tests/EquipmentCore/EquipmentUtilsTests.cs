using EquipmentCore;
using Xunit;

namespace DorroVik.Tests.EquipmentCore
{
    public class EquipmentUtilsTests
    {
        [Theory]
        [InlineData(EquipmentUtils.P300, true)]
        [InlineData(EquipmentUtils.PCAP485, true)]
        [InlineData(EquipmentUtils.P300_2, false)]
        [InlineData(EquipmentUtils.T500_2, false)]
        public void IsIMSLegacy_knows_only_the_legacy_families(int family, bool legacy)
        {
            Assert.Equal(legacy, EquipmentUtils.IsIMSLegacy(family));
        }
    }
}
