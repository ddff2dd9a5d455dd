/*
 * Shows live interharmonic histograms for a meter as a WPF ribbon tab, with one chart per block in
 * InterharmonicLogic. The list constructor creates the logic object and seeds the visible order
 * range, using "2-41" when none is given. It then adds a toggle button per block, plus an
 * amplitude filter drop-down for the voltage and current blocks. Checking the start toggle builds
 * the charts, raises ChartInitialized once to hand them to a receiver, and starts a 1000 ms timer
 * whose ticks redraw every block's histogram. Most ribbon handlers then act on the same block list
 * and each block's Chart: order selection, parity, TID, grid lines, zoom, filters, table and chart
 * visibility, and PNG export.
 */
using Fluent;
using Microsoft.Practices.EnterpriseLibrary.Logging;
using OxyPlot;
using OxyPlot.Wpf;
using DorroVik.Controls;
using DorroVik.Core;
using DorroVik.StatusServices;
using static DorroVik.StatusServices.ErrorCodes;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using TabItem = System.Windows.Controls.TabItem;

namespace DorroVik.Instantanea.Harmonics
{
    [System.Reflection.Obfuscation(Feature = "renaming")]
    public partial class InterharmonicTab : RibbonTabItem, IInstantaneousTab, INotifyPropertyChanged
    {
        #region Events

        /// <summary>
        /// Becomes true only in btnStartHarmonicReading_Checked, after ChartInitialized fires. Both
        /// close paths reset it to false, so the next start rebuilds the charts and raises the
        /// event again.
        /// </summary>
        private bool _initialized;

        /// <summary>
        /// Holds one histogram per row. A block's Index, assigned in Populate, is its row number
        /// here, and the phase toggle handlers use it to stretch or collapse that row.
        /// </summary>
        public Grid _grdHarmonic;
        public bool ContainsVoltage = false;
        public bool ContainsCurrent = false;
        /// <summary>
        /// Set only by the constructor that takes a plot list. Most members here dereference it
        /// without a null check, so that constructor must run before InitializeTab, Start or any
        /// ribbon handler.
        /// </summary>
        private InterharmonicLogic _interharmonicLogic;
        /// <summary>
        /// Carries the logic object, so the receiver gets the block list and timer state of the tab
        /// being closed.
        /// </summary>
        public event InterharmonicLogicEventHandler Closed;
        /// <summary>
        /// Raised from the start handler only while _initialized is false and a subscriber exists.
        /// The receiver gets the blocks with their charts already built, the equipment string and
        /// this tab.
        /// </summary>
        public event InterharmonicChartEventHandler ChartInitialized;
        public event EventHandler ChartClosed; 
        /// <summary>
        /// Set to true when reading starts and announced through PropertyChanged; nothing in this
        /// class sets it back to false.
        /// </summary>
        public bool GridOn { get; set; }

        /// <summary>
        /// Refilled by InitializeCharts in block order while the tab is not initialized.
        /// InitializeTab lays these out top to bottom in _grdHarmonic.
        /// </summary>
        private List<InterharmonicHistogram> _histograms = new List<InterharmonicHistogram>();

        #endregion

        #region Constructor

        //Constructor Padrão
        public InterharmonicTab()
        {
            // Loads the XAML that declares the ribbon groups and buttons this class uses by name.
            InitializeComponent();
        }

        #endregion

        #region Methods

        /// <summary>
        /// Builds charts with no title, TID hidden, table hidden and chart shown. It stacks them
        /// one per row in a fresh grid, turns TID off in the logic so timer redraws match, and
        /// applies dashed grid lines regardless of the grid toggle.
        /// </summary>
        public void InitializeTab()
        {
            InitializeCharts(false, false, false,true);          

            _grdHarmonic = new Grid();

            for (int i = 0; i < _histograms.Count; ++i)
            {
                var histo = _histograms[i];
                histo.Chart.Model.LegendPlacement = LegendPlacement.Inside;

                // Row i holds _histograms[i]. InitializeCharts adds histograms in
                // InterharmonicBlocks order, so row i lines up with the block whose Index Populate
                // set to i.
                _grdHarmonic.RowDefinitions.Add(new RowDefinition());
                _grdHarmonic.Children.Add(histo);
                Grid.SetRow(histo, i);
            }

          // The charts were just built with showTID false. Clearing the shared flag keeps later
          // redraws and order changes from bringing TID back.
          _interharmonicLogic.ShowTID = false;
          
          SetGrid();
        }

        /// <summary>
        /// Only restarts the timer-driven redraws; it does not build charts, touch the toggles or
        /// raise ChartInitialized.
        /// </summary>
        public void Start()
        {
            StartTimer();
        }


