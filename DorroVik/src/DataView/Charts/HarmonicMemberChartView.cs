/*
 * Shows harmonic orders as an OxyPlot column chart inside a closable dock document, with one
 * column series per channel whose quantity label is non-empty, a category axis of order labels and
 * a 0–100 % value axis. A subclass assigns ChartType and _chartHandler, then calls
 * CreatePlotModel, the handler's CreateHeaders, PrepareDocumentContent and AddAllRanges in that
 * order, as InterharmonicsChartView does. Time moves, parity filters and value-type changes go to
 * the handler first and then redraw through CreateSeriesAndAxes. UpdateUI copies handler state
 * into the ribbon controls given to FeedViewWithControls, and the dock slider works on a single
 * record date from the handler's record range.
 */
using OxyPlot;
using OxyPlot.Axes;
using OxyPlot.Series;
using DorroVik.Log;

using DorroVik.Properties;
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using Xceed.Wpf.Toolkit;
using Fluent;
using System.Windows.Media.Imaging;
using AvalonDock;
using DorroVik.Controls;

namespace DorroVik.DataView.Charts {
    public abstract class HarmonicMemberChartView : ChartView, IDockPaneWithSlider {

        /// <summary>
        /// Formato da exibição do número em cada barra.
        /// </summary>
        public static string TRACKER_FORMAT = string.Format("{{0}}: {{4}} %");

        /// <summary>
        /// Set by the subclass constructor before anything else here runs; most members read
        /// through it, so it must not be null.
        /// </summary>
        protected HarmonicMemberChartLogic _chartHandler;

        /// <summary>
        /// While true, the next Loaded event focuses the document and clears the flag, so the focus
        /// happens once.
        /// </summary>
        protected bool _notLoaded;

        protected ChartType ChartType;

        /// <summary>
        /// Faixa de ordens a ser exibida, definida pelo valor inserido no textbox.
        /// </summary>
        public String ViewOrders {
            // Filled from the handler's order range by SetDefaultText, parsed by ChangeOrders and
            // copied into the text box by ModifyButtons.
            get;
            set;
        }

        /// <summary>
        /// Passes straight through to the handler, where the flag decides whether order 0, the
        /// total distortion entry, is visible, as AddOrder in the interharmonics logic shows.
        /// </summary>
        public bool ShowDistortion {
            get
            {
                return _chartHandler.ShowTotalDistortion;
            }
            set
            {
                _chartHandler.ShowTotalDistortion = value;
            }
        }

        /// <summary>
        /// Create the plot model
        /// </summary>
        protected void CreatePlotModel() {
            // The legend sits outside the plot at top right; CreateSeriesAndAxes sets placement
            // and position again on Model.
            plot = new PlotModel() {
                LegendPlacement = LegendPlacement.Outside,
                LegendPosition = LegendPosition.RightTop,
                LegendOrientation = LegendOrientation.Vertical
            };
        }

        protected void PrepareDocumentContent() {
            // DataContext starts as false and is flipped to true on the first load by
            // DocumentContent_Loaded.
            DocumentContent = new DocumentContent() {
                Title = Utils.StringLocalizavel("TABITEM_GraficoBarra"),
                Uid = "HarmonicChart",
                DataContext = false,
                Icon = new BitmapImage(new Uri("../../../img/Dados/16_chart_bar.png", UriKind.RelativeOrAbsolute))
            };
            // The document hosts this view itself, so closing or activating the document drives
            // OnClose, OnSelect and OnDeselect below.
            DocumentContent.Content = this;

            DocumentContent.IsCloseable = true;

            // Removing before adding keeps at most one subscription of each handler on this
            // document.
            DocumentContent.Loaded -= DocumentContent_Loaded;
            DocumentContent.Loaded += DocumentContent_Loaded;

            DocumentContent.Closed -= DocumentContent_Closed;
            DocumentContent.Closed += DocumentContent_Closed;

            // Activation routes to OnSelect and deactivation to OnDeselect, both with this view as
            // sender.
            DocumentContent.IsActiveDocumentChanged += (src, e) => {
                if ((src as DocumentContent).IsActiveDocument) {
                    OnSelect(this, e);
                } else {
                    OnDeselect(this, e);
                }
            };
        }

        /// <summary>
        /// Evento que ocorre quando o DocumentContent é carregado.
        /// Caso essa seja a primeira vez q o documento é carregado,
        /// coloca o foco do sistema nele.
        /// </summary>
        /// <param name="sender">DocumentContent.</param>
        /// <param name="e">RoutedEventArgs.</param>
        private void DocumentContent_Loaded(object sender, RoutedEventArgs e) {
            DocumentContent doc = sender as DocumentContent;
            if (_notLoaded) {
                doc.Focus();
                _notLoaded = false;
                // DataContext holds a boxed bool from PrepareDocumentContent; a null or false
                // value counts as false and is replaced with true.
                if (!((bool?)doc.DataContext ?? false)) {
                    doc.DataContext = true;
                }
            }
        }

