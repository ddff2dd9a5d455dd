/*
 * Modal picker that lists equipment and reports the choice through ChosenEquipment. One
 * constructor takes equipment definitions and builds a virtual meter on OK. The other takes
 * connected meters, optionally filtered by capability, and returns the chosen meter as is. Whether
 * ConnectedEquipments was set decides which mode applies. ShowDialog may return without showing
 * the window when the list is empty or only one connected meter exists, and each button or key
 * path sets ChosenEquipment and DialogResult before closing.
 */
using DorroVik.Core;
using DorroVik.DefEquipamentos;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;

namespace DorroVik.Param
{
    /// <summary>
    /// Interaction logic for EquipmentChoseWindow.xaml
    /// </summary>
    public partial class ChooseEquipmentWindow : Window
    {

        /// <summary>
        /// Null until a handler or ShowDialog assigns it; it is also null after Cancel, after the
        /// no-equipment choice and after OK with nothing selected.
        /// </summary>
        public Meter ChosenEquipment { get; private set; }

        public static readonly DependencyProperty ShowNoEquipmentProperty = DependencyProperty.Register("ShowNoEquipment", typeof(bool), typeof(ChooseEquipmentWindow), new PropertyMetadata(false));
        /// <summary>
        /// Defaults to null; each constructor assigns a new collection before InitializeComponent.
        /// </summary>
        public static readonly DependencyProperty EquipmentListProperty = DependencyProperty.Register("EquipmentList", typeof(ObservableCollection<CustomListViewItem>), typeof(ChooseEquipmentWindow), new PropertyMetadata(null));
        public static readonly DependencyProperty TitleProperty = DependencyProperty.Register("Title", typeof(string), typeof(ChooseEquipmentWindow), new PropertyMetadata(string.Empty));
        public static readonly DependencyProperty DescriptionProperty = DependencyProperty.Register("Description", typeof(string), typeof(ChooseEquipmentWindow), new PropertyMetadata(string.Empty));

        public ObservableCollection<CustomListViewItem> EquipmentList
        {
            get { return (ObservableCollection<CustomListViewItem>)GetValue(EquipmentListProperty); }
            set { SetValue(EquipmentListProperty, value); }
        }

        public bool ShowNoEquipment
        {
            get { return (bool)GetValue(ShowNoEquipmentProperty); }
            set { SetValue(ShowNoEquipmentProperty, value); }
        }

        public string Title
        {
            get { return (string)GetValue(TitleProperty); }
            set { SetValue(TitleProperty, value); }
        }

        public string Description
        {
            get { return (string)GetValue(DescriptionProperty); }
            set { SetValue(DescriptionProperty, value); }
        }

        /// <summary>
        /// Set only by the connected-meter constructor, and it holds the whole unfiltered input, so
        /// its count can differ from EquipmentList.
        /// </summary>
        List<Meter> ConnectedEquipments { get; set; }

        /// <summary>
        /// True for the definition constructor, where list items wrap EquipInfoBase rather than
        /// Meter; btnOK_Click and ShowDialog branch on it.
        /// </summary>
        private bool IsVirtual 
        {
            get 
            {
                return ConnectedEquipments == null;
            }
        }

        private int TotalEquips 
        {
            get 
            {
                if (ConnectedEquipments == null)
                    return 0;

                return ConnectedEquipments.Count;
            }
        }

        /// <summary>
        /// Counts the listed items after any capability filter, unlike TotalEquips.
        /// </summary>
        private int AvailableEquips
        {
            get
            {
                return EquipmentList.Count;
            }
        }

        public ChooseEquipmentWindow(List<EquipInfoBase> equipList, string title, string description)
        {
            EquipmentList = new ObservableCollection<CustomListViewItem>();

            // Sorted by equipment name, then firmware, so the versions of one equipment sit
            // together.
            foreach (var item in equipList.OrderBy(x => x.Equipamento.Name).ThenBy(x => x.Firmware))
            {
                EquipmentList.Add(CustomListViewItem.CustomListViewItemConvert(item));
            }

            ChosenEquipment = null;

            // clv exists only after InitializeComponent, so ItemsSource has to be set after this
            // call.
            InitializeComponent();

            clv.ItemsSource = EquipmentList;
            Title = title;
            Description = description;
        }