        //Constructor que chama a criação do grafico com uma ordem padrão
        public InterharmonicTab(InterharmonicsPlotList list, Meter CurrentEquipment): this()
        {
          
            _interharmonicLogic = new InterharmonicLogic(list.PlotList, CurrentEquipment, list.ReadInOneBlock);

            // A null order text is replaced by "2-41" before anything parses it, so the range
            // bounds, the saved pattern and the text box all start from the same string.
            if (list.StandardOrders == null)
            {
                list.StandardOrders = "2-41";
            }
                 
            // AssignDefault must run before Populate, because Populate ends in
            // ChangeParityButtons, which asks the logic about the parity of the orders already
            // set.
            AssignDefault(list.StandardOrders);         
            Populate(_interharmonicLogic);
            _interharmonicLogic.SetVisibleHarmonics(_interharmonicLogic.ValidateHarmonicsRange(list.StandardOrders));
            //TID
            var TotalPlots = list.PlotList.Where(x => x.InterharmonicsPhaseList.Where(y => y.TIDAddress != null).Count() > 0).Count();
            // With any TID-capable block, the TID toggle starts enabled and checked and the shared
            // flag is on; otherwise the toggle is locked off.
            if (TotalPlots > 0)
            {
                btnShowTID.IsEnabled = true;
                btnShowTID.IsChecked = true;
                _interharmonicLogic.ShowTID = true;            
            }
            else
            {
                btnShowTID.IsEnabled = false;
                btnShowTID.IsChecked = false;
                _interharmonicLogic.ShowTID = false;

            }

            // InitializeCharts reads these two states when it gets no explicit table or chart
            // visibility, so both start out shown once reading begins.
            btnShowHideIhChart.IsChecked = true;
            btnShowHideIhTable.IsChecked = true;
        }

        /// <summary>
        /// Parses the order text into min and max bounds and into the list saved as
        /// _originalOrders, then makes it the visible set. The normalized text goes both to the
        /// text box and to btnIhPatterns.Tag, which btnPatterns_Click later restores.
        /// </summary>
        private void AssignDefault(String StandardOrders)
        {
          _interharmonicLogic.SetMaxMinimum(StandardOrders);
          List<int> MyOrders = _interharmonicLogic.ValidateHarmonicsRange(StandardOrders);
          _interharmonicLogic._originalOrders = MyOrders;
              
          _interharmonicLogic.SetVisibleHarmonics(MyOrders);
              var normalized = _interharmonicLogic.NormalizedTextOrders();
              btnIhPatterns.Tag  = normalized;
              txtInterharmonics.Text = normalized;
          
        }

        //Botão fechar abas de Instantaneas
        private void btnFecharInstantaneas_Click(object sender, RoutedEventArgs e)
        {
            // Clearing the flag first means a reopened tab builds new charts and raises
            // ChartInitialized again.
            _initialized = false;
            Closed?.Invoke(this, new InterharmonicLogicEventArgs(_interharmonicLogic));
        }

        public void Stop()
        {
          // Stops the logic's timer only while it reports running; otherwise this does nothing.
          if (_interharmonicLogic.IsRunning)
          {
            _interharmonicLogic.StopTimer();
          }
        }
        
        private void RibbonTabItem_Selected(object sender, RoutedEventArgs e)
        {
                
        }

        private void RibbonTabItem_Unselected(object sender, RoutedEventArgs e)
        {

        }
        #endregion

        #region Controls

