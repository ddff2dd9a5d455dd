/*
 * Plots power-factor series from a SuperBlob as time-based lines on an OxyPlot model, with a date
 * axis along the bottom and a PFAxis from -1 to 1 on the left. The constructor wraps the blob in a
 * PFChartLogic, builds the axes and annotations, and plots the first data series. Ribbon controls
 * arrive later through FeedViewWithControls and must be set before UpdateUI or RefreshChart use
 * them. Each series add or remove detaches the model, changes plot.Series and ColorableElements
 * together, then reattaches it. Shaded bands mark a reference range from settings and, when
 * consumption and generation are both shown, a middle band and two outer bands; simulated kVAr
 * series carry the "_sim" suffix.
 */
using AvalonDock;
using Fluent;
using OxyPlot;
using OxyPlot.Annotations;
using OxyPlot.Axes;
using OxyPlot.Series;
using DorroVik.Controls;
using DorroVik.Data;
using DorroVik.Log;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using Xceed.Wpf.Toolkit;
using ToggleButton = System.Windows.Controls.Primitives.ToggleButton;

namespace DorroVik.DataView.Charts
{
    [Obfuscation(Feature = "renaming")]
    public class PFChartView : LineChartView
    {
        private const double DEFAULT_VALUE = 0.92;
        /// <summary>
        /// Source of the series data, the first and last register dates, and the consumption and
        /// generation flags.
        /// </summary>
        internal PFChartLogic _logic;
        /// <summary>
        /// Starts from settings; AdjustReferenceRange replaces it on an Inductive call, and it sets
        /// the top of the reference band.
        /// </summary>
        private double _inductiveValue = Properties.Settings.Default.FPindutivo;
        /// <summary>
        /// Starts from settings; AdjustReferenceRange replaces it on a Capacitive call, and its
        /// negated value sets the bottom of the reference band.
        /// </summary>
        private double _capacitiveValue = Properties.Settings.Default.FPcapacitivo;
        private RectangleAnnotation _rect;
        private RectangleAnnotationColoredElement _refRange;
        /// <summary>
        /// Titles seen on the plot the last time RefreshChart found any series. They are used to
        /// replot when the plot is empty, for example after both flags were off and the chart was
        /// cleared.
        /// </summary>
        private List<string> _lastTimeChecked = new List<string>();
        private RectangleAnnotation _modeRect;
        private RectangleAnnotationColoredElement _modeRectRange;
        private RectangleAnnotation _upperRect;
        private RectangleAnnotationColoredElement _upperRectRange;
        private RectangleAnnotation _lowerRect;
        private Fluent.InRibbonGallery galleryQuantitiesPF;
        private Fluent.RibbonGroupBox groupPowerFactorSimulateKVar;
        private SwitchToggleButton btnShow;
        private ItemsControl ddbChangeColor;
        private SwitchToggleButton btnShowGeneration;
        private SwitchToggleButton btnShowConsumption;
        private RectangleAnnotationColoredElement _lowerRectRange;
        /// <summary>
        /// Whether the reference band is shown; it also selects how AdjustReferenceRange converts
        /// the band bounds.
        /// </summary>
        private bool _isVisibibleRange = false;
        private const string REFERENCE_RANGE_ANNOTATION = "REFERENCE_RANGE_ANNOTATION";
        private const string LOCALIZED_ANNOTATION = "GRAFICO_ReferenceRange";
        private const string MODE_RANGE_ANNOTATION = "MODE_RANGE_ANNOTATION";
        private const string LOCALIZED_MODE_ANNOTATION = "GRAFICO_ModeRange";
        private const string GENERATION_ANNOTATION = "GENERATION_Range";
        private const string LOCALIZED_GENERATION_ANNOTATION = "GRAFICO_GenerationRange";

        public bool ShowConsumption
        {
            get
            {
                return _logic.ShowConsumption;
            }
            set
            {
                _logic.ShowConsumption = value;
            }
        }

        public bool ShowGeneration
        {
            get
            {
                return _logic.ShowGeneration;
            }
            set
            {
                _logic.ShowGeneration = value;
            }
        }

        /// <summary>
        /// Names of series turned on through the gallery buttons; only the toggle handlers change
        /// it, not PlotSeries or RemoveSeries.
        /// </summary>
        private List<string> _checkedBtns;

