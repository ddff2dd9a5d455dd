/*
 * Shows the project's networks in a ribbon tab and edits them through a configuration grid that
 * matches the chosen network type. Start builds the list view from NetworkList.Default.Networks,
 * subscribes to selection and collection changes, picks Serial as the initial type and hands the
 * list to GridBuilder. Selecting a network sets SelectedType to that network's type, which
 * rebuilds the grid and loads the network into it through SetNetwork. The add, modify and remove
 * buttons validate through ContentConfig and change the shared Networks collection, whose change
 * handler rebuilds the list items and saves the project. Start has to run before the buttons or
 * the list are used.
 */
using Fluent;
using DorroVik.Controls;
using DorroVik.Core;
using DorroVik.Projects.Networks.UI;
using DorroVik.Projects.Equipments;
using DorroVik.StatusServices;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using PnPAL.Protocol;

namespace DorroVik.Projects.Networks
{
    /// <summary>
    /// Interaction logic for NetworkTab.xaml
    /// </summary>
    public partial class NetworkTab : RibbonTabItem, INotifyPropertyChanged
    {
        public Action CloseAction { get; set; }            // parent need to set this to allow the tab close command
        /// <summary>
        /// Receives the list view built in Start so the parent can place it; it is called once per
        /// Start, after the list is filled.
        /// </summary>
        public Action<CustomListView> GridBuilder { get; set; }
        internal CustomListView ListView { get; private set; } = null;
        /// <summary>
        /// Called after a modify and during a remove, with no null check, so the parent must set it
        /// before those buttons are used.
        /// </summary>
        public Action DataChanged { get; set; }

        /// <summary>
        /// Reads the NetworkData kept in the Tag of the selected CustomListViewItem; null before
        /// Start has run or when nothing is selected.
        /// </summary>
        public NetworkData SelectedNetwork => ListView is null || ListView.SelectedItem is null ? null : (NetworkData)(ListView.SelectedItem as CustomListViewItem).Tag;
        public NetworkDataType SelectedType
        {
            get => (NetworkDataType)ddbTiposRede.SelectedValue;
            // Each set builds a fresh grid, so values typed into the old grid are lost. If the
            // selected network has another type, the selection is cleared; otherwise it is loaded
            // into the new grid. For example, choosing Serial while an Ethernet network is
            // selected shows an empty serial grid and deselects the network.
            set
            {
                ddbTiposRede.SelectedValue = value;
                configNetworkGrid.Content = GetConfigurationGrid(SelectedType);
                if (SelectedNetwork != null)
                {
                    if (SelectedType != SelectedNetwork.Type)
                        ListView.SelectedIndex = -1;
                    if (ContentConfig != null)
                        ContentConfig.SetNetwork(SelectedNetwork);
                }
            }
        }
        /// <summary>
        /// Null when no grid is shown or when GetConfigurationGrid returned null for an unmapped
        /// type.
        /// </summary>
        public INetworkConfiguration ContentConfig => configNetworkGrid is null || configNetworkGrid.Content is null ? null : configNetworkGrid.Content as INetworkConfiguration;

        public event PropertyChangedEventHandler PropertyChanged;

        public NetworkTab() => InitializeComponent();

        private void btnCloseNetworkList_Click(object sender, RoutedEventArgs e) => CloseAction();

        /// <summary>
        /// Returns a new grid on every call; any type without a case gives null, and the add and
        /// modify buttons then throw.
        /// </summary>
        private Grid GetConfigurationGrid(NetworkDataType networkDataType)
        {
            switch (networkDataType)
            {
                case NetworkDataType.Ethernet:
                    return new EthernetNetworkConfiguration();
                case NetworkDataType.Serial:
                    return new SerialNetworkConfiguration();
                case NetworkDataType.SerialOverEthernet:
                    return new SerialOverEthernetConfiguration();
                case NetworkDataType.PVCommunication:
                    return new PvNetworkConfiguration();
                default:
                    return null;
            }
        }

