using DorroVik.Core.Plugins;
using DorroVik.DataView.Charts;
using DorroVik.DataView.Reports;
using DorroVik.Param;
using DorroVik.PluginManagerSvc;
using DorroVik.Projects.Equipments;
using DorroVik.StatusServices;
using DorroVik.Themes;
using DorroVik.Welcome;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.ComponentModel.Composition.Primitives;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
namespace DorroVik.Plugins
{
    /// <summary>
    /// Holds the ribbon-side plugin state: MEF fills SimplePlugins in Start, then Launch places
    /// buttons and tabs; StartPlugin runs on each button click.
    /// </summary>
    [Obfuscation(Feature = "renaming", ApplyToMembers = false)]
    public class PluginManager : System.ComponentModel.INotifyPropertyChanged
    {
        private static PluginManager _defaultPluginManager;
        /// <summary>
        /// Plugins sem utilizar equipamentos
        /// </summary>
        [ImportMany(AllowRecomposition = true)]
        [Obfuscation(Feature = "renaming")]
        public IEnumerable<Lazy<IPlugin, IDictionary<string, object>>> SimplePlugins { get; set; }

        private CompositionContainer _container;


        /// <summary>
        /// Keyed by each plugin's button header text, so two plugins with the same header share one
        /// entry. The value is the result of the most recent version check for that plugin.
        /// </summary>
        [Obfuscation(Feature = "renaming")]
        public Dictionary<string, bool> PluginVersionCompatibility = new Dictionary<string, bool>();
        private Fluent.Ribbon _ribbon;
        private PluginManagerService _service;
        public MainWindow MainWindow { private get; set; }
        /// <summary>
        /// One image instance shared by every exit button that Launch creates.
        /// </summary>
        private static readonly BitmapImage ExitContextButtonImage = new BitmapImage(new Uri("img\\32_close_context.png", UriKind.Relative));
        /// <summary>
        /// Instance default para esta classe.
        /// </summary>
        [Obfuscation(Feature = "renaming")]
        public static PluginManager Default
        {
            // Created on first access. The code inside this class also reaches the service and the
            // compatibility table through Default.
            get
            {
                if (_defaultPluginManager == null)
                    _defaultPluginManager = new PluginManager();
                return _defaultPluginManager;
            }
        }
        internal PluginManagerService PluginManagerService
        {
            get
            {
                if (_service == null)
                    _service = new PluginManagerService();
                return _service;
            }
        }
        internal PluginVersionDescriptor[] PluginDescriptors { get; set; }

        /// <summary>
        /// Only plugins that need a connected or multiple equipment, and do not return a meter,
        /// follow b; every other plugin's button is always enabled. Reading Value creates the
        /// plugin if it does not exist yet.
        /// </summary>
        public void EnableButtons(bool b)
        {
            // SimplePlugins stays null when the plugins folder does not exist, because composition
            // never runs.
            if (SimplePlugins == null)
                return;

            foreach (var plugin in SimplePlugins)
            {
                try
                {
                    // A plugin that throws here is skipped, so one broken plugin cannot leave the
                    // remaining buttons in the wrong state.
                    plugin.Value.Button.IsEnabled = (plugin.Value is IPluginWithConnectedEquipment || plugin.Value is IPluginWithMultipleEquipment) &&
                        !(plugin.Value is IPluginReturnsMeter) ? b : true;
                }
                catch { }
            }
        }
        /// <summary>
        /// Inicia o gerenciamento de plugins e a composição do componente MEF. Método necessário para o funcionamento dos plugins.
        /// </summary>
        /// <param name="Ribbon">Ribbon corrente no qual se encontram os tabs a serem administrados.</param>
        public void Start(Fluent.Ribbon Ribbon)
        {
            _ribbon = Ribbon;
            AggregateCatalog catalog = new AggregateCatalog();
            // Adds all the parts found in the same assembly as the App class
            catalog.Catalogs.Add(new AssemblyCatalog(typeof(App).Assembly));

            // Load assemblies from the plugins directory
            string path = AppDomain.CurrentDomain.BaseDirectory + "plugins";
            // Without a plugins folder there is no container, Launch never runs and no exit
            // handler is registered.
            if (Directory.Exists(path))
            {
                var dc = new SafeDirectoryCatalog(path);
                catalog.Catalogs.Add(dc);
                _container = new CompositionContainer(catalog);
                try
                {
                    // ComposeParts fills SimplePlugins, and Launch depends on it. The exit handler
                    // is registered only after both succeed, so OnApplicationExit always finds a
                    // container.
                    this._container.ComposeParts(this);
                    Launch();
                    Application.Current.Exit += new ExitEventHandler(this.OnApplicationExit);
                }
                catch (CompositionException compositionException)
                {
                    // Composition failures are only written to the console; the application
                    // continues without plugins.
                    Console.WriteLine(compositionException.ToString());
                }
                catch (ReflectionTypeLoadException composeEx)
                {
                    Console.WriteLine(composeEx.ToString());
                }
            }
        }

