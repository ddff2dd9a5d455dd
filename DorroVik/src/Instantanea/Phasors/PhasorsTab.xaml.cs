/*
 * Runs a ribbon tab that shows a live phasor chart for one meter. The constructor builds a
 * PhasorsLogic from the phasor description and the equipment, and hides buttons that have nothing
 * to show. Checking the start-reading button creates a PhasorsChartGrid, raises ChartInitialized
 * so a host can take the chart, and starts the PhasorsLogic timer, whose ticks redraw the chart
 * from PhasorsLogic.Phasors.Values. Phasor toggle buttons show or hide the phasor named by their
 * Tag. The axis-scale controls check typed values and store them in static fields that every
 * instance shares. Closing raises Closed with the tab's PhasorsLogic.
 */
using System;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls.Primitives;
using Fluent;
using Microsoft.Practices.EnterpriseLibrary.Logging;
using OxyPlot.Wpf;
using DorroVik.Core;
using MessageBox = System.Windows.MessageBox;
using TextBox = System.Windows.Controls.TextBox;
using DorroVik.StatusServices;
using System.ComponentModel;

namespace DorroVik.Instantanea.Phasors
{
    /// <summary>
    /// Interaction logic for PhasorsTab.xaml
    /// </summary>
    [Obfuscation(Feature = "renaming")]
    public partial class PhasorsTab : RibbonTabItem, INotifyPropertyChanged, IInstantaneousTab
    {
        #region dependency properties

        /// <summary>
        /// Holds the typed voltage-axis maximum as text. It is parsed only when
        /// btnVoltageDefScale_Click runs, so invalid text stays here until then. The default is
        /// null, which int.TryParse rejects.
        /// </summary>
        public static readonly DependencyProperty VoltageScaleValueProperty =
            DependencyProperty.Register("VoltageScaleValue", typeof(string), typeof(PhasorsTab), new PropertyMetadata(null));

        public string VoltageScaleValue
        {
            get { return (string)GetValue(VoltageScaleValueProperty); }
            set { SetValue(VoltageScaleValueProperty, value); }
        }

        /// <summary>
        /// Holds the typed current-axis maximum as text, which btnCurrentDefScale_Click parses. It
        /// has the same null default and is parsed the same way as VoltageScaleValue.
        /// </summary>
        public static readonly DependencyProperty CurrentScaleValueProperty =
            DependencyProperty.Register("CurrentScaleValue", typeof(string), typeof(PhasorsTab), new PropertyMetadata(null));

        public string CurrentScaleValue
        {
            get { return (string)GetValue(CurrentScaleValueProperty); }
            set { SetValue(CurrentScaleValueProperty, value); }
        }

        #endregion

        /// <summary>
        /// Raised both by the close button and by Close(), and each time it passes this tab's
        /// PhasorsLogic.
        /// </summary>
        public event PhasorsLogicEventHandler Closed;
        /// <summary>
        /// Raised from btnStartReading_Checked only while _initialized is false and a handler is
        /// attached. Raising it sets _initialized, so it fires once until the close button resets
        /// that flag.
        /// </summary>
        public event PhasorsChartEventHandler ChartInitialized;
        public event EventHandler ChartClosed;

        /// <summary>
        /// Stays null when the parameterless constructor is used. StartTimer, Stop, the tick
        /// handler and the start/stop handlers all dereference it, so only the two-argument
        /// constructor gives a working tab.
        /// </summary>
        private PhasorsLogic PhasorsLogic;
        /// <summary>
        /// Replaced by InitializeTab and on the first start of reading. Most handlers use
        /// null-conditional access and do nothing while it is null, but the tick handler does not.
        /// </summary>
        [Obfuscation(Feature = "renaming")]
        public PhasorsChartGrid ChartGrid { get; private set; }
        /// <summary>
        /// Set to true on every start of reading and announced through PropertyChanged. The grid
        /// toggle buttons do not change it.
        /// </summary>
        [Obfuscation(Feature = "renaming")]
        public bool GridOn { get; set; }

        /// <summary>
        /// Static, so one value is shared by every PhasorsTab. It starts true and becomes false
        /// only when a positive manual voltage scale is accepted.
        /// </summary>
        [Obfuscation(Feature = "renaming")]
        public static bool VoltageAutoScale { get { return _voltageAutoScale; } private set { _voltageAutoScale = value; } }
        [Obfuscation(Feature = "renaming")]
        public static bool CurrentAutoScale { get { return _currentAutoScale; } private set { _currentAutoScale = value; } }
        /// <summary>
        /// Valor de linha referente ao eixo de tensão.
        /// </summary>
        public static int _voltageScaleValueInt = 0;
        /// <summary>
        /// Valor de linha referente ao eixo de corrente.
        /// </summary>
        public static int _currentScaleValueInt = 0;