        public List<string> CheckedBtns
        {
            get { return _checkedBtns; }
        }

        protected override DateTime GetRangeStartDate()
        {
            return _logic.GetFirstRegister();
        }

        protected override DateTime GetRangeEndDate()
        {
            return _logic.GetLastRegister();
        }

        public override SuperBlob GetDataSource()
        {
            return _logic.DataSource;
        }

        /// <summary>
        /// _logic must exist before InitializeChart, which reads its dates and flags. The final
        /// First() throws if the logic has no data series.
        /// </summary>
        public PFChartView(SuperBlob blob)
        {
            _logic = new PFChartLogic(blob);
            _logic.DataSource.Select(ObservationType.Measures);
            InitializeChart();
            InitializeDocumentContent(Utils.StringLocalizavel("TABITEM_GraficoFatorPotencia"));
            _checkedBtns = new List<string>();

            PlotSeries(_logic.Data.First());
        }

        /// <summary>
        /// Clears the chart, then plots only the names found in _logic.Data, in the given order;
        /// unknown names are skipped, and a name listed twice is plotted twice.
        /// </summary>
        internal void PlotSeries(IEnumerable<string> headerNames)
        {
            ClearChart();
            foreach (string headerName in headerNames)
            {
                if (_logic.Data.Any(x => x.Name == headerName))
                {
                    PlotSeries(_logic.Data.First(x => x.Name == headerName));
                }
            }
        }

        protected internal override string GetNameArea()
        {
            return _logic.DataSource.AreaName;
        }

        /// <summary>
        /// The flags are set before the annotations are built because ShowModeRange reads them:
        /// with consumption only, the three mode bands are created but left off the plot.
        /// </summary>
        private void InitializeChart()
        {
            DateTime dateTimeMin = _logic.GetFirstRegister();
            DateTime dateTimeMax = _logic.GetLastRegister();
            ShowGeneration = false;
            ShowConsumption = true;

            plot = new OxyPlot.PlotModel();
            Colors = new ColorSeries();

            // Fails before any axis is added when the first register is later than the last.
            if (dateTimeMin > dateTimeMax)
            {
                throw new System.InvalidCastException("Invalid Data.");
            }

            DateTimeAxis dateAxis = new DateTimeAxis
            {
                Position = AxisPosition.Bottom, StringFormat = Utils.StringLocalizavel("PLOT_DataTimeFormat"),
                AbsoluteMinimum = DateTimeAxis.ToDouble(dateTimeMin),
                AbsoluteMaximum = DateTimeAxis.ToDouble(dateTimeMax)
            };
            // Unsubscribing first keeps the handler attached only once.
            dateAxis.AxisChanged -= dateAxis_AxisChanged;
            dateAxis.AxisChanged += dateAxis_AxisChanged;

            LineAnnotation line = new LineAnnotation
            {
                Color = OxyColors.Black,
                Type = LineAnnotationType.Horizontal,
                Y = 0
            };
            plot.Annotations.Add(line);
            plot.Axes.Add(dateAxis);
            plot.Axes.Add(new PFAxis { AbsoluteMinimum = -1, AbsoluteMaximum = 1, Position = AxisPosition.Left, Title = Utils.StringLocalizavel("GRANDEZA_FatorDePotencia") });

            // The first call creates the reference band; because _isVisibibleRange starts false,
            // the band is then hidden until ShowReferenceRange(true).
            AdjustReferenceRange(Properties.Settings.Default.FPcapacitivo, PFType.Capacitive);
            AdjustReferenceRange(Properties.Settings.Default.FPindutivo, PFType.Inductive);
            AdjustModeRange();
        }

        /// <summary>
        /// DataContext serves as a bool flag that is set to true when it is null or false.
        /// </summary>
        protected override void DocumentContent_Loaded(object sender, RoutedEventArgs e)
        {
            DocumentContent senderDocument = sender as DocumentContent;
            senderDocument.Focus();
            if (((bool?)senderDocument.DataContext ?? false) == false)
            {
                senderDocument.DataContext = true;
            }
        }