        private void OnApplicationExit(object sender, ExitEventArgs e)
        {
            _container.Dispose();
        }
        /// <summary>
        /// Efetua o lançamento do plugin na interface, carregando abas e botão apropriados
        /// </summary>
        private void Launch()
        {

            // First pass: place the buttons and tabs of plugins that pass validation and the
            // version range. A button already in its group box is not added twice. A group box
            // name with no match throws; the plugin is then skipped by the catch below.
            foreach (var plugin in SimplePlugins)
            {
                try
                {
                    if (ThemeLoader.EmbeddedPlugins.Contains(plugin.Metadata["Name"] as string) || Validation.ValidatePlugin(plugin))
                    {
                        if (plugin.Value != null && IsPluginSupportedInThisVersion(plugin) && !IsPluginAlreadyInitialized(plugin))
                        {
                            // Uses the plugin's own IsEnabled. The third pass below overwrites it
                            // only after this pass has run.
                            if (!plugin.Value.IsEnabled)
                                continue;

                            RetrieveGroupBoxByName(plugin.Metadata["GroupBoxName"] as string)
                                .Items.Add(plugin.Value.Button);
                            RetrieveGroupBoxByName(plugin.Metadata["GroupBoxName"] as string)
                                .Visibility = Visibility.Visible;
                            // The click handler holds a reference to the caller, which keeps it
                            // alive.
                            var plg = new MyPluginCaller(plugin, this);
                            plg.RegisterClickEvent(plugin.Value.Button);
                            // The contextual group is added before the tabs so that each tab can
                            // be attached to it.
                            _ribbon.ContextualGroups.Add(plugin.Value.PluginContextualTabGroup);
                            // Tabs is enumerated right after this call, so it must be built here.
                            plugin.Value.BuildTabItems();
                            foreach (var ribbonTab in plugin.Value.Tabs)
                            {
                                // HasExitButton must be a bool. A missing key throws and ends this
                                // plugin's setup, but tabs added before that remain in the ribbon.
                                if ((bool)plugin.Metadata["HasExitButton"])
                                {
                                    var btnPlgClose = new Fluent.Button { Header = Utils.StringLocalizavel("BUTTON_FecharEdicao"), LargeIcon = new Image { Source = ExitContextButtonImage } };
                                    var plgCloser = new MyPluginCloser(plugin, this);
                                    plgCloser.RegisterCloseEvent(btnPlgClose, ribbonTab, RetrieveTabByName(plugin.Metadata["TabName"] as string));
                                    var rrbGroup = new Fluent.RibbonGroupBox();
                                    rrbGroup.Items.Add(btnPlgClose);
                                    ribbonTab.Groups.Add(rrbGroup);
                                }
                                _ribbon.Tabs.Add(ribbonTab);
                                ribbonTab.Group = plugin.Value.PluginContextualTabGroup;
                            }
                        }
                    }
                }
                catch { /*plugin not valid*/ }
            }

            // Second pass: collect the ID and version of every composed plugin, including ones
            // skipped above. The version is null when no PluginVersion metadata is present.
            List<KeyValuePair<int, string>> keyValuePairsPlugin = new List<KeyValuePair<int, string>>();
            foreach (var plugin in SimplePlugins)
            {
                try
                {
                    int pvid = plugin.Value.ID;
                    string version = plugin.Metadata.ContainsKey("PluginVersion") ? (plugin.Metadata["PluginVersion"] as string) : null;
                    KeyValuePair<int, string> pair = new KeyValuePair<int, string>(pvid, version);
                    keyValuePairsPlugin.Add(pair);
                    if (plugin.Value is IPluginWithWidgets)
                    {
                        // An exception stops this plugin's remaining widgets but not the other
                        // plugins.
                        foreach (var wid in (plugin.Value as IPluginWithWidgets).LoadNewWidgetsDict())
                        {
                            WidgetDescriptor.WidgetsFromPlugins.Add(wid.Key, wid.Value);
                        }
                    }
                }
                catch { /* error trying to retrieve bare minimum information about plugin*/ }
            }
            try
            {
                // Synchronous web service call on the calling thread. Any failure leaves
                // PluginDescriptors null, so readers must handle null.
                PluginDescriptors = Default.PluginManagerService.Service.RetrievePluginDescriptors(keyValuePairsPlugin.ToArray());
            }
            catch
            {
                PluginDescriptors = null;
            }
            // Third pass: IsEnabled becomes the same validation result as the first pass, with no
            // version check.
            foreach (var plugin in SimplePlugins)
            {
                try
                {
                    plugin.Value.IsEnabled = ThemeLoader.EmbeddedPlugins.Contains(plugin.Metadata["Name"] as string) || Validation.ValidatePlugin(plugin);
                }
                catch { /* error trying to validate plugin*/ }
            }
            // Bindings on SimplePlugins refresh only after all three passes.
            PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs("SimplePlugins"));
        }