        private static bool _voltageAutoScale = true;
        private static bool _currentAutoScale = true;


        /// <summary>
        /// Guards chart creation and ChartInitialized. Only the close button sets it back to false,
        /// so the next start builds a fresh ChartGrid; Close() leaves it unchanged.
        /// </summary>
        private bool _initialized = false;

        public PhasorsTab()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Each phasor button is collapsed when its localization string is null or empty; for
        /// example, an empty LocalizationU0 hides btnPhasorU0. SetPhasorButtonsStatus still checks
        /// and unchecks collapsed buttons.
        /// </summary>
        public PhasorsTab(Phasors p, Meter CurrentEquipment)
            : this()
        {
            PhasorsLogic = new PhasorsLogic(p, CurrentEquipment);
            this.btnPhasorVaN.Visibility = string.IsNullOrEmpty(p.LocalizationVA) ? Visibility.Collapsed : Visibility.Visible;
            btnPhasorVbN.Visibility = string.IsNullOrEmpty(p.LocalizationVB) ? Visibility.Collapsed : Visibility.Visible;
            btnPhasorVcN.Visibility = string.IsNullOrEmpty(p.LocalizationVC) ? Visibility.Collapsed : Visibility.Visible;
            btnPhasorVNG.Visibility = string.IsNullOrEmpty(p.LocalizationVN) ? Visibility.Collapsed : Visibility.Visible;
            btnPhasorIa.Visibility = string.IsNullOrEmpty(p.LocalizationIA) ? Visibility.Collapsed : Visibility.Visible;
            btnPhasorIb.Visibility = string.IsNullOrEmpty(p.LocalizationIB) ? Visibility.Collapsed : Visibility.Visible;
            btnPhasorIc.Visibility = string.IsNullOrEmpty(p.LocalizationIC) ? Visibility.Collapsed : Visibility.Visible;
            btnPhasorIN.Visibility = string.IsNullOrEmpty(p.LocalizationIN) ? Visibility.Collapsed : Visibility.Visible;
            btnPhasorU0.Visibility = string.IsNullOrEmpty(p.LocalizationU0) ? Visibility.Collapsed : Visibility.Visible;
            btnPhasorU1.Visibility = string.IsNullOrEmpty(p.LocalizationU1) ? Visibility.Collapsed : Visibility.Visible;
            btnPhasorU2.Visibility = string.IsNullOrEmpty(p.LocalizationU2) ? Visibility.Collapsed : Visibility.Visible;
            btnPhasorI0.Visibility = string.IsNullOrEmpty(p.LocalizationI0) ? Visibility.Collapsed : Visibility.Visible;
            btnPhasorI1.Visibility = string.IsNullOrEmpty(p.LocalizationI1) ? Visibility.Collapsed : Visibility.Visible;
            btnPhasorI2.Visibility = string.IsNullOrEmpty(p.LocalizationI2) ? Visibility.Collapsed : Visibility.Visible;
            btnPowerFactor.Visibility = CurrentEquipment.EquipFamily == DefEquipamentos.EquipmentFamily.PLUG ? Visibility.Collapsed : Visibility.Visible;
        }

        private bool _isDocumentOpen = true;

        /// <summary>
        /// Replaces ChartGrid without touching _initialized or raising any event. While
        /// _initialized is false, the next start of reading still overwrites it with
        /// PhasorsChartGrid(GridOn, true, true).
        /// </summary>
        public void InitializeTab(bool gridOn = true, bool tableOn = true, bool chartOn = true)
        {
            ChartGrid = new PhasorsChartGrid(gridOn, tableOn, chartOn);
        }

        /// <summary>
        /// Starts the timer only. Unlike btnStartReading_Checked, it does not check the phasor
        /// buttons, create a chart or change status.
        /// </summary>
        public void Start()
        {
            StartTimer();
        }

        private void btnFecharInstantaneas_Click(object sender, RoutedEventArgs e)
        {
            _initialized = false;
            if (Closed != null)
            {
                Closed(this, new PhasorsLogicEventArgs(PhasorsLogic));
            }
        }

