/*
 * Runs a ribbon tab that shows live measurement charts in a grid shared by every instance of the
 * tab. Selecting the tab builds the grid through gridBuilder, binds the ribbon controls to it,
 * loads saved settings and fills a unit menu whose gallery toggles add or remove analog points in
 * TheEyeLogic. While the tab is loaded, a DispatcherTimer starts a new thread on each tick; that
 * thread fetches the selected points and refreshes the grid views. Unselecting the tab tears
 * everything down, and the detach buttons open trending, phasor, harmonic and triangle-power views
 * as dock documents.
 */
using AvalonDock;
using Fluent;
using DorroVik;
using DorroVik.DataView.Charts;
using DorroVik.Instantanea.Phasors;
using DorroVik.Instantanea.TrianglePower;
using DorroVik.Controls;
using DorroVik.Log;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Threading;
using MenuItem = System.Windows.Controls.MenuItem;
using ToggleButton = System.Windows.Controls.Primitives.ToggleButton;

namespace PluginTheEye {
    public partial class MultiViewTab : RibbonTabItem, INotifyPropertyChanged {
        #region Events

        /// <summary>
        /// Raised only by the SelectedAnalogPoint setter.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        #endregion

        #region Attributes

        /// <summary>
        /// Static, so every MultiViewTab instance builds into, binds to and refreshes this same
        /// grid.
        /// </summary>
        private static MultiViewGrid grid = new MultiViewGrid(); // Grid object
        private AnalogPoint selectedAnalogPoint;
        /// <summary>
        /// Counter that gives each refresh thread a distinct name suffix; it is incremented on
        /// every tick.
        /// </summary>
        private int thnum;
        /// <summary>
        /// Maps localized unit names to quantity units; the empty key maps to ID_QU_NONE.
        /// </summary>
        public static Dictionary<string, tagquantityunits> dicUnitMeasures = new Dictionary<string, tagquantityunits>() {
            {ResourceStrings.GetString(-764582395), tagquantityunits.piIQtyUNITOutPeriod},
            {ResourceStrings.GetString(-764582382), tagquantityunits.piIQtyUnitInSeconds },
            {ResourceStrings.GetString(-764582374), tagquantityunits.piIQtyUnitInQuarters},
            {ResourceStrings.GetString(-764582302), tagquantityunits.piIQtyUNITPercentFund},
            {ResourceStrings.GetString(-764582294), tagquantityunits.piIQtyUNITPercentL1N},
            {ResourceStrings.GetString(-764582288), tagquantityunits.piIQtyUnitPercentPhase},
            {ResourceStrings.GetString(-764582279), tagquantityunits.piIQtyUNITWeighted},
            {ResourceStrings.GetString(-764582335), tagquantityunits.piIQtyUnituseFilterP},
            {ResourceStrings.GetString(-764582322), tagquantityunits.piIQtyUNITO},
            {ResourceStrings.GetString(-764582315), tagquantityunits.piIQtyUNIT2O},
            {string.Empty, tagquantityunits.ID_QU_NONE}
        };

        /// <summary>
        /// Logic that acquires the data of the charts
        /// </summary>
        public TheEyeLogic Handler { get; set; }
        /// <summary>
        /// Timer that refreshes the charts
        /// </summary>
        public DispatcherTimer RefreshTimer { get; set; }

        #endregion

        #region Dependency Properties

        /// <summary>
        /// Defaults to 100 and is bound two-way to the grid's PointCount in CreatingSelectAnalog.
        /// </summary>
        public static readonly DependencyProperty PointCountProperty =
            DependencyProperty.Register(nameof(PointCount), typeof(int), typeof(MultiViewTab), new PropertyMetadata(100));
        /// <summary>
        /// Method to create the charts
        /// </summary>
        public Action<Grid> gridBuilder { get; set; }
        /// <summary>
        /// Method to destroy or cleanup the charts
        /// </summary>
        public Action gridDestroyer { get; set; }
        /// <summary>
        /// Contains the selected analog point for the graph
        /// </summary>
        public AnalogPoint SelectedAnalogPoint { get => selectedAnalogPoint; set { selectedAnalogPoint = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("SelectedAnalogPoint")); } }
        /// <summary>
        /// Number of points to plot in the graph
        /// </summary>
        public int PointCount { get => (int)GetValue(PointCountProperty); set => SetValue(PointCountProperty, value); }

