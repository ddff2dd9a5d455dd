/*
 * Holds the ordered screens chosen for the slider in an observable collection and tracks the
 * selected one. Pointer gives the selected screen's index. Move uses it to shift that screen by
 * the direction's offset while staying within bounds. Removal never takes out the last item.
 * InitializeScreens swaps in a whole new collection, so handlers on Items must be attached again
 * afterwards.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace DorroVik.Param
{
    /// <summary>
    /// Interaction logic for ScreenSlider.xaml
    /// </summary>
    public partial class ScreenSlider : Grid, INotifyPropertyChanged
    {
        private EquipmentScreen _selected;

        public event PropertyChangedEventHandler PropertyChanged;

        public ObservableCollection<EquipmentScreen> Items { get; set; }

        public Int32 Pointer
        {
            get
            {
                // The result is -1 when nothing is selected, and also when the selected screen is
                // not in Items, because IndexOf returns -1 then.
                if (Selected != null)
                    return Items.IndexOf(Selected);

                return -1;
            }
        }

        public EquipmentScreen Selected
        {
            get { return _selected; }
            set
            {
                _selected = value;
                OnPropertyChanged("Selected");
                OnPropertyChanged("ImageSource");
            }
        }



        public ScreenSlider()
        {
            InitializeComponent();
            Items = new ObservableCollection<EquipmentScreen>();
        }

        private void btnRemove_Click(object sender, RoutedEventArgs e)
        {
            var item = (sender as CustomizedScreen).Tag as EquipmentScreen;
            // The last remaining screen cannot be removed, so removal never drops the slider to
            // zero items.
            if (item != null && Items.Count > 1)
            {
                Items.Remove(item);
            }
        }

        internal void Move(DIRECTION dir)
        {
            var oldIndex = Pointer;
            // The numeric value of the enum is the index offset. The move only happens when a
            // screen is selected and the target index stays within 0 to Count-1.
            var newIndex = oldIndex + (Int32)dir;
            if (oldIndex > -1 && newIndex > -1 && newIndex < Items.Count)
            {
                Items.Move(oldIndex, newIndex);
                (lstSelectedScreens.ItemContainerGenerator.ContainerFromIndex(newIndex) as System.Windows.Controls.ListViewItem).Focus();
            }
        }

        internal void AddItems(List<EquipmentScreen> toAdd)
        {
            foreach (var item in toAdd)
                this.Items.Add(item);
            OnPropertyChanged("Items");
        }

        private void OnPropertyChanged(String Name)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(Name));
        }

        public void InitializeScreens(List<EquipmentScreen> screens)
        {
            // This builds a new collection instance rather than refilling the old one, and the
            // "Items" notification tells bindings to switch to it.
            Items = new ObservableCollection<EquipmentScreen>(screens);
            OnPropertyChanged("Items");
        }
    }
}
