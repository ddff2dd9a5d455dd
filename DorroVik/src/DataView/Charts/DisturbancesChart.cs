/*
 * Plots voltage disturbance events from the blob's single disturbance observation as a scatter
 * chart of duration against level, with one series per phase, over an ITIC tolerance envelope with
 * shaded zones and a dashed nominal-voltage line. The constructor picks default units (seconds,
 * and percent when a per-unit level header exists, otherwise volts), builds the axes and then the
 * ITIC layer. After FeedViewWithControls hands in the ribbon controls, UpdateUI wires them up.
 * Phase toggles add or remove series by tag, the ITIC toggle adds or removes the envelope, and a
 * unit menu clears the plot and rebuilds axes, envelope and every checked phase in that order. All
 * of these share plot, XAxisUnit, YAxisUnit and _drawITIC.
 */
using AvalonDock;
using OxyPlot;
using OxyPlot.Annotations;
using OxyPlot.Axes;
using OxyPlot.Series;
using DorroVik.Data;
using DorroVik.Log;
using DorroVik.Log.Quantities;
using DorroVik.Properties;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;

using Fluent;
using DorroVik.Data;
namespace DorroVik.DataView.Charts
{
    /// <summary>
    /// Chart document for disturbance events; the plot keeps the X axis at Axes[0] and the Y axis
    /// at Axes[1], because CreateAxis always adds them in that order and SetGrid indexes them
    /// directly.
    /// </summary>
    public class DisturbancesChart : ChartView
    {
        /// <summary>
        /// Ribbon controls stay null until FeedViewWithControls assigns them, so UpdateUI and its
        /// helpers must run only after that call.
        /// </summary>
        private Fluent.DropDownButton XAxisSelector;
        private Fluent.DropDownButton YAxisSelector;
        private Fluent.InRibbonGallery PhaseGallery;
        private Fluent.ToggleButton ITICButton;
        private Fluent.Button ClearButton;

        private SuperBlob DataSource { get; set; }
        private ObservationBase Observation { get; set; }

        /// <summary>
        /// Current axis units; they decide which header columns are read, how the ITIC points are
        /// scaled and which axes are built.
        /// </summary>
        private tagquantityunits XAxisUnit { get; set; }
        private tagquantityunits YAxisUnit { get; set; }

        /// <summary>
        /// Nominal voltage used to scale volt-based axes and the envelope: the configured value
        /// when manual voltage is enabled in settings, otherwise the product header data. It is
        /// typed object, so callers cast it to float for XML-imported data and use Convert.ToInt32
        /// otherwise.
        /// </summary>
        private object Udin
        {
            get
            {
                if (Aneel.Default.ManualVoltage)
                    return Aneel.Default.NominalVoltage;
                else
                    return DataSource.GetProductAreaHeader(ProductHeaderType.DisturbanceUdin).Data;
            }
        }

        /// <summary>
        /// True while the ITIC curves and zones are meant to be on the plot; starts true because
        /// the constructor draws them.
        /// </summary>
        private bool _drawITIC = true;

        public DisturbancesChart(SuperBlob blob)
        {
            DataSource = blob;
            // Single throws unless exactly one observation has the disturbances type.
            Observation = DataSource.Observations.Single(x => x.ObservationType == ObservationType.Disturbances);

            XAxisUnit = tagquantityunits.ID_QU_SECONDS;

            
            // Percent is the default only when per-unit levels exist, since percent values are
            // derived from the per-unit column.
            if (Observation.GetHeaderByName("DistLevelPu") != null)
                YAxisUnit = tagquantityunits.ID_QU_PERCENT;
            else
                YAxisUnit = tagquantityunits.ID_QU_VOLTS;

            InitializeDocumentContent(Utils.StringLocalizavel("HINTS_Titulo_TabelaDisturbios"));

            plot = new PlotModel();

            // Axes must exist before CreateITICChart, which reads the first axis's minimum to
            // close the safe-zone polygon, and before SetGrid, which indexes both axes.
            CreateAxis();
            CreateITICChart();
            SetGrid(true);
        }

