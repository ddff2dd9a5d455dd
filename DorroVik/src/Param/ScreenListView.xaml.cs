/*
 * A ListView that shows EquipmentScreen items in its inner lstScreen, grouped by their Group
 * property. It tracks a Selected screen with change notification and lets callers replace or
 * extend the item collection.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Data;
using System.Windows;
using System.Windows.Data;
using System.Windows.Controls;
using System.Linq;
using DorroVik;

namespace DorroVik.Param
{
    /// <summary>
    /// Interaction logic for screenListView.xaml
    /// </summary>
    public partial class ScreenListView : ListView, INotifyPropertyChanged
    {
        /// <summary>
        /// Default collection view of _items. Its grouping is rebuilt every time Items is replaced.
        /// </summary>
        private CollectionView _source;
        private ObservableCollection<EquipmentScreen> _items;
        private EquipmentScreen _selected;

        public event PropertyChangedEventHandler PropertyChanged;

        public System.Action<EquipmentScreen> UpdateFixedScreenToggleButton
        {
            get;
            set;
        }

        public ObservableCollection<EquipmentScreen> Items
        {
            get
            {
                return _items;
            }

            // Fetches the default view of the new collection, resets its grouping to Group and
            // rebinds lstScreen, so replaced items appear grouped straight away.
            set
            {
                _items = value;
                _source = (CollectionView)CollectionViewSource.GetDefaultView(value);
                _source.GroupDescriptions.Clear();
                _source.GroupDescriptions.Add(new PropertyGroupDescription("Group"));
                this.lstScreen.ItemsSource = _source;
            }
        }

        public EquipmentScreen Selected
        {
            get
            {
                return _selected;
            }
            set
            {
                _selected = value;
                OnPropertyChanged("Selected");
                // PropertyChanged is raised first and then the delegate is called directly, so
                // UpdateFixedScreenToggleButton must be set before Selected is assigned.
                UpdateFixedScreenToggleButton(value);
            }
        }

        public List<EquipmentScreen> SelectedScreens
        {
            get
            {
                // Returns a new list copied from the current selection, so later selection changes
                // do not alter it.
                if (this.SelectedItems != null)
                    return new List<EquipmentScreen>(this.SelectedItems.Cast<EquipmentScreen>());

                return null;
            }
        }

        public ScreenListView()
        {
            this.InitializeComponent();
            this.Items = new ObservableCollection<EquipmentScreen>();
        }

        public void InitializeScreens(List<EquipmentScreen> screens)
        {
            // Goes through the Items setter and regroups. AddItems instead appends to the existing
            // collection, so the same view updates in place.
            Items = new ObservableCollection<EquipmentScreen>(screens);
        }

        public void AddItems(List<EquipmentScreen> screens)
        {
            foreach (var item in screens)
            {
                Items.Add(item);
            }
        }

        private void OnPropertyChanged(string Name)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(Name));
        }
    }
}
