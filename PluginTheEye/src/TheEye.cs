/*
 * A plugin exported through MEF that adds a ribbon button and a contextual tab with a MultiViewTab
 * driven by a TheEyeLogic handler. The host assigns a meter, which makes the plugin available and
 * passes the meter to the handler. The grid build and destroy delegates are stored on the same
 * tab. The button, tab group and tab are static, so every instance shares them and their state.
 * The Panel and BuildGridContent members throw NotSupportedException.
 */
using Fluent;
using DorroVik.Core;
using DorroVik.Core.Plugins;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Windows.Media.Imaging;
using System.Windows.Threading;

namespace PluginTheEye {
    /// <summary>
    /// The host reads these metadata keys through MEF without creating the plugin. They place the
    /// button in the given tab and group box, and they declare that the plugin locks other tabs and
    /// has an exit button.
    /// </summary>
    [Export(typeof(IPlugin))]
    [ExportMetadata("SoftwareMinVersion", "2.6")]
    [ExportMetadata("Name", "PluginTheEye")]
    [ExportMetadata("PluginVersion", "1.0")]
    [ExportMetadata("UsesMainGrid", false)]
    [ExportMetadata("HasExitButton", true)]
    [ExportMetadata("TabName", "tabDados")]
    [ExportMetadata("GroupBoxName", "gbxInstantaneas")]    
    [ExportMetadata("LocksOtherTabs", true)]
    public class TheEye : IPlugin, IPluginUsesMainGrid, IPluginWithConnectedEquipment {
        static readonly int pluginID = 14;
        /// <summary>
        /// The pack URI loads the icon from this assembly's Resources folder, once, when the type
        /// is initialized.
        /// </summary>
        static readonly BitmapImage biLargeIcon = new BitmapImage(new Uri("pack://application:,,,/PluginTheEye;component/Resources/180-bar-graph.png", UriKind.Absolute));

        /// <summary>
        /// Localized text is read once, at type initialization, so a later culture change does not
        /// reach the header or tooltip.
        /// </summary>
        static readonly Fluent.Button PluginButton = new Fluent.Button() {
            Header = Utils.Loc("PLUGIN_AdvancedMonitoring"),
            LargeIcon = new Image() { Source = biLargeIcon, Height = 32, Width = 32 },
            ToolTip = new ScreenTip() {
                Title = Utils.Loc("PLUGIN_AdvancedMonitoring"),
                Text = Utils.Loc("PLUGIN_AdvancedMonitoringDesc")
            }
        };

        /// <summary>
        /// The group starts collapsed, and nothing in this class changes its visibility.
        /// </summary>
        static readonly RibbonContextualTabGroup tabGroup = new RibbonContextualTabGroup() {
            Header = Utils.Loc("PLUGIN_AdvancedMonitoring"),
            Visibility = Visibility.Collapsed,
            Background = Brushes.DarkKhaki,
            BorderBrush = Brushes.Khaki
        };

        /// <summary>
        /// A single shared tab, so equipment and delegates assigned through any instance apply to
        /// all of them.
        /// </summary>
        static readonly MultiViewTab multiview = new MultiViewTab() {
            Handler = new TheEyeLogic()
        };

        /// <summary>
        /// Stays null until AssignEquipment runs, and IsPluginAvailableWithinThisContext depends on
        /// it.
        /// </summary>
        private Meter Equipment;
        
        public TheEye() {
            IsEnabled = true;
        }
        public string ErrorMessage {
            get {
                return Utils.Loc("ERROR_UnsupportedEquipment");
            }
        }
        /// <summary>
        /// Both accessors throw, so the host must not read or set this property.
        /// </summary>
        public Grid Panel {
            get {
                throw new NotSupportedException();
            }
            set {
                throw new NotSupportedException();
            }
        }
        public List<RibbonTabItem> Tabs { get; set; }
        public string PluginDescription {
            get {
                return Utils.Loc("PLUGIN_Description");
            }
        }
        public Fluent.Button Button {
            get {
                return PluginButton;
            }
        }
        public RibbonContextualTabGroup PluginContextualTabGroup {
            get {
                return tabGroup;
            }
        }
        public bool IsEnabled { get; set; }
        public int ID {
            get {
                return pluginID;
            }
        }
        public bool IsPluginAvailableWithinThisContext() {
            return Equipment != null;
        }
        public void BuildTabItems() {
            // Each call makes a new list, but it always holds the same shared tab.
            Tabs = new List<RibbonTabItem>();
            Tabs.Add(multiview);
        }
        public void BuildGridContent() {
            throw new NotSupportedException();
        }
        public void AssignDelegateToGridConstruction(Action<Grid> buildGrid) {
            // Saved on the tab for it to call later when it needs the host's grid.
            multiview.gridBuilder = buildGrid;
        }
        public void AssignDelegateToGridDestruction(Action destroyGrid) {
            multiview.gridDestroyer = destroyGrid;
        }
        public void AssignEquipment(Meter Equipment) {
            this.Equipment = Equipment;
            // Also set on the handler, so the tab logic works with the same meter as this plugin.
            multiview.Handler.Equipment = Equipment;
        }
        public void ClosePlugin() {
            // Closing only applies the tab's current settings. DestroyGrid below does nothing.
            multiview.ApplyCurrentSettings();
        }
        public void DestroyGrid() {
        }
    }
}