        /// <summary>
        /// The model is detached while the series is built and reattached at the end. The colour is
        /// chosen from the series name and the colours already in use, so every series on the plot
        /// is expected to be a PFSeries.
        /// </summary>
        internal void PlotSeries(PFChartLogic.SeriesChartData scd)
        {
            base.Model = null;

            OxyColor color = Colors.GetColorForSeries(scd.Name, plot.Series.Select(x => (x as PFSeries).Color));
            PFSeries series = new PFSeries(scd.Name)
            {
                CanTrackerInterpolatePoints = false,
                LineJoin = LineJoin.Round,
                Color = color
            };

            // Lazy projection: timestamps become axis doubles, and values are mapped through
            // PFAxis with each point's type; it runs only in the loop below.
            IEnumerable<DataPoint> points = scd.Points.Select(x => new DataPoint(DateTimeAxis.ToDouble(x.TimeStamp), PFAxis.ConvertDoubleToPFAxis(x.Value, x.Type)));
            // Wraps the series as a colourable element whose callback redraws the plot, so the
            // colour list can act on it.
            LineSeriesColoredElement lsce = new LineSeriesColoredElement(scd.Name, color, series, () => { plot.InvalidatePlot(true); });
            ColorableElements.Add(lsce);

            foreach (DataPoint dp in points)
            {
                series.Points.Add(dp);
            }
            plot.Series.Add(series);
            base.Model = plot;
            SubtitlePositioning();
        }

        /// <summary>
        /// Rebuilds every plotted series from current logic data. When both flags are off it clears
        /// and returns without touching _lastTimeChecked, so the earlier titles survive for the
        /// next call.
        /// </summary>
        internal void RefreshChart()
        {
            if (ShowConsumption == false && ShowGeneration == false)
            {
                ClearChart();
                return;
            }

            // The simulator group is enabled only for consumption without generation, and only if
            // some phase can be simulated.
            groupPowerFactorSimulateKVar.IsEnabled = ShowConsumption && !ShowGeneration && CanEnablekVArSimulator();

            List<string> titles = new List<string>();

            // A non-empty plot replaces the remembered titles. Otherwise the remembered ones are
            // used, which restores the series after a clear.
            if (plot.Series.Count > 0)
            {
                _lastTimeChecked.Clear();
                foreach (OxyPlot.Series.Series series in plot.Series)
                {
                    string name = series.Title;
                    titles.Add(name);
                    _lastTimeChecked.Add(name);
                }
            }
            else
            {
                _lastTimeChecked.ForEach(title => titles.Add(title));
            }

            // Simulated series are removed and not replotted; this test uses Contains, not
            // EndsWith. Example: with "PFa" and "PFa_sim" plotted, PFa is redrawn from fresh data
            // and PFa_sim disappears. A title missing from _logic.Data makes First() throw.
            foreach (string title in titles)
            {
                RemoveSeries(title);
                if (!title.Contains("_sim"))
                {
                    PlotSeries(_logic.Data.First(x => x.Name == title));
                }
            }
        }

        /// <summary>
        /// Rebuilds the gallery with one toggle button per data series, with Tag holding its
        /// SeriesChartData. IsChecked is set before the handlers are attached, so the initial state
        /// neither plots nor records anything. The gallery is disabled when there are no series.
        /// </summary>
        internal void PopulateSeriesOptions(Fluent.InRibbonGallery gallery)
        {
            List<string> items = _logic.Data.Select(x => x.Name).ToList();
            gallery.Items.Clear();
            gallery.ItemHeight = 22;
            gallery.ItemWidth = PFChartLogic.ResizeButtons(items);
            gallery.Visibility = Visibility.Visible;

            foreach (string z in items)
            {
                ToggleButton tb = CreateToggleButtonFromHeader(z, tagquantityunits.ID_QU_NONE, z);
                tb.Tag = _logic.Data.First(x => x.Name == z);
                tb.IsChecked = ContainSeries(z);
                tb.Unchecked += (src, ev) =>
                {
                    ToggleButton btn = src as ToggleButton;
                    RemoveSeries(((PFChartLogic.SeriesChartData)btn.Tag).Name);
                    AutoFit();
                    _checkedBtns.Remove(((PFChartLogic.SeriesChartData)btn.Tag).Name);
                };
                tb.Checked += (src, ev) =>
                {
                    ToggleButton btn = src as ToggleButton;
                    PlotSeries((PFChartLogic.SeriesChartData)btn.Tag);
                    _checkedBtns.Add(((PFChartLogic.SeriesChartData)btn.Tag).Name);
                };
                GalleryItem item = new GalleryItem
                {
                    Style = Application.Current.Resources["GalleryItemChartLineStyle"] as Style,
                    Content = tb
                };
                gallery.Items.Add(item);
            }
            gallery.IsEnabled = gallery.Items.Count != 0;
        }