        /// <summary>
        /// Appends one scatter series for the phase, tagged with the phase name so RemoveSeries and
        /// PopulateGallery can find it later. Axes are rebuilt first if ClearChart removed them.
        /// </summary>
        internal void CreateDisturbancesChart(string Phase)
        {
            if(plot.Axes.Count < 1)
                CreateAxis();

            OxyColor PhaseColor;

            // Line-to-line names share the color of their first phase, so "A" and "AB" are both
            // red; any other name is drawn black.
            switch (Phase)
            {
                case "A":
                case "AB":
                    PhaseColor = OxyPlot.OxyColors.Red;
                    break;
                case "B":
                case "BC":
                    PhaseColor = OxyPlot.OxyColors.Green;
                    break;
                case "C":
                case "CA":
                    PhaseColor = OxyPlot.OxyColors.Blue;
                    break;
                default:
                    PhaseColor = OxyPlot.OxyColors.Black;
                    break;
            }

            // Each {{{n}}} in the interpolated string yields a literal "{n}", giving OxyPlot's
            // tracker placeholders: title, then X axis title and value, then Y axis title and
            // value.
            OxyPlot.Series.ScatterSeries series = new ScatterSeries()
            {
                MarkerFill = PhaseColor,
                MarkerSize = 2.5,
                MarkerType = OxyPlot.MarkerType.Circle,
                Tag = Phase,
                Title = Utils.StringLocalizavel("MAP_Fase") + " " + Phase,
                TrackerFormatString = $"{{{0}}}\n{{{1}}}: {{{2}}}\n{{{3}}}: {{{4}}}"
            }
                ;

            string DistDurationStr = XAxisUnit switch
            {
                tagquantityunits.ID_QU_SECONDS => "DistDuration",
                tagquantityunits.ID_QU_CYCLES => "DistDurationCy",
                _ => "DistDuration"
            };

            // Per-unit and percent both read the per-unit column; percent is scaled by 100 when
            // the points are added.
            string DistLevelStr =  YAxisUnit switch
            {
                tagquantityunits.ID_QU_VOLTS => "DistLevel",
                tagquantityunits.ID_QU_PERUNIT => "DistLevelPu",
                tagquantityunits.ID_QU_PERCENT => "DistLevelPu",
                _ => "DistLevelPu"
            };

            // Both lists come from the same records filtered by the same phase and in the same
            // order, so index i in each belongs to the same event. A missing level header yields
            // an empty list and therefore no points.
            List<float> DistDurationValues = GetValues(Phase, Observation.GetHeaderByName(DistDurationStr));
            List<float> DistLevelValues = GetValues(Phase, Observation.GetHeaderByName(DistLevelStr));            

            for (int i = 0; i < DistLevelValues.Count; i++)
            {
                // Example: a per-unit level of 0.85 is plotted at 85 on the percent axis.
                if(YAxisUnit == tagquantityunits.ID_QU_PERCENT)
                    series.Points.Add(new ScatterPoint(DistDurationValues[i], DistLevelValues[i] * 100));
                else
                    series.Points.Add(new ScatterPoint(DistDurationValues[i], DistLevelValues[i]));
            }


            plot.Series.Add(series);
            
            // Reassigning Model and reapplying the grid makes the view redraw and gives any
            // freshly created axes the current grid style.
            Model = plot;
            SetGrid(IsGridVisible);
        }

        /// <summary>
        /// Over-voltage envelope vertices, with X in seconds and Y in percent of nominal. A
        /// repeated X makes a vertical step, such as 140 down to 120 at 0.003 s.
        /// </summary>
        double[] XCoordOverVoltageITIC = { 0.000167, 0.001, 0.003, 0.003, 0.5, 0.5, 100 };
        double[] YCoordOverVoltageITIC = { 500, 200, 140, 120, 120, 110, 110 };

        /// <summary>
        /// Under-voltage envelope vertices in the same units. Both envelopes have seven points, and
        /// CreateITICChart loops over them with one shared index.
        /// </summary>
        double[] XCoordUnderVoltageITIC = { 0.02, 0.02, 0.5, 0.5, 10, 10, 100 };
        double[] YCoordUnderVoltageITIC = { 0, 70, 70, 80, 80, 90, 90 };

        /// <summary>
        /// Guards DocumentContent_Loaded so focus is taken only on the first load.
        /// </summary>
        private bool _notLoaded = true;


