/*
 * Lets the user pick meters from a list and shows a ribbon group of live-reading tabs for the
 * chosen meter, each tab opening its chart or grid as a docked document. Selecting a meter for the
 * first time runs ReloadTabs, which builds a contextual tab group and caches it in
 * MeterToTabsDict, so later selections only enable or disable cached groups. Ribbon changes go
 * through Action callbacks supplied by the host; they are invoked without null checks, so they
 * must be set before a meter is selected or a tab raises an event. Each tab's initialized event
 * puts its content into an AvalonDock document whose Tag is the tab, and its closed event stops
 * any running reading, closes that document and calls CloseInstantaneous. The grouping methods
 * move the open documents into fresh panes, and CurrentReadings starts or stops every docked tab's
 * reading.
 */
using DorroVik.Core;
using DorroVik.Instantanea.Harmonics;
using DorroVik.Instantanea.Phasors;
using DorroVik.Instantanea.Static;
using DorroVik.Instantanea.TrianglePower;
using DorroVik.Oscillography;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using Fluent;
using DorroVik.Themes;

namespace DorroVik.Instantanea {
    public partial class ProInstantaneousUI : UserControl {
        /// <summary>
        /// Written into the Tag of every tab that ReloadTabs builds.
        /// </summary>
        public static readonly string TAG_PRO = "TAG_PRO";

        /// <summary>
        /// Meters is created before InitializeComponent, so it already exists while the control's
        /// markup is loaded.
        /// </summary>
        public ProInstantaneousUI() {
            Meters = new ObservableCollection<Meter>();
            InitializeComponent();
        }

        [System.Reflection.Obfuscation(Feature = "renaming")]
        public ObservableCollection<Meter> Meters {
            get;
            set;
        }

        /// <summary>
        /// Holds the selected list item rather than the Meter itself; selectedMeterChanged reads
        /// the Meter from the item's Tag. The default is null, meaning no meter is selected.
        /// </summary>
        public static readonly DependencyProperty SelectedMeterProperty =
            DependencyProperty.Register("SelectedMeter", typeof(CustomListViewItem), typeof(ProInstantaneousUI),
                new PropertyMetadata(null, selectedMeterChanged));

        /// <summary>
        /// Host-supplied ribbon and window operations. This control never assigns them, so an unset
        /// one throws NullReferenceException the first time it is called.
        /// </summary>
        public Action<RibbonTabItem> SelectTab { get; set; }
        public Action<RibbonContextualTabGroup> AddToRibbonContextualGroups { get; set; }
        public Action<RibbonContextualTabGroup> EnableContextualGroup { get; set; }
        public Action<RibbonContextualTabGroup> DisableContextualGroup { get; set; }
        public Action<List<RibbonContextualTabGroup>> ShowNullTab { get; set; }
        public Action RemoveFilhosExcetoRibbon { get; set; }
        public Action CloseInstantaneous { get; set; }
        public Action<RibbonTabItem> AddTabToRibbon { get; set; }
        public Action<bool> SetInstantaneousButtonStatus { get; set; }

        public CustomListViewItem SelectedMeter {
            get { return (CustomListViewItem) GetValue(SelectedMeterProperty); }
            set { SetValue(SelectedMeterProperty, value); }
        }

        /// <summary>
        /// One contextual group per meter. A group is built once, on the meter's first selection,
        /// and is reused on every later selection of that meter. Nothing here ever removes an
        /// entry.
        /// </summary>
        private readonly Dictionary<Meter, RibbonContextualTabGroup> MeterToTabsDict =
            new Dictionary<Meter, RibbonContextualTabGroup>();

