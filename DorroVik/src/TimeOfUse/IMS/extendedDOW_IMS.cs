namespace DorroVik.TimeOfUse.IMS
{
    /// <summary>
    /// The days of the IMS meters' range day mask; each value is the bit of its day.
    /// </summary>
    public enum extendedDOW_IMS
    {
        Sunday,
        Monday,
        Tuesday,
        Wednesday,
        Thursday,
        Friday,
        Saturday,
        Holiday
    }
}