        // Adiciona os botões de HarmonicsTab da ordem por fase que a lista contém
        internal void Populate(InterharmonicLogic _logic)
        {
            int index = 0;
            foreach (InterharmonicsPlot iPlot  in _logic.InterharmonicBlocks)
            {
                 // Index is the block's position in InterharmonicBlocks and doubles as its row in
                 // _grdHarmonic.
                 iPlot.Index = index;
                index += 1;
                // Starts disabled and unchecked; the start handler later enables and checks every
                // button in this group.
                ToggleButton btnPhase = new ToggleButton()
                {
                    Header = iPlot.LocalizedName.StringLocalizavel(), //tem que passar a string localizada para o header
                    LargeIcon = iPlot.IconPath,
                    Tag = iPlot,
                    IsEnabled = false, //essa propriedade depende da configuração do equipamento
                    IsChecked = false
                };

                // Shows the block's chart and gives its row a star height, so visible rows share
                // the height evenly. For example, with two blocks checked each row gets half. The
                // control and tools groups are enabled once any block is visible.
                btnPhase.Checked += (src, ev) =>
                {
                    ((src as ToggleButton).Tag as InterharmonicsPlot).Chart.GetUIContent().Visibility = Visibility.Visible;
                    ((src as ToggleButton).Tag as InterharmonicsPlot).IsVisible = true;
                    var rowIndex =   ((src as ToggleButton).Tag as InterharmonicsPlot).Index;
                    this._grdHarmonic.RowDefinitions [ rowIndex].Height = new GridLength(1, GridUnitType.Star);
                    if (_logic.InterharmonicBlocks.Exists(x => x.IsVisible))
                    {
                        SetRibbon(true);
                    }
                };

                // Hides the chart and drops its row to Auto. The collapsed content then takes no
                // height and the remaining star rows fill the grid. When no block stays visible,
                // the control and tools groups are disabled.
                btnPhase.Unchecked += (src, ev) =>
                {
                    ((src as ToggleButton).Tag as InterharmonicsPlot).Chart.GetUIContent().Visibility =  Visibility.Collapsed;
                    ((src as ToggleButton).Tag as InterharmonicsPlot).IsVisible = false;
                    if (!_logic.InterharmonicBlocks.Exists(x => x.IsVisible))
                    {
                        SetRibbon(false);
                    }
                    var rowIndex = ((src as ToggleButton).Tag as InterharmonicsPlot).Index;
                    this._grdHarmonic.RowDefinitions[rowIndex].Height = GridLength.Auto;

                };
                interharmonicsGroup.Items.Add(btnPhase);

                // A new image object is created for each block, but only the voltage and current
                // blocks use it, as their drop-down icon.
                BitmapImage bi4 = new BitmapImage();
                bi4.BeginInit();
                bi4.UriSource = new Uri("..\\img\\Grafico\\32_size_vertical.png", UriKind.Relative);
                bi4.EndInit();
                
                // Matches on the resource key rather than the localized text. The voltage and
                // current filter handlers find their block index by these same keys.
                if (iPlot.LocalizedName == "GRAFICO_InterharmonicosTensao")
                {
                    DropDownButton ddbHarmonicVoltage = new DropDownButton()
                    {
                        Header = "HARMONICOS_FiltroTensao".StringLocalizavel(),
                        LargeIcon = bi4
                    };

                    FilterButtonGrid btnFilterHarmonicVoltage = new FilterButtonGrid();
                    // The drop-down is enabled one-way from the phase toggle's IsChecked, through
                    // the shared converter, so filtering is only available while that block is
                    // shown.
                    BindingOperations.SetBinding(ddbHarmonicVoltage, DropDownButton.IsEnabledProperty, new Binding()
                    {
                        Source = btnPhase,
                        Path = new PropertyPath("IsChecked"),
                        Mode = BindingMode.OneWay,
                        Converter = Utils.cvtBooleanEnabled
                    });
                    // The voltage drop-down uses the primary filter handler and the current
                    // drop-down uses the secondary one; each handler applies to its own block.
                    btnFilterHarmonicVoltage.Apply += btnHarmonicApplyFilter_Click;
                    ddbHarmonicVoltage.Items.Add(btnFilterHarmonicVoltage);
                    ToolsGroup.Items.Add(ddbHarmonicVoltage);
                }
                if (iPlot.LocalizedName == "GRAFICO_InterharmonicosCorrente")
                {

                    DropDownButton ddbHarmonicAmper = new DropDownButton()
                    {
                        Header = "HARMONICOS_FiltroCorrente".StringLocalizavel(),
                        LargeIcon = bi4
                    };

                    FilterButtonGrid btnFilterHarmonicAmpere = new FilterButtonGrid();
                    BindingOperations.SetBinding(ddbHarmonicAmper, DropDownButton.IsEnabledProperty, new Binding()
                    {
                        Source = btnPhase,
                        Path = new PropertyPath("IsChecked"),
                        Mode = BindingMode.OneWay,
                        Converter = Utils.cvtBooleanEnabled
                    });
                    btnFilterHarmonicAmpere.Apply += btnHarmonicApplySecondaryFilter_Click;
                    ddbHarmonicAmper.Items.Add(btnFilterHarmonicAmpere);
                    ToolsGroup.Items.Add(ddbHarmonicAmper);

                }

            }
            // Both groups start disabled until a phase toggle shows a block.
            this.SetRibbon(false);
            ChangeParityButtons();
        }

        /// <summary>
        /// Ativa ou desativa os botões de ordens pares e ímpares conforme a paridade das ordens
        /// </summary>
        private void ChangeParityButtons()
        {
            // Both buttons take the same ExistParity result, so they are enabled or disabled
            // together.
            btnIhApplyEven.IsEnabled = _interharmonicLogic.ExistParity();
            btnIhApplyOdd.IsEnabled = _interharmonicLogic.ExistParity();
        }

        /// <summary>
        /// Habilita ou desabilita as guias Harmonicas e Opções de Harmonicas de acordo com o boolean
        /// </summary>
        /// <param name="Enabled"></param>
        private void SetRibbon(bool Enabled)
        {
            // A single flag drives both groups. The phase toggle handlers call this when the first
            // block becomes visible or the last one is hidden.
            ControlGroup.IsEnabled = Enabled;
            ToolsGroup.IsEnabled = Enabled;
        }

