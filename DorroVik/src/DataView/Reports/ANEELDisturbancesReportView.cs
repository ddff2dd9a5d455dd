/*
 * Builds the multi-page disturbance report for swells, sags and interruptions from a SuperBlob,
 * and adds a PST histogram plot control. The view's constructor creates the logic object, adds a
 * per-phase count table and three rows of momentary/temporary statistics tables, and computes the
 * page count up front. PageContent then returns this grid for page 0, a second page for page 1,
 * and aggregated-event pages after that. DisturbanceStatisticsTable turns one disturbance per
 * phase into display strings, using "---" for missing data. ANEELFlickerHistogramPst draws three
 * phase lines with optional marker lines and arrows.
 */
using DorroVik.Data;
using DorroVik.DataView.Charts;
using DorroVik.Properties;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace DorroVik.DataView.Reports
{
    /// <summary>
    /// Interaction logic for ANEELDisturbancesReportView.xaml
    /// </summary>
    public partial class ANEELDisturbancesReportView : Grid, IPRODISTReport, IReportWithComments, IDisposable, IMultiPageReport
    {
        /// <summary>
        /// Dispose sets this to null, so any member that reads it afterwards throws a
        /// NullReferenceException.
        /// </summary>
        public ANEELDisturbancesReportLogic _logic { get; set; }

        DorroVik.Data.SuperBlob DataSource;

        public string Footer
        {
            get
            {
                return "As definições de elevações, afundamentos e interrupções, tanto momentâneas quanto temporárias, estão de acordo com a definição da norma "
                    + Utils.StringLocalizavel("PARAM_Prodist") + ".";
            }
        }

        private string EquipName
        {
            get
            {
                // The placeholder is used when either Equipamento or its Name is null.
                return _logic.DataSource.EquipmentDescription.Equipamento?.Name ?? "Dados não disponíveis";
            }
        }

        private string Model
        {
            get
            {
                // When the model name is missing this yields a single space, not a placeholder
                // text.
                return _logic.DataSource.EquipmentDescription.Modelo?.Name ?? " ";
            }

        }

        private string Serial
        {
            get
            {
                // The extended serial is preferred; only when it is null is the plain SerialNumber
                // formatted as text.
                return _logic.DataSource.ExtendedSerialNumber ?? string.Format("{0}", _logic.DataSource.SerialNumber);
            }
        }

        public string EquipmentID
        {
            get
            {
                return $"{EquipName} {Model} {Serial}";
            }
        }

        /// <summary>
        /// The momentary and temporary titles are identical strings, but they are passed separately
        /// as the left and right column titles of each row.
        /// </summary>
        const string MaxSwellMoment = "Máxima Elevação (nível)";
        const string MinSagMoment = "Mínimo Afundamento (nível)";
        const string MaxIntMoment = "Interrupção mais longa (tempo)";

        const string MaxSwellTemp = "Máxima Elevação (nível)";
        const string MinSagTemp = "Mínimo Afundamento (nível)";
        const string MaxIntTemp = "Interrupção mais longa (tempo)";

        /// <summary>
        /// Because this is always true, the page count starts at 2 and page 1 is always the second
        /// summary page.
        /// </summary>
        private bool _hasUdin => true;

        private bool _isDelta = true;

        /// <summary>
        /// This is the number of pages before the aggregated-event pages; it is passed to
        /// DisturbancesAggregatedEvents along with the page index.
        /// </summary>
        int _firstPages = 2;
        int _pageCount = 2;

        public ANEELDisturbancesReportView(SuperBlob blob)
        {
            this.DataSource = blob;
            _logic = new ANEELDisturbancesReportLogic(blob);
            InitializeComponent();
            this.txtHeaderDistTemporarios.Text = _logic.IsConsideringLongDisturbances 
                ? "Distúrbios Temporários (t ≥ 3 s)" 
                : Utils.StringLocalizavel("REPORT_TemporaryVariations");
            this.txtProdistCriteria.Visibility =
                                  this.IsPRODISTConformant ? Visibility.Visible : Visibility.Collapsed;

            // The report counts as delta when any disturbance is on a line-to-line phase. This
            // must run before the count table and the statistics tables are built, because both
            // read _isDelta to choose which phases to show.
            _isDelta = _logic.Disturbances.Exists(x => x.Phase == ANEELDisturbancePhase.Uab || x.Phase == ANEELDisturbancePhase.Ubc || x.Phase == ANEELDisturbancePhase.Uca);
            var table = new DisturbancesCountTable(_logic.Disturbances, _isDelta);
            Grid.SetRow(table, 3);
            Children.Add(table);

            // Each call fills one row of centreGrid, and the logic getter passed in is queried for
            // every phase and event type.
            CreateDisturbancesStatisticsTable(1, MaxSwellMoment, MaxSwellTemp, _logic.MaximumSwell);
            CreateDisturbancesStatisticsTable(2, MinSagMoment, MinSagTemp, _logic.MinimumSag);
            CreateDisturbancesStatisticsTable(3, MaxIntMoment, MaxIntTemp, _logic.MaximumInterruption);

            // The division is done in double so the last partial page is not lost. For example,
            // with 25 disturbances and a MaxEventsPerPage of 10, this gives 2 + ceil(2.5) = 5
            // pages; with no disturbances it gives 2.
            _pageCount = (_hasUdin ? 2 : 1) + (int)Math.Ceiling((double)_logic.Disturbances.Count / DisturbancesAggregatedEvents.MaxEventsPerPage);
        }

        /// <summary>
        /// This calls action six times (three phases, each momentary and temporary) and places the
        /// momentary table in column 0 and the temporary table in column 1 of the given row.
        /// </summary>
        private void CreateDisturbancesStatisticsTable(int row, string titleMoment, string titleTemp, Func<ANEELDisturbancePhase, ANEELDisturbanceEventType, ANEELDisturbance> action)
        {
            const ANEELDisturbancePhase phaseA = ANEELDisturbancePhase.None; // a primeira fase do legado P600
            var p600Legacy = _logic.IsP600Legacy;

            // Delta data queries Uab/Ubc/Uca. Wye data queries Van/Vbn/Vcn, except that legacy
            // P600 data queries the first phase as None.
            var distMomentary = new DisturbanceStatisticsTable(
                action(_isDelta ? ANEELDisturbancePhase.Uab : (p600Legacy ? phaseA : ANEELDisturbancePhase.Van), ANEELDisturbanceEventType.Momentary),
                action(_isDelta ? ANEELDisturbancePhase.Ubc : ANEELDisturbancePhase.Vbn, ANEELDisturbanceEventType.Momentary),
                action(_isDelta ? ANEELDisturbancePhase.Uca : ANEELDisturbancePhase.Vcn, ANEELDisturbanceEventType.Momentary),
                titleMoment
            );
            Grid.SetColumn(distMomentary, 0);
            Grid.SetRow(distMomentary, row);
            this.centreGrid.Children.Add(distMomentary);

            var distTemporary = new DisturbanceStatisticsTable(
                action(_isDelta ? ANEELDisturbancePhase.Uab : (p600Legacy ? phaseA : ANEELDisturbancePhase.Van), ANEELDisturbanceEventType.Temporary),
                action(_isDelta ? ANEELDisturbancePhase.Ubc : ANEELDisturbancePhase.Vbn, ANEELDisturbanceEventType.Temporary),
                action(_isDelta ? ANEELDisturbancePhase.Uca : ANEELDisturbancePhase.Vcn, ANEELDisturbanceEventType.Temporary),
                titleTemp
            );
            Grid.SetColumn(distTemporary, 1);
            Grid.SetRow(distTemporary, row);
            this.centreGrid.Children.Add(distTemporary);
        }

        /// <summary>
        /// This is read from settings; the constructor uses it once to show or hide the criteria
        /// text.
        /// </summary>
        public bool IsPRODISTConformant =>
            Aneel.Default.ConsiderarDisturbiosMaxTresMinutos;

        /// <summary>
        /// The comment state is kept only in the panel's visibility, which is what IsCommentEnabled
        /// reads back.
        /// </summary>
        public void ReloadWithComments(string comments)
        {
            this.stkComments.Visibility = Visibility.Visible;
            this.txtComments.Text = comments;
        }

        public void HideComments()
        {
            this.stkComments.Visibility = Visibility.Collapsed;
        }

        public string GetCurrentComments()
        {
            return this.txtComments.Text;
        }

        public bool IsCommentEnabled => this.stkComments.Visibility == Visibility.Visible;

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// _logic.DataSource is cleared on the shared logic object, so pages already returned by
        /// PageContent that hold the same logic also lose access to that data.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                _logic.DataSource = null;
                _logic = null;
                DataSource = null;
            }
        }

        public bool HasPreferences => true;
        public string ReportTitle { get { return Utils.StringLocalizavel("REPORT_ElevacoesAfundamentos"); } }

        public string AreaName
        {
            get
            {
                return _logic.AreaName;
            }
        }

        /// <summary>
        /// A new page object is built on every call for indexes above 0. For example, pageIndex 3
        /// passes 3 and _firstPages 2 to DisturbancesAggregatedEvents.
        /// </summary>
        public Grid PageContent(int pageIndex)
        {
            if (pageIndex == 0)
            {
                if (!_hasUdin)
                    _firstPages = 1;

                return this;
            }

            if (pageIndex == 1 && _hasUdin)
            {
                return new DisturbancesReportSecondPage(this.DataSource, this._logic);
            }

            return new DisturbancesAggregatedEvents(_logic.Disturbances, pageIndex, _firstPages, _logic);
        }

        public int PageCount => _pageCount;
    }

    public partial class DisturbanceStatisticsTable : Grid
    {
        /// <summary>
        /// This placeholder is shown for any missing date, value, duration or phase.
        /// </summary>
        private const string NoInfo = "---";

        private string _statTitle;
        private ANEELDisturbance _phaseA;
        private ANEELDisturbance _phaseB;
        private ANEELDisturbance _phaseC;

        public string StatTitle
        {
            get { return _statTitle; }
        }

        /// <summary>
        /// The nullable Start is formatted by string interpolation, so the date text follows the
        /// current culture.
        /// </summary>
        public string DateTimePhaseA
        {
            get { return _phaseA.Start.HasValue ? $"{_phaseA.Start}" : NoInfo; }
        }

        public string DateTimePhaseB
        {
            get { return _phaseB.Start.HasValue ? $"{_phaseB.Start}" : NoInfo; }
        }

        public string DateTimePhaseC
        {
            get { return _phaseC.Start.HasValue ? $"{_phaseC.Start}" : NoInfo; }
        }

        /// <summary>
        /// Both a null and a NaN level give "---". Otherwise the value is shown with up to two
        /// decimals, for example 0.856 as "0.86" and 1.0 as "1".
        /// </summary>
        public string ValuePhaseA
        {
            get { return _phaseA.QuantityLevel.HasValue ? (!float.IsNaN(_phaseA.QuantityLevel.Value) ? string.Format("{0:0.##}", _phaseA.QuantityLevel.Value) : NoInfo) : NoInfo; }
        }

        public string ValuePhaseB
        {
            get { return _phaseB.QuantityLevel.HasValue ? (!float.IsNaN(_phaseB.QuantityLevel.Value) ? string.Format("{0:0.##}", _phaseB.QuantityLevel.Value) : NoInfo) : NoInfo; }
        }

        public string ValuePhaseC
        {
            get { return _phaseC.QuantityLevel.HasValue ? (!float.IsNaN(_phaseC.QuantityLevel.Value) ? string.Format("{0:0.##}", _phaseC.QuantityLevel.Value) : NoInfo) : NoInfo; }
        }

        /// <summary>
        /// Durations are shown in seconds with up to two decimals, for example 1.5 s as "1.5".
        /// </summary>
        public string DurationPhaseA
        {
            get { return _phaseA.Duration.HasValue ? string.Format("{0:0.##}", _phaseA.Duration.Value.TotalSeconds) : NoInfo; }
        }

        public string DurationPhaseB
        {
            get { return _phaseB.Duration.HasValue ? string.Format("{0:0.##}", _phaseB.Duration.Value.TotalSeconds) : NoInfo; }
        }

        public string DurationPhaseC
        {
            get { return _phaseC.Duration.HasValue ? string.Format("{0:0.##}", _phaseC.Duration.Value.TotalSeconds) : NoInfo; }
        }

        /// <summary>
        /// The label shows the enum name, or "---" when the returned disturbance has phase None.
        /// </summary>
        public string LabelPhaseA
        {
            get { return _phaseA.Phase != ANEELDisturbancePhase.None ? _phaseA.Phase.ToString() : NoInfo; }
        }

        public string LabelPhaseB
        {
            get { return _phaseB.Phase != ANEELDisturbancePhase.None ? _phaseB.Phase.ToString() : NoInfo; }
        }

        public string LabelPhaseC
        {
            get { return _phaseC.Phase != ANEELDisturbancePhase.None ? _phaseC.Phase.ToString() : NoInfo; }
        }

        /// <summary>
        /// Every getter dereferences the three disturbances, so none of them may be null.
        /// </summary>
        public DisturbanceStatisticsTable(ANEELDisturbance phaseA, ANEELDisturbance phaseB, ANEELDisturbance phaseC, string title)
        {
            this._phaseA = phaseA;
            this._phaseB = phaseB;
            this._phaseC = phaseC;
            this._statTitle = title;
            InitializeComponent();
        }
    }

    /// <summary>
    /// The constructor prepares the axes and title, and Create adds the series and assigns the
    /// finished model to the control.
    /// </summary>
    public class ANEELFlickerHistogramPst : OxyPlot.Wpf.Plot
    {
        private ColorSeries colors;
        private OxyPlot.PlotModel plot;
        private double MaxPu;

        public ANEELFlickerHistogramPst(string Title, string XAxisTitle, string YAxisTitle)
        {
            colors = new ColorSeries();
            plot = new OxyPlot.PlotModel();

            plot.Axes.Add(new OxyPlot.Axes.LinearAxis { Title = XAxisTitle, Position = OxyPlot.Axes.AxisPosition.Bottom });
            // The vertical axis cannot be zoomed or panned outside 0 to 1008.
            plot.Axes.Add(new OxyPlot.Axes.LinearAxis { AbsoluteMaximum = 1008, AbsoluteMinimum = 0, Title = YAxisTitle });

            plot.Title = Title;
            plot.TitleFontSize = 14;
            plot.Background = OxyPlot.OxyColors.Transparent;
            // Disabling the control stops it from receiving user input, so the chart cannot be
            // panned or zoomed.
            this.IsEnabled = false;
        }

        /// <summary>
        /// Row i of data is phase i and each column is one bin; the x length assumes exactly three
        /// rows. Each call adds three more series to the same model.
        /// </summary>
        public void Create(double[,] data, double maxPu, double[] showAnnotationAt)
        {
            MaxPu = maxPu;
            var phases = 3;
            var xaxisLength = data.Length / phases;
            
            plot.Series.Add(GenerateSeries(xaxisLength, data, "VaN", 0)); 
            plot.Series.Add(GenerateSeries(xaxisLength, data, "VbN", 1)); 
            plot.Series.Add(GenerateSeries(xaxisLength, data, "VcN", 2));
            
            if (showAnnotationAt != null)
            {
                // The arrows are placed at 90%, 80% and 70% of the tallest bin across all phases
                // so their labels stack instead of overlapping; showAnnotationAt must have at
                // least three entries.
                var max = 0.0;
                for (int i = 0; i < phases; i++)
                    for (int j = 0; j < data.GetLength(1); j++)
                        if (data[i, j] > max)
                            max = data[i, j];
                
                plot.Annotations.Add(new OxyPlot.Annotations.LineAnnotation { Type = OxyPlot.Annotations.LineAnnotationType.Vertical, Color = OxyPlot.OxyColors.DarkGray, X = showAnnotationAt[0] });
                plot.Annotations.Add(ArrowAnnotation(0.9 * max, showAnnotationAt[0], "PstD95% VaN"));
                plot.Annotations.Add(new OxyPlot.Annotations.LineAnnotation { Type = OxyPlot.Annotations.LineAnnotationType.Vertical, Color = OxyPlot.OxyColors.DarkGray, X = showAnnotationAt[1] });
                plot.Annotations.Add(ArrowAnnotation(0.8 * max, showAnnotationAt[1], "PstD95% VbN"));
                plot.Annotations.Add(new OxyPlot.Annotations.LineAnnotation { Type = OxyPlot.Annotations.LineAnnotationType.Vertical, Color = OxyPlot.OxyColors.DarkGray, X = showAnnotationAt[2] });
                plot.Annotations.Add(ArrowAnnotation(0.7 * max, showAnnotationAt[2], "PstD95% VcN"));
            }

            plot.Background = OxyPlot.OxyColors.Transparent;
            Model = plot;

        }

        /// <summary>
        /// The arrow runs from x+1 to x at height y, so it points left onto the vertical marker
        /// line.
        /// </summary>
        private OxyPlot.Annotations.ArrowAnnotation ArrowAnnotation(double y, double x, string legend)
        { 
            return new OxyPlot.Annotations.ArrowAnnotation
            {
                EndPoint = new OxyPlot.DataPoint(x, y),
                StartPoint = new OxyPlot.DataPoint(x +1, y),
                StrokeThickness = 0.5,
                Color = OxyPlot.OxyColors.Black,
                Text = legend,
                FontSize = 9
            };
        }

        private OxyPlot.Series.LineSeries GenerateSeries(int length, double[,] data, string label, int phase)
        {
            // NextColor is taken once per series, so the call order in Create fixes each phase's
            // color.
            OxyPlot.Series.LineSeries serie = new OxyPlot.Series.LineSeries { Title = label, Color = colors.NextColor(), LineJoin = OxyPlot.LineJoin.Round };
            List<OxyPlot.DataPoint> points = new List<OxyPlot.DataPoint>();

            for (int i = 0; i < length; ++i)
            {
                // Bins are spread evenly over 0 to MaxPu. For example, with length 100 and MaxPu
                // 2, bin 50 lands at x = 1.0.
                points.Add(new OxyPlot.DataPoint(i * MaxPu / length, data[phase,i]));
            }

            // The series is cut after the last non-zero bin plus a 15% margin, or 5 bins if that
            // margin truncates to 0. For example, last index 40 keeps up to 46 and last index 3
            // keeps up to 8. The limit is capped at the final point, and an all-zero series is
            // kept whole.
            var lastPointIndex = points.FindLastIndex(x => x.Y != 0);
            var redundancy = (int) (lastPointIndex * 0.15);
            var LimitIndex = lastPointIndex < 0 ? -1 : lastPointIndex + (redundancy > 0?redundancy:5);

            if (LimitIndex == -1 || LimitIndex > points.Count - 1)
                LimitIndex = points.Count - 1;

            for (int i = 0; i <= LimitIndex; ++i)
            {
                serie.Points.Add(points[i]);
            }

            return serie;
        }
    }

}