        /// <summary>
        /// Adds the two ITIC curves, three shaded polygons and the nominal line, converted to the
        /// current units. Working on clones keeps the base tables in seconds and percent across
        /// repeated calls.
        /// </summary>
        internal void CreateITICChart()
        {
            var XArrayOverVoltage = (double[])XCoordOverVoltageITIC.Clone();
            var XArrayUnderVoltage = (double[])XCoordUnderVoltageITIC.Clone();

            var YArrayOverVoltage = (double[])YCoordOverVoltageITIC.Clone();
            var YArrayUnderVoltage = (double[])YCoordUnderVoltageITIC.Clone();

            if (XAxisUnit == tagquantityunits.ID_QU_CYCLES)
            {
                // Nominal frequency is read from the product header matching the hex constant: 60
                // when it reports 60 Hz, else 50. Example: 0.5 s becomes 30 cycles at 60 Hz.
                int nom_freq = ((Quantities.NominalFrequency)DataSource.ProductAreaHeaders.Find(x => x.Header.HexValue == 0x8001E0004602009F).Data) == Quantities.NominalFrequency._60Hertz ? 60 : 50;

                for (int i = 0; i < XArrayOverVoltage.Count(); i++)
                {
                    XArrayOverVoltage[i] = XArrayOverVoltage[i] * nom_freq;
                    XArrayUnderVoltage[i] = XArrayUnderVoltage[i] * nom_freq;
                }
            }
            // Per-unit divides percent by 100, so 110 becomes 1.1. Percent needs no conversion
            // because the tables are already in percent.
            if (YAxisUnit == tagquantityunits.ID_QU_PERUNIT)
            {
                for (int i = 0; i < YArrayOverVoltage.Count(); i++)
                {
                    YArrayOverVoltage[i] = YArrayOverVoltage[i]/100;
                    YArrayUnderVoltage[i] = YArrayUnderVoltage[i]/100;
                }
            }
            // Volts scales percent by Udin. Example: with Udin 230, the 120 vertex becomes 276 V.
            if (YAxisUnit == tagquantityunits.ID_QU_VOLTS)
            {
                for (int i = 0; i < YArrayOverVoltage.Count(); i++)
                {
                    YArrayOverVoltage[i] = (YArrayOverVoltage[i] / 100) * (DataSource.DataOrigin == SuperBlob.DATA_ORIGIN.XML_IMPORT ? (float)Udin : Convert.ToInt32(Udin));
                    YArrayUnderVoltage[i] = (YArrayUnderVoltage[i] / 100) * (DataSource.DataOrigin == SuperBlob.DATA_ORIGIN.XML_IMPORT ? (float)Udin : Convert.ToInt32(Udin));
                }
            }

            LineSeries OvervoltageCurve = new LineSeries
            {
                Title = Utils.StringLocalizavel("ITIC_OvervoltageCurve"),
                Color = OxyColors.Orange,
                Tag = "ITIC_OV",
                TrackerFormatString = $"{{{0}}}\n{{{3}}}: {{{4}}}"
            };
            LineSeries UndervoltageCurve = new LineSeries
            {
                Title = Utils.StringLocalizavel("ITIC_UndervoltageCurve"),
                Color = OxyColors.Gray,
                Tag = "ITIC_UV",
                TrackerFormatString = $"{{{0}}}\n{{{3}}}: {{{4}}}"
            };

            // Semi-transparent fills drawn below the axes so gridlines and points stay visible
            // over the zones.
            var cautionZone = new PolygonAnnotation { Stroke = OxyColors.Transparent, Fill = OxyColor.FromAColor(80, OxyColors.Orange), Layer = AnnotationLayer.BelowAxes, FontSize = 18 };
            var discomfortZone = new PolygonAnnotation { Stroke = OxyColors.Transparent, Fill = OxyColor.FromAColor(80, OxyColors.Gray), Layer = AnnotationLayer.BelowAxes, FontSize = 18 };
            var safeZone = new PolygonAnnotation { Stroke = OxyColors.Transparent, Fill = OxyColor.FromAColor(60, OxyColors.Green), Layer = AnnotationLayer.BelowAxes };

            // The caution and safe zones start along the over-voltage outline and the discomfort
            // zone along the under-voltage outline; the curves get the same points.
            for (int i = 0; i < XArrayOverVoltage.Count(); i++)
            {
                OvervoltageCurve.Points.Add(new DataPoint(XArrayOverVoltage[i], YArrayOverVoltage[i])); cautionZone.Points.Add(new DataPoint(XArrayOverVoltage[i], YArrayOverVoltage[i])); safeZone.Points.Add(new DataPoint(XArrayOverVoltage[i], YArrayOverVoltage[i]));
                UndervoltageCurve.Points.Add(new DataPoint(XArrayUnderVoltage[i], YArrayUnderVoltage[i])); discomfortZone.Points.Add(new DataPoint(XArrayUnderVoltage[i], YArrayUnderVoltage[i]));
            }

            // The safe zone then walks the under-voltage points backwards, so its outline runs out
            // along the upper curve and back along the lower one without crossing itself.
            for (int i = XArrayOverVoltage.Count() - 1; i >= 0; i--)
            {
                safeZone.Points.Add(new DataPoint(XArrayUnderVoltage[i], YArrayUnderVoltage[i]));
            }

            // The closing corners use (last X, first Y). In seconds and percent that is (100, 500)
            // for caution, filling above the upper curve, and (100, 0) for discomfort, filling
            // below the lower one. The safe zone is closed at the X axis minimum between the first
            // under- and over-voltage levels.
            cautionZone.Points.Add(new DataPoint(XArrayOverVoltage.Last(), YArrayOverVoltage.First())); discomfortZone.Points.Add(new DataPoint(XArrayUnderVoltage.Last(), YArrayUnderVoltage.First())); safeZone.Points.Add(new DataPoint(plot.Axes.First().Minimum, YArrayUnderVoltage.First()));
            safeZone.Points.Add(new DataPoint(plot.Axes.First().Minimum, YArrayOverVoltage.First()));

            plot.Series.Add(OvervoltageCurve);
            plot.Series.Add(UndervoltageCurve);
            plot.Annotations.Add(cautionZone);
            plot.Annotations.Add(discomfortZone);
            plot.Annotations.Add(safeZone);

            LineAnnotation nominalVoltage = new LineAnnotation
            {
                LineStyle = LineStyle.LongDash,
                Color = OxyColors.Black,
                Layer = AnnotationLayer.AboveSeries,
                Type = LineAnnotationType.Horizontal
            };

            // The nominal line sits at Udin in volts, at 1.0 per-unit or at 100 percent, matching
            // the level the envelope tables treat as 100.
            switch (YAxisUnit)
            {
                case tagquantityunits.ID_QU_VOLTS:
                    nominalVoltage.Y = (DataSource.DataOrigin == SuperBlob.DATA_ORIGIN.XML_IMPORT ? (float)Udin : Convert.ToInt32(Udin));
                    break;
                case tagquantityunits.ID_QU_PERUNIT:
                    nominalVoltage.Y = 1.0;
                    break;
                case tagquantityunits.ID_QU_PERCENT:
                    nominalVoltage.Y = 100.0;
                    break;
                default:
                    break;
            }

            plot.Annotations.Add(nominalVoltage);

            plot.Title = Utils.StringLocalizavel("CHART_ITICCurve");


            Model = plot;
            SetGrid(IsGridVisible);
        }

