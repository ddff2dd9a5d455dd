/*
 * A ribbon tab that shows live harmonic histograms for a meter and lets the user pick which
 * harmonic orders to display, zoom, filter by amplitude, toggle grid lines and export PNGs. The
 * parameterized constructor builds a HarmonicsLogic from the plot list, seeds the default orders,
 * and fills the ribbon with one toggle per block plus amplitude filter dropdowns. Checking the
 * start button builds a HarmonicHistogram for each block, raises ChartInitialized once, enables
 * the toggles and starts a 1000 ms timer whose ticks redraw every chart. Order changes from the
 * text box, parity buttons or THD toggle all pass through SetVisibleHarmonics and a ResetPlot per
 * chart. Toggle handlers resize rows of _grdHarmonic by block Index, so that grid needs one row
 * per block before any toggle changes state.
 */
using Fluent;
using DorroVik;
using OxyPlot;
using PnPAL;
using DorroVik.Controls;
using DorroVik.Core;
using DorroVik.StatusServices;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media.Imaging;
using System.Reflection;

namespace DorroVik.Instantanea.Harmonics
{
    [System.Reflection.Obfuscation(Feature = "renaming")]
    public partial class HarmonicsTab : RibbonTabItem, IInstantaneousTab, INotifyPropertyChanged
    {
        /// <summary>
        /// Stays false until ChartInitialized has been raised. While false, InitializeCharts
        /// discards and rebuilds every chart. Closing resets it, so the next start builds fresh
        /// charts and raises the event again.
        /// </summary>
        private bool _initialized = false;
        /// <summary>
        /// Container whose row i hosts the chart of the block whose Index is i. Populate assigns
        /// those indices, and the toggle handlers set row heights through them. SetNewGrid can
        /// replace it.
        /// </summary>
        public Grid _grdHarmonic;
        public bool ContainsVoltage;
        public bool ContainsCurrent;
        /// <summary>
        /// Backs IsDocumentOpen. Starts as true.
        /// </summary>
        private bool _isDocumentOpen = true;
        /// <summary>
        /// Raised by the close button and by Close(). It carries the HarmonicsLogic so the receiver
        /// can act on it.
        /// </summary>
        public event HarmonicLogicEventHandler Closed;

        /// <summary>
        /// Raised from the start handler at most once per _initialized cycle, after the charts
        /// exist. It hands over the blocks, the equipment string and this tab.
        /// </summary>
        public event HarmonicChartEventHandler ChartInitialized;

        public event EventHandler ChartClosed;

        /// <summary>
        /// Set to true when reading starts, and PropertyChanged is raised for it there. The
        /// auto-property setter itself does not notify.
        /// </summary>
        public bool GridOn { get; set; }

        /// <summary>
        /// Charts built by InitializeCharts, in the same order as HarmonicsBlocks. Cleared before
        /// each rebuild so it never holds charts from an earlier build.
        /// </summary>
        private List<HarmonicHistogram> _histograms = new List<HarmonicHistogram>();

        /// <summary>
        /// Assigned only by the parameterized constructor. After the parameterless constructor
        /// alone it is null, and only the show/hide handlers check for that.
        /// </summary>
        private HarmonicsLogic _harmonicLogic;


        /// <summary>
        /// Loads the XAML. The other constructor chains here so named controls such as btnShowTHD
        /// exist before it touches them.
        /// </summary>
        public HarmonicsTab()
        {
            InitializeComponent();

        }

        /// <summary>
        /// Alternate layout path. It builds charts without titles, with THD and table off and the
        /// chart shown, then stacks each one into a new row of a fresh _grdHarmonic. Row i receives
        /// _histograms[i], which matches block Index i because both follow HarmonicsBlocks order.
        /// </summary>
        public void InitializeTab()
        {
            InitializeCharts(false, false, false, true);

            _grdHarmonic = new Grid();
            for (int i = 0; i < _histograms.Count; i++)
            {
                HarmonicHistogram x = _histograms[i];
                // Draws the legend inside the plot area, so it does not take width from the
                // stacked charts.
                x.Chart.Model.LegendPlacement = LegendPlacement.Inside;
                _grdHarmonic.RowDefinitions.Add(new RowDefinition());
                _grdHarmonic.Children.Add(x);
                Grid.SetRow(x, i);
            }

            // Matches the showTHD=false used when building the charts, so later ResetPlot calls
            // keep THD hidden.
            _harmonicLogic.ShowTHD = false;
            // Applies dashed grid lines whatever the grid button's state.
            SetGrid();
        }

        /// <summary>
        /// Starts only the timer. Each tick dereferences every block's Chart, so charts must
        /// already exist through InitializeTab or the start button.
        /// </summary>
        public void Start()
        {
            StartTimer();
        }

