/*
 * Report preferences tab that edits ANEEL-related and report settings directly in Aneel.Default
 * and Settings.Default. Construction loads the ANEEL tables and three flicker voltage bands before
 * the XAML is loaded. The ReportType overload then collapses every child not tagged for that
 * report. Choosing a table pushes its voltage limits into the voltage conformity control and
 * resets several Aneel values. Choosing a voltage band stores its factor, from which the Pst and
 * Plt limit texts are computed. Computed properties are refreshed by raising PropertyChanged by
 * hand from the selection handlers.
 */
using Fluent;
using DorroVik.DataView.Reports;
using DorroVik.Properties;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using ComboBox = System.Windows.Controls.ComboBox;

namespace DorroVik.Backstage.Preferences
{
    /// <summary>
    /// Interaction logic for ReportTab.xaml
    /// </summary>
    public partial class ReportTab : StackPanel, INotifyPropertyChanged
    {
        /// <summary>
        /// Raised by hand from the setter and handlers below, often for computed properties that
        /// have no setter.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Reads and writes Aneel.Default.DefaultTimeOfUse directly, so the value is persisted only
        /// when that store is saved. The setter notifies even when the value is unchanged.
        /// </summary>
        public string TextDefaultTOU
        {
            get
            {
                return Aneel.Default.DefaultTimeOfUse;
            }
            set
            {
                Aneel.Default.DefaultTimeOfUse = value;
                if (PropertyChanged != null)
                    PropertyChanged.Invoke(this, new PropertyChangedEventArgs("TextDefaultTOU"));
            }
        }

        #region Calidad de Potencia
        /// <summary>
        /// Only re-announces IsHarmAboveEnabled, so bindings re-read the two underlying settings
        /// after a harmonics option changes.
        /// </summary>
        void Harm_SelectionChanged(object sender, RoutedEventArgs e)
        {
            if (PropertyChanged != null)
                PropertyChanged.Invoke(this, new PropertyChangedEventArgs("IsHarmAboveEnabled"));
        }

        /// <summary>
        /// True only when both DigestShowHarmAbove and ShowHarmonics are set. It has no setter and
        /// is refreshed only through Harm_SelectionChanged.
        /// </summary>
        public bool IsHarmAboveEnabled
        {
            get
            {
                return DorroVik.Properties.Aneel.Default.DigestShowHarmAbove && DorroVik.Properties.Aneel.Default.ShowHarmonics;
            }
        }
        #endregion

        #region Logos Header/Footer
		private void DefaultWatermark_CommittedPreference(object sender)
		{
		}
        #endregion

        #region Ambiente
        private void ReportPath_CommittedPreference(object sender)
        {
        }
        #endregion

        /// <summary>
        /// Acts only when the PNG dialog returns true. An existing file is opened as a BitmapImage
        /// from its absolute path before that path is stored in CustomReportImageHeader. A missing
        /// file is turned into a NotSupportedException; that exception, like any other
        /// NotSupportedException in the try block, clears the setting to an empty string. Other
        /// exceptions are not caught here.
        /// </summary>
        private void btnOpenImage_Click(object sender, RoutedEventArgs e)
        {
            var poLogo = new PowerOpenDialog(PowerOpenDialog.TipoArquivo.PNG, Utils.StringLocalizavel("BACKSTAGE_Abrir"), false);

            if (poLogo.Execute == true)
            {
                try
                {
                    if (File.Exists(poLogo.FileName))
                    {
                        var bi3 = new BitmapImage(new Uri(poLogo.FileName, UriKind.Absolute));

                        Settings.Default.CustomReportImageHeader = poLogo.FileName;
                    }
                    else
                    {
                        throw new NotSupportedException();
                    }
                }
                catch (NotSupportedException)
                {
                    Settings.Default.CustomReportImageHeader = string.Empty;
                }
            }
        }

