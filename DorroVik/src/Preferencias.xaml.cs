using Microsoft.Win32;
using DorroVik.StatusServices;
using DorroVik.Themes;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using IntegerUpDown = Xceed.Wpf.Toolkit.IntegerUpDown;

namespace DorroVik
{
    public partial class Preferencias : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// Stays false while the constructor loads values into controls, so change handlers that go
        /// through HabilitarAplicar leave Apply disabled until the user edits something.
        /// </summary>
        public bool _hasInitialized = false;
        /// <summary>
        /// Set only by user edits to the regional controls, so AtualizarIdioma runs, and shows its
        /// restart notice, only when the language was actually touched.
        /// </summary>
        public bool _hasLanguageChanged = false;
        /// <summary>
        /// Watermark value as of opening or the last Apply/OK; the Closing handler restores it if
        /// the dialog ends without DialogResult true.
        /// </summary>
        private bool _savedUseWatermark;
        public enum PrefTabs : int
        {
            TabTOU = 0
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private List<ComboBoxItem> _chartsItems;
        /// <summary>
        /// Replacing the list raises PropertyChanged so bindings pick up the new list; adding to or
        /// removing from the existing list raises nothing.
        /// </summary>
        public List<ComboBoxItem> ChartsItems
        {
            get
            {
                return _chartsItems;
            }
            set
            {
                _chartsItems = value;

                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs("ChartsItems"));
                }
            }
        }

        [System.Reflection.Obfuscation(Feature = "renaming")]
        public bool CanShowUpdates
        {
            // Casts the application's main window with "as" and dereferences it, so this getter
            // needs Application.Current.MainWindow to be a MainWindow.
            get { return (Application.Current.MainWindow as MainWindow).Theme.CheckForUpdates; }
        }

        public Preferencias()
        {
            // Removing before adding keeps Preferencias_KeyDown attached exactly once.
            KeyDown -= Preferencias_KeyDown;
            KeyDown += Preferencias_KeyDown;
            InitializeComponent();
            CarregarProjeto();
            CarregarExportarCSV();
            CarregarFormatacao();
            CarregarDownloadPrefs();
            // Runs after the CSV loader because checking btnSeparadorCSVVirg or
            // btnSeparadorDecVirg there fires handlers that enable Apply without checking
            // _hasInitialized.
            DesabilitarBotao(btnAplicar);
            CarregarIdioma();
            CarregarBLB();
            CarregarConfigGraficos();
            LoadReportSettings();
            // Restores the tab that was selected when preferences were last applied; LastPrefTab
            // is written in AtualizarTodasAsPreferencias.
            tabPreferencias.SelectedIndex = Properties.Settings.Default.LastPrefTab;
            _hasInitialized = true;
            // The watermark box stores its setting on each toggle, so a cancel (button, Escape or
            // title bar) puts back the value last confirmed.
            _savedUseWatermark = Properties.Settings.Default.UseWatermark;
            Closing += (s, e) => { if (DialogResult != true) Properties.Settings.Default.UseWatermark = _savedUseWatermark; };
        }

        private void Preferencias_KeyDown(object sender, KeyEventArgs e)
        {
            // Escape follows the same path as the Cancel button, so the Closing handler restores
            // the watermark setting.
            if (e.Key == Key.Escape)
            {
                ButtonCancelar_Click(sender, new RoutedEventArgs());
            }
            if (e.Key == Key.Return || e.Key == Key.Return)
            {
                // Enter follows the OK path, including the no-option-selected check that can keep
                // the window open.
                ButtonOK_Click(sender, new RoutedEventArgs());
            }
        }

        private void HabilitarAplicar(object sender, RoutedEventArgs e)
        {
            if (_hasInitialized)
            {
                HabilitarBotao(btnAplicar);
            }
        }

        /// <summary>
        /// Called by the language controls; it also marks the language as changed, but only after
        /// initialization, just like the Apply button.
        /// </summary>
        private void HabilitarAplicarRegional(object sender, RoutedEventArgs e)
        {
            HabilitarAplicar(sender, e);
            if (_hasInitialized)
            {
                _hasLanguageChanged = true;
            }
        }

        private void HabilitarBotao(Button btn)
        {
            btn.IsEnabled = true;
        }

        private void DesabilitarBotao(Button btn)
        {
            btn.IsEnabled = false;
        }

        private void AtualizarTodasAsPreferencias()
        {
            // Each Atualizar* step only assigns to Properties.Settings.Default; the single Save at
            // the end persists them all together.
            AtualizarExportarCSV();
            AtualizarFormatacaoDados();
            AtualizarProjeto();
            proxySettings.Save();
            projectSettings.Submit();
            AtualizarDownloadPrefs();
            if (_hasLanguageChanged)
            {
                AtualizarIdioma();
                // Reset so a later Apply or OK does not reapply the culture or show the restart
                // notice again.
                _hasLanguageChanged = false;
            }
            AtualizarBLB();
            AtualizarConfigGraficos();
            RefreshReportSettings();
            Properties.Settings.Default.LastPrefTab = tabPreferencias.SelectedIndex;
            // After Apply the current watermark value counts as confirmed, so a later cancel keeps
            // it instead of restoring the value from when the window opened.
            _savedUseWatermark = Properties.Settings.Default.UseWatermark;
            Properties.Settings.Default.Save();
        }

        private void CarregarBLB()
        {
            chxAbrirGraficoLinha.IsChecked = Properties.Settings.Default.OpenChart;
            chxAbrirTabela.IsChecked = Properties.Settings.Default.OpenTable;
            chxAbrirRelatorioAneel.IsChecked = Properties.Settings.Default.OpenReport;
            cbxTipoReport.SelectedIndex = Properties.Settings.Default.TipoRelatorio;
            cbxTipoGrafico.SelectedIndex = Properties.Settings.Default.TipoGrafico;
            cbxTipoTabela.SelectedIndex = Properties.Settings.Default.TipoTabela;
        }

        private void AtualizarBLB()
        {
            Properties.Settings.Default.TipoRelatorio = cbxTipoReport.SelectedIndex;
            Properties.Settings.Default.TipoGrafico = cbxTipoGrafico.SelectedIndex;
            Properties.Settings.Default.TipoTabela = cbxTipoTabela.SelectedIndex;
            // IsChecked.Value throws if a checkbox is in the indeterminate (null) state.
            Properties.Settings.Default.OpenTable = chxAbrirTabela.IsChecked.Value;
            Properties.Settings.Default.OpenChart = chxAbrirGraficoLinha.IsChecked.Value;
            Properties.Settings.Default.OpenReport = chxAbrirRelatorioAneel.IsChecked.Value;
        }

        private void CarregarDownloadPrefs()
        {
            chxDownloadCompatibilityMode.IsChecked = Properties.Settings.Default.DownloadCompatibilityMode;
        }

        private void AtualizarDownloadPrefs()
        {
            Properties.Settings.Default.DownloadCompatibilityMode = chxDownloadCompatibilityMode.IsChecked.Value;
        }

        private void CarregarProjeto()
        {
            cbxUpdateFrequency.SelectedIndex = Properties.Settings.Default.FrequencyUpdate;
        }

        private void AtualizarProjeto()
        {
            Properties.Settings.Default.FrequencyUpdate = cbxUpdateFrequency.SelectedIndex;
        }


        private void CarregarExportarCSV()
        {
            switch (Properties.Settings.Default.CSVSeparador)
            {
                // Stored values map to buttons: ',' and ';' and '|' are literal characters, while
                // the letters 'e' and 't' select btnSeparadorCSVEspaco and btnSeparadorCSVTab. An
                // unknown value leaves every separator button unchecked.
                case ',':
                    btnSeparadorCSVVirg.IsChecked = true;
                    break;
                case 'e':
                    btnSeparadorCSVEspaco.IsChecked = true;
                    break;
                case 't':
                    btnSeparadorCSVTab.IsChecked = true;
                    break;
                case '|':
                    btnSeparadorCSVPipe.IsChecked = true;
                    break;
                case ';':
                    btnSeparadorCSVPeV.IsChecked = true;
                    break;
            }

            switch (Properties.Settings.Default.CSVDecimal)
            {
                case ',':
                    btnSeparadorDecVirg.IsChecked = true;
                    break;
                case '.':
                    btnSeparadorDecPonto.IsChecked = true;
                    break;
            }

            // Each comma button's IsEnabled is computed by RadioButtonConverter from the other
            // comma button's IsChecked; together with the Checked handlers below, this keeps comma
            // from being both the field separator and the decimal mark.
            BindingOperations.SetBinding(btnSeparadorCSVVirg, RadioButton.IsEnabledProperty, new Binding()
            {
                Source = btnSeparadorDecVirg,
                Path = new PropertyPath("IsChecked"),
                Mode = BindingMode.OneWay,
                Converter = new RadioButtonConverter()
            });
            BindingOperations.SetBinding(btnSeparadorDecVirg, RadioButton.IsEnabledProperty,
            new Binding()
            {
                Source = btnSeparadorCSVVirg,
                Path = new PropertyPath("IsChecked"),
                Mode = BindingMode.OneWay,
                Converter = new RadioButtonConverter()
            });

            chxInsertTableHeader.IsChecked = Properties.Settings.Default.CSVInsertHeader;
        }

        private void AtualizarExportarCSV()
        {

            // If no separator button is checked, the stored separator keeps its old value; the
            // same holds for the decimal mark below.
            if (btnSeparadorCSVVirg.IsChecked == true) { Properties.Settings.Default.CSVSeparador = ','; }
            if (btnSeparadorCSVPeV.IsChecked == true) { Properties.Settings.Default.CSVSeparador = ';'; }
            if (btnSeparadorCSVEspaco.IsChecked == true) { Properties.Settings.Default.CSVSeparador = 'e'; }
            if (btnSeparadorCSVTab.IsChecked == true) { Properties.Settings.Default.CSVSeparador = 't'; }
            if (btnSeparadorCSVPipe.IsChecked == true) { Properties.Settings.Default.CSVSeparador = '|'; }

            if (btnSeparadorDecPonto.IsChecked == true) { Properties.Settings.Default.CSVDecimal = '.'; }
            if (btnSeparadorDecVirg.IsChecked == true) { Properties.Settings.Default.CSVDecimal = ','; }

            // The cast throws when the checkbox is indeterminate.
            Properties.Settings.Default.CSVInsertHeader = (bool)chxInsertTableHeader.IsChecked ? true : false;
        }

        #region delimitador / decimal a usar

        private void btnSeparadorCSVVirg_Checked(object sender, RoutedEventArgs e)
        {
            HabilitarBotao(btnAplicar);
            // Choosing comma as field separator while comma is the decimal mark moves the decimal
            // mark to the point button. For example, decimal ',' plus a click on the CSV comma
            // button ends with separator ',' and decimal '.'.
            if (btnSeparadorDecVirg.IsChecked == true)
            {
                btnSeparadorDecPonto.IsChecked = true;
            }
        }

        private void btnSeparadorDecVirg_Checked(object sender, RoutedEventArgs e)
        {
            HabilitarBotao(btnAplicar);
            // The reverse case: choosing comma as the decimal mark while comma is the field
            // separator moves the separator to semicolon.
            if (btnSeparadorCSVVirg.IsChecked == true)
            {
                btnSeparadorCSVPeV.IsChecked = true;
            }
        }

        #region config. Graficos
        private void AtualizarConfigGraficos()
        {
            // An empty spinner is stored as 0 harmonics.
            Properties.Settings.Default.NumHarmonicos = (spnHarmonicos.Value ?? 0);
        }

        private void CarregarConfigGraficos()
        {
            spnHarmonicos.Value = (Properties.Settings.Default.NumHarmonicos);

            // HarmonicType 0 checks the value button and 1 checks the average button; any other
            // value leaves both unchecked.
            switch (Properties.Settings.Default.HarmonicType)
            {
                case 0:
                    btnHarmonicsVal.IsChecked = true;
                    break;
                case 1:
                    btnHarmonicsAvg.IsChecked = true;
                    break;
            }
        }

        private void btnHarmonics_Checked(object sender, RoutedEventArgs e)
        {
            // Writes HarmonicType immediately when the radio button is checked, not during
            // AtualizarTodasAsPreferencias. The Closing handler does not restore it.
            if (sender.Equals(btnHarmonicsVal))
            {
                Properties.Settings.Default.HarmonicType = 0;
            }
            else if (sender.Equals(btnHarmonicsAvg))
            {
                Properties.Settings.Default.HarmonicType = 1;
            }
        }

        #endregion
        #endregion

        #region formatacao de dados

        private void CarregarFormatacao()
        {
            chkUnlimited.IsChecked = Properties.Settings.Default.CasasIlimitadas;
            spnNumCasasDecimais.Value = Properties.Settings.Default.NumCasasDecimais;

            // The decimal-places spinner's IsEnabled is computed by RadioButtonConverter from the
            // unlimited checkbox's IsChecked.
            BindingOperations.SetBinding(spnNumCasasDecimais, IntegerUpDown.IsEnabledProperty,
            new Binding() { Source = chkUnlimited, Path = new PropertyPath("IsChecked"), Mode = BindingMode.OneWay, Converter = new RadioButtonConverter() });
        }

        private void AtualizarFormatacaoDados()
        {
            // Null checkbox state counts as not unlimited, and an empty spinner counts as 0
            // places.
            Properties.Settings.Default.CasasIlimitadas = (chkUnlimited.IsChecked ?? false);
            Properties.Settings.Default.NumCasasDecimais = (spnNumCasasDecimais.Value ?? 0);
        }

        #endregion

        #region idioma

        private void CarregarIdioma()
        {
            // Maps the stored culture name to a list position. For example, "pt-BR" gives 0,
            // "es-ES" gives 1, and any other name, including an empty one, gives 2.
            cbxPrefIdioma.SelectedIndex = Properties.Settings.Default.Idioma == "pt-BR" ? 0
                                        : Properties.Settings.Default.Idioma == "es-ES" ? 1
                                        : 2;
        }

        private void AtualizarIdioma()
        {
            var lang = cbxPrefIdioma.SelectedItem as ComboBoxItem;

            try
            {
                // Resolves the culture from the selected item's Tag before anything is stored, so
                // a failure here jumps straight to the catch.
                var cultura = ThemeLoader.GetThemeLanguage(lang.Tag as string);

                if (Properties.Settings.Default.Idioma != (cbxPrefIdioma.SelectedItem as ComboBoxItem).Tag)
                {
                    Properties.Settings.Default.Idioma = lang.Tag as string;
                    // Switches the dispatcher thread's culture and UI culture, then relocalizes
                    // through Utils.Localizar, but only when the Tag differs from the stored name.
                    Dispatcher.Thread.CurrentCulture = cultura;
                    Dispatcher.Thread.CurrentUICulture = cultura;
                    Utils.Localizar(cultura);
                }
            }
            catch
            {
                // Even when the culture cannot be resolved or applied, the chosen Tag is still
                // stored.
                Properties.Settings.Default.Idioma = lang.Tag as string;
            }

            // Shown on every language update, whether or not the culture was applied in place.
            Utils.ShowInfo("PREF_MudancaIdiomaPrecisaReiniciar");
        }

        #endregion

        #region report header logo image 
        /// <summary>
        /// Built-in header image used whenever no custom path is set or the custom image cannot be
        /// loaded.
        /// </summary>
        const string PNGformat = "pack://application:,,,/img/theme/watermark.png";
        private void LoadReportSettings()
        {
            chkWatermark.IsChecked = Properties.Settings.Default.UseWatermark;

            // Any other stored value is treated as a custom file path saved with doubled
            // backslashes.
            if (Properties.Settings.Default.ReportImageHeader != PNGformat)
            {
                var originalString = Properties.Settings.Default.ReportImageHeader;
                // Undoes the doubling for display. For example, a stored C:\\img\\logo.png shows
                // as C:\img\logo.png.
                txtReportImageHeader.Text = originalString.Replace(@"\\", @"\");
                try
                {
                    // The preview is built from the stored string itself; if it fails to load, the
                    // window falls back to the built-in image state.
                    var bitmap = new BitmapImage(new Uri(Properties.Settings.Default.ReportImageHeader, UriKind.Absolute));
                    imgReportImageHeader.Source = bitmap;
                }
                catch
                {
                    chkWatermarkIms.IsChecked = true;
                    txtReportImageHeader.Text = "";
                }
            }
            else
            {
                chkWatermarkIms.IsChecked = true;
                txtReportImageHeader.Text = "";
            }
        }
        private void RefreshReportSettings()
        {
            // An empty path box means the built-in image. Otherwise each backslash is doubled
            // before storing, the reverse of the step in LoadReportSettings.
            if (!string.IsNullOrEmpty(txtReportImageHeader.Text))
            {
                var originalString = txtReportImageHeader.Text;
                Properties.Settings.Default.ReportImageHeader = originalString.Replace(@"\", @"\\");
            }
            else
            {
                Properties.Settings.Default.ReportImageHeader = PNGformat;
            }
            try
            {
                // The bitmap is built only to test that the stored value loads; on failure the
                // controls and the setting revert to the built-in image.
                var bitmap = new BitmapImage(new Uri(Properties.Settings.Default.ReportImageHeader, UriKind.Absolute));
            }
            catch
            {
                chkWatermarkIms.IsChecked = true;
                txtReportImageHeader.Text = "";
                Properties.Settings.Default.ReportImageHeader = PNGformat;
            }

        }

        private void btnOpenImage_Click(object sender, RoutedEventArgs e)
        {
            var diag = new PowerOpenDialog(PowerOpenDialog.TipoArquivo.PNG, Utils.StringLocalizavel("BACKSTAGE_Abrir"), false);
            if (diag.Execute == true)
            {
                try
                {
                    // A missing file throws NotSupportedException so it reaches the same warning
                    // as an image format the BitmapImage constructor rejects. Other exception
                    // types are not caught here.
                    if (File.Exists(diag.FileName))
                    {
                        var bitmap = new BitmapImage(new Uri(diag.FileName, UriKind.Absolute));
                        imgReportImageHeader.Source = bitmap;
                        txtReportImageHeader.Text = diag.FileName; // Must be after bitmap declaration
                    }
                    else
                    {
                        throw new NotSupportedException();
                    }
                }
                catch (NotSupportedException)
                {
                    txtReportImageHeader.Text = string.Empty;
                    StatusHandler.Default.Status = new WarningStatus
                    {
                        Title = "WARNING_ImageFormatException",
                        Description = "WARNING_ImageFormatException_DESCRIPTION"
                    };
                }
            }
        }
        #endregion
        #region Menu "gerenciar caixa"
		   
		private bool NotSelectedOption()
		{
			// Returns true, after showing an error, only when all three open-after-load checkboxes
			// are unchecked; each cast throws if a box is indeterminate.
			if (!(bool)chxAbrirTabela.IsChecked)
            {
				if (!(bool)chxAbrirGraficoLinha.IsChecked)
                {
					if (!(bool)chxAbrirRelatorioAneel.IsChecked)
                    {
						Utils.ShowError("ERROR_NenhumOpSelec", "");
                        return true;
                    }
				}
            }
            return false;
		}

        private void ButtonOK_Click(object sender, RoutedEventArgs e)
        {
            if (NotSelectedOption())
                return;
                
            AtualizarTodasAsPreferencias();
            // Set before Close so the Closing handler sees DialogResult true and keeps the
            // watermark setting.
            DialogResult = true;
            StatusHandler.Default.Status = new SuccessStatus
            {
                Title = "PREF_PreferenciaAlterada",
                Description = "PREF_PreferenciaAlterada"
            };
            Close();
        }

        private void ButtonCancelar_Click(object sender, RoutedEventArgs e)
        {
            // DialogResult false makes the Closing handler restore the watermark value that was
            // last confirmed.
            DialogResult = false;
            Utils.ClearStatus();
            Close();
        }

        private void ButtonAplicar_Click(object sender, RoutedEventArgs e)
        {
            if (NotSelectedOption())
                return;	
			
            AtualizarTodasAsPreferencias();
            // Disabled again until the next user edit re-enables it through HabilitarAplicar.
            btnAplicar.IsEnabled = false;
            StatusHandler.Default.Status = new SuccessStatus
            {
                Title = "PREF_PreferenciaAlterada",
                Description = "PREF_PreferenciaAlterada"
            };
        }

        private void chkWatermark_Checked(object sender, RoutedEventArgs e)
        {
            // Writes the setting on every toggle, before OK or Apply; this is why the Closing
            // handler needs _savedUseWatermark.
            Properties.Settings.Default.UseWatermark = chkWatermark.IsChecked.Value;
            HabilitarAplicar(sender, e);
        }

        private void chkWatermarkIms_Checked(object sender, RoutedEventArgs e)
        {
            // Clearing the path box makes RefreshReportSettings store the built-in PNGformat on
            // the next OK or Apply.
            txtReportImageHeader.Text = string.Empty;
            HabilitarAplicar(sender, e);
        }

        private void txtReportImageHeader_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Any text change enables Apply once initialization is done, including the clears made
            // by chkWatermarkIms_Checked or after a failed image load.
            HabilitarAplicar(sender, e);
        }

        #endregion
    }
}
