using DorroVik.Firmware;
using System;
using System.IO;
using System.Security.Cryptography;
using Xunit;

namespace DorroVik.Tests.Equipment
{
    /// <summary>
    /// The file that keeps a firmware upgrade while it runs, written and read back as the upgrade
    /// windows do (Utils.SerializeXML, Utils.GetDeserializedXML); a file that is not plain text, as
    /// the product's hidden data files, is refused.
    /// </summary>
    public class FirmwareDescriptorFileTests : IDisposable
    {
        private readonly string _path = Path.GetTempFileName();

        public void Dispose()
        {
            File.Delete(_path);
        }

        [Fact]
        public void The_upgrade_descriptor_is_read_back_and_a_file_that_is_not_plain_text_is_refused()
        {
            Utils.SerializeXML(_path, typeof(FirmwareUpgradeDescriptor), new FirmwareUpgradeDescriptor() { Firmware = "1.30", EquipmentAddress = (byte)7, FileContents = new byte[] { 1, 2, 3 } });

            var fwud = (FirmwareUpgradeDescriptor)Utils.GetDeserializedXML(_path, typeof(FirmwareUpgradeDescriptor));
            Assert.Equal("1.30", fwud.Firmware);
            Assert.Equal((byte)7, fwud.EquipmentAddress);
            Assert.Equal(new byte[] { 1, 2, 3 }, fwud.FileContents);

            File.WriteAllBytes(_path, new byte[] { 0x3C, 0x8A, 0x01, 0xF3, 0x5E });
            Assert.Throws<CryptographicException>(() => Utils.GetDeserializedXML(_path, typeof(FirmwareUpgradeDescriptor)));
        }
    }
}
