/*
 * A WPF grid that shows partitions of analog points and fills in their current values. Start must
 * run first, because every other member reaches the logic object it creates and would otherwise
 * fail on null. BuildUserInterface loads partitions from a path and adds one view per partition to
 * partitionsPanel. RefreshPointValues then copies values from the data source into each point by
 * matching names. The Select All button raises SelectedAllPoints with the logic's point list.
 */
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using DorroVik.Instantanea.Static;
using Point = DorroVik.Instantanea.Static.Point;

namespace PluginTheEye {
    /// <summary>
    /// Interaction logic for StaticAnalogPointsView.xaml
    /// </summary>
    public partial class StaticAnalogPointsView : Grid {
        // Properties
        private StaticAnalogPointsEyeLogic logic;
        internal StaticAnalogPointsEyeLogic GetEyeLogic() {
            return logic;
        }
        internal void SetEyeLogic(StaticAnalogPointsEyeLogic value) {
            logic = value;
        }

        // Event Management
        private SelectedPointsEventHandler selectedAllPoints;
        /// <summary>
        /// Explicit add/remove over a private delegate field, so SelectAll_Click can test for
        /// subscribers and invoke the delegate directly.
        /// </summary>
        public event SelectedPointsEventHandler SelectedAllPoints {
            add {
                selectedAllPoints += value;
            }
            remove {
                selectedAllPoints -= value;
            }
        }

        // Methods
        public StaticAnalogPointsView() {
            InitializeComponent();
        }
        /// <summary>
        /// Initializes the View
        /// </summary>
        public void Start() {
            SetEyeLogic(new StaticAnalogPointsEyeLogic());
        }
        /// <summary>
        /// Creates the Visual Representation
        /// </summary>
        /// <param name="partitionsPath"></param>
        public void BuildUserInterface(string partitionsPath) {
            // Views are appended, not replaced, so calling this twice without ClearPartitions
            // shows every partition twice. The serial number is read here, so
            // SetEquipmentSerialNumber must come first for date partitions to receive it.
            GetEyeLogic().LoadPartitions(partitionsPath);

            foreach (Partition p in GetEyeLogic().Partitions) {
                bool? inPartition = p.DateTimePartition;
                // A null DateTimePartition counts as false, so only an explicit true gets the date
                // view and all others get the plain PartitionView.
                if (inPartition.HasValue && inPartition.Value) {
                    partitionsPanel.Children.Add(new DatePartitionView(p, GetEyeLogic().EquipmentSerialNumber));
                } else {
                    partitionsPanel.Children.Add(new PartitionView(p));
                }
            }
        }

        /// <summary>
        /// OnGetEvent
        /// </summary>
        internal void RefreshPointValues() {
            // Returns quietly before Start or before partitions are loaded. DataSource is not
            // checked here, so SetDataSource must have been called before the first refresh.
            if ((GetEyeLogic() == null) || (GetEyeLogic().Partitions == null))
                return;

            foreach (Partition p in GetEyeLogic().Partitions) {
                foreach (PointRow r in p.Rows) {
                    foreach (Point pt in r.Points) {
                        // A linear search for each point, so the cost is points times entries.
                        // When names repeat, the first matching entry wins.
                        DataEntry entry = GetEyeLogic().DataSource.FirstOrDefault(t => t.Name == pt.BindingName);
                        // A point with no matching entry shows "-" instead of keeping its previous
                        // value.
                        pt.Value = entry == null ? "-" : entry.LastGoodVal;
                    }
                }
            }
        }
        internal void SetDataSource(ObservableCollection<DataEntry> dataSource) {
            GetEyeLogic().DataSource = dataSource;
        }
        internal void SetEquipmentSerialNumber(string sn) {
            GetEyeLogic().EquipmentSerialNumber = sn;
        }
        /// <summary>
        /// Dispatches the Event
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void SelectAll_Click(object sender, RoutedEventArgs e) {
            // With no subscribers, the click does nothing.
            if (selectedAllPoints != null) {
                selectedAllPoints(this, new SelectedPointEventArgs(GetEyeLogic().GetPointList()));
            }
        }

        internal void ClearPartitions() {
            // This removes only the partition views held by partitionsPanel.
            partitionsPanel.Children.Clear();
        }
    }
}
