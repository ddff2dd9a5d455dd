// Stand-in for the Fluent.Ribbon library (not served by any registry): its XAML namespace.
[assembly: System.Windows.Markup.XmlnsDefinition("urn:fluent-ribbon", "Fluent")]