        /// <summary>
        /// Switches which meter's group is enabled. Trace: select A for the first time, and A's
        /// group is built, added and enabled. Select B for the first time, and the cache is {A, B},
        /// both are disabled and then B is enabled. Reselect A, and it is cached, so B (the old
        /// meter) is disabled and A is enabled. Clear the selection, and A is disabled and
        /// ShowNullTab receives both groups.
        /// </summary>
        private static void selectedMeterChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) {
            ProInstantaneousUI pro = (ProInstantaneousUI) d;
            CustomListViewItem oldItem = (CustomListViewItem) e.OldValue;
            CustomListViewItem newItem = (CustomListViewItem) e.NewValue;
            // The as casts give null when the item is null or its Tag is not a Meter; either way
            // the code treats that side as "no meter".
            Meter oldEquipment = oldItem?.Tag as Meter;
            Meter newEquipment = newItem?.Tag as Meter;

            // A meter not yet in the cache takes this branch and returns early; the later steps
            // handle only cached meters or a cleared selection.
            if (newEquipment != null && !pro.MeterToTabsDict.ContainsKey(newEquipment)) {
                pro.MeterToTabsDict.Add(newEquipment, pro.ReloadTabs(newEquipment));
                pro.AddToRibbonContextualGroups(pro.MeterToTabsDict[newEquipment]);

                // Every cached group is disabled, the new one included, and then the new one is
                // re-enabled, so the other meters' groups end up disabled.
                foreach (KeyValuePair<Meter, RibbonContextualTabGroup> kpair in pro.MeterToTabsDict)
                    pro.DisableContextualGroup(kpair.Value);

                pro.EnableContextualGroup(pro.MeterToTabsDict[newEquipment]);
                return;
            }

            // With a known previous meter, only its group is disabled. Without one, the previously
            // active group is unknown, so all groups are disabled.
            if (oldEquipment != null)
                pro.DisableContextualGroup(pro.MeterToTabsDict[oldEquipment]);

            else
                foreach (KeyValuePair<Meter, RibbonContextualTabGroup> kpair in pro.MeterToTabsDict)
                    pro.DisableContextualGroup(kpair.Value);

            if (newEquipment != null) {
                pro.EnableContextualGroup(pro.MeterToTabsDict[newEquipment]);
            } else {
                // With no meter selected, the host receives a snapshot list of every cached group.
                pro.ShowNullTab(pro.MeterToTabsDict.Values.ToList());
            }
        }