        /// <summary>
        /// The phasor buttons are checked before ChartGrid may be created. If ChartGrid is still
        /// null at that moment, their Checked handlers skip. Checked fires only for buttons that
        /// were not already checked.
        /// </summary>
        private void btnStartReading_Checked(object sender, RoutedEventArgs e)
        {
            GridOn = true;

            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs("GridOn"));
            }

            SetPhasorButtonsStatus(true);

            if (!_initialized)
            {
                ChartGrid = new PhasorsChartGrid(GridOn, true, true);
            }

            // Raised on every start, even when ChartGrid was not replaced.
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs("ChartGrid"));
            }

            // If no handler is attached, _initialized stays false, so every later start creates
            // another ChartGrid.
            if (ChartInitialized != null && !_initialized)
            {
                ChartInitialized(this, new PhasorsChartEventArgs(ChartGrid, PhasorsLogic.Equipment.EquipmentData.PrettyName, this));
                _initialized = true;
            }

            StatusHandler.Default.Status = new ActivityStatus() { Title = "START Oscilografia" };
            StartTimer();
            Utils.ClearStatus();
        }

        /// <summary>
        /// The handler is removed before it is added again, so repeated calls from Start and
        /// btnStartReading_Checked leave one subscription instead of stacking duplicates.
        /// </summary>
        private void StartTimer()
        {
            PhasorsLogic.StartTimer(1000);
            PhasorsLogic.TimerTick -= new EventHandler(PhasorsHandler_TimerTick);
            PhasorsLogic.TimerTick += new EventHandler(PhasorsHandler_TimerTick);
        }

        /// <summary>
        /// Redraws from the current phasor values on each tick. It assumes ChartGrid and its Chart
        /// exist, which InitializeTab or the first start of reading provide.
        /// </summary>
        private void PhasorsHandler_TimerTick(object sender, EventArgs e)
        {
            ChartGrid.Chart.RedrawPhasors(PhasorsLogic.Phasors.Values, PhasorsLogic.Equipment);
        }

        /// <summary>
        /// Unchecking every phasor button hides each phasor through btnPhasor_Unchecked before the
        /// timer stops.
        /// </summary>
        private void btnStartReading_Unchecked(object sender, RoutedEventArgs e)
        {
            StatusHandler.Default.Status = new ActivityStatus() { Title = "STOP Oscilografia" };
            SetPhasorButtonsStatus(false);
            PhasorsLogic.StopTimer();
        }

        /// <summary>
        /// Checks IsRunning first, unlike the unchecked handler, and leaves the start button and
        /// the phasor buttons as they are.
        /// </summary>
        public void Stop()
        {
            if (PhasorsLogic.IsRunning)
            {
                PhasorsLogic.StopTimer();
            }
        }

        private void RibbonTabItem_Unselected(object sender, System.Windows.RoutedEventArgs e)
        {
        }

        private void btnGridPhasors_Checked_1(object sender, System.Windows.RoutedEventArgs e)
        {
            ChartGrid?.Chart?.SetGridLines();
        }

        private void btnGridPhasors_Unchecked_1(object sender, System.Windows.RoutedEventArgs e)
        {
            ChartGrid?.Chart?.ClearGridLines();
        }

        /// <summary>
        /// Builds the PNG path by dropping the last four characters of the chosen name and
        /// appending ".png"; for example, "phasors.png" gives "phasors" and then "phasors.png". The
        /// title is set to the main window's equipment name and the current time, exported at the
        /// chart's actual size on white at 96 dpi, then cleared again. TitleFontSize stays at 12
        /// afterwards.
        /// </summary>
        private void btnExportarPng_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            StatusHandler.Default.Status = new ActivityStatus() { Title = "Exportar PNG Clicked" };
            var dlg = new PowerSaveDialog(PowerSaveDialog.TipoArquivo.PNG, Utils.StringLocalizavel("SALVAR_PNG"), String.Empty, null);
            if (dlg.Execute == true && ChartGrid?.Chart != null)
            {
                var filePath = dlg.FileName;
                string pngPath = string.Format("{0}.png", filePath.Substring(0, filePath.Length - 4));
                //seta o título do gráfico que será salvo na imagem exportada
                ChartGrid.Chart.Plot.TitleFontSize = 12;
                ChartGrid.Chart.Plot.Title = string.Format("{0} ({1})", (System.Windows.Application.Current.MainWindow as MainWindow).CurrentEquipment.EquipmentName, DateTime.Now.ToString());
                PngExporter.Export(ChartGrid.Chart.Plot, pngPath, (int)ChartGrid.Chart.ActualWidth, (int)ChartGrid.Chart.ActualHeight, OxyPlot.OxyColor.FromRgb(255, 255, 255), 96);
                ChartGrid.Chart.Plot.Title = string.Empty;
            }
        }

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        #region Phasors buttons
        /// <summary>
        /// Each toggle button's Tag must hold a SupportedPhasors value. A null Tag is ignored, and
        /// any other type makes the cast throw.
        /// </summary>
        private void btnPhasor_Checked(object sender, System.Windows.RoutedEventArgs e)
        {
            object sp = ((Fluent.ToggleButton)sender).Tag;
            if (this.ChartGrid != null && this.ChartGrid.Chart != null && sp != null)
            {
                SupportedPhasors phasor = (SupportedPhasors)sp;
                ChartGrid.Chart.ShowPhasor(phasor);
            }
        }

        private void btnPhasor_Unchecked(object sender, System.Windows.RoutedEventArgs e)
        {
            object sp = ((Fluent.ToggleButton)sender).Tag;
            if (this.ChartGrid != null && this.ChartGrid.Chart != null && sp != null)
            {
                SupportedPhasors phasor = (SupportedPhasors)sp;
                ChartGrid.Chart.HidePhasor(phasor);
            }
        }

        /// <summary>
        /// Selecting the tab checks every phasor button, so hidden phasors reappear each time the
        /// tab is selected again.
        /// </summary>
        private void RibbonTabItem_Selected_1(object sender, RoutedEventArgs e)
        {
            this.SetPhasorButtonsStatus(true);
        }

        /// <summary>
        /// Sets fourteen phasor buttons but not btnPowerFactor. Their Checked or Unchecked handlers
        /// run only for buttons whose state actually changes.
        /// </summary>
        private void SetPhasorButtonsStatus(bool value)
        {
            btnPhasorVaN.IsChecked = value;
            btnPhasorVbN.IsChecked = value;
            btnPhasorVcN.IsChecked = value;
            btnPhasorVNG.IsChecked = value;
            btnPhasorIa.IsChecked = value;
            btnPhasorIb.IsChecked = value;
            btnPhasorIc.IsChecked = value;
            btnPhasorIN.IsChecked = value;
            btnPhasorU0.IsChecked = value;
            btnPhasorU1.IsChecked = value;
            btnPhasorU2.IsChecked = value;
            btnPhasorI0.IsChecked = value;
            btnPhasorI1.IsChecked = value;
            btnPhasorI2.IsChecked = value;
        }

        #endregion
        public System.Windows.Media.ImageSource AvalonTabIcon
        {
            get;
            set;
        }

        public CustomListViewItem AvalonMeter
        {
            get;
            set;
        }

        /// <summary>
        /// Returns null when Header is not a string.
        /// </summary>
        public string AvalonTabTitle
        {
            get { return this.Header as string; }
        }

        /// <summary>
        /// Goes through the toggle button, so btnStartReading_Checked runs the full start sequence,
        /// but only if the button was unchecked.
        /// </summary>
        public void ResumeReading()
        {
            btnStartReading.IsChecked = true;
        }

        public void StopReading()
        {
            btnStartReading.IsChecked = false;
        }

        /// <summary>
        /// Raises Closed without stopping the timer or resetting _initialized.
        /// </summary>
        public void Close()
        {
            if (Closed != null)
            {
                Closed.Invoke(this, new PhasorsLogicEventArgs(PhasorsLogic));
            }
        }

        public bool IsDocumentOpen
        {
            get { return _isDocumentOpen; }
            set
            {
                _isDocumentOpen = value;
                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs("IsDocumentOpen"));
                }
            }
        }

        /// <summary>
        /// Sets auto scale to true whatever check state the click leaves. It then disables the
        /// checkbox, which only an accepted manual value enables again.
        /// </summary>
        private void checkBoxVoltageAutoScale_Click(object sender, RoutedEventArgs e)
        {
            VoltageAutoScale = true;
            checkBoxVoltageAutoScale.IsEnabled = false;
            return;
        }

        /// <summary>
        /// Accepts only integer text above zero. For example, "250" sets _voltageScaleValueInt to
        /// 250, turns auto scale off and re-enables the checkbox. "0", "-5", "2.5" or null close
        /// the primary-axis dropdown and show MSG_InvalidScale, leaving the previous state
        /// untouched.
        /// </summary>
        private void btnVoltageDefScale_Click(object sender, RoutedEventArgs e)
        {
            int value;
            if (int.TryParse(VoltageScaleValue, out value))
            {
                if (value > 0)
                {
                    VoltageAutoScale = false;
                    checkBoxVoltageAutoScale.IsEnabled = true;
                    checkBoxVoltageAutoScale.IsChecked = false;
                    _voltageScaleValueInt = value;
                    return;
                }
                else
                {
                    ddwFiltroEixoPrimario.IsDropDownOpen = false;
                    MessageBox.Show(Utils.StringLocalizavel("MSG_InvalidScale"));
                    return;
                }
            }
            else
            {
                ddwFiltroEixoPrimario.IsDropDownOpen = false;
                MessageBox.Show(Utils.StringLocalizavel("MSG_InvalidScale"));
                return;
            }
        }

        private void checkBoxCurrentAutoScale_Click(object sender, RoutedEventArgs e)
        {
            CurrentAutoScale = true;
            checkBoxCurrentAutoScale.IsEnabled = false;
            return;
        }

        /// <summary>
        /// Same rules as the voltage scale, but it updates the current fields and closes
        /// ddwFiltroEixoSecundario on invalid input.
        /// </summary>
        private void btnCurrentDefScale_Click(object sender, RoutedEventArgs e)
        {
            int value;
            if (int.TryParse(CurrentScaleValue, out value))
            {
                if (value > 0)
                {
                    CurrentAutoScale = false;
                    checkBoxCurrentAutoScale.IsEnabled = true;
                    checkBoxCurrentAutoScale.IsChecked = false;
                    _currentScaleValueInt = value;
                    return;
                }
                else
                {
                    ddwFiltroEixoSecundario.IsDropDownOpen = false;
                    MessageBox.Show(Utils.StringLocalizavel("MSG_InvalidScale"));
                    return;
                }
            }
            else
            {
                ddwFiltroEixoSecundario.IsDropDownOpen = false;
                MessageBox.Show(Utils.StringLocalizavel("MSG_InvalidScale"));
                return;
            }
        }

        /// <summary>
        /// Pressing Return here applies the value as if the voltage scale button had been clicked.
        /// </summary>
        private void txtFiltroAmplitudeMax_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == System.Windows.Input.Key.Return)
            {
                btnVoltageDefScale_Click(sender, e);
            }
        }

        /// <summary>
        /// Pressing Return here applies the value as if the current scale button had been clicked.
        /// </summary>
        private void txtFiltroAmplitudeCorrenteMax_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == System.Windows.Input.Key.Return)
            {
                btnCurrentDefScale_Click(sender, e);
            }
        }

        /// <summary>
        /// Also checks btnPowerFactor, even when it is collapsed for PLUG equipment. If its state
        /// changes, its Checked handler calls ShowPF(true) a second time.
        /// </summary>
        private void btnSelecionarTodas_Click(object sender, RoutedEventArgs e)
        {
            this.SetPhasorButtonsStatus(true);
            this.ChartGrid?.Chart?.ShowPF(true);
            btnPowerFactor.IsChecked = true;
        }

        private void btnRemoverTodas_Click(object sender, RoutedEventArgs e)
        {
            this.SetPhasorButtonsStatus(false);
            this.ChartGrid?.Chart?.ShowPF(false);
            btnPowerFactor.IsChecked = false;
        }
 
        private void btnPowerFactor_Checked(object sender, System.Windows.RoutedEventArgs e)
        {
            this.ChartGrid?.Chart?.ShowPF(true);
        }

        private void btnPowerFactor_Unchecked(object sender, System.Windows.RoutedEventArgs e)
        {
            this.ChartGrid?.Chart?.ShowPF(false);
        }
    }

    /// <summary>
    /// Carries the PhasorsLogic of the tab that raised Closed.
    /// </summary>
    public class PhasorsLogicEventArgs : EventArgs
    {
        public PhasorsLogic Logic { get; private set; }

        public PhasorsLogicEventArgs(PhasorsLogic logic)
        {
            Logic = logic;
        }

    }

    /// <summary>
    /// Carries the new chart grid, the equipment's PrettyName and the tab itself, so a handler can
    /// place the chart and link it back to the tab.
    /// </summary>
    public class PhasorsChartEventArgs : EventArgs
    {
        public PhasorsChartGrid ChartGrid { get; private set; }
        public string EquipmentString { get; private set; }
        public IInstantaneousTab InstantaneousTab { get; private set; }

        public PhasorsChartEventArgs(PhasorsChartGrid grid, string eqString, IInstantaneousTab tab)
        {
            ChartGrid = grid;
            EquipmentString = eqString;
            InstantaneousTab = tab;
        }
    }
}
