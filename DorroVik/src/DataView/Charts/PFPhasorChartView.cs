/*
 * Shows the power-factor phasors of one record time as arrows on an OxyPlot polar chart, docked in
 * an AvalonDock document over a fixed backdrop of limit bands and labels. The constructor builds
 * the logic, the plot model and the backdrop list, draws the phasors for the first record, then
 * wraps the view in a DocumentContent. Each redraw goes through UpdatePhasors, which clears the
 * plot, adds a legend series and arrow per phasor and re-adds the backdrop. As a dock slider pane,
 * ZoomAt moves the logic's CurrentDate to the slider position and redraws.
 */
using AvalonDock;
using OxyPlot;
using OxyPlot.Annotations;
using OxyPlot.Axes;
using OxyPlot.Series;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;

namespace DorroVik.DataView.Charts
{
    public class PFPhasorChartView : ChartView, IDockPaneWithSlider
    {

        private PFPhasorChartLogic _logic;
        private IEnumerable<DorroVik.Instantanea.Phasors.PhasorRepresentation> _phasors;
        /// <summary>
        /// Backdrop annotations built once by CreateBasicAnnotations and re-added after every plot
        /// clear.
        /// </summary>
        private List<Annotation> _annotations;

        #region Properties
        public ColorSeries Colors { get; set; }

        #endregion

        #region InternalState

        /// <summary>
        /// True until the document's first Loaded event has been handled.
        /// </summary>
        private bool _notLoaded = true;

        #endregion
        /// <summary>
        /// Order matters: _logic must exist before CreatePlotModel and CreateBasicAnnotations read
        /// its Magnitude, and both must run before UpdatePhasors adds to the plot and re-adds the
        /// annotation list.
        /// </summary>
        public PFPhasorChartView(DorroVik.Data.SuperBlob blob)
        {
            _logic = new PFPhasorChartLogic(blob);
            CreatePlotModel();
            CreateBasicAnnotations();
            UpdatePhasors(_logic.GetPhasorsAt(_logic.CurrentDate));
            InitializeDocumentContent(Utils.StringLocalizavel("TABITEM_GraficoPFFasores"));
        }

        private void CreatePlotModel()
        {
            Background = System.Windows.Media.Brushes.White;
            Colors = new ColorSeries(ColorArrayTypes.Phase);
            plot = new PlotModel
            {
                LegendPosition = OxyPlot.LegendPosition.RightTop,
                LegendPlacement = LegendPlacement.Outside,
                PlotAreaBorderThickness = new OxyThickness(0),
                PlotMargins = new OxyThickness(60, 60, 4, 40),
                PlotType = PlotType.Polar,
                Title = Utils.StringLocalizavel("BUTTON_CriarGraficoFatorPotencia"),
            };

            // In this polar plot a DataPoint is (radius, angle). StartAngle 90 puts data angle 0
            // at the top, and the MajorStep of 540 exceeds the 0–360 range.
            plot.Axes.Add(new AngleAxis
            {
                StringFormat = "",
                StartAngle = 90,
                EndAngle = 450,
                MajorStep = 540,
                MinorStep = 15,
                Minimum = 0,
                Maximum = 360,
                MajorGridlineColor = OxyColors.Gray,
                MinorGridlineColor = OxyColors.LightGray,
                MinorGridlineStyle = OxyPlot.LineStyle.Dash,
            });
            // Five units of headroom beyond Magnitude, so the reference lines and labels at
            // Magnitude + 5 fit.
            plot.Axes.Add(new MagnitudeAxis
            {
                Maximum = _logic.Magnitude + 5,
                Minimum = 0
            });
        }

        /// <summary>
        /// Adds each backdrop annotation not already on the plot. UpdatePhasors clears annotations
        /// first, so each call re-adds the whole list after the phasor arrows.
        /// </summary>
        private void UpdateAnnotations()
        {
            _annotations.ForEach(x => 
            {
                if (!plot.Annotations.Contains(x))
                {
                    plot.Annotations.Add(x);
                }
            });
        }