        /// <summary>
        /// Builds the group for one meter. The real-time tab is always created; every other tab
        /// appears only when the matching Has flag on the InstantaneaUI is true. Each tab is added
        /// to the ribbon and collected in tabItems, and the final loop stamps all of them and
        /// attaches them to the group. The method returns null for a null meter, but
        /// selectedMeterChanged only calls it with a non-null one.
        /// </summary>
        private RibbonContextualTabGroup ReloadTabs(Meter CurrentEquipment) {
            if (CurrentEquipment == null) {
                return null;
            }

            // The group starts Hidden; showing it is left to the host's enable and disable
            // callbacks. Under the pro theme the header is the meter's PrettyName; otherwise it is
            // a localized text.
            RibbonContextualTabGroup instantGroup = new RibbonContextualTabGroup {
                Header = ThemeLoader.IsProTheme ? CurrentEquipment.EquipmentData.PrettyName : Utils.StringLocalizavel("BUTTON_LeituraOnline"),
                Visibility = Visibility.Hidden,
                Background = System.Windows.Media.Brushes.Orange,
                BorderBrush = System.Windows.Media.Brushes.Orange
            };
            // The tabs below take their data lists from this object. The field is replaced on
            // every call, so afterwards it refers to the most recently built meter.
            ui = new InstantaneaUI(CurrentEquipment);
            List<RibbonTabItem> tabItems = new List<RibbonTabItem>();

            #region "LEITURAS"

            // Gets the communication handler's available groups and one fixed interval named "1 s"
            // with Time 1000, rather than the handler's own interval list.
            RealTimeTab realTimeTab = new RealTimeTab(ui.CommHandler.AvailableGroups, CurrentEquipment,
                new List<Intervalo> {new Intervalo {Name = "1 s", Time = 1000}}, Utils.StringLocalizavel("TABITEM_LeituraOnline")) {
                Uid = "5",
                AvalonTabIcon = new BitmapImage(new Uri(@"..\..\..\img\Instantanea\16_lightning.png",
                    UriKind.RelativeOrAbsolute))
            };
            AddTabToRibbon(realTimeTab);

            tabItems.Add(realTimeTab);

            // Removing a method-group handler before adding it keeps the handler from being
            // attached twice to the same tab. On a freshly created tab the removal does nothing.
            realTimeTab.TabInitialized -= this.realTimeTab_TabInitialized;
            realTimeTab.TabInitialized += this.realTimeTab_TabInitialized;

            realTimeTab.Closed -= this.realTimeTab_Closed;
            realTimeTab.Closed += this.realTimeTab_Closed;

            realTimeTab.TabClosed -= (snd, ev) => RemoveFilhosExcetoRibbon();
            // Closing the tab's content runs the host's RemoveFilhosExcetoRibbon callback.
            realTimeTab.TabClosed += (snd, ev) => RemoveFilhosExcetoRibbon();

            #endregion

            #region "TABELA_TARIFACAO"

            // Unlike the real-time and statistics tabs, the billing tab offers the communication
            // handler's full interval list.
            if (ui.HasBilling) {
                RealTimeTab billingTab = new RealTimeTab(ui.BillingList, CurrentEquipment, ui.CommHandler.Intervalos, Utils.StringLocalizavel("TABITEM_TarifacaoBRAVAZO")) {
                    AvalonTabIcon = new BitmapImage(new Uri(@"..\..\..\img\Instantanea\32_EnergyToMoney.png",
                        UriKind.RelativeOrAbsolute))
                };

                tabItems.Add(billingTab);
                AddTabToRibbon(billingTab);

                billingTab.TabInitialized -= this.realTimeTab_TabInitialized;
                billingTab.TabInitialized += this.realTimeTab_TabInitialized;

                billingTab.Closed -= this.realTimeTab_Closed;
                billingTab.Closed += this.realTimeTab_Closed;

                billingTab.TabClosed -= (snd, ev) => RemoveFilhosExcetoRibbon();
                billingTab.TabClosed += (snd, ev) => RemoveFilhosExcetoRibbon();
            }

            #endregion

            #region "TABELA_ESTATISTICA"

            // Uses the statistics list with the same single fixed interval as the real-time tab.
            if (ui.HasStatistics) {
                RealTimeTab statisticsTab = new RealTimeTab(ui.StatsList, 
                    CurrentEquipment, 
                    new List<Intervalo> { new Intervalo { Name = "1 s", Time = 1000 } }, 
                    Utils.StringLocalizavel("BUTTON_ZeraEstatisticas")) {
                    Uid = "22"
                };

                AddTabToRibbon(statisticsTab);

                tabItems.Add(statisticsTab);

                statisticsTab.AvalonTabIcon = new BitmapImage(new Uri(@"..\..\..\img\Instantanea\16_clock_select_remain.png",
                    UriKind.RelativeOrAbsolute));

                statisticsTab.TabInitialized -= this.realTimeTab_TabInitialized;
                statisticsTab.TabInitialized += this.realTimeTab_TabInitialized;

                statisticsTab.Closed -= this.realTimeTab_Closed;
                statisticsTab.Closed += this.realTimeTab_Closed;

                statisticsTab.TabClosed -= (snd, ev) => RemoveFilhosExcetoRibbon();
                statisticsTab.TabClosed += (snd, ev) => RemoveFilhosExcetoRibbon();
            }

            #endregion

            #region "TABELA_MONITORAMENTO_ESTATICO"

            // Built from the static table's partitions and uses its own handler pair. Its grid is
            // docked by staticMonitoringTable_Initialized.
            if (ui.HasStaticTable) {
                StaticMonitoringTableTab staticMonitoringTable = new StaticMonitoringTableTab(ui.StaticTable.Partitions, CurrentEquipment) {
                    AvalonTabIcon =
                        new BitmapImage(new Uri(@"..\..\..\img\Dados\16_table.png", UriKind.RelativeOrAbsolute))
                };

                tabItems.Add(staticMonitoringTable);

                staticMonitoringTable.TabInitialized -= this.staticMonitoringTable_Initialized;
                staticMonitoringTable.TabInitialized += this.staticMonitoringTable_Initialized;

                staticMonitoringTable.Closed -= this.staticMonitoringTable_Closed;
                staticMonitoringTable.Closed += this.staticMonitoringTable_Closed;

                staticMonitoringTable.ChartClosed -= (snd, ev) => RemoveFilhosExcetoRibbon();
                staticMonitoringTable.ChartClosed += (snd, ev) => RemoveFilhosExcetoRibbon();

                AddTabToRibbon(staticMonitoringTable);
            }

            #endregion

            #region "HARMONICAS"

            // Its ChartInitialized handler stacks the harmonic charts into one grid before
            // docking.
            if (ui.HasHarmonics) {
                HarmonicsTab harmonicsTab = new HarmonicsTab(ui.HarmonicsPlotList, CurrentEquipment) {
                    AvalonTabIcon =
                        new BitmapImage(new Uri(@"..\..\..\img\Dados\16_chart_bar.png", UriKind.RelativeOrAbsolute)),
                    Uid = "21"
                };

                tabItems.Add(harmonicsTab);

                harmonicsTab.ChartInitialized -= this.harmonicTab_ChartInitialized;
                harmonicsTab.ChartInitialized += this.harmonicTab_ChartInitialized;

                harmonicsTab.Closed -= this.harmonicTab_Closed;
                harmonicsTab.Closed += this.harmonicTab_Closed;

                harmonicsTab.ChartClosed -= (snd, ev) => RemoveFilhosExcetoRibbon();
                harmonicsTab.ChartClosed += (snd, ev) => RemoveFilhosExcetoRibbon();

                AddTabToRibbon(harmonicsTab);
            }

            #endregion

            #region "INTERHARMONICAS"

            // Works like the harmonics tab, but with the interharmonic plot list and handlers.
            if (ui.HasInterharmonics) {
                InterharmonicTab interharmonicsTab = new InterharmonicTab(
                    ui.InterharmonicsPlotList,
                    CurrentEquipment) {
                    AvalonTabIcon = new BitmapImage(new Uri(@"..\..\..\img\Dados\16_chart_bar.png",
                        UriKind.RelativeOrAbsolute)),
                    Uid = "2000"
                };

                tabItems.Add(interharmonicsTab);

                interharmonicsTab.ChartInitialized -= this.interharmonicTab_ChartInitialized;
                interharmonicsTab.ChartInitialized += this.interharmonicTab_ChartInitialized;

                interharmonicsTab.Closed -= this.interharmonicTab_Closed;
                interharmonicsTab.Closed += this.interharmonicTab_Closed;

                interharmonicsTab.ChartClosed -= (snd, ev) => RemoveFilhosExcetoRibbon();
                interharmonicsTab.ChartClosed += (snd, ev) => RemoveFilhosExcetoRibbon();

                AddTabToRibbon(interharmonicsTab);
            }

            #endregion

            #region "OSCILOGRAFIA"

            if (ui.HasOscillography) {
                // Receives the oscillography axis from the InstantaneaUI's oscillography blocks.
                OscillographyTab oscilloTab = new OscillographyTab(ui.OscillographyBlocks.OscillographyAxis, CurrentEquipment) {
                    Uid = "20"
                };

                oscilloTab.ChartInitialized -= this.oscilloTab_ChartInitialized;
                oscilloTab.ChartInitialized += this.oscilloTab_ChartInitialized;

                tabItems.Add(oscilloTab);

                oscilloTab.AvalonTabIcon = new BitmapImage(new Uri(@"..\..\..\img\WaveForm\16_Waveform.png",
                    UriKind.RelativeOrAbsolute));

                oscilloTab.Closed -= this.oscilloTab_Closed;
                oscilloTab.Closed += this.oscilloTab_Closed;

                oscilloTab.ChartClosed -= (snd, ev) => RemoveFilhosExcetoRibbon();
                oscilloTab.ChartClosed += (snd, ev) => RemoveFilhosExcetoRibbon();

                AddTabToRibbon(oscilloTab);
            }

            #endregion

            #region "TRIANGULO_POTENCIAS"

            // Its ChartInitialized event is wired to the handler named
            // trianglePowerTab_TabInitialized.
            if (ui.HasTrianglePower) {
                TriangleTab trianglePowerTab = new TriangleTab(ui.TrianglePower, CurrentEquipment) {
                    Uid = "23"
                };

                AddTabToRibbon(trianglePowerTab);

                tabItems.Add(trianglePowerTab);

                trianglePowerTab.AvalonTabIcon = new BitmapImage(new Uri(@"..\..\..\img\Instantanea\32_TrianguloPotenciaModoFase.png",
                    UriKind.RelativeOrAbsolute));

                trianglePowerTab.ChartInitialized -= this.trianglePowerTab_TabInitialized;
                trianglePowerTab.ChartInitialized += this.trianglePowerTab_TabInitialized;

                trianglePowerTab.Closed -= this.trianglePowerTab_Closed;
                trianglePowerTab.Closed += this.trianglePowerTab_Closed;

                trianglePowerTab.ChartClosed -= (snd, ev) => RemoveFilhosExcetoRibbon();
                trianglePowerTab.ChartClosed += (snd, ev) => RemoveFilhosExcetoRibbon();
            }

            #endregion

            #region "FASORES"

            // Receives the InstantaneaUI's phasor data.
            if (ui.HasPhasors) {
                PhasorsTab phasorsTab = new PhasorsTab(ui.Phasors, CurrentEquipment) {
                    Uid = "13"
                };

                phasorsTab.ChartInitialized -= this.phasorsTab_ChartInitialized;
                phasorsTab.ChartInitialized += this.phasorsTab_ChartInitialized;

                tabItems.Add(phasorsTab);

                phasorsTab.AvalonTabIcon = new BitmapImage(new Uri(@"..\..\..\img\Instantanea\32_Phasors.png",
                    UriKind.RelativeOrAbsolute));

                phasorsTab.Closed -= this.phasorsTab_Closed;
                phasorsTab.Closed += this.phasorsTab_Closed;

                phasorsTab.ChartClosed -= (snd, ev) => RemoveFilhosExcetoRibbon();
                phasorsTab.ChartClosed += (snd, ev) => RemoveFilhosExcetoRibbon();

                AddTabToRibbon(phasorsTab);
            }

            #endregion

            // The real-time tab is the only tab guaranteed to exist, so it is the one selected.
            SelectTab(realTimeTab);

            // Every tab type built above is cast to IInstantaneousTab here; a type that did not
            // implement it would give null and throw. Setting Group places the tab inside this
            // meter's contextual group, so enabling or disabling the group covers all of its tabs.
            foreach (RibbonTabItem tabItem in tabItems) {
                (tabItem as IInstantaneousTab).IsDocumentOpen = false;
                tabItem.Tag = TAG_PRO;
                tabItem.Group = instantGroup;
            }

            return instantGroup;
        }

