/*
 * Builds a WPF grid table in which each StatisticValue fills one row: its name in bold, its
 * average, and four nested grids listing up to three minimum values, their times, maximum values
 * and their times. The constructor stores the inputs, runs InitializeComponent, then CreateRows.
 * CreateRows places each cell with CreateTextBlock or CreateChildGrid, which share the
 * fixed-height rows from CreateRowDefinition and the row/column placement from SetRowAndColumn.
 */
using static DorroVik.DataView.Reports.DigestLogic;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace DorroVik.DataView.Reports
{
    public partial class DigestStatisticSummary : Grid
    {
        private string _title;
        private List<StatisticValue> _quantities;

        /// <summary>
        /// Each minimum and maximum cell lists at most this many entries. Entries beyond the third
        /// are ignored.
        /// </summary>
        private readonly int minMaxAmount = 3;

        public DigestStatisticSummary(string title, List<StatisticValue> quantities)
        {
            _title = title;
            // A null list throws a FormatException with an empty message before
            // InitializeComponent runs, so no visual tree is built.
            _quantities = quantities ?? throw new FormatException("");

            InitializeComponent();
            CreateRows();
        }

        private void CreateRows()
        {
            // Data rows begin at grid row 2, so the third quantity (i = 2) lands in row 4.
            var index = 2;

            for (int i = 0; i < _quantities.Count; i++)
            {
                var quantity = _quantities[i];

                var row = index + i;

                RowDefinitions.Add(CreateRowDefinition());

                Children.Add(CreateTextBlock(quantity.Name, row, 0, FontWeights.Bold));
                Children.Add(CreateTextBlock(quantity.Average.ToF2StringAvoidNaN(), row, 1));

                // Columns 2 to 5 each hold a nested grid so that several entries stack inside one
                // cell. The value grid and the time grid for a side take the first entries of the
                // same list, which keeps each value on the same line as its time.
                Children.Add(CreateChildGrid(quantity.Minimums.Select(x => x.Item1), row, 2));
                Children.Add(CreateChildGrid(quantity.Minimums.Select(x => x.Item2), row, 3));
                Children.Add(CreateChildGrid(quantity.Maximums.Select(x => x.Item1), row, 4));
                Children.Add(CreateChildGrid(quantity.Maximums.Select(x => x.Item2), row, 5));
            }
        }

        private TextBlock CreateTextBlock(string text, int row, int column, FontWeight? weight = null)
        {
            var textBlock = new TextBlock()
            {
                Text = text,
                FontWeight = weight ?? FontWeights.Normal,
                VerticalAlignment = VerticalAlignment.Center,
            };

            SetRowAndColumn(textBlock, row, column);
            return textBlock;
        }

        /// <summary>
        /// With five minimums, count is 3 and the grid gets three 15-unit rows holding entries 0 to
        /// 2. An empty sequence gives an empty grid.
        /// </summary>
        private Grid CreateChildGrid<T>(IEnumerable<T> values, int row, int column)
        {
            // With fewer than three entries, the grid lists only the entries that exist.
            var count = Math.Min(values.Count(), minMaxAmount);

            var grid = new Grid();

            for (int i = 0; i < count; i++)
            {
                grid.RowDefinitions.Add(CreateRowDefinition());
                grid.Children.Add(CreateTextBlock(values.ElementAt(i).ToStringValue(), i, 0));
            }

            return grid;
        }

        private RowDefinition CreateRowDefinition()
        {
            return new RowDefinition()
            {
                Height = new GridLength(15),
            };
        }

        private static void SetRowAndColumn(UIElement element, int row, int column)
        {
            Grid.SetColumn(element, column);
            Grid.SetRow(element, row);
        }
    }

    /// <summary>
    /// The parameterless constructor starts with empty Minimums and Maximums lists, so CreateRows
    /// can project them. The four-argument constructor stores the given lists as they are, and a
    /// null list there makes the Select calls in CreateRows throw. Group is left null by both
    /// constructors.
    /// </summary>
    public class StatisticValue
    {
        public string Name { get; set; }
        public float Average { get; set; }
        public List<Tuple<float, DateTime>> Minimums { get; set; }
        public List<Tuple<float, DateTime>> Maximums { get; set; }
        public QuantityGroup? Group { get; set; }

        public StatisticValue(string name, float average, List<Tuple<float, DateTime>> minimums, List<Tuple<float, DateTime>> maximums)
        {
            Name = name;
            Average = average;
            Minimums = minimums;
            Maximums = maximums;
        }

        public StatisticValue()
        {
            Minimums = new List<Tuple<float, DateTime>>();
            Maximums = new List<Tuple<float, DateTime>>();
        }
    }
}