        /// <summary>
        /// Order matters: the logic must exist before AssignDefault and Populate read it. The
        /// standard orders are applied again after Populate has built the ribbon.
        /// </summary>
        public HarmonicsTab(HarmonicsPlotList list, Meter CurrentEquipment) : this()
        {

            _harmonicLogic = new HarmonicsLogic(list.PlotList, CurrentEquipment, list.ReadInOneBlock);

            AssignDefault(list.StandardOrders);
            Populate(this._harmonicLogic);

            _harmonicLogic.SetVisibleHarmonics(_harmonicLogic.ValidateHarmonicsRange(list.StandardOrders));

            // THD is offered if any phase of any plot has a non-null THDAddress. For example, with
            // two plots where only one phase of one plot has an address, the button is enabled and
            // checked and ShowTHD becomes true.
            if (list.PlotList.Where(x => x.HarmonicsPhaseList.Where(y => y.THDAddress != null).Count() > 0).Count() > 0)
            {
                btnShowTHD.IsEnabled = true;
                btnShowTHD.IsChecked = true;
                _harmonicLogic.ShowTHD = true;
            }
            else
            {
                btnShowTHD.IsEnabled = false;
                btnShowTHD.IsChecked = false;
                _harmonicLogic.ShowTHD = false;
            }

            // Both buttons start checked, so when InitializeCharts reads them as defaults, new
            // charts show both table and chart.
            btnShowHideChart.IsChecked = true;
            btnShowHideTable.IsChecked = true;
        }

        /// <summary>
        /// Parses the standard orders string. It sets the allowed range, records the result as
        /// _originalOrders and makes it visible. The normalized text goes both into the text box
        /// and into btnPatterns.Tag, which btnPatterns_Click later restores.
        /// </summary>
        private void AssignDefault(string StandardOrders)
        {
            _harmonicLogic.SetMaxMinimum(StandardOrders);

            List<int> _orders = _harmonicLogic.ValidateHarmonicsRange(StandardOrders);

            _harmonicLogic._originalOrders = _orders;

            _harmonicLogic.SetVisibleHarmonics(_orders);
            var text = _harmonicLogic.NormalizedTextOrders();

            btnPatterns.Tag = text;
            txtHarmonics.Text = text;
        }

        /// <summary>
        /// Same effect as Close(): resets _initialized and raises Closed.
        /// </summary>
        private void btnFecharInstantaneas_Click(object sender, RoutedEventArgs e)
        {
            _initialized = false;
            Closed?.Invoke(this, new HarmonicLogicEventArgs(_harmonicLogic));
        }

        /// <summary>
        /// Stops the timer only when it is running. The start button's Unchecked handler stops it
        /// unconditionally.
        /// </summary>
        public void Stop()
        {
             if (_harmonicLogic.IsRunning)
                  _harmonicLogic.StopTimer();
        }

        private void RibbonTabItem_Selected(object sender, RoutedEventArgs e)
        {
        }