        /// <summary>
        /// Replaces the list's items with each Meter cast to CustomListViewItem. The Meters
        /// property is left untouched.
        /// </summary>
        internal void SetSource(IEnumerable<Meter> meters) {
            this.clv.ItemsSource = Utils.ToObservableCollection(meters.Select(x => (CustomListViewItem) x));
        }

        /// <summary>
        /// All Closed handlers follow the same order. If the reading logic is running, the tab's
        /// start button is unchecked and the timer is stopped. Then the tab's document is closed
        /// and the host's CloseInstantaneous runs.
        /// </summary>
        private void oscilloTab_Closed(object sender, OscillographyLogicEventArgs e) {
            if (e.Logic.IsRunning) {
                (sender as OscillographyTab).btnStartOscillographyReading.IsChecked = false;
                e.Logic.StopTimer();
            }
            this.RemoveSelectedDocument(sender as OscillographyTab);
            this.CloseInstantaneous();
        }

        /// <summary>
        /// Docks the chart under the equipment text; if this tab already has a document, that
        /// document is only focused.
        /// </summary>
        private void oscilloTab_ChartInitialized(object sender, OscillographyChartEventArgs e) {
            this.AddDocumentContent(e.Chart, e.EquipmentString, e.InstantaneousTab);
        }

        private void harmonicTab_Closed(object sender, HarmonicLogicEventArgs e) {
            if (e.Logic.IsRunning) {
                (sender as HarmonicsTab).btnStartHarmonicReading.IsChecked = false;
                e.Logic.StopTimer();
            }
            this.RemoveSelectedDocument(sender as HarmonicsTab);
            this.CloseInstantaneous();
        }