        #region Tabela
        /// <summary>
        /// Filled once by LoadTables in the constructor.
        /// </summary>
        public List<TabelaANEEL> Tables { get; set; }
        /// <summary>
        /// Every line of csv\TabANEEL_pt.csv is a data row of at least 12 ';'-separated fields, in
        /// the order of TabelaANEEL.LoadTables. Numbers and booleans are parsed with the current culture. Any failure,
        /// such as a missing file, a short row or a bad number, becomes a FileLoadException, which
        /// the constructor does not catch.
        /// </summary>
        private void LoadTables()
        {
            try
            {
                Tables = TabelaANEEL.LoadTables();
            }
            catch
            {
                throw new FileLoadException("Tables not found");
            }
        }

        /// <summary>
        /// Last table seen by ComboBox_SelectionChanged. It is compared by reference to tell a real
        /// change from a first or repeated selection.
        /// </summary>
        TabelaANEEL PreviousSelectedTable { get; set; }
        /// <summary>
        /// isSameTable stays true on a first selection and when the same instance is chosen again;
        /// it becomes false only when the selection moves to a different item. Example: selecting A
        /// first keeps the control's nominal value, and then selecting B sets NominalValue to B's
        /// TensaoNominal. A cleared selection resets the tracking to null, so the next table counts
        /// as a first selection.
        /// </summary>
        private void ComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            TabelaANEEL selectedTable = (sender as ComboBox).SelectedItem as TabelaANEEL;

            bool isSameTable = true;

            if (PreviousSelectedTable == null)
            {
                PreviousSelectedTable = selectedTable;
            }
            else
            {
                if (PreviousSelectedTable != selectedTable)
                {
                    PreviousSelectedTable = selectedTable;
                    isSameTable = false;
                }
            }

            // Skips everything when the selection is cleared or the named control is not yet
            // assigned, which can happen if the event fires while the XAML is still loading.
            if (voltageConfControl != null && selectedTable != null)
            {
                // The control's Content must be a VoltageConformityControl. Every limit except the
                // nominal value is copied from the table on each selection.
                VoltageConformityControl aux = voltageConfControl.Content as VoltageConformityControl;
                aux.PrecariousInferior = selectedTable.LimPrecarioBaixoInf;
                aux.AdequateInferior = selectedTable.LimAdequadoInf;
                if(isSameTable == true)
                {
                    // For an unchanged table, this leaves NominalValue holding whatever value it
                    // already had.
                    aux.NominalValue = aux.NominalValue != selectedTable.TensaoNominal ? aux.NominalValue : selectedTable.TensaoNominal;
                    isSameTable = true;
                }
                else
                {
                    aux.NominalValue = selectedTable.TensaoNominal;
                }
                aux.AdequateSuperior = selectedTable.LimAdequadoSup;
                aux.PrecariousSuperior = selectedTable.LimPrecarioAltoSup;
                // Absolute-value tables give mode 1, and percentage tables give mode 0.
                aux.ConfigureValuesMode = selectedTable.IsPercentualValue == false ? 1 : 0;

                // Every table selection, first and repeated ones included, overwrites DRC with 0.5
                // and DRP with 3 in the Aneel settings.
                Aneel.Default.DRC = 0.5f;
                Aneel.Default.DRP = 3;
                // Maps the table Index to the disturbance voltage mode: 1 or lower gives
                // AutoSelect, 2 gives Custom, and 3 or higher gives Percent.
                if (selectedTable.Index <= 1)
                    Aneel.Default.DisturbancesNominalVoltage = (int)ReportTabLogic.VoltageType.AutoSelect;
                else if (selectedTable.Index == 2)
                    Aneel.Default.DisturbancesNominalVoltage = (int)ReportTabLogic.VoltageType.Custom;
                else
                    Aneel.Default.DisturbancesNominalVoltage = (int)ReportTabLogic.VoltageType.Percent;
            }
        }
        #endregion

        #region Qualidad de Tensión

