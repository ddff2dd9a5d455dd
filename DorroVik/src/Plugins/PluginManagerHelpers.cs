/*
 * Connects plugin exports found through MEF to ribbon buttons and shows details about one plugin.
 * MyPluginCaller and MyPluginCloser each hold one plugin's lazy export and the PluginManager. Each
 * hooks a button's Click, so a press either starts the plugin through the manager or closes it and
 * resets the main window. PluginInformationWindow fills its text properties from the manager's
 * cached descriptors, then queries the manager's service on a background thread.
 * SafeDirectoryCatalog builds one MEF catalog from the DLLs under a folder, skipping assemblies
 * that fail to load or export nothing.
 */
using Fluent;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.ComponentModel.Composition.Primitives;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Printing;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace DorroVik.Plugins
{
    /// <summary>
    /// Binds one button to starting one plugin; the Lazy is handed to PluginManager.StartPlugin
    /// unchanged, and its Value is never read here.
    /// </summary>
    class MyPluginCaller
    {
        Lazy<Core.Plugins.IPlugin, IDictionary<string, object>> _pluginStruct;
        PluginManager _manager;
        /// <summary>
        /// Both arguments are required; either one being null throws before any field is set.
        /// </summary>
        public MyPluginCaller(Lazy<Core.Plugins.IPlugin, IDictionary<string, object>> own, PluginManager mng)
        {
            if (own == null) throw new ArgumentNullException("Plugin cannot be null");
            if (mng == null) throw new ArgumentNullException("Manager cannot be null");
            _pluginStruct = own;
            _manager = mng;
        }
        public void RegisterClickEvent(ButtonBase btn)
        {
            btn.Click += OnPluginBtnClick;
        }
        void OnPluginBtnClick(object src, RoutedEventArgs evt)
        {
            _manager.StartPlugin(_pluginStruct);
        }
    }

    /// <summary>
    /// Binds a close button for one plugin and undoes the plugin's presence in the main window: it
    /// closes the plugin, empties its panel, hides its ribbon group and calls the main window's
    /// reset methods.
    /// </summary>
    class MyPluginCloser
    {
        Lazy<Core.Plugins.IPlugin, IDictionary<string, object>> _plugin;

        PluginManager _manager;

        /// <summary>
        /// _tab and _ribbonTabItem are assigned only by the three-argument RegisterCloseEvent, and
        /// the click handler reads both.
        /// </summary>
        RibbonTabItem _tab;
        RibbonTabItem _ribbonTabItem;

        public MyPluginCloser(Lazy<Core.Plugins.IPlugin, IDictionary<string, object>> own, PluginManager mng)
        {
            if (own == null) throw new ArgumentNullException("Plugin cannot be null");
            if (mng == null) throw new ArgumentNullException("Manager cannot be null");
            _plugin = own;
            _manager = mng;
        }
        public void RegisterCloseEvent(ButtonBase btn)
        {
            btn.Click += OnPluginBtnClick;
        }
        void OnPluginBtnClick(object src, RoutedEventArgs evt)
        {
            // IsClosing is raised only for plugins implementing IPluginSignalsClosure, stays true
            // while ClosePlugin runs, and is cleared right after it returns.
            if (_plugin.Value is Core.Plugins.IPluginSignalsClosure) (_plugin.Value as Core.Plugins.IPluginSignalsClosure).IsClosing = true;
            _plugin.Value.ClosePlugin();
            if (_plugin.Value is Core.Plugins.IPluginSignalsClosure) (_plugin.Value as Core.Plugins.IPluginSignalsClosure).IsClosing = false;
            // The metadata must hold "UsesMainGrid" as a bool. When it is true and the plugin has
            // a panel, RemoveRange from index 0 with the full count removes every child of that
            // panel.
            if ((bool)(_plugin.Metadata["UsesMainGrid"]) && _plugin.Value.Panel != null) _plugin.Value.Panel.Children.RemoveRange(0, _plugin.Value.Panel.Children.Count);
            // After the plugin is closed, the contextual group of _tab is collapsed. The main
            // window then runs UpdateEquipStatus, DesbloquearTabs and RemoveFilhosExcetoRibbon
            // with _ribbonTabItem, in that order.
            _tab.Group.Visibility = Visibility.Collapsed;
            (Application.Current.MainWindow as MainWindow).UpdateEquipStatus();
            (Application.Current.MainWindow as MainWindow).DesbloquearTabs();
            (Application.Current.MainWindow as MainWindow).RemoveFilhosExcetoRibbon(_ribbonTabItem);
        }

        /// <summary>
        /// Besides hooking the click, this overload stores the tab whose Group the handler
        /// collapses and the tab passed to RemoveFilhosExcetoRibbon.
        /// </summary>
        internal void RegisterCloseEvent(Fluent.Button btnExitContext, RibbonTabItem tab, RibbonTabItem ribbonTabItem)
        {
            btnExitContext.Click += OnPluginBtnClick;
            _tab = tab;
            _ribbonTabItem = ribbonTabItem;
        }
    }

    /// <summary>
    /// Interaction logic for PluginInformation.xaml
    /// </summary>
    public partial class PluginInformationWindow : Window
    {
        public Lazy<Core.Plugins.IPlugin, IDictionary<string, object>> Plugin { get; set; }
        public string PluginVersion { get; set; }
        public string MinSWVersion { get; set; }
        public string MaxSWVersion { get; set; }
        public string Changes { get; set; }

        /// <summary>
        /// The properties are filled before InitializeComponent so the XAML bindings read their
        /// final values; these auto-properties raise no change notification of their own.
        /// </summary>
        public PluginInformationWindow(Lazy<Core.Plugins.IPlugin, IDictionary<string, object>> plugin)
        {
            Plugin = plugin;
            // Looks up the cached descriptor whose PluginID equals the plugin's ID, and a null
            // descriptor list counts as no match. Reading plugin.Value creates the plugin instance
            // if it does not exist yet.
            var pluginInfo = PluginManager.Default.PluginDescriptors != null ? PluginManager.Default.PluginDescriptors.FirstOrDefault(x => x.PluginID == plugin.Value.ID) : null;
            if(pluginInfo != null)
            {
                // Version is copied as it is, while the other three fields fall back to "-" when
                // the descriptor leaves them null.
                PluginVersion = pluginInfo.Version;
                MinSWVersion = pluginInfo.MinSWVersion ?? "-";
                MaxSWVersion = pluginInfo.MaxSWVersion ?? "-";
                Changes = pluginInfo.Changes ?? "-";
            }
            else
            {
                PluginVersion = "-";
                MinSWVersion = "-";
                MaxSWVersion = "-";
                Changes = "-";
            }
            InitializeComponent();
            LoadInformation();
        }

        /// <summary>
        /// Runs the service query on a BackgroundWorker and passes Plugin as the argument, so
        /// bw_DoWork reads nothing from the window itself.
        /// </summary>
        private void LoadInformation()
        {
            var worker = new BackgroundWorker();
            worker.DoWork += bw_DoWork;
            worker.RunWorkerCompleted += bw_RunWorkerCompleted;
            worker.RunWorkerAsync(Plugin);
        }

        private void bw_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            var info = e.Result as PluginManagerSvc.PluginVersionDescriptor;
        }

        private void bw_DoWork(object sender, DoWorkEventArgs e)
        {
            try
            {
                // Sends one (ID, version) pair to RetrievePluginDescriptors and keeps its first
                // descriptor. The version is null when the metadata has no "PluginVersion" key.
                var pl = e.Argument as Lazy<Core.Plugins.IPlugin, IDictionary<string, object>>;
                var ID = pl.Value.ID;
                string Ver = pl.Metadata.ContainsKey("PluginVersion") ? (string)pl.Metadata["PluginVersion"] : null;
                KeyValuePair<int, string> kvp = new KeyValuePair<int, string>(ID, Ver);


                e.Result = PluginManager.Default.PluginManagerService.Service.RetrievePluginDescriptors(new[] {kvp}).FirstOrDefault();
            }
            catch (Exception)
            {
                // Any exception, from the service or from reading the plugin, ends as a null
                // Result and not as the completed event's Error.
                e.Result = null;
            }
        }
        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void Window_KeyDown_1(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // Enter and Escape both close the window in the same way as the OK button.
            if (e.Key == System.Windows.Input.Key.Enter || e.Key == System.Windows.Input.Key.Escape) btnOK_Click(sender, e);
        }
    }

    /// <summary>
    /// Wraps an AggregateCatalog that is built once in the constructor, so DLLs added to the folder
    /// later are not picked up.
    /// </summary>
    public class SafeDirectoryCatalog : ComposablePartCatalog
    {
        private readonly AggregateCatalog _catalog;

        public SafeDirectoryCatalog(string directory)
        {
            // The search covers subfolders too. A missing directory throws here, outside the
            // per-file try, so the constructor fails.
            var files = Directory.EnumerateFiles(directory, "*.dll", SearchOption.AllDirectories);

            _catalog = new AggregateCatalog();

            foreach (var file in files)
            {
                try
                {
                    // Each file gets its own AssemblyCatalog, so a bad assembly drops only that
                    // file. Any exception from loading it or reading its parts skips it silently,
                    // and an assembly with zero parts is skipped as well.
                    var asmCat = new AssemblyCatalog(file);

                    //Force MEF to load the plugin and figure out if there are any exports
                    // good assemblies will not throw the RTLE exception and can be added to the catalog
                    if (asmCat.Parts.ToList().Count > 0)
                        _catalog.Catalogs.Add(asmCat);
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>
        /// Returns the aggregate's parts, so only assemblies accepted in the constructor contribute
        /// exports.
        /// </summary>
        public override IQueryable<ComposablePartDefinition> Parts
        {
            get
            {
                return _catalog.Parts;
            }
        }
    }
}