        /// <summary>
        /// A null result from parsing the text box means the order text is invalid and is reported
        /// as a parse error. Otherwise every built chart is rebuilt with the new orders and the
        /// current TID flag. Dashed grid lines are reapplied after the reset when the grid toggle
        /// is on. The parity buttons are refreshed on both paths.
        /// </summary>
        private void btnApplyChanges_Click(object sender, RoutedEventArgs e)
        {
            var Orders = _interharmonicLogic.ValidateHarmonicsRange(txtInterharmonics.Text);
            if (Orders != null)
            {
                _interharmonicLogic.SetVisibleHarmonics(Orders);
                foreach (var IBlock in _interharmonicLogic.InterharmonicBlocks )
                {
                    if (IBlock.Chart != null) {
                        IBlock.Chart.ResetPlot(Orders, IBlock.InterharmonicsPhaseList, IBlock.LocalizedName.StringLocalizavel(), _interharmonicLogic.ShowTID);
                    }
                 
                }
                if (btnInterharmonicGrid.IsChecked.GetValueOrDefault())
                {
                    SetGrid();
                }
                Utils.ClearStatus();
            }
            else
            {
                StatusHandler.Default.Status  =
                  new ErrorStatus()
                  {
                    Title = new LocalizedString("ERROR_InvalidOperation"),
                    Description = new LocalizedString ("ERROR_ParseIncorreto_Desc"),
                    Severity = ErrorStatus.ErrorSeverity.Expected,
                    InnerException = null,
                    ErrorCode = ErrorStatus.GetErrorCode(ErrorCodes.Modules.Online, ErrorCodes.Operations.Parse, ErrorCodes.Error.InvalidOperation),
                  };         
            }
            ChangeParityButtons();
        }

        #endregion

        #region Handlers

        /// <summary>
        /// Each nullable argument overrides a default. A null showTID uses the first phase's TID
        /// address together with the shared flag, a null table or chart state uses the matching
        /// toggle, and hasPlotTitle false leaves the histogram untitled.
        /// </summary>
        public void InitializeCharts(bool hasPlotTitle = true, bool? showTID = null, bool? showTable = null, bool? showChart = null)
        {
            if (!_initialized)
                _histograms.Clear();
            foreach (var IOBlock in _interharmonicLogic.InterharmonicBlocks)
            {
                // Charts are built only while _initialized is false. It becomes true only after
                // ChartInitialized has a subscriber. Until then, each call builds new histograms
                // and refills _histograms with them.
                if (!_initialized)
                {
                    // For example, with showTID null and an empty TIDAddress on the first phase,
                    // this is false even when ShowTID is true.
                    var _showTID = showTID != null ? (bool)showTID : !String.IsNullOrEmpty(IOBlock.InterharmonicsPhaseList[0].TIDAddress) && _interharmonicLogic.ShowTID;
                    var _showTable = showTable != null ? (bool)showTable : btnShowHideIhTable.IsChecked.GetValueOrDefault();
                    var _showChart = showChart != null ? (bool)showChart : btnShowHideIhChart.IsChecked.GetValueOrDefault();
                    string IOName = hasPlotTitle ? IOBlock.LocalizedName.StringLocalizavel() : null;
                    IOBlock.Chart = new InterharmonicHistogram(IOBlock.InterharmonicsPhaseList[0].AvailableOrders, IOBlock.InterharmonicsPhaseList, IOName, _showTID, _showTable, _showChart);
                    _histograms.Add((InterharmonicHistogram)IOBlock.Chart);
                }
            }
        }

        /// <summary>
        /// Charts are built first, so the grid step and the ChartInitialized receivers both see
        /// blocks whose Chart is set.
        /// </summary>
        public void btnStartHarmonicReading_Checked(object sender, RoutedEventArgs e)
        {
            GridOn = true;
            InitializeCharts();

            if (btnInterharmonicGrid.IsChecked.GetValueOrDefault())
            {
                btnInterharmonicGrid_Checked(sender, e);
            }

            // Without a subscriber _initialized stays false, so every later start rebuilds the
            // charts and replaces _histograms.
            if (ChartInitialized != null && !_initialized)
            {
                ChartInitialized(this, new InterharmonicChartEventArgs(_interharmonicLogic.InterharmonicBlocks, this._interharmonicLogic.GetEquipmentString(), this));
                _initialized = true;
            }

            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs("GridOn"));
            }

            // LOG
            StatusHandler.Default.Status = new ActivityStatus()
            {
            Title = new LocalizedString("START Interharmonics Reading"),

            };