        private void btnAddNetwork_Click(object sender, RoutedEventArgs e)
        {
            StatusHandler.Default.Status = new ActivityStatus("Adicionar Nova Rede Clicked");
            using (new StackedCursorOverride(false))
            {
                if (ContentConfig is null)
                    throw new NotImplementedException("Type class not implemented");

                // Network names must be unique, and they are compared with exact, case-sensitive
                // equality.
                if (NetworkList.Default.Networks.FirstOrDefault(x => x.Name == ContentConfig.Name) != null)
                {
                    StatusHandler.Default.Status = new ErrorStatus("CAPTION_ExcecaoAddRede", "CAPTION_ExcecaoAddRede");
                    return;
                }
                if (!ContentConfig.IsValidNetwork())
                {
                    StatusHandler.Default.Status = new ErrorStatus("ERROR_TodosCamposSelecionados", "ERROR_TodosCamposSelecionados");
                    return;
                }
                // The new ID is one more than the current highest ID, or 0 when the list is empty.
                // For example, IDs 0 and 3 give 4, and freed IDs below the highest are never
                // reused.
                int Id = NetworkList.Default.Networks.Count > 0 ? NetworkList.Default.Networks.Max(x => x.ID) + 1 : 0;
                // The Start subscription handles the collection change, which rebuilds the list
                // and saves the project.
                NetworkList.Default.Networks.Add(ContentConfig.GetNetwork(Id));
                StatusHandler.Default.Status = new SuccessStatus("INFO_AddNetSuccess", "INFO_AddNetSuccess");
            }
        }

        private void btnModifyNetwork_Click(object sender, RoutedEventArgs e)
        {
            StatusHandler.Default.Status = new ActivityStatus("Modificar Rede Clicked");
            using (new StackedCursorOverride(false))
            {
                if (ContentConfig is null || SelectedNetwork is null)
                    throw new NotImplementedException("Type class not implemented");

                // The selected network itself is left out of the check, so keeping its current
                // name passes.
                if (NetworkList.Default.Networks.FirstOrDefault(x => x.Name == ContentConfig.Name && x != SelectedNetwork) != null)
                {
                    StatusHandler.Default.Status = new ErrorStatus("CAPTION_ExcecaoModificarRede", "CAPTION_ExcecaoModificarRede");
                    return;
                }
                if (!ContentConfig.IsValidNetwork())
                {
                    StatusHandler.Default.Status = new ErrorStatus("ERROR_TodosCamposSelecionados", "ERROR_TodosCamposSelecionados");
                    return;
                }
                // The position is taken before the replacement so the new object lands in the same
                // slot.
                int SelectedPosition = NetworkList.Default.Networks.IndexOf(SelectedNetwork);
                // Reusing the old ID keeps equipment links that rely on NetworkID.
                NetworkData network = ContentConfig.GetNetwork(SelectedNetwork.ID);
                // The old object is replaced rather than edited, so each piece of equipment linked
                // by ID is pointed at the new instance.
                foreach (EquipmentData equipment in EquipmentList.Default.Equipments.Where(x => x.NetworkID == SelectedNetwork.ID))
                {
                    equipment.Network = network;
                    equipment.NetworkID = network.ID;
                }
                NetworkList.Default.Networks[SelectedPosition] = network;
                // The collection change at the line above rebuilds ItemsSource, so the edited
                // network is selected again by its position.
                ListView.SelectedIndex = SelectedPosition;
                DataChanged();
                StatusHandler.Default.Status = new SuccessStatus("INFO_ModNetSuccess", "INFO_ModNetSuccess");
            }
        }

        private void btnRemoveNetwork_Click(object sender, RoutedEventArgs e)
        {
            StatusHandler.Default.Status = new ActivityStatus("Remover Rede Clicked");
            using (new StackedCursorOverride(false))
            {
                if (SelectedNetwork is null)
                    throw new NotImplementedException("Type class not implemented");

                if (Utils.AskQuestion(Utils.StringLocalizavel("GROUP_Rede"), Utils.StringLocalizavel("REDES_DesejaRemoverARedeSelecionadaETodosOsEquipamentosAssociadosAEla")))
                {
                    // Equipment is matched by reference to the selected object, not by ID. ToList
                    // takes a snapshot so the removal loop does not enumerate the collection it
                    // changes.
                    var associatedNetworks = EquipmentList.Default.Equipments.Where(x => x.Network == SelectedNetwork).ToList();
                    DataChanged();

                    foreach (EquipmentData associatedNetwork in associatedNetworks)
                        EquipmentList.Default.Equipments.Remove(associatedNetwork);

                    // Removing raises the collection change, which rebuilds the list and saves the
                    // project.
                    NetworkList.Default.Networks.Remove(SelectedNetwork);
                    StatusHandler.Default.Status = new SuccessStatus("INFO_DelNetSuccess", "INFO_DelNetSuccess");
                }
                else
                    Utils.ClearStatus();
            }
        }