        private void RibbonTabItem_Unselected(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Numbers the blocks 0..n-1 and adds one toggle per block, tagged with that block. Toggles
        /// start disabled and unchecked; the start handler enables and checks them. Blocks named
        /// for voltage or current harmonics also get an amplitude filter dropdown in ToolsGroup.
        /// </summary>
        internal void Populate(HarmonicsLogic _logic)
        {
            var i = 0;
            foreach (HarmonicsPlot HarmonicsPlot in _logic.HarmonicsBlocks)
            {
                HarmonicsPlot.Index = i;
                i++;
                var Toggle = new ToggleButton
                {
                    Header = Utils.StringLocalizavel(HarmonicsPlot.LocalizedName),
                    LargeIcon = HarmonicsPlot.IconPath,
                    Tag = HarmonicsPlot,
                    IsEnabled = false,
                    IsChecked = false
                };


                // Checking a toggle shows its chart, marks the block visible, gives its row a star
                // height so visible charts share the space equally, and enables the ribbon groups.
                Toggle.Checked += (src, ev) =>
                {
                    ((src as ToggleButton).Tag as HarmonicsPlot).Chart.GetUIContent().Visibility = Visibility.Visible;
                    ((src as ToggleButton).Tag as HarmonicsPlot).IsVisible = true;

                    var index = ((src as ToggleButton).Tag as HarmonicsPlot).Index;
                    _grdHarmonic.RowDefinitions[index].Height = new GridLength(1, GridUnitType.Star);

                    // The block was just marked visible, so this check always holds here and the
                    // groups are enabled.
                    if (_logic.HarmonicsBlocks.Exists(x => x.IsVisible))
                        SetRibbon(true);
                };

                // Unchecking collapses the chart and marks the block hidden. If no block remains
                // visible, the control and tool groups are disabled.
                Toggle.Unchecked += (src, ev) =>
                {
                    ((src as ToggleButton).Tag as HarmonicsPlot).Chart.GetUIContent().Visibility = Visibility.Collapsed;
                    ((src as ToggleButton).Tag as HarmonicsPlot).IsVisible = false;

                    if (!_logic.HarmonicsBlocks.Exists(x => x.IsVisible))
                        SetRibbon(false);
                    
                    var index = ((src as ToggleButton).Tag as HarmonicsPlot).Index;
                    // Auto height lets the row of a collapsed chart shrink to nothing.
                    _grdHarmonic.RowDefinitions[index].Height = GridLength.Auto;
                };
                                                

                harmonicsGroup.Items.Add(Toggle);
                // One relative-URI image shared by both filter dropdowns created for this block.
                BitmapImage image = new BitmapImage(new Uri("..\\img\\Grafico\\32_size_vertical.png", UriKind.Relative));

                // The voltage filter exists only for a block with exactly this LocalizedName. A
                // one-way binding with a converter ties the dropdown's IsEnabled to the toggle's
                // IsChecked.
                if (HarmonicsPlot.LocalizedName == "GRAFICO_HarmonicosTensao")
                {
                    DropDownButton filter = new DropDownButton
                    {
                        Header = Utils.StringLocalizavel("HARMONICOS_FiltroTensao"),
                        LargeIcon = image
                    };

                    FilterButtonGrid gridbtn = new FilterButtonGrid();
                    BindingOperations.SetBinding(filter, IsEnabledProperty, new Binding
                    {
                        Source = Toggle,
                        Path = new PropertyPath("IsChecked"),
                        Mode = BindingMode.OneWay,
                        Converter = Utils.cvtBooleanEnabled
                    });
                    // The apply handler finds its block again by the same name, not by this loop's
                    // index.
                    gridbtn.Apply += new RoutedEventHandler(btnHarmonicApplyFilter_Click);
                    filter.Items.Add(gridbtn);
                    ToolsGroup.Items.Add(filter);
                }

                // Same construction for the current block. Its Apply is routed to the secondary
                // filter handler.
                if (HarmonicsPlot.LocalizedName == "GRAFICO_HarmonicosCorrente")
                {
                    DropDownButton filter = new DropDownButton
                    {
                        Header = Utils.StringLocalizavel("HARMONICOS_FiltroCorrente"),
                        LargeIcon = image
                    };

                    FilterButtonGrid gridbtn = new FilterButtonGrid();
                    BindingOperations.SetBinding(filter, IsEnabledProperty, new Binding
                    {
                        Source = Toggle,
                        Path = new PropertyPath("IsChecked"),
                        Mode = BindingMode.OneWay,
                        Converter = Utils.cvtBooleanEnabled
                    });
                    gridbtn.Apply += new RoutedEventHandler(btnHarmonicApplySecondaryFilter_Click);
                    filter.Items.Add(gridbtn);
                    ToolsGroup.Items.Add(filter);
                }
            }
            // Groups stay disabled until some toggle is checked.
            SetRibbon(false);
            ChangeParityButtons();
        }
        
        /// <summary>
        /// Even and odd share one ExistParity result, so both are enabled together or neither is.
        /// </summary>
        private void ChangeParityButtons()
        {
            btnApplyEven.IsEnabled = _harmonicLogic.ExistParity();
            btnApplyOdd.IsEnabled  = _harmonicLogic.ExistParity();
        }

        private void SetRibbon(bool Enabled)
        {
            ControlGroup.IsEnabled = Enabled;
            ToolsGroup.IsEnabled = Enabled;
        }

        /// <summary>
        /// Parses the typed orders; a null result means the text was rejected and an error status
        /// is posted. Otherwise the orders become visible and each existing chart is rebuilt with
        /// the global ShowTHD flag. Unlike ChangeOrders, this path does not check per block whether
        /// any THD address exists.
        /// </summary>
        private void btnApplyChanges_Click(object sender, RoutedEventArgs e)
        {
            List<int> _orders = _harmonicLogic.ValidateHarmonicsRange(txtHarmonics.Text);

            if (_orders != null)
            {
                _harmonicLogic.SetVisibleHarmonics(_orders);
                foreach (HarmonicsPlot HarmonicsPlot in _harmonicLogic.HarmonicsBlocks)
                {
                    if (HarmonicsPlot.Chart != null)
                        HarmonicsPlot.Chart.ResetPlot(_orders, HarmonicsPlot.HarmonicsPhaseList, Utils.StringLocalizavel(HarmonicsPlot.LocalizedName), _harmonicLogic.ShowTHD);
                }

                // After the charts are rebuilt, grid styling is applied again when the grid button
                // is checked.
                if (btnHarmonicGrid.IsChecked.GetValueOrDefault())
                    SetGrid();

                Utils.ClearStatus();
            }
            else
            {
                StatusHandler.Default.Status = new ErrorStatus
                {
                    Title = "ERROR_InvalidOperation",
                    Description = "ERROR_ParseIncorreto_Desc",
                    Severity = ErrorStatus.ErrorSeverity.Expected,
                    InnerException = null,
                    ErrorCode = ErrorStatus.GetErrorCode(ErrorCodes.Modules.Online, ErrorCodes.Operations.Parse, ErrorCodes.Error.InvalidOperation, ErrorStatus.ErrorSeverity.Expected)
                };
            }
            // Parity buttons are re-evaluated after every attempt, whether the text was accepted
            // or rejected.
            ChangeParityButtons();
        }

        /// <summary>
        /// A non-null argument overrides its setting. When null, THD comes from the block's first
        /// phase and ShowTHD, and table and chart visibility come from the show/hide buttons. Each
        /// block must have at least one phase, because index 0 supplies the THD address and
        /// AvailableOrders. Once _initialized is true, the call does nothing.
        /// </summary>
        private void InitializeCharts(bool hasPlotTitle = true, bool? showTHD = null, bool? showTable = null, bool? showChart = null)
        {
            if (!_initialized)
                _histograms.Clear();
            foreach (HarmonicsPlot block in _harmonicLogic.HarmonicsBlocks)
            {
                // Charts are rebuilt and _histograms is refilled on every call while _initialized
                // is false. It only turns true after ChartInitialized has been raised with at
                // least one subscriber.
                if (!_initialized)
                {
                    // For example, with ShowTHD true but an empty THD address on phase 0, THD is
                    // off for that block.
                    var _showTHD = showTHD.HasValue ? showTHD.Value : (!string.IsNullOrEmpty(block.HarmonicsPhaseList[0].THDAddress) && _harmonicLogic.ShowTHD);
                    var _showTable = showTable.HasValue ? showTable.Value : btnShowHideTable.IsChecked.GetValueOrDefault();
                    var _showChart = showChart.HasValue ? showChart.Value : btnShowHideChart.IsChecked.GetValueOrDefault();
                    // A null title leaves the plot untitled. InitializeTab passes false here.
                    var _title = hasPlotTitle ? Utils.StringLocalizavel(block.LocalizedName) : (string)null;
                    block.Chart = new HarmonicHistogram(block.HarmonicsPhaseList[0].AvailableOrders, 
                                                            block.HarmonicsPhaseList, _title, _showTHD, _showTable, _showChart);
                    _histograms.Add(block.Chart as HarmonicHistogram);
                }
            }
        }

        /// <summary>
        /// Sequence: mark GridOn, build charts if not yet initialized, apply grid if checked, raise
        /// ChartInitialized once, notify, then check and enable every block toggle and start the
        /// timer.
        /// </summary>
        private void btnStartHarmonicReading_Checked(object sender, RoutedEventArgs e)
        {
            this.GridOn = true;

            this.InitializeCharts();

            if (btnHarmonicGrid.IsChecked.GetValueOrDefault())
                btnHarmonicGrid_Checked(sender, e);

            // With no subscriber, _initialized stays false, so the next start rebuilds every
            // chart.
            if (this.ChartInitialized != null && !_initialized)
            {
                this.ChartInitialized(this, new HarmonicChartEventArgs(_harmonicLogic.HarmonicsBlocks, _harmonicLogic.GetEquipmentString(), this));
                _initialized = true;
            }                                                                                                                                

            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("GridOn"));

            StatusHandler.Default.Status = new ActivityStatus
            {
                Title = "START Harmonics Reading"
            };

            // Every item is cast to ToggleButton; Populate adds only toggles here. Checking each
            // one runs its Checked handler, which sets row heights in _grdHarmonic.
            foreach (ToggleButton btn in harmonicsGroup.Items)
            {
                btn.IsChecked = true;
                btn.IsEnabled = true;
            }

            StartTimer();
            Utils.ClearStatus();
        }

