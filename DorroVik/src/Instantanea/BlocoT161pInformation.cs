/*
 * Reads text information from the meter, chosen by StartBinding. NumSerie stores the serial
 * number, SoftwareVersion stores the firmware version prefixed with V, and any other binding does
 * nothing. The protocol must be a ModbusT161plus.
 */
using PnPAL;
using PnPAL.Register;
using DorroVik.Core;
using DorroVik.StatusServices;
using PnPAL.Protocol.Modbus;

namespace DorroVik.Instantanea
{
    public class BlocoT161pInformation : Bloco
    {
        public override void UpdateTargets(Meter equip)
        {
            if (StartBinding == "NumSerie")
            {
                var text = ((ModbusT161plus)equip.Protocol).ReadSerialNumber();
                Grandeza[0].UpdateValue(text);
            }
            else if (StartBinding == "SoftwareVersion")
            {
                var text = string.Format("V{0}", ((ModbusT161plus)equip.Protocol).ReadFirmwareVersion());
                Grandeza[0].UpdateValue(text);
            }
        }
    }
}
