using PnPAL;

namespace DorroVik.Core
{
    public class VELLENOLegacy : VELLENOFunctions
    {


        public VELLENOLegacy(Meter equip) : base(equip)
        {
        }

        /// <summary>
        /// The getter writes true to IN_AFER and reports true only if that write succeeds; any
        /// exception gives false, so reading it has a side effect on the device.
        /// </summary>
        public override bool InGauging
        {
            get
            {
                try
                {
                    Equipment.Registers[IN_AFER].Value = DataConversionHub.BoolToHex(true);
                    return true;
                }
                catch
                {
                    return false;
                }

            }
            set
            {
                // Write failures are swallowed, so the caller gets no signal that the mode did not
                // change.
                try { Equipment.Registers[IN_AFER].Value = DataConversionHub.BoolToHex(value); } catch { }
            }
        }
    }
}
