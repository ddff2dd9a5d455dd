using System.Windows;
using System.Windows.Controls;

namespace DorroVik
{
    /// <summary>
    /// Asks for the station name that a COMTRADE export writes in its configuration file. IsValid tells that the
    /// user confirmed a name.
    /// </summary>
    public class ComtradeInfo : Window
    {
        private readonly TextBox txtStationName = new TextBox { Margin = new Thickness(4), MinWidth = 240 };

        public ComtradeInfo()
        {
            Title = Utils.StringLocalizavel("COMTRADE_StationName");
            SizeToContent = SizeToContent.WidthAndHeight;
            ResizeMode = ResizeMode.NoResize;
            WindowStartupLocation = WindowStartupLocation.CenterOwner;
            Owner = Application.Current.MainWindow;
            var ok = new Button { Content = Utils.StringLocalizavel("BUTTON_OK"), IsDefault = true, Margin = new Thickness(4) };
            ok.Click += delegate
            {
                IsValid = StationName.Length > 0;
                if (IsValid)
                    DialogResult = true;
            };
            var panel = new StackPanel { Margin = new Thickness(8) };
            panel.Children.Add(new TextBlock { Text = Utils.StringLocalizavel("COMTRADE_StationName") });
            panel.Children.Add(txtStationName);
            panel.Children.Add(ok);
            Content = panel;
        }

        public bool IsValid { get; private set; }

        public string StationName
        {
            get { return txtStationName.Text.Trim(); }
        }
    }
}