        private void DocumentContent_Closed(object sender, EventArgs e) {
            OnClose(this, e);
        }

        #region Controle MVC

        /// <summary>
        /// Exibe todas as ordens disponíveis.
        /// </summary>
        internal void AddAllRanges(bool clear) {
            // Model is cleared while the handler reloads every order for the current date, and
            // CreateSeriesAndAxes assigns plot back to it at the end.
            Model = null;
            _chartHandler.AddAllOrders();
            CreateSeriesAndAxes(clear);
        }
        /// <summary>
        /// Cria a série e o eixo do gráfico.
        /// </summary>
        internal void CreateSeriesAndAxes(bool ClearChart = false) {
            // The title is refreshed on every rebuild, even when the existing series are kept.
            PlotTitle();

            // Indexed 0 to 2 below, so the list must hold at least three entries; an empty or null
            // entry skips that channel.
            List<string> labels = _chartHandler.GetQuantities();
            // Without clearing, a plot that already has series keeps its axes and series, and only
            // zoom, model, fit and grid are redone.
            if (ClearChart) {
                plot.Series.Clear();
                plot.Axes.Clear();
            }
            if (plot.Series.Count == 0) {
                // Axis 0 names its categories by HarmonicLevel.Label of the visible entries;
                // SetGrid relies on the value axis landing at index 1.
                plot.Axes.Add(new CategoryAxis() {
                    ItemsSource = _chartHandler.GetVisibleDataCollection(),
                    LabelField = "Label",
                    IsZoomEnabled = false,
                    IsPanEnabled = false,
                    Title = Utils.StringLocalizavel("HarmonicOrder")
                });

                if (_chartHandler.SelectedChartType == ChartType.HarmonicsChart) {
                    (plot.Axes[0] as CategoryAxis).IsTickCentered = true;
                }

                // NaN minimum and maximum let OxyPlot autoscale, while the absolute limits keep
                // panning and zooming inside 0 to 100 %.
                plot.Axes.Add(new LinearAxis { Position = AxisPosition.Left, Minimum = double.NaN, Maximum = double.NaN,
                    MinimumPadding = 0, // Padding bottom = 0
                    AbsoluteMinimum = 0, // Minimum value = 0
                    AbsoluteMaximum = 100, // Maximum value = 100
                    Unit = "%"
                });

                byte colorYellowOffset = 215,
                     colorGreenOffset = 150,
                     colorBlueOffset = 200;

#pragma warning disable CS0219
                int numberPhases = _chartHandler.NumberOfPhases;
#pragma warning restore CS0219

                // Colors pair by index with the channel fields below: ChannelA green, ChannelB
                // red, ChannelC blue.
                OxyColor[] colors = new OxyColor[] {
                    OxyColor.FromRgb(0, colorGreenOffset, 0) /* Dark Green */,
                    OxyColor.FromRgb(colorYellowOffset, 0, 0) /* Dark Red */,
                    OxyColor.FromRgb(0, 0, colorBlueOffset) /* Dark Blue */
                };

                string[] addressValueField = new string[] { "ChannelA", "ChannelB", "ChannelC" };

                // Series i binds its values to field i, so a channel with an empty label gets no
                // series while the others keep their colors; labels {"V1", "", "V3"} give only a
                // green and a blue series.
                for (int i = 0; i < 3; i++) {
                    if (!String.IsNullOrEmpty(labels[i])) {
                        ColumnSeries serieGrafico = new ColumnSeries() {
                            Title = labels[i],
                            ItemsSource = _chartHandler.GetVisibleDataCollection(),
                            ValueField = addressValueField[i],
                            ColumnWidth = 0.8,
                            FillColor = colors[i],
                            TrackerFormatString = TRACKER_FORMAT
                        };

                        plot.Series.Add(serieGrafico);
                    }
                }
            }

            // Reached when all three labels are empty, leaving nothing to plot.
            if (plot.Series.Count == 0) throw new FormatException("Nenhuma fase válida");

            // Only the first series is passed for the zoom limits.
            SetMinMaxZoom(plot.Series[0] as ColumnSeries);

            Model = plot;
            Model.LegendPlacement = LegendPlacement.Outside;
            Model.LegendPosition = LegendPosition.RightTop;

            AutoFit();
            SetGrid(IsGridVisible);
        }