        /// <summary>
        /// Stacks the charts in one grid, one star-sized row each; for three charts that gives rows
        /// 0, 1 and 2 of equal height. SetRow and Children.Add each call GetUIContent, so the row
        /// lands on the added element only if both calls return the same instance. The grid is
        /// handed back to the tab before being docked.
        /// </summary>
        private void harmonicTab_ChartInitialized(object sender, HarmonicChartEventArgs e) {
            Grid g = new Grid();

            for (int i = 0; i < e.Charts.Count(); i++) {
                g.RowDefinitions.Add(new RowDefinition());
                Grid.SetRow(e.Charts[i].GetUIContent(), i);
                g.Children.Add(e.Charts[i].GetUIContent());
            }

            (sender as HarmonicsTab).SetNewGrid(g);
            this.AddDocumentContent(g, e.EquipmentString, e.InstantaneousTab);
        }

        private void interharmonicTab_Closed(object sender, InterharmonicLogicEventArgs e) {
            if (e.Logic.IsRunning) {
                (sender as InterharmonicTab).btnStartHarmonicReading.IsChecked = false;
                e.Logic.StopTimer();
            }
            this.RemoveSelectedDocument(sender as InterharmonicTab);
            this.CloseInstantaneous();
        }

        /// <summary>
        /// Same row-per-chart layout as the harmonics handler, applied to the interharmonic charts.
        /// </summary>
        private void interharmonicTab_ChartInitialized(object sender, InterharmonicChartEventArgs e) {
            Grid g = new Grid();

            for (int i = 0; i < e.Charts.Count(); i++) {
                g.RowDefinitions.Add(new RowDefinition());
                Grid.SetRow(e.Charts[i].GetUIContent(), i);
                g.Children.Add(e.Charts[i].GetUIContent());
            }

            (sender as InterharmonicTab).SetNewGrid(g);
            this.AddDocumentContent(g, e.EquipmentString, e.InstantaneousTab);
        }