        /// <summary>
        /// ToList takes a snapshot because RemoveSeries changes plot.Series during the loop.
        /// </summary>
        internal void ClearChart()
        {
            foreach (string label in plot.Series.Select(x => x.Title).ToList())
            {
                RemoveSeries(label);
            }
        }

        /// <summary>
        /// Removes the first colourable element and the first series matching the label; with
        /// duplicate titles, each call removes one. The model is detached around the change as in
        /// PlotSeries.
        /// </summary>
        internal override void RemoveSeries(string Label)
        {
            base.Model = null;
            OxyPlot.Series.Series series = plot.Series.FirstOrDefault(o => o.Title == Label);
            ColorableElements.Remove(ColorableElements.FirstOrDefault(x => x.Name == Label));

            if (series != null)
            {
                plot.Series.Remove(series);
            }
            base.Model = plot;
        }

        /// <summary>
        /// Resets the filter bounds to the full data date range and to YMax and YMin.
        /// </summary>
        public override void RestartFilter()
        {
            actualAxisXMax = _logic.GetLastRegister();
            actualAxisXMin = _logic.GetFirstRegister();
            actualAxisYMax = YMax;
            actualAxisYMin = YMin;
        }

        public override void ZoomTo(double factor)
        {
            base.ZoomAllAxes(factor);
            CurrentZoom = factor;
        }

        public override string GetPathName()
        {
            return _logic.DataSource.AreaName;
        }

        /// <summary>
        /// True when any of the eight phase names can be simulated; the non-short-circuit |
        /// evaluates all eight.
        /// </summary>
        private bool CanEnablekVArSimulator()
        {
            return _logic.CanSimulatePowerFactorPhase("PF") | _logic.CanSimulatePowerFactorPhase("PFa") | _logic.CanSimulatePowerFactorPhase("PFb") | _logic.CanSimulatePowerFactorPhase("PFc") | _logic.CanSimulatePowerFactorPhase("AvgPF") | _logic.CanSimulatePowerFactorPhase("AvgPFa") | _logic.CanSimulatePowerFactorPhase("AvgPFb") | _logic.CanSimulatePowerFactorPhase("AvgPFc") ? true : false;
        }

        /// <summary>
        /// Old simulations are removed first so repeated calls do not stack. For each plotted title
        /// T, "T_sim" is drawn if the simulation produced it. Example: with PF and PFb plotted and
        /// results PF_sim and PFc_sim, only PF_sim is plotted.
        /// </summary>
        internal void PlotSimulatedkVAr(double p)
        {
            RemoveSimulatedSeries();
            List<PFChartLogic.SeriesChartData> data = _logic.SimulateKVAr(p);
            foreach (string plotSeries in plot.Series.Select(x => x.Title).ToList())
            {
                if (data.Select(x => x.Name).Contains(string.Format("{0}{1}", plotSeries, "_sim")))
                {
                    PlotSeries(data.First(x => x.Name == string.Format("{0}{1}", plotSeries, "_sim")));
                }
            }
        }

        internal void RemoveSimulatedSeries()
        {
            foreach (string label in plot.Series.Select(x => x.Title).Where(x => x.EndsWith("_sim")).ToList())
            {
                RemoveSeries(label);
            }
        }

        /// <summary>
        /// Controls are read by position and must come in this order; a wrong type gives null
        /// through the as-cast, and fewer than ten elements throws. Only ddbChangeColor is
        /// null-checked later.
        /// </summary>
        public override void FeedViewWithControls(params object[] controls)
        {
            galleryQuantitiesPF = controls[0] as Fluent.InRibbonGallery;
            groupPowerFactorSimulateKVar = controls[1] as Fluent.RibbonGroupBox;
            startDatePicker = controls[2] as DateTimePicker;
            endDatePicker = controls[3] as DateTimePicker;
            amplitudeFilter1 = controls[4] as AmplitudeFilter;
            amplitudeFilter2 = controls[5] as AmplitudeFilter;
            btnShow = controls[6] as SwitchToggleButton;
            ddbChangeColor = controls[7] as ItemsControl;
            btnShowGeneration = controls[8] as SwitchToggleButton;
            btnShowConsumption = controls[9] as SwitchToggleButton;
        }