        public ChooseEquipmentWindow(ObservableCollection<Meter> equipList, EquipmentCapability capability, string title, string description)
        {
            IEnumerable<Meter> filteredList;

            // None means no capability filter at all.
            if (capability != EquipmentCapability.None)
                filteredList = equipList.Where(x => x.HasCapability(capability));
            else
                filteredList = equipList;

            // Sorted by serial number; each Meter becomes a list item through its explicit
            // conversion, and OK and ShowDialog read the Meter back from Tag.
            EquipmentList = filteredList.OrderBy(x => x.SerialNo).Select(x => (CustomListViewItem)x).ToObservableCollection();

            ChosenEquipment = null;

            InitializeComponent();
            
            // Kept unfiltered: with two connected meters of which one matches the capability,
            // TotalEquips is 2 and the window is still shown.
            ConnectedEquipments = equipList.ToList();
            clv.ItemsSource = EquipmentList;

            // Items are grouped unless the settings mark a quick project.
            clv.AreElementsGrouped = !Properties.Settings.Default.IsQuickProject;

            Title = title;
            Description = description;
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            if (clv.SelectedItem != null)
            {
                var item = clv.SelectedItem as CustomListViewItem;

                if (IsVirtual)
                {
                    EquipInfoBase equipInfoBase = item.Tag as EquipInfoBase;
                    // First tries an exact definition by manufacturer, equipment name, model name
                    // and firmware; if none matches, it falls back to manufacturer and equipment
                    // ID.
                    EquipInfo ed = DorroVik.Utils.GetAllEquipmentDefinitions().GetBestMatch(equipInfoBase.Fabricante, equipInfoBase.Equipamento.Name, equipInfoBase.Modelo.Name, equipInfoBase.Firmware);
                    
                    if (ed == null)
                    {
                        ed = DorroVik.Utils.GetAllEquipmentDefinitions().GetBestMatch(equipInfoBase.Fabricante, equipInfoBase.Equipamento.ID);
                    }
                    
                    // The virtual meter is built from the matched definition, then its descriptor
                    // takes the selected firmware and model, so a fallback match still carries the
                    // chosen values.
                    ChosenEquipment = ConnectionUtils.CreateVirtualEquipment(ed);
                    
                    (ChosenEquipment.Descriptor as EquipInfo).Firmware = equipInfoBase.Firmware;
                    (ChosenEquipment.Descriptor as EquipInfo).Modelo = equipInfoBase.Modelo;
                }
                else
                {
                    ChosenEquipment = item.Tag as Meter;
                }
            }
            else
            {
                // OK without a selection still reports success with no equipment, the same outcome
                // as NoEquipment_Click.
                ChosenEquipment = null;
            }

            DialogResult = true;

            Close();
        }

        /// <summary>
        /// Hides Window.ShowDialog, so these shortcuts apply only when the call goes through a
        /// ChooseEquipmentWindow reference.
        /// </summary>
        new public bool? ShowDialog()
        {
            // With nothing to choose, it returns null without showing the window.
            if (AvailableEquips == 0)
            {
                ChosenEquipment = null;
                return null;
            }

            // When the only connected meter passed the filter, it is picked and true is returned
            // without user interaction.
            if (!IsVirtual && TotalEquips == 1)
            {
                CustomListViewItem item = EquipmentList.First<CustomListViewItem>();
                ChosenEquipment = item.Tag as Meter;
                return true;
            }

            return base.ShowDialog();
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            ChosenEquipment = null;
            DialogResult = false;
            Close();
        }

        private void Window_KeyDown_1(object sender, KeyEventArgs e)
        {
            // Escape always cancels; Enter acts as OK only when an item is selected, so Enter
            // never reports an empty choice.
            if (e.Key == Key.Escape)
                btnCancel_Click(sender, e);
            else if (e.Key == Key.Enter && clv.SelectedItem != null)
                btnOK_Click(sender, e);
        }

        private void NoEquipment_Click(object sender, RoutedEventArgs e)
        {
            ChosenEquipment = null;
            DialogResult = true;
            Close();
        }
    }
}