        /// <summary>
        /// Removing each handler before adding it keeps a single subscription when Start runs more
        /// than once, which matters for the shared Networks collection. Setting SelectedType
        /// creates the first configuration grid.
        /// </summary>
        internal void Start(MainWindow.GoToEquipmentListCommand.ICommandOnExecute action)
        {
            ListView = new CustomListView
            {
                SelectionMode = SelectionMode.Single,
                ItemsSource = Utils.ToObservableCollection(NetworkList.Default.Networks.Select(o => (CustomListViewItem)o))
            };
            ListView.ContextMenu = ContextMenuInitialization(action);
            ListView.SelectionChanged -= ListView_SelectionChanged;
            ListView.SelectionChanged += ListView_SelectionChanged;
            NetworkList.Default.Networks.CollectionChanged -= Networks_CollectionChanged;
            NetworkList.Default.Networks.CollectionChanged += Networks_CollectionChanged;
            SelectedType = NetworkDataType.Serial;
            OnPropertyChanged("SelectedNetwork");
            GridBuilder(ListView);
        }

        private void NetworkType_Changed(object sender, RoutedEventArgs e)
        {
            // Handler for the type drop-down; it passes the choice through SelectedType so the
            // grid is rebuilt.
            SelectedType = (NetworkDataType)(sender as SingleSelectionDropDown).SelectedValue;
        }

        private void ListView_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // When the selection is cleared, this clears the local values that the grid's own
            // properties hold, so its fields fall back to their registered defaults, such as port
            // 1001.
            if (SelectedNetwork is null)
            {
                LocalValueEnumerator localValues = (configNetworkGrid.Content as Grid).GetLocalValueEnumerator();
                while (localValues.MoveNext())
                {
                    DependencyProperty property = localValues.Current.Property;
                    // Only writable properties whose owner type's full name contains the UI
                    // namespace are cleared; framework properties of the Grid are left alone.
                    if (!(property.ReadOnly || !property.OwnerType.FullName.Contains("DorroVik.Projects.Networks.UI")))
                        (configNetworkGrid.Content as Grid).ClearValue(property);
                }
            }
            else
                SelectedType = SelectedNetwork.Type;               
            OnPropertyChanged("SelectedNetwork");
        }

        /// <summary>
        /// The item list is rebuilt in full on every change, and the project is saved after every
        /// add, modify or remove.
        /// </summary>
        private void Networks_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            ListView.ItemsSource = Utils.ToObservableCollection(NetworkList.Default.Networks.Select(o => (CustomListViewItem)o));
            EquipmentList.Default.ProjectPointer.SaveProject();
        }
        /// <summary>
        /// Builds a menu with one item that opens the equipment list through the action passed to
        /// Start.
        /// </summary>
        private static Fluent.ContextMenu ContextMenuInitialization(MainWindow.GoToEquipmentListCommand.ICommandOnExecute action)
        {
            Fluent.ContextMenu ret = new Fluent.ContextMenu();

            Fluent.MenuItem gotoListItem = new Fluent.MenuItem { Header = Utils.StringLocalizavel("GROUPBOX_ListadeEquipamentos") };
            gotoListItem.Command = new MainWindow.GoToEquipmentListCommand
            {
                ExecuteAction = action
            };
            Binding bind = new Binding();
            // The binding looks up to the nearest Fluent context menu, and its PlacementTarget is
            // the element the menu opened on, here the list view, so the command receives the
            // selected item.
            bind.RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor, typeof(Fluent.ContextMenu), 1);
            bind.Path = new PropertyPath("PlacementTarget.SelectedItem");
            BindingOperations.SetBinding(gotoListItem, System.Windows.Controls.MenuItem.CommandParameterProperty, bind);

            ret.Items.Add(gotoListItem);
            return ret;
        }

        private void OnPropertyChanged(string prop) { if (PropertyChanged != null) PropertyChanged(this, new PropertyChangedEventArgs(prop)); }
    }
}