            // Ativa Botões
            foreach (Fluent.ToggleButton toggle in interharmonicsGroup.Items)
            {
                toggle.IsChecked = true;
                toggle.IsEnabled = true;
            }
            StartTimer();
            Utils.ClearStatus();
        }

          /// <summary>
          /// The tick handler is removed before it is added, so repeated starts leave exactly one
          /// subscription and each tick redraws once.
          /// </summary>
          private void StartTimer()
        {
            // The 1000 argument is the interval in milliseconds, giving one redraw per second.
            _interharmonicLogic.StartTimer(1000);
            _interharmonicLogic.TimerTick -= InterharmonicsHandler_TimerTick;
            _interharmonicLogic.TimerTick += InterharmonicsHandler_TimerTick;
        }

        /// <summary>
        /// Redesenha os histogramas de cada bloco a cada tick do timer.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void InterharmonicsHandler_TimerTick(object sender, EventArgs e)
        {
            // Every block is redrawn with its phase list and the shared TID flag, which assumes
            // each block's Chart was built by InitializeCharts.
            _interharmonicLogic.InterharmonicBlocks.ForEach(c =>
            {
                 c.Chart.RedrawInterharmonicsHistogram(c.InterharmonicsPhaseList, _interharmonicLogic.ShowTID);
            });
              
        }

        /// <summary>
        /// Para o timer de leitura.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnStartHarmonicReading_Unchecked(object sender, RoutedEventArgs e)
        {

            // LOG
            StatusHandler.Default.Status = new ActivityStatus("STOP Harmonics");
            
            // Only the timer stops. The charts keep their last drawing and can resume through
            // StartTimer.
            _interharmonicLogic.StopTimer();
        }

        /// <summary>
        /// Restores the normalized order text that AssignDefault saved and applies it through the
        /// same path as the Apply button.
        /// </summary>
        private void btnPatterns_Click(object sender, RoutedEventArgs e)
        {
            txtInterharmonics.Text = (String)btnIhPatterns.Tag;
            btnApplyChanges_Click(this, e);
        }

        private void btnInterharmonicGrid_Checked(object sender, RoutedEventArgs e)
        {
            SetGrid();
        }

       /// <summary>
       /// Dashes the major and minor grid lines on the second axis of each histogram that has at
       /// least two axes. The is test is false for a null Chart too, so running this before charts
       /// exist unchecks the grid toggle.
       /// </summary>
       public void SetGrid()
        {
            foreach (var IOBlock in _interharmonicLogic.InterharmonicBlocks)
            {
                if (IOBlock.Chart is InterharmonicHistogram)
                {
                    if (IOBlock.Chart != null && ((IOBlock.Chart as InterharmonicHistogram).Chart).plot.Axes.Count >= 2)
                    {
                        (IOBlock.Chart as InterharmonicHistogram).Chart.Model.Axes[1].MajorGridlineStyle = OxyPlot.LineStyle.Dash;
                        (IOBlock.Chart as InterharmonicHistogram).Chart.Model.Axes[1].MinorGridlineStyle = OxyPlot.LineStyle.Dash;
                    }                 
                }
                else
                {
                    btnInterharmonicGrid.IsChecked = false;
                }
            }
        }

        private void btnInterharmonicGrid_Unchecked(object sender, RoutedEventArgs e)
        {
            RemoveGrid();
        }

        /// <summary>
        /// Mirrors SetGrid by setting the second axis grid lines to None. Blocks without a
        /// histogram are skipped and the toggle is left alone.
        /// </summary>
        public void RemoveGrid()
        {
            foreach (var IOBlock in _interharmonicLogic.InterharmonicBlocks)
            {
                if (IOBlock.Chart is InterharmonicHistogram)
                {
                    if (IOBlock.Chart != null && ((IOBlock.Chart as InterharmonicHistogram).Chart).plot.Axes.Count >= 2)
                    {
                        (IOBlock.Chart as InterharmonicHistogram).Chart.Model.Axes[1].MajorGridlineStyle = OxyPlot.LineStyle.None;
                        (IOBlock.Chart as InterharmonicHistogram).Chart.Model.Axes[1].MinorGridlineStyle = OxyPlot.LineStyle.None;
                    }
                }
            }
        }

        /// <summary>
        /// Returns true only when both strings parse, Min is at most Max and the block has a
        /// histogram. In that case the second axis is zoomed to that range; for example "0" and
        /// "50" show amplitudes 0 to 50. A reversed pair such as "50" and "10" sets an alarm
        /// status, while unparseable text returns false with no status.
        /// </summary>
        internal bool ApplyFilter(String AmplitudeMin, String AmplitudeMax, int Index)
        {
            double Max, Min;
            if (Double.TryParse(AmplitudeMin, out Min))
                if (Double.TryParse(AmplitudeMax, out Max))
                {
                    if (Min <= Max)
                    {
                        InterharmonicsPlot  ioPlot  = _interharmonicLogic.InterharmonicBlocks[Index];

                        if (ioPlot.Chart is InterharmonicHistogram)
                        {
                            (ioPlot.Chart as InterharmonicHistogram).Chart.Zoom(((ioPlot.Chart as InterharmonicHistogram).Chart).plot.Axes[1], Min, Max);
                            Utils.ClearStatus();
                            return true;
                        }
                    }
                    else
                    {
                        StatusHandler.Default.Status =
                          new ErrorStatus()
                          {
                            Title = new LocalizedString("ERROR_FiltroInvalido"),
                            Description = new LocalizedString("ERROR_FiltroInvalido"),
                            Severity = ErrorStatus.ErrorSeverity.Alarming,
                            InnerException = null,
                            ErrorCode = ErrorStatus.GetErrorCode(ErrorCodes.Modules.Charts, ErrorCodes.Operations.GraphicManipulation, ErrorCodes.Error.InvalidOperation),
                          };
                    }
                }
            return false;
        }

        /// <summary>
        /// The block is found by the voltage resource key given to it in Populate. On any false
        /// result, the status set here replaces whatever ApplyFilter set.
        /// </summary>
        private void btnHarmonicApplyFilter_Click(object sender, RoutedEventArgs e)
        {
            FilterButtonGrid _button = (sender as FilterButtonGrid);
            var AmplitudeMax = _button.Max;
            var AmplitudeMin = _button.Min;
            if (!ApplyFilter(AmplitudeMin,AmplitudeMax, _interharmonicLogic.InterharmonicBlocks.FindIndex(x => x.LocalizedName == "GRAFICO_InterharmonicosTensao")))
            {
                // An empty Min or Max is one way for the parse in ApplyFilter to fail.
                if (_button.Min == String.Empty || _button.Max == String.Empty)
                {
                    // LOG
                    StatusHandler.Default.Status =
                               new ErrorStatus()
                                 {
                                   Title = new LocalizedString("ERROR_FiltroVazio"),
                                   Description = new LocalizedString("ERROR_FiltroVazio"),
                                   Severity = ErrorStatus.ErrorSeverity.Alarming,
                                   InnerException = null,
                                   ErrorCode = ErrorStatus.GetErrorCode(ErrorCodes.Modules.Charts, ErrorCodes.Operations.GraphicManipulation, ErrorCodes.Error.InvalidOperation),
                                 };
                    return;
                }

                StatusHandler.Default.Status =
                  new ErrorStatus()
                    {
                      Title = new LocalizedString("ERROR_FiltroVazio"),
                      Description = new LocalizedString("ERROR_FiltroVazio"),
                      Severity = ErrorStatus.ErrorSeverity.Alarming,
                      InnerException = null,
                      ErrorCode = ErrorStatus.GetErrorCode(ErrorCodes.Modules.Charts, ErrorCodes.Operations.GraphicManipulation, ErrorCodes.Error.InvalidOperation),
                    };
            }
        }

        /// <summary>
        /// Same flow as the voltage handler, aimed at the block named by the current resource key.
        /// </summary>
        private void btnHarmonicApplySecondaryFilter_Click(object sender, RoutedEventArgs e)
        {
            FilterButtonGrid _button = (sender as FilterButtonGrid);
            var AmplitudeMax = _button.Max;
            var AmplitudeMin = _button.Min;
            if (!ApplyFilter(AmplitudeMin, AmplitudeMax, _interharmonicLogic.InterharmonicBlocks.FindIndex(x => x.LocalizedName == "GRAFICO_InterharmonicosCorrente")))
            {
                if (_button.Min == String.Empty || _button.Max == String.Empty)
                {
                    // LOG
                    StatusHandler.Default.Status =
                               new ErrorStatus()
                                 {
                                   Title = new LocalizedString("ERROR_FiltroVazio"),
                                   Description = new LocalizedString("ERROR_FiltroVazio"),
                                   Severity = ErrorStatus.ErrorSeverity.Alarming,
                                   InnerException = null,
                                   ErrorCode = ErrorStatus.GetErrorCode(ErrorCodes.Modules.Charts, ErrorCodes.Operations.GraphicManipulation, ErrorCodes.Error.InvalidOperation),
                                 };
                    return;
                }

                StatusHandler.Default.Status =
                  new ErrorStatus()
                  {
                    Title = new LocalizedString("ERROR_FiltroVazio"),
                    Description = new LocalizedString("ERROR_FiltroVazio"),
                    Severity = ErrorStatus.ErrorSeverity.Alarming,
                    InnerException = null,
                    ErrorCode = ErrorStatus.GetErrorCode(ErrorCodes.Modules.Charts, ErrorCodes.Operations.GraphicManipulation, ErrorCodes.Error.InvalidOperation),
                  };
            }
        }

        /// <summary>
        /// Axes are reset first, then the filter fields go back to 0 and 100 so the drop-downs no
        /// longer show the old zoom range.
        /// </summary>
        private void bntHarmonicsSizeToFit_Click(object sender, RoutedEventArgs e)
        {
            AutoFit();
            ResetFilters();
        }

        /// <summary>
        /// Expects each DropDownButton in ToolsGroup to hold a FilterButtonGrid as its first item,
        /// which is how Populate builds them.
        /// </summary>
        private void ResetFilters()
        {
            var MaxValue = "100";
            var MinValue = "0";
            foreach (var button in ToolsGroup.Items)
            {
                if (button is DropDownButton)
                {
                    (((button as DropDownButton).Items[0] as FilterButtonGrid)).Max = MaxValue;
                    (((button as DropDownButton).Items[0] as FilterButtonGrid)).Min = MinValue;
                }
            }
        }


        /// <summary>
        /// The logic supplies the even orders; ChangeOrders reports a null list as "no order".
        /// </summary>
        private void btnApplyEven_Click(object sender, RoutedEventArgs e)
        {
            ChangeOrders(_interharmonicLogic.GetEvenHarmonics());
        }

        private void btnApplyOdd_Click(object sender, RoutedEventArgs e)
        {
            ChangeOrders(_interharmonicLogic.GetOddHarmonics());
        }

        private void btnApplyAll_Click(object sender, RoutedEventArgs e)
        {
                ChangeOrders(_interharmonicLogic.GetAllHarmonics());
        }

        /// <summary>
        /// Flips the shared TID flag and rebuilds every chart with the current visible orders, so
        /// TID display follows the toggle.
        /// </summary>
        private void btnShowTHD_Checked(object sender, RoutedEventArgs e)
        {
            _interharmonicLogic.ShowTID = true; 
            ChangeOrders(_interharmonicLogic.GetVisibleHarmonics());
        }

        private void btnShowTHD_Unchecked(object sender, RoutedEventArgs e)
        {
            _interharmonicLogic.ShowTID = false; 
            ChangeOrders(_interharmonicLogic.GetVisibleHarmonics());
        }

        /// <summary>
        /// A null list sets the "no order" status and changes nothing. Otherwise each built chart
        /// is reset, and TID is passed only for blocks with a phase that has a TIDAddress. For
        /// example, with ShowTID true, a block with no TID addresses still gets false.
        /// </summary>
        private void ChangeOrders(List<int> _orders)
        {
            if (_orders != null)
            {
                _interharmonicLogic.SetVisibleHarmonics(_orders);

                foreach (var IOBlock in _interharmonicLogic.InterharmonicBlocks)
                {
                    IOBlock.Chart?.ResetPlot(_orders, IOBlock.InterharmonicsPhaseList, Utils.StringLocalizavel(IOBlock.LocalizedName), IOBlock.InterharmonicsPhaseList.Where(x => x.TIDAddress != null).Count() > 0 ? _interharmonicLogic.ShowTID : false);
                }

                if (btnInterharmonicGrid.IsChecked.GetValueOrDefault())
                {
                    SetGrid();
                }
            }
            else
            {
                // Loga erros
                StatusHandler.Default.Status = new ErrorStatus()
                                                 {
                                                   Title = new LocalizedString("HARMONICOS_NenhumaOrdem"),
                                                   Description = new LocalizedString("MENSAGEM_ErroDeZoom"),
                                                   Severity = ErrorStatus.ErrorSeverity.Expected,
                                                   InnerException = null,
                                                   ErrorCode = ErrorStatus.GetErrorCode(ErrorCodes.Modules.Charts, ErrorCodes.Operations.ReadHarmonics, ErrorCodes.Error.InvalidOperation),
                                                 };
            }
        }

        /// <summary>
        /// Applies a 0.9 factor to every axis of each visible histogram, which widens the shown
        /// range. Each block has its own try, so one failure sets a status and the rest still zoom.
        /// </summary>
        private void btnMenosZoom_Click(object sender, RoutedEventArgs e)
        {
            foreach (var IOBlock in _interharmonicLogic.InterharmonicBlocks)
            {
                try
                {
                    if (IOBlock.Chart is InterharmonicHistogram && IOBlock.Chart.GetUIContent().IsVisible)
                    {
                        (IOBlock.Chart as InterharmonicHistogram).Chart.ZoomAllAxes(.9);
                    }
                }
                catch
                {
                    // Loga erros
                    StatusHandler.Default.Status =
                      new ErrorStatus()
                      {
                        Title = new LocalizedString("ERROR_InvalidOperation_Desc"),
                        Description = new LocalizedString("MENSAGEM_ErroDeZoom"),
                        Severity = ErrorStatus.ErrorSeverity.Expected,
                        InnerException = null,
                        ErrorCode = ErrorStatus.GetErrorCode(ErrorCodes.Modules.Charts, ErrorCodes.Operations.ReadHarmonics, ErrorCodes.Error.InvalidOperation),
                      };
                }
            }
        }

        /// <summary>
        /// The 1.1 factor narrows the shown range on every axis of each visible histogram, with the
        /// same per-block error handling.
        /// </summary>
        private void btnMaisZoom_Click(object sender, RoutedEventArgs e)
        {
            foreach (var IOBlock in _interharmonicLogic.InterharmonicBlocks)
            {

                try
                {
                    if (IOBlock.Chart is InterharmonicHistogram  && IOBlock.Chart.GetUIContent().IsVisible)
                    {
                        (IOBlock.Chart as InterharmonicHistogram).Chart.ZoomAllAxes(1.1);
                    }
                }
                catch
                {
                    // Loga erros
                      StatusHandler.Default.Status =
                      new ErrorStatus()
                        {
                          Title = new LocalizedString("ERROR_InvalidOperation_Desc"),
                          Description = new LocalizedString("HARMONICOS_NenhumaOrdem"),
                          Severity = ErrorStatus.ErrorSeverity.Expected,
                          InnerException = null,
                          ErrorCode = ErrorStatus.GetErrorCode(ErrorCodes.Modules.Charts, ErrorCodes.Operations.ReadHarmonics, ErrorCodes.Error.InvalidOperation),
                        };
                }
            }
        }

        //Methods to localize charts between tabs
        internal void SetNewGrid(Grid NewGrid)
        {
            // The phase toggle handlers size rows in whichever grid is set here, by block Index,
            // so the new grid needs a row for each block.
            _grdHarmonic = NewGrid;
        }    

        /// <summary>
        /// Runs the action only when the block's Chart is a histogram whose Chart and Table parts
        /// both exist; other blocks are skipped silently.
        /// </summary>
        private void SetChartVisibility(InterharmonicsPlot h, Action<InterharmonicHistogram> act)
        {
            if (h.Chart != null)
            {
                var histo = h.Chart as InterharmonicHistogram;
                if (histo != null && histo.Chart != null && histo.Table != null)
                    act(histo);
            }
        }

        private void btnShowHideTable_Checked_1(object sender, RoutedEventArgs e)
        {
            // The null-conditional chain turns these four handlers into no-ops while
            // _interharmonicLogic or its block list is null.
            _interharmonicLogic?.InterharmonicBlocks?.ForEach(x => SetChartVisibility(x,y =>y.Table.Visibility = Visibility.Visible));            
        }

        private void btnShowHideTable_Unchecked_1(object sender, RoutedEventArgs e)
        {
            _interharmonicLogic?.InterharmonicBlocks?.ForEach(x => SetChartVisibility(x, y => y.Table.Visibility = Visibility.Collapsed));
        }

        private void btnShowHideChart_Checked_1(object sender, RoutedEventArgs e)
        {
            _interharmonicLogic?.InterharmonicBlocks?.ForEach(x => SetChartVisibility(x, y => y.Chart.Visibility = Visibility.Visible));
        }

        private void btnShowHideChart_Unchecked_1(object sender, RoutedEventArgs e)
        {
            _interharmonicLogic?.InterharmonicBlocks?.ForEach(x => SetChartVisibility(x, y => y.Chart.Visibility = Visibility.Collapsed));
        }

        /// <summary>
        /// Resets every axis of each histogram; blocks whose Chart is not one are skipped by the as
        /// cast.
        /// </summary>
        public void AutoFit()
        {
            _interharmonicLogic.InterharmonicBlocks.ForEach(Plot =>
            {
                (Plot.Chart as InterharmonicHistogram)?.Chart.ResetAllAxes();
            });
        }
        #endregion

        public ImageSource AvalonTabIcon { get; set; }

        /// <summary>
        /// Yields null whenever the Header is not a string.
        /// </summary>
        public string AvalonTabTitle => Header as string;

        public CustomListViewItem AvalonMeter { get; set; }

        /// <summary>
        /// Drives reading through the start toggle's state, so its Checked and Unchecked handlers
        /// run just as they do for a user click.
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
        /// Does the same as the ribbon close button: resets the flag and raises Closed with the
        /// logic object.
        /// </summary>
        public void Close()
        {
            _initialized = false;
            Closed?.Invoke(this, new InterharmonicLogicEventArgs(_interharmonicLogic));
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private bool _isDocumentOpen = true;
        
        public bool IsDocumentOpen
        {
            get { return _isDocumentOpen; }
            // Raises PropertyChanged on every assignment, even when the value is unchanged.
            set
            {
                _isDocumentOpen = value;
                PropertyChanged?.Invoke(this,new PropertyChangedEventArgs("IsDocumentOpen"));
            }
        }
        private void btnExportarPng_Click(object sender, RoutedEventArgs e)
        {

            // LOG
            StatusHandler.Default.Status = new ActivityStatus()
                       {
                             Title = new LocalizedString("Exportar PNG Clicked"),
                       };
            
            // Only the chart of each visible block is exported, one file per chart.
            PowerSaveDialog dlg = new PowerSaveDialog(PowerSaveDialog.TipoArquivo.PNG, Utils.StringLocalizavel("SALVAR_PNG"));

            if (dlg.Execute == true)
            {
              // The last four characters are taken as the extension and replaced. For example,
              // "report.png" gives "report_1.png", "report_2.png" and so on, in block order.
              var _filename = dlg.FileName;
              int harmonicIndex = 0;

              foreach (var chart in _interharmonicLogic.InterharmonicBlocks.Where(x => x.IsVisible == true).Select(x =>x.Chart))
              {

                // The title and font size are saved first, because the export temporarily stamps
                // the equipment name and current time at size 12.
                var plotTitle = ((HarmonicHistogram)chart).Chart.plot.Title;
                double fontTitleSize = ((HarmonicHistogram)chart).Chart.plot.TitleFontSize;
                
                ((HarmonicHistogram)chart).Chart.plot.TitleFontSize = 12;
                ((HarmonicHistogram)chart).Chart.plot.Title = ((MainWindow) Application.Current.MainWindow).CurrentEquipment.EquipmentName + " (" + DateTime.Now.ToString() + ")"; 
                // Uses the chart's on-screen size, a white background and 96 dpi; the saved title
                // and size are restored right after.
                OxyPlot.Wpf.PngExporter.Export(((HarmonicHistogram)chart).Chart.plot, string.Format("{0}_{1}.png", _filename.Substring(0, _filename.Length - 4), ++harmonicIndex), (int)((HarmonicHistogram)chart).Chart.ActualWidth, (int)((HarmonicHistogram)chart).Chart.ActualHeight, OxyColors.White, 96);
                ((HarmonicHistogram)chart).Chart.plot.Title = plotTitle;
                ((HarmonicHistogram)chart).Chart.plot.TitleFontSize = fontTitleSize;
             }
            }
        }    
    }
}
