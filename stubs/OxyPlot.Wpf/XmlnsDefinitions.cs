// Stand-in for OxyPlot.Wpf (not served; OxyPlot.Core is the real package): its XAML namespace.
[assembly: System.Windows.Markup.XmlnsDefinition("http://oxyplot.org/wpf", "OxyPlot.Wpf")]