        internal void PlotTitle() {
            plot.Title = _chartHandler.NameType;
        }

        private void SetMinMaxZoom(ColumnSeries serie) {
            // The first call sets Y1 to 0 and Y2 to the handler's channel A maximum; later calls
            // only widen the range, so Y2 = 40 stays 40 after a new maximum of 30 and becomes 55
            // after a maximum of 55.
            if (Y1 == null || Y2 == null) {
                Y1 = MinimoYDaSerie(serie);
                Y2 = MaximoYDaSerie(serie);
            } else {
                Y1 = MinimoYDaSerie(serie) < Y1 ? MinimoYDaSerie(serie) : Y1;
                Y2 = MaximoYDaSerie(serie) > Y2 ? MaximoYDaSerie(serie) : Y2;
            }
        }

        private double MinimoYDaSerie(ColumnSeries serie) {
            return 0;
        }

        private double MaximoYDaSerie(ColumnSeries serie) {
            return _chartHandler.MaxChannelA();
        }

        /// <summary>
        /// Coloca o valor do array de ordens nas ordens do gráfico.
        /// </summary>
        internal void SetDefaultText() {
            ViewOrders = _chartHandler.GetOrderRange();
        }

        /// <summary>
        /// Muda a ordem dos harmônicos.
        /// </summary>
        /// <param name="direction"></param>
        internal void Shifting(Direction direction) {
            // The date moves first because the handler reads values at its current date when
            // AddAllOrders rebuilds the entries; visible orders and parity are then reapplied,
            // which redraws the chart.
            _chartHandler.AdvanceInTime(direction);

            _chartHandler.AddAllOrders();
            _chartHandler.SetOrdersVisible(_chartHandler.GetVisibleOrders());
            SetOrdersVisibleByParity(_chartHandler.CurrentParity);
        }

        /// <summary>
        /// Muda a ordem.
        /// </summary>
        /// <param name="destination"></param>
        internal void Shifting(DateTime destination) {
            // Same sequence as the direction overload, jumping to a given record date instead.
            _chartHandler.AdvanceInTime(destination);

            _chartHandler.AddAllOrders();
            _chartHandler.SetOrdersVisible(_chartHandler.GetVisibleOrders());
            SetOrdersVisibleByParity(_chartHandler.CurrentParity);
        }

        internal void SetOrdersVisibleByParity(Parity parity) {
            // Parity filtering is applied to the handler's entries, then the chart is rebuilt with
            // cleared series and axes.
            Model = null;
            _chartHandler.SetOrdersVisibleByParity(parity);
            CreateSeriesAndAxes(true);
        }

        public DateTime DoubleToDateTimeInXMinAxis() {
            // X1 must hold a value; it is read as an OxyPlot DateTimeAxis double.
            return DateTimeAxis.ToDateTime(X1.Value);
        }

        public DateTime DoubleToDateTimeInXMaxAxis() {
            return DateTimeAxis.ToDateTime(X2.Value);
        }

        public override void SetGrid(bool enabled) {

            // Only the value axis at Model.Axes[1] gets dashed or hidden gridlines, so Model must
            // already be set, which CreateSeriesAndAxes does before calling this.
            LineStyle style = enabled ? LineStyle.Dash : LineStyle.None;

            Model.Axes[1].MajorGridlineStyle = style;
            Model.Axes[1].MinorGridlineStyle = style;
            base.SetGrid(enabled);
            
        }

        public override void ZoomTo(double factor) {
            // CurrentZoom accumulates by multiplication: 1 zoomed by 2 gives 2, then by 0.5 gives
            // 1.
            ZoomAllAxes(factor);
            CurrentZoom *= factor;
        }

        #endregion

        public override DorroVik.Data.SuperBlob GetDataSource() {
            return _chartHandler.DataSource;
        }

        internal void ChangeChart(int index) {
            // Order matters: the value type picks which headers CreateHeaders keeps, AddAllRanges
            // reloads values from them and clears the chart, and the parity pass rebuilds it once
            // more.
            _chartHandler.SelectedValueType = index;

            _chartHandler.CreateHeaders(_chartHandler.CurrentType);
            AddAllRanges(true);
            SetOrdersVisibleByParity(_chartHandler.CurrentParity);
        }

        internal bool ExistsParity() {
            // True only when the orders mix both kinds, so {0, 1, 2} gives true and {1, 3} gives
            // false; ModifyButtons enables the even and odd buttons on this.
            return _chartHandler.GetAllOrders().Exists(x => Utils.IsEven(x)) &&
                   _chartHandler.GetAllOrders().Exists(x => !Utils.IsEven(x));
        }

