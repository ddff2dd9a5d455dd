namespace DorroVik.Themes
{
    /// <summary>Handler of ThemeLoader.ThemeChanged.</summary>
    public delegate void ThemeChangedEventHandler(object sender, ThemeChangedEventArgs e);
}
