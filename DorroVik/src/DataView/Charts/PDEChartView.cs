/*
 * Builds and maintains an OxyPlot chart of the series held by a PDEChartLogic instance, with a
 * date axis at the bottom, a value axis on the left and a horizontal zero line.
 * FeedViewWithControls hands in the ribbon controls, and UpdateUI fills them. A selector offers
 * one entry per distinct series type, and a gallery offers one toggle per series label of that
 * type. Checking a toggle goes through CreatePowerDemandEnergyChart and Drawing to add the series
 * and record it in _logic.UsedData. Unchecking goes through RemoveSeries, and both paths end in
 * AssignZones, which sets the value axis limits. Time-of-use changes redraw shaded period
 * rectangles, which are cached so HiddenTimeOfUse can hide or restore them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using AvalonDock;
using Fluent;
using OxyPlot;
using OxyPlot.Annotations;
using OxyPlot.Axes;
using OxyPlot.Series;
using DorroVik.Commands;
using DorroVik.Controls;
using DorroVik.Data;
using DorroVik.Log;
using DorroVik.TimeOfUse;
using Xceed.Wpf.Toolkit;
using static DorroVik.DataView.Charts.PDEChartLogic;
using static DorroVik.DataView.Charts.SeriesPDEChartData;


namespace DorroVik.DataView.Charts
{
    public class PDEChartView : LineChartView
    {
        /// <summary>
        /// Owns the data source, every series available for display, and UsedData, the series
        /// currently drawn; redraws and axis limits are derived from UsedData.
        /// </summary>
        internal PDEChartLogic _logic;
        /// <summary>
        /// Set once the selector has default-checked its first type, so later rebuilds re-check
        /// SelectedHeaderType instead.
        /// </summary>
        private bool GalleryAxisInitialized;
        internal bool ShowTOU;
        PDEChartLogic.SeriesType SelectedHeaderType;
        /// <summary>
        /// Copy of every plot annotation (zero line included) taken after time-of-use rectangles
        /// are drawn; HiddenTimeOfUse restores from it.
        /// </summary>
        private List<Annotation> _innerAnnotations;
        /// <summary>
        /// Horizontal line at Y = 0, re-added every time the annotation list is cleared.
        /// </summary>
        private readonly LineAnnotation _lineannotation;
        /// <summary>
        /// True draws AreaSeries, false draws LineSeries; starts true and is flipped by
        /// ChangeChartVisualization.
        /// </summary>
        private bool HistogramChart;
        /// <summary>
        /// False means the next gallery build checks its first toggle automatically; reset whenever
        /// a different series type is picked.
        /// </summary>
        private bool _hasInitialized;
        #region UserControlsToHandle
        private Fluent.DropDownButton selectorPDE;
        private InRibbonGallery galleryPDE;
        private SwitchToggleButton btnShowHideTOU;

        #endregion

        public override bool HasMultipleObservation => true;

        /// <summary>
        /// A new list is built on each read.
        /// </summary>
        public override IEnumerable<ObservationType> DependenciesObservation
        {
            get
            {
                return new List<ObservationType>() { ObservationType.Measures, ObservationType.Demand };
            }
        }

        protected override DateTime GetRangeStartDate()
        {
            return _logic.GetFirstRegister();
        }
        protected override DateTime GetRangeEndDate()
        {
            return _logic.GetLastRegister();
        }
        private void InitializeChart()
        {
            // Both limits come from _logic, so _logic must exist before this runs.
            DateTime InitialDate = _logic.GetFirstRegister();
            DateTime EndDate = _logic.GetLastRegister();

            this.plot = new PlotModel();

            // create DateTimeAxis
            var dateAxis = new DateTimeAxis
            {
                Position = AxisPosition.Bottom,
                StringFormat = Utils.StringLocalizavel("PLOT_DataTimeFormat"),
                IntervalType = DateTimeIntervalType.Auto,
                AbsoluteMinimum = DateTimeAxis.ToDouble(InitialDate.Subtract(new TimeSpan(0, 0, 0, 1, 0))),
                AbsoluteMaximum = DateTimeAxis.ToDouble(EndDate)
            };
            // Removing before adding keeps exactly one subscription.
            dateAxis.AxisChanged -= dateAxis_AxisChanged;
            dateAxis.AxisChanged += dateAxis_AxisChanged;
            this.plot.Axes.Add(dateAxis);

            // Added second, so Axes[1] is this value axis; titles and limits elsewhere are set
            // through that index.
            this.plot.Axes.Add(new LinearAxis { Position = AxisPosition.Left, Key = AxisExtensions.ToKey(Axis.Primary) });
            this.plot.Annotations.Add(this._lineannotation);
        }

        protected override void DocumentContent_Loaded(object sender, RoutedEventArgs e)
        {
            DocumentContent DocumentContent = sender as DocumentContent;
            DocumentContent.Focus();

            // DataContext is used as a boolean flag; null counts as false and is replaced by true.
            if (!(bool)(DocumentContent.DataContext ?? false))
            {
                DocumentContent.DataContext = true;
            }
        }

        /// <summary>
        /// Initializes a new instance of the PDEChartView class.
        /// </summary>
        /// <param name="blob">The data source.</param>
        public PDEChartView(SuperBlob blob)
        {
            // Both fields are set before InitializeChart, because it adds _lineannotation to the
            // plot.
            this._innerAnnotations = new List<Annotation>();
            this._lineannotation = new LineAnnotation
            {
                Color = OxyColors.Black,
                LineStyle = LineStyle.Solid,
                Type = LineAnnotationType.Horizontal,
                Y = 0
            };
            // Area mode is the starting visualization.
            HistogramChart = true;
            this._logic = new PDEChartLogic(blob);
            this._logic.DataSource.Select(ObservationType.Measures);
            InitializeChart();

            this._logic.TimeOfUseConfigurationChanged -= _logic_TimeOfUseConfigurationChanged;
            this._logic.TimeOfUseConfigurationChanged += _logic_TimeOfUseConfigurationChanged;

            this.InitializeDocumentContent(Utils.StringLocalizavel("TABITEM_ PotenciaDemandaEnergia"));
        }

        /// <summary>
        /// Flips between area and line drawing. ClearChart(false) removes only the plot series and
        /// keeps UsedData, so RedrawChart can draw the same selection again in the new style.
        /// </summary>
        internal void ChangeChartVisualization ()
        {
           
            this.HistogramChart = !this.HistogramChart;
            this.ClearChart(false);
            RedrawChart();
        }

        private void RedrawChart()
        {
            // Iterates a copy so the loop does not enumerate UsedData while
            // CreatePowerDemandEnergyChart works on it; entries already present are not added
            // again.
            List<SeriesPDEChartData> localData = new List<SeriesPDEChartData>();
            localData.AddRange(_logic.UsedData);
            foreach (SeriesPDEChartData item in localData)
                this.CreatePowerDemandEnergyChart(item);
        }

        /// <summary>
        /// Fills the selector with one checkable item per distinct series type, in order of first
        /// appearance in _logic.Data. SelectorPrimary.Tag holds the checked item. Picking a
        /// different type clears the chart, renames the value axis, and rebuilds the gallery with
        /// its first series checked.
        /// </summary>
        internal void PopulateAxisOptions(Fluent.DropDownButton SelectorPrimary, InRibbonGallery GalleryPrimary)
        {
            List<PDEChartLogic.SeriesType> HeaderTypes = this._logic.Data.Select(x => x.Type).Distinct().ToList();

            SelectorPrimary.Items.Clear();

            foreach (PDEChartLogic.SeriesType HeaderType in HeaderTypes)
            {
                string HeaderMenu = GetHeaderUnit(HeaderType); 
                PDEChartLogic.SeriesType DefinedHeaderType = HeaderType;
                Fluent.MenuItem itemPrimary = new Fluent.MenuItem() { Header = HeaderMenu, Tag = DefinedHeaderType, IsCheckable = true };

                itemPrimary.Click += (object src, RoutedEventArgs ev) =>
                {
                    Fluent.MenuItem item = src as Fluent.MenuItem;
                    // The previously checked item is unchecked first; if the same item was clicked
                    // it is re-checked at the end, and the chart is left alone.
                    if (SelectorPrimary.Tag != null)
                        (SelectorPrimary.Tag as Fluent.MenuItem).IsChecked = false;

                    if (SelectorPrimary.Tag != item)
                    {
                        // With the default RefreshData, this also empties UsedData, so series of
                        // the old type are not redrawn later.
                        ClearChart();
                        this.plot.Axes[1].Title = ConvertUnit((PDEChartLogic.SeriesType)itemPrimary.Tag);
                        // Resetting this makes PopulateSeriesOptions auto-check the first series
                        // of the new type.
                        this._hasInitialized = false;
                        PopulateSeriesOptions(GalleryPrimary, ((PDEChartLogic.SeriesType)itemPrimary.Tag));
                    }
                    SelectedHeaderType = ((PDEChartLogic.SeriesType)itemPrimary.Tag);
                    SelectorPrimary.Tag = src;
                    item.IsChecked = true;
                };

                SelectorPrimary.Items.Add(itemPrimary);

                // Only on the first build is the first type chosen by default; later builds keep
                // the user's choice via the else branch.
                if (HeaderType == HeaderTypes.First() && !GalleryAxisInitialized)
                {
                    itemPrimary.IsChecked = true;
                    SelectedHeaderType = (PDEChartLogic.SeriesType)itemPrimary.Tag;
                    this.plot.Axes[1].Title = ConvertUnit((PDEChartLogic.SeriesType)itemPrimary.Tag);
                    SelectorPrimary.Tag = itemPrimary;
                    GalleryAxisInitialized = true;
                }
                else if ((PDEChartLogic.SeriesType)itemPrimary.Tag == SelectedHeaderType)
                {
                    itemPrimary.IsChecked = true;
                    this.plot.Axes[1].Title = ConvertUnit((PDEChartLogic.SeriesType)itemPrimary.Tag);
                    SelectorPrimary.Tag = itemPrimary;
                }

            }
        }

        /// <summary>
        /// Rebuilds the gallery with one toggle per label of the given type, or of
        /// SelectedHeaderType when none is passed. Toggles reflect the series already on the plot.
        /// Checking a toggle draws its series and unchecking removes it.
        /// </summary>
        internal void PopulateSeriesOptions(InRibbonGallery galleryPowerEnergyDemand , PDEChartLogic.SeriesType? HeaderType = null)
        {
            if (!HeaderType.HasValue)
                HeaderType = SelectedHeaderType;

            List<string> titles = this._logic.Data.Where(x => x.Type == HeaderType.Value).Select(x => x.Label).ToList();

            galleryPowerEnergyDemand.Items.Clear();
            galleryPowerEnergyDemand.ItemHeight = 22;
            // Width is computed from the titles so every toggle in the gallery has the same size.
            galleryPowerEnergyDemand.ItemWidth = PFChartLogic.ResizeButtons(titles);
            galleryPowerEnergyDemand.Visibility = Visibility.Visible;

            foreach (string item in titles)
            {
                System.Windows.Controls.Primitives.ToggleButton btn = CreateToggleButtonFromHeader(item, tagquantityunits.ID_QU_NONE, item);
                // The tag is the first entry in _logic.Data with this label, whatever its type.
                btn.Tag = _logic.Data.First(x => x.Label == item);

                // Pre-checked before the handlers are attached, so marking an already drawn series
                // does not draw it again.
                if (ContainSeries(item))
                    btn.IsChecked = true;

                btn.Unchecked += (object src, RoutedEventArgs ev) =>
                {
                    System.Windows.Controls.Primitives.ToggleButton btnUnchecked = src as System.Windows.Controls.Primitives.ToggleButton;
                    RemoveSeries(((SeriesPDEChartData)btnUnchecked.Tag).Label);
                };

                btn.Checked += (object src, RoutedEventArgs ev) =>
                {
                    System.Windows.Controls.Primitives.ToggleButton btnChecked = src as System.Windows.Controls.Primitives.ToggleButton;
                    CreatePowerDemandEnergyChart((SeriesPDEChartData)btnChecked.Tag);
                };

                GalleryItem gallery = new GalleryItem { Style = Application.Current.Resources["GalleryItemChartLineStyle"] as Style, Content = btn };
                galleryPowerEnergyDemand.Items.Add(gallery);

                // Checked after the handlers are attached, so this fires Checked and actually
                // draws the first series.
                if (!_hasInitialized && item == titles[0])
                    btn.IsChecked = true;
            }
            this._hasInitialized = true;
            // An empty gallery is disabled.
            galleryPowerEnergyDemand.IsEnabled = galleryPowerEnergyDemand.Items.Count != 0;
        }

        /// <summary>
        /// Clears the chart.
        /// </summary>
        public void ClearChart(bool RefreshData = true)
        {
            // Titles are copied with ToList first because RemoveSeries removes from plot.Series
            // during the loop.
            foreach (string eachs in this.plot.Series.Select(x=>x.Title).ToList())
                RemoveSeries(eachs, RefreshData);
        }

        /// <summary>
        /// Removes the first plot series with this title. RefreshData false keeps it in UsedData
        /// for a later redraw. The model is detached while the series list changes and reattached
        /// afterwards. AssignZones runs even when no series matched.
        /// </summary>
        internal void RemoveSeries(string Label, bool RefreshData = true)
        {
            this.Model = null;
            Series seriestmp = null;
            seriestmp = plot.Series.FirstOrDefault(o => o.Title == Label);
            if (seriestmp != null)
            {
                plot.Series.Remove(seriestmp);

                if (RefreshData)
                {
                    SeriesPDEChartData logicInstance = _logic.SelectData(Label);
                    this._logic.UsedData.Remove(logicInstance);
                }

                if (!HistogramChart)
                {
                    // In line mode every plot series is a LineSeries, so the cast holds; each
                    // remaining series gets its zoom limits set again.
                    foreach (LineSeries item in plot.Series)
                    {
                        SetMinMaxZoom(item);
                    }
                }
            }
            Model = plot;

            AssignZones();
        }

        #region SuperBlobBasedView
        public override SuperBlob GetDataSource()
        {
            return this._logic.DataSource;
        }

        /// <summary>
        /// Rebuilds the annotation list from scratch: clears plot and cache, restores the zero
        /// line, then draws the new periods.
        /// </summary>
        private void _logic_TimeOfUseConfigurationChanged(object sender, TimeOfUseChangedEventArgs e)
        {
            this.Model = null;
            plot.Annotations.Clear();
            this._innerAnnotations.Clear();
            this.plot.Annotations.Add(_lineannotation);
            this.DrawingAnnotations(e.TimeOfUseInformation);
            Model = plot;
        }

        /// <summary>
        /// Adds one translucent rectangle, below the series, for each occurrence of each
        /// non-holiday period between the first and last register. The full annotation list is then
        /// appended to _innerAnnotations. A null configuration adds nothing.
        /// </summary>
        internal void DrawingAnnotations(DorroVik.TimeOfUse.Serialization.TimeOfUseSave TimeOfUseInformation)
        {
            using (new StackedCursorOverride(false))
            {
                DateTime InitialDate = _logic.GetFirstRegister();
                DateTime EndDate = _logic.GetLastRegister();

                if (TimeOfUseInformation == null)
                {
                    return;
                }

                foreach (DorroVik.TimeOfUse.DayDefinition DayDefinition in TimeOfUseInformation.DayDefinitions)
                {
                    foreach (DorroVik.TimeOfUse.ExtendedDayOfWeek DayOfWeek in DayDefinition.DaysOfWeek)
                    {
                        if (DayOfWeek != DorroVik.TimeOfUse.ExtendedDayOfWeek.Holiday)
                        {
                            foreach (DorroVik.TimeOfUse.DayRange Period in DayDefinition.Ranges)
                            {
                                // A day of week that converts to null falls back to
                                // default(DayOfWeek), which is Sunday.
                                foreach (DateTime item in LoadListOfValidRanges(DayOfWeek.ToRegularDOW().GetValueOrDefault(), Period, InitialDate, EndDate))
                                {
                                    var _rectanggle = new RectangleAnnotation
                                    {
                                        MinimumX = DateTimeAxis.ToDouble(item),
                                        MaximumX = DateTimeAxis.ToDouble(item.Add(Period.Stop - Period.Start)),
                                        Fill = OxyColors.LightPink
                                    };
                                    _rectanggle.Layer = AnnotationLayer.BelowSeries;
                                    // Overrides the LightPink fill with the rate's color at alpha
                                    // 150 of 255, so series remain visible through it.
                                    _rectanggle.Fill = OxyColor.FromArgb(150, Period.Rate.Color.R, Period.Rate.Color.G, Period.Rate.Color.B);
                                    plot.Annotations.Add(_rectanggle);
                                }
                            }
                        }
                    }
                }

                var wrapPanel = new StackPanel()
                {
                    Orientation = Orientation.Vertical,
                };
                foreach (var rate in TimeOfUseInformation.Rates)
                {
                    var uc = new RateItem(rate.Color, rate.Name);
                    wrapPanel.Children.Add(uc);
                }

                _innerAnnotations.AddRange(this.plot.Annotations);
            }
        }

        /// <summary>
        /// Hiding leaves only the zero line; showing replaces the annotations with the cached list,
        /// which already contains the zero line once time-of-use has been drawn.
        /// </summary>
        internal void HiddenTimeOfUse (bool ShowTOUInfo)
        {
            this.ShowTOU = ShowTOUInfo;

            if (!ShowTOUInfo)
            {
                plot.Annotations.Clear();
                this.plot.Annotations.Add(_lineannotation);
            }
            else
            {
                plot.Annotations.Clear();
                foreach (Annotation item in this._innerAnnotations)
                {
                    plot.Annotations.Add(item);
                }
            }
        }

        /// <summary>
        /// Returns the start moment of every occurrence of the weekday from start up to end, each
        /// shifted by range.Start. The shift is applied to the loop variable itself, so each
        /// following Next call starts from the shifted time; the end check happens before the
        /// shift.
        /// </summary>
        private List<DateTime> LoadListOfValidRanges(DayOfWeek dow, DorroVik.TimeOfUse.DayRange range, DateTime start, DateTime end)
        {
            List<DateTime> WorkRanges = new List<DateTime>();

            for (DateTime tmpStart = start.Next(dow, false); tmpStart <= end; tmpStart = tmpStart.Next(dow, true))
            {
                tmpStart = tmpStart.Add(range.Start);
                WorkRanges.Add(tmpStart);
            }

            return WorkRanges;
        }
        #endregion

        #region CommonChartView

        #region Implement abstract methods

        protected internal override string GetNameArea()
        {
            return this._logic.DataSource.AreaName;
        }

        /// <summary>
        /// Controls are positional: selector, gallery, time-of-use toggle, start and end pickers,
        /// then two amplitude filters. Each is cast with as, and both filters are initialized with
        /// this view.
        /// </summary>
        public override void FeedViewWithControls(params object[] controls)
        {
            this.selectorPDE = controls[0] as Fluent.DropDownButton;
            this.galleryPDE = controls[1] as InRibbonGallery;
            this.btnShowHideTOU = controls[2] as SwitchToggleButton;
            this.startDatePicker = controls[3] as DateTimePicker;
            this.endDatePicker = controls[4] as DateTimePicker;
            this.amplitudeFilter1 = controls[5] as AmplitudeFilter;
            this.amplitudeFilter2 = controls[6] as AmplitudeFilter;
            this.amplitudeFilter1.InitializeFilter(this);
            this.amplitudeFilter2.InitializeFilter(this);
        }

        public override void UpdateUI()
        {
            // Runs first so SelectedHeaderType is set before the gallery is built from it.
            PopulateAxisOptions(this.selectorPDE, this.galleryPDE);
            PopulateSeriesOptions(this.galleryPDE);
            this.btnShowHideTOU.IsChecked = this.ShowTOU;

            this.amplitudeFilter1.InitializeFilter(this);
            this.amplitudeFilter2.InitializeFilter(this);


        }

        #endregion

        #endregion

        #region SeriesDrawing
        /// <summary>
        /// Draws one series in the current style and records it in UsedData without duplicates.
        /// Axis limits are then recomputed, and DataChanged is raised. Drawing reattaches the model
        /// that is detached here.
        /// </summary>
        internal void CreatePowerDemandEnergyChart(SeriesPDEChartData SeriesData)
        {

            this.Model = null;

            Drawing(!HistogramChart ? SeriesType.LineSeries : SeriesType.AreaSeries, SeriesData);

            if (!this._logic.UsedData.Contains(SeriesData))
                this._logic.UsedData.Add(SeriesData);

            this.AssignZones();

            DataChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs("DataChanged"));
        }

        /// <summary>
        /// CreatePowerDemandEnergyChart only ever chooses AreaSeries or LineSeries.
        /// </summary>
        private enum SeriesType
        {
            RectangleSeries = 0,
            AreaSeries = 1,
            LineSeries = 2
        }

        private void Drawing(SeriesType type, SeriesPDEChartData SeriesData)
        {
            // When the series is already present, only the model is reattached and nothing is
            // added.
            if (!ContainSeries(SeriesData.Name))
            {
                if (type == SeriesType.AreaSeries)
                {
                    AreaSeries s = new AreaSeries()
                    {
                        Title = SeriesData.Label,
                        Fill = SeriesData.Color,
                        Color = SeriesData.Color,
                        TrackerFormatString = "{3}: {4}\n{2}",
                        LabelFormatString = string.Empty,
                    };
                    SeriesData.SetSeries(s);
                    this.plot.Series.Add(s);
                }
                else if (type == SeriesType.LineSeries)
                {
                    LineSeries s = new LineSeries
                    {
                        Title = SeriesData.Label,
                        CanTrackerInterpolatePoints = false,
                        Color = SeriesData.Color,
                        LineJoin = LineJoin.Round,
                        TrackerFormatString = "{0}: \n X: {2} \n Y: {4:N3}",

                    };

                    SeriesData.SetSeries(s);
                    this.plot.Series.Add(s);
                }
                else if (type == SeriesType.RectangleSeries)
                {
                    RectangleBarSeries s = new RectangleBarSeries()
                    {
                        Title = SeriesData.Label,
                        StrokeThickness = 0,
                        FillColor = SeriesData.Color,
                        TrackerFormatString = "{4} \n Y: {3:N3}",
                        LabelFormatString = string.Empty
                    };

                    SeriesData.SetSeries(s);
                    this.plot.Series.Add(s);
                }

                this.Model = plot;

                // Legend placement and auto-fit run only when a series was actually added.
                SubtitlePositioning();
                this.AutoFit();
            }
            else
            {
                this.Model = plot;
            }
        }

        #endregion

        #region ConfigureChartUI

        #region InternalElementsVariables

        #region Implementation IEventListener
        /// <summary>
        /// Raised after every series drawn by CreatePowerDemandEnergyChart.
        /// </summary>
        public event System.ComponentModel.PropertyChangedEventHandler DataChanged;
        #endregion

        #endregion

        /// <summary>
        /// Sets the value axis limits from UsedData. Series whose points are all zero, or that have
        /// no points, are ignored. If every remaining series passes IsLinear, the axis is fixed to
        /// their overall minimum and maximum, and the full date range is stored for RestartFilter.
        /// Otherwise the limits become NaN, which lets OxyPlot auto-scale. Reads this.Model, so
        /// callers set Model first.
        /// </summary>
        internal void AssignZones()
        {
            if (this._logic.UsedData.Count == 0)
            {
                return;
            }

            IEnumerable<SeriesPDEChartData> IsValidSeries = this._logic.UsedData.Where(x => !(x.Points.All(y => y.Value == 0))).Select(x => x);

            if (IsValidSeries.Count() == 0)
            {
                return;
            }

            // With two series peaking at 40 and 55 and bottoming at -3 and 2, the axis runs from
            // -3 to 55.
            double localamax = IsValidSeries.Select(x => x.Points.Max(y => y.Value)).Max();
            double localamin = IsValidSeries.Select(x => x.Points.Min(y => y.Value)).Min();

            bool NeedZoom = true;
            IsValidSeries.ToList().ForEach(x =>
            {
                NeedZoom &= IsLinear(x.Points.Select(y => y.Value).ToList());
            });

            if (NeedZoom == true)
            {
                actualAxisYMax = localamax;
                actualAxisYMin = localamin;

                this.YMax = localamax;
                this.YMin = localamin;

                actualAxisXMax = _logic.GetLastRegister();
                actualAxisXMin = _logic.GetFirstRegister();
                this.Model.Axes[1].Maximum = actualAxisYMax;
                this.Model.Axes[1].Minimum = actualAxisYMin;
            }
            else
            {
                this.Model.Axes[1].Maximum = double.NaN;
                this.Model.Axes[1].Minimum = double.NaN;
            }
        }

        /// <summary>
        /// True for one value or fewer, or when the chart has at most one series; false when every
        /// value is equal; otherwise true only if rounded absolute values never decrease. [1.2,
        /// 2.6, 2.9] rounds to 1, 3, 3 and passes; [5, 4.4] rounds to 5, 4 and fails.
        /// </summary>
        private bool IsLinear(List<double> Values)
        {
            if (Values.Count <= 1 || Model.Series.Count <= 1)
                return true;

            double first = Values[0];

            if (Values.All(x => x == first))
            {
                return false;
            }

            bool IsValid = true;
            for (int indx = 1; indx < Values.Count; indx++)
            {
                IsValid &= Math.Abs(Math.Round(Values[indx])) >= Math.Abs(Math.Round(Values[indx - 1]));
            }

            return IsValid;
        }
        #endregion

        #region Internal Method

        private string GetHeaderUnit(PDEChartLogic.SeriesType q)
        {
            return ConvertUnit(q);
        }

        #endregion

        #region CommonChartView

        internal override bool IsValidFilter(DateTime InitialDate, DateTime EndDate)
        {
            return this._logic.IsValidInterval(InitialDate, EndDate);
        }

        /// <summary>
        /// Puts the stored axis ranges back to the full date range and the Y limits last set by
        /// AssignZones.
        /// </summary>
        public override void RestartFilter()
        {
            actualAxisXMax = _logic.GetLastRegister();
            actualAxisXMin = _logic.GetFirstRegister();
            actualAxisYMax = YMax;
            actualAxisYMin = YMin;
        }

        /// <summary>
        /// Same value as GetNameArea.
        /// </summary>
        public override string GetPathName()
        {
            return this._logic.DataSource.AreaName;
        }

        /// <summary>
        /// The factor is applied to every axis and then remembered as the current zoom.
        /// </summary>
        public override void ZoomTo(double factor)
        {
            ZoomAllAxes(factor);
            CurrentZoom = factor;
        }

        #endregion
    }
}