        /// <summary>
        /// Allowed under-voltage deviation in percent below nominal for a duration in seconds. A
        /// narrow window around 0.02 s returns -100, and anything shorter returns NaN. Example: t =
        /// 1 falls in (0.5, 10] and returns -20, i.e. the 80 percent step of the under-voltage
        /// table.
        /// </summary>
        public double UndervoltageITIC(double t) // Duration in seconds
        {
            if (0.0199999 < t && t < 0.020001)
                return -100;
            else if (0.02 < t && t <= 0.5)
                return -30;
            else if (0.5 < t && t <= 10)
                return -20;
            else if (t > 10)
                return -10;
            else
                return double.NaN;
        }

        /// <summary>
        /// Allowed over-voltage deviation in percent above nominal. Two logarithmic segments join
        /// the table's vertices. Example: t = 0.001 gives -385.604 * -3 - 1056.812 = 100, i.e. 200
        /// percent, and t = 0.003 on the second segment gives about 40, i.e. 140 percent.
        /// </summary>
        public double OvervoltageITIC(double t) // Duration in seconds
        {
            if (0.00016 <= t && t <= 0.001)
                return -385.604 * Math.Log10(t) - 1056.812;
            else if (0.001 < t && t <= 0.003)
                return -125.786 * Math.Log10(t) - 277.358;
            else if (0.003 < t && t <= 0.5)
                return 20;
            else if (t > 0.5)
                return 10;
            else
                return double.NaN;
        }

