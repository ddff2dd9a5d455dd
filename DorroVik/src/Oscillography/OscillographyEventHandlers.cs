namespace DorroVik.Oscillography
{
    // The delegates of OscillographyTab's Closed and ChartInitialized events, in the pattern of the other tabs.
    public delegate void OscillographyLogicEventHandler(object sender, OscillographyLogicEventArgs e);
    public delegate void OscillographyChartEventHandler(object sender, OscillographyChartEventArgs e);
}
