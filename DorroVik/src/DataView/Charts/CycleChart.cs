/*
 * Shows a cycle-indexed line chart for one data blob and lets the user measure spans of cycles on
 * it. The constructor builds the axes and, when the logic object reports a nominal frequency, adds
 * start and end marker lines with a shaded span between them. UpdateUI then syncs the two toggle
 * buttons picked up in FeedViewWithControls and shows or hides those markers through
 * ShowAnnotation, which also puts the drag rectangle into the plot. While counting is enabled, a
 * left-button drag sets the edges of that rectangle, whose label reads its width in cycles, and
 * releasing the button clears it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using OxyPlot;
using OxyPlot.Axes;
using OxyPlot.Series;
using OxyPlot.Annotations;
using DorroVik.Controls;
using DorroVik.Data;
using DorroVik.DataView.Charts.Waveform;
using DorroVik.Log;

namespace DorroVik.DataView.Charts
{
    public class CycleChart : RegisterCountChart, IUnknownChart
    {
       
        /// <summary>
        /// Drag rectangle for cycle counting. It starts with zero width at X 0, is kept in the plot
        /// by ShowAnnotation, and is drawn below the series so the line stays visible over the
        /// shading.
        /// </summary>
        RectangleAnnotation cycleAnnotation = new RectangleAnnotation()
        {
            FontSize = 14,
            Fill = OxyColors.LightSteelBlue,
            Layer = AnnotationLayer.BelowSeries,
            MinimumX = 0,
            MaximumX = 0
        };
        /// <summary>
        /// True between an accepted mouse-down and the next mouse-up; Model_MouseMove ignores all
        /// movement while it is false.
        /// </summary>
        private bool isPressed = false;
        /// <summary>
        /// Set only when InitializeChart built the three marker annotations; UpdateUI skips the
        /// toggles and ShowAnnotation otherwise, since FirstAnnotation, LastAnnotation and
        /// InfoAnnotation would still be null.
        /// </summary>
        private bool HasAnnotations;
        private bool isVisibleAnnotations = false;
        private SwitchToggleButton btnShowAnnotations;
        private SwitchToggleButton btnEnableCouting;
        private bool IsEnabledCounting;
        public CycleChart (SuperBlob blob)
        {
            // The logic object must exist before InitializeChart, which reads its data source for
            // the row count and the nominal frequency.
            _LineChartHandler = new CycleLogic(blob);
            InitializeChart();
            InitializeDocumentContent(Utils.StringLocalizavel("CHART_Cycle"));
            DocumentContent.ToolTip = blob.GetPath();
            CreateChartLine(null, LineChartView.Axis.Primary, true);
            Model.MouseDown += Model_MouseDown;
            Model.MouseUp += Model_MouseUp;
            Model.MouseMove += Model_MouseMove;
        }

        void Model_MouseMove (object sender, OxyMouseEventArgs e)
        {
            if (!isPressed)
            {
                return;
            }
            // Converts the pointer position to a data X with the annotation's axes and rounds it
            // to a whole cycle; positions outside the first series' X range are ignored, so the
            // moving edge stays at the last valid point.
            var point = Math.Round(cycleAnnotation.InverseTransform(e.Position).X);
            var serie = Model.Series.FirstOrDefault();
            if (serie != null)
            {
                if (MaximoXDaSerie(serie as LineSeries) >= point && MinimoXDaSerie(serie as LineSeries) <= point)
                {
                    cycleAnnotation.MaximumX = point;
                    // The width is taken as an absolute value so dragging left works too: pressing
                    // at 10 and moving to 4 gives 6, moving to 35 gives 25; a zero width shows no
                    // label.
                    var annotationsText = Math.Abs(cycleAnnotation.MaximumX - cycleAnnotation.MinimumX);
                    if (annotationsText > 0)
                    {
                        cycleAnnotation.Text = string.Format("{0} {1}", annotationsText.ToString(), Utils.StringLocalizavel("UNIDADE_Ciclos"));
                    }
                    else
                    {
                        cycleAnnotation.Text = string.Empty;
                    }
                    InvalidatePlot(true);
                }
            }
        }

        /// <summary>
        /// Resets the rectangle to zero width at X 0 on every button release, including releases
        /// that did not start a drag, so a measurement disappears as soon as the button is let go.
        /// </summary>
        void Model_MouseUp (object sender, OxyMouseEventArgs e)
        {
            cycleAnnotation.MinimumX = 0;
            cycleAnnotation.MaximumX = 0;
            cycleAnnotation.Text = string.Empty;
            isPressed = false;
            InvalidatePlot(true);
        }

        /// <summary>
        /// Starts a measurement only when counting is enabled, the left button is pressed without
        /// Alt, and the rounded X lies within the first series; both edges then start at that point
        /// and Model_MouseMove moves the MaximumX edge.
        /// </summary>
        void Model_MouseDown (object sender, OxyMouseDownEventArgs e)
        {
            if (!IsEnabledCounting)
            {
                return;
            }
            if (e.ChangedButton != OxyMouseButton.Left)
            {
                return;
            }
            if (e.IsAltDown)
            {
                return;
            }
            var point = Math.Round(cycleAnnotation.InverseTransform(e.Position).X);
            var serie = Model.Series.FirstOrDefault();
            if (serie != null)
            {
                if (MaximoXDaSerie(serie as LineSeries) >= point && MinimoXDaSerie(serie as LineSeries) <= point)
                {
                    cycleAnnotation.MinimumX = point;
                    cycleAnnotation.MaximumX = point;
                    isPressed = true;
                    InvalidatePlot(true);
                }
            }
        }

        public LineAnnotation FirstAnnotation { get; set; }
        public LineAnnotation LastAnnotation { get; set; }
        public RectangleAnnotation InfoAnnotation { get; set; }

        /// <summary>
        /// Builds the plot model before any series is added: a bottom axis limited to the
        /// observation's row count, plus left and right value axes keyed for primary and secondary
        /// series.
        /// </summary>
        private void InitializeChart()
        {
            Colors = new ColorSeries();
            plot = new PlotModel();
            // An observation with no rows makes this throw, so the constructor fails instead of
            // building an empty chart.
            int items = this._LineChartHandler.DataSource.GetCurrentObservation().RowsCount;
            if (items == 0)
            {
                throw new InvalidCastException("Invalid Data.");
            }
            LinearAxis timeAxis = new LinearAxis()
            {
                AbsoluteMinimum = 0,
                AbsoluteMaximum = items,
                Position = AxisPosition.Bottom
            };
            plot.Axes.Add(timeAxis);
            plot.Axes.Add(new LinearAxis() { Position = AxisPosition.Left, Key = LineChartView.Axis.Primary.ToKey() });
            plot.Axes.Add(new LinearAxis() { Position = AxisPosition.Right, Key = LineChartView.Axis.Secondary.ToKey() });
            // A frequency of -1 means no markers are built and HasAnnotations stays false.
            var frequency = (this._LineChartHandler as CycleLogic).NominalFrequency;
            if (frequency != -1)
            {
                var ob = this._LineChartHandler.DataSource.GetCurrentObservation() as CycleObservation;
                var marks = new List<ProductHeaderData>() 
                {
                    this._LineChartHandler.DataSource.GetProductAreaHeader(Log.Quantities.ProductHeaderType.LogEventPreCycle),
                    this._LineChartHandler.DataSource.GetProductAreaHeader(Log.Quantities.ProductHeaderType.LogEventPostCycle)
                };
                // On some cases there isn't any data about the QC Marks, it asumes the frequency.
                int startCI = marks[0] != null ? (int)marks[0].Data : frequency / 5; 
                // End marker index: with an invalid register it is the row count minus the
                // post-cycle header value minus 1, or, without that header, the row count minus
                // twice frequency / 5 minus 1; otherwise it is the last row. For example 1000
                // rows, frequency 60, no headers and an invalid register give start 12 and end
                // 1000 - 24 - 1 = 975.
                int end = ob.HasInvalidRegister ? marks[1] != null ? items - (int)marks[1].Data - 1 : (items - 2 * (frequency / 5)) - 1 : items - 1;
                FirstAnnotation = new LineAnnotation()
                {
                    Color = OxyColors.Black,
                    Text = Utils.StringLocalizavel("TRIGGER_Start"),
                    X = startCI,
                    TextVerticalAlignment = OxyPlot.VerticalAlignment.Bottom,
                    Type = LineAnnotationType.Vertical,
                    LineStyle = LineStyle.Dash,
                    StrokeThickness = 3
                };

                LastAnnotation = new LineAnnotation()
                {
                    Color = OxyColors.Black,
                    Text = ob.HasInvalidRegister ? Utils.StringLocalizavel("TRIGGER_End") : string.Empty,
                    X = end,
                    TextVerticalAlignment = OxyPlot.VerticalAlignment.Top,
                    Type = LineAnnotationType.Vertical,
                    LineStyle = LineStyle.Dash,
                    StrokeThickness = 3
                };

                // Shaded span between the two marker lines, labelled with end - start; in the
                // example above that reads 963 cycles. It sits on the layer below the axes.
                InfoAnnotation = new RectangleAnnotation()
                {
                    Text = string.Format("{0} {1}", (end - startCI).ToString(), Utils.StringLocalizavel("UNIDADE_Ciclos")),
                    Fill = OxyColors.LightYellow,
                    FontSize = 14,
                    MinimumX = startCI,
                    MaximumX = end,
                    Layer = AnnotationLayer.BelowAxes
                };

                HasAnnotations = true;
            }
        }

        /// <summary>
        /// Picks the show-annotations and enable-counting toggles from positions 11 and 12 of the
        /// control array before passing the whole array on, so the array needs at least 13 entries.
        /// </summary>
        public override void FeedViewWithControls(params object[] controls)
        {
            btnShowAnnotations = controls[11] as SwitchToggleButton;
            btnEnableCouting = controls[12] as SwitchToggleButton;
            base.FeedViewWithControls(controls);
        }
        /// <summary>
        /// Pushes the stored flags back to the toggles and reapplies marker visibility; without
        /// markers the toggles are left untouched.
        /// </summary>
        public override void UpdateUI()
        {
            if (HasAnnotations)
            {
                btnShowAnnotations.IsChecked = isVisibleAnnotations;
                btnEnableCouting.IsChecked = IsEnabledCounting;
                ShowAnnotation(isVisibleAnnotations);
            }
            base.UpdateUI();
        }
        public void SendControls(object[] controls)
        {
        }

        public Func<ChartView.ColoredElementCollection> RetrieveColoredElementCollection
        {
            get;
            set;
        }

        public string LocalizedName
        {
            get;
            set;
        }

        public object Plot
        {
            get
            { // Pattern, to return the PM2 object, not the OxyPlot Object.
                return this;
            }
            set
            {
                // Do nothing, Expected by the pattern.
            }
        }

        public EventHandler UpdateChart
        {
            get;
            set;
        }

        public Action<Axis, double, double> ZoomHandler
        {
            get;
            set;
        }

        /// <summary>
        /// Detaches the plot model from the view while its annotation list changes and attaches it
        /// again afterwards.
        /// </summary>
        internal void ShowAnnotation(bool show)
        {
            Model = null;
            if (show)
            {
                // With at most the drag rectangle already present, the three markers are added;
                // this keeps repeated calls with true from adding them twice.
                if (plot.Annotations.Count <= 1)
                {
                    plot.Annotations.Add(FirstAnnotation);
                    plot.Annotations.Add(LastAnnotation);
                    plot.Annotations.Add(InfoAnnotation);
                }
            }
            else
            {
                // Clearing also removes the drag rectangle, which is why it is added back below
                // after the model is reattached.
                plot.Annotations.Clear();
            }
            isVisibleAnnotations = show;
            Model = plot;
            // The Contains check keeps the drag rectangle in the list exactly once, whichever
            // value show had.
            if (!plot.Annotations.Contains(cycleAnnotation))
            {
                plot.Annotations.Add(cycleAnnotation);
            }
        }

        /// <summary>
        /// Only gates new drags in Model_MouseDown; a drag already in progress continues until the
        /// button is released.
        /// </summary>
        internal void EnableCounting(bool enable)
        {
            IsEnabledCounting = enable;
        }
    }
}
