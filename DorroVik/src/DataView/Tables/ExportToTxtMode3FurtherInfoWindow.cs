using System.Windows;
using System.Windows.Controls;
using DorroVik.Properties;

namespace DorroVik.DataView.Tables
{
    /// <summary>
    /// Pede o nome da empresa e a identificação que o cabeçalho do formato 3 de exportação escreve,
    /// e os guarda nas preferências. IsValid só quando confirmado com os dois preenchidos.
    /// </summary>
    public class ExportToTxtMode3FurtherInfoWindow : Window
    {
        private readonly TextBox _companyName = new TextBox { Margin = new Thickness(0, 0, 0, 8) };
        private readonly TextBox _identification = new TextBox { Margin = new Thickness(0, 0, 0, 8) };

        public bool IsValid { get; private set; }

        public ExportToTxtMode3FurtherInfoWindow()
        {
            Title = Utils.StringLocalizavel("EXPORTAR_TabelaTXT");
            SizeToContent = SizeToContent.WidthAndHeight;
            WindowStartupLocation = WindowStartupLocation.CenterOwner;
            ResizeMode = ResizeMode.NoResize;

            _companyName.Text = Settings.Default.TxtExport3CompanyName;
            _identification.Text = Settings.Default.TxtExport3Identification;

            var ok = new Button { Content = "OK", IsDefault = true, Width = 80, Margin = new Thickness(0, 0, 8, 0) };
            var cancel = new Button { Content = Utils.StringLocalizavel("BUTTON_Cancelar"), IsCancel = true, Width = 80 };
            ok.Click += (s, e) =>
            {
                IsValid = !string.IsNullOrWhiteSpace(_companyName.Text) && !string.IsNullOrWhiteSpace(_identification.Text);
                if (IsValid)
                {
                    Settings.Default.TxtExport3CompanyName = _companyName.Text;
                    Settings.Default.TxtExport3Identification = _identification.Text;
                    Settings.Default.Save();
                }
                Close();
            };

            var buttons = new StackPanel { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Right };
            buttons.Children.Add(ok);
            buttons.Children.Add(cancel);

            var panel = new StackPanel { Margin = new Thickness(12), Width = 320 };
            panel.Children.Add(new TextBlock { Text = "NOME DA EMPRESA" });
            panel.Children.Add(_companyName);
            panel.Children.Add(new TextBlock { Text = "IDENTIFICAÇÃO" });
            panel.Children.Add(_identification);
            panel.Children.Add(buttons);
            Content = panel;
        }
    }
}