        /// <summary>
        /// Completion step of the background descriptor query. The result is null if the query
        /// failed.
        /// </summary>
        private void bw_RunWorkerCompleted(object sender, System.ComponentModel.RunWorkerCompletedEventArgs e)
        {
            PluginDescriptors = e.Result as PluginVersionDescriptor[];
        }


        /// <summary>
        /// Builds the same ID and version list as Launch. Unlike Launch, it has no per-plugin try,
        /// so a plugin that throws here stops the whole list.
        /// </summary>
        private void bw_DoWork(object sender, System.ComponentModel.DoWorkEventArgs e)
        {
            List<KeyValuePair<int, string>> keyValuePairsPlugin = new List<KeyValuePair<int, string>>();
            foreach (var plugin in SimplePlugins)
            {
                int pvid = plugin.Value.ID;
                string version = plugin.Metadata.ContainsKey("PluginVersion") ? (plugin.Metadata["PluginVersion"] as string) : null;
                KeyValuePair<int, string> pair = new KeyValuePair<int, string>(pvid, version);
                keyValuePairsPlugin.Add(pair);
            }
            try
            {
                e.Result = Default.PluginManagerService.Service.RetrievePluginDescriptors(keyValuePairsPlugin.ToArray());
            }
            catch
            {
                e.Result = null;
            }
        }

