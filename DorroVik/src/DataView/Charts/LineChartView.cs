/*
 * Builds and manages a time-based line chart over the records of one data blob, with a left and a
 * right value axis that each show one quantity chosen from ribbon menus. A constructor calls
 * InitializeChart to check the record span and create the three axes, optionally wraps the view in
 * a closable dock document, builds the shaded annotation groups for record gaps, invalid records
 * and voltage ranges, and then plots the first lines through CreateChartLine. Ribbon controls
 * arrive through FeedViewWithControls and are refreshed by UpdateUI, which rebuilds the axis menus
 * and the per-quantity toggle galleries; checking or unchecking a toggle adds or removes a series.
 * The X1/X2/Y1/Y2 and Z1/Z2 extents, the actual axis limits and the selected range dates are
 * shared state that series creation, removal, zooming and the dock slider read and update. Axis
 * zoom changes flow back to the slider through PropertyChanged, and the UpdateDisabled flag keeps
 * that loop from re-entering.
 */
namespace DorroVik.DataView.Charts
{
    #region using diretives
    using AvalonDock;
    using Fluent;
    using DorroVik.Controls;
    using DorroVik.Data;
    using DorroVik.Log;
    using DorroVik.Properties;
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Diagnostics.CodeAnalysis;
    using System.Linq;
    using System.Reflection;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Media.Imaging;
    using Xceed.Wpf.Toolkit;
    using OxyPlot;
    using OxyPlot.Axes;
    using OxyPlot.Series;
    using OxyPlot.Annotations;
    using DropDownButton = Fluent.DropDownButton;
    using MenuItem = Fluent.MenuItem;
    using ToggleButton = System.Windows.Controls.Primitives.ToggleButton;
    using MessageBox = System.Windows.MessageBox;
    #endregion
    /// <summary>
    /// A dockable line chart view over one blob. Every data query goes through _LineChartHandler,
    /// and the plot, color list and zoom extents come from the ChartView base. Before UpdateUI
    /// runs, FeedViewWithControls must have been called, because UpdateUI uses the amplitude
    /// filters without a null check.
    /// </summary>
    [Obfuscation(Feature = "renaming")]
    public class LineChartView : ChartView, IDockPaneWithSlider, INotifyPropertyChanged
    {
        #region private const string
        /// <summary>
        /// These instance strings serve as color lookup keys for Colors.GetColorForSeries and as
        /// names for the annotation groups, so each annotation kind gets one stable color.
        /// </summary>
        private string DISCONTINUITY_RECT_ANNOTATION = "DISCONTINUITY_RECT_ANNOTATION";
        private string INVALID_RECORD_ANNOTATION = "INVALID_RECORD_ANNOTATION";
        private string RANGE_RECT_ANNOTATION = "RANGE_RECT_ANNOTATION";
        #endregion
        #region localized constants
        /// <summary>
        /// Localization keys handed to each annotation group as its display label. They are keys,
        /// not shown text.
        /// </summary>
        private const string LOCALIZED_INVALID_RECORDS = "InvalidRecords";
        private const string LOCALIZED_DISCONTINUITIES = "Discontinuities";
        private const string LOCALIZED_RANGES = "Ranges";
        #endregion
        #region Enums

        /// <summary>
        /// The numeric values are fixed at 0 and 1. ToKey and ToIndex map an Axis to an OxyPlot
        /// axis key and to a position in plot.Axes.
        /// </summary>
        [Obfuscation(Feature = "renaming")]
        public enum Axis
        {
            Primary = 0,
            Secondary = 1
        }
        
        /// <summary>
        /// Compared against the integer ConfigureValuesMode setting in CreateRegions. Percentage
        /// (0) scales the thresholds by the nominal voltage, and any other value uses the stored
        /// thresholds as absolute values.
        /// </summary>
        public enum ConfigureValuesMode
        {
            Percentage,
            Unit
        }


        /// <summary>
        /// All blob queries go through this object, and both data constructors assign it first. The
        /// parameterless constructor leaves it null, so any subclass that uses that constructor has
        /// to set it before a method that reads it runs.
        /// </summary>
        public LineChartLogic _LineChartHandler { get; set; }

        #endregion

        #region ChartView atributes

        /// <summary>
        /// Assigned in InitializeChart. It picks a color per series or annotation name, avoiding
        /// colors already in use.
        /// </summary>
        public ColorSeries Colors { get; set; }

        /// <summary>
        /// The time and amplitude limits currently applied. ModifyFilters and Reloaded_Filter push
        /// the X limits into the date pickers, and AssignZones, RestartFilter, SetTimeInterval and
        /// SetAmplitudeInterval set them.
        /// </summary>
        public DateTime actualAxisXMax { get; set; }

        public DateTime actualAxisXMin { get; set; }

        public double actualAxisYMax { get; set; }

        public double actualAxisYMin { get; set; }

        /// <summary>
        /// The Y extremes of the most recently created series, written by AssignZones.
        /// RestartFilter copies them back into actualAxisYMin and actualAxisYMax.
        /// </summary>
        public double YMax { get; set; }

        public double YMin { get; set; }

        /// <summary>
        /// Cleared by RemoveAxis for the secondary axis and rebuilt by SetMinMaxZoom from each
        /// series that is not on the primary axis. ZoomTo falls back to a 0–100 span while either
        /// one is null.
        /// </summary>
        public double? Z1 { get; set; }

        public double? Z2 { get; set; }

        /// <summary>
        /// The quantity shown on the left and right axes, set only through SetAxisUnit. A left axis
        /// showing volts enables the range toggle and range shading.
        /// </summary>
        public tagquantityunits? EnabledLeft { get; set; }

        public tagquantityunits? EnabledRight { get; set; }

        /// <summary>
        /// Read only when a series is created. ShowSamples rebuilds every series after changing it
        /// so that the markers appear or disappear.
        /// </summary>
        public bool PlotSamples { get; set; }
        #endregion
        #region Annotations
        /// <summary>
        /// These start as empty groups. CreateDiscontinuities and CreateInvalidRecords replace them
        /// only when at least one rectangle exists, and the Show methods return early unless the
        /// group reports IsCreated. rangeAnnot only tracks visibility, while the range rectangles
        /// themselves live in rangesList.
        /// </summary>
        protected RectangleAnnotationGroupColoredElement discAnnot = new RectangleAnnotationGroupColoredElement();
        protected RectangleAnnotationGroupColoredElement invalidAnnot = new RectangleAnnotationGroupColoredElement();
        protected RectangleAnnotationGroupColoredElement rangeAnnot = new RectangleAnnotationGroupColoredElement();
        /// <summary>
        /// A horizontal line at the nominal voltage, read from settings when the view is
        /// constructed. ShowRanges adds it together with the range bands and names it in the legend
        /// title.
        /// </summary>
        private LineAnnotation nominalV = new LineAnnotation()
        {
            Color = OxyColors.Black,
            Type = LineAnnotationType.Horizontal,
            Y = Properties.Aneel.Default.NominalVoltage,
            Layer = AnnotationLayer.BelowSeries
        };
        /// <summary>
        /// The five voltage bands built by CreateRegions. ShowRanges does nothing while this is
        /// still null.
        /// </summary>
        public List<RectangleAnnotation> rangesList;
        #endregion
        /// <summary>
        /// Set to false on the first Loaded event so that focusing and marking the document happen
        /// only once.
        /// </summary>
        private bool _notLoaded = true;

        #region Definição dos construtores
        
        /// <summary>
        /// Construtor parcial com o fim de resolver cíclo infinito.
        /// </summary>
        public LineChartView() { }

        /// <summary>
        /// Builds the chart and plots each of the given headers on the primary axis. The annotation
        /// groups are built only when createInvalids is true. InitializeChart throws
        /// InvalidCastException for an empty or inverted record span, and that exception reaches
        /// the caller.
        /// </summary>
        public LineChartView(SuperBlob blob, string[] headers, bool createInvalids, bool createDocument = true)
        {
            // The handler must exist before InitializeChart, because InitializeChart reads the
            // first and last record and the interval from it.
            _LineChartHandler = new LineChartLogic(blob);
            InitializeChart();

            if (createDocument)
            {
                InitializeDocumentContent(Utils.StringLocalizavel("TABITEM_GraficoLinha"));
                DocumentContent.ToolTip = blob.GetPath();
            }

            // Gap rectangles are built only when the equipment has no resync and either a fixed
            // interval or a first log interval of at least 60 s equal to the current interval.
            // Drawing uses the exact negation of this condition to decide when it plots raw points
            // without gap breaks, so gaps get shading and line breaks together or not at all.
            if (createInvalids)
            {
                if (!_LineChartHandler.EquipmentHasResync())
                {
                    if (!_LineChartHandler.EquipmentHasVariableInterval() || (_LineChartHandler.GetFirstLogInterval() >= 60 && _LineChartHandler.GetInterval() == _LineChartHandler.GetFirstLogInterval()))
                        CreateDiscontinuities();
                }
                CreateInvalidRecords();
                CreateRegions();
            }

            // A header already plotted is not added twice, because CreateChartLine checks
            // ContainSeries before it adds a series.
            foreach (var a in headers)
                CreateChartLine(a, Axis.Primary);
        }

