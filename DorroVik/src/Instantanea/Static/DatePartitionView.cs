/*
 * Shows a date-style partition as a small grid: a bold DEVICE label, the equipment serial number
 * below it, and one live text bound to the Value of the first point of the partition's first row.
 * Every other point in the partition is left out.
 */
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace DorroVik.Instantanea.Static
{
    [Obfuscation(Feature = "renaming")]
    public partial class DatePartitionView : Grid
    {
        const int ROW_HEIGHT = 25;
        const int COLUMN_WIDTH = 135;
        const int FIRST_COLUMN_WIDTH = 185;

        public DatePartitionView()
        {
            InitializeComponent();
        }

        public DatePartitionView(Partition partition, string eqSerialNumber)
            : this()
        {
            this.Children.Add(PartitionView.CreateTextBlock("DEVICE", 0, 0, FontWeights.Bold));
            this.Children.Add(PartitionView.CreateTextBlock(eqSerialNumber, 1, 0));

            TextBlock tb = PartitionView.CreateTextBlock(string.Empty, 0, 2);
            // First() throws if Rows or that row's Points is empty, so a date partition needs at
            // least one point.
            tb.SetBinding(TextBlock.TextProperty, 
                new Binding
                {
                    Source = partition.Rows.First().Points.First(), 
                    Path = new PropertyPath("Value")
                });

            this.Children.Add(tb);
        }
    }
}
