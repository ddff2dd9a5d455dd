/*
 * Chart logic that extends LineChartLogic with the blob's nominal frequency, read once in the
 * constructor from CycleObservation.GetNominalFrequency.
 */
namespace DorroVik.DataView.Charts
{
    public class CycleLogic : LineChartLogic
    {
        #region Properties
        public int NominalFrequency { get; private set; }

        #endregion

        public CycleLogic(DorroVik.Data.SuperBlob blob)
            :base(blob)
        {
            NominalFrequency = DorroVik.Data.CycleObservation.GetNominalFrequency(blob);
        }

       
    }
}