        /// <summary>
        /// Same stop-then-close sequence, using the phasors tab's start button.
        /// </summary>
        private void phasorsTab_Closed(object sender, PhasorsLogicEventArgs e) {
            if (e.Logic.IsRunning) {
                (sender as PhasorsTab).btnStartReading.IsChecked = false;
                e.Logic.StopTimer();
            }
            this.RemoveSelectedDocument(sender as PhasorsTab);
            this.CloseInstantaneous();
        }

        private void phasorsTab_ChartInitialized(object sender, PhasorsChartEventArgs e) {
            this.AddDocumentContent(e.ChartGrid, e.EquipmentString, e.InstantaneousTab);
        }

        /// <summary>
        /// Also handles the billing and statistics tabs, which are wired to this same handler.
        /// </summary>
        private void realTimeTab_Closed(object sender, RealTimeReadingEventArgs e) {
            if (e.Logic.IsRunning) {
                (sender as RealTimeTab).btnStartReading.IsChecked = false;
                e.Logic.StopTimer();
            }
            this.RemoveSelectedDocument(sender as RealTimeTab);
            this.CloseInstantaneous();
        }

        /// <summary>
        /// The real-time tabs dock GridWithSV, while the static table docks the plain Grid of the
        /// same event-args type.
        /// </summary>
        private void realTimeTab_TabInitialized(object sender, RealTimeGridEventArgs e) {
            this.AddDocumentContent(e.GridWithSV, e.EquipmentString, e.InstantaneousTab);
        }
        /// <summary>
        /// Same stop-then-close sequence, using the triangle tab's start button.
        /// </summary>
        private void trianglePowerTab_Closed(object sender, TriangleTab.TrianglePowerLogicEventArgs e) {
            if (e.Logic.IsRunning) {
                (sender as TriangleTab).btnStartReading.IsChecked = false;
                e.Logic.StopTimer();
            }
            this.RemoveSelectedDocument(sender as TriangleTab);
            this.CloseInstantaneous();
        }

        /// <summary>
        /// Docks the triangle chart grid, or focuses the tab's existing document.
        /// </summary>
        private void trianglePowerTab_TabInitialized(object sender, TriangleTab.TrianglePowerChartEventArgs e) {
            this.AddDocumentContent(e.ChartGrid, e.EquipmentString, e.InstantaneousTab);
        }

        #region Static Table

        /// <summary>
        /// Docks the static table's Grid under the equipment text.
        /// </summary>
        private void staticMonitoringTable_Initialized(object sender, RealTimeGridEventArgs e) {
            this.AddDocumentContent(e.Grid, e.EquipmentString, e.InstantaneousTab);
        }

        /// <summary>
        /// Same stop-then-close sequence, using the static table tab's start button.
        /// </summary>
        private void staticMonitoringTable_Closed(object sender, RealTimeReadingEventArgs e) {
            if (e.Logic.IsRunning) {
                (sender as StaticMonitoringTableTab).btnStartReading.IsChecked = false;
                e.Logic.StopTimer();
            }
            this.RemoveSelectedDocument(sender as StaticMonitoringTableTab);
            this.CloseInstantaneous();
        }

        #endregion

        #region DOCUMENT_CONTENT
        
