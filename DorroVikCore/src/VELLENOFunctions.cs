namespace DorroVik.Core
{
    /// <summary>
    /// Device functions of the VELLENO meters that are driven through registers.
    /// </summary>
    public abstract class VELLENOFunctions
    {
        /// <summary>
        /// Register that puts the meter in gauging (calibration) mode.
        /// </summary>
        protected const string IN_AFER = "HabAfericao";

        protected VELLENOFunctions(Meter equip)
        {
            this.Equipment = equip;
        }

        public Meter Equipment { get; private set; }

        public abstract bool InGauging { get; set; }
    }
}