        /// <summary>
        /// The three bands built in the constructor; each Value becomes the divisor used by the
        /// flicker limits.
        /// </summary>
        public List<Voltage> Voltages { get; set; }
        /// <summary>
        /// int.MinValue marks that no band is selected yet; until one is, every limit text is an
        /// empty string.
        /// </summary>
        public double _tFValue = int.MinValue;
        /// <summary>
        /// The texts use "0.##" with the current culture, so at most two decimals appear, with that
        /// culture's separator. Example with factor 0.8: PstLimInf is 1.25 and PstLimSup is 2.5,
        /// giving "&lt; 1.25 p.u.", "1.25 - 2.5 p.u." and "&gt; 2.5 p.u.".
        /// </summary>
        public string PstAdequate
        {
            get
            {
                if (_tFValue == int.MinValue)
                    return string.Empty;

                return "< " + PstLimInf.ToString("0.##") + " p.u.";
            }
        }

        public string PstPrecarious
        {
            get
            {
                if (_tFValue == int.MinValue)
                    return string.Empty;

                return PstLimInf.ToString("0.##") + " - " + PstLimSup.ToString("0.##") + " p.u.";
            }
        }

        public string PstCritical
        {
            get
            {
                if (_tFValue == int.MinValue)
                    return string.Empty;

                return "> " + PstLimSup.ToString("0.##") + " p.u.";
            }
        }

        /// <summary>
        /// Example with factor 0.8: PltLimInf is 1 and PltLimSup is 2, giving "&lt; 1 p.u.", "1 - 2
        /// p.u." and "&gt; 2 p.u.".
        /// </summary>
        public string PltAdequate
        {
            get
            {
                if (_tFValue == int.MinValue)
                    return string.Empty;

                return "< " + PltLimInf.ToString("0.##") + " p.u.";
            }
        }

        public string PltPrecarious
        {
            get
            {
                if (_tFValue == int.MinValue)
                    return string.Empty;

                return PltLimInf.ToString("0.##") + " - " + PltLimSup.ToString("0.##") + " p.u.";
            }
        }

        public string PltCritical
        {
            get
            {
                if (_tFValue == int.MinValue)
                    return string.Empty;

                return "> " + PltLimSup.ToString("0.##") + " p.u.";
            }
        }

        /// <summary>
        /// Plt limits are 0.8 and 1.6 divided by the selected factor, and Pst limits are 1.0 and
        /// 2.0 divided by it; with factor 0.65 the Pst bounds are about 1.54 and 3.08. With no band
        /// selected, these divide by int.MinValue and yield tiny negative numbers, which the text
        /// properties do not show.
        /// </summary>
        public double PltLimInf
        {
            get
            {
                return 0.8 / _tFValue;
            }
        }

        public double PltLimSup
        {
            get
            {
                return 1.6 / _tFValue;
            }
        }

        public double PstLimInf
        {
            get
            {
                return 1.0 / _tFValue;
            }
        }

        public double PstLimSup
        {
            get
            {
                return 2.0 / _tFValue;
            }
        }

        /// <summary>
        /// Ignores a cleared selection, so the last factor and texts remain. The selected item must
        /// be a Voltage. Only the six text properties are announced; the four limit numbers have no
        /// notification of their own.
        /// </summary>
        private void ComboBox_SelectionChanged2(object sender, SelectionChangedEventArgs e)
        {
            if ((sender as ComboBox).SelectedItem != null)
            {
                _tFValue = ((sender as ComboBox).SelectedItem as Voltage).Value;
                if (PropertyChanged != null)
                {
                    PropertyChanged.Invoke(this, new PropertyChangedEventArgs("PstAdequate"));
                    PropertyChanged.Invoke(this, new PropertyChangedEventArgs("PstPrecarious"));
                    PropertyChanged.Invoke(this, new PropertyChangedEventArgs("PstCritical"));
                    PropertyChanged.Invoke(this, new PropertyChangedEventArgs("PltAdequate"));
                    PropertyChanged.Invoke(this, new PropertyChangedEventArgs("PltPrecarious"));
                    PropertyChanged.Invoke(this, new PropertyChangedEventArgs("PltCritical"));
                }
            }
        }

