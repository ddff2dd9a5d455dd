namespace PluginTheEye
{
    /// <summary>
    /// Names shared by the multiview: resource keys of its texts (read with Utils.Loc), the icons of
    /// its detached documents and the name of its refresh threads.
    /// </summary>
    public static class GlobalVariables
    {
        public const string cvLiveMeasuresGraph = "LiveMeasuresGraph";
        public const string cvInvalidConfFileError = "ERROR_UnexpectedError";
        public const string cvTabDetached = "Trending";
        public const string cvTabPhasors = "Phasors";
        public const string cvTabHarmonic = "Harmonics";
        public const string cvTabTriangle = "PowerTriangle";
        public const string cvTabDetachedContenId = @"..\..\..\img\WaveForm\16_Waveform.png";
        public const string cvStyleTabRibbon = @"..\..\..\img\Dados\16_chart_bar.png";
        public const string cvStyleTabRibbon2 = @"..\..\..\img\Instantanea\32_TrianguloPotenciaModoFase.png";
    }
}