        /// <summary>
        /// Ticks every 1000 ms. Removing the handler before adding it keeps exactly one
        /// subscription from this tab, however many times reading restarts.
        /// </summary>
        private void StartTimer()
        {
            _harmonicLogic.StartTimer(1000);
            _harmonicLogic.TimerTick -= HarmonicsHandler_TimerTick;
            _harmonicLogic.TimerTick += HarmonicsHandler_TimerTick;
        }

        /// <summary>
        /// Redraws every block, visible or not, with the current ShowTHD, so every block must
        /// already have a Chart.
        /// </summary>
        private void HarmonicsHandler_TimerTick(object sender, EventArgs e)
        {
           
                _harmonicLogic.HarmonicsBlocks.ForEach(c =>
                {
                    c.Chart.RedrawHarmonicsHistogram(c.HarmonicsPhaseList, _harmonicLogic.ShowTHD);
                });
            
        }


        /// <summary>
        /// Only stops the timer. Charts and _initialized stay as they are, so resuming reuses the
        /// same charts.
        /// </summary>
        private void btnStartHarmonicReading_Unchecked(object sender, RoutedEventArgs e)
        {
            StatusHandler.Default.Status = new ActivityStatus("STOP Harmonics");

            _harmonicLogic.StopTimer();
        }

