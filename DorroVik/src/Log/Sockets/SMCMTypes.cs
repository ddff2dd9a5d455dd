namespace DorroVik.Log.Sockets
{
    /// <summary>
    /// The wiring byte of an SMCM's area header (0 wye, otherwise delta, as the legacy meters'
    /// connection value reads).
    /// </summary>
    public enum SMCMWiringType
    {
        Wye = 0,
        Delta = 1
    }

    /// <summary>
    /// The groups of quantities that an SMCM records, as its log download lays out a record.
    /// </summary>
    public enum SMCMQuantityGroupType
    {
        DateTime,
        EnergyOutage,
        VoltageU,
        VoltageV,
        Frequency,
        RecordValidation,
        MaxMinVoltageU,
        MaxMinVoltageV,
        Current,
        MaxMinCurrent,
        PowerFactor,
        MaxMinPowerFactor,
        Power,
        Energy,
        THDVoltage,
        THDCurrent,
        HarmonicsVoltage,
        HarmonicsCurrent
    }
}