        /// <summary>
        /// Timer period in milliseconds, default 200; changes are applied to RefreshTimer by
        /// OnIntervalChanged.
        /// </summary>
        public static readonly DependencyProperty IntervalProperty =
            DependencyProperty.Register(nameof(Interval), typeof(int), typeof(MultiViewTab), new PropertyMetadata(200, OnIntervalChanged));
        /// <summary>
        /// Property for checking if the acquisition of data is running
        /// </summary>
        public static readonly DependencyProperty IsRunningProperty =
            DependencyProperty.Register(nameof(IsRunning), typeof(bool), typeof(MultiViewTab), new PropertyMetadata(false));
        #endregion

        #region Constructor

        /// <summary>
        /// Constructor, inially sets the timer
        /// </summary>
        public MultiViewTab() {
            // InitializeComponent must run first so that the named ribbon controls exist before
            // any bindings or handlers use them.
            InitializeComponent();
            RefreshTimer = new DispatcherTimer();
            // The timer is only created here; it starts when the group box loads after a chart
            // builder exists.
            RefreshTimer.Interval = new TimeSpan(0, 0, 0, 0, Interval); RefreshTimer.Tick += Tmr_Tick;
        }
        #endregion

        #region Callbacks and Methods

        /// <summary>
        /// Applies a new Interval to the timer while keeping its running state.
        /// </summary>
        private static void OnIntervalChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) {
            MultiViewTab source = d as MultiViewTab;
            // Values below 200 are raised to 200, so Interval 150 gives a 200 ms period and
            // Interval 500 gives 500 ms.
            TimeSpan ints = new TimeSpan(0, 0, 0, 0, source.Interval < 200 ? 200 : source.Interval);
            // A running timer is stopped, given the new period and restarted; a stopped timer is
            // updated and stays stopped.
            bool isEnabled = source.RefreshTimer.IsEnabled;
            if (isEnabled) source.RefreshTimer.Stop();
            source.RefreshTimer.Interval = ints;
            if (isEnabled) source.RefreshTimer.Start();
        }
        /// <summary>
        /// Check if the data are updating
        /// </summary>
        public bool IsRunning { get => (bool)GetValue(IsRunningProperty); set => SetValue(IsRunningProperty, value); }

        /// <summary>
        /// Taken as milliseconds when it is turned into a TimeSpan.
        /// </summary>
        public int Interval { get => (int)GetValue(IntervalProperty); set => SetValue(IntervalProperty, value); }

        /// <summary>
        /// Starts acquisition only if it is not already running and the tab has been selected,
        /// which is where ChartBuilder is created.
        /// </summary>
        private void RibbonGroupBox_Loaded(object sender, RoutedEventArgs e) {
            if (!RefreshTimer.IsEnabled && grid.ChartBuilder != null) {
                RefreshTimer.Start();
                grid.ChartBuilder.StartTabs();
                IsRunning = true;
            }
        }

        /// <summary>
        /// Mirror of the load handler; the transparent LED marks that acquisition is off.
        /// </summary>
        private void RibbonGroupBox_Unloaded(object sender, RoutedEventArgs e) {
            if (RefreshTimer.IsEnabled && grid.ChartBuilder != null) {
                RefreshTimer.Stop();
                grid.ChartBuilder.StopTabs();
                grid.SetStatusLedColor(Brushes.Transparent);
                IsRunning = false;
            }
        }

        /// <summary>
        /// Every tick starts a new thread and does not wait for the previous one, so fetches that
        /// take longer than the period run side by side. With the 200 ms default, that means a new
        /// thread roughly five times per second. Failures to start a thread are ignored.
        /// </summary>
        private void Tmr_Tick(object sender, EventArgs e) {
            try {
                (new Thread(RefreshGrid) { Name = string.Format(GlobalVariables.cvLiveMeasuresGraph + "-{0}", thnum++) }).Start(new object[] { Handler, grid });
            } catch { }
        }

        /// <summary>
        /// Fetches the selected points and refreshes the grid views
        /// </summary>
        private static void RefreshGrid(object state) {
            // Static and driven only by its argument: the caller packs the logic and the grid into
            // an object array in that order. The views are refreshed only when FetchSelectedPoints
            // reports success, and any exception is swallowed so that the thread ends quietly.
            try {
                object[] args = state as object[];
                TheEyeLogic logic = args[0] as TheEyeLogic;
                MultiViewGrid target = args[1] as MultiViewGrid;
                if (logic != null && target != null && logic.FetchSelectedPoints()) {
                    target.RefreshViews();
                }
            } catch {
            }
        }

        /// <summary>
        /// Delegates clearing of the point selection to the logic object.
        /// </summary>
        private void BtnReset_Click(object sender, RoutedEventArgs e) {
            Handler.ClearSelection();
        }

        /// <summary>
        /// Leaving the tab stops the timer and tears the charts down through ClearCharts.
        /// </summary>
        private void OnTabUnselected(object sender, RoutedEventArgs e) {
            ClearCharts();
        }

        /// <summary>
        /// gridBuilder must be set before the tab is selected, because it is called without a null
        /// check. The logic events are subscribed on every selection: the LED turns orange when
        /// acquisition starts, green when it ends and red on error.
        /// </summary>
        private void RibbonGroupBox_Selected_1(object sender, RoutedEventArgs e) {
            gridBuilder(grid);
            Handler.Error += Handler_Error;
            Handler.StartedAq += (s, d) => grid.SetStatusLedColor(Brushes.Orange);
            Handler.EndedAq += (s, d) => grid.SetStatusLedColor(Brushes.Green);
            // Any failure while binding, loading settings, building the menu or loading equipment
            // is reported as an invalid configuration file status, not rethrown.
            try {
                CreatingSelectAnalog();
                // Setting Interval here goes through OnIntervalChanged, so the saved period is
                // clamped to at least 200 ms.
                LoadInstantaneousSettings();

                grid.Handler = this.Handler;
                // ChartBuilder now exists, which lets the load and unload handlers start and stop
                // acquisition.
                grid.ChartBuilder = new TheEyeCharts(this.Handler);

                // Cleaning the dropdown button and the gallery
                this.pointsDropDown.Items.Clear(); this.pointsGallery.Items.Clear();

                // Runs after the dropdown and gallery are emptied so that repeated selections do
                // not duplicate menu items.
                CreateUnitMenu();
                grid.LoadEquipment();
            } catch {
                DorroVik.StatusServices.StatusHandler.Default.Status = new DorroVik.StatusServices.ErrorStatus() { Title = (LocalizedString)Utils.Loc(GlobalVariables.cvInvalidConfFileError) };
            }
        }
        /// <summary>
        /// Creates one menu item per measure unit of the analog points
        /// </summary>
        private void CreateUnitMenu() {
            // Builds one menu entry per distinct HeaderUnit. For points in amps, volts and amps it
            // builds two entries, the first point of each group supplying only the unit.
            List<AnalogPoint> points = Handler.AnalogPoints;
            pointsDropDown.Items.Clear();
            string allHeader = Utils.Loc(Utils.L1L2L3);
            IEnumerable<AnalogPoint> unitPoints = points
                .GroupBy(p => p.HeaderUnit)   // Creating the list of analogPoint by groupBy headerUnit, Amps, Volts, etc
                .Select(g => g.First());
            foreach (var m in unitPoints) {
                var unitItem = new MenuItem();
                // Setting the menu item
                if (m.HeaderUnit == tagquantityunits.ID_QU_NONE) {
                    // Points without a unit are grouped under the localized all-phases header.
                    unitItem.Header = allHeader;
                } else {
                    unitItem.Header = ChartView.GetHeaderUnit(m.HeaderUnit);
                }

                // Creating the gallery item sub buttons
                var unitButtons = GetAnalogToggleButton(m.HeaderUnit, points); // Gets the subbotons with the analog points per measure unit type
                // The button list is built once per unit and reused, so clicking an entry refills
                // the gallery with the same toggle buttons and closes the dropdown.
                unitItem.Click += (s, e) => { CreateGalleryButton(unitButtons); pointsDropDown.IsDropDownOpen = false; };

                // In the case of select the L1L2L3 to see the items in the gallery
                if ((unitItem.Header as string) == allHeader) CreateGalleryButton(unitButtons);

                // Adding the dropdown item
                pointsDropDown.Items.Add(unitItem);
            }
        }
        /// <summary>
        /// Fills the gallery with the given toggle buttons
        /// </summary>
        private void CreateGalleryButton(List<ToggleButton> buttons) {
            // Clears the gallery first, so it only ever shows the buttons of the last chosen unit.
            pointsGallery.Items.Clear();
            foreach (ToggleButton button in buttons) {
                Style style = Application.Current.Resources[ResourceStrings.GetString(-764582619)] as Style;
                pointsGallery.Items.Add(new GalleryItem() { Style = style, Content = button });
            }
        }
        /// <summary>
        /// Creates a toggle button for each analog point of the given measure unit
        /// </summary>
        private List<ToggleButton> GetAnalogToggleButton(tagquantityunits unit, List<AnalogPoint> points) {
            // Returns one toggle per point of the given unit, in the order of the points list; for
            // a unit with no points it returns an empty list.
            List<ToggleButton> buttons = new List<ToggleButton>();
            foreach (AnalogPoint point in points) {
                if (point.HeaderUnit != unit) continue;
                Style style = Application.Current.Resources[ResourceStrings.GetString(-764582651)] as Style;
                ToggleButton button = new ToggleButton();
                button.Tag = point.Name;
                button.Content = point.Name;
                button.ToolTip = point.Name;
                button.Style = style;
                button.DataContext = point.Name;
                // The initial checked state is set before the Checked and Unchecked handlers are
                // attached, so already selected points are not added to the logic a second time.
                if (point.IsSelected) button.IsChecked = true;
                // Unchecking removes the point's register from acquisition, clears
                // SelectedAnalogPoint and marks the point unselected.
                button.Unchecked += (s, e) => {
                    Handler.RemovePoint(point.BindingRegister);
                    SelectedAnalogPoint = null;
                    point.IsSelected = false;
                };
                // Checking adds the register, makes the point the selected one (raising
                // PropertyChanged) and marks it selected.
                button.Checked += (s, e) => {
                    Handler.AddPoint(point.BindingRegister);
                    SelectedAnalogPoint = point;
                    point.IsSelected = true;
                };
                buttons.Add(button);
            }
            return buttons;
        }
        /// <summary>
        /// Binds the grid and the ribbon controls to the tab settings
        /// </summary>
        private void CreatingSelectAnalog() {
            // Existing bindings are cleared first because the static grid and the ribbon controls
            // are bound again on every tab selection.
            BindingOperations.ClearBinding(grid, MultiViewGrid.ResolutionProperty);
            BindingOperations.ClearBinding(grid, MultiViewGrid.AS_XProperty);
            BindingOperations.ClearBinding(grid, MultiViewGrid.AS_YProperty);
            BindingOperations.ClearBinding(stopButton, IsEnabledProperty);
            BindingOperations.ClearBinding(startButton, IsEnabledProperty);
            BindingOperations.ClearBinding(harmonicsToggle, VisibilityProperty);
            BindingOperations.ClearBinding(trianglePowerToggle, VisibilityProperty);
            BindingOperations.ClearBinding(phasorsToggle, VisibilityProperty);

            // Two-way, so the point count can be changed from either the tab or the grid.
            grid.SetBinding(MultiViewGrid.PointCountProperty, new Binding() {
                Source = this, Path =
            new PropertyPath(MultiViewTab.PointCountProperty), Mode = BindingMode.TwoWay
            });
            // The slider's double value is turned into the grid's integer resolution through
            // DoubleToIntegerConverter.
            grid.SetBinding(MultiViewGrid.ResolutionProperty, new Binding() {
                Source = resolutionSlider, Path = new PropertyPath(RangeBase.ValueProperty), Mode = BindingMode.TwoWay,
                Converter = new DoubleToIntegerConverter()
            });
            grid.SetBinding(MultiViewGrid.AS_XProperty, new Binding() {
                Source = xAxisToggle, Path = new PropertyPath(ToggleButton.IsCheckedProperty)
            });
            grid.SetBinding(MultiViewGrid.AS_YProperty, new Binding() {
                Source = yAxisToggle, Path = new PropertyPath(ToggleButton.IsCheckedProperty)
            });
            // Start is enabled only while not running (inverted IsRunning), and Stop only while
            // running.
            this.startButton.SetBinding(IsEnabledProperty, new Binding() {
                Source = this, Path = new PropertyPath(IsRunningProperty),
                UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged, Converter = new InverseBooleanConverter()
            });
            this.stopButton.SetBinding(IsEnabledProperty, new Binding() {
                Source = this, Path = new PropertyPath(IsRunningProperty),
                UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged
            });
            // Each view toggle's visibility comes from the matching CurrentData object through
            // IsNullVisibilityConverter, so Handler.CurrentData must exist before this runs.
            this.harmonicsToggle.SetBinding(VisibilityProperty, new Binding() {
                Source = this.Handler.CurrentData.HarmonicsPlotList, Mode = BindingMode.OneWay, Converter = new IsNullVisibilityConverter()
            });
            this.phasorsToggle.SetBinding(VisibilityProperty, new Binding() {
                Source = this.Handler.CurrentData.Phasors, Mode = BindingMode.OneWay, Converter = new IsNullVisibilityConverter()
            });
            this.trianglePowerToggle.SetBinding(VisibilityProperty, new Binding() {
                Source = this.Handler.CurrentData.TrianglePower, Mode = BindingMode.OneWay, Converter = new IsNullVisibilityConverter()
            });
        }
        /// <summary>
        /// Saves the current chart settings and clears the charts
        /// </summary>
        internal void ApplyCurrentSettings() {
            // Saves the selected points, the interval and the grid's resolution and point count,
            // the same fields LoadInstantaneousSettings reads back.
            Handler.SaveData(new DataInfo() {
                Entries = Handler.SelectedPoints,
                Interval = Interval,
                Resolution = grid.Resolution,
                DataPoints = grid.PointCount
            });
            ClearCharts();
        }
        /// <summary>
        /// Stops the acquisition and clears the charts and documents
        /// </summary>
        private void ClearCharts() {
            // gridDestroyer is optional and runs before the timer stops.
            if (gridDestroyer != null)
                gridDestroyer();

            // IsRunning is reset only when the timer was running, which keeps the start and stop
            // buttons in step.
            if (RefreshTimer.IsEnabled) {
                this.RefreshTimer.Stop(); this.IsRunning = false;
            }

            // Exceptions from the grid cleanup are swallowed so that leaving the tab cannot fail.
            try {
                grid.ClearDiagram();
                if (grid.ChartBuilder != null)
                    grid.ChartBuilder.StopAllTabs();
                grid.CloseAllDocuments();
            } catch {
            }
        }
        /// <summary>
        /// Load the default analog points to graph
        /// </summary>
        internal void LoadInstantaneousSettings() {
            // When no saved data is returned, the current interval, resolution and point count are
            // kept.
            DataInfo info = Handler.LoadData(TheEyeLogic.LoadingMode.InstantaneousRegisters);
            if (info != null) {
                this.Interval = info.Interval;
                // The resolution is set on both the logic and the grid so that both use the same
                // value.
                this.Handler.Resolution = info.Resolution;
                grid.Resolution = info.Resolution;
                grid.PointCount = info.DataPoints;
            }
        }

        private void Handler_Error(object sender, EventArgs e) {
            grid.SetStatusLedColor(Brushes.Red);
        }
        /// <summary>
        /// Opens the all trending view
        /// </summary>
        private void BtnTrending_Click(object sender, RoutedEventArgs e) {
            // Builds the trending view and shows it as a detached document tied to trendingToggle.
            TrendingView tp = grid.ChartBuilder.CreateTrendingView(grid);

            // Configuring the document
            DocumentContent d = grid.CreateDocument(tp, Utils.Loc(GlobalVariables.cvTabDetached), GlobalVariables.cvTabDetachedContenId);
            d.IsActiveDocumentChanged += DetachedDocument_IsActiveDocumentChanged;
            // The trending view is assigned, and later cleared, under
            // TheEyeCharts.trendingViewLock, so these updates are serialized with any other code
            // that takes the same lock.
            lock (TheEyeCharts.trendingViewLock) {
                // Saving the element
                grid.ChartBuilder.TrendingView = new TheEyeCharts.EyeChart(tp);
            }

            grid.ShowDocument(d);
            // Defining the closing event
            d.Closing += (s, n) => trendingToggle.IsChecked = false;
            // Closing the document unchecks the toggle; the Unchecked handler then clears the view
            // under the lock and hides the document. A handler is added on each click.
            trendingToggle.Unchecked += (s, n) => {
                lock (TheEyeCharts.trendingViewLock) {
                    grid.ChartBuilder.TrendingView.View = null;
                    RemoveDocument(d);
                }
            };
            // The trend group is shown only while at least one document is open.
            this.trendGroup.Visibility = grid.HasOpenDocuments() ? Visibility.Visible : Visibility.Collapsed;
        }

        private void btnRefresh_Click(object sender, RoutedEventArgs e) {
            // The phasors tab is told whether the timer is currently running.
            PhasorsChartGrid gr = grid.ChartBuilder.CreatePhasorsTab(this.RefreshTimer.IsEnabled);
            commonProcedureDetachDocument(phasorsToggle, gr, Utils.Loc(GlobalVariables.cvTabPhasors), GlobalVariables.cvStyleTabRibbon);
        }

        private void DetachedDocument_IsActiveDocumentChanged(object sender, EventArgs e) {
            var d = sender as DocumentContent;
            // When a detached document becomes active, chartToggle is synced with whether the grid
            // is shown for that document's content.
            if (d.IsActiveDocument) {
                chartToggle.IsChecked = grid.ChartBuilder.IsGridShown(d.Content);
            }
        }

        /// <summary>
        /// Shared path for the phasor, harmonic and triangle documents: closing the document
        /// unchecks its toggle, and unchecking the toggle hides the document.
        /// </summary>
        private void commonProcedureDetachDocument(ToggleButton btn, object gr, string title, string styleStr) {
            var d = grid.CreateDocument(gr, title, styleStr);
            d.IsActiveDocumentChanged += DetachedDocument_IsActiveDocumentChanged;
            grid.ShowDocument(d);
            // Defining the closing event
            d.Closing += (s, n) => btn.IsChecked = false;
            btn.Unchecked += (s, n) => RemoveDocument(d);
            this.trendGroup.Visibility = grid.HasOpenDocuments() ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// A null document is ignored, but the trend group's visibility is still recomputed.
        /// </summary>
        private void RemoveDocument(DocumentContent d) {
            if (d != null)
                grid.HideDocument(d);
            this.trendGroup.Visibility = grid.HasOpenDocuments() ? Visibility.Visible : Visibility.Collapsed;
        }

        private void btnHarmonics_Click(object sender, RoutedEventArgs e) {
            Grid gr = grid.ChartBuilder.CreateHarmonicsTab(this.RefreshTimer.IsEnabled);
            commonProcedureDetachDocument(harmonicsToggle, gr, Utils.Loc(GlobalVariables.cvTabHarmonic), GlobalVariables.cvStyleTabRibbon);
        }

        private void TrangleButton_Click(object sender, RoutedEventArgs e) {
            TrianglePowerChartGrid gr = grid.ChartBuilder.CreateTriangleTab(this.RefreshTimer.IsEnabled);
            commonProcedureDetachDocument(trianglePowerToggle, gr, Utils.Loc(GlobalVariables.cvTabTriangle), GlobalVariables.cvStyleTabRibbon2);
        }

        /// <summary>
        /// Syncs the logic's acquisition set with the point's IsSelected flag.
        /// </summary>
        private void CreateAnalogPoint(AnalogPoint ap) {
            if (ap.IsSelected) {// Add the analog point for measurment
                Handler.AddPoint(ap.BindingRegister);
            } else {
                Handler.RemovePoint(ap.BindingRegister);
            }
        }

        /// <summary>
        /// Deselects every selected point directly in the logic, then unchecks the gallery buttons.
        /// Because those buttons' Unchecked handlers also run, RemovePoint is called again and
        /// SelectedAnalogPoint is cleared.
        /// </summary>
        private void BackGalleryItemsClick(object sender, RoutedEventArgs e) {
            foreach (AnalogPoint item in Handler.AnalogPoints.Where(p => p.IsSelected)) {
                item.IsSelected = false; this.CreateAnalogPoint(item);
            }


            foreach (var f in pointsGallery.Items) {
                ((f as GalleryItem).Content as ToggleButton).IsChecked = false;
            }
        }

        /// <summary>
        /// Selects every point of every unit in the logic, but only the gallery's current buttons
        /// are checked. Their Checked handlers call AddPoint again and leave SelectedAnalogPoint
        /// set to the last button checked.
        /// </summary>
        private void BtnSelectAll_Click(object sender, RoutedEventArgs e) {
            foreach (AnalogPoint item in Handler.AnalogPoints.Where(p => !p.IsSelected)) {
                item.IsSelected = true; this.CreateAnalogPoint(item);
            }

            foreach (var f in pointsGallery.Items) {
                ((f as GalleryItem).Content as ToggleButton).IsChecked = true;
            }
        }

        /// <summary>
        /// Auto-fit and grid toggling both act on whichever content is active in the grid.
        /// </summary>
        private void BtnAutoFit_Click(object sender, RoutedEventArgs e) {
            grid.ChartBuilder.AutoFitView(grid.GetActiveContent());
        }

        private void BtnBackRegiter(object sender, RoutedEventArgs e) {
            grid.ChartBuilder.ToggleGrid(grid.GetActiveContent());
        }

        #endregion
    }
}