        /// <summary>
        /// Restores the normalized default text saved by AssignDefault and applies it through the
        /// same path as the Apply button.
        /// </summary>
        private void btnPatterns_Click(object sender, RoutedEventArgs e)
        {
            txtHarmonics.Text = btnPatterns.Tag as string;
            btnApplyChanges_Click(this, e);
        }

        private void btnHarmonicGrid_Checked(object sender, RoutedEventArgs e)
        {
            SetGrid();
        }

        /// <summary>
        /// Sets dashed major and minor grid lines on axis 1 of each histogram. If any block's chart
        /// is not a HarmonicHistogram, including a null chart, the grid button is unchecked.
        /// </summary>
        public void SetGrid()
        {
            foreach (HarmonicsPlot HarmonicsPlot in _harmonicLogic.HarmonicsBlocks)
            {
                if (HarmonicsPlot.Chart is HarmonicHistogram)
                {
                    // Requiring at least two axes keeps index 1 in range.
                    if (HarmonicsPlot.Chart != null && (HarmonicsPlot.Chart as HarmonicHistogram).Chart.plot.Axes.Count >= 2)
                    {
                        (HarmonicsPlot.Chart as HarmonicHistogram).Chart.Model.Axes[1].MajorGridlineStyle = LineStyle.Dash;
                        (HarmonicsPlot.Chart as HarmonicHistogram).Chart.Model.Axes[1].MinorGridlineStyle = LineStyle.Dash;
                    }
                }
                else
                {
                    btnHarmonicGrid.IsChecked = false;
                }
            }
        }

        private void btnHarmonicGrid_Unchecked(object sender, RoutedEventArgs e)
        {
            RemoveGrid();
        }

        /// <summary>
        /// Reverses SetGrid by setting both line styles on axis 1 to None. Non-histogram charts are
        /// skipped.
        /// </summary>
        public void RemoveGrid()
        {

            foreach (HarmonicsPlot HarmonicsPlot in _harmonicLogic.HarmonicsBlocks)
            {
                if (HarmonicsPlot.Chart is HarmonicHistogram)
                {
                    if (HarmonicsPlot.Chart != null && (HarmonicsPlot.Chart as HarmonicHistogram).Chart.plot.Axes.Count >= 2)
                    {
                        (HarmonicsPlot.Chart as HarmonicHistogram).Chart.Model.Axes[1].MajorGridlineStyle = LineStyle.None;
                        (HarmonicsPlot.Chart as HarmonicHistogram).Chart.Model.Axes[1].MinorGridlineStyle = LineStyle.None;
                    }
                }
            }
        }

        /// <summary>
        /// Both strings are parsed with double.TryParse and the current culture. If Min &lt;= Max
        /// (equal values allowed), axis 1 of the block's chart is zoomed to that range and true is
        /// returned. Min &gt; Max posts an invalid-filter status. A parse failure returns false
        /// without any status, leaving that to the caller. For example, "0" and "100" zoom to
        /// 0..100, while "10" and "5" are rejected.
        /// </summary>
        internal bool ApplyFilter(string AmplitudeMin, string AmplitudeMax, int Index)
        {
            if (double.TryParse(AmplitudeMin, out double Min) && double.TryParse(AmplitudeMax, out double Max))
            {
                if (Min <= Max)
                {
                    // Each filter passes the position of its own block in HarmonicsBlocks.
                    var block = _harmonicLogic.HarmonicsBlocks[Index];
                    if (block.Chart is HarmonicHistogram)
                    {
                        (block.Chart as HarmonicHistogram).Chart.Zoom((block.Chart as HarmonicHistogram).Chart.plot.Axes[1], Min, Max);
                        Utils.ClearStatus();
                        return true;
                    }
                }
                else
                {
                    StatusHandler.Default.Status = new ErrorStatus
                    {
                        Title = "ERROR_FiltroInvalido",
                        Description = "ERROR_FiltroInvalido",
                        Severity = ErrorStatus.ErrorSeverity.Alarming,
                        InnerException = null,
                        ErrorCode = ErrorStatus.GetErrorCode(ErrorCodes.Modules.Charts, ErrorCodes.Operations.GraphicManipulation, ErrorCodes.Error.InvalidOperation, ErrorStatus.ErrorSeverity.Expected)
                    };
                }
            }
            return false;
        }

