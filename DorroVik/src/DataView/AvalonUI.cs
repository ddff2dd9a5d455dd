/*
 * Hosts the datalogger views in a WPF grid whose top row holds an AvalonDock DockingManager and
 * whose bottom row, capped at 20 pixels, holds a time-range slider bar. InsertDock registers each
 * view under its SuperBlob, so a data source is cleared only when its last open view closes. Each
 * change of active document sets CurrentContent, and a binding turns that value into the slider
 * bar's visibility. RefreshSlider binds the slider's selected range two-way to the active chart's
 * selected dates, and range changes on the slider zoom that chart. The static factory methods
 * build views without docking them.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows;
using DorroVik.Data;
using AvalonDock;
using DorroVik.Log;
using DorroVik.DataView.Tables;
using DorroVik.DataView.Reports;
using DorroVik.DataView.Charts;
using System.Data;
using System.Runtime.CompilerServices;
using System.Windows.Data;
using DorroVik.DataView.Charts.Waveform;
using DorroVik.Properties;
using EquipmentCore;

namespace DorroVik.DataView
{
    /// <summary>
    /// Esta classe interage com o avalonDock. Todas as janelas de datalogger aparecem aqui.
    /// </summary>
    public class AvalonUI : Grid, INotifyPropertyChanged
    {
        /// <summary>
        /// Holds the Content of the active document, or null when no document is active.
        /// </summary>
        private object _currentContent;

        [Obfuscation(Feature = "renaming")]
        public object CurrentContent
        {
            get { return _currentContent; }
            // Raises PropertyChanged on every assignment, even when the value is unchanged, so the
            // slider bar's visibility binding is re-evaluated each time.
            set
            {
                _currentContent = value; 
                if(PropertyChanged != null)
                    PropertyChanged.Invoke(this, new PropertyChangedEventArgs("CurrentContent"));
            }
        }

        public DisposeDockDelegate DisposeDock;

        /// <summary>
        /// Once SliderGridInitialize has run, this field and gridSlider point to the same Grid. The
        /// binding drives its Visibility, while RefreshSlider overrides that value with
        /// SetCurrentValue.
        /// </summary>
        private Grid gdSlider;
        private DockingManager Dock = null;
        private WindowSlider ws;
        private Grid gridSlider;

        /// <summary>
        /// The chart that the slider is currently bound to. RefreshSlider compares against it so
        /// the bindings are rebuilt only when a different chart becomes active, and clears it when
        /// the active content has no slider.
        /// </summary>
        private IDockPaneWithSlider lastDockWithSlider;

        /// <summary>
        /// Groups every open view that shows the same SuperBlob, so the blob is cleared only after
        /// the group's last view closes.
        /// </summary>
        private class AvalonDataSourceInstance
        {
            internal SuperBlob SuperBlob;
            internal List<IAvalonView> AvalonViews;

            internal AvalonDataSourceInstance()
            {
                AvalonViews = new List<IAvalonView>();
            }
        }

        /// <summary>
        /// Holds one entry per SuperBlob as compared with ==, including a null blob. view_Closed
        /// removes an entry when its view list becomes empty.
        /// </summary>
        private List<AvalonDataSourceInstance> ActiveDataSources = new List<AvalonDataSourceInstance>();

        /// <summary>
        /// The language is set before the DockingManager is created, and InitializeLayout runs last
        /// because it adds the already configured Dock to the grid.
        /// </summary>
        public AvalonUI()
        {
            AvalonDockDictionary.SetLanguage(Settings.Default.Idioma);
            Dock = new DockingManager();
            Dock.Content = new DocumentPane(); //necessário pra manter sempre aberto.
            // Keeps CurrentContent in step with the active document, which in turn drives the
            // slider bar's visibility.
            Dock.ActiveDocumentChanged += Dock_ActiveDocumentChanged;
            ThemeFactory.ChangeTheme(new Uri("/AvalonDock.Themes;component/themes/dev2010.xaml", UriKind.RelativeOrAbsolute));
            this.InitializeLayout();
        }

        private void Dock_ActiveDocumentChanged(object sender, EventArgs e)
        {
            DockingManager dockingManager = sender as DockingManager;
            if (dockingManager != null)
            {
                if (dockingManager.ActiveDocument == null)
                {
                    // A null CurrentContent makes SliderClassVisibilityConverter return Collapsed,
                    // which hides the slider bar.
                    CurrentContent = null;
                    Console.WriteLine(" active document is null");
                }
                else
                {
                    CurrentContent = dockingManager.ActiveDocument.Content;
                    Console.WriteLine(" active document is {0}",dockingManager.ActiveDocument.Title);
                }
            }
        }

        private void InitializeLayout()
        {
            this.Background = new SolidColorBrush(Color.FromRgb(235, 237, 240));
            RowDefinition rowDef0 = new RowDefinition();

            // The second row sizes to its content, because a default GridLength is Auto, and
            // MaxHeight stops it from growing past 20 pixels. The first row keeps its default star
            // height and fills the rest of the space.
            RowDefinition rowDef1 = new RowDefinition();
            rowDef1.MaxHeight = 20;
            rowDef1.Height = new GridLength();

            RowDefinitions.Add(rowDef0);
            RowDefinitions.Add(rowDef1);

            // Dock gets no row assignment, so it sits in row 0.
            this.Children.Add(Dock);
            gdSlider = SliderGridInitialize();
            Grid.SetRow(gdSlider, 1);
            this.Children.Add(gdSlider);
            // This local value applies only until the binding below is set. From then on,
            // CurrentContent decides the visibility.
            gdSlider.Visibility = Visibility.Collapsed;
            // Sets the attached Row property on this control itself, which places it in the second
            // row of a parent Grid.
            Grid.SetRow(this, 1);
            Binding myBind = new Binding("CurrentContent");
            myBind.Source = this;
            myBind.Converter = new SliderClassVisibilityConverter();
            myBind.UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged;
            // The binding reads CurrentContent through SliderClassVisibilityConverter, so the bar
            // is shown only while the active document is a ChartView whose HasSlider is true.
            BindingOperations.SetBinding(gdSlider, Grid.VisibilityProperty, myBind);
        }

        /// <summary>
        /// Builds a seven-column bar: start label (140), first and back buttons (26 each), the
        /// slider taking the remaining width, forward and last buttons, and end label (140). It
        /// needs the "roundButton" style and four DataTemplates in the application resources; if a
        /// template is missing, the as-cast yields null and LoadContent throws.
        /// </summary>
        private Grid SliderGridInitialize()
        {
            TicksToDateTimeStringConverter conv = new TicksToDateTimeStringConverter();
            Style rndButtonStyle = Application.Current.Resources["roundButton"] as Style;
            var startOfRange = (Application.Current.Resources["FirstButtonControlTemplate"] as DataTemplate).LoadContent();
            var previousButton = (Application.Current.Resources["BackButtonControlTemplate"] as DataTemplate).LoadContent();
            var nextButton = (Application.Current.Resources["ForwardButtonControlTemplate"] as DataTemplate).LoadContent();
            var endOfRange = (Application.Current.Resources["LastButtonControlTemplate"] as DataTemplate).LoadContent();
            gridSlider = new Grid();
            gridSlider.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(140) });
            gridSlider.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(26) });
            gridSlider.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(26) });
            gridSlider.ColumnDefinitions.Add(new ColumnDefinition());
            gridSlider.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(26) });
            gridSlider.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(26) });
            gridSlider.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(140) });

            ws = new WindowSlider();
            // Removing the handler before adding it keeps the subscription single. On a freshly
            // created slider the removal has no effect.
            ws.RangeSelectionChanged -= new RangeSelectionChangedEventHandler(ws_RangeSelectionChanged);
            ws.RangeSelectionChanged += new RangeSelectionChangedEventHandler(ws_RangeSelectionChanged);
            TextBlock lbStart = new TextBlock() { HorizontalAlignment = HorizontalAlignment.Center, VerticalAlignment = VerticalAlignment.Center };
            lbStart.Name = "txtStart";
            // Shows the selected range start, which the slider stores as ticks, as a date string
            // through the converter.
            lbStart.SetBinding(TextBlock.TextProperty, new Binding() { Source = ws, Path = new PropertyPath(WindowSlider.RangeStartSelectedProperty), Converter = conv });


            TextBlock lbEnd = new TextBlock() { HorizontalAlignment = HorizontalAlignment.Center, VerticalAlignment = VerticalAlignment.Center };
            lbEnd.Name = "txtEnd";
            lbEnd.SetBinding(TextBlock.TextProperty, new Binding() { Source = ws, Path = new PropertyPath(WindowSlider.RangeStopSelectedProperty), Converter = conv });

            // Each button sends its slider command to ws through CommandTarget. The RepeatButtons
            // keep repeating while they are held down.
            Button btStartOfRange = new Button() { Command = WindowSlider.MoveAllBack, CommandTarget = ws, Style = rndButtonStyle, Content = startOfRange };
            RepeatButton btPrevious = new RepeatButton() 
            { 
                Command = WindowSlider.MoveBack, 
                CommandTarget = ws, 
                Style = rndButtonStyle, 
                Content = previousButton 
            };

            RepeatButton btNext = new RepeatButton() 
            { 
                Command = WindowSlider.MoveForward, 
                CommandTarget = ws, 
                Style = rndButtonStyle, 
                Content = nextButton 
            };
            Button btEndOfRange = new Button() 
            { 
                Command = WindowSlider.MoveAllForward, 
                CommandTarget = ws, 
                Style = rndButtonStyle, 
                Content = endOfRange 
            };

            Grid.SetColumn(lbStart, 0);
            gridSlider.Children.Add(lbStart);
            
            Grid.SetColumn(btStartOfRange, 1);
            gridSlider.Children.Add(btStartOfRange);
            Grid.SetColumn(btPrevious, 2);
            gridSlider.Children.Add(btPrevious);
            Grid.SetColumn(ws, 3);
            gridSlider.Children.Add(ws);            
            
            Grid.SetColumn(btNext, 4);
            gridSlider.Children.Add(btNext);            
            Grid.SetColumn(btEndOfRange, 5);
            gridSlider.Children.Add(btEndOfRange);

            Grid.SetColumn(lbEnd, 6);
            gridSlider.Children.Add(lbEnd);            

            return gridSlider;
        }
        /// <summary>
        /// Turns CurrentContent into a Visibility value. Anything other than a ChartView, null
        /// included, gives Collapsed. The binding is one-way, so ConvertBack is never meant to be
        /// called.
        /// </summary>
        private class SliderClassVisibilityConverter : IValueConverter
        {
            public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
            {
                if (value is ChartView)
                    return (value as ChartView).HasSlider ? Visibility.Visible : Visibility.Collapsed;
                else
                    return Visibility.Collapsed;
            }
            public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
            {
                throw new NotSupportedException();
            }
        }

        /// <summary>
        /// Forwards a new slider range to the active chart as a zoom. While RefreshSlider is
        /// installing bindings, it sets UpdateDisabled, so any range changes raised during that
        /// setup are not turned into zooms.
        /// </summary>
        void ws_RangeSelectionChanged(object sender, RangeSelectionChangedEventArgs e)
        {
            if (this.Dock.ActiveDocument != null && this.Dock.ActiveDocument.Content is ChartView)
            {
                IDockPaneWithSlider chart = (this.Dock.ActiveDocument.Content as ChartView).GetSliderObject();
                if (chart != null && !chart.UpdateDisabled)
                {
                    chart.ZoomAt(e.NewRangeStart, e.NewRangeStop);
                }
            }
        }

        public DockingManager GetDockingManager()
        {
            return this.Dock;
        }
        public ManagedContent GetActiveDocument()
        {
            return Dock.ActiveDocument;
        }

        /// <summary>
        /// Does nothing if ws, Dock or the active document is null. For content that is not a
        /// chart, or a chart without a slider object, it collapses the bar and forgets the last
        /// chart. For a chart with a slider, it updates the visibility on every call, but rebuilds
        /// the slider only when the chart differs from lastDockWithSlider.
        /// </summary>
        public void RefreshSlider()
        {
            bool ret = true;
            if (ws != null && Dock != null && Dock.ActiveDocument != null)
            {
                if (this.Dock.ActiveDocument.Content is ChartView)
                {
                    IDockPaneWithSlider chart = (this.Dock.ActiveDocument.Content as ChartView).GetSliderObject();
                    if (chart != null)
                    {
                        // SetCurrentValue changes the value while leaving the CurrentContent
                        // binding in place, so that binding can set it again on the next change.
                        gridSlider.SetCurrentValue(UIElement.VisibilityProperty, chart.ImplementsDockSlider ? Visibility.Visible : Visibility.Collapsed);
                        if (chart.ImplementsDockSlider && lastDockWithSlider != chart && ret)
                        {
                            this.lastDockWithSlider = chart;
                            DateTimeToLongConverter conv = new DateTimeToLongConverter();
                            // In FixedSize mode, the selection window width is the chart's
                            // register interval in ticks. For example, a 10-minute interval gives
                            // 6,000,000,000 ticks.
                            ws.DragMode = chart.DragMode;
                            if (chart.DragMode == WindowSliderDragMode.FixedSize)
                            {
                                ws.RegisterWidth = chart.RegisterInterval.Ticks;
                            }
                            // The slider's full range is the chart's date range expressed as
                            // DateTime ticks, in 100-nanosecond units. These are the same units
                            // that DateTimeToLongConverter uses for the selected dates.
                            ws.RangeStart = chart.RangeStartDate.Ticks;
                            ws.RangeStop = chart.RangeEndDate.Ticks;
                            chart.UpdateDisabled = true;
                            // The two-way bindings make dragging the slider write the chart's
                            // selected dates, and make changes to those dates on the chart move
                            // the slider thumbs.
                            ws.SetBinding(WindowSlider.RangeStartSelectedProperty, new Binding()
                            {
                                Source = chart,                                 
                                Path = new PropertyPath("RangeStartSelectedDate"),              
                                Converter = conv,                        
                                Mode = BindingMode.TwoWay
                            });

                            ws.SetBinding(WindowSlider.RangeStopSelectedProperty, new Binding()
                            {
                                Source = chart,
                                Path = new PropertyPath("RangeEndSelectedDate"), 
                                Converter = conv,                      
                                Mode = BindingMode.TwoWay
                            });
                            chart.UpdateDisabled = false;
                            return;
                        }
                    }
                    else
                    {
                        gridSlider.SetCurrentValue(UIElement.VisibilityProperty, Visibility.Collapsed);
                        lastDockWithSlider = null;
                        return;
                    }
                }
                else
                {
                    gridSlider.SetCurrentValue(UIElement.VisibilityProperty, Visibility.Collapsed);
                    lastDockWithSlider = null;
                    return;

                }
            }
        }

        public ManagedContent GetActiveContent()
        {
            return Dock.ActiveContent;
        }

        public void SetActiveContent(ManagedContent content)
        {
            Dock.ActiveContent = content;
        }
        public ManagedContentCollection<DocumentContent> GetDocuments()
        {
            return Dock.Documents;
        }
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Warns about duplicated or out-of-order timestamps but still docks the view. It then
        /// registers the view under its data source, places it in the active document's pane (or
        /// shows it on Dock when there is none), and subscribes to Closed so that view_Closed can
        /// release the data source later.
        /// </summary>
        private void InsertDock(IAvalonView view)
        {
            SuperBlob superBlob = view.GetDataSource();

            if (superBlob != null)
            {
                switch (superBlob.State)
                {
                    case ObservationBase.STATE.DUPLICATED_TIMESTAMPS:
                        MessageBox.Show(Utils.StringLocalizavel("ERROR_DuplicatedTimeStamp"), Utils.StringLocalizavel("CAPTION_DataCorrupt"), MessageBoxButton.OK, MessageBoxImage.Warning);
                        break;
                    case ObservationBase.STATE.UNORDERED_TIMESTAMPS:
                        MessageBox.Show(Utils.StringLocalizavel("ERROR_OutOfOrderTimestamp"), Utils.StringLocalizavel("CAPTION_DataCorrupt"), MessageBoxButton.OK, MessageBoxImage.Warning);
                        break;
                    default:
                        break;
                }
            }

            // A blob seen for the first time starts a new group. Otherwise the view joins the
            // existing group, so several views can share one SuperBlob.
            if (!ActiveDataSources.Any(x => x.SuperBlob == superBlob))
            {
                ActiveDataSources.Add(new AvalonDataSourceInstance 
                { 
                    SuperBlob = superBlob, 
                    AvalonViews = { view }, 
                });
            }
            else
            {
                ActiveDataSources.First(x => x.SuperBlob == superBlob).AvalonViews.Add(view);
            }

            var currentPane = Dock.ActiveDocument != null ? Dock.ActiveDocument.ContainerPane : null;

            if (currentPane != null)
            {
                // Inserting at index 0 makes the new view the first tab of the pane that holds the
                // active document.
                currentPane.Items.Insert(0, view.DocumentContent);
            }
            else
            {
                view.DocumentContent.Show(Dock);
                view.DocumentContent.IsCloseable = true;
            }

            view.Closed += view_Closed;
        }

        /// <summary>
        /// The index is one-based: 1 removes the first item of the active document's pane. This
        /// throws if no document is active.
        /// </summary>
        public void RemoveDock(int index)
        {
            Dock.ActiveDocument.ContainerPane.Items.RemoveAt(index - 1);
        }

        /// <summary>
        /// Removes the closed view from its group. If it was the group's last view, the SuperBlob
        /// is cleared and the group is dropped. First throws if the view was never registered
        /// through InsertDock.
        /// </summary>
        void view_Closed(object sender, EventArgs e)
        {
            IAvalonView view = sender as IAvalonView;
            if (view != null)
            {
                AvalonDataSourceInstance container = ActiveDataSources.First(x => x.AvalonViews.Contains(view));
                container.AvalonViews.Remove(view);
                if (container.AvalonViews.Count == 0)
                {
                    container.SuperBlob?.Clear();
                    ActiveDataSources.Remove(container);
                }
            }
            view?.Dispose();
        }

        /// <summary>
        /// Only creates the table view; it is not docked here.
        /// </summary>
        public static IAvalonView AddTable(SuperBlob blob, TableType type)
        {
            return new TableView(blob, type);
        }

        /// <summary>
        /// Docks the given report view and returns the same instance.
        /// </summary>
        public IAvalonView AddReport(ReportView reportView)
        {
            var r = reportView;
            InsertDock(r);
            return r;
        }

        /// <summary>
        /// Chooses the view class by report type: Digest, ANEELConformity and TimeOfUse use
        /// PowerReportView; Outage, ANEELDisturbances, ANEELFrequencies and Area use
        /// MultiPageReportView; every other type uses ReportView. The view is not docked.
        /// </summary>
        public static IAvalonView AddReport(SuperBlob blob, ReportType type)
        {
            IAvalonView r;            
            if(type == ReportType.Digest || type == ReportType.ANEELConformity || type == ReportType.TimeOfUse)
                r = new PowerReportView(blob, type);
            else if(type == ReportType.Outage || type == ReportType.ANEELDisturbances || type == ReportType.ANEELFrequencies || type == ReportType.Area)
                r = new MultiPageReportView(blob, type);
            else
                r = new ReportView(blob, type);            
            return r;
        }

        /// <summary>
        /// Acts only when no documents remain. It returns true in that case even when floating
        /// windows keep Dock from being disposed.
        /// </summary>
        internal bool TryDestroyingContainer()
        {
            if (Dock.Documents.Count == 0)
            {
                Utils.ClearStatus();
                if (Dock.FloatingWindows.Length == 0)
                    Dock.Dispose();
                GC.Collect();
                return true;
            }
            return false;
        }

        public void AddAvalonView(IAvalonView view)
        {
            InsertDock(view);
        }

        public ChartView AddUnknownChart(IUnknownChart chart)
        {
            ChartView r = new UnknownChartView(chart);
            InsertDock(r);
            return r;
        }

        /// <summary>
        /// Select switches the blob's current observation to harmonics or interharmonics, and that
        /// switch stays in place even when null is returned. Null comes back when the selection
        /// fails, when no header measures the requested voltage or current, or when chartType is
        /// neither harmonic chart type.
        /// </summary>
        internal static IAvalonView AddHarmonicMemberChart(SuperBlob blob, HarmonicType quantityType, ChartType chartType)
        {
            if (blob.Select(chartType == ChartType.HarmonicsChart ? ObservationType.Harmonics : ObservationType.Interharmonics))
            {
                tagquantitymeasured quantity = quantityType == HarmonicType.Voltage ? tagquantitymeasured.ID_QM_VOLTAGE : tagquantitymeasured.ID_QM_CURRENT;
                if (blob.GetCurrentObservation().Headers.Exists(x => x.QuantityMeasured == quantity))
                {
                    switch (chartType)
                    {
                        case ChartType.HarmonicsChart:
                            return new HarmonicsChartView(blob, quantityType) { IsGridVisible = false, CurrentZoom = 1 };
                        case ChartType.InterharmonicsChart:
                            return new InterharmonicsChartView(blob, quantityType) { IsGridVisible = false, CurrentZoom = 1 };
                        default:
                            break;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Creates a view for the chart type without docking it. The line chart types and WaveForm
        /// first pick an observation through SelectDefaultType. Disturbances requires supported
        /// equipment, and UnknownChart or any unlisted type gives null.
        /// </summary>
        internal static IAvalonView AddChart(SuperBlob blob, ChartType type, ObservationType? expectedType = null)
        {
            switch (type)
            {
                case ChartType.LineChart:
                case ChartType.FlickerLineChart:
                case ChartType.HarmonicsLineChart:
                    SelectDefaultType(blob, LineChartLogic.SupportedDefaultTypes, ((ObservationType?)Settings.Default.LineChartType).Value, expectedType);
                    return new LineChartView(blob, true);
                case ChartType.HarmonicsChart:
                    return new HarmonicsChartView(blob, HarmonicType.Voltage);
                case ChartType.PowerFactorChart:
                    return new PFChartView(blob);
                case ChartType.PowerFactorPhasorChart:
                    return new PFPhasorChartView(blob);
                case ChartType.WaveReplayChart:
                    return new Composer(blob);
                case ChartType.PowerDemandEnergyChart:
                    return new PDEChartView(blob);
                case ChartType.UnknownChart:
                    return null;
                case ChartType.HistogramChart:
                    return new HistogramChartView(blob, HistogramType.Occurrences);
                case ChartType.WaveForm:
                    SelectDefaultType(blob, LineChartLogic.SupportedDefaultTypes, ((ObservationType?)Settings.Default.LineChartType).Value, expectedType);
                    return new RegisterCountChart(blob);
                case ChartType.UnbalanceChart:
                    return new UnbalanceChartView(blob);
                case ChartType.CycleChart:
                    return new CycleChart(blob);
                case ChartType.Disturbances:
                    if (!CanCreateDisturbanceChart(blob))
                        return null;
                    return new DisturbancesChart(blob);
                case ChartType.FrequencyChart:
                    return new FrequencyChart(blob);
                default:
                    return null;
            }
        }

        /// <summary>
        /// Accepts a fixed set of equipment IDs. For P600_2, the firmware string must also match
        /// exactly.
        /// </summary>
        private static bool CanCreateDisturbanceChart(SuperBlob blob)
        {
            return (blob.EquipmentDescription.Equipamento.ID == EquipmentUtils.PQA700 ||
                    blob.EquipmentDescription.Equipamento.ID == EquipmentUtils.PQ700 ||
                    blob.EquipmentDescription.Equipamento.ID == EquipmentUtils.PQ600 ||
                    blob.EquipmentDescription.Equipamento.ID == EquipmentUtils.PQ300 ||
                    (blob.EquipmentDescription.Equipamento.ID == EquipmentUtils.P600_2 && blob.EquipmentDescription.Firmware == "3.0.0i"));
        }

        /// <summary>
        /// When expectedType is given, it is selected without any checks. Otherwise the blob
        /// switches to defaultType only if the current observation shares a flag with
        /// supportedTypes and every flag of defaultType is available. For example, if the current
        /// type is supported but defaultType is absent, the selection is left unchanged.
        /// </summary>
        private static void SelectDefaultType(SuperBlob blob, ObservationType supportedTypes, ObservationType defaultType, ObservationType? expectedType)
        {
            if (!expectedType.HasValue)
            {
                ObservationType available = blob.AvailableObservations;
                ObservationType current = blob.GetCurrentObservation().ObservationType;
                if ((supportedTypes & current) != 0)
                {
                    if ((available & defaultType) == defaultType)
                        blob.Select(defaultType);
                }
            }
            else
                blob.Select(expectedType.Value);
        }
    }
}
