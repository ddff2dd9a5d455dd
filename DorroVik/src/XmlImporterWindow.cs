using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using DorroVik.DataView.Reports;

namespace DorroVik
{
    /// <summary>
    /// Asks what a power-quality XML file to import holds: its document (PQV, PQI or PQE), the connection of the
    /// measured circuit and its nominal voltage (Udin). Confirming raises FileOpenerChanged with the three.
    /// </summary>
    public class XmlImporterWindow : Window
    {
        public delegate void FileOpenerChangedHandler(XMLFileType fileType, ConnectionType connectionType, float udin);

        public event FileOpenerChangedHandler FileOpenerChanged;

        private readonly ComboBox cbxFileType = new ComboBox { ItemsSource = new[] { XMLFileType.PQV, XMLFileType.PQI, XMLFileType.PQE }, SelectedIndex = 0, Margin = new Thickness(4) };
        private readonly ComboBox cbxConnection = new ComboBox { ItemsSource = new[] { ConnectionType.Wye, ConnectionType.Delta }, SelectedIndex = 0, Margin = new Thickness(4) };
        private readonly TextBox txtUdin = new TextBox { Text = "220", Margin = new Thickness(4), MinWidth = 200 };

        public XmlImporterWindow()
        {
            Title = Utils.StringLocalizavel("BACKSTAGE_AbrirXmlUfu");
            SizeToContent = SizeToContent.WidthAndHeight;
            ResizeMode = ResizeMode.NoResize;
            WindowStartupLocation = WindowStartupLocation.CenterOwner;
            Owner = Application.Current.MainWindow;
            var ok = new Button { Content = Utils.StringLocalizavel("BUTTON_OK"), IsDefault = true, Margin = new Thickness(4) };
            ok.Click += delegate
            {
                float udin;
                if (!float.TryParse(txtUdin.Text, NumberStyles.Float, CultureInfo.CurrentCulture, out udin) || udin <= 0)
                    return;
                DialogResult = true;
                FileOpenerChanged?.Invoke((XMLFileType)cbxFileType.SelectedItem, (ConnectionType)cbxConnection.SelectedItem, udin);
            };
            var panel = new StackPanel { Margin = new Thickness(8) };
            panel.Children.Add(cbxFileType);
            panel.Children.Add(cbxConnection);
            panel.Children.Add(new TextBlock { Text = "Udin (V)" });
            panel.Children.Add(txtUdin);
            panel.Children.Add(ok);
            Content = panel;
        }
    }
}