        /// <summary>
        /// With no SoftwareMinVersion every version is accepted, even when a maximum is set. The
        /// bounds are inclusive Version comparisons: with min "2.1" and max "2.5", version 2.3
        /// passes and 2.6 fails. Version 2.5.1 also fails, because 2.5 has no build part and sorts
        /// lower. A malformed version string throws.
        /// </summary>
        private bool IsPluginSupportedInThisVersion(Lazy<IPlugin, IDictionary<string, object>> plugin, Version CurrentVersion = null)
        {
            Version _currentV = CurrentVersion == null ? Publish.CurrentSoftwareVersion : CurrentVersion;
            Version minv = plugin.Metadata.ContainsKey("SoftwareMinVersion") ?
                new Version(plugin.Metadata["SoftwareMinVersion"] as string) : null;
            Version maxv = plugin.Metadata.ContainsKey("SoftwareMaxVersion") ?
                new Version(plugin.Metadata["SoftwareMaxVersion"] as string) : null;
            bool value = false;
            if (minv == null) { value = true; }
            else { 
                if (maxv == null) value = _currentV >= minv; 
                else value = _currentV >= minv && _currentV <= maxv; 
                }
            // Also runs for IsPluginSupported checks against other versions, so the entry holds
            // the last version checked. A non-string header gives a null key, which the dictionary
            // rejects.
            if (Default.PluginVersionCompatibility.ContainsKey(plugin.Value.Button.Header as string)) Default.PluginVersionCompatibility[plugin.Value.Button.Header as string] = value;
            else Default.PluginVersionCompatibility.Add(plugin.Value.Button.Header as string, value);
            return value;
        }
        /// <summary>
        /// Check against any version, not just the running one. It updates
        /// PluginVersionCompatibility as a side effect.
        /// </summary>
        public bool IsPluginSupported(Lazy<IPlugin, IDictionary<string, object>> plugin, Version version)
        {
            return IsPluginSupportedInThisVersion(plugin, version);
        }

        /// <summary>
        /// "Initialized" means the button is already in its group box. A group box name with no
        /// match throws.
        /// </summary>
        private bool IsPluginAlreadyInitialized(Lazy<IPlugin, IDictionary<string, object>> plugin)
        {
            return RetrieveGroupBoxByName(plugin.Metadata["GroupBoxName"] as string).Items.Contains(plugin.Value.Button);
        }

        #region PluginStarter

        /// <summary>
        /// Runs on a plugin button click. A cancelled equipment choice ends it before any status or
        /// tab change.
        /// </summary>
        internal void StartPlugin(Lazy<IPlugin, IDictionary<string, object>> plugin)
        {
            if (!PrepareParameters(plugin.Value))
                return;

            if (plugin.Value.IsPluginAvailableWithinThisContext())
            {
                StatusHandler.Default.Status = new ActivityStatus { Title = "Plugin " + $"{(plugin.Metadata["Name"] as string)}" + " aberto." };
                // LocksOtherTabs must be a bool metadata value.
                if ((bool)plugin.Metadata["LocksOtherTabs"])
                {
                    (Application.Current.MainWindow as MainWindow).BlocksAllTabsExceptDataTabs(plugin.Value.Tabs);
                }
                plugin.Value.PluginContextualTabGroup.Visibility = Visibility.Visible;
                // Throws if the plugin has no enabled tab.
                _ribbon.SelectedTabItem = plugin.Value.Tabs.Where(o => o.IsEnabled).First();
            }
            else
            {
                MessageBox.Show(plugin.Value.ErrorMessage);
            }
        }