        /// <summary>
        /// Finds the document whose Tag is this same tab instance, compared by reference. The tab
        /// is marked closed before the document is closed. Closing the document also runs the
        /// Closed handler attached in AddDocumentContent, which calls the tab's Close.
        /// </summary>
        internal void RemoveSelectedDocument(IInstantaneousTab tab) {
            var currentDocuments = this.DockManager.Documents;

            if (currentDocuments.Count > 0) {
                var currentDocumentToRemove = currentDocuments.FirstOrDefault(x => (x.Tag == tab));

                if (currentDocumentToRemove != null) {
                    tab.IsDocumentOpen = false;
                    currentDocumentToRemove.Close();
                }
            }

            // Runs even when no document matched, so it turns the instantaneous button off
            // whenever no documents are left open.
            if (currentDocuments.Count == 0) {
                SetInstantaneousButtonStatus(false);
            }
        }

        /// <summary>
        /// Copies the documents into a list first, because closing them can change Documents while
        /// it is being enumerated. Each document is closed through its tab's Close rather than
        /// directly, so every document's Tag must be an IInstantaneousTab.
        /// </summary>
        internal void RemoveAllDocuments() {
            var currentDocuments = this.DockManager.Documents;

            if (currentDocuments.Count > 0) {
                List<AvalonDock.DocumentContent> toRemove =
                    new List<AvalonDock.DocumentContent>();

                foreach (var currentDocument in currentDocuments) {
                    (currentDocument.Tag as IInstantaneousTab).IsDocumentOpen = false;
                    toRemove.Add(currentDocument);
                }

                toRemove.ForEach(x => (x.Tag as IInstantaneousTab).Close());
            }
        }

        /// <summary>
        /// Keeps at most one document per tab. If a document tagged with this tab exists, it is
        /// focused and the new element is ignored. Otherwise a document is created with the
        /// equipment text as its title, which GroupPerEquipment later groups by. The tab is set as
        /// its Tag, which RemoveSelectedDocument, RemoveAllDocuments and CurrentReadings rely on.
        /// </summary>
        private void AddDocumentContent(UIElement element, string equipmentString, IInstantaneousTab tab) {
            AvalonDock.DocumentContent doc = this.DockManager.Documents
                .Cast<UIElement>()
                .Where(x => x is AvalonDock.DocumentContent &&
                            (x as AvalonDock.DocumentContent).Tag is IInstantaneousTab)
                .FirstOrDefault(x => (x as AvalonDock.DocumentContent).Tag as IInstantaneousTab == tab)
                as AvalonDock.DocumentContent;

            if (doc == null) {
                var avDoc = new AvalonDock.DocumentContent();
                avDoc.Icon = tab.AvalonTabIcon;
                avDoc.Title = equipmentString;
                avDoc.ToolTip = tab.AvalonTabTitle;

                avDoc.Content = element;
                avDoc.Show(DockManager);

                SetInstantaneousButtonStatus(true);

                avDoc.Tag = tab;
                // Records the meter selected when the document opened, so the document can later
                // reselect it.
                tab.AvalonMeter = this.SelectedMeter;
                tab.IsDocumentOpen = true;

                // A floating document clears the list selection, which through
                // selectedMeterChanged disables the groups and calls ShowNullTab. A docked
                // document reselects its own meter and its ribbon tab, which assumes the tab is a
                // RibbonTabItem.
                avDoc.IsActiveContentChanged += (s, e) => {
                    if (avDoc.IsActiveContent)
                        avDoc.Focus();

                    if (((AvalonDock.DocumentContent) s).IsFloating) {
                        this.clv.SelectedItem = null;
                    }
                    else {
                        this.clv.SelectedItem = tab.AvalonMeter;
                        (tab as RibbonTabItem).IsSelected = true;
                    }

                };

                // A document closed directly by the user also marks its tab closed and closes the
                // tab.
                avDoc.Closed += (s, ev) => {
                    IInstantaneousTab instTab = (s as AvalonDock.DocumentContent).Tag as IInstantaneousTab;

                    if (instTab != null) {
                        instTab.IsDocumentOpen = false;
                        instTab.Close();
                    }
                };

                // Applies the same floating and docked selection rule whenever the document is
                // floated or docked back.
                avDoc.IsFloatingChanged += (s, e) => {
                    if (((AvalonDock.DocumentContent) s).IsFloating) {
                        this.clv.SelectedItem = null;
                    }
                    else {
                        this.clv.SelectedItem = tab.AvalonMeter;
                        (tab as RibbonTabItem).IsSelected = true;
                    }
                };

                avDoc.Focus();
            } else {
                doc.Focus();
            }
        }

