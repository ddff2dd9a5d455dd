namespace DorroVik.Log.Sockets
{
    /// <summary>
    /// The wiring byte of a P300's area header (0 star, otherwise delta, as the legacy meters'
    /// connection value reads).
    /// </summary>
    public enum P300WiringType
    {
        Star = 0,
        Delta = 1
    }

    /// <summary>
    /// The groups of quantities that a P300 records, as its log download lays out a record.
    /// </summary>
    public enum P300QuantityGroupType
    {
        DateTime,
        EnergyOutage,
        VoltageU,
        VoltageV,
        VoltageUP300,
        Frequency,
        RecordValidation,
        MaxMinVoltageU,
        MaxMinVoltageV,
        THDVoltage,
        HarmonicsVoltage
    }
}
