namespace DorroVik.TimeOfUse
{
    /// <summary>
    /// The days a day definition applies on: the week's days with DayOfWeek's numbers, then the
    /// holidays and the second kind of alternative day. Each value is a bit of a day mask.
    /// </summary>
    public enum ExtendedDayOfWeek
    {
        Sunday,
        Monday,
        Tuesday,
        Wednesday,
        Thursday,
        Friday,
        Saturday,
        Holiday,
        Holiday2
    }

    /// <summary>
    /// A holiday proper, or a day of the other kind (a day without distinction).
    /// </summary>
    public enum HolidayType
    {
        Holiday,
        Other
    }

    /// <summary>
    /// How a range's rate is priced: as first read, normal (peak), off-peak, or drawn by the user.
    /// </summary>
    public enum DayDefinitionType
    {
        Original,
        Normal,
        ForaPonta,
        byCRP
    }
}
