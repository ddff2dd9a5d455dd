namespace DorroVik.tools.tou
{
    /// <summary>
    /// Why TimeOfUseUI.SaveToEquip refused or failed to write a programme.
    /// </summary>
    public enum HorosazonalErrors
    {
        DaysOverlapError,
        RateNameExceeded,
        SeasonFieldNotSet,
        ErrorOnSettingToEquip
    }
}