        /// <summary>
        /// Always builds the annotation groups and plots a single line. That line uses the
        /// handler's first header, because CreateChartLine falls back to it when passed null.
        /// </summary>
        public LineChartView(SuperBlob blob, bool createDocument = true)
        {
            _LineChartHandler = new LineChartLogic(blob);
            InitializeChart();

            if (createDocument)
            {
                InitializeDocumentContent(Utils.StringLocalizavel("TABITEM_GraficoLinha"));
                DocumentContent.ToolTip = blob.GetPath();
            }

            if (!_LineChartHandler.EquipmentHasResync())
            {
                if (!_LineChartHandler.EquipmentHasVariableInterval() || (_LineChartHandler.GetFirstLogInterval() >= 60 && _LineChartHandler.GetInterval() == _LineChartHandler.GetFirstLogInterval()))
                    CreateDiscontinuities();
            }
            CreateInvalidRecords();
            CreateRegions();
            CreateChartLine(null, Axis.Primary);
        }


        /// <summary>
        /// Restores the quantities saved by SaveActiveQuantities for one axis and returns true if
        /// at least one header was plotted. All toggles are unchecked first. If the gallery was
        /// built by PopulateSeriesOptions, each uncheck fires its Unchecked handler and removes
        /// that series. Re-checking a toggle fires Checked, which calls CreateChartLine again, but
        /// the ContainSeries check there keeps the series from being added a second time.
        /// </summary>
        public bool loadQuantitiesAndMeasurements(Axis axis, InRibbonGallery gallery)
        {

            foreach (var gItem in gallery.Items.OfType<GalleryItem>())
                if (gItem.Content is ToggleButton tb)
                    tb.IsChecked = false;

            // The stored value is a ';'-joined list of header names. An empty or null value loads
            // nothing and returns false without any message.
            string quantities = (axis == Axis.Primary) ? Settings.Default.PrimaryActiveQuantities : Settings.Default.SecondaryActiveQuantities;
            bool loadedSome = false;
            bool couldntLoad = false;

            if (!string.IsNullOrEmpty(quantities))
            {
                foreach (string header in quantities.Split(';'))
                {
                    // A saved header that the current blob lacks is skipped and only flags the
                    // warning shown after the loop. The other headers still load.
                    if (_LineChartHandler.ExistsHeader(header))
                    {
                        CreateChartLine(header, axis);
                        loadedSome = true;
                        // Checks only the first toggle whose DataContext holds this header name;
                        // the break leaves the inner loop.
                        foreach (var gItem in gallery.Items.OfType<GalleryItem>())
                            if (gItem.Content is ToggleButton tb)
                                if (tb.DataContext is string headertb && headertb == header)
                                {
                                    tb.IsChecked = true;
                                    break;
                                }
                    }
                    else
                        couldntLoad = true;
                }
            }

            // A single warning per call, however many saved headers were missing. The text names
            // the primary or secondary axis.
            if (couldntLoad)
            {
                string axisString = (axis == Axis.Primary) ? "primário" : "secundário";

                string message = "Algumas grandezas salvas na última seleção do eixo (" + axisString + ") não estão disponíveis neste arquivo.";
                MessageBox.Show(message, "Aviso", MessageBoxButton.OK, MessageBoxImage.Asterisk);
            }

            return loadedSome;
        }
        #endregion

        #region Private delegates

        /// <summary>
        /// DocumentContent's DataContext starts as false in InitializeDocumentContent and is
        /// switched to true on the first load, so it acts as a loaded marker for whatever binds to
        /// it.
        /// </summary>
        protected virtual void DocumentContent_Loaded(object sender, RoutedEventArgs e)
        {
            AvalonDock.DocumentContent doc = sender as AvalonDock.DocumentContent;
            if (_notLoaded)
            {
                doc.Focus();
                _notLoaded = false;
                // A null or non-bool DataContext counts as false here.
                if (!(doc.DataContext as bool? ?? false))
                    doc.DataContext = true;
            }
        }

        /// <summary>
        /// Forwards the dock document's Closed event to the base OnClose.
        /// </summary>
        protected void DocumentContent_Closed(object sender, EventArgs e)
        {
            OnClose(this, e);
        }
        #endregion

        #region Protected methods
        /// <summary>
        /// Wraps this view in a closable dock document titled with the given text followed by the
        /// area name. Activation changes on the document are turned into OnSelect and OnDeselect
        /// calls on this view.
        /// </summary>
        protected void InitializeDocumentContent(string title)
        {
            DocumentContent = new DocumentContent()
            {
                DataContext = false,
                Icon = new BitmapImage(new Uri("../../../img/Dados/16_chart_line.png", UriKind.RelativeOrAbsolute))
            };
            // Example: a title of "Line chart" and an area name of "A1" give "Line chart A1".
            DocumentContent.Title = string.Format("{0} {1}", title, GetNameArea());
            DocumentContent.Content = this;
            DocumentContent.IsCloseable = true;
            DocumentContent.Loaded += DocumentContent_Loaded;
            DocumentContent.Closed += DocumentContent_Closed;
            // The sender is the document itself, and its IsActiveDocument value picks which of the
            // two base notifications runs.
            DocumentContent.IsActiveDocumentChanged += (src, e) =>
            {
                if ((src as DocumentContent).IsActiveDocument)
                    OnSelect(this, e);
                else
                    OnDeselect(this, e);
            };
        }

        /// <summary>
        /// Creates the plot model with a date axis at the bottom, the primary axis on the left and
        /// the secondary axis on the right, in that order. The index-based code elsewhere (Axes[0]
        /// for time, Axes[1] for the left axis) depends on this order. Colors is also created here,
        /// before any series asks it for a color.
        /// </summary>
        protected void InitializeChart()
        {
            DateTime initialLegalTime = _LineChartHandler.GetFirstRegister();
            DateTime finalLegalTime = _LineChartHandler.GetLastRegister();
            float interval = _LineChartHandler.GetInterval();

            Colors = new ColorSeries();
            plot = new PlotModel();

            // Rejects blobs whose first or last record is missing, whose first record is later
            // than its last, or whose headers are invalid. The exception stops construction.
            if (initialLegalTime == DateTime.MinValue || finalLegalTime == DateTime.MinValue || initialLegalTime > finalLegalTime || !_LineChartHandler.HasValidHeaders())
                throw new InvalidCastException("Invalid Data.");

            // With only one record time the maximum is moved out by one interval, so the axis
            // never has a zero span. Example: first and last both at 10:00 with an interval of 600
            // s gives a span of 10:00 to 10:10.
            var dateAxis = new DateTimeAxis
            {
                Position = AxisPosition.Bottom, StringFormat = Utils.StringLocalizavel("PLOT_DataTimeFormat"),
                AbsoluteMinimum = DateTimeAxis.ToDouble(initialLegalTime),
                AbsoluteMaximum = finalLegalTime == initialLegalTime ? DateTimeAxis.ToDouble(initialLegalTime.AddSeconds(interval)) : DateTimeAxis.ToDouble(finalLegalTime)
            };
            // Removing the handler before adding it keeps it attached exactly once.
            dateAxis.AxisChanged -= dateAxis_AxisChanged;
            dateAxis.AxisChanged += dateAxis_AxisChanged;
            plot.Axes.Add(dateAxis);
            plot.Axes.Add(new LinearAxis()
            {
                Position = AxisPosition.Left,
                Key = Axis.Primary.ToKey()
            });
            plot.Axes.Add(new LinearAxis()
            {
                Position = AxisPosition.Right,
                Key = Axis.Secondary.ToKey()
            });
        }

        /// <summary>
        /// Copies a zoom or pan of the date axis into the selected range dates and notifies the
        /// slider.
        /// </summary>
        protected void dateAxis_AxisChanged(object sender, AxisChangedEventArgs e)
        {
            DateTimeAxis da = sender as DateTimeAxis;

            // While UpdateDisabled is set, any AxisChanged raised by the notifications below, for
            // example the slider zooming the axis again, is ignored, which breaks the feedback
            // loop.
            if (!UpdateDisabled)
            {
                // When start and end are equal, the range is instead widened to one register
                // interval from the start rather than taken from the axis.
                if (RangeStartSelectedDate != RangeEndSelectedDate)
                {
                    RangeStartSelectedDate = DateTimeAxis.ToDateTime(da.ActualMinimum);
                    RangeEndSelectedDate = DateTimeAxis.ToDateTime(da.ActualMaximum);
                }
                else
                    RangeEndSelectedDate = RangeStartSelectedDate.Add(RegisterInterval);

                // The flag is set only around the two notifications and cleared again once they
                // return.
                if (PropertyChanged != null)
                {
                    UpdateDisabled = true;
                    PropertyChanged(this, new PropertyChangedEventArgs(nameof(RangeStartSelectedDate)));
                    PropertyChanged(this, new PropertyChangedEventArgs(nameof(RangeEndSelectedDate)));
                    UpdateDisabled = false;
                }
            }
        }

