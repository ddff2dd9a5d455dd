/*
 * Shows one or more data series as a histogram in an OxyPlot PlotModel and drives the ribbon
 * controls that choose which series are drawn. HistogramChartLogic holds the data, the bins
 * (categories), the nominal value and the region limits, and the view reads all of these from it.
 * Axis 0 is a category axis with one entry per bin and axis 1 is the count axis; methods that
 * change bins replace axis 0 and re-add the series that were shown before. FeedViewWithControls
 * must run before UpdateUI or PopulateSeriesOptions, because those use the ribbon controls it
 * stores. UpdateUI fills the quantity-unit dropdown first, then the gallery of series toggles;
 * checking a toggle adds a ColumnSeries and unchecking it removes the series.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media.Imaging;
using AvalonDock;
using Fluent;
using OxyPlot;
using OxyPlot.Annotations;
using OxyPlot.Axes;
using OxyPlot.Series;
using DorroVik.Controls;
using DorroVik.Data;
using DorroVik.Log;
using DorroVik.Log.Quantities;
using DorroVik.Properties;
using DorroVik.StatusServices;
using MenuItem = Fluent.MenuItem;
using ToggleButton = System.Windows.Controls.Primitives.ToggleButton;


namespace DorroVik.DataView.Charts
{
    using Header = DorroVik.Log.Header;

    public class HistogramChartView : ChartView
    {
        /// <summary>
        /// Source of data, bins, nominal value and region limits; every public property below reads
        /// straight from it.
        /// </summary>
        private HistogramChartLogic _chartHandler;
        /// <summary>
        /// Lets only the first Loaded event of the docked document focus it.
        /// </summary>
        private bool _notLoaded = true;
        /// <summary>
        /// Becomes true once the first eligible unit has been checked; later repopulations restore
        /// SelectedHeaderType instead of picking the first item.
        /// </summary>
        private bool GalleryAxisInitialized = false;
        /// <summary>
        /// Header type the gallery was last filled for. It starts null, so the first fill always
        /// auto-checks a series; after that, the first series is auto-checked only when the unit
        /// changes.
        /// </summary>
        private tagquantityunits? seletedHeaderType;
        /// <summary>
        /// Unit currently checked in the dropdown. PopulateSeriesOptions uses it when it gets no
        /// explicit type, so PopulateAxisOptions should have set it first.
        /// </summary>
        private tagquantityunits SelectedHeaderType;
        /// <summary>
        /// Character count of the longest bin label, used to push the horizontal title clear of the
        /// rotated labels.
        /// </summary>
        public int biggestcategorylength = 0;
        /// <summary>
        /// Vertical marker line. Its X is overwritten with the middle category index each time
        /// regions are shown, so the initial X only applies until then.
        /// </summary>
        private LineAnnotation nominalV = new LineAnnotation
        {
            Color = OxyColors.Black,
            Type = LineAnnotationType.Vertical,
            X = Aneel.Default.NominalVoltage,
            Layer = AnnotationLayer.BelowSeries
        };
        /// <summary>
        /// Unit text taken from the brackets of the most recently added series label and appended
        /// to the horizontal axis title.
        /// </summary>
        public string Unit;
        /// <summary>
        /// Ribbon controls supplied by FeedViewWithControls; they stay null until it is called.
        /// </summary>
        private DropDownButton selectorPDE;
        private InRibbonGallery galleryPDE;
        /// <summary>
        /// Callback invoked at the end of UpdateUI with this view.
        /// </summary>
        private Action<ChartView> updateUIHandler;
        private SwitchToggleButton showRanges;
        private RibbonGroupBox rangesGroupBox;

        public double ChartRangeStep
        {
            get { return _chartHandler.ChartRangeStep; }
        }

        public double ChartRange
        {
            get { return _chartHandler.ChartRange; }
        }

        /// <summary>
        /// Region limits are exposed as text in the current culture's default format, the same form
        /// the string overload of ApplyNewRegions parses back.
        /// </summary>
        public string HistogramNominalValue
        {
            get { return _chartHandler.HistogramNominalValue.ToString(); }
        }

        public string HistogramAdequateMinimum
        {
            get { return _chartHandler.HistogramAdequateMinimum.ToString(); }
        }

        public string HistogramAdequateMaximum
        {
            get { return _chartHandler.HistogramAdequateMaximum.ToString(); }
        }

        public string HistogramPrecariousMinimum
        {
            get { return _chartHandler.HistogramPrecariousMinimum.ToString(); }
        }

        public string HistogramPrecariousMaximum
        {
            get { return _chartHandler.HistogramPrecariousMaximum.ToString(); }
        }

        public bool AreHistogramRegionsShown
        {
            get { return _chartHandler.AreHistogramRegionsShown; }
        }

        /// <summary>
        /// When attachToAvalon is false, no DocumentContent is created, so the Loaded, Closed and
        /// activation handlers are never wired.
        /// </summary>
        public HistogramChartView(Dictionary<Header, IEnumerable<double>> data, HistogramType type = HistogramType.Occurrences, HistogramHorizontalAxis? category = null, bool perUnit = false, bool attachToAvalon = true)
        {
            _chartHandler = new HistogramChartLogic(data);
            _chartHandler.IsPerUnit = perUnit;
            _chartHandler.Type = type;

            InitializeChart(category);

            if (attachToAvalon)
            {
                InitializeDocumentContent(Utils.StringLocalizavel("BUTTON_CriarHistogramaTensao"));
            }
        }

        /// <summary>
        /// Same setup as the dictionary overload, but the logic is built from a SuperBlob; the
        /// document title then includes the area name if the logic exposes a DataSource.
        /// </summary>
        public HistogramChartView(SuperBlob blob, HistogramType type = HistogramType.Occurrences, HistogramHorizontalAxis? category = null, bool perUnit = false, bool attachToAvalon = true)
        {
            _chartHandler = new HistogramChartLogic(blob);
            _chartHandler.IsPerUnit = perUnit;
            _chartHandler.Type = type;

            InitializeChart(category);

            if (attachToAvalon)
            {
                InitializeDocumentContent(Utils.StringLocalizavel("BUTTON_CriarHistogramaTensao"));
            }
        }

        /// <summary>
        /// Builds the plot with the category axis at index 0 and the count axis at index 1. SetGrid
        /// and every axis replacement below rely on this order.
        /// </summary>
        private void InitializeChart(HistogramHorizontalAxis? category = null)
        {
            // NaN margins let OxyPlot size the plot margins itself.
            plot = new PlotModel() 
            {
                PlotMargins = new OxyThickness(double.NaN)
            };

            // Any HistogramType other than Occurrences or Samples leaves the count axis untitled.
            string VerticalTitle = 
                this._chartHandler.Type == HistogramType.Occurrences 
                ? Utils.StringLocalizavel("GRAFICO_NumeroDeOcorrencias")
                : this._chartHandler.Type == HistogramType.Samples 
                    ? Utils.StringLocalizavel("REPORT_QtdSamples") : null;

            // An explicit category wins; otherwise the stored HistogramAxisPreference setting is
            // cast to the enum.
            _chartHandler.EvaluateCategories(category.GetValueOrDefault((HistogramHorizontalAxis)Settings.Default.HistogramAxisPreference));

            //Horizontal Axis
            plot.Axes.Add(new CategoryAxis()
            {
                ItemsSource = _chartHandler.Categories,
                LabelField = "Label",
                IsZoomEnabled = false,
                IsPanEnabled = false,
                FontSize = 11,
                Angle = -90,
                ClipTitle = false
            });
            this.biggestcategorylength = get_biggest_category_length(_chartHandler.Categories);
            string HorizontalTitle = _chartHandler.ChartTitle;
            this.plot.Axes[0].Title = getTitleFromCategory(_chartHandler.Category.ToString());
            // Labels are rotated -90°, so the title offset grows with the longest label. Half its
            // length (integer division) times the font size: a 7-character label gives 7/2 = 3,
            // and 3 × 11 = 33.
            this.plot.Axes[0].AxisTitleDistance = (this.biggestcategorylength / 2) * this.plot.Axes[0].FontSize;

            //Vertical Axis
            plot.Axes.Add(new LinearAxis() // Axis for Occurrences
            {
                Position = AxisPosition.Left,
                MinimumPadding = 0,
                AbsoluteMinimum = 0,
                Title = VerticalTitle
            });
        }

        /// <summary>
        /// Maps the name of a category enum value to a localized unit title; any name other than
        /// the three listed yields an empty title.
        /// </summary>
        private string getTitleFromCategory(string p)
        {
            string title = "";
            switch (p)
            {
                case "PerUnit":
                    title = Utils.StringLocalizavel("UNIDADE_PerUnit");
                    break;

                case "Percentage":
                    title = Utils.StringLocalizavel("UNIDADE_PerCent");
                    break;

                case "QuantityUnit":
                    title = Utils.StringLocalizavel("UNIDADE_QuantityUnit");
                    break;

                default:
                    title = "";
                    break;
            }
            return title;
        }

        /// <summary>
        /// Returns 0 for an empty list.
        /// </summary>
        private int get_biggest_category_length(List<HistogramCategory> list)
        {
            int biggest = 0;
            foreach (HistogramCategory category in list)
            {
                if(category.Label.Length > biggest)
                {
                    biggest = category.Label.Length;
                }
            }
            return biggest;
        }

        /// <summary>
        /// DataContext starts as false and serves as a loaded flag that DocumentContent_Loaded sets
        /// to true.
        /// </summary>
        protected void InitializeDocumentContent(string title)
        {
            DocumentContent = new DocumentContent()
            {
                DataContext = false
            };

            DocumentContent.Icon = new BitmapImage(new Uri("../../../img/Dados/16_chart_bar.png", UriKind.RelativeOrAbsolute));

            if (_chartHandler.DataSource != null) 
            {
                DocumentContent.Title = string.Format("{0} {1}", title, _chartHandler.DataSource.AreaName);
            }
            else 
            {
                DocumentContent.Title = title;
            }

            DocumentContent.Content = this;

            DocumentContent.IsCloseable = true;

            DocumentContent.Loaded += new RoutedEventHandler(DocumentContent_Loaded);
            DocumentContent.Closed += new EventHandler(DocumentContent_Closed);

            // Activation changes are forwarded as OnSelect or OnDeselect, with this view as the
            // sender.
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
        /// Later Loaded events do nothing because _notLoaded stays false after the first one.
        /// </summary>
        protected virtual void DocumentContent_Loaded(object sender, RoutedEventArgs e)
        {
            DocumentContent document = sender as DocumentContent;

            if (_notLoaded)
            {
                document.Focus();
                _notLoaded = false;

                // A null DataContext counts as false here.
                if (!(bool)(document.DataContext ?? false))
                {
                    document.DataContext = true;
                }
            }
        }

        protected void DocumentContent_Closed(object sender, EventArgs e)
        {
            OnClose(this, e);
        }

        public override SuperBlob GetDataSource()
        {
            return _chartHandler.DataSource;
        }

        /// <summary>
        /// Collects the distinct quantity units of the current observation's headers and offers
        /// only volts, hertz and per-unit. selector.Tag holds the checked MenuItem, so the items
        /// act as a single-choice group. Requires a non-null DataSource.
        /// </summary>
        internal void PopulateAxisOptions(DropDownButton selector, InRibbonGallery gallery)
        {
            var Available = _chartHandler.DataSource.GetCurrentObservation().Headers
                                        .Select(x => x.QuantityUnit)
                                        .Distinct()
                                        .Where(x => x != tagquantityunits.ID_QU_NONE)
                                        .Where(x => x != tagquantityunits.ID_QU_SECONDS)
                                        .Where(x => x != tagquantityunits.ID_QU_TIMESTAMP)
                                        .ToList();
            selector.Items.Clear();


            foreach (var item in Available)
            {
                var value = ChartView.GetHeaderUnit(item);
                                
                // Units other than the three listed are skipped, so they never get a menu item.
                switch(item)
                {
                    case tagquantityunits.ID_QU_VOLTS:
                    case tagquantityunits.ID_QU_HERTZ:
                    case tagquantityunits.ID_QU_PERUNIT:
                        break;
                    default:
                        continue;
                }
                MenuItem itemPrimary = new MenuItem
                {
                    Header = value,
                    Tag = item,
                    IsCheckable = true,
                };
                // Clicking a different unit removes every series and refills the gallery for that
                // unit. Clicking the unit that is already checked only re-checks it and keeps the
                // chart.
                itemPrimary.Click += (src, ev) =>
                {
                    var menu = src as MenuItem;

                    if (selector.Tag != null)
                    {
                        // Uncheck the previously selected item
                        (selector.Tag as MenuItem).IsChecked = false;
                    }
                    if (selector.Tag != menu) // Clear chart if a new quantity unit is selected
                    {
                        ClearChart();
                        PopulateSeriesOptions(gallery, (tagquantityunits)itemPrimary.Tag);
                    }
                    SelectedHeaderType = (tagquantityunits)itemPrimary.Tag;
                        selector.Tag = src;
                    menu.IsChecked = true;
                };
                selector.Items.Add(itemPrimary);

                // On the first population the first eligible unit is checked. Later populations
                // re-check the item whose unit equals SelectedHeaderType, so the choice survives a
                // refresh.
                if (!GalleryAxisInitialized)
                {
                    itemPrimary.IsChecked = true;
                    SelectedHeaderType = (tagquantityunits)itemPrimary.Tag;
                    selector.Tag = itemPrimary;
                    GalleryAxisInitialized = true;
                }
                else
                {
                    if ((tagquantityunits)itemPrimary.Tag == SelectedHeaderType)
                    {
                        itemPrimary.IsChecked = true;
                        selector.Tag = itemPrimary;
                    }
                }
            }
        }

        /// <summary>
        /// Only the count axis gridlines are switched here before the base class applies its own
        /// handling.
        /// </summary>
        public override void SetGrid(bool enabled)
        {
            if (enabled)
            {
                this.Model.Axes[1].MajorGridlineStyle = LineStyle.Dash;
                this.Model.Axes[1].MinorGridlineStyle = LineStyle.Dash;
            }

            else
            {
                this.Model.Axes[1].MajorGridlineStyle = LineStyle.None;
                this.Model.Axes[1].MinorGridlineStyle = LineStyle.None;
            }

            base.SetGrid(enabled);
        }

        internal void ClearChart()
        {
            // Titles are copied into an array first, because RemoveSeries changes plot.Series
            // while the loop runs.
            foreach (var serie in plot.Series.Select(x=>x.Title).ToArray())
            {
                RemoveSeries(serie);
            }
        }

        /// <summary>
        /// Removes the first series whose title matches. An unknown title removes nothing, but
        /// Model is still detached and reassigned.
        /// </summary>
        internal void RemoveSeries(string Label)
        {
            Model = null;

            Series serieHandler = null;

            serieHandler = plot.Series.Where(o => o.Title == Label).FirstOrDefault();
            if (serieHandler != null)
            {
                plot.Series.Remove(serieHandler);
            }

            Model = plot;
        }

        /// <summary>
        /// Sets the nominal value and the range controls for the header type, then rebuilds the
        /// gallery with one toggle per series of that type. Uses showRanges and rangesGroupBox, so
        /// FeedViewWithControls must have run.
        /// </summary>
        internal void PopulateSeriesOptions(InRibbonGallery gallery, tagquantityunits? HeaderType = null)
        {
            if (!HeaderType.HasValue) HeaderType = this.SelectedHeaderType;
            var available = _chartHandler.AllHeaders(HeaderType.Value).Select(x => x.Label).ToList();

            // Ranges only apply to volts. Any other type disables and unchecks the switch and
            // hides the group. Hertz also sets the nominal value; per-unit leaves it as it was.
            if (HeaderType.Value != tagquantityunits.ID_QU_VOLTS)
            {
                showRanges.IsEnabled = false;
                showRanges.IsChecked = false;
                rangesGroupBox.Visibility = Visibility.Collapsed;
                if (HeaderType.Value == tagquantityunits.ID_QU_HERTZ)
                {
                    // Defaults to 60 Hz when the product header has no data; any stored value
                    // other than _60Hertz gives 50.
                    var NominalFrequency = Quantities.NominalFrequency._60Hertz;
                    if (_chartHandler.DataSource.GetProductAreaHeader(ProductHeaderType.NominalFreq).Data != null) 
                    {
                        NominalFrequency = (Quantities.NominalFrequency)_chartHandler.DataSource.GetProductAreaHeader(ProductHeaderType.NominalFreq).Data;
                    }
                    _chartHandler.SetNominalValue(NominalFrequency == Quantities.NominalFrequency._60Hertz ? 60 : 50);
                }
            }
            else
            {
                showRanges.IsEnabled = true;
                rangesGroupBox.Visibility = Visibility.Visible;
                // The configured nominal voltage is used unless the DisturbanceUdin product header
                // carries data, which is then cast to int.
                var NominalVoltage = Aneel.Default.NominalVoltage;

                if (_chartHandler.DataSource.GetProductAreaHeader(ProductHeaderType.DisturbanceUdin)?.Data != null)
                {
                    NominalVoltage = (int)_chartHandler.DataSource.GetProductAreaHeader(ProductHeaderType.DisturbanceUdin).Data;
                }

                _chartHandler.SetNominalValue(NominalVoltage);
            }

            gallery.Items.Clear();
            gallery.ItemHeight = 22;
            // Item width is computed from all labels so every toggle gets the same size.
            gallery.ItemWidth = PFChartLogic.ResizeButtons(available);
            gallery.Visibility = Visibility.Visible;

            foreach (var item in available)
            {
                var toggle = LineChartView.CreateToggleButtonFromHeader(item, tagquantityunits.ID_QU_NONE, item);
                // The toggle carries its HistogramSeries, which the Checked and Unchecked handlers
                // use.
                toggle.Tag = _chartHandler.Data.First(x => x.Label == item);

                // Restores the previous histogram series in the new chart
                if (this.ContainSeries(item))
                {
                    toggle.IsChecked = true;
                }
                toggle.Unchecked += (src, ev) =>
                {
                    var button = src as ToggleButton;
                    this.RemoveSeries((button.Tag as HistogramSeries).Label);
                };
                toggle.Checked += (src, ev) =>
                {
                    var button = src as ToggleButton;
                    this.CreateHistogramChart(button.Tag as HistogramSeries);
                };

                var style = Application.Current.Resources["GalleryItemChartLineStyle"] as Style;
                
                GalleryItem itemGallery = new GalleryItem
                {
                    Style = style,
                    Content = toggle
                };
                
                gallery.Items.Add(itemGallery);

                // Only when the unit differs from the last fill is the first toggle checked, which
                // fires Checked and draws that series. seletedHeaderType is updated inside the
                // loop, so the comparison fails after the first item. With no items it is not
                // updated at all.
                if (seletedHeaderType != HeaderType && item == available[0])
                {
                    toggle.IsChecked = true;
                }
                seletedHeaderType = HeaderType;
            }

            // An empty gallery is disabled.
            gallery.IsEnabled = gallery.Items.Count > 0;
        }


        internal bool ContainSeries(string SeriesName)
        {
            return this.plot.Series.Where(x => x.Title == SeriesName).Count() > 0;
        }

        /// <summary>
        /// Adds a column series bound to the logic's data for the series Name, titled with its
        /// Label, and updates the horizontal title with the series unit.
        /// </summary>
        internal void CreateHistogramChart(HistogramSeries SeriesData)
        {
            Model = null;

            var serieHandler = new ColumnSeries()
            {
                Title = SeriesData.Label,
                ItemsSource = _chartHandler.GetData(SeriesData.Name),
                ValueField = "Value",
                ColumnWidth = 0.8,
                FillColor = SeriesData.Color
            };

            // Requires the label's last space-separated word to hold a bracketed unit: for "Va
            // [V]" the last word "[V]" splits into "", "V", "", giving "V".
            Unit = SeriesData.Label.Split(' ').Last().Split('[',']')[1];
            // The leading line break adds extra space between the rotated labels and the title.
            this.plot.Axes[0].Title = "\n" + getTitleFromCategory(_chartHandler.Category.ToString()) + " [" + Unit + "]";

            // A label already on the plot is not added again, but the axis title and Unit are
            // still updated from it.
            if (ContainSeries(SeriesData.Label) == false)
            {
                plot.Series.Add(serieHandler);
                Model = plot;
                SubtitlePositioning();
            }
            else
            {
                Model = plot;
            }
        }

        /// <summary>
        /// Places the legend outside the plot area at the top right.
        /// </summary>
        protected void SubtitlePositioning()
        {
            this.Model.LegendPlacement = LegendPlacement.Outside;
            this.Model.LegendPosition = LegendPosition.RightTop;
        } 

        /// <summary>
        /// The bins change with new limits, so series are recorded by title, removed, the axis is
        /// rebuilt on the new categories and the series are re-added. Re-adding sets the unit title
        /// again, and the title offset uses the current biggestcategorylength.
        /// </summary>
        internal void ApplyNewXAxisLimits(double HistogramChartRange, double HistogramChartRangeStep)
        {
            var previousSeries = plot.Series.Select(x => x.Title).ToList();

            this.ClearChart();
            _chartHandler.SetNewLimits(HistogramChartRange, HistogramChartRangeStep);

            this.plot.Axes[0] = new CategoryAxis()
            {
                ItemsSource = _chartHandler.Categories,
                LabelField = "Label",
                IsZoomEnabled = false,
                IsPanEnabled = false,
                FontSize = 11,
                Angle = -90,
                ClipTitle = false
            };

            this.plot.Axes[0].Title = getTitleFromCategory(_chartHandler.Category.ToString());
            foreach (var serieName in previousSeries)
            {
                CreateHistogramChart(_chartHandler.Data.First(x => x.Label == serieName));
            }
            this.plot.Axes[0].AxisTitleDistance = (this.biggestcategorylength /2) * this.plot.Axes[0].FontSize;
            AutoFit();
        }

        /// <summary>
        /// MaxElements is set before any series is built, so GetData runs with the new value.
        /// Series are looked up by Name here, not by Label.
        /// </summary>
        internal void CreateHistogramChart(IEnumerable<string> names, int value = -1)
        {
            SetChunkRecords(value);

            foreach (var name in names)
            {
                CreateHistogramChart(_chartHandler.Data.First(x => x.Name == name));
            }
            AutoFit();
        }

        /// <summary>
        /// Stores the new limits, rebuilds the axis and re-adds the previous series, then redraws
        /// the region bands so they match the new categories.
        /// </summary>
        internal void ApplyNewRegions(double nominal, double adqMin, double adqMax, double precMin, double precMax, bool showRegions)
        {
            _chartHandler.SetNewRegions(nominal, adqMin, adqMax, precMin, precMax);
            var previousSeries = plot.Series.Select(x=>x.Title).ToList();
            this.ClearChart();
            this.plot.Axes[0] = new CategoryAxis()
            {
                ItemsSource = _chartHandler.Categories,
                LabelField = "Label",
                IsZoomEnabled = false,
                IsPanEnabled = false,
                FontSize = 11,
                Angle = -90,
                ClipTitle = false
            };

            this.plot.Axes[0].Title = getTitleFromCategory(_chartHandler.Category.ToString());
            foreach (var serieName in previousSeries)
            {
                CreateHistogramChart(_chartHandler.Data.First(x => x.Label == serieName));
            }
            this.ModifyRegionsVisibility(showRegions);
            AutoFit();
            // Clears the status bar, including a warning left by an earlier rejected input.
            Utils.ClearStatus();
        }

        /// <summary>
        /// Parses with the current culture and requires precMin ≤ adqMin ≤ nominal ≤ adqMax ≤
        /// precMax, with equal values allowed. For example 10, 20, 30, 40, 50 is accepted, but an
        /// adequate minimum of 35 with a nominal of 30 is rejected. On rejection a warning is
        /// posted and the chart is left unchanged.
        /// </summary>
        internal void ApplyNewRegions(string nominal, string adqMin, string adqMax, string precMin, string precMax, bool showRegions)
        {
            double nom, adqMi, adqMa, preMi, preMa;
            if (double.TryParse(nominal, out nom) 
                && double.TryParse(adqMin, out adqMi) 
                && double.TryParse(adqMax, out adqMa)
                && double.TryParse(precMin, out preMi)
                && double.TryParse(precMax, out preMa)
                && preMi <= adqMi
                && adqMi <= nom
                && nom <= adqMa 
                && adqMa <= preMa)
            {
                ApplyNewRegions(nom, adqMi, adqMa, preMi, preMa, showRegions);
            }
            else
            {
                StatusHandler.Default.Status = new WarningStatus { Title = "GRAFICO_ValoresInvalidosFaixas", Description = "GRAFICO_ValoresInvalidosFaixas_Desc" };
                return;
            }
        }

        /// <summary>
        /// Maps a value range onto category-index coordinates, because the x axis places category i
        /// at i. It takes the span between the smallest finite bin minimum and the largest finite
        /// bin maximum and scales it evenly over Count categories, minus 0.5 to reach bin edges.
        /// Example: span 0–100, 10 bins, min 20 gives 0.2 × 10 − 0.5 = 1.5, the edge between bins 1
        /// and 2. Infinite limits map to the outer edges −0.5 and Count − 0.5.
        /// </summary>
        private void CreateRegion(OxyColor oxyColor, double min, double max)
        {
            var minCat = _chartHandler.Categories.Where(x => !double.IsNegativeInfinity(x.Min)).Min(x => x.Min);
            var maxCat = _chartHandler.Categories.Where(x => !double.IsPositiveInfinity(x.Max)).Max(x => x.Max);
            var categoryCount = _chartHandler.Categories.Count;
            var minExtended = double.IsNegativeInfinity(min) ? -.5 : ((min - minCat) / (maxCat - minCat)) * (categoryCount) - .5; ;
            var max2Extended = double.IsPositiveInfinity(max) ? _chartHandler.Categories.Count - 0.5 : ((max - minCat) / (maxCat - minCat)) * (categoryCount) - .5;
            // Alpha 150 keeps the band translucent, and the BelowSeries layer draws it under the
            // columns.
            plot.Annotations.Add(new RectangleAnnotation
                                                {
                                                    Fill = OxyColor.FromArgb(150, oxyColor.R, oxyColor.G, oxyColor.B),
                                                    MinimumX = minExtended,
                                                    MaximumX = max2Extended,
                                                    Layer = AnnotationLayer.BelowSeries
                                                });
        }

        /// <summary>
        /// The i-th color goes to the i-th series; series beyond the supplied colors keep their
        /// fill. The cast holds for series added by this class, which are all ColumnSeries.
        /// </summary>
        internal void UpdateColors(IEnumerable<OxyColor> colors)
        {
            if (Model != null)
            {
                for (int i = 0; i < Model.Series.Count; i++)
                {
                    if (colors.Count() > i)
                    {
                        (Model.Series[i] as ColumnSeries).FillColor = colors.ElementAt(i);
                    }
                }
            }
        }

        /// <summary>
        /// Stores the flag in the logic and removes every annotation. When shown, it adds five
        /// bands from −∞ to +∞ (outer, precarious, adequate, precarious, outer) and the nominal
        /// marker.
        /// </summary>
        internal void ModifyRegionsVisibility(bool areRegionsVisible)
        {
            this.Model = null;
            _chartHandler.SetHistogramRegionsShown(areRegionsVisible);
            plot.Annotations.Clear();
            if (areRegionsVisible == true)
            {
                CreateRegion(OxyColors.DarkSalmon, double.NegativeInfinity, _chartHandler.HistogramPrecariousMinimum);
                CreateRegion(OxyColors.PaleGoldenrod, _chartHandler.HistogramPrecariousMinimum, _chartHandler.HistogramAdequateMinimum);
                CreateRegion(OxyColors.PaleGreen, _chartHandler.HistogramAdequateMinimum, _chartHandler.HistogramAdequateMaximum);
                CreateRegion(OxyColors.PaleGoldenrod, _chartHandler.HistogramAdequateMaximum, _chartHandler.HistogramPrecariousMaximum);
                CreateRegion(OxyColors.DarkSalmon, _chartHandler.HistogramPrecariousMaximum, double.PositiveInfinity);

                // The marker goes at the middle category index using integer division, e.g. 11
                // categories gives 5, not at the nominal value itself.
                nominalV.X = _chartHandler.Categories.Count / 2;
                plot.Annotations.Add(nominalV);
                // The dashes in the legend title stand for the nominal marker line.
                plot.LegendTitle = "--- " + Utils.StringLocalizavel("GRAFICO_ValorNominal");
                plot.LegendTitleFontWeight = 1;
            } else
            {
                plot.LegendTitle = "";
            }

            this.Model = plot;
        }

        /// <summary>
        /// The array order is fixed: dropdown, gallery, UI callback, range switch, group box. An
        /// element of the wrong type is stored as null.
        /// </summary>
        public override void FeedViewWithControls(params object[] controls)
        {
            selectorPDE = controls[0] as DropDownButton;
            galleryPDE = controls[1] as InRibbonGallery;
            updateUIHandler = controls[2] as Action<ChartView>;
            showRanges = controls[3] as SwitchToggleButton;
            rangesGroupBox = controls[4] as RibbonGroupBox;
        }

        /// <summary>
        /// The axis options come first because they set SelectedHeaderType, which
        /// PopulateSeriesOptions uses as its default.
        /// </summary>
        public override void UpdateUI()
        {
            this.PopulateAxisOptions(selectorPDE, galleryPDE);
            this.PopulateSeriesOptions(galleryPDE);
            updateUIHandler.Invoke(this);
        }

        /// <summary>
        /// Stores p as the logic's MaxElements; CreateHistogramChart passes −1 when no value is
        /// given.
        /// </summary>
        internal void SetChunkRecords(int p)
        {
            _chartHandler.MaxElements = p;
        }

        /// <summary>
        /// Re-evaluates the bins for the new axis kind and rebuilds axis 0 and its title offset.
        /// The title uses Unit from the last added series, so before any series is added it ends in
        /// " []".
        /// </summary>
        internal void ChangeHorizontalAxis(HistogramHorizontalAxis category)
        {
            _chartHandler.EvaluateCategories(category);

            this.plot.Axes[0] = new CategoryAxis()
            {
                ItemsSource = _chartHandler.Categories,
                LabelField = "Label",
                IsZoomEnabled = false,
                IsPanEnabled = false,
                FontSize = 11,
                Angle = -90,
                ClipTitle = false
            };

            this.biggestcategorylength = get_biggest_category_length(_chartHandler.Categories);
            this.plot.Axes[0].Title = getTitleFromCategory(_chartHandler.Category.ToString()) + " [" + this.Unit + "]";
            this.plot.Axes[0].AxisTitleDistance = (this.biggestcategorylength / 2) * this.plot.Axes[0].FontSize;

            AutoFit();
        }
    }
}
