using System;
using System.Windows;
using System.Windows.Media;
using PowerReport.Data;

namespace PowerReport.Utils
{
    /// <summary>
    /// The cells that TableElement.SelectCells picks. Row 0 holds the column headers and column 0
    /// the row headers.
    /// </summary>
    public enum TableSelectionMode
    {
        /// <summary>Every cell, headers included.</summary>
        All,
        /// <summary>Every cell of the data rows (rows 1 and on), row headers included.</summary>
        AllRows,
        /// <summary>The rows whose indexes are given; with none, every data row.</summary>
        Row,
        /// <summary>The columns whose indexes are given, headers included; with none, every data column.</summary>
        Columns,
        /// <summary>The first row: the column headers and the corner.</summary>
        FirstRow,
        /// <summary>The headers of the rows (column 0 of the data rows).</summary>
        HeaderRow,
        /// <summary>The headers of the columns (row 0 of the data columns).</summary>
        HeaderColumn
    }

    /// <summary>
    /// The lines of a table: every cell's border, or the outer border only.
    /// </summary>
    public enum BorderDefinition
    {
        All,
        ExternalOnly
    }

    /// <summary>
    /// A format that TableElement.FormatSelection applies to each selected cell.
    /// </summary>
    public class TableCellFormat
    {
        private readonly Action<TableCell> _apply;

        private TableCellFormat(Action<TableCell> apply)
        {
            _apply = apply;
        }

        internal void Apply(TableCell cell)
        {
            _apply(cell);
        }

        public static TableCellFormat Left
        {
            get { return new TableCellFormat(c => c.HorizontalAlignment = HorizontalAlignment.Left); }
        }

        public static TableCellFormat Bold
        {
            get { return new TableCellFormat(c => c.FontWeight = FontWeights.Bold); }
        }

        /// <summary>
        /// Sizes the columns of the selected cells to their content.
        /// </summary>
        public static TableCellFormat ColumnAuto
        {
            get { return new TableCellFormat(c => c.AutoWidth = true); }
        }

        /// <summary>
        /// Gives the column of the row headers the width rowHeaderWidth, and the data columns of
        /// the selection the width columnWidth when one is given.
        /// </summary>
        public static TableCellFormat ColumnRow(double rowHeaderWidth, double? columnWidth = null)
        {
            return new TableCellFormat(c =>
            {
                if (c.Column == 0)
                {
                    c.Width = rowHeaderWidth;
                }
                else if (columnWidth.HasValue)
                {
                    c.Width = columnWidth;
                }
            });
        }

        /// <summary>
        /// Keeps at least margin units of space left and right of the text.
        /// </summary>
        public static TableCellFormat MinimumMarginColumns(double margin)
        {
            return new TableCellFormat(c => c.Padding = new Thickness(Math.Max(c.Padding.Left, margin), c.Padding.Top,
                Math.Max(c.Padding.Right, margin), c.Padding.Bottom));
        }

        /// <summary>
        /// Keeps at least margin units of space above and below the text.
        /// </summary>
        public static TableCellFormat MinimumMarginRows(double margin)
        {
            return new TableCellFormat(c => c.Padding = new Thickness(c.Padding.Left, Math.Max(c.Padding.Top, margin),
                c.Padding.Right, Math.Max(c.Padding.Bottom, margin)));
        }

        /// <summary>
        /// A cell whose text names a colour (such as "#FF00FF00") is painted in that colour, width
        /// units wide, and its text is not shown. Other cells keep their look.
        /// </summary>
        public static TableCellFormat SelfBackground(double width)
        {
            return new TableCellFormat(c =>
            {
                Color color;
                try
                {
                    color = (Color)ColorConverter.ConvertFromString(c.Text);
                }
                catch (Exception)
                {
                    return;
                }
                c.Background = new SolidColorBrush(color);
                c.ShowText = false;
                c.Width = width;
            });
        }
    }
}
