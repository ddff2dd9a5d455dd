/*
 * Provides a ribbon tab for choosing measured quantities to plot as a live oscillography chart,
 * and for controlling that chart. The parameterised constructor builds an OscillographyLogic from
 * the axis list and meter, forwards its property changes, and adds one toggle button per block
 * through Populate. Checking the start button creates the chart, announces it through
 * ChartInitialized so a host can show it, and starts the handler's timer, whose ticks redraw the
 * chart from ActiveBlocks. The toggle buttons add blocks to ActiveBlocks and remove them, and the
 * other handlers set the grid, zoom, amplitude filters and PNG export. Close raises Closed and
 * clears _initialized, so the next start builds a new chart.
 */
using Fluent;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using DorroVik.Core;
using DorroVik.DataView.Charts;
using DorroVik.Instantanea;
using DorroVik.StatusServices;
using System.Windows.Controls;
using System.Windows.Media;
using OxyPlot.Wpf;

namespace DorroVik.Oscillography
{
    /// <summary>
    /// Interaction logic for OscillographyTab.xaml
    /// </summary>
    public partial class OscillographyTab : RibbonTabItem, INotifyPropertyChanged, IInstantaneousTab
    {
        /// <summary>
        /// Assigned only by the parameterised constructor; after the parameterless one it stays
        /// null.
        /// </summary>
        private OscillographyLogic OscillographyHandler;

        /// <summary>
        /// Returns null while no handler exists, so bindings see no blocks instead of throwing.
        /// </summary>
        public List<Oscillography> OscillographyBlocks
        {
            get
            {
                if (OscillographyHandler == null) return null;
                return OscillographyHandler.OscillographyBlocks;
            }
        }

        /// <summary>
        /// Null until reading is first started, which is why most chart handlers check it before
        /// use.
        /// </summary>
        public OscillographyChart OscillographyChart { get; private set; }

        /// <summary>
        /// Set to true when reading starts; nothing in this class sets it back to false.
        /// </summary>
        public bool GridOn { get; set; }
        public event PropertyChangedEventHandler PropertyChanged;
        public event OscillographyLogicEventHandler Closed;
        /// <summary>
        /// Raised only when a subscriber exists at start time; without one, _initialized stays
        /// false and every later start builds another chart.
        /// </summary>
        public event OscillographyChartEventHandler ChartInitialized;
        public event EventHandler ChartClosed;


        /// <summary>
        /// Only loads the XAML; the handler and the block buttons are left unset.
        /// </summary>
        public OscillographyTab()
        {
            InitializeComponent();
        }

        /// <summary>
        /// True once the current chart has been handed to ChartInitialized subscribers; cleared by
        /// both close paths so a fresh chart is created afterwards.
        /// </summary>
        bool _initialized = false;

