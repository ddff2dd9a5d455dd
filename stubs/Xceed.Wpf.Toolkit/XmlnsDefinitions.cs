// Stand-in for the Xceed Extended WPF Toolkit (not served by any registry): its XAML namespace.
[assembly: System.Windows.Markup.XmlnsDefinition("http://schemas.xceed.com/wpf/xaml/toolkit", "Xceed.Wpf.Toolkit")]