        /// <summary>
        /// The blob behind this chart, supplied by the handler.
        /// </summary>
        public override SuperBlob GetDataSource()
        {
            return _LineChartHandler.DataSource;
        }

        public override string GetPathName()
        {
            return _LineChartHandler.GetAreaName();
        }

        /// <summary>
        /// Delegates the check of a date range to the handler, which decides whether it is an
        /// acceptable interval.
        /// </summary>
        internal virtual bool IsValidFilter(DateTime InitialDate, DateTime EndDate)
        {
            return _LineChartHandler.IsValidInterval(InitialDate, EndDate);
        }

        /// <summary>
        /// Removes every series on the given axis through RemoveSeries, so the colors, extents and
        /// annotations are updated the same way as for a single removal.
        /// </summary>
        [SuppressMessage("Reliability", "CA2000:Descartar objetos antes de perder o escopo", Justification = "O objeto não é descartado pelo caller")]
        public void ClearChart(Axis axis)
        {
            // The titles are copied into a list first because RemoveSeries changes plot.Series,
            // which cannot be modified while it is being enumerated.
            var CurvesToRemove = plot.Series.Where(x => (x as LineSeries).YAxisKey == axis.ToKey()).Select(x => x.Title).ToList();

            foreach (string seriesName in CurvesToRemove)
                RemoveSeries(seriesName);
        }

        /// <summary>
        /// Removes the series with the given title and its color entry, then rebuilds the zoom
        /// extents from the remaining series. Model is detached while the plot changes and set back
        /// at the end. A title with no matching series still reattaches the model and still runs
        /// the annotation check.
        /// </summary>
        internal virtual void RemoveSeries(string Label)
        {
            Model = null;

            Series serieToRemove = null;
            serieToRemove = plot.Series.FirstOrDefault(o => o.Title == Label);
            // Dropping the color entry frees its color, so the next series created can receive it
            // again.
            ColorableElements.Remove(ColorableElements.FirstOrDefault(x => x.Name == Label));
            if (serieToRemove != null)
            {
                plot.Series.Remove(serieToRemove);

                // Clears the stored extents of the removed series' axis and of X. The loop then
                // grows them again from every remaining series, because SetMinMaxZoom starts over
                // whenever a value is null.
                RemoveAxis((serieToRemove as LineSeries).YAxisKey.GetAxisFromKey());

                foreach (LineSeries serie in plot.Series)
                    SetMinMaxZoom(serie);
            }

            #region limpa anotação se zerar as séries
            // Once the last series is gone, the gap and invalid-record shading is hidden. Range
            // shading is left as it is.
            if (plot.Series.Count == 0 && discAnnot.IsCreated)
                ShowDiscontinuities(false);
            if (plot.Series.Count == 0 && invalidAnnot.IsCreated)
                ShowInvalidRecords(false);
            #endregion

            Model = plot;
        }

        /// <summary>
        /// Sets to null the extents belonging to one axis: Y1 and Y2 for the primary axis, Z1 and
        /// Z2 otherwise. X1 and X2 are cleared in both cases.
        /// </summary>
        private void RemoveAxis(Axis actualAxis)
        {
            if (actualAxis == Axis.Primary)
            {
                Y1 = null;
                Y2 = null;
            }
            else
            {
                Z1 = null;
                Z2 = null;
            }
            X1 = null;
            X2 = null;
        }

        /// <summary>
        /// Fills both axis drop-downs with one checkable item per quantity in the blob. Each
        /// drop-down's Tag holds its currently checked item, so a click can uncheck the previous
        /// choice. Items matching EnabledLeft or EnabledRight start out checked.
        /// </summary>
        internal void PopulateAxisOptions(DropDownButton SelectorPrimary, DropDownButton SelectorSecondary, 
            InRibbonGallery GalleryPrimary, InRibbonGallery GallerySecondary)
        {
            // Both menus are cleared first, so repeated UpdateUI calls do not pile up duplicate
            // items.
            List<tagquantityunits> AvailableAxis = _LineChartHandler.SelectQuantitys();
            SelectorPrimary.Items.Clear();
            SelectorSecondary.Items.Clear();

            foreach (tagquantityunits quantityUnit in AvailableAxis)
            {
                string name = GetHeaderUnit(quantityUnit);
                tagquantityunits headertb = quantityUnit;

                MenuItem itemPrimary = new MenuItem()
                {
                    Header = name,
                    DataContext = headertb,
                    IsCheckable = true
                };
                MenuItem itemSecondary = new MenuItem()
                {
                    Header = name,
                    DataContext = headertb,
                    IsCheckable = true
                };

                // Nullable comparison: a null EnabledLeft or EnabledRight leaves every item
                // unchecked and the Tag unset.
                if (quantityUnit == EnabledLeft)
                {
                    SelectorPrimary.Tag = itemPrimary;
                    itemPrimary.IsChecked = true;
                }
                if (quantityUnit == EnabledRight)
                {
                    SelectorSecondary.Tag = itemSecondary;
                    itemSecondary.IsChecked = true;
                }

                // itemPrimary is declared inside the loop, so each handler captures its own item
                // and quantity.
                itemPrimary.Click += (src, ev) =>
                {
                    MenuItem it = src as MenuItem;
                    if(SelectorPrimary.Tag != null)
                        (SelectorPrimary.Tag as MenuItem).IsChecked = false;

                    // Only a different quantity clears the left axis and rebuilds its gallery.
                    // Clicking the already checked item just re-checks it.
                    if (SelectorPrimary.Tag != it)
                    {
                        ClearChart(Axis.Primary);
                        PopulateSeriesOptions(GalleryPrimary, Axis.Primary, (tagquantityunits)itemPrimary.DataContext);
                    }

                    // PopulateSeriesOptions runs before this check and can change EnabledLeft
                    // through SetAxisUnit, so the test sees the newly chosen quantity. Range
                    // shading is offered only while the left axis shows volts.
                    if (EnabledLeft != tagquantityunits.ID_QU_VOLTS)
                    {
                        /// Solução problema de nullpoint 100% funcional
                        /// Apenas à nível de contorno, deve ser desnecessário
                        if (btnShowRange == null) btnShowRange = new SwitchToggleButton();
                        btnShowRange.IsEnabled = false;
                        btnShowRange.IsChecked = false;
                        ShowRanges(false);
                    }
                    else
                    {
                        /// Solução problema de nullpoint 100% funcional
                        /// Apenas à nível de contorno, deve ser desnecessário
                        if (btnShowRange == null) btnShowRange = new SwitchToggleButton();
                        btnShowRange.IsEnabled = true;
                    }

                    // The clicked item becomes the one the next click will uncheck.
                    SelectorPrimary.Tag = src;
                    it.IsChecked = true;
                };
                // Same flow as the primary handler but for the right axis. The range button is not
                // touched because range shading depends only on the left axis.
                itemSecondary.Click += (src, ev) =>
                {
                    MenuItem it = src as MenuItem;
                    if (SelectorSecondary.Tag != null)
                        (SelectorSecondary.Tag as MenuItem).IsChecked = false;

                    if (SelectorSecondary.Tag != it)
                    {
                        ClearChart(Axis.Secondary);
                        PopulateSeriesOptions(GallerySecondary, Axis.Secondary, (tagquantityunits)itemSecondary.DataContext);
                    }
                    SelectorSecondary.Tag = src;
                    it.IsChecked = true;
                };

                SelectorPrimary.Items.Add(itemPrimary);
                SelectorSecondary.Items.Add(itemSecondary);
            }
        }

