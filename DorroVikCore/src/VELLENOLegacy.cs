using PnPAL;

namespace DorroVik.Core
{
    public class VELLENOLegacy : VELLENOFunctions
    {


        public VELLENOLegacy(Meter equip) : base(equip)
        {
        }

        /// <summary>
        /// The getter reads IN_AFER and reports true only if it holds the true value; any
        /// exception gives false.
        /// </summary>
        public override bool InGauging
        {
            get
            {
                try
                {
                    return Equals(Equipment.Registers[IN_AFER].Value, DataConversionHub.BoolToHex(true));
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