        /// <summary>
        /// Angles use the same formulas as PowerFactorToAngle, so phasors land against matching
        /// labels: pf 1 at 270, -1 at 90, 0 beside 180. With limits of 0.92, startAngleInductive =
        /// 360 - 82.8 = 277.2 and startAngleCapacitive = 180 + 82.8 = 262.8.
        /// </summary>
        private void CreateBasicAnnotations()
        {
            _annotations = new List<Annotation>();

            double fpCapacitive = DorroVik.Properties.Settings.Default.FPcapacitivo;
            double fpInductive = DorroVik.Properties.Settings.Default.FPindutivo;
            double degreesPerUnity = 90;
            double _180 = 180;
            double startAngleInductive = _180 * 2 - fpInductive * degreesPerUnity;
            double startAngleCapacitive = _180 + fpCapacitive * degreesPerUnity;
            int magnitude = _logic.Magnitude;

            _annotations.Add(CreateArrowAnnotation(0, 0, magnitude + 5, _180, false, OxyColors.Gray));
            _annotations.Add(CreateArrowAnnotation(0, 0, magnitude + 5, degreesPerUnity, false, OxyColors.Black));
            _annotations.Add(CreateArrowAnnotation(0, 0, magnitude + 5, _180 + degreesPerUnity, false, OxyColors.Black));
            _annotations.Add(CreateArrowAnnotation(0, 0, magnitude, startAngleInductive, false, OxyColors.DarkRed));
            _annotations.Add(CreateArrowAnnotation(0, 0, magnitude, startAngleCapacitive, false, OxyColors.DarkRed));

            // Bands are thick radial lines every 0.5 degree at alpha 64, so a 90-degree band adds
            // 180 arrows. The band between the two limits, around pf 1, uses capacitiveLimitColor.
            OxyColor capacitiveLimitColor = OxyColor.FromAColor(64, OxyColors.LightGreen);
            OxyColor inductiveLimitColor = OxyColor.FromAColor(64, OxyColors.Blue);
            OxyColor regressiveLimitColor = OxyColor.FromAColor(64, OxyColors.Orange);
            for (double degree = startAngleCapacitive; degree < startAngleInductive; degree += 0.5)
            {
                _annotations.Add(CreateArrowAnnotation(0, 0, magnitude, degree, false, capacitiveLimitColor));
            }
            for (double degree = startAngleInductive; degree < _180 * 2; degree += 0.5)
            {
                _annotations.Add(CreateArrowAnnotation(0, 0, magnitude, degree, false, regressiveLimitColor));
            }
            for (double degree = _180; degree < startAngleCapacitive; degree += 0.5)
            {
                _annotations.Add(CreateArrowAnnotation(0, 0, magnitude, degree, false, inductiveLimitColor));
            }
            for (double degree = degreesPerUnity; degree < _180; degree += 0.5)
            {
                _annotations.Add(CreateArrowAnnotation(0, 0, magnitude, degree, false, regressiveLimitColor));
            }
            for (double degree = 0; degree < degreesPerUnity; degree += 0.5)
            {
                _annotations.Add(CreateArrowAnnotation(0, 0, magnitude, degree, false, inductiveLimitColor));
            }

            // Scale labels sit at radius Magnitude + 5, just outside the bands.
            _annotations.Add(CreateTextAnnotation(magnitude + 5, _180 + degreesPerUnity, "1.00", 12));
            _annotations.Add(CreateTextAnnotation(magnitude + 5, degreesPerUnity, "-1.00", 12));
            _annotations.Add(CreateTextAnnotation(magnitude + 5, startAngleInductive, fpInductive.ToString("F2", CultureInfo.InvariantCulture), 12));
            _annotations.Add(CreateTextAnnotation(magnitude + 5, startAngleCapacitive, fpCapacitive.ToString("F2", CultureInfo.InvariantCulture), 12));
            // Region labels at 55% of the radius, midway through each quadrant, drawn below the
            // series.
            _annotations.Add(CreateTextAnnotation(magnitude * 0.55, degreesPerUnity + degreesPerUnity/2, Utils.StringLocalizavel("LABEL_Inductive"), 22, AnnotationLayer.BelowSeries));
            _annotations.Add(CreateTextAnnotation(magnitude * 0.55, degreesPerUnity/2, Utils.StringLocalizavel("LABEL_Capacitive"), 22, AnnotationLayer.BelowSeries));
            _annotations.Add(CreateTextAnnotation(magnitude * 0.55, _180 + degreesPerUnity + degreesPerUnity / 2, Utils.StringLocalizavel("LABEL_Inductive"), 22, AnnotationLayer.BelowSeries));
            _annotations.Add(CreateTextAnnotation(magnitude * 0.55, _180 + degreesPerUnity / 2, Utils.StringLocalizavel("LABEL_Capacitive"), 22, AnnotationLayer.BelowSeries));

            // Set at 181 degrees so it sits beside the 180-degree axis line.
            _annotations.Add(CreateTextAnnotation(magnitude + 5, _180 + 1, "0", 12));

            // Radius 100 + 100/1.5 ≈ 166.7 lies beyond the axis maximum of 105, at angle 270.
            _annotations.Add(CreateTextAnnotation(magnitude + magnitude / 1.5, degreesPerUnity + _180, Utils.StringLocalizavel("LABEL_IECSignConvention"), 12));
        }

