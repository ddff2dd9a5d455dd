/*
 * Holds the result of identifying a device: its equipment descriptor, its serial number as text
 * and an optional argument array, all set once by the constructor.
 */
using DorroVik.DefEquipamentos;

namespace PnPAL.Protocol
{
    public class EquipmentIdentification
    {
        public EquipInfoBase EquipInfoBase { get; private set; }

        public string SerialNumber { get; private set; }

        public object[] Arguments { get; private set; }

        public EquipmentIdentification(EquipInfoBase eqInfo, string sn, object[] args = null)
        {
            this.EquipInfoBase = eqInfo;
            this.SerialNumber = sn;
            this.Arguments = args;
        }
    }
}