        /// <summary>
        /// The target block is the one named for voltage harmonics. Any false result, including one
        /// where ApplyFilter already posted its Min &gt; Max status, ends with the
        /// ERROR_FiltroVazio status set here.
        /// </summary>
        private void btnHarmonicApplyFilter_Click(object sender, RoutedEventArgs e)
        {
            FilterButtonGrid btn = sender as FilterButtonGrid;
            string Max = btn.Max;
            string Min = btn.Min;
            if (!ApplyFilter(Min, Max, _harmonicLogic.HarmonicsBlocks.FindIndex(x => x.LocalizedName == "GRAFICO_HarmonicosTensao")))
            {
                // Both branches post the same status; this one returns early.
                if (btn.Min == String.Empty || btn.Max == String.Empty)
                {
                    StatusHandler.Default.Status = new ErrorStatus
                    {
                        Title = "ERROR_FiltroVazio",
                        Description = "ERROR_FiltroVazio",
                        Severity = ErrorStatus.ErrorSeverity.Alarming,
                        InnerException = null,
                        ErrorCode = ErrorStatus.GetErrorCode(ErrorCodes.Modules.Charts, ErrorCodes.Operations.GraphicManipulation, ErrorCodes.Error.InvalidOperation, ErrorStatus.ErrorSeverity.Expected)
                    };
                    return;
                }

                StatusHandler.Default.Status = new ErrorStatus
                {
                    Title = "ERROR_FiltroVazio",
                    Description = "ERROR_FiltroVazio",
                    Severity = ErrorStatus.ErrorSeverity.Alarming,
                    InnerException = null,
                    ErrorCode = ErrorStatus.GetErrorCode(ErrorCodes.Modules.Charts, ErrorCodes.Operations.GraphicManipulation, ErrorCodes.Error.InvalidOperation, ErrorStatus.ErrorSeverity.Expected)
                };
            }
        }

        /// <summary>
        /// Same flow as the voltage filter, targeting the block named for current harmonics.
        /// </summary>
        private void btnHarmonicApplySecondaryFilter_Click(object sender, RoutedEventArgs e)
        {
            FilterButtonGrid btn = sender as FilterButtonGrid;
            string Min = btn.Min;
            string Max = btn.Max;
            if (!ApplyFilter(Min, Max, _harmonicLogic.HarmonicsBlocks.FindIndex(x => x.LocalizedName == "GRAFICO_HarmonicosCorrente")))
            {
                if (btn.Min == String.Empty || btn.Max == String.Empty)
                {
                    StatusHandler.Default.Status = new ErrorStatus
                    {
                        Title = "ERROR_FiltroVazio",
                        Description = "ERROR_FiltroVazio",
                        Severity = ErrorStatus.ErrorSeverity.Alarming,
                        InnerException = null,
                        ErrorCode = ErrorStatus.GetErrorCode(ErrorCodes.Modules.Charts, ErrorCodes.Operations.GraphicManipulation, ErrorCodes.Error.InvalidOperation, ErrorStatus.ErrorSeverity.Expected)
                    };
                    return;
                }

                StatusHandler.Default.Status = new ErrorStatus
                {
                    Title = "ERROR_FiltroVazio",
                    Description = "ERROR_FiltroVazio",
                    Severity = ErrorStatus.ErrorSeverity.Alarming,
                    InnerException = null,
                    ErrorCode = ErrorStatus.GetErrorCode(ErrorCodes.Modules.Charts, ErrorCodes.Operations.GraphicManipulation, ErrorCodes.Error.InvalidOperation, ErrorStatus.ErrorSeverity.Expected)
                };
                return;
            }
        }

        /// <summary>
        /// Resets every chart's axes, then puts every filter input back to 0..100 so the inputs
        /// match the unzoomed view.
        /// </summary>
        private void bntHarmonicsSizeToFit_Click(object sender, RoutedEventArgs e)
        {
            AutoFit();
            ResetFilters();
        }

        /// <summary>
        /// Min and max are written as current-culture strings of 0 and 100. Each DropDownButton in
        /// ToolsGroup is assumed to hold a FilterButtonGrid as its first item, which is what
        /// Populate adds.
        /// </summary>
        private void ResetFilters()
        {
            string Max = 100.ToString();
            string Min = 0.ToString();
            foreach (var group in ToolsGroup.Items)
            {
                if (group is DropDownButton)
                {
                    (((group as DropDownButton).Items[0]) as FilterButtonGrid).Max = Max;
                    (((group as DropDownButton).Items[0]) as FilterButtonGrid).Min = Min;
                }
            }
        }

        /// <summary>
        /// The logic supplies the order set. ChangeOrders handles a null result with a status
        /// message.
        /// </summary>
        private void btnApplyEven_Click(object sender, RoutedEventArgs e)
        {
            ChangeOrders(_harmonicLogic.GetEvenHarmonics());
        }

        private void btnApplyOdd_Click(object sender, RoutedEventArgs e)
        {
            ChangeOrders(_harmonicLogic.GetOddHarmonics());
        }

        private void btnApplyAll_Click(object sender, RoutedEventArgs e)
        {
            ChangeOrders(_harmonicLogic.GetAllHarmonics());
        }
        /// <summary>
        /// The flag changes first, then the current visible orders are applied again so each chart
        /// is rebuilt with or without THD.
        /// </summary>
        private void btnShowTHD_Checked(object sender, RoutedEventArgs e)
        {
            _harmonicLogic.ShowTHD = true;
            ChangeOrders(_harmonicLogic.GetVisibleHarmonics());
        }