        #endregion

        #region WINDOW_ORGANIZE
        
        /// <summary>
        /// Pushes the list selection into SelectedMeter, which fires selectedMeterChanged. An empty
        /// selection gives null.
        /// </summary>
        private void clv_SelectionChanged(object sender, SelectionChangedEventArgs e) {
            this.SelectedMeter = this.clv.SelectedItem as CustomListViewItem;
        }

        /// <summary>
        /// Moves every document into one new pane. The existing panes are snapshotted before the
        /// new pane is added, so only the old ones are removed afterwards. Walking from the last
        /// index down keeps the remaining indexes valid if hiding a document takes it out of
        /// Documents.
        /// </summary>
        internal void GroupSameWindow() {
            var currentDocuments = this.DockManager.Documents;

            if (currentDocuments.Count > 0) {
                var docPanes = this.resizingPanel.Children.Cast<UIElement>().Where(x => x is AvalonDock.DocumentPane).ToArray();
                AvalonDock.DocumentPane dpc = new AvalonDock.DocumentPane();

                this.resizingPanel.Children.Add(dpc);

                for (int i = this.DockManager.Documents.Count - 1; i >= 0; i--) {
                    var document = this.DockManager.Documents[i];
                    object tag = document.Tag;

                    // While the document is hidden its Tag holds false, so a handler that casts
                    // the Tag with as IInstantaneousTab gets null. If hiding raises the Closed
                    // handler, that handler then skips closing the tab. The real Tag is restored
                    // right after.
                    document.Tag = false;
                    document.Hide();
                    document.Tag = tag;

                    dpc.Items.Add(document);
                }

                for (int i = docPanes.Length - 1; i >= 0; i--) {
                    this.resizingPanel.Children.Remove(docPanes[i]);
                }
            }

            this.clv.SelectedItem = null;
        }

        /// <summary>
        /// Builds one new pane per distinct document title, that is, per equipment text. For
        /// documents titled A, B, A, this gives a pane holding the two A documents and a pane
        /// holding the B document. docsWithTitleEq is a lazy query, so each Count and ElementAt
        /// call rescans Documents.
        /// </summary>
        internal void GroupPerEquipment() {
            string[] distinctEquipments = this.DockManager.Documents.Select(x => x.Title).Distinct().ToArray();
            var docPanes = this.resizingPanel.Children.Cast<UIElement>().Where(x => x is AvalonDock.DocumentPane).ToArray();

            foreach (var eq in distinctEquipments) {
                AvalonDock.DocumentPane dpc = new AvalonDock.DocumentPane();

                this.resizingPanel.Children.Add(dpc);

                var docsWithTitleEq = this.DockManager.Documents.Where(x => x.Title == eq);

                for (int i = docsWithTitleEq.Count() - 1; i >= 0; i--) {
                    var document = docsWithTitleEq.ElementAt(i);
                    object tag = document.Tag;

                    document.Tag = false;
                    document.Hide();
                    document.Tag = tag;

                    dpc.Items.Add(document);
                }
            }

            // The old panes are removed only when at least one new pane was created, so with no
            // documents the layout is left as it is.
            if (distinctEquipments.Count() > 0) {
                for (int i = docPanes.Length - 1; i >= 0; i--) {
                    this.resizingPanel.Children.Remove(docPanes[i]);
                }
            }

            this.clv.SelectedItem = null;
        }

        #endregion

        #region GENERAL

        /// <summary>
        /// Resumes or stops the reading of every docked document's tab. Each document's Tag must be
        /// an IInstantaneousTab, as AddDocumentContent sets it.
        /// </summary>
        internal void CurrentReadings(bool startReadings) {
            foreach (var doc in this.DockManager.Documents) {
                var tab = doc.Tag as IInstantaneousTab;
                if (startReadings) tab.ResumeReading();
                else tab.StopReading();
            }
        }

        /// <summary>
        /// Set by ReloadTabs to the InstantaneaUI of the meter whose tabs were built last.
        /// </summary>
        private InstantaneaUI ui;

        #endregion
    }
}
