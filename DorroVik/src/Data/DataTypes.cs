/*
 * Shared data enums and contracts: group prefixes numbered 0 to 20, a flag for observations
 * holding an invalid register, a SuperBlob holder, and record validity codes.
 */
using DorroVik.Core;

namespace DorroVik.Data
{
    public enum GroupPrefix
    {
        MainMeasurePrefix,
        EnergyPrefix,
        LogEnergyPrefix,
        InrushPrefix,
        DemandPrefix,
        StatisticMeasurePrefix,
        DisturbancesPrefix,
        HarmonicsPrefix,
        FlickerPrefix,
        FlickerStatPrefix,
        HarmonicsStatisticsPrefix,
        InternalValuesPrefix,
        InterharmonicsPrefix,
        UnbalancePrefix,
        UnbalanceStatPrefix,
        InterharmonicsStatPrefix,
        MsvPrefix,
        MsvStatPrefix,
        RVCPrefix,
        FrequencyPrefix,
        IOPrefix
    }

    public interface ISplittableObservation
    {
        bool HasInvalidRegister { get; set; }
    }

    public interface IDataSource
    {
        SuperBlob DataSource { get; set; }
    }

    internal enum ValidRecord
    {
        /// <summary>
        /// Start and end markers sit at 0x1000000 and 0x2000000, and each Invalid variant adds 1,
        /// so InvalidStart = 0x1000001, in the same way that Valid is 0 and Invalid is 1.
        /// </summary>
        Valid = 0,
        Invalid = 1,
        InvalidPhaseA = 2,
        InvalidPhaseB = 3,
        InvalidPhaseC = 4,
        ValidStart = 0x1000000,
        InvalidStart = 0x1000001,
        ValidEnd = 0x2000000,
        InvalidEnd = 0x2000001
    }
}