        /// <summary>
        /// Defaults are empty text, black, size 20, above the series; the transparent stroke hides
        /// the label border.
        /// </summary>
        private TextAnnotation CreateTextAnnotation(double x, double y, string text = null, double? fontSize = null, AnnotationLayer? layer = null, OxyColor? textColor = null)
        {
            TextAnnotation result = new TextAnnotation
            {
                TextPosition = new DataPoint(x, y),
                Text = text ?? string.Empty,
                TextColor = textColor ?? OxyColors.Black,
                FontSize = fontSize ?? 20,
                Stroke = OxyColors.Transparent,
                Layer = layer ?? AnnotationLayer.AboveSeries
            };
            return result;
        }

        /// <summary>
        /// Start and end are (radius, angle) on the polar plot. With hasHead false the arrow is a
        /// plain line, as used for axes and band shading.
        /// </summary>
        private ArrowAnnotation CreateArrowAnnotation(double startX, double startY, double endX, double endY, bool hasHead, OxyColor color)
        {
            ArrowAnnotation arrow = new ArrowAnnotation()
            {
                HeadWidth = hasHead ? 3 : 0,
                HeadLength = hasHead ? 10 : 0,
                StartPoint = new DataPoint(startX, startY),
                EndPoint = new DataPoint(endX, endY),
                Layer = AnnotationLayer.BelowSeries,
                StrokeThickness = 3,
                Color = color
            };
            return arrow;
        }

        /// <summary>
        /// The LineSeries holds no points, so it only supplies a titled, coloured legend entry; the
        /// arrow and its label carry the phasor. Colour is picked by the integer value of
        /// PhasorType. Model is detached while the plot changes.
        /// </summary>
        private void CreateSeries(DorroVik.Instantanea.Phasors.PhasorRepresentation phasor, int index)
        {
            Model = null;
            OxyColor color = Colors.ElementAt((int)phasor.PhasorType);
            plot.Series.Add(new LineSeries
            {
                Color = color,
                Title = phasor.Title
            });
            ArrowAnnotation line = CreateArrowAnnotation(0, 0, phasor.PhasorMagnitude, phasor.Angle, true, color);
            TextAnnotation text = CreateTextAnnotation(line.EndPoint.X, line.EndPoint.Y, phasor.Title, 15, AnnotationLayer.AboveSeries, color);
            plot.Annotations.Add(line);
            plot.Annotations.Add(text);

            // The date enters the title only here, so when there are no phasors the title keeps
            // its previous text.
            UpdatePlotTitle();

            Model = plot;
        }


        #region Actions

        /// <summary>
        /// Detaches Model, clears all series and annotations, then adds phasors first and the
        /// backdrop after. Null or empty input leaves only the backdrop.
        /// </summary>
        internal void UpdatePhasors(IEnumerable<DorroVik.Instantanea.Phasors.PhasorRepresentation> phasors)
        {
            Model = null;
            plot.Annotations.Clear();
            plot.Series.Clear();
            

            if (phasors != null && phasors.Any())
            {
                for (int i = 0, j = phasors.Count(); i < j; i++)
                {
                    CreateSeries(phasors.ElementAt(i), i);
                }
            }
            UpdateAnnotations();
            Model = plot;
        }
        #endregion

        private void UpdatePlotTitle()
        {
            // The localized title is followed by the date as dd/MM/yyyy HH:mm:ss.
            plot.Title = string.Format("{0} - {1:dd/MM/yyyy HH:mm:ss}", Utils.StringLocalizavel("BUTTON_CriarGraficoFatorPotencia"), _logic.CurrentDate);
        }