        /// <summary>
        /// Wires the host callbacks a plugin asks for through its interfaces. This runs on every
        /// start, so each start assigns the callbacks again. It returns false only from the
        /// connected-equipment step.
        /// </summary>
        private bool PrepareParameters(IPlugin plugin)
        {
            //materializa interfaces IPluginWithConnectedEquipment, IPluginWithMultipleEquipment e IPluginReturnsMeter
            #region ITypeOfEquipmentPlugins
            if (plugin is IPluginWithConnectedEquipment)
            {
                var mainW = Application.Current.MainWindow as MainWindow;
                DorroVik.Param.ChooseEquipmentWindow cew = new ChooseEquipmentWindow(mainW.ConnectedEquipments, DefEquipamentos.EquipmentCapability.ModbusRegisters, plugin.Button.Header as string, Utils.StringLocalizavel("CHOOSEWINDOW_PluginDesc"));
                cew.Owner = mainW;
                var results = cew.ShowDialog();
                // ShowDialog returns a nullable bool; only an explicit false aborts, a null result
                // continues.
                if (results == false)
                    return false;

                // A plugin that returns a meter may continue with no equipment chosen;
                // CurrentEquipment then becomes null.
                if (cew.ChosenEquipment == null)
                    if (!(plugin is IPluginReturnsMeter))
                        return false;

                mainW.CurrentEquipment = cew.ChosenEquipment;
                // The context status is shown only when there are several equipments to tell
                // apart.
                if (mainW.ConnectedEquipments.Count > 1)
                    mainW.UpdateContextStatus(plugin.Button, mainW.CurrentEquipment);

            (plugin as IPluginWithConnectedEquipment).AssignEquipment(mainW.CurrentEquipment);
                
            }
            #region ITypeOfEquipmentWithDelegate
            // Uses the MainWindow property, which must be set before a plugin starts; the branch
            // above uses Application.Current.MainWindow.
            if (plugin is IPluginWithMultipleEquipment)
            {
                (plugin as IPluginWithMultipleEquipment).AssignMeters(MainWindow.ConnectedEquipments.ToList());
            }
            if (plugin is IPluginReturnsMeter)
            {
                (plugin as IPluginReturnsMeter).AssignDelegateToReturnEquipment(m =>
                {

                    // Plugins may call these callbacks from their own threads. BeginInvoke at Send
                    // priority followed by Wait blocks the caller until the UI thread has run the
                    // work. The loop repeats Wait until the status is Completed.
                    var p = Application.Current.Dispatcher.BeginInvoke(new Action<Core.Meter>(
                        (meter) =>
                        {
                            var mainW = Application.Current.MainWindow as MainWindow;
                            // For multiple-equipment plugins a returned meter toggles: if
                            // connected it is disconnected, otherwise it becomes current.
                            if (plugin is IPluginWithMultipleEquipment)
                            {
                                if (mainW.ConnectedEquipments.Contains(meter))
                                    mainW.ConnManager.DisconnectEquipment(meter);
                                else
                                    mainW.CurrentEquipment = meter;
                            }
                            else
                            {
                                mainW.CurrentEquipment = meter;
                                if (meter != null && mainW.ConnectedEquipments.Count > 1)
                                    mainW.UpdateContextStatus(plugin.Button, meter);
                            }
                            // Clears the context status once nothing is connected.
                            if (mainW.ConnectedEquipments.Count == 0)
                                mainW.ClearContextStatus();
                        }), System.Windows.Threading.DispatcherPriority.Send, new object[] { m });
                    while (p.Wait() != System.Windows.Threading.DispatcherOperationStatus.Completed)
                        continue;
                });
            }
            #endregion
            #region SpecialInterfacesDelegateAssign
            if (plugin is IPluginWithEquipmentList)
            {
                (plugin as IPluginWithEquipmentList).AssignDelegateToListRetrieval(() =>
                {
                    var p = Application.Current.Dispatcher.BeginInvoke(new Func<EquipmentList>(
                        () =>
                        {
                            // Plugins always get a list, which is empty when there is no default.
                            return DorroVik.Projects.Equipments.EquipmentList.Default ?? new EquipmentList();
                        }), System.Windows.Threading.DispatcherPriority.Send);
                    while (p.Wait() != System.Windows.Threading.DispatcherOperationStatus.Completed)
                        continue;
                    return p.Result as EquipmentList;
                });
            }
            if (plugin is IPluginWithShortcuts)
            {
                (plugin as IPluginWithShortcuts).AssignDelegateToShortcut((type, sender) =>
                {
                    var p = Application.Current.Dispatcher.BeginInvoke(new Action<ShortcutType, DependencyObject>(
                     (t, s) =>
                     {
                         if (t == ShortcutType.Parametrization)
                         {
                             (Application.Current.MainWindow as MainWindow).OpenParameterization(s,
                                 (src, evn) =>
                                 {
                                     (Application.Current.MainWindow as MainWindow).BlocksAllTabsExceptDataTabs(plugin.Tabs);
                                 }, (Application.Current.MainWindow as MainWindow).CurrentEquipment);
                         }
                     }), System.Windows.Threading.DispatcherPriority.Send, new object[] { type, sender });
                    while (p.Wait() != System.Windows.Threading.DispatcherOperationStatus.Completed)
                        continue;
                });
            }
            if (plugin is IPluginWithProject)
            {
                (plugin as IPluginWithProject).AssignDelegateToProjectRetrieval(() =>
                {
                    var p = Application.Current.Dispatcher.BeginInvoke(new Func<Project>(
                        () =>
                        {
                            return (Application.Current.MainWindow as MainWindow).CurrentProject;
                        }), System.Windows.Threading.DispatcherPriority.Send);
                    while (p.Wait() != System.Windows.Threading.DispatcherOperationStatus.Completed)
                        continue;
                    return (Project)p.Result;
                });
            }
            if (plugin is IPluginWithLogin)
            {
                (plugin as IPluginWithLogin).AssignDelegateToGetSession(() =>
                {
                    // The login prompt must run on the UI thread. If the user still is not logged
                    // in, the plugin gets null.
                    if (!Login.Credentials.IsLoggedIn) Application.Current.Dispatcher.Invoke(() => Login.Credentials.PromptLogin());
                    if (!Login.Credentials.IsLoggedIn) return null;
                    return Login.Credentials.Session;
                });
            }
            if (plugin is IPluginWithEquipmentDefs)
            {
                (plugin as IPluginWithEquipmentDefs).AssignDelegateEquipmentDefRetrieval(inp => null);
            }
            #endregion
            #region UsesMainGridInterface
            if (plugin is IPluginUsesMainGrid)
            {
                (plugin as IPluginUsesMainGrid).AssignDelegateToGridConstruction(g =>
                {
                    var p = Application.Current.Dispatcher.BeginInvoke(new Action<Grid>(
                        grid =>
                        {
                            var main = Application.Current.MainWindow as MainWindow;
                            // Every child except the ribbon is removed before the plugin's grid is
                            // shown.
                            main.RemoveFilhosExcetoRibbon((Fluent.RibbonTabItem)null);
                            main.SetMainGridContent(grid);
                        }), System.Windows.Threading.DispatcherPriority.Send, new object[] { g });
                    while (p.Wait() != System.Windows.Threading.DispatcherOperationStatus.Completed)
                        continue;
                });
                (plugin as IPluginUsesMainGrid).AssignDelegateToGridDestruction(() =>
                {
                    var p = Application.Current.Dispatcher.BeginInvoke(new Action(
                        () =>
                        {
                            var main = Application.Current.MainWindow as MainWindow;
                            // Tolerates a main window that is not a MainWindow.
                            if (main != null)
                                main.RemoveFilhosExcetoRibbon((Fluent.RibbonTabItem)null);
                        }), System.Windows.Threading.DispatcherPriority.Send);
                    while (p.Wait() != System.Windows.Threading.DispatcherOperationStatus.Completed)
                        continue;
                });
            }
            #endregion
            #region ColetorInfoInterfaces
            if (plugin is IPluginLoadingReport)
            {
                (plugin as IPluginLoadingReport).AssignDelegateToLoadReport(
                    url =>
                    {
                        var p = Application.Current.Dispatcher.BeginInvoke(new Action<object>(
                        u =>
                        {
                            // Message layout: [ReportAction, Stream, int] to open, [ReportAction,
                            // Stream, int, string name] to export. Any other first element throws
                            // on the UI thread.
                            object[] vals = (object[])u;
                            if (!(vals[0] is ReportView.ReportAction))
                            {
                                throw new NotImplementedException("Formato da mensagem está errado");
                            }
                            switch ((ReportView.ReportAction)vals[0])
                            {
                                case ReportView.ReportAction.OpenReport:
                                    var strm = (Stream)vals[1];
                                    var fav = (int)vals[2];
                                    MainWindow.OpenReport(strm, fav);
                                    break;
                                case ReportView.ReportAction.ExportReport:
                                    var strmRel = (Stream)vals[1];
                                    var favRel = (int)vals[2];
                                    var relName = (string)vals[3];
                                    MainWindow.ExportLotReport(strmRel, favRel, relName);
                                    break;
                                default:
                                    throw new NotImplementedException("Ação não definida");
                            }
                        }), System.Windows.Threading.DispatcherPriority.Send, new object[] { url });
                        // A single Wait, unlike the loops used by the callbacks above.
                        p.Wait();
                    });
            }
            if (plugin is IPluginLoadingTable)
            {
                (plugin as IPluginLoadingTable).AssignDelegateToLoadTable(
                    blobFromPlugin =>
                    {
                        var p = Application.Current.Dispatcher.BeginInvoke(new Action<object>(
                        blob => MainWindow.OpenTableFromPlugin(blob as DorroVik.Data.SuperBlob)
                            ), System.Windows.Threading.DispatcherPriority.Send, new object[] { blobFromPlugin });
                        p.Wait();
                    });
            }
            if (plugin is IPluginLoadingChart)
            {
                (plugin as IPluginLoadingChart).AssignDelegateToLoadChart(
                    view =>
                    {
                        var p = Application.Current.Dispatcher.BeginInvoke(
                        new Action<object>(
                            VIEW =>
                            {
                                // Payload is [chart] or [chart, ChartType]; only an IUnknownChart
                                // can be opened.
                                object[] inArr = (object[])VIEW;
                                var chartView = inArr[0];
                                var type = ChartType.UnknownChart;
                                if (inArr.Count() == 2)
                                    type = (ChartType)inArr[1];
                                if (chartView is IUnknownChart)
                                    MainWindow.CreateChart(chartView as IUnknownChart);
                                else
                                    throw new NotImplementedException("IUnknownChart not found.");
                            }), System.Windows.Threading.DispatcherPriority.Send, new object[] { view });
                        p.Wait();
                    });
            }
            #endregion
            #endregion
            return true;
        }

