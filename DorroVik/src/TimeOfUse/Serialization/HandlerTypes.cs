namespace DorroVik.TimeOfUse.Serialization
{
    /// <summary>
    /// The handler that a meter's time-of-use definition file names for its programme.
    /// </summary>
    public enum TimeOfUseHandlers
    {
        IMS,
        BRAVAZO,
        IMST500
    }

    /// <summary>
    /// The handler that a meter's time-of-use definition file names for its holidays.
    /// </summary>
    public enum HolidayHandlers
    {
        IMS,
        BRAVAZO,
        IMST500
    }
}