        /// <summary>
        /// Adds the X axis first, then the Y axis. Minimum and maximum equal the absolute limits,
        /// so the user cannot pan or zoom past them.
        /// </summary>
        internal void CreateAxis()
        {
            string XAxisTitle = Utils.StringLocalizavel("CHART_EventDuration");

            int nom_freq;

            switch (XAxisUnit)
            {

                // Logarithmic duration axis from 0.00001 to 100 s. The cycles case scales both
                // ends by nominal frequency, giving 0.0006 to 6000 cy at 60 Hz.
                case tagquantityunits.ID_QU_SECONDS:
                    plot.Axes.Add(new LogarithmicAxis { Position = AxisPosition.Bottom, Title = XAxisTitle + " [s]", Minimum = 0.00001,  AbsoluteMinimum = 0.00001, Maximum = 100, AbsoluteMaximum = 100 });
                    break;
                case tagquantityunits.ID_QU_CYCLES:
                    nom_freq = ((Quantities.NominalFrequency)DataSource.ProductAreaHeaders.Find(x => x.Header.HexValue == 0x8001E0004602009F).Data) == Quantities.NominalFrequency._60Hertz ? 60 : 50;
                    plot.Axes.Add(new LogarithmicAxis { Position = AxisPosition.Bottom, Title = XAxisTitle + " [cy]", Minimum = 0.00001 * nom_freq, AbsoluteMinimum = 0.00001 * nom_freq, Maximum = 100 * nom_freq, AbsoluteMaximum = 100 * nom_freq });
                    break;
            }

            // Each Y range tops out at five times nominal, and the percent range of 500 matches
            // the highest over-voltage vertex.
            switch (YAxisUnit)
            {
                case tagquantityunits.ID_QU_VOLTS:
                    plot.Axes.Add(new LinearAxis { Position = AxisPosition.Left, Minimum = 0, AbsoluteMinimum = 0, Maximum = 5 * (DataSource.DataOrigin == SuperBlob.DATA_ORIGIN.XML_IMPORT ? (float)Udin : Convert.ToInt32(Udin)), AbsoluteMaximum = 5 * (DataSource.DataOrigin == SuperBlob.DATA_ORIGIN.XML_IMPORT ? (float)Udin : Convert.ToInt32(Udin)), Title = GetHeaderUnit(YAxisUnit, true) });
                    break;
                case tagquantityunits.ID_QU_PERUNIT:
                    plot.Axes.Add(new LinearAxis { Position = AxisPosition.Left, Minimum = 0, AbsoluteMinimum = 0, Maximum = 5, AbsoluteMaximum = 5, Title = GetHeaderUnit(YAxisUnit, true) });
                    break;
                case tagquantityunits.ID_QU_PERCENT:
                    plot.Axes.Add(new LinearAxis { Position = AxisPosition.Left, Minimum = 0, AbsoluteMinimum = 0, Maximum = 500, AbsoluteMaximum = 500, Title = Utils.StringLocalizavel("CHART_VoltagePercent") + " [%]" });
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Applies dashed or no gridlines to both axes before the base class records the state;
        /// Model must already hold an X axis and a Y axis.
        /// </summary>
        public override void SetGrid(bool enabled)
        {
            if (enabled)
            {
                Model.Axes[0].MajorGridlineStyle = LineStyle.Dash;
                Model.Axes[1].MajorGridlineStyle = LineStyle.Dash;
                Model.Axes[0].MinorGridlineStyle = LineStyle.Dash;
                Model.Axes[1].MinorGridlineStyle = LineStyle.Dash;
            }
            else
            {
                Model.Axes[0].MajorGridlineStyle = LineStyle.None;
                Model.Axes[1].MajorGridlineStyle = LineStyle.None;
                Model.Axes[0].MinorGridlineStyle = LineStyle.None;
                Model.Axes[1].MinorGridlineStyle = LineStyle.None;
            }
            base.SetGrid(enabled);
        }

        /// <summary>
        /// Removes the first series whose tag matches. Phase series carry the phase name and the
        /// ITIC curves carry "ITIC_OV" or "ITIC_UV", so one call removes one series.
        /// </summary>
        internal void RemoveSeries(string tag)
        {
            plot.Series.Remove(plot.Series.FirstOrDefault(x => x.Tag == tag));
            Model = plot;
            SetGrid(IsGridVisible);
        }

        /// <summary>
        /// Also removes axes and annotations, so a later CreateITICChart needs CreateAxis to run
        /// first, as the unit-menu handlers do.
        /// </summary>
        internal void ClearChart()
        {
            plot.Series.Clear();
            plot.Axes.Clear();
            plot.Annotations.Clear();
            Model = plot;
        }

        /// <summary>
        /// Collects one header column's values for the records whose phase-ID field, as a string,
        /// equals the phase; NaN becomes 0. A null header returns an empty list sized for all
        /// records. Values are unboxed as float.
        /// </summary>
        internal List<float> GetValues(string Phase, DorroVik.Log.Header Header)
        {
            List<float> ReturnList = new List<float>(Observation.Records.Count);

            if (Header != null)
            {
                int hPosition = Header.PositionInRawData;
                int pPosition = Observation.GetHeaderByName("DistPhaseID").PositionInRawData;
                foreach (LogRecord record in Observation.Records)
                {
                    if (record.Data[pPosition].ToString() == Phase)
                    {
                        float value = (float)record.Data[hPosition];
                        ReturnList.Add(float.IsNaN(value) ? 0 : value);
                    }
                }
            }
            return ReturnList;
        }

        /// <summary>
        /// Wraps this chart in a closable document titled with the area name. DataContext starts
        /// false and serves as a first-load flag, and activation changes are forwarded as select or
        /// deselect.
        /// </summary>
        protected void InitializeDocumentContent(string title)
        {
            DocumentContent = new DocumentContent()
            {
                DataContext = false
            };

            DocumentContent.Title = string.Format("{0} {1}", title, GetNameArea());
            DocumentContent.Content = this;
            DocumentContent.IsCloseable = true;
            DocumentContent.Loaded += new RoutedEventHandler(DocumentContent_Loaded);
            DocumentContent.Closed += new EventHandler(DocumentContent_Closed);
            DocumentContent.IsActiveDocumentChanged += (src, e) =>
            {
                if ((src as DocumentContent).IsActiveDocument)
                {
                    OnSelect(this, e);
                }
                else
                {
                    OnDeselect(this, e);
                }
            };
        }

        /// <summary>
        /// Only the first load takes focus and flips the DataContext flag to true.
        /// </summary>
        protected virtual void DocumentContent_Loaded(object sender, RoutedEventArgs e)
        {
            DocumentContent commHead = sender as DocumentContent;

            if (_notLoaded)
            {
                commHead.Focus();
                _notLoaded = false;

                if (!((bool?)commHead.DataContext ?? false))
                {
                    commHead.DataContext = true;
                }
            }
        }

        protected void DocumentContent_Closed(object sender, EventArgs e)
        {
            OnClose(this, e);
        }

        internal string GetNameArea()
        {
            return DataSource.AreaName;
        }

        public override SuperBlob GetDataSource()
        {
            return DataSource;
        }

        /// <summary>
        /// Controls are expected in a fixed order: X unit menu, Y unit menu, phase gallery, ITIC
        /// toggle, clear button. A control of the wrong type becomes null through the as-casts.
        /// </summary>
        public override void FeedViewWithControls(params object[] controls)
        {
            XAxisSelector = controls[0] as Fluent.DropDownButton;
            YAxisSelector = controls[1] as Fluent.DropDownButton;
            PhaseGallery = controls[2] as Fluent.InRibbonGallery;
            ITICButton = controls[3] as Fluent.ToggleButton;
            ClearButton = controls[4] as Fluent.Button;
        }

        /// <summary>
        /// Rebuilds the unit menus and phase toggles, then wires the clear and ITIC buttons.
        /// </summary>
        public override void UpdateUI()
        {
            PopulateAxisOptions();
            PopulateGallery();
            ConfigureClearButton();
            ConfigureITICButton();
        }

        /// <summary>
        /// Clear only unchecks toggles. Their Unchecked handlers do the actual removal of phase
        /// series, ITIC curves and annotations.
        /// </summary>
        internal void ConfigureClearButton()
        {
            ClearButton.Visibility = System.Windows.Visibility.Visible;
            ClearButton.Click += (src, ev) =>
            {
                foreach (GalleryItem tb in PhaseGallery.Items)
                {
                    if ((tb.Content as System.Windows.Controls.Primitives.ToggleButton).IsChecked ?? false)
                    {
                        (tb.Content as System.Windows.Controls.Primitives.ToggleButton).IsChecked = false;
                    }
                }
                ITICButton.IsChecked = false;
            };
        }

        /// <summary>
        /// The toggle is checked before its handlers are attached, so the initial check does not
        /// redraw the envelope. The Checked handler also skips drawing while _drawITIC is still
        /// true.
        /// </summary>
        internal void ConfigureITICButton()
        {
            if(_drawITIC)
                ITICButton.IsChecked = true;

            ITICButton.Checked += (src, ev) =>
            {
                if (!_drawITIC)
                {
                    CreateITICChart();
                    _drawITIC = true;
                }
            };
            // Unchecking drops both ITIC curves and clears every annotation, which removes the
            // zones and the nominal line together.
            ITICButton.Unchecked += (src, ev) =>
            {
                RemoveSeries("ITIC_OV");
                RemoveSeries("ITIC_UV"); 
                plot.Annotations.Clear();

                _drawITIC = false;
            };
        }

        /// <summary>
        /// Offers one toggle per phase for the system connection read from the product header
        /// matching the hex constant; unknown connections get no toggles.
        /// </summary>
        internal void PopulateGallery()
        {
            PhaseGallery.Items.Clear();
            PhaseGallery.Visibility = System.Windows.Visibility.Visible;

            List<string> itemsText;

            switch ((Quantities.SysConn)DataSource.ProductAreaHeaders.Find(x => x.Header.HexValue == 0x800000012602009F).Data)
            {
                case Quantities.SysConn.Estrela:   itemsText = new List<string> { "A", "B", "C" };    break;
                case Quantities.SysConn.Delta:
                case Quantities.SysConn.Delta4W:   itemsText = new List<string> { "AB", "BC", "CA" }; break;
                case Quantities.SysConn.Monofasico:itemsText = new List<string> { "A" };              break;
                case Quantities.SysConn.Bifasico:  itemsText = new List<string> { "AB" };             break;
                case Quantities.SysConn.BifasicoN: itemsText = new List<string> { "A", "B" };         break;
                default:                           itemsText = new List<string>();                    break;
            }

            foreach (string Phase in itemsText)
            {
                System.Windows.Controls.Primitives.ToggleButton tb = new System.Windows.Controls.Primitives.ToggleButton
                {
                    Content = Utils.StringLocalizavel("MAP_Fase") + " " + Phase,
                    DataContext = Phase,
                    Style = System.Windows.Application.Current.Resources["ToggleButtonChartLineStyle"] as Style
                };

                // Toggles whose series is already plotted start checked. Because this happens
                // before the Checked handler is attached, no duplicate series is created.
                if(plot.Series.Any(x => x.Tag == Phase))
                    tb.IsChecked = true;

                tb.Checked += (src, ev) =>
                {
                    System.Windows.Controls.Primitives.ToggleButton tg = src as System.Windows.Controls.Primitives.ToggleButton;
                    CreateDisturbancesChart((string)tg.DataContext);
                };

                tb.Unchecked += (src, ev) =>
                {
                    System.Windows.Controls.Primitives.ToggleButton tg = src as System.Windows.Controls.Primitives.ToggleButton;
                    RemoveSeries((string)tg.DataContext);
                };

                PhaseGallery.Items.Add(new Fluent.GalleryItem { Content = tb, Style = System.Windows.Application.Current.Resources["GalleryItemChartLineStyle"] as Style });
            }
        }

        /// <summary>
        /// Cycles are offered only when a cycle-duration column exists, and per-unit and percent
        /// only when a per-unit level column exists; seconds and volts are always listed.
        /// </summary>
        internal void PopulateAxisOptions()
        {
            XAxisSelector.Items.Clear();
            YAxisSelector.Items.Clear();

            List<tagquantityunits> XUnitsList = new List<tagquantityunits> { tagquantityunits.ID_QU_SECONDS};

            if (Observation.GetHeaderByName("DistDurationCy") != null)
                XUnitsList.Add(tagquantityunits.ID_QU_CYCLES);
            
            foreach (var XUnit in XUnitsList)
            {
                Fluent.MenuItem Opt = new Fluent.MenuItem
                {
                    Header = GetHeaderUnit(XUnit),
                    DataContext = XUnit,
                    IsCheckable = true

                };

                // The selector's Tag holds the currently checked menu item, so the next click can
                // uncheck it.
                if (XUnit == XAxisUnit)
                {
                    XAxisSelector.Tag = Opt;
                    Opt.IsChecked = true;
                }

                // Selecting a different unit rebuilds everything in order: clear, set unit, axes,
                // ITIC if enabled, then every checked phase, since the envelope needs the axes.
                // Clicking the current item skips the rebuild, and the final lines re-check it
                // after the checkable item toggles itself off.
                Opt.Click += (src, ev) =>
                {
                    Fluent.MenuItem Opt = src as Fluent.MenuItem;
                    if (XAxisSelector.Tag != null)
                        (XAxisSelector.Tag as Fluent.MenuItem).IsChecked = false;
                    if (XAxisSelector.Tag != Opt)
                    {
                        ClearChart();
                        XAxisUnit = (tagquantityunits)Opt.DataContext;
                        CreateAxis();
                        if (_drawITIC)
                            CreateITICChart();
                        foreach (GalleryItem tb in PhaseGallery.Items)
                        {
                            if ((tb.Content as System.Windows.Controls.Primitives.ToggleButton).IsChecked ?? false)
                            {
                                CreateDisturbancesChart((string)(tb.Content as System.Windows.Controls.Primitives.ToggleButton).DataContext);
                            }
                        }
                    }
                    XAxisSelector.Tag = src;
                    Opt.IsChecked = true;
                };

                XAxisSelector.Items.Add(Opt);
            }

            List<tagquantityunits> YUnitsList = new List<tagquantityunits> { tagquantityunits.ID_QU_VOLTS };

            if (Observation.GetHeaderByName("DistLevelPu") != null) 
            { 
                YUnitsList.Add(tagquantityunits.ID_QU_PERUNIT);
                YUnitsList.Add(tagquantityunits.ID_QU_PERCENT);
            }

            foreach (var YUnit in YUnitsList)
            {
                Fluent.MenuItem Opt = new Fluent.MenuItem
                {
                    Header = GetHeaderUnit(YUnit),
                    DataContext = YUnit,
                    IsCheckable = true
                };

                if (YUnit == YAxisUnit)
                {
                    YAxisSelector.Tag = Opt;
                    Opt.IsChecked = true;
                }

                // Same rebuild sequence as the X menu, applied to the level unit.
                Opt.Click += (src, ev) =>
                {
                    Fluent.MenuItem Opt = src as Fluent.MenuItem;

                    if (YAxisSelector.Tag != null)
                        (YAxisSelector.Tag as Fluent.MenuItem).IsChecked = false;
                    if (YAxisSelector.Tag != Opt)
                    {
                        ClearChart();
                        YAxisUnit = (tagquantityunits)Opt.DataContext;
                        CreateAxis();
                        if (_drawITIC)
                            CreateITICChart();
                        foreach (GalleryItem tb in PhaseGallery.Items)
                        {
                            if ((tb.Content as System.Windows.Controls.Primitives.ToggleButton).IsChecked ?? false)
                            {
                                CreateDisturbancesChart((string)(tb.Content as System.Windows.Controls.Primitives.ToggleButton).DataContext);
                            }
                        }
                    }
                    YAxisSelector.Tag = src;
                    Opt.IsChecked = true;
                };

                YAxisSelector.Items.Add(Opt);
            }
        }
    }
}
