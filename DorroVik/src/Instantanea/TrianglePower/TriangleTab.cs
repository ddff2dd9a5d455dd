/*
 * A ribbon tab that drives the power-triangle chart for one meter. The constructor wraps the
 * configured powers in a TrianglePowerLogic. Checking the start button creates the chart grid
 * once, announces it through ChartInitialized and starts a one-second timer, whose ticks redraw
 * the chart and run a short auto-fit countdown. Mode toggles switch between ladder and per-phase
 * display; per-phase mode adds one toggle per power that edits SelectedPowers under a lock. Close
 * and the close button raise Closed with the logic.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Reflection;
using System.Windows;
using System.Windows.Media;
using System.Xml.Serialization;

using Fluent;
using DorroVik;
using OxyPlot.Wpf;

using PnPAL;
using DorroVik.Core;
using DorroVik.StatusServices;

namespace DorroVik.Instantanea.TrianglePower
{
    [Obfuscation(Feature = "renaming")]
    public partial class TriangleTab : RibbonTabItem, INotifyPropertyChanged, IInstantaneousTab
    {

        /// <summary>
        /// Carries the logic object out with Closed.
        /// </summary>
        public class TrianglePowerLogicEventArgs : EventArgs {
            public TrianglePowerLogic Logic { get; private set; }
            public TrianglePowerLogicEventArgs(TrianglePowerLogic logic) {
                this.Logic = logic;
            }
        }

        public event TrianglePowerLogicEventHandler Closed;
        public delegate void TrianglePowerLogicEventHandler(object sender, TrianglePowerLogicEventArgs e);

        /// <summary>
        /// Hands the new chart grid, the equipment's display name and this tab to ChartInitialized
        /// subscribers.
        /// </summary>
        public class TrianglePowerChartEventArgs : EventArgs
        {
            public TrianglePowerChartGrid ChartGrid { get; private set; }
            public string EquipmentString { get; private set; }
            public IInstantaneousTab InstantaneousTab { get; private set; }

            public TrianglePowerChartEventArgs(TrianglePowerChartGrid chart, string eqString, IInstantaneousTab tab)
            {
                this.ChartGrid = chart;
                this.EquipmentString = eqString;
                this.InstantaneousTab = tab;
            }
        }

        public event TrianglePowerChartEventHandler ChartInitialized;
        public delegate void TrianglePowerChartEventHandler(object sender, TrianglePowerChartEventArgs e);

        public event EventHandler ChartClosed;

        [Obfuscation(Feature = "renaming")]
        public bool GridOn { get; set; }
        [Obfuscation(Feature = "renaming")]
        public TrianglePowerLogic PowerLogic { get; set; }
        [Obfuscation(Feature = "renaming")]
        public TrianglePowerChartGrid ChartGrid { get; set; }

        /// <summary>
        /// Auto-fit countdown: set to NeedRefresh when the chart or mode changes, and advanced once
        /// per timer tick.
        /// </summary>
        private AutoFitStatus _autoFit;

        public TriangleTab()
        {
            InitializeComponent();
        }

        /// <summary>
        /// inicializa o design da tela
        /// inicializa a logica com os graficos associados a cada registro ( metodo modbus )
        /// Na estrutura do triangulo de potencia adicionar a nova grandeza com os respectivos pontos.
        /// </summary>
        public TriangleTab(TrianglePowers triang, Core.Meter CurrentEquipment)
            : this()
        {
            this.PowerLogic = new TrianglePowerLogic(triang.Powers, CurrentEquipment); 
            // Mode changes in the logic re-fit the chart to the selected powers, if a chart
            // exists.
            this.PowerLogic.SelectedModeChanged += PowerLogic_SelectedModeChanged;
        }

        private void PowerLogic_SelectedModeChanged(object sender, EventArgs e)
        {
            ChartGrid?.Chart?.AutoFit(PowerLogic.SelectedPowers);
        }

        private void btnFecharInstantaneas_Click(object sender, RoutedEventArgs e)
        {
            this.Closed?.Invoke(this, new TrianglePowerLogicEventArgs(PowerLogic));
        }

        /// <summary>
        /// Guards the one-time chart setup in btnStartReading_Checked; Close clears it so the next
        /// start builds a fresh grid.
        /// </summary>
        bool _hasInitialized = false;
        private void btnStartReading_Checked(object sender, RoutedEventArgs e)
        {
            if (!_hasInitialized)
            {
                // GridOn is forced on, and the new grid shows both table and chart.
                this.GridOn = true;
                this.ChartGrid = new TrianglePowerChartGrid(GridOn, true, true);

                // PowerLogic.Equipment must be set, since its PrettyName is read here.
                this.ChartInitialized?.Invoke(this,
                    new TrianglePowerChartEventArgs(ChartGrid, this.PowerLogic.Equipment.EquipmentData.PrettyName, this));

                this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("GridOn"));

                StatusHandler.Default.Status = new ActivityStatus { Title = (LocalizedString)"START Triangulo de potência" };

                // With the first mode option selected, the logic starts in ladder mode; otherwise
                // its current mode is kept.
                if(btnModeTriangleChart.IsFirstOptionSelected)
                {
                    PowerLogic.SelectMode(MODE_TRIANGLE_POWER.Ladder);
                }
                _autoFit = AutoFitStatus.NeedRefresh;
                _hasInitialized = true;
            }

            // These notices run on every check, not only the first, so bindings also pick up a
            // grid that InitializeTab replaced without notifying.
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("ChartGrid"));
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("GridOn"));

            StartTimer();
        }

        private void StartTimer()
        {
            PowerLogic.StartTimer(1000);
            // Removing before adding keeps exactly one subscription however often StartTimer runs,
            // for example on every re-check of the start button or a call to Start.
            PowerLogic.TimerTick -= TrianglePowerHandler_TimerTick;
            PowerLogic.TimerTick += TrianglePowerHandler_TimerTick;
        }

        private void TrianglePowerHandler_TimerTick(object sender, EventArgs e)
        {
            // Redraws on every tick, before the auto-fit countdown, so the chart stays current
            // while fitting is pending.
            ChartGrid.Chart.RedrawTrianglePower(PowerLogic.SelectedPowers, PowerLogic.SelectedMode, PowerLogic.Equipment);
            // Trace after NeedRefresh: tick 1 moves to WillRefreshAtNextStep and tick 2 moves to
            // Refreshing. From tick 3 on, once PowerLogic.HasInitialized is true, the state
            // becomes DoNotNeedRefresh and SelectMode() is called. With the 1000 ms timer, that
            // gives about two seconds of redrawn data before the fit.
            if (_autoFit != AutoFitStatus.DoNotNeedRefresh)
            {
                if (_autoFit == AutoFitStatus.NeedRefresh)
                {
                    _autoFit = AutoFitStatus.WillRefreshAtNextStep;
                    return;
                }

                if (_autoFit == AutoFitStatus.WillRefreshAtNextStep)
                {
                    _autoFit = AutoFitStatus.Refreshing;
                    return;
                }
                // Until the logic reports HasInitialized, the state stays Refreshing and this
                // check repeats on each tick.
                if (PowerLogic.HasInitialized)
                {
                    _autoFit = AutoFitStatus.DoNotNeedRefresh;
                    PowerLogic.SelectMode();
                }
            }
        }

        private void btnStartReading_Unchecked(object sender, RoutedEventArgs e)
        {
            StatusHandler.Default.Status = new ActivityStatus { Title = (LocalizedString)"STOP Triângulo de potência" };
            // Stops the ticks but keeps the chart and _hasInitialized, so checking again resumes
            // on the same grid.
            PowerLogic.StopTimer();
        }

        public void Stop()
        {
            if (PowerLogic.IsRunning)
            {
                this.PowerLogic.StopTimer();
            }
        }

        private void RibbonTabItem_Unselected(object sender, RoutedEventArgs e)
        {
        }

        private void btnGridTriangle_Checked(object sender, RoutedEventArgs e)
        {
            ChartGrid?.Chart?.SetGridLines();
        }

        private void btnGridTriangle_Unchecked(object sender, RoutedEventArgs e)
        {
            ChartGrid?.Chart?.ClearGridLines();
        }

        private void btnExportarPng_Click(object sender, RoutedEventArgs e)
        {
            StatusHandler.Default.Status = new ActivityStatus { Title = (LocalizedString)"Exportar PNG Clicked" };

            PowerSaveDialog saveControl = new PowerSaveDialog(PowerSaveDialog.TipoArquivo.PNG,
                Utils.StringLocalizavel("SALVAR_PNG"), string.Empty, null);

            if (saveControl.Execute == true && ChartGrid?.Chart != null)
            {
                var str = saveControl.FileName;

                // Drops the last four characters and appends .png, so tri.bmp becomes tri.png; the
                // chosen name is expected to end in a four-character extension.
                string path = $"{str.Substring(0, str.Length - 4)}.png";

                ChartGrid.Chart.Plot.TitleFontSize = 12;
                // The title, showing the current equipment name and the export time, appears only
                // in the image and is cleared again after export.
                ChartGrid.Chart.Plot.Title = $"{(Application.Current.MainWindow as MainWindow).CurrentEquipment.EquipmentName} ({DateTime.Now})";


                // Exports at the chart's on-screen size, on a white background, at 96 dpi.
                PngExporter.Export(
                    ChartGrid.Chart.Plot,
                    path,
                    (int)this.ChartGrid.Chart.ActualWidth,
                    (int)this.ChartGrid.Chart.ActualHeight,
                    OxyPlot.OxyColors.White,
                    96);

                ChartGrid.Chart.Plot.Title = string.Empty;
            }
        }

        private void btnTriangleMode_Unchecked_1(object sender, RoutedEventArgs e)
        {
            // Leaving per-phase mode drops the per-power toggles and re-arms auto-fit for the
            // ladder view.
            this.PowerLogic.SelectMode(MODE_TRIANGLE_POWER.Ladder);
            this.triangleGroup.Items.Clear();
            _autoFit = AutoFitStatus.NeedRefresh;
        }

        private void btnTriangleMode_Checked_1(object sender, RoutedEventArgs e)
        {
            // Per-phase mode lists every power as a toggle, and auto-fit is re-armed so the
            // following ticks refit the new view.
            this.PowerLogic.SelectMode(MODE_TRIANGLE_POWER.PerPhase);
            this.Populate();
            _autoFit = AutoFitStatus.NeedRefresh;
        }
        #region IInstantaneous interface

        public ImageSource AvalonTabIcon { get; set; }
        public CustomListViewItem AvalonMeter { get; set; }
        public string AvalonTabTitle
        {
            get
            {
                // Null when the header is not a string.
                return Header as string;
            }
        }

        public void Close()
        {
            // Clearing the flag makes the next start rebuild the chart grid and raise
            // ChartInitialized again.
            _hasInitialized = false;

            this.Closed?.Invoke(this, new TrianglePowerLogicEventArgs(PowerLogic));
        }

        public void InitializeTab(bool gridOn = true, bool tableOn = true, bool chartOn = true)
        {
            // Builds the chart grid directly with the given panels in ladder mode and re-arms
            // auto-fit, without raising ChartInitialized or PropertyChanged.
            this.PowerLogic.SelectMode(MODE_TRIANGLE_POWER.Ladder);
            this.ChartGrid = new TrianglePowerChartGrid(gridOn, tableOn, chartOn);
            _autoFit = AutoFitStatus.NeedRefresh;

        }

        public void ResumeReading()
        {
            // Setting IsChecked runs the Checked handler, which starts the timer; setting it to
            // the value it already has changes nothing.
            this.btnStartReading.IsChecked = true;
        }

        public void StopReading()
        {
            this.btnStartReading.IsChecked = false;
        }

        public void Start()
        {
            StartTimer();
        }

        #endregion

        #region IDocumentOpened interface

        private bool _isDocumentOpen = true;
        public bool IsDocumentOpen
        {
            get
            {
                return _isDocumentOpen;
            }
            set
            {
                // Raises PropertyChanged on every set, even when the value is unchanged.
                _isDocumentOpen = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("IsDocumentOpen"));
            }
        }
        #endregion

        public event PropertyChangedEventHandler PropertyChanged;

        private void Populate()
        {
            // Cleared first so repeated calls do not duplicate toggles.
            this.triangleGroup.Items.Clear();

            foreach (Power power in this.PowerLogic.AllPowers)
            {
                // Each toggle carries its Power as DataContext, and the handlers read it back from
                // the sender instead of capturing the loop variable.
                ToggleButton toggle = new ToggleButton()
                {
                    Name = power.QuantityName,
                    Header = Utils.StringLocalizavel(power.QuantityName),
                    LargeIcon = power.IconPath,
                    DataContext = power
                };
                toggle.Checked += (src, ev) =>
                {
                    Power p = (src as ToggleButton).DataContext as Power;
                    StatusHandler.Default.Status = new ActivityStatus
                    { Title = (LocalizedString)string.Format("Grandeza Adicionada : {0} ", p.QuantityName) };
                    // The lock on SelectedPowers is shared with the Unchecked handler. A
                    // PnPALException raised while adding is reported as an expected Modbus read
                    // error instead of leaving the event, and Utils.ClearStatus runs only when the
                    // add succeeds.
                    try
                    {
                        lock (this.PowerLogic.SelectedPowers)
                        {
                            this.PowerLogic.SelectedPowers.Add(p);
                            Utils.ClearStatus();
                        }
                    }
                    catch (PnPALException ex)
                    {
                        ErrorStatus error = new ErrorStatus
                        {
                            ErrorCode = ErrorStatus.GetErrorCode(StatusServices.ErrorCodes.Modules.Online,
                                                        StatusServices.ErrorCodes.Operations.ReadFromEquip, StatusServices.ErrorCodes.Error.ErroModbus,
                                                        ErrorStatus.ErrorSeverity.Expected)
                        };

                        Utils.ShowErrorModbus(ex, error);
                    }
                };
                toggle.Unchecked += (src, ev) =>
                {
                    Power p = (src as ToggleButton).DataContext as Power;
                    StatusHandler.Default.Status = new ActivityStatus
                    { Title = (LocalizedString)string.Format("Grandeza Removida : {0} ", p.QuantityName) };
                    lock (this.PowerLogic.SelectedPowers)
                    {
                        this.PowerLogic.SelectedPowers.Remove(p);
                    }
                };
                this.triangleGroup.Items.Add(toggle);
            }
        }

        private void btnSizeToFit_Click_1(object sender, RoutedEventArgs e)
        {
            // Fits the axes to the currently selected powers.
            ChartGrid?.Chart?.AutoFit(PowerLogic.SelectedPowers);
        }

        private void btnMenosZoom_Click_1(object sender, RoutedEventArgs e)
        {
            // Factor 0.9 here and 1.1 in the next handler scale every axis by a fixed step in
            // opposite directions.
            ChartGrid?.Chart?.ZoomAllAxes(0.9);
        }

        private void btnMaisZoom_Click_1(object sender, RoutedEventArgs e)
        {
            ChartGrid?.Chart?.ZoomAllAxes(1.1);
        }

        private void RibbonTabItem_Selected(object sender, RoutedEventArgs e)
        {
        }
    }

}
