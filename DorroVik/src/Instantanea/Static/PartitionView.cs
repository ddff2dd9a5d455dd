/*
 * Builds a fixed-size grid for one partition: a 185-pixel header column, one 135-pixel column per
 * point slot, and one 25-pixel row per point row. Each cell is a text block bound to its point's
 * Value, so later value changes show without rebuilding the grid. CreateTextBlock is shared with
 * DatePartitionView to make every cell.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace DorroVik.Instantanea.Static
{
    [Obfuscation(Feature = "renaming")]
    public partial class PartitionView : Grid
    {
        const int ROW_HEIGHT = 25;
        const int COLUMN_WIDTH = 135;
        const int FIRST_COLUMN_WIDTH = 185;

        public PartitionView()
        {
            InitializeComponent();
        }

        public PartitionView(Partition partition) 
        {
            if(partition.ShowColumnHeaders)
                this.RowDefinitions.Add(new RowDefinition { Height = new GridLength(ROW_HEIGHT) });
            this.ColumnDefinitions.Add(new ColumnDefinition
            {
                Width = new GridLength(FIRST_COLUMN_WIDTH)
            });

            // The widest row sets the column count, and Max throws on an empty Rows list. Example:
            // rows of 4, 4 and 2 points give 4 value columns, 185 + 4×135 = 725 pixels wide.
            int maxColumns = partition.Rows.Max(x => x.Points.Count);
            for (int cIndex = 0; cIndex < maxColumns; cIndex++)
            {
                this.ColumnDefinitions.Add(new ColumnDefinition
                {
                    Width = new GridLength(COLUMN_WIDTH)
                });
                if(partition.ShowColumnHeaders)
                    this.Children.Add(CreateTextBlock(partition.Rows.First().Points[cIndex].ColumnName, 0, cIndex + 1, FontWeights.Bold));
            }

            // Data rows start below the header row when there is one.
            var rowIndex = partition.ShowColumnHeaders ? 1 : 0;
            foreach(var row in partition.Rows)
            {
                RowDefinitions.Add(new RowDefinition { Height = new GridLength(ROW_HEIGHT) });

                this.Children.Add(CreateTextBlock(row.Header, rowIndex, 0, FontWeights.Bold));

                var columnIndex = 1;
                foreach (var point in row.Points)
                {
                    var tb = CreateTextBlock(string.Empty, rowIndex, columnIndex++);
                    tb.SetBinding(TextBlock.TextProperty, 
                        new Binding {Source = point, Path = new PropertyPath("Value")});
                    Children.Add(tb);
                }
                rowIndex++;
            }
            // One spare row follows the data, so 3 rows with headers give 5 row definitions.
            this.RowDefinitions.Add(new RowDefinition { Height = new GridLength(ROW_HEIGHT) });
        }

        internal static TextBlock CreateTextBlock(string text, int row, int column, FontWeight? weight = null)
        {
            var tb = new TextBlock
            {
                Text = text,
                FontSize = 13,
                FontWeight = weight ?? FontWeights.Normal
            };
            // Only the attached Grid position is set; the caller adds the block to a grid's
            // Children.
            Grid.SetColumn(tb, column);
            Grid.SetRow(tb, row);
            return tb;
        }

    }
}