        private string GetAreaName()
        {
            return _logic.DataSource.AreaName;
        }

        #region IDockPaneWithSlider implementation

        //interface properties
        public DateTime RangeStartDate
        {
            get { return _logic.FirstRecord; }
        }
        public DateTime RangeEndDate
        {
            get { return _logic.LastRecord; }
        }
        private DateTime _rangeStartSelectedDate;
        /// <summary>
        /// The getter resets a stored value outside FirstRecord..LastRecord, including the initial
        /// default, to RangeStartDate.
        /// </summary>
        public DateTime RangeStartSelectedDate
        {
            get
            {
                if
                (_rangeStartSelectedDate < RangeStartDate
                || _rangeStartSelectedDate > RangeEndDate)
                {
                    _rangeStartSelectedDate = RangeStartDate;
                }
                return _rangeStartSelectedDate;
            }
            set
            {
                _rangeStartSelectedDate = value;
            }
        }
        /// <summary>
        /// Reads and writes the start date, so the selected window has zero width, matching the
        /// FixedSize drag mode.
        /// </summary>
        public DateTime RangeEndSelectedDate
        {
            get
            {
                return RangeStartSelectedDate;
            }
            set
            {
                RangeStartSelectedDate = value;
            }
        }
        /// <summary>
        /// Only startTicks is used. The logic snaps CurrentDate to a nearby record or keeps it, and
        /// the phasors are redrawn for the resulting CurrentDate.
        /// </summary>
        public void ZoomAt(long startTicks, long endTicks)
        {
            _logic.AdvanceInTime(new DateTime(startTicks));
            UpdatePhasors(_logic.GetPhasorsAt(_logic.CurrentDate));
        }
        public bool UpdateDisabled { get; set; }

        //end interface properties

        //interface methods
        public bool ImplementsDockSlider
        {
            get { return true; }
        }
        public void SetRegisterWindow(int registers, float interval)
        {

        }
        public WindowSliderDragMode DragMode
        {
            get { return WindowSliderDragMode.FixedSize; }
        }

        /// <summary>
        /// One log interval in seconds, taken from the observation.
        /// </summary>
        public TimeSpan RegisterInterval
        {
            get { return TimeSpan.FromSeconds(_logic.LogInterval); }
        }
        //end interface methods


        #endregion

        public override void FeedViewWithControls(params object[] controls)
        {

        }
        public override void UpdateUI()
        {

        }
        public override DorroVik.Data.SuperBlob GetDataSource()
        {
            return _logic.DataSource;
        }

        /// <summary>
        /// On the first Loaded only, focuses the document and flips its DataContext flag from false
        /// to true; later loads do nothing. The cast expects DataContext to hold a bool, as
        /// InitializeDocumentContent sets it.
        /// </summary>
        private void DocumentContent_Loaded(object sender, RoutedEventArgs e)
        {
            DocumentContent d = sender as DocumentContent;
            if (_notLoaded)
            {
                d.Focus();
                _notLoaded = false;
                if (!((bool?)d.DataContext ?? false))
                {
                    d.DataContext = true;
                }
            }
        }

        private void DocumentContent_Closed(object sender, EventArgs e)
        {
            OnClose(this, e);
        }

        /// <summary>
        /// The title is the given text followed by the blob's area name. Active-document changes
        /// call OnSelect when this document becomes active and OnDeselect otherwise.
        /// </summary>
        protected void InitializeDocumentContent(string title)
        {
            DocumentContent = new DocumentContent
            {
                Icon = new BitmapImage(new Uri(@"../../../img/Dados/16_chart_line.png", UriKind.RelativeOrAbsolute)),
                DataContext = false
            };
            DocumentContent.Title = string.Format("{0} {1}", title, GetAreaName());
            DocumentContent.Content = this;
            DocumentContent.IsCloseable = true;

            DocumentContent.Loaded += new RoutedEventHandler(DocumentContent_Loaded);
            DocumentContent.Closed += new EventHandler(DocumentContent_Closed);
            DocumentContent.IsActiveDocumentChanged += new EventHandler(delegate (object src, EventArgs e)
            {
                if ((src as DocumentContent).IsActiveDocument)
                {
                    OnSelect(this, e);
                }
                else
                {
                    OnDeselect(this, e);
                }
            });
        }
    }
}
