
/*
 * Plain settings holder for a harmonics report. It holds an AvaliablePhase value per phase, the
 * nominal voltage reference, an all-records flag, a record quantity and a histogram step count.
 */
namespace DorroVik.DataView.Reports
{
    public class ANEELHarmonicsSettings
    {
        public AvaliablePhase PhaseA { get; set; }
        public AvaliablePhase PhaseB { get; set; }
        public AvaliablePhase PhaseC { get; set; }
        public VoltageReference NominalVoltage { get; set; }
        public bool AllRecords { get; set; }
        public int QuantityOfRecords { get; set; }
        public int HistogramSteps { get; set; }
    }
}