        public override void UpdateUI()
        {
            btnShowGeneration.IsChecked = ShowGeneration;
            btnShowConsumption.IsChecked = ShowConsumption;
            // With generation disabled in settings the button is unchecked and disabled, but
            // ShowGeneration itself is left as it is.
            if (Properties.Settings.Default.EnablePFGeneration == false)
            {
                btnShowGeneration.IsEnabled = false;
                btnShowGeneration.IsChecked = false;
            }
            else
                btnShowGeneration.IsEnabled = true;
            PopulateSeriesOptions(galleryQuantitiesPF);
            // Unlike RefreshChart, this checks only whether a phase can be simulated, not the
            // consumption and generation flags.
            groupPowerFactorSimulateKVar.IsEnabled = CanEnablekVArSimulator();

            btnShow.IsChecked = _isVisibibleRange;
            if (ddbChangeColor != null)
            {
                ddbChangeColor.ItemsSource = ColorableElements;
            }

            // Applies the stored visibility first; when visible, the band is recomputed from the
            // current settings values.
            ShowReferenceRange(_isVisibibleRange);
            if (_isVisibibleRange == true)
            {
                AdjustReferenceRange(Properties.Settings.Default.FPcapacitivo, PFType.Capacitive);
                AdjustReferenceRange(Properties.Settings.Default.FPindutivo, PFType.Inductive);
            }
        }

        /// <summary>
        /// The first call creates the band, clears all annotations while keeping only _modeRect if
        /// present, and adds the band. Each call then updates only the bound for the given type.
        /// Example: inductive 0.92 and capacitive 0.92 give raw bounds 0.92 and -0.92 before PFAxis
        /// conversion; a capacitive 0 is passed as -Double.Epsilon.
        /// </summary>
        internal void AdjustReferenceRange(double value, PFType type)
        {
            if (_rect == null)
            {
                OxyColor c = Colors.GetColorForSeries(REFERENCE_RANGE_ANNOTATION);
                _rect = new RectangleAnnotation { Fill = c, Layer = AnnotationLayer.BelowSeries };
                bool modeRectIsPresent = false;
                if (plot.Annotations.Contains(_modeRect))
                {
                    modeRectIsPresent = true;
                }
                plot.Annotations.Clear();
                if (modeRectIsPresent)
                {
                    plot.Annotations.Add(_modeRect);
                }
                plot.Annotations.Add(_rect);
                _refRange = new RectangleAnnotationColoredElement(REFERENCE_RANGE_ANNOTATION, c, _rect,
                    () => { plot.InvalidatePlot(true); }, LOCALIZED_ANNOTATION);
                ShowReferenceRange(_isVisibibleRange);
            }
            _inductiveValue = type == PFType.Inductive ? value : _inductiveValue;
            _capacitiveValue = type == PFType.Capacitive ? value : _capacitiveValue;


            // The conversion flag is true only when the band is visible and consumption and
            // generation are both shown.
            _rect.MaximumY = PFAxis.ConvertDoubleToPFAxis(_inductiveValue, (_isVisibibleRange && ShowGeneration && ShowConsumption));
            _rect.MinimumY = PFAxis.ConvertDoubleToPFAxis(_capacitiveValue == 0 ? -Double.Epsilon : -_capacitiveValue, (_isVisibibleRange && ShowGeneration && ShowConsumption));
            plot.InvalidatePlot(true);
        }

        /// <summary>
        /// Does nothing, and stores no flag, before the band exists. The Contains checks keep the
        /// band and its colour entry from being added twice.
        /// </summary>
        internal void ShowReferenceRange(bool show)
        {
            if (_rect == null)
            {
                return;
            }
            _isVisibibleRange = show;
            if (show)
            {
                if (!plot.Annotations.Contains(_rect))
                {
                    plot.Annotations.Add(_rect);
                }
                if (!ColorableElements.Contains(_refRange))
                {
                    ColorableElements.Add(_refRange);
                }
            }
            else
            {
                plot.Annotations.Remove(_rect);
                ColorableElements.Remove(_refRange);
            }
            plot.InvalidatePlot(true);
        }