        /// <summary>
        /// Rebuilds an axis gallery with one toggle per header of the given quantity. A null
        /// quantity just collapses the gallery. Toggles for headers already plotted on this axis
        /// start out checked.
        /// </summary>
        internal void PopulateSeriesOptions(InRibbonGallery Gallery, Axis axis, tagquantityunits? NewQuantity = null)
        {
            if (NewQuantity != null)
            {
                tagquantityunits quantityUnit = (tagquantityunits)NewQuantity;
                List<string> headers = _LineChartHandler.AllHeaders(quantityUnit);

                // ItemWidth is sized by the handler from the header list so that every label fits
                // in one button width.
                Gallery.Items.Clear();
                Gallery.ItemHeight = 22;
                Gallery.ItemWidth = _LineChartHandler.ResizeButtons(headers);
                Gallery.Visibility = Visibility.Visible;

                foreach (string header in headers)
                {
                    var toggleButton = CreateToggleButtonFromHeader(header, quantityUnit, _LineChartHandler.GetLabel(header));
                    // IsChecked is set before the handlers are attached, so pre-checking a toggle
                    // does not plot the series again.
                    if (ContainSeries(header, axis))
                        toggleButton.IsChecked = true;

                    // The header name stored in DataContext is the series title used for removal.
                    // AutoFit follows the AutomaticAutoFit setting.
                    toggleButton.Unchecked += (src, ev) =>
                    {
                        var tb = src as ToggleButton;
                        RemoveSeries(tb.DataContext as string);
                        if(Settings.Default.AutomaticAutoFit)
                            AutoFit();
                    };
                    // The axis passed to this method is captured, so the toggle always plots onto
                    // the axis whose gallery it belongs to.
                    toggleButton.Checked += (src, ev) =>
                    {
                        var tb = src as ToggleButton;
                        CreateChartLine(tb.DataContext as string, axis);
                    };

                    Gallery.Items.Add(CreateGalleryItem(toggleButton));
                }

                // The axis title and EnabledLeft or EnabledRight change only for a quantity the
                // handler accepts. Otherwise the previous unit stays.
                if (_LineChartHandler.IsValidQuantity(quantityUnit))
                    SetAxisUnit(axis, quantityUnit);

                // A quantity with no headers leaves the gallery visible but disabled.
                Gallery.IsEnabled = (Gallery.Items.Count != 0);
            }
            else
                Gallery.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Stores the header names of the checked toggles as a ';'-joined string in the setting for
        /// that axis and saves the settings right away. loadQuantitiesAndMeasurements reads the
        /// same format back.
        /// </summary>
        public void SaveActiveQuantities(Axis axis, InRibbonGallery gallery)
        {
            // The names come from each toggle's DataContext, which the three-argument
            // CreateToggleButtonFromHeader overload sets to the header name.
            var activeToggleButtons = gallery.Items
                                            .OfType<GalleryItem>()
                                            .Select(it => it.Content as ToggleButton)
                                            .Where(tb => tb.IsChecked.GetValueOrDefault())
                                            .Select(tb => tb.DataContext as string);

            if (axis == Axis.Primary)
                Settings.Default.PrimaryActiveQuantities = string.Join(";", activeToggleButtons);
            else if (axis == Axis.Secondary)
                Settings.Default.SecondaryActiveQuantities = string.Join(";", activeToggleButtons);
            Settings.Default.Save();
        }

        /// <summary>
        /// Wraps a toggle in a gallery item using the application resource style named here.
        /// </summary>
        public static GalleryItem CreateGalleryItem(ToggleButton tb)
        {
            return new GalleryItem()
            {
                Style = Application.Current.Resources["GalleryItemChartLineStyle"] as Style,
                Content = tb
            };
        }

        /// <summary>
        /// Overwrites the actual and stored Y limits with the extremes of this one series, so after
        /// several series they reflect only the most recently created one. An empty or all-NaN
        /// series yields NaN. The X limits are reset to the full record span.
        /// </summary>
        public void AssignZones(DataPointSeries lineSeries)
        {
            actualAxisYMax = MaximoYDaSerie(lineSeries);
            actualAxisYMin = MinimoYDaSerie(lineSeries);
            YMax = MaximoYDaSerie(lineSeries);
            YMin = MinimoYDaSerie(lineSeries);
            actualAxisXMax = _LineChartHandler.GetLastRegister();
            actualAxisXMin = _LineChartHandler.GetFirstRegister();
        }

        /// <summary>
        /// Creates a series for header h, or for the first header when h is null, and adds it
        /// unless a series with that title already exists on any axis. Afterwards it re-applies the
        /// gap, invalid-record and range shading from the toggle buttons' current state and
        /// refreshes the zone limits.
        /// </summary>
        [SuppressMessage("Reliability", "CA2000:Descartar objetos antes de perder o escopo", Justification = "O objeto não é descartado pelo caller")]
        public void CreateChartLine(string h, Axis? axis = null, bool resetZoom = true)
        {
            string headerName = h ?? _LineChartHandler.GetFirstHeaderName();

            // Model is detached while the series is built and set back to plot in both branches
            // below, so the view is re-bound to the updated plot.
            Model = null;

            // The colors already used by the plotted series are passed in so that the new series
            // gets a different one.
            var colorSeries = Colors.GetColorForSeries(headerName, (plot.Series.Select(x => (x as LineSeries).Color)));
            var lineSeries = new LineSeries
            {
                Title = headerName,
                CanTrackerInterpolatePoints = false,
                Color = colorSeries,
                LineJoin = LineJoin.Round,
                TrackerFormatString = "{0}: \n X: {2} \n Y: {4:N3}",
            };
            // Sample markers are filled with the complementary color and outlined with the line
            // color, so each point stays visible against its own line.
            if (PlotSamples)
            {
                lineSeries.MarkerType = MarkerType.Circle;
                lineSeries.MarkerSize = 2.5;
                lineSeries.MarkerFill = colorSeries.Complementary();
                lineSeries.MarkerStroke = colorSeries;
                lineSeries.MarkerStrokeThickness = 0.75;
            }
            // The callback redraws the plot whenever this element's color is changed from the
            // color menu.
            ColorableElements.Add(new LineSeriesColoredElement(headerName, colorSeries, lineSeries, () =>
            {
                plot.InvalidatePlot(true); 
            }));

            // Points are loaded before the series is placed on the plot, so SetMinMaxZoom below
            // sees its full extent.
            Drawing(lineSeries, headerName);

            // With a null axis the series keeps OxyPlot's default axis binding and the axis unit
            // is left unchanged.
            if (axis != null)
            {
                lineSeries.YAxisKey = ((Axis)axis).ToKey();
                SetAxisUnit((Axis)axis, _LineChartHandler.GetQuantity(headerName));
            }

            // Zoom extents and the legend are updated only for a newly added series. AutoFit runs
            // only when both the setting and resetZoom are true; ShowSamples passes false to keep
            // the current zoom.
            if (!ContainSeries(headerName))
            {
                plot.Series.Add(lineSeries);
                Model = plot;
                SetMinMaxZoom(lineSeries);
                SubtitlePositioning();
                if (Settings.Default.AutomaticAutoFit & resetZoom)
                    AutoFit();
            }
            else
                Model = plot;

            // A missing toggle counts as unchecked, so the shading is hidden.
            ShowInvalidRecords(btnShowInvalid != null && btnShowInvalid.IsChecked.Value);
            ShowDiscontinuities(btnShowDisc != null && btnShowDisc.IsChecked.Value);
            // btnShowRange is null until FeedViewWithControls assigns it, and the exception that
            // causes lands in the catch, which creates a detached button. There the initial check
            // state comes from the DisplayRanges setting. In both branches a left axis without
            // volts disables and hides the ranges.
            try
            {
                if (EnabledLeft.Equals(tagquantityunits.ID_QU_VOLTS))
                {
                    btnShowRange.IsEnabled = true;
                    ShowRanges(btnShowRange.IsChecked.Value);
                }
                else
                {
                    btnShowRange.IsEnabled = false;
                    btnShowRange.IsChecked = false;
                    ShowRanges(btnShowRange.IsChecked.Value);
                }
            }
            catch
            {
                btnShowRange = new SwitchToggleButton();
                if (EnabledLeft.Equals(tagquantityunits.ID_QU_VOLTS))
                {
                    btnShowRange.IsEnabled = true;
                    btnShowRange.IsChecked = Settings.Default.DisplayRanges;
                    ShowRanges(btnShowRange.IsChecked.Value);
                }
                else
                {
                    btnShowRange.IsEnabled = false;
                    btnShowRange.IsChecked = false;
                    ShowRanges(btnShowRange.IsChecked.Value);
                }
            }

            // Runs for duplicates too, so the zone limits always follow the last requested series.
            AssignZones(lineSeries);
        }

        /// <summary>
        /// Builds one shaded rectangle for each gap in the sorted record times, spanning from the
        /// last record before the gap to the first record after it. Nothing runs if the group
        /// already exists, and no group is stored when no gap is found.
        /// </summary>
        [SuppressMessage("Reliability", "CA2000:Descartar objetos antes de perder o escopo", Justification = "O objeto não é descartado pelo caller")]
        protected void CreateDiscontinuities()
        {
            if (discAnnot.IsCreated) { return; }
            List<RectangleAnnotation> RectangleAnnotations = new List<RectangleAnnotation>();

            float interval = _LineChartHandler.GetInterval();
            // The false flag is passed here and true in CreateInvalidRecords. In that method the
            // two lists are treated as all record times and the accepted record times.
            List<DateTime> timeHeaderValues = Utils.ConvertObjectsToDateTime(_LineChartHandler.HeaderValues("tsNow", false));

            bool hasDiscont = false;
            var prevDate = DateTime.Now;

            var auxiliar = (Colors.GetColorForSeries(DISCONTINUITY_RECT_ANNOTATION));
            // Records are sorted so that a gap is always measured forward in time.
            var SortedTimeSeries = timeHeaderValues.OrderBy(x => x).ToList();

            var first = SortedTimeSeries.First();
            var last = SortedTimeSeries.Last();
            // Starting at the first time means the while loop never runs for i = 0, so index i - 1
            // below is never negative.
            var TimeStamp = first;
            for (int i = 0; i < SortedTimeSeries.Count; i++)
            {
                hasDiscont = false;

                prevDate = TimeStamp;
                // A gap exists when the record is more than one interval plus 999 ms after the
                // previous record. Example: interval 60 s, records at 10:01 and 10:04. The
                // expected time is 10:02, so the loop steps it to 10:03 and 10:04, and a rectangle
                // covers 10:01 to 10:04.
                while (SortedTimeSeries[i].AddMilliseconds(-999d) > TimeStamp)
                {
                    hasDiscont = true;
                    TimeStamp = TimeStamp.AddSeconds(interval);
                }
                if (hasDiscont)
                {
                    prevDate = SortedTimeSeries[i - 1];
                    var rect = new RectangleAnnotation() { Fill = auxiliar, MinimumX = DateTimeAxis.ToDouble(prevDate), MaximumX = DateTimeAxis.ToDouble(SortedTimeSeries[i]) };
                    rect.Layer = AnnotationLayer.BelowSeries;
                    var rectangleAnnotation = rect;
                    RectangleAnnotations.Add(rectangleAnnotation);
                    hasDiscont = false;
                }
                // The next expected time is always measured from the actual record, so drift never
                // builds up.
                TimeStamp = SortedTimeSeries[i].AddSeconds(interval);
            }

            if(RectangleAnnotations.Count > 0)
            {
                discAnnot = new RectangleAnnotationGroupColoredElement(DISCONTINUITY_RECT_ANNOTATION, auxiliar, RectangleAnnotations, 
                () => {
                    plot.InvalidatePlot(true); 
                }, LOCALIZED_DISCONTINUITIES);
                ColorableElements.Add(discAnnot);
            }
        }

        /// <summary>
        /// Shades one interval ending at every record time that is missing from the accepted list.
        /// Both sorted lists are walked together. The group is built once and only when at least
        /// one rectangle exists.
        /// </summary>
        [SuppressMessage("Reliability", "CA2000:Descartar objetos antes de perder o escopo", Justification = "O objeto não é descartado pelo caller")]
        protected void CreateInvalidRecords()
        {
            if (invalidAnnot.IsCreated) { return; }

            float interval = _LineChartHandler.GetInterval();
            var IsResync = _LineChartHandler.EquipmentHasVariableInterval();
            var EquipmentHasResync = _LineChartHandler.EquipmentHasResync();
            double nominalFrequency = _LineChartHandler.GetNominalFrequency();

            List<DateTime> timeHeaderValues = Utils.ConvertObjectsToDateTime(_LineChartHandler.HeaderValues("tsNow", false));
            List<DateTime> tsNowHeaderValues = Utils.ConvertObjectsToDateTime(_LineChartHandler.HeaderValues("tsNow", true));

            // If any accepted time is missing from the full list, the accepted times are converted
            // again with the first full record at their head, so both lists are converted against
            // the same first record.
            if (tsNowHeaderValues.Any(x => !timeHeaderValues.Contains(x)))
                tsNowHeaderValues = UpdateValidTimestamps(tsNowHeaderValues, timeHeaderValues.First());

            List<RectangleAnnotation> RectangleAnnotations = new List<RectangleAnnotation>();

            var auxiliar = (Colors.GetColorForSeries(INVALID_RECORD_ANNOTATION));

            var SortedTimeSeries = timeHeaderValues.OrderBy(x => x).ToList();
            var SortedTsNowSeries = tsNowHeaderValues.OrderBy(x => x).ToList();
            int TimeStamp = 0;
            // TimeStamp indexes the full sorted list. Every full time earlier than the current
            // accepted time gets a rectangle, and then the matching full time is skipped. Example:
            // full list 10:00, 10:01, 10:02, 10:03 and accepted 10:00, 10:02 with a 60 s interval
            // gives 10:00–10:01 here and 10:02–10:03 in the tail loop.
            for (int i = 0; i < SortedTsNowSeries.Count; i++)
            {
                var sortedTimeRecord = SortedTimeSeries[TimeStamp];
                while (SortedTsNowSeries[i] > sortedTimeRecord)
                {
                    var rect = new RectangleAnnotation() { Fill = auxiliar, MinimumX = DateTimeAxis.ToDouble(sortedTimeRecord.AddSeconds(-interval)), MaximumX = DateTimeAxis.ToDouble(sortedTimeRecord) };
                    rect.Layer = AnnotationLayer.BelowSeries;
                    var Annotation = rect;
                    RectangleAnnotations.Add(Annotation);

                    // Advances to the next full record after marking one as invalid.
                    sortedTimeRecord = SortedTimeSeries[++TimeStamp];
                }

                // Steps past the full record that matches the current accepted one.
                ++TimeStamp;
            }
            // Full records after the last accepted one are all invalid, so each gets its own
            // rectangle.
            if (TimeStamp < SortedTimeSeries.Count)
            {
                for (int i = TimeStamp; i < SortedTimeSeries.Count; i++)
                {
                    var invalidsToTheEndTimeRecord = SortedTimeSeries[i];
                    var rect = new RectangleAnnotation() { Fill = auxiliar, MinimumX = DateTimeAxis.ToDouble(invalidsToTheEndTimeRecord.AddSeconds(-interval)), MaximumX = DateTimeAxis.ToDouble(invalidsToTheEndTimeRecord) };
                    rect.Layer = AnnotationLayer.BelowSeries;
                    RectangleAnnotations.Add(rect);
                }
            }

            if (RectangleAnnotations.Count > 0)
            {
                invalidAnnot = new RectangleAnnotationGroupColoredElement(INVALID_RECORD_ANNOTATION, auxiliar, RectangleAnnotations, () =>
                  {
                      plot.InvalidatePlot(true);
                  }, LOCALIZED_INVALID_RECORDS);
                ColorableElements.Add(invalidAnnot);
            }
        }

        /// <summary>
        /// Remove timestamps considerados inválidos em uma lista de horários de gravação válidos. Inserindo primeiro valor para comparação em dados em disco.
        /// </summary>
        /// <param name="records"></param>
        /// <param name="firstRecord"></param>
        /// <returns></returns>
        private List<DateTime> UpdateValidTimestamps(List<DateTime> records, DateTime firstRecord)
        {
            // The first record is put ahead of the others so that it is converted together with
            // them and can be compared against the records on disk; that leading element is
            // removed again before the list is returned.
            var objects = new List<object>() { firstRecord };
            records.ForEach(x => objects.Add(x));
            var NewList = Utils.ConvertObjectsToDateTime(objects);
            NewList.RemoveAt(0);
            return NewList;
        }


        /// <summary>
        /// Builds the five voltage bands: precarious-low, adequate-low, adequate, adequate-high and
        /// precarious-high. Each band ends where the next one starts, and the outer two extend to
        /// the limits of double. The list is only built here; ShowRanges adds it to the plot.
        /// </summary>
        [SuppressMessage("Reliability", "CA2000:Descartar objetos antes de perder o escopo", Justification = "O objeto não é descartado pelo caller")]
        public void CreateRegions()
        {
            // All thresholds come from the range settings, read fresh on each call.
            int mode = Aneel.Default.ConfigureValuesMode;
            double nominalVoltage = Aneel.Default.NominalVoltage;
            // In percentage mode each threshold is a share of the nominal voltage. Example:
            // nominal 220 V and a minimum of 92 give 220 × 92 / 100 = 202.4 V.
            double adequateMin = mode == (int)ConfigureValuesMode.Percentage ?
                nominalVoltage * Aneel.Default.AdequateMinimum / 100 : Aneel.Default.AdequateMinimum;
            double adequateMax = mode == (int)ConfigureValuesMode.Percentage ?
                nominalVoltage * Aneel.Default.AdequateMaximum / 100 : Aneel.Default.AdequateMaximum;
            double precariousMin = mode == (int)ConfigureValuesMode.Percentage ?
                nominalVoltage * Aneel.Default.PrecariousMinimum / 100 : Aneel.Default.PrecariousMinimum;
            double precariousMax = mode == (int)ConfigureValuesMode.Percentage ?
                nominalVoltage * Aneel.Default.PrecariousMaximum / 100 : Aneel.Default.PrecariousMaximum;

            rangesList = new List<RectangleAnnotation>();

            // Every band uses alpha 150, so the series drawn above it stay readable.
            var precariousMinAnnot = new RectangleAnnotation()
            {
                Fill = OxyColor.FromArgb(150, OxyColors.DarkSalmon.R, OxyColors.DarkSalmon.G, OxyColors.DarkSalmon.B),
                MinimumY = double.MinValue,
                MaximumY = precariousMin,
                Layer = AnnotationLayer.BelowSeries
            };

            rangesList.Add(precariousMinAnnot);

            var adequateMinAnnot = new RectangleAnnotation()
            {
                Fill = OxyColor.FromArgb(150, OxyColors.PaleGoldenrod.R, OxyColors.PaleGoldenrod.G, OxyColors.PaleGoldenrod.B),
                MinimumY = precariousMin,
                MaximumY = adequateMin,
                Layer = AnnotationLayer.BelowSeries
            };
            rangesList.Add(adequateMinAnnot);

            var adequate = new RectangleAnnotation()
            {
                Fill = OxyColor.FromArgb(150, OxyColors.PaleGreen.R, OxyColors.PaleGreen.G, OxyColors.PaleGreen.B),
                MinimumY = adequateMin,
                MaximumY = adequateMax,
                Layer = AnnotationLayer.BelowSeries
            };
            rangesList.Add(adequate);

            var adequateMaxAnnot = new RectangleAnnotation()
            {
                Fill = OxyColor.FromArgb(150, OxyColors.PaleGoldenrod.R, OxyColors.PaleGoldenrod.G, OxyColors.PaleGoldenrod.B),
                MinimumY = adequateMax,
                MaximumY = precariousMax,
                Layer = AnnotationLayer.BelowSeries
            };
            rangesList.Add(adequateMaxAnnot);

            var precariousMaxAnnot = new RectangleAnnotation()
            {
                Fill = OxyColor.FromArgb(150, OxyColors.DarkSalmon.R, OxyColors.DarkSalmon.G, OxyColors.DarkSalmon.B),
                MinimumY = precariousMax,
                MaximumY = double.MaxValue,
                Layer = AnnotationLayer.BelowSeries
            };
            rangesList.Add(precariousMaxAnnot);
        }


        /// <summary>
        /// Records the quantity for the axis and sets the title of the matching plot axis to that
        /// quantity's unit text. Any value outside the two defined axes throws.
        /// </summary>
        public void SetAxisUnit(Axis axis, tagquantityunits unit)
        {
            switch (axis)
            {
                case Axis.Primary:
                    EnabledLeft = unit;
                    break;
                case Axis.Secondary:
                    EnabledRight = unit;
                    break;
                default:
                    throw new InvalidOperationException("Undefined Axis");
            }
            // ToIndex maps the axis to its position among plot.Axes, where the order comes from
            // InitializeChart.
            plot.Axes[axis.ToIndex()].Title = GetHeaderUnit(unit, true);
        }

        /// <summary>
        /// Fills a series with the values of one header, plotted against the record times. In the
        /// regular-interval case it inserts NaN points at gaps, which OxyPlot draws as breaks in
        /// the line.
        /// </summary>
        public virtual void Drawing(DataPointSeries LineSeries, string Header)
        {
            List<object> plots = _LineChartHandler.HeaderValues(Header, false);
            List<DateTime> timeAxis = Utils.ConvertObjectsToDateTime(_LineChartHandler.HeaderValues("tsNow", false));

            // Resynced or irregular logs are plotted point by point with no break detection, since
            // a fixed interval cannot predict their spacing.
            if (_LineChartHandler.EquipmentHasResync() || (_LineChartHandler.EquipmentHasVariableInterval() && 
                (_LineChartHandler.GetFirstLogInterval() < 60 || _LineChartHandler.GetInterval() != _LineChartHandler.GetFirstLogInterval())))
            {
                for (int i = 0; i < plots.Count; i++)
                {
                    LineSeries.Points.Add(new DataPoint(DateTimeAxis.ToDouble(timeAxis[i]), Convert.ToDouble(plots[i])));
                }
            }
            else
            {
                // Gap detection needs at least one value, because index 0 is read without a check.
                float actualInterval = _LineChartHandler.GetInterval();

                LineSeries.Points.Add(new DataPoint(DateTimeAxis.ToDouble(timeAxis[0]), Convert.ToDouble(plots[0])));
                DateTime previousTime = timeAxis[0];
                for (int i = 1; i < plots.Count; i++)
                {
                    previousTime = previousTime.AddSeconds(actualInterval);
                    // Example: 60 s interval, times 10:00, 10:01, 10:05. At 10:05 the expected
                    // time is 10:02, which is earlier than 10:04:59.001, so a NaN point at 10:02
                    // breaks the line before 10:05 is added.
                    if (timeAxis[i].AddMilliseconds(-999d) > previousTime)
                    {
                        LineSeries.Points.Add(new DataPoint(DateTimeAxis.ToDouble(previousTime),
                            double.NaN));
                    }
                    LineSeries.Points.Add(new DataPoint(DateTimeAxis.ToDouble(timeAxis[i]), Convert.ToDouble(plots[i])));
                    // Each expected time is measured from the actual previous record, as in
                    // CreateDiscontinuities.
                    previousTime = timeAxis[i];
                }
            }
        }

        /// <summary>
        /// Moves the legend outside the plot area, at the top right.
        /// </summary>
        protected void SubtitlePositioning()
        {
            Model.LegendPlacement = LegendPlacement.Outside;
            Model.LegendPosition = LegendPosition.RightTop;
        }


        /// <summary>
        /// Builds a gallery toggle. The header name goes into DataContext, where the Checked and
        /// Unchecked handlers and SaveActiveQuantities read it, and the quantity goes into Tag.
        /// </summary>
        [SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity")]
        public static ToggleButton CreateToggleButtonFromHeader(string HeaderName, tagquantityunits Header, string Label)
        {
            return new ToggleButton()
            {
                Tag = Header,
                Content = Label,
                ToolTip = Label,
                Style = Application.Current.Resources["ToggleButtonChartLineStyle"] as Style,
                DataContext = HeaderName
            };
        }
        /// <summary>
        /// Overload that sets no DataContext and uses the header name as the tooltip, with the
        /// label as content and a caller-chosen Tag.
        /// </summary>
        public static ToggleButton CreateToggleButtonFromHeader(string HeaderName, string Label, object Tag)
        {
            return new ToggleButton()
            {
                Tag = Tag,
                Content = Label,
                ToolTip = HeaderName,
                Style = Application.Current.Resources["ToggleButtonChartLineStyle"] as Style
            };
        }

        /// <summary>
        /// Matches by title on any axis. CreateChartLine uses this to refuse a second series with
        /// the same title.
        /// </summary>
        internal bool ContainSeries(string SeriesName)
        {
            int count = plot.Series.Count(x => x.Title == SeriesName);
            return count > 0;
        }
        /// <summary>
        /// Matches both title and axis key. PopulateSeriesOptions uses it to pre-check only the
        /// toggles of the axis being built.
        /// </summary>
        internal bool ContainSeries(string Seriesname, Axis axis)
        {
            int count = plot.Series.Count(x => x.Title == Seriesname && (x as LineSeries).YAxisKey == axis.ToKey());
            return count > 0;
        }

        /// <summary>
        /// The extremes skip NaN points, including the gap markers added by Drawing, and return NaN
        /// for a series with no real values.
        /// </summary>
        protected double MinimoYDaSerie(DataPointSeries serie)
        {
            return MinOrNaN(serie.Points.Select(e => e.Y).Where(x => !double.IsNaN(x)));
        }

        protected double MinimoXDaSerie(DataPointSeries serie)
        {
            return MinOrNaN(serie.Points.Select(e => e.X).Where(x => !double.IsNaN(x)));
        }

        protected double MaximoYDaSerie(DataPointSeries serie)
        {
            return MaxOrNaN(serie.Points.Select(e => e.Y).Where(x => !double.IsNaN(x)));
        }

        protected double MaximoXDaSerie(DataPointSeries serie)
        {
            return MaxOrNaN(serie.Points.Select(e => e.X).Where(x => !double.IsNaN(x)));
        }

        /// <summary>
        /// Enumerable.Min and Max throw on an empty sequence, so an empty input returns NaN
        /// instead.
        /// </summary>
        private double MinOrNaN(IEnumerable<double> series)
        {
            if (series.Count() <= 0) { return double.NaN; }

            return series.Min();
        }

        private double MaxOrNaN(IEnumerable<double> series)
        {
            if (series.Count() <= 0) { return double.NaN; }

            return series.Max();
        }

        /// <summary>
        /// Grows the stored extents so that they cover this series. Series on the primary axis
        /// update X1, X2, Y1 and Y2, and all others update X1, X2, Z1 and Z2.
        /// </summary>
        protected virtual void SetMinMaxZoom(DataPointSeries serie)
        {
            if ((serie as XYAxisSeries).YAxisKey == Axis.Primary.ToKey())
            {
                // If any of the four values is null, all four are taken from this series alone.
                // RemoveSeries relies on this to start over after RemoveAxis.
                if (!X1.HasValue || !X2.HasValue || !Y1.HasValue || !Y2.HasValue)
                {
                    X1 = MinimoXDaSerie(serie);
                    X2 = MaximoXDaSerie(serie);
                    Y1 = MinimoYDaSerie(serie);
                    Y2 = MaximoYDaSerie(serie);
                }
                else
                {
                    // Each bound only widens. A NaN extreme from an empty series compares as false
                    // and leaves the stored bound as it was.
                    X1 = (MinimoXDaSerie(serie) < X1) ? MinimoXDaSerie(serie) : X1;
                    X2 = (MaximoXDaSerie(serie) > X2) ? MaximoXDaSerie(serie) : X2;
                    Y1 = (MinimoYDaSerie(serie) < Y1) ? MinimoYDaSerie(serie) : Y1;
                    Y2 = (MaximoYDaSerie(serie) > Y2) ? MaximoYDaSerie(serie) : Y2;
                }
            }
            else
            {
                // Same rules as above, applied to the secondary axis.
                if (!X1.HasValue || !X2.HasValue || !Z1.HasValue || !Z2.HasValue)
                {
                    X1 = MinimoXDaSerie(serie);
                    X2 = MaximoXDaSerie(serie);
                    Z1 = MinimoYDaSerie(serie);
                    Z2 = MaximoYDaSerie(serie);
                }
                else
                {
                    X1 = (MinimoXDaSerie(serie) < X1) ? MinimoXDaSerie(serie) : X1;
                    X2 = (MaximoXDaSerie(serie) > X2) ? MaximoXDaSerie(serie) : X2;
                    Z1 = (MinimoYDaSerie(serie) < Z1) ? MinimoYDaSerie(serie) : Z1;
                    Z2 = (MaximoYDaSerie(serie) > Z2) ? MaximoYDaSerie(serie) : Z2;
                }
            }
        }
        #endregion

        #region Implementação de IChart
        /// <summary>
        /// Resets the time limits to the full record span and the amplitude limits to the extremes
        /// of the last series created.
        /// </summary>
        public virtual void RestartFilter()
        {
            actualAxisXMax = _LineChartHandler.GetLastRegister();
            actualAxisXMin = _LineChartHandler.GetFirstRegister();
            actualAxisYMax = YMax;
            actualAxisYMin = YMin;
        }

        /// <summary>
        /// Stores the limits and zooms the date axis, which sits at index 0.
        /// </summary>
        public void SetTimeInterval(DateTime minX, DateTime maxX)
        {
            actualAxisXMax = maxX;
            actualAxisXMin = minX;
            Zoom(plot.Axes[0], DateTimeAxis.ToDouble(minX), DateTimeAxis.ToDouble(maxX));
        }

        /// <summary>
        /// Zooms plot.Axes[1], the left axis in InitializeChart's order; the right axis is not
        /// affected.
        /// </summary>
        public void SetAmplitudeInterval(double min, double max)
        {
            actualAxisYMin = min;
            actualAxisYMax = max;
            Zoom(plot.Axes[1], min, max);
        }

        /// <summary>
        /// After the base zoom, an axis with no stored extents is set to a default span of 0 to
        /// 100.
        /// </summary>
        public override void ZoomTo(double factor)
        {
            base.ZoomTo(factor);
            if (!Y1.HasValue || !Y2.HasValue)
                Zoom(plot.Axes[Axis.Primary.ToIndex()], 0, 100);
            if (!Z1.HasValue || !Z2.HasValue)
                Zoom(plot.Axes[Axis.Secondary.ToIndex()], 0, 100);
        }

        /// <summary>
        /// Switches dashed major and minor grid lines on or off for the date axis and the left
        /// axis. The right axis at index 2 is not changed here.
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
        /// The area name appended to the document title.
        /// </summary>
        protected internal virtual string GetNameArea()
        {
            return _LineChartHandler.GetNameArea();
        }

        /// <summary>
        /// The full record span bounds the dock slider and clamps the selected dates. Subclasses
        /// can override it.
        /// </summary>
        protected virtual DateTime GetRangeStartDate()
        {
            return _LineChartHandler.GetFirstRegister();
        }
        protected virtual DateTime GetRangeEndDate()
        {
            return _LineChartHandler.GetLastRegister();
        }
        /// <summary>
        /// Returned through ImplementsDockSlider. Subclasses can return false to disable the
        /// slider.
        /// </summary>
        protected virtual bool GetWindowSliderEnabled()
        {
            return true;
        }

        public DateTime RangeStartDate
        {
            get { return GetRangeStartDate(); }
        }

        public DateTime RangeEndDate
        {
            get { return GetRangeEndDate(); }
        }

        /// <summary>
        /// The selected-range fields are validated when read, not when written.
        /// </summary>
        private DateTime _rangeStartSelectedDate;
        [Obfuscation(Feature = "renaming")]
        public DateTime RangeStartSelectedDate
        {
            get
            {
                // A stored value outside the record span is reset to the span start, not to the
                // nearest edge. A DateTime that was never set is earlier than any record, so the
                // first read returns the span start.
                if (_rangeStartSelectedDate < RangeStartDate || _rangeStartSelectedDate > RangeEndDate)
                    _rangeStartSelectedDate = RangeStartDate;
                return _rangeStartSelectedDate;
            }
            set { _rangeStartSelectedDate = value; }
        }

        /// <summary>
        /// The end works the same way but is reset to the span end.
        /// </summary>
        private DateTime _rangeEndSelectedDate;
        [Obfuscation(Feature = "renaming")]
        public DateTime RangeEndSelectedDate
        {
            get
            {
                // Example: with records from 10:00 to 11:00, a stored 11:10 reads back as 11:00.
                if (_rangeEndSelectedDate < RangeStartDate || _rangeEndSelectedDate > RangeEndDate)
                    _rangeEndSelectedDate = RangeEndDate;
                return _rangeEndSelectedDate;
            }
            set { _rangeEndSelectedDate = value; }
        }

        /// <summary>
        /// Raised only from dateAxis_AxisChanged, for the two selected-range properties.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Zooms the time axis to the span between two DateTime tick counts.
        /// </summary>
        public void ZoomAt(long startTicks, long endTicks)
        {
            SetTimeInterval(new DateTime(startTicks), new DateTime(endTicks));
        }

        /// <summary>
        /// Set by dateAxis_AxisChanged while it raises notifications. While true, further axis
        /// changes are not copied into the selected range.
        /// </summary>
        public bool UpdateDisabled { get; set; }

        public bool ImplementsDockSlider { get { return GetWindowSliderEnabled(); } }


        /// <summary>
        /// Moves the selected window to a width of registers × interval seconds, truncated to whole
        /// seconds, keeping the start when it fits. Otherwise the window is shifted back so it ends
        /// at the last record.
        /// </summary>
        public void SetRegisterWindow(int registers, float interval)
        {
            var diff = new TimeSpan(0, 0, (int)(interval * registers));
            RangeEndSelectedDate = RangeStartSelectedDate.Add(diff);
            // The end getter clamps to the record span, so a shorter measured window means the end
            // hit the limit. Example: records to 11:00, start 10:50, 20 × 60 s: the end reads back
            // as 11:00, 20 min exceeds 10 min, so the start moves to 10:40.
            if (diff > RangeEndSelectedDate - RangeStartSelectedDate)
                RangeStartSelectedDate = RangeEndSelectedDate.Subtract(diff);
            SetTimeInterval(new DateTime(RangeStartSelectedDate.Ticks), new DateTime(RangeEndSelectedDate.Ticks));
        }

        public WindowSliderDragMode DragMode
        {
            get { return WindowSliderDragMode.Draggable; }
        }

        /// <summary>
        /// The log interval of the observation as a TimeSpan.
        /// </summary>
        public TimeSpan RegisterInterval
        {
            // The whole seconds and the fraction (as milliseconds) are split out. Example: 1.5
            // gives 1 s plus 500 ms.
            get { return new TimeSpan(0, 0, 0, (int)_LineChartHandler.Observation.LogInterval, (int)((_LineChartHandler.Observation.LogInterval - (int)_LineChartHandler.Observation.LogInterval) * 1000.0f)); }
        }
        #endregion

        #region View
        /// <summary>
        /// Ribbon controls that FeedViewWithControls assigns by position. The null checks in
        /// UpdateUI and CreateChartLine allow several of them to be missing.
        /// </summary>
        DropDownButton selectorQuantities;
        DropDownButton selectorSecondaryQuantities;
        InRibbonGallery galleryQuantities;
        InRibbonGallery gallerySecondaryQuantities;
        protected DateTimePicker startDatePicker;
        protected DateTimePicker endDatePicker;
        protected AmplitudeFilter amplitudeFilter1;
        protected AmplitudeFilter amplitudeFilter2;
        ItemsControl ddbChangeColor;
        /// <summary>
        /// These toggles drive the visibility of gap, invalid-record and range shading.
        /// CreateChartLine and UpdateUI read their IsChecked state.
        /// </summary>
        SwitchToggleButton btnShowDisc;
        SwitchToggleButton btnShowInvalid;
        SwitchToggleButton btnShowRange;
        private ChartType InvalidChartTypes;


        public override void FeedViewWithControls(params object[] controls)
        {
            // The controls must arrive in this exact positional order. A control of the wrong type
            // becomes null, and amplitudeFilter1 and amplitudeFilter2 must not be null because they are used right away.
            selectorQuantities = controls[0] as DropDownButton;
            selectorSecondaryQuantities = controls[1] as DropDownButton;

            galleryQuantities = controls[2] as InRibbonGallery;
            gallerySecondaryQuantities = controls[3] as InRibbonGallery;
            startDatePicker = controls[4] as DateTimePicker;
            endDatePicker = controls[5] as DateTimePicker;
            amplitudeFilter1 = controls[6] as AmplitudeFilter;
            amplitudeFilter2 = controls[7] as AmplitudeFilter;
            ddbChangeColor = controls[8] as ItemsControl;
            btnShowDisc = controls[9] as SwitchToggleButton;
            btnShowInvalid = controls[10] as SwitchToggleButton;
            btnShowRange = controls[11] as SwitchToggleButton;

            amplitudeFilter1.InitializeFilter(this);
            amplitudeFilter2.InitializeFilter(this);
        }

        /// <summary>
        /// False until UpdateUI has run once. It decides whether the filters are reset to the full
        /// span and whether the secondary gallery is shown.
        /// </summary>
        private bool _initialized;
        /// <summary>
        /// Syncs every ribbon control with this chart. It rebuilds the axis menus and galleries,
        /// updates the filters, binds the color list, and sets and applies the three shading
        /// toggles.
        /// </summary>
        public override void UpdateUI()
        {
            // UpdateView
            PopulateAxisOptions(selectorQuantities, selectorSecondaryQuantities, galleryQuantities, gallerySecondaryQuantities);

            // EnabledLeft is null until SetAxisUnit has run, and then the primary gallery is
            // collapsed.
            PopulateSeriesOptions(galleryQuantities, Axis.Primary, EnabledLeft);
            // On the first call the secondary gallery is always collapsed, because null is passed.
            PopulateSeriesOptions(gallerySecondaryQuantities, Axis.Secondary, (_initialized) ? EnabledRight : null);
            // The first call resets the limits to the full span before filling the pickers; later
            // calls only push the current limits.
            ModifyFilters(_initialized, true);

            // The color drop-down lists ColorableElements itself, so entries added or removed
            // later by the Show methods change the same list.
            if (ddbChangeColor != null) ddbChangeColor.ItemsSource = ColorableElements;
            if (btnShowDisc != null)
            {
                btnShowDisc.IsEnabled = discAnnot.IsCreated;
                btnShowDisc.IsChecked = discAnnot.IsVisible;
            }
            if (btnShowInvalid != null)
            {
                btnShowInvalid.IsEnabled = invalidAnnot.IsCreated;
                btnShowInvalid.IsChecked = invalidAnnot.IsVisible;
            }
            // The range toggle follows the saved DisplayRanges setting only while the left axis
            // shows volts.
            if (btnShowRange != null)
            {
                if (EnabledLeft.Equals(tagquantityunits.ID_QU_VOLTS))
                {
                    btnShowRange.IsEnabled = true;
                    btnShowRange.IsChecked = Settings.Default.DisplayRanges;
                }
                else
                {
                    btnShowRange.IsEnabled = false;
                    btnShowRange.IsChecked = false;
                }
            }

            // A missing toggle is treated as unchecked, which hides that shading.
            ShowDiscontinuities(btnShowDisc != null ? btnShowDisc.IsChecked.Value : false);
            ShowInvalidRecords(btnShowInvalid != null ? btnShowInvalid.IsChecked.Value : false);
            ShowRanges(btnShowRange != null ? btnShowRange.IsChecked.Value : false);
            // Set before the filters are initialized again, so the next call takes the later-call
            // paths.
            _initialized = true;

            // Re-initialized after every refresh, with the same call FeedViewWithControls made.
            amplitudeFilter1.InitializeFilter(this);
            amplitudeFilter2.InitializeFilter(this);
        }

        /// <summary>
        /// With Selector true, the pickers receive the current time limits directly and are not
        /// null-checked. Otherwise the limits are reset first when isLineChart is true, and then
        /// written to the pickers through the null-checked path.
        /// </summary>
        private void ModifyFilters(bool Selector, bool isLineChart)
        {
            if (Selector)
            {
                if (isLineChart)
                {
                    startDatePicker.Value = actualAxisXMin;
                    endDatePicker.Value = actualAxisXMax;
                }
            }
            else
            {
                if (isLineChart)
                    Restart_Filter();
                Reloaded_Filter();
            }
        }

        /// <summary>
        /// Writes the current time limits into both date pickers, but only when both exist.
        /// </summary>
        internal void Reloaded_Filter()
        {
            if (startDatePicker != null && endDatePicker != null)
            {
                startDatePicker.Value = actualAxisXMin;
                endDatePicker.Value = actualAxisXMax;
            }
        }
        /// <summary>
        /// Resets the limits to their full values and then shows them in the pickers.
        /// </summary>
        internal void Restart_Filter()
        {
            RestartFilter();
            Reloaded_Filter();
        }

        /// <summary>
        /// Adds or removes the gap rectangles on the plot and redraws it. The group is listed in
        /// ColorableElements only while it is shown, so the color menu offers it only when visible.
        /// </summary>
        internal void ShowDiscontinuities(bool show)
        {
            // A group that was never built, for example a blob without gaps, leaves the plot
            // unchanged.
            if (!discAnnot.IsCreated || discAnnot.ColorableElement == null)
                return;

            discAnnot.IsVisible = show;
            if (show)
            {
                // The Contains checks make repeated calls with true add nothing twice.
                if (!ColorableElements.Contains(discAnnot))
                    ColorableElements.Add(discAnnot);
                foreach (RectangleAnnotation rect in discAnnot.ColorableElement as List<RectangleAnnotation>)
                    if (!plot.Annotations.Contains(rect))
                        plot.Annotations.Add(rect);
            }
            else
            {
                // Removing rectangles that are not on the plot is harmless, so hiding twice is
                // fine.
                ColorableElements.Remove(discAnnot);
                foreach (RectangleAnnotation rect in discAnnot.ColorableElement as List<RectangleAnnotation>)
                    plot.Annotations.Remove(rect);
            }
            plot.InvalidatePlot(true);
        }

        /// <summary>
        /// Same add, remove and color-menu handling as ShowDiscontinuities, applied to the
        /// invalid-record rectangles.
        /// </summary>
        internal void ShowInvalidRecords(bool show)
        {
            if (!invalidAnnot.IsCreated || invalidAnnot.ColorableElement == null)
                return;

            invalidAnnot.IsVisible = show;
            if (show)
            {
                if (!ColorableElements.Contains(invalidAnnot))
                    ColorableElements.Add(invalidAnnot);
                foreach (RectangleAnnotation rect in invalidAnnot.ColorableElement as List<RectangleAnnotation>)
                    if (!plot.Annotations.Contains(rect))
                        plot.Annotations.Add(rect);
            }
            else
            {
                ColorableElements.Remove(invalidAnnot);
                foreach (RectangleAnnotation rect in invalidAnnot.ColorableElement as List<RectangleAnnotation>)
                    plot.Annotations.Remove(rect);
            }
            plot.InvalidatePlot(true);
        }

        /// <summary>
        /// Markers are only set when a series is created, so every series is removed and created
        /// again with the new flag on its original axis and with the zoom kept.
        /// </summary>
        internal void ShowSamples(bool show)
        {
            PlotSamples = show;
            // The titles and axis keys are copied to a list first, because the loop body removes
            // series from and adds series to plot.Series.
            foreach (var (headerName, axis) in (plot.Series.Cast<LineSeries>().Select( x => (x.Title, x.YAxisKey)).ToList()))
            {
                RemoveSeries(headerName);
                CreateChartLine(headerName, axis.GetAxisFromKey(), resetZoom: false);
            }
        }

        /// <summary>
        /// Adds or removes the five range bands and the nominal-voltage line, then redraws the
        /// plot. Nothing happens until CreateRegions has built the list.
        /// </summary>
        internal void ShowRanges(bool show)
        {
            if (rangesList == null) { return; }

            // Only the visibility flag of rangeAnnot changes here. The rectangles themselves come
            // from rangesList.
            rangeAnnot.IsVisible = show;
            List<RectangleAnnotation> rangeAnnotations = rangesList;
            if (show)
            {
                // The nominal line and the legend title are added together, only when the line is
                // not already on the plot.
                if (!plot.Annotations.Contains(nominalV))
                {
                    plot.Annotations.Add(nominalV);
                    Model.LegendTitle = $"--- {Utils.StringLocalizavel("GRAFICO_ValorNominal")}";
                    Model.LegendTitleFontWeight = 1;
                }
                // The Contains check prevents duplicate bands when ShowRanges(true) is called
                // repeatedly, for example from each CreateChartLine.
                foreach (RectangleAnnotation rect in rangeAnnotations)
                    if (!plot.Annotations.Contains(rect))
                        plot.Annotations.Add(rect);
            }
            else
            {
                // Hiding removes the bands, the nominal line and the legend title; removing items
                // that are absent does nothing.
                foreach (RectangleAnnotation rect in rangeAnnotations)
                    plot.Annotations.Remove(rect);
                plot.Annotations.Remove(nominalV);
                Model.LegendTitle = "";
            }
            plot.InvalidatePlot(true);
        }

        #endregion

    }
}
