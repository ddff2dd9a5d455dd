namespace PnPAL.Register
{
    /// <summary>
    /// Only Common is pinned to 0, and the others follow by position (1 to 4). Inserting a member
    /// renumbers everything after it.
    /// </summary>
    public enum OptisenseRegisterType
    {
        /// <summary> Regular EXCM Parameter </summary>
        Common = 0,
        /// <summary> Analog Input </summary>
        AnalogInput,
        /// <summary> Physical Input Configuration </summary>
        Config,
        /// <summary> File Parameter </summary>
        File,
        /// <summary> Scale Factor </summary>
        ScaleFactor,
    }

    /// <summary>
    /// None is 0 and is therefore the default value.
    /// </summary>
    public enum OptisenseParsingMode
    {
        None,
        Temperature,
        Date,
        IPParsing,
        IPParsingMode,
        DataValue,
        ValueFromSummary,
        ParseAnalogValue,
        ParseIntValue,
        ParseEnumValue,
        ParseFloatValue,
        ParseBooleanValue,
        AdFakeOn,
        AdFakeOff
    }
}