        #endregion



        #region Helpers

        /// <summary>
        /// Flattens the group boxes of every tab and returns the first exact, case-sensitive name
        /// match, or null. An empty Tabs collection makes Aggregate throw.
        /// </summary>
        private Fluent.RibbonGroupBox RetrieveGroupBoxByName(string name)
        {
            return _ribbon.Tabs.Select(x => x.Groups)
                    .Aggregate((y, z) => y = y.Concat(z)
                    .ToObservableCollection()).Where(w => w.Name.Equals(name)).FirstOrDefault();
        }
        /// <summary>
        /// First tab with exactly this name, or null.
        /// </summary>
        private Fluent.RibbonTabItem RetrieveTabByName(string name)
        {
            return _ribbon.Tabs.Where(x => x.Name.Equals(name)).FirstOrDefault();
        }
        private Fluent.RibbonContextualTabGroup RetrieveContextualTabByName(string name)
        {
            return _ribbon.ContextualGroups.Where(x => x.Name.Equals(name)).FirstOrDefault();
        }


        #endregion

        #region nested class
        /// <summary>
        /// Links one plugin's button click to StartPlugin on its manager; null arguments are
        /// rejected.
        /// </summary>
        private class MyPluginCaller
        {
            private Lazy<IPlugin, IDictionary<string, object>> _pluginStruct;
            private PluginManager _manager;
            public MyPluginCaller(Lazy<IPlugin, IDictionary<string, object>> _own, PluginManager mng)
            {
                if (_own == null)
                    throw new ArgumentNullException("Plugin cannot be null");
                if (mng == null)
                    throw new ArgumentNullException("Manager cannot be null");
                _pluginStruct = _own;
                _manager = mng;
            }
            public void RegisterClickEvent(System.Windows.Controls.Primitives.ButtonBase btn)
            {
                btn.Click += new RoutedEventHandler(this.OnPluginBtnClick);
            }
            private void OnPluginBtnClick(object src, RoutedEventArgs evt)
            {
                _manager.StartPlugin(_pluginStruct);
            }
        }


        #endregion


        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
    }

}
