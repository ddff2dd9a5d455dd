/*
 * Hosts the static analog partitions. Start creates an empty logic object, and the caller fills
 * its partitions, data source and serial number. BuildUserInterface then adds one view per
 * partition to the stack, and Refresh copies current values into the points, which the bound text
 * blocks show. The button raises SelectedAllPoints with every binding name.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace DorroVik.Instantanea.Static
{
    public partial class StaticAnalogPointsView : Grid
    {
        internal StaticAnalogPointsLogic Logic { get; set; }
        public event SelectedPointsEventHandler SelectedAllPoints;

        public StaticAnalogPointsView()
        {
            InitializeComponent();
        }

        public void Start()
        {
            Logic = new StaticAnalogPointsLogic();
        }
        
        public void BuildUserInterface()
        {
            foreach (Partition partition in this.Logic.Partitions)
            {
                // Only true picks the date view; false or null uses the normal grid.
                if(partition.DateTimePartition == true)
                    this.spanel.Children.Add(new DatePartitionView(partition, this.Logic.EquipmentSerialNumber)); 
                else
                    this.spanel.Children.Add(new PartitionView(partition));
            }
        }

        internal void Refresh()
        {
            if (Logic == null || Logic.Partitions == null)
                return;

            foreach (var partition in Logic.Partitions)
            {
                foreach (var pointrow in partition.Rows)
                {
                    foreach (var point in pointrow.Points)
                    {
                        // Linear search per point for the first block whose StartBinding equals
                        // the point's binding name; SetDataSource must have run first.
                        var bloco = Logic.DataSource.FirstOrDefault(x => x.StartBinding == point.BindingName);
                        // Points with no matching block show ---, otherwise the first Grandeza
                        // value as text.
                        point.Value = bloco != null ? bloco.Grandeza.First().ValueAsString : "---";
                    }
                }
            }
        }

        internal void SetDataSource(ObservableCollection<Bloco> coll)
        {
            // Keeps the collection itself, so items added to it later are found on the next
            // Refresh.
            Logic.DataSource = coll;
        }

        internal void SetEquipmentSerialNumber(string serialNumber)
        {
            Logic.EquipmentSerialNumber = serialNumber;
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            if(SelectedAllPoints != null)
                SelectedAllPoints(this, new SelectedPointEventArgs(Logic.GetPointList()));
        }

        internal void Dispose()
        {
            this.Children.Clear();
        }
    }
    public class SelectedPointEventArgs
    {
        public List<string> Points { get; private set; }

        public SelectedPointEventArgs(List<string> points)
        {
            this.Points = points;
        }
    }
}