        private void btnShowTHD_Unchecked(object sender, RoutedEventArgs e)
        {
            _harmonicLogic.ShowTHD = false;
            ChangeOrders(_harmonicLogic.GetVisibleHarmonics());
        }
        
        /// <summary>
        /// A null list posts a "no order" status. Otherwise each block's chart is rebuilt, showing
        /// THD only if that block has a phase with a non-null THDAddress and ShowTHD is on. For
        /// example, a block whose phases all lack an address never shows THD.
        /// </summary>
        private void ChangeOrders(List<int> _orders)
        {
            if (_orders != null)
            {
                _harmonicLogic.SetVisibleHarmonics(_orders);
                foreach (HarmonicsPlot HarmonicsPlot in _harmonicLogic.HarmonicsBlocks)
                {
                    if (HarmonicsPlot.Chart != null)
                        HarmonicsPlot.Chart.ResetPlot(_orders, HarmonicsPlot.HarmonicsPhaseList, 
                                                        Utils.StringLocalizavel(HarmonicsPlot.LocalizedName), 
                                                        HarmonicsPlot.HarmonicsPhaseList.Where(x => x.THDAddress != null).Count() > 0 ? _harmonicLogic.ShowTHD : false);
                }
                if (btnHarmonicGrid.IsChecked.GetValueOrDefault())
                    SetGrid();
            }
            else
            {
                StatusHandler.Default.Status = new ErrorStatus
                {
                    Title = "HARMONICOS_NenhumaOrdem",
                    Description = "MENSAGEM_ErroDeZoom",
                    Severity = ErrorStatus.ErrorSeverity.Expected,
                    InnerException = null,
                    ErrorCode = ErrorStatus.GetErrorCode(ErrorCodes.Modules.Charts, ErrorCodes.Operations.ReadHarmonics, ErrorCodes.Error.InvalidOperation, ErrorStatus.ErrorSeverity.Expected)
                };
            }
        }

        /// <summary>
        /// Zooms all axes by a factor of 0.9 on visible histograms only. Each block has its own
        /// try, so a failure posts a status and the loop moves on to the next block.
        /// </summary>
        private void btnMenosZoom_Click(object sender, RoutedEventArgs e)
        {
            foreach (HarmonicsPlot HarmonicsPlot in _harmonicLogic.HarmonicsBlocks)
            {
                try
                {
                    if (HarmonicsPlot.Chart is HarmonicHistogram)
                        if (HarmonicsPlot.Chart.GetUIContent().IsVisible)
                            (HarmonicsPlot.Chart as HarmonicHistogram).Chart.ZoomAllAxes(0.9);
                }
                catch
                {
                    StatusHandler.Default.Status = new ErrorStatus
                    {
                        Title = "ERROR_InvalidOperation_Desc",
                        Description = "MENSAGEM_ErroDeZoom",
                        Severity = ErrorStatus.ErrorSeverity.Expected,
                        InnerException = null,
                        ErrorCode = ErrorStatus.GetErrorCode(ErrorCodes.Modules.Charts, ErrorCodes.Operations.ReadHarmonics, ErrorCodes.Error.InvalidOperation, ErrorStatus.ErrorSeverity.Expected)
                    };
                }

            }
        }

        /// <summary>
        /// Same as zooming out but with a factor of 1.1.
        /// </summary>
        private void btnMaisZoom_Click(object sender, RoutedEventArgs e)
        {
            foreach (HarmonicsPlot HarmonicsPlot in _harmonicLogic.HarmonicsBlocks)
            {
                try
                {
                    if (HarmonicsPlot.Chart is HarmonicHistogram)
                        if (HarmonicsPlot.Chart.GetUIContent().IsVisible)
                            (HarmonicsPlot.Chart as HarmonicHistogram).Chart.ZoomAllAxes(1.1);
                }
                catch
                {
                    StatusHandler.Default.Status = new ErrorStatus
                    {
                        Title = "ERROR_InvalidOperation_Desc",
                        Description = "HARMONICOS_NenhumaOrdem",
                        Severity = ErrorStatus.ErrorSeverity.Expected,
                        InnerException = null,
                        ErrorCode = ErrorStatus.GetErrorCode(ErrorCodes.Modules.Charts, ErrorCodes.Operations.ReadHarmonics, ErrorCodes.Error.InvalidOperation, ErrorStatus.ErrorSeverity.Expected)
                    };
                }

            }
        }

        /// <summary>
        /// The toggle handlers index the new grid's rows by block Index, so it must have at least
        /// one row per block.
        /// </summary>
        internal void SetNewGrid(Grid NewGrid)
        {
            _grdHarmonic = NewGrid;
        }

        /// <summary>
        /// Runs the action only for a HarmonicHistogram whose Chart and Table parts both exist. Any
        /// other chart is skipped.
        /// </summary>
        private void SetChartVisibility(HarmonicsPlot h, Action<HarmonicHistogram> act)
        {
            if (h.Chart != null)
            {
                var x = h.Chart as HarmonicHistogram;
                if (x != null && x.Chart != null && x.Table != null)
                {
                    act?.Invoke(x);
                }
            }
        }

