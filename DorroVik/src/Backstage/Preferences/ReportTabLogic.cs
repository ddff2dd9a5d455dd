namespace DorroVik.Backstage.Preferences
{
    /// <summary>What the report preferences set, by the voltage table chosen.</summary>
    public static class ReportTabLogic
    {
        /// <summary>
        /// How the disturbance reports take the nominal voltage (Aneel.DisturbancesNominalVoltage): picked from the
        /// low-voltage tables, typed in, or in percent of the nominal.
        /// </summary>
        public enum VoltageType
        {
            AutoSelect,
            Custom,
            Percent
        }
    }
}