        /// <summary>
        /// Builds the logic object, fills the quantity buttons and leaves the chart tools disabled
        /// until reading starts.
        /// </summary>
        public OscillographyTab(System.Collections.Generic.List<OscillographyAxis> list, Meter CurrentEquipment)
            : this()
        {
            OscillographyHandler = new OscillographyLogic(list, CurrentEquipment);
            // Re-raises the handler's notifications with the handler, not this tab, as sender.
            OscillographyHandler.PropertyChanged += (sender, e) =>
            {
                PropertyChanged?.Invoke(sender, e);
            };
            Populate(OscillographyHandler);
            SetRibbon(false);
            // The secondary-axis filter is shown only when at least one axis in the list is
            // positioned as Secondary.
            if (OscillographyHandler.AxisList.Where(x => x.AxisPosition == LineChartView.Axis.Secondary).Count() <= 0)
            {
                this.ddwFiltroEixoSecundario.Visibility = Visibility.Collapsed;
            }
            else
            {
                this.ddwFiltroEixoSecundario.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Does the same as Close(): clears _initialized and passes the handler to Closed
        /// subscribers.
        /// </summary>
        private void btnFecharInstantaneas_Click(object sender, RoutedEventArgs e)
        {
            this._initialized = false;
            if (Closed != null)
                Closed(this, new OscillographyLogicEventArgs(OscillographyHandler));
        }

        /// <summary>
        /// Runs when reading starts, including through Start and ResumeReading, which set
        /// IsChecked.
        /// </summary>
        private void btnStartOscillographyReading_Checked(object sender, RoutedEventArgs e)
        {
            GridOn = true;
            if (!_initialized)
            {
                // Uses the first primary and first secondary axis; FirstOrDefault passes null when
                // a position has no axis.
                OscillographyChart = new OscillographyChart(
                        OscillographyHandler.AxisList.Where(x => x.AxisPosition == LineChartView.Axis.Primary).FirstOrDefault(),
                        OscillographyHandler.AxisList.Where(x => x.AxisPosition == LineChartView.Axis.Secondary).FirstOrDefault()
                        );
            }
            if (PropertyChanged != null) PropertyChanged(this, new PropertyChangedEventArgs("GridOn"));
            if (ChartInitialized != null && !_initialized)
            {
                ChartInitialized(this, new OscillographyChartEventArgs(OscillographyChart, OscillographyHandler.GetEquipmentString(), this));
                _initialized = true;
            }

            // The status is shown while setup runs and is cleared by Utils.ClearStatus at the end
            // of this handler.
            StatusHandler.Default.Status = new ActivityStatus() { Title = (LocalizedString)"START Oscilografia" };

            SetRibbon(true);
            // Starts the handler's timer with an argument of 200; each tick raises TimerTick,
            // handled below.
            OscillographyHandler.StartTimer(200);
            // Removing before adding keeps exactly one subscription when reading is stopped and
            // restarted; without the removal each restart would add one more redraw per tick.
            OscillographyHandler.TimerTick -= OscillographyHandler_TimerTick;
            OscillographyHandler.TimerTick += OscillographyHandler_TimerTick;
            Utils.ClearStatus();
        }

        /// <summary>
        /// Starts reading through the button's Checked handler, then checks every quantity button.
        /// </summary>
        public void Start()
        {
            this.btnStartOscillographyReading.IsChecked = true;
            // Passes null event args, which the select-all handler never reads.
            btnSelecionarTodas_Click(this, null);
        }

        /// <summary>
        /// Enables or disables the ToolsOscilography group as a whole.
        /// </summary>
        private void SetRibbon(bool enable)
        {
            ToolsOscilography.IsEnabled = enable;
        }

        /// <summary>
        /// Subscribed only after the start handler has created the chart, so OscillographyChart is
        /// set on each tick.
        /// </summary>
        private void OscillographyHandler_TimerTick(object sender, EventArgs e)
        {
            OscillographyChart.RedrawOscillography(OscillographyHandler.ActiveBlocks);
        }

        /// <summary>
        /// Stops the timer only; the chart, the tick subscription and the enabled tools are kept,
        /// so a restart resumes on the same chart.
        /// </summary>
        private void btnStartOscillographyReading_Unchecked(object sender, RoutedEventArgs e)
        {
            StatusHandler.Default.Status = new ActivityStatus("STOP Oscilografia");
            OscillographyHandler.StopTimer();
        }

        /// <summary>
        /// Adds one toggle button per block to oscillographyGroup without clearing what is already
        /// there, so calling it twice duplicates the buttons.
        /// </summary>
        internal void Populate(OscillographyLogic oscLogic)
        {
            if (PropertyChanged != null) PropertyChanged(this, new PropertyChangedEventArgs("OscillographyBlocks"));
            foreach (Oscillography osc in oscLogic.OscillographyBlocks)
            {
                // Only the three phase-voltage icon paths get a tooltip; all other blocks keep an
                // empty one.
                string text = "";
                if (osc.IconPath== "img\\Instantanea\\32_Tensao_Va.png")
                {
                    text = "Van/Uab";
                }
                else if (osc.IconPath == "img\\Instantanea\\32_Tensao_Vb.png")
                {
                    text = "Vbn/Ubc";
                }
                else if (osc.IconPath == "img\\Instantanea\\32_Tensao_Vc.png")
                {
                    text = "Vcn/Uca";
                }
                // The block is stored as DataContext so the Checked and Unchecked lambdas can
                // recover it from the sender.
                ToggleButton tgbOsc = new ToggleButton()
                {
                    Header = Utils.StringLocalizavel(osc.QuantityName),
                    LargeIcon = osc.IconPath,
                    DataContext = osc,
                    ToolTip = text
                };
                // Adds the selected block to the shared ActiveBlocks list that the timer redraw
                // reads.
                tgbOsc.Checked += (src, ev) =>
                {
                    Oscillography selected = (src as ToggleButton).DataContext as Oscillography;
                    StatusHandler.Default.Status = new ActivityStatus
                    {
                        Title = (LocalizedString)string.Format("Grandeza Adicionada : {0} ",
                        selected.QuantityName)
                    };

                    // Locking on the list object keeps this add and the removal below from running
                    // at the same time.
                    lock (oscLogic.ActiveBlocks)
                        try
                        {
                            oscLogic.ActiveBlocks.Add(selected);
                            Utils.ClearStatus();
                        }
                        catch (PnPAL.PnPALException ex)
                        {
                            ErrorStatus err = new ErrorStatus
                            {
                                ErrorCode = ErrorStatus.GetErrorCode(ErrorCodes.Modules.Online, ErrorCodes.Operations.ReadFromEquip,
                                ErrorCodes.Error.ErroModbus, ErrorStatus.ErrorSeverity.Expected)
                            };
                            Utils.ShowErrorModbus(ex, err);
                        }
                };

                // Removes the block from ActiveBlocks and, if a chart exists, removes its series
                // so the trace disappears at once instead of on the next redraw.
                tgbOsc.Unchecked += (src, ev) =>
                {
                    Oscillography unselected = (src as ToggleButton).DataContext as Oscillography;
                    StatusHandler.Default.Status = new ActivityStatus
                    {
                        Title = (LocalizedString)string.Format("Grandeza Removida : {0} ",
                        unselected.QuantityName)
                    };
                    lock (oscLogic.ActiveBlocks)
                    {
                        oscLogic.ActiveBlocks.Remove(unselected);
                        if (OscillographyChart != null)
                            OscillographyChart.RemoveSeries(unselected);
                    }
                };

                // The select-all and remove-all handlers cast each of these items to ToggleButton.
                oscillographyGroup.Items.Add(tgbOsc);

            }
        }

        #region Events
        private void RibbonTabItem_Unselected(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Dashes major and minor gridlines on axes 0 and 1, but only when a chart with at least
        /// two axes exists.
        /// </summary>
        private void btnActivateGrid_Checked(object sender, RoutedEventArgs e)
        {
            if (OscillographyChart != null && OscillographyChart.plot.Axes.Count >= 2)
            {
                OscillographyChart.plot.Axes[0].MajorGridlineStyle = OxyPlot.LineStyle.Dash;
                OscillographyChart.plot.Axes[0].MinorGridlineStyle = OxyPlot.LineStyle.Dash;
                OscillographyChart.plot.Axes[1].MajorGridlineStyle = OxyPlot.LineStyle.Dash;
                OscillographyChart.plot.Axes[1].MinorGridlineStyle = OxyPlot.LineStyle.Dash;
            }
            else
            {
                // With no usable chart the button unchecks itself; the resulting Unchecked handler
                // fails the same test and changes nothing.
                this.btnActivateGrid.IsChecked = false;
            }
        }

        /// <summary>
        /// Turns off the same gridlines set by the Checked handler.
        /// </summary>
        private void btnActivateGrid_Unchecked(object sender, RoutedEventArgs e)
        {
            if (OscillographyChart != null && OscillographyChart.plot.Axes.Count >= 2)
            {
                OscillographyChart.plot.Axes[0].MajorGridlineStyle = OxyPlot.LineStyle.None;
                OscillographyChart.plot.Axes[0].MinorGridlineStyle = OxyPlot.LineStyle.None;
                OscillographyChart.plot.Axes[1].MajorGridlineStyle = OxyPlot.LineStyle.None;
                OscillographyChart.plot.Axes[1].MinorGridlineStyle = OxyPlot.LineStyle.None;
            }
        }

        private void btnSizeToFit_Click(object sender, RoutedEventArgs e)
        {
            if (OscillographyChart != null)
                OscillographyChart.ResetAllAxes();
        }

        /// <summary>
        /// Zooms every axis by 1.1 here and by 0.9 in the zoom-out handler below.
        /// </summary>
        private void btnMaisZoom_Click(object sender, RoutedEventArgs e)
        {
            if (OscillographyChart != null)
                OscillographyChart.ZoomAllAxes(1.1);
        }

        private void btnMenosZoom_Click(object sender, RoutedEventArgs e)
        {
            if (OscillographyChart != null)
                OscillographyChart.ZoomAllAxes(0.9);
        }

        /// <summary>
        /// Applies the typed min/max to chart axis 1 and closes the primary filter dropdown.
        /// double.TryParse without a provider follows the current culture's decimal separator.
        /// Example: min "0", max "250" sets the axis to 0..250; equal values are accepted.
        /// </summary>
        private void btnAplicarFiltroGraficoAmplitude_Click(object sender, RoutedEventArgs e)
        {
            double filtroMaximo, filtroMinimo;
            if (double.TryParse(this.txtFiltroAmplitudeMin.Text, out filtroMinimo)
                && double.TryParse(this.txtFiltroAmplitudeMax.Text, out filtroMaximo))
            {
                if (filtroMinimo <= filtroMaximo)
                {
                    OscillographyChart.Zoom(OscillographyChart.plot.Axes[1], filtroMinimo, filtroMaximo); //se o indice do eixo tiver errado nao vai funcionar
                    Utils.ClearStatus();
                    this.ddwFiltroEixoPrimario.IsDropDownOpen = false;
                }
                else
                {
                    StatusHandler.Default.Status = new ErrorStatus
                    {
                        Title = (LocalizedString)"ERROR_FiltroInvalido",
                        Description = (LocalizedString)"ERROR_FiltroInvalido",
                        Severity = ErrorStatus.ErrorSeverity.Alarming,
                        InnerException = null,
                        ErrorCode = ErrorStatus.GetErrorCode(ErrorCodes.Modules.Charts,
                        ErrorCodes.Operations.GraphicManipulation,
                        ErrorCodes.Error.InvalidOperation,
                        ErrorStatus.ErrorSeverity.Expected)
                    };
                }
            }
            else if (this.txtFiltroAmplitudeMin.Text == string.Empty || this.txtFiltroAmplitudeMax.Text == string.Empty)
            {
                StatusHandler.Default.Status = new ErrorStatus
                {
                    Title = (LocalizedString)"ERROR_FiltroVazio",
                    Description = (LocalizedString)"ERROR_FiltroVazio",
                    Severity = ErrorStatus.ErrorSeverity.Alarming,
                    InnerException = null,
                    ErrorCode = ErrorStatus.GetErrorCode(ErrorCodes.Modules.Charts,
                    ErrorCodes.Operations.GraphicManipulation,
                    ErrorCodes.Error.InvalidOperation,
                    ErrorStatus.ErrorSeverity.Expected)
                };
            }
            else
            {
                StatusHandler.Default.Status = new ErrorStatus
                {
                    Title = (LocalizedString)"ERROR_FiltroVazio",
                    Description = (LocalizedString)"ERROR_FiltroVazio",
                    Severity = ErrorStatus.ErrorSeverity.Alarming,
                    InnerException = null,
                    ErrorCode = ErrorStatus.GetErrorCode(ErrorCodes.Modules.Charts,
                    ErrorCodes.Operations.GraphicManipulation,
                    ErrorCodes.Error.InvalidOperation,
                    ErrorStatus.ErrorSeverity.Expected)
                };
            }
        }

        /// <summary>
        /// Same checks and messages as the primary filter, but reads the secondary text boxes,
        /// applies them to axis 2 and closes the secondary dropdown.
        /// </summary>
        private void btnAplicarFiltroGraficoAmplitudeSecundario_Click(object sender, RoutedEventArgs e)
        {
            double filtroMaximo, filtroMinimo;
            if (double.TryParse(this.txtFiltroAmplitudeSecundarioMin.Text, out filtroMinimo)
                && double.TryParse(this.txtFiltroAmplitudeSecundarioMax.Text, out filtroMaximo))
            {
                if (filtroMinimo <= filtroMaximo)
                {
                    OscillographyChart.Zoom(OscillographyChart.plot.Axes[2], filtroMinimo, filtroMaximo); //se o indice do eixo tiver errado nao vai funcionar
                    Utils.ClearStatus();
                    this.ddwFiltroEixoSecundario.IsDropDownOpen = false;
                }
                else
                {
                    StatusHandler.Default.Status = new ErrorStatus
                    {
                        Title = (LocalizedString)"ERROR_FiltroInvalido",
                        Description = (LocalizedString)"ERROR_FiltroInvalido",
                        Severity = ErrorStatus.ErrorSeverity.Alarming,
                        InnerException = null,
                        ErrorCode = ErrorStatus.GetErrorCode(ErrorCodes.Modules.Charts,
                        ErrorCodes.Operations.GraphicManipulation,
                        ErrorCodes.Error.InvalidOperation,
                        ErrorStatus.ErrorSeverity.Expected)
                    };
                }
            }
            else if (this.txtFiltroAmplitudeSecundarioMin.Text == string.Empty || this.txtFiltroAmplitudeSecundarioMax.Text == string.Empty)
            {
                StatusHandler.Default.Status = new ErrorStatus
                {
                    Title = (LocalizedString)"ERROR_FiltroVazio",
                    Description = (LocalizedString)"ERROR_FiltroVazio",
                    Severity = ErrorStatus.ErrorSeverity.Alarming,
                    InnerException = null,
                    ErrorCode = ErrorStatus.GetErrorCode(ErrorCodes.Modules.Charts,
                    ErrorCodes.Operations.GraphicManipulation,
                    ErrorCodes.Error.InvalidOperation,
                    ErrorStatus.ErrorSeverity.Expected)
                };
            }
            else
            {
                StatusHandler.Default.Status = new ErrorStatus
                {
                    Title = (LocalizedString)"ERROR_FiltroVazio",
                    Description = (LocalizedString)"ERROR_FiltroVazio",
                    Severity = ErrorStatus.ErrorSeverity.Alarming,
                    InnerException = null,
                    ErrorCode = ErrorStatus.GetErrorCode(ErrorCodes.Modules.Charts,
                    ErrorCodes.Operations.GraphicManipulation,
                    ErrorCodes.Error.InvalidOperation,
                    ErrorStatus.ErrorSeverity.Expected)
                };
            }
        }

        /// <summary>
        /// Setting IsChecked raises each button's Checked lambda, so all blocks are added to
        /// ActiveBlocks one by one.
        /// </summary>
        private void btnSelecionarTodas_Click(object sender, RoutedEventArgs e)
        {
            foreach (ToggleButton item in this.oscillographyGroup.Items)
            {
                item.IsChecked = true;
            }
        }

        /// <summary>
        /// Each change raises the Unchecked lambda, which removes the block and its series from the
        /// chart.
        /// </summary>
        private void btnRemoverTodas_Click(object sender, RoutedEventArgs e)
        {
            foreach (ToggleButton item in this.oscillographyGroup.Items)
            {
                item.IsChecked = false;
            }
        }
        #endregion

        #region IInstantaneousTab implementations

        public ImageSource AvalonTabIcon { get; set; }
        public CustomListViewItem AvalonMeter { get; set; }
        /// <summary>
        /// Returns null when Header holds something other than a string.
        /// </summary>
        public string AvalonTabTitle
        {
            get
            {
                return Header as string;
            }
        }

        /// <summary>
        /// Resets _initialized before notifying, so reopening starts with a new chart.
        /// </summary>
        public void Close()
        {
            _initialized = false;
            if (Closed != null)
                Closed(this, new OscillographyLogicEventArgs(OscillographyHandler));
        }

        /// <summary>
        /// Goes through the start button's Checked handler rather than starting the timer directly.
        /// </summary>
        public void ResumeReading()
        {
            this.btnStartOscillographyReading.IsChecked = true;
        }

        /// <summary>
        /// Goes through the Unchecked handler, which stops the timer and sets the stop status.
        /// </summary>
        public void StopReading()
        {
            this.btnStartOscillographyReading.IsChecked = false;

        }

        #endregion
        /// <summary>
        /// Starts as true; the setter raises PropertyChanged on every assignment, even when the
        /// value is unchanged.
        /// </summary>
        bool _isDocumentOpen = true;
        public bool IsDocumentOpen
        {
            get
            {
                return _isDocumentOpen;
            }
            set
            {
                _isDocumentOpen = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("IsDocumentOpen"));
            }
        }

        /// <summary>
        /// Exports the current chart to PNG after the user picks a file name.
        /// </summary>
        private void btnExportarPng_Click(object sender, RoutedEventArgs e)
        {
            StatusHandler.Default.Status = new ActivityStatus() { Title = (LocalizedString)"Exportar PNG Clicked" };
            PowerSaveDialog PowerDialog = new PowerSaveDialog(PowerSaveDialog.TipoArquivo.PNG, Utils.StringLocalizavel("SALVAR_PNG"), string.Empty, null);
            if (PowerDialog.Execute.GetValueOrDefault())
            {
                string filenameAvalon = PowerDialog.FileName;
                // Replaces the last four characters of the chosen name with ".png": "trace.png"
                // stays the same and "trace.abc" becomes "trace.png". The name must have at least
                // four characters.
                string FilenameOxy = $"{filenameAvalon.Substring(0, filenameAvalon.Length - 4)}.png";

                // The title with equipment name and current time exists only for the export and is
                // cleared right after, so the on-screen chart stays untitled.
                OscillographyChart.plot.TitleFontSize = 12.0;
                OscillographyChart.plot.Title = $"{(System.Windows.Application.Current.MainWindow as MainWindow).CurrentEquipment.EquipmentName} ({DateTime.Now.ToString()})";
                // Renders at the chart's current on-screen size, on a white background, at 96 dpi.
                OxyPlot.Wpf.PngExporter.Export(OscillographyChart.plot, FilenameOxy, (int)OscillographyChart.ActualWidth, (int)OscillographyChart.ActualHeight, OxyPlot.OxyColor.FromRgb(255, 255, 255), 96);
                OscillographyChart.plot.Title = string.Empty;
            }
        }
    }

    /// <summary>
    /// Carries the tab's logic object to Closed subscribers.
    /// </summary>
    public class OscillographyLogicEventArgs : EventArgs
    {
        public OscillographyLogic Logic { get; private set; }

        public OscillographyLogicEventArgs(OscillographyLogic logic)
        {
            Logic = logic;
        }
    }

    /// <summary>
    /// Carries the new chart, the handler's equipment text and the tab itself to ChartInitialized
    /// subscribers so they can host the chart.
    /// </summary>
    public class OscillographyChartEventArgs : EventArgs
    {
        public OscillographyChart Chart { get; private set; }
        public string EquipmentString { get; private set; }
        public IInstantaneousTab InstantaneousTab { get; private set; }

        public OscillographyChartEventArgs(OscillographyChart chart, string EquipmentString, IInstantaneousTab tab)
        {
            Chart = chart;
            this.EquipmentString = EquipmentString;
            this.InstantaneousTab = tab;
        }
    }
}