        private void btnShowHideTable_Checked_1(object sender, RoutedEventArgs e)
        {
            // The null-conditional calls let these handlers run while the logic or its blocks are
            // still null.
            _harmonicLogic?.HarmonicsBlocks?.ForEach(x => SetChartVisibility(x, y => y.Table.Visibility = Visibility.Visible));
        }

        private void btnShowHideTable_Unchecked_1(object sender, RoutedEventArgs e)
        {
            _harmonicLogic?.HarmonicsBlocks?.ForEach(x => SetChartVisibility(x, y => y.Table.Visibility = Visibility.Collapsed));
        }

        private void btnShowHideChart_Unchecked_1(object sender, RoutedEventArgs e)
        {
            _harmonicLogic?.HarmonicsBlocks?.ForEach(x => SetChartVisibility(x, y => y.Chart.Visibility = Visibility.Collapsed));
        }

        private void btnShowHideChart_Checked_1(object sender, RoutedEventArgs e)
        {
            _harmonicLogic?.HarmonicsBlocks?.ForEach(x => SetChartVisibility(x, y => y.Chart.Visibility = Visibility.Visible));
        }

        public void AutoFit()
        {
            // Resets every axis of each histogram. Blocks whose chart is not a HarmonicHistogram
            // are skipped by the cast.
            _harmonicLogic.HarmonicsBlocks.ForEach(Plot => (Plot.Chart as HarmonicHistogram)?.Chart.ResetAllAxes());
        }

        public System.Windows.Media.ImageSource AvalonTabIcon { get; set; }

        /// <summary>
        /// Null when Header is not a string.
        /// </summary>
        public string AvalonTabTitle => this.Header as string;

        public CustomListViewItem AvalonMeter { get; set; }

        /// <summary>
        /// Setting IsChecked raises Checked only when the value changes, so calling this while
        /// reading is already on does nothing.
        /// </summary>
        public void ResumeReading()
        {
            btnStartHarmonicReading.IsChecked = true;
        }

        public void StopReading()
        {
            btnStartHarmonicReading.IsChecked = false;
        }

        /// <summary>
        /// Resetting _initialized makes the next start rebuild the charts and raise
        /// ChartInitialized again.
        /// </summary>
        public void Close()
        {
            _initialized = false;
            Closed?.Invoke(this, new HarmonicLogicEventArgs(_harmonicLogic));
        }


        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The setter notifies on every assignment, even when the value does not change.
        /// </summary>
        public bool IsDocumentOpen
        {
            get => _isDocumentOpen;
            set
            {
                _isDocumentOpen = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsDocumentOpen)));
            }
        }

        /// <summary>
        /// Exports one PNG per visible block. For each, the plot title is set temporarily to the
        /// equipment name and the current time at font size 12, the plot is exported at the chart's
        /// on-screen size on a white background, and the old title and size are put back.
        /// </summary>
        private void btnExportarPng_Click(object sender, RoutedEventArgs e)
        {
            StatusHandler.Default.Status = new ActivityStatus
            {
                Title = "Exportar PNG Clicked"
            };

            var png = new PowerSaveDialog(PowerSaveDialog.TipoArquivo.PNG, Utils.StringLocalizavel("SALVAR_PNG"), string.Empty);

            if (png.Execute == true)
            {
                string Pathname = png.FileName;
                // Pre-incremented, so file suffixes start at 1. For example, "harm.png" loses its
                // last four characters and becomes "harm_1.png", "harm_2.png" and so on.
                int i = 0;
                foreach (IHarmonicsChart Chart in _harmonicLogic.HarmonicsBlocks.Where(x => x.IsVisible).Select(x => x.Chart))
                {
                    var OldTitle = (Chart as HarmonicHistogram).Chart.plot.Title;
                    var OldFontSize = (Chart as HarmonicHistogram).Chart.plot.TitleFontSize;

                    (Chart as HarmonicHistogram).Chart.plot.TitleFontSize = 12;
                    (Chart as HarmonicHistogram).Chart.plot.Title = (
                        System.Windows.Application.Current.MainWindow as MainWindow)
                        .CurrentEquipment.EquipmentName + " (" + DateTime.Now.ToString() + ")";
                    OxyPlot.Wpf.PngExporter.Export((Chart as HarmonicHistogram)?.Chart.plot,
                                                            Pathname.Substring(0, Pathname.Length - 4) + $"_{++i}.png",
                                                            (int)(Chart as HarmonicHistogram).Chart.ActualWidth,
                                                            (int)(Chart as HarmonicHistogram).Chart.ActualHeight,
                                                            OxyColors.White);
                    (Chart as HarmonicHistogram).Chart.plot.Title = OldTitle;
                    (Chart as HarmonicHistogram).Chart.plot.TitleFontSize = OldFontSize;
                }
            }
        }
    }
}
