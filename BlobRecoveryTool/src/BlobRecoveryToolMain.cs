using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using Fluent;
using BlobRecoveryTool.Properties;
using DorroVik;
using DorroVik.Core.Plugins;
using DorroVik.Data;
using DorroVik.Log;
using DorroVik.Log.SD;

namespace BlobRecoveryTool
{
    using Header = DorroVik.Log.Header;

    /// <summary>
    /// The plug-in as the host's PluginManager loads it: its tab opens a PQ export file and saves the
    /// records chosen in the main grid (area, observations, date range, quantities) as one BLB.
    /// </summary>
    [Export(typeof(IPlugin))]
    [ExportMetadata("Name", "BlobRecoveryTool")]
    [ExportMetadata("HasExitButton", true)]
    [ExportMetadata("LocksOtherTabs", true)]
    [ExportMetadata("UsesMainGrid", true)]
    [ExportMetadata("TabName", "tabDados")]
    [ExportMetadata("GroupBoxName", "gbxDataAquisition")]
    [ExportMetadata("PluginVersion", "1.0")]
    [ExportMetadata("SoftwareMinVersion", "2.6")]
    public class BlobRecoveryToolMain : IPlugin, IPluginUsesMainGrid
    {
        private static readonly Fluent.Button PluginButton = new Fluent.Button { Header = Resources.BlobRecovery_Name };

        private static readonly RibbonContextualTabGroup contextualTab = new RibbonContextualTabGroup
        {
            Header = Resources.BlobRecovery_Name,
            Visibility = Visibility.Collapsed,
            Background = Brushes.SeaGreen,
            BorderBrush = Brushes.SeaGreen
        };

        private Action<Grid> _buildGrid;
        private Action _destroyGrid;
        private PQExportFileHandler _handler;
        private AreaSelector _area;

        public int ID => 25;
        public string PluginDescription => Resources.BLOBRECOVERY_Description;
        public string ErrorMessage => Resources.BLOBRECOVERY_Description;
        public bool IsEnabled { get; set; } = true;
        public Fluent.Button Button => PluginButton;
        public RibbonContextualTabGroup PluginContextualTabGroup => contextualTab;
        public List<RibbonTabItem> Tabs { get; private set; }
        public Grid Panel { get; set; }

        public void BuildTabItems()
        {
            var open = new Fluent.Button { Header = Resources.PQEXPORT_AbrirArquivo };
            open.Click += (s, e) =>
            {
                var dialog = new PowerOpenDialog(PowerOpenDialog.TipoArquivo.PQEXPORT, Resources.PQEXPORT_AbrirArquivo);
                if (dialog.Execute != true)
                    return;
                _handler?.Dispose();
                _handler = new PQExportFileHandler(dialog.FileName);
                _handler.OpenFile();
                BuildGridContent();
            };
            var save = new Fluent.Button { Header = Resources.PQEXPORT_BaixarAreaSelecionada };
            save.Click += (s, e) =>
            {
                if (_area == null)
                    return;
                var dialog = new PowerSaveDialog(PowerSaveDialog.TipoArquivo.BLB, Resources.PQEXPORT_BaixarAreaSelecionada, _area.AreaName);
                if (dialog.Execute != true)
                    return;
                _handler.ExportSelectedObservations(_area);
                ProtoSerializer.ProtoSave((SuperBlob)_handler.GetSuperBlob(), dialog.FileName);
            };
            var group = new RibbonGroupBox { Header = Resources.LABEL_Acoes };
            group.Items.Add(open);
            group.Items.Add(save);
            var tab = new RibbonTabItem { Header = Resources.BlobRecovery_Name, Group = contextualTab };
            tab.Groups.Add(group);
            Tabs = new List<RibbonTabItem> { tab };
        }

        public void AssignDelegateToGridConstruction(Action<Grid> buildGrid)
        {
            _buildGrid = buildGrid;
        }

        public void AssignDelegateToGridDestruction(Action destroyGrid)
        {
            _destroyGrid = destroyGrid;
        }

        /// <summary>
        /// The areas of the open file; choosing one lists a viewer for each of its observations.
        /// </summary>
        public void BuildGridContent()
        {
            var areas = new System.Windows.Controls.ComboBox { DisplayMemberPath = "AreaName", ItemsSource = _handler?.GetAreaInformation() };
            var size = new TextBlock { Margin = new Thickness(4) };
            var observations = new StackPanel();
            areas.SelectionChanged += (s, e) => ShowArea(areas.SelectedItem as SDAreaInformation, observations, size);
            var panel = new DockPanel();
            DockPanel.SetDock(areas, Dock.Top);
            DockPanel.SetDock(size, Dock.Top);
            panel.Children.Add(areas);
            panel.Children.Add(size);
            panel.Children.Add(new ScrollViewer { Content = observations });
            var grid = new Grid();
            grid.Children.Add(panel);
            _buildGrid?.Invoke(grid);
        }

        private void ShowArea(SDAreaInformation area, StackPanel observations, TextBlock size)
        {
            observations.Children.Clear();
            if (area == null)
                return;
            _area = new AreaSelector(area, _handler.GetProductAreaHeaders(area.AreaPath));
            // The time and validity columns lead each record and are always kept; the quantities after
            // them are chosen in the viewer.
            _area.Observations = _handler.GetObservations(area.AreaPath).Select(obs =>
            {
                List<Header> headers = _handler.GetObservationHeaders(area, obs);
                List<Header> immutable = headers.TakeWhile(h => h.IsHeaderOfTime() || h.IsHeaderOfValidity()).ToList();
                return new ObservationSelector(obs, headers.Skip(immutable.Count).ToList(), immutable)
                {
                    FetchDateTimeIndex = (selector, time, start) => _handler.FindRecordIndex(selector.ObservationInformation, time, start,
                        selector.ImmutableHeaders.Any(h => h.Name == "$DATE_TIME")),
                    UpdateAreaSizeHandler = _area.UpdateObservationCount
                };
            }).ToList();
            size.SetBinding(TextBlock.TextProperty, new Binding("SelectedAreaSize") { Source = _area, Converter = new SizeInBytesToHumanReadableConverter() });
            foreach (ObservationSelector selector in _area.Observations)
            {
                var viewer = new ObservationViewer();
                var check = new CheckBox { Content = selector.ObservationName, IsChecked = selector.ObservationInformation.IsSelectedForDownload };
                check.Checked += (s, e) => viewer.IsEnabled = selector.ObservationInformation.IsSelectedForDownload = true;
                check.Unchecked += (s, e) => viewer.IsEnabled = selector.ObservationInformation.IsSelectedForDownload = false;
                observations.Children.Add(check);
                observations.Children.Add(viewer);
                viewer.Observation = selector;
            }
        }

        public bool IsPluginAvailableWithinThisContext()
        {
            return true;
        }

        public void ClosePlugin()
        {
            _area = null;
            _handler?.Dispose();
            _handler = null;
            _destroyGrid?.Invoke();
        }
    }
}