        /// <summary>
        /// Creates the three mode bands once and then sets fixed axis bounds: middle -0.5 to 0.5,
        /// upper 0.5 to 1, lower -1 to -0.5. When the reference band is present, the annotations
        /// are reordered so _modeRect comes before _rect.
        /// </summary>
        internal void AdjustModeRange()
        {
            if (_modeRect == null)
            {
                OxyColor c = OxyColor.FromRgb(0xFF, 0xFF, 0x66);
                _modeRect = new RectangleAnnotation { Fill = c, Layer = AnnotationLayer.BelowAxes, Text = "CONSUMO" };
                if (plot.Annotations.Contains(_rect))
                {
                    plot.Annotations.Clear();
                    plot.Annotations.Add(_modeRect);
                    plot.Annotations.Add(_rect);
                }
                _modeRectRange = new RectangleAnnotationColoredElement(MODE_RANGE_ANNOTATION, c, _modeRect,
                    () => { plot.InvalidatePlot(true); }, LOCALIZED_MODE_ANNOTATION);
                ShowModeRange();
            }

            _modeRect.MaximumY = 0.5;
            _modeRect.MinimumY = -0.5;

            if (_upperRect == null)
            {
                OxyColor c = OxyColor.FromRgb(0xE4, 0xDA, 0xDD);
                _upperRect = new RectangleAnnotation { Fill = c, Layer = AnnotationLayer.BelowAxes, Text = "GERAÇÃO" };
                plot.Annotations.Add(_upperRect);
                _upperRectRange = new RectangleAnnotationColoredElement("GENERATION_RangeUP", c, _upperRect,
                    () => { plot.InvalidatePlot(true); }, "GRAFICO_GenerationRangeUP");
                ShowModeRange();
            }

            _upperRect.MinimumY = 0.5;
            _upperRect.MaximumY = 1;

            if (_lowerRect == null)
            {
                OxyColor c = OxyColor.FromRgb(0xE4, 0xDA, 0xDD);
                _lowerRect = new RectangleAnnotation { Fill = c, Layer = AnnotationLayer.BelowAxes, Text = "GERAÇÃO" };
                plot.Annotations.Add(_lowerRect);
                _lowerRectRange = new RectangleAnnotationColoredElement(GENERATION_ANNOTATION, c, _lowerRect,
                    () => { plot.InvalidatePlot(true); }, LOCALIZED_GENERATION_ANNOTATION);
                ShowModeRange();
            }
            _lowerRect.MaximumY = -0.5;
            _lowerRect.MinimumY = -1;
            plot.InvalidatePlot(true);
        }

        /// <summary>
        /// The middle, upper and lower bands, with their colour entries, are shown together only
        /// when consumption and generation are both on; otherwise all three are removed. The
        /// Contains checks prevent duplicates on repeated calls.
        /// </summary>
        internal void ShowModeRange()
        {
            if (_modeRect == null)
            {
                return;
            }
            if (ShowConsumption && ShowGeneration)
            {
                if (!plot.Annotations.Contains(_modeRect))
                {
                    plot.Annotations.Add(_modeRect);
                }
                if (!ColorableElements.Contains(_modeRectRange))
                {
                    ColorableElements.Add(_modeRectRange);
                }

                if (!plot.Annotations.Contains(_upperRect))
                {
                    plot.Annotations.Add(_upperRect);
                }
                if (!ColorableElements.Contains(_upperRectRange))
                {
                    ColorableElements.Add(_upperRectRange);
                }

                if (!plot.Annotations.Contains(_lowerRect))
                {
                    plot.Annotations.Add(_lowerRect);
                }
                if (!ColorableElements.Contains(_lowerRectRange))
                {
                    ColorableElements.Add(_lowerRectRange);
                }
            }
            else
            {
                plot.Annotations.Remove(_modeRect);
                ColorableElements.Remove(_modeRectRange);

                plot.Annotations.Remove(_lowerRect);
                ColorableElements.Remove(_lowerRectRange);

                plot.Annotations.Remove(_upperRect);
                ColorableElements.Remove(_upperRectRange);
            }
            plot.InvalidatePlot(true);
        }
    }
}