        /// <summary>
        /// Clamps the delivery point voltage drop setting to the range 0 to 2: -0.5 becomes 0, 3
        /// becomes 2, and 1.2 is left as is. Each branch writes once and returns.
        /// </summary>
        private void CheckDeliveryPointValue(object sender, RoutedEventArgs e)
        {
            if (DorroVik.Properties.Aneel.Default.DeliveryPointVoltageDropValue < 0)
            {
                DorroVik.Properties.Aneel.Default.DeliveryPointVoltageDropValue = 0;
                return;
            }

            if (DorroVik.Properties.Aneel.Default.DeliveryPointVoltageDropValue > 2)
            {
                DorroVik.Properties.Aneel.Default.DeliveryPointVoltageDropValue = 2;
                return;
            }
        }
        #endregion

        #region Conformidade Aneel
        /// <summary>
        /// Inverts the logic object's _isInvalidPhases flag; logic must not be null.
        /// </summary>
        public bool IsPhaseSelectionValid(ConformityReportLogic logic)
        {
            return !logic._isInvalidPhases;
        }
        #endregion

        #region Secuencia
        /// <summary>
        /// LoadTables runs first and can throw FileLoadException, which ends construction. Tables
        /// and Voltages are set before InitializeComponent so they already exist when the XAML is
        /// loaded. The bands use the factors 0.65, 0.8 and 1.0, in that list order.
        /// </summary>
        public ReportTab()
        {
            this.LoadTables();

            this.Voltages = new List<Voltage>();
            this.Voltages.Add(new Voltage() { Text = "Tensão nominal maior ou igual a 230 kV", Value = 0.65 });
            this.Voltages.Add(new Voltage() { Text = "Tensão nominal inferior ou igual a 69 kV e inferior a 230 kV", Value = 0.8 });
            this.Voltages.Add(new Voltage() { Text = "Tensão nominal inferior a 69 kV", Value = 1.0 });

            this.InitializeComponent();
        }

        /// <summary>
        /// After the default constructor runs, every direct child whose Tag is null or a different
        /// ReportType is collapsed. Each child must be a FrameworkElement, and a non-null Tag must
        /// be a ReportType, or the cast throws.
        /// </summary>
        public ReportTab(ReportType type)
            : this()
        {
            foreach (var item in this.Children)
            {
                if ((item as FrameworkElement).Tag == null || (ReportType)(item as FrameworkElement).Tag != type)
                {
                    (item as FrameworkElement).Visibility = Visibility.Collapsed;
                }
            }
        }
        #endregion
    }

    /// <summary>
    /// Turns a connection mode into a localized phase label for a one-way binding; ConvertBack
    /// throws.
    /// </summary>
    public class SelectedConnectionModeToPhaseString :  System.Windows.Data.IValueConverter
    {
        public object Convert(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Mode 0 selects the MAP_Linha keys and any other mode the MAP_Fase keys; the
            // parameter "0", "1" or "2" picks the first, second or third pair. Example: value 0
            // with "1" gives the MAP_LinhaBC text, and value 1 with "1" gives MAP_FaseB. Other
            // parameters return an empty string, and a value that is not an int throws.
            var v = (int)value;
            var p = (string)parameter;
            if (p == "0")
            {
                return v == 0 ? Utils.StringLocalizavel("MAP_LinhaAB") : Utils.StringLocalizavel("MAP_FaseA");
            }
            else if (p == "1")
            {
                return v == 0 ? Utils.StringLocalizavel("MAP_LinhaBC") : Utils.StringLocalizavel("MAP_FaseB");
            }
            else if (p == "2")
            {
                return v == 0 ? Utils.StringLocalizavel("MAP_LinhaCA") : Utils.StringLocalizavel("MAP_FaseC");
            }
            return string.Empty;
        }

        public object ConvertBack(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new System.NotImplementedException();
        }
    }

    /// <summary>
    /// One option of the voltage ComboBox: Text is what is displayed, and Value becomes _tFValue
    /// when the option is selected.
    /// </summary>
    public class Voltage
    {
        public string Text { get; set; }
        public double Value { get; set; }
    }
}
