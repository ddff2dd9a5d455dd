using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;

namespace PowerReport.Data
{
    /// <summary>
    /// The data of a report table: column headers, rows, and the text of the corner cell that sits
    /// above the row headers.
    /// </summary>
    public class Table
    {
        public string CornerHeader { get; set; }

        public IEnumerable<string> Columns { get; set; }

        public IEnumerable<TableRow> Rows { get; set; }
    }

    /// <summary>
    /// One table row: the row header and the values of the data columns, in column order.
    /// </summary>
    public class TableRow
    {
        public string HeaderRow { get; set; }

        public IEnumerable<string> Values { get; set; }
    }

    /// <summary>
    /// One cell of a table element and its format. Row 0 holds the column headers and column 0
    /// the row headers; the data cells start at row 1, column 1.
    /// </summary>
    public class TableCell
    {
        public TableCell(int row, int column, string text)
        {
            Row = row;
            Column = column;
            Text = text ?? string.Empty;
        }

        public int Row { get; private set; }

        public int Column { get; private set; }

        public string Text { get; set; }

        public bool ShowText { get; set; } = true;

        public HorizontalAlignment HorizontalAlignment { get; set; } = HorizontalAlignment.Center;

        public FontWeight FontWeight { get; set; } = FontWeights.Normal;

        public Brush Background { get; set; }

        public Thickness Padding { get; set; } = new Thickness(2, 1, 2, 1);

        /// <summary>
        /// A fixed width for the cell's column; null leaves the column to AutoWidth.
        /// </summary>
        public double? Width { get; set; }

        /// <summary>
        /// Sizes the cell's column to its content; otherwise the column shares the free width.
        /// </summary>
        public bool AutoWidth { get; set; }
    }
}