        internal bool ChangeOrders() {
            // A range the handler can't parse gives null, so the chart is left as is and false
            // tells the caller.
            if (_chartHandler.StringRangeToInt(ViewOrders) != null) {
                RefreshChart();
                return true;
            } else {
                return false;
            }
        }

        internal void RefreshChart() {
            // Rebuilds with cleared series and axes, then clears the status line.
            CreateSeriesAndAxes(true);
            if (IsGridVisible) {
                SetGrid(true);
            }
            Utils.ClearStatus();
        }

        #region View Feeding

#pragma warning disable IDE1006 // Naming Styles

        protected Fluent.TextBox txtChartHarmonics;
        private Fluent.Button btnShowEven;
        private Fluent.Button btnShowOdd;
        protected SwitchToggleButton btnShowDistortion;

        protected Fluent.DropDownButton btnAlternateHarmonics;
        private Fluent.MenuItem btnAlternateHarmonicsAvg;
        private Fluent.MenuItem btnAlternateHarmonicsVal;
#pragma warning restore IDE1006 // Naming Styles

        public override void FeedViewWithControls(params object[] controls) {
            // Controls must arrive in this fixed order; fewer than seven throws
            // IndexOutOfRangeException, and a wrong type becomes null and fails later in
            // ModifyButtons.
            txtChartHarmonics = controls[0] as Fluent.TextBox;
            btnShowEven = controls[1] as Fluent.Button;
            btnShowOdd = controls[2] as Fluent.Button;
            btnShowDistortion = controls[3] as SwitchToggleButton;
            btnAlternateHarmonics = controls[4] as Fluent.DropDownButton;
            btnAlternateHarmonicsAvg = controls[5] as Fluent.MenuItem;
            btnAlternateHarmonicsVal = controls[6] as Fluent.MenuItem;
        }

        #endregion

        #region UI Control

        public override void UpdateUI() {
            ModifyButtons();
        }

        private void ModifyButtons() {
            bool parityExist = ExistsParity();
            txtChartHarmonics.Text = ViewOrders;
            btnShowEven.IsEnabled = parityExist;
            btnShowOdd.IsEnabled = parityExist;
            btnShowDistortion.IsChecked = ShowDistortion;
            bool hasAvg = _chartHandler.HasValueType(Log.tagvaluetype.ID_SERIES_VALUE_TYPE_AVG);
            bool hasVal = _chartHandler.HasValueType(Log.tagvaluetype.ID_SERIES_VALUE_TYPE_VAL);
            // The drop-down is enabled only when both average and plain value series exist, while
            // each item follows its own type.
            btnAlternateHarmonics.IsEnabled = hasAvg && hasVal;
            btnAlternateHarmonicsAvg.IsEnabled = hasAvg;
            btnAlternateHarmonicsVal.IsEnabled = hasVal;
        }

        #endregion

        #region IDockPaneWithSlider
        public DateTime RangeStartDate {
            // The slider range spans the handler's first to last record.
            get { return _chartHandler.FirstRecord; }
        }

        public DateTime RangeEndDate {
            get { return _chartHandler.LastRecord; }
        }

        DateTime _rangeStartSelectedDate;

        [Obfuscation(Feature = "renaming")]
        public DateTime RangeStartSelectedDate {
            get {
                // Clamps on read: any stored date outside the record range, including the default
                // DateTime.MinValue, reads back as the first record.
                if (_rangeStartSelectedDate < RangeStartDate || _rangeStartSelectedDate > RangeEndDate) {
                    _rangeStartSelectedDate = RangeStartDate;
                }
                return _rangeStartSelectedDate;
            }
            set { _rangeStartSelectedDate = value; }
        }

        [Obfuscation(Feature = "renaming")]
        public DateTime RangeEndSelectedDate {
            // Reads and writes both go through RangeStartSelectedDate, so start and end are always
            // the same date; with the FixedSize drag mode the slider picks a single record.
            get { return RangeStartSelectedDate; }
            set { RangeStartSelectedDate = value; }
        }

        public void ZoomAt(long startTicks, long endTicks) {
            // Only the start ticks are used, moving the chart to that date through Shifting.
            Shifting(new DateTime(startTicks));
        }

        public bool UpdateDisabled { get; set; }

        public bool ImplementsDockSlider {
            get { return true; }
        }

        public void SetRegisterWindow(int registers, float interval) {
        }

        public WindowSliderDragMode DragMode {
            get { return WindowSliderDragMode.FixedSize; }
        }

        public TimeSpan RegisterInterval {
            get {
                // LogInterval is taken as seconds, so 600 gives a ten-minute interval.
                return TimeSpan.FromSeconds(_chartHandler.LogInterval);
            }
        }

        #endregion
    }
}
