using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using PowerReport.Data;
using PowerReport.Utils;

namespace PowerReport.Elements
{
    /// <summary>
    /// A block of a report page. Its look is built by InitializeElement, after its properties are
    /// set.
    /// </summary>
    public abstract class ReportElement : ContentControl
    {
        protected ReportElement()
        {
            Focusable = false;
            HorizontalContentAlignment = HorizontalAlignment.Stretch;
        }

        public abstract void InitializeElement();
    }

    public static class ReportElementExtensions
    {
        /// <summary>
        /// Runs the action on the element and returns the element, so that it can be built in
        /// one expression.
        /// </summary>
        public static T Self<T>(this T element, Action<T> action) where T : ReportElement
        {
            action(element);
            return element;
        }
    }

    /// <summary>
    /// An element that shows the content it is given.
    /// </summary>
    public class EmptyElement : ReportElement
    {
        /// <summary>
        /// The content, shown once the element is initialized. An image that already stands on
        /// another page (a decoration built for every page) is shown as a copy.
        /// </summary>
        public new object Content { get; set; }

        public override void InitializeElement()
        {
            var image = Content as Image;
            if (image != null && image.Parent != null)
            {
                base.Content = new Image { Source = image.Source, Stretch = image.Stretch };
                return;
            }
            base.Content = Content;
        }
    }

    /// <summary>
    /// Empty space of the given height.
    /// </summary>
    public class BogusElement : FrameworkElement
    {
        public BogusElement(double height)
        {
            Height = height;
        }
    }

    /// <summary>
    /// A title above the content that ElementContent holds.
    /// </summary>
    public class EmptyElementWithTitle : ReportElement
    {
        private readonly double _titleFontSize;
        private readonly HorizontalAlignment _alignment;

        public EmptyElementWithTitle(string title, double titleFontSize, HorizontalAlignment alignment)
        {
            Title = title;
            _titleFontSize = titleFontSize;
            _alignment = alignment;
        }

        public string Title { get; set; }

        public object ElementContent { get; set; }

        public override void InitializeElement()
        {
            var panel = new StackPanel();
            if (!string.IsNullOrEmpty(Title))
            {
                panel.Children.Add(new TextBlock
                {
                    Text = Title,
                    FontSize = _titleFontSize + 2,
                    FontWeight = FontWeights.Bold,
                    HorizontalAlignment = _alignment,
                    Margin = new Thickness(0, _titleFontSize / 2, 0, _titleFontSize / 2)
                });
            }
            panel.Children.Add(new ContentPresenter { Content = ElementContent });
            base.Content = panel;
        }
    }

    /// <summary>
    /// A text under a bold title; without a title, the text alone.
    /// </summary>
    public class FlowTextElementWithTitle : ReportElement
    {
        private readonly string _title;
        private readonly HorizontalAlignment _alignment;

        public FlowTextElementWithTitle(string title, string text, HorizontalAlignment alignment, double maxHeight = double.PositiveInfinity)
        {
            _title = title;
            Text = text;
            _alignment = alignment;
            MaxHeight = maxHeight;
        }

        public string Text { get; private set; }

        public override void InitializeElement()
        {
            var panel = new StackPanel();
            if (!string.IsNullOrEmpty(_title))
            {
                panel.Children.Add(new TextBlock { Text = _title, FontWeight = FontWeights.Bold, HorizontalAlignment = _alignment });
            }
            panel.Children.Add(new TextBlock { Text = Text, TextWrapping = TextWrapping.Wrap, HorizontalAlignment = _alignment, TextAlignment = ToTextAlignment(_alignment) });
            base.Content = panel;
        }

        internal static TextAlignment ToTextAlignment(HorizontalAlignment alignment)
        {
            switch (alignment)
            {
                case HorizontalAlignment.Left: return TextAlignment.Left;
                case HorizontalAlignment.Right: return TextAlignment.Right;
                case HorizontalAlignment.Stretch: return TextAlignment.Justify;
                default: return TextAlignment.Center;
            }
        }
    }

    /// <summary>
    /// A line of text; with a second text, the first on the left and the second on the right.
    /// </summary>
    public class TextHeaderElement : ReportElement
    {
        private readonly string _text;
        private readonly string _rightText;
        private readonly HorizontalAlignment _alignment;

        public TextHeaderElement(string text, string rightText)
        {
            _text = text;
            _rightText = rightText;
            _alignment = HorizontalAlignment.Left;
        }

        public TextHeaderElement(string text, HorizontalAlignment alignment)
        {
            _text = text;
            _alignment = alignment;
        }

        public override void InitializeElement()
        {
            var grid = new Grid();
            grid.Children.Add(new TextBlock { Text = _text, HorizontalAlignment = _alignment, TextWrapping = TextWrapping.Wrap });
            if (_rightText != null)
            {
                grid.ColumnDefinitions.Add(new ColumnDefinition());
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                var right = new TextBlock { Text = _rightText, HorizontalAlignment = HorizontalAlignment.Right, Margin = new Thickness(10, 0, 0, 0) };
                Grid.SetColumn(right, 1);
                grid.Children.Add(right);
            }
            base.Content = grid;
        }
    }

    /// <summary>
    /// A page title between two images, over a border line.
    /// </summary>
    public class ImageTextHeaderElement : ReportElement
    {
        private readonly string _title;
        private readonly Image _left;
        private readonly Image _right;
        private readonly Thickness _border;

        public ImageTextHeaderElement(string title, Thickness borderThickness, double height, Image leftImage, Image rightImage)
        {
            _title = title;
            _border = borderThickness;
            Height = height;
            _left = leftImage;
            _right = rightImage;
        }

        public override void InitializeElement()
        {
            var grid = new Grid();
            grid.ColumnDefinitions.Add(new ColumnDefinition());
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            grid.ColumnDefinitions.Add(new ColumnDefinition());
            AddImage(grid, _left, 0, HorizontalAlignment.Left);
            var title = new TextBlock { Text = _title, FontWeight = FontWeights.Bold, FontSize = 16, VerticalAlignment = VerticalAlignment.Center };
            Grid.SetColumn(title, 1);
            grid.Children.Add(title);
            AddImage(grid, _right, 2, HorizontalAlignment.Right);
            base.Content = new Border { BorderThickness = _border, BorderBrush = Brushes.Black, Padding = new Thickness(0, 0, 0, 2), Child = grid };
        }

        /// <summary>
        /// The header is built for every page, so each gets its own copy of the image.
        /// </summary>
        private static void AddImage(Grid grid, Image image, int column, HorizontalAlignment alignment)
        {
            if (image == null || image.Source == null)
            {
                return;
            }
            var copy = new Image { Source = image.Source, Stretch = Stretch.Uniform, HorizontalAlignment = alignment };
            Grid.SetColumn(copy, column);
            grid.Children.Add(copy);
        }
    }

    public enum ItemsControlLayout
    {
        Vertical,
        Auto
    }

    /// <summary>
    /// A list of items shown through a data template: one below the other (Vertical), or side
    /// by side, wrapping to the next line (Auto).
    /// </summary>
    public class ItemsControlElement : ReportElement
    {
        private readonly ItemsControl _items = new ItemsControl { Focusable = false };

        public ItemsControlElement(double maxHeight)
        {
            MaxHeight = maxHeight;
        }

        public void SetDataSource(IEnumerable source, DataTemplate template)
        {
            _items.ItemsSource = source;
            _items.ItemTemplate = template;
        }

        public void SetItemsPanel(ItemsControlLayout layout)
        {
            _items.ItemsPanel = new ItemsPanelTemplate(new FrameworkElementFactory(layout == ItemsControlLayout.Vertical ? typeof(StackPanel) : typeof(WrapPanel)));
        }

        public override void InitializeElement()
        {
            base.Content = _items;
        }
    }

    /// <summary>
    /// A table with an optional title. Cells are formatted by selecting them (SelectCells) and
    /// then applying a format to the selection (FormatSelection).
    /// </summary>
    public class TableElement : ReportElement
    {
        private readonly string _title;
        private readonly HorizontalAlignment _alignment;
        private List<TableCell> _cells = new List<TableCell>();
        private List<TableCell> _selection = new List<TableCell>();
        private int _rowCount;
        private int _columnCount;

        public TableElement(string title = null, HorizontalAlignment alignment = HorizontalAlignment.Center)
        {
            _title = title;
            _alignment = alignment;
        }

        public bool ShowHeaders { get; set; }

        public bool ShowRowHeaders { get; set; }

        public BorderDefinition BorderDefinition { get; set; }

        public Table DataTable { get; private set; }

        /// <summary>
        /// Reads the table's rows and values once, into cells.
        /// </summary>
        public void SetDataTable(Table table)
        {
            DataTable = table;
            var columns = (table.Columns ?? Enumerable.Empty<string>()).ToList();
            var rows = (table.Rows ?? Enumerable.Empty<TableRow>()).Select(x => new { x.HeaderRow, Values = (x.Values ?? Enumerable.Empty<string>()).ToList() }).ToList();
            _columnCount = 1 + Math.Max(columns.Count, rows.Select(x => x.Values.Count).DefaultIfEmpty(0).Max());
            _rowCount = 1 + rows.Count;
            _cells = new List<TableCell>();
            _cells.Add(new TableCell(0, 0, table.CornerHeader));
            for (int c = 1; c < _columnCount; c++)
            {
                _cells.Add(new TableCell(0, c, c - 1 < columns.Count ? columns[c - 1] : null));
            }
            for (int r = 1; r < _rowCount; r++)
            {
                var row = rows[r - 1];
                _cells.Add(new TableCell(r, 0, row.HeaderRow));
                for (int c = 1; c < _columnCount; c++)
                {
                    _cells.Add(new TableCell(r, c, c - 1 < row.Values.Count ? row.Values[c - 1] : null));
                }
            }
            _selection = new List<TableCell>();
        }

        /// <summary>
        /// Selects the cells that the next FormatSelection formats.
        /// </summary>
        public void SelectCells(TableSelectionMode mode = TableSelectionMode.All, params int[] indexes)
        {
            Func<TableCell, bool> selected;
            switch (mode)
            {
                case TableSelectionMode.AllRows:
                    selected = x => x.Row > 0;
                    break;
                case TableSelectionMode.Row:
                    selected = x => indexes.Length == 0 ? x.Row > 0 : indexes.Contains(x.Row);
                    break;
                case TableSelectionMode.Columns:
                    selected = x => indexes.Length == 0 ? x.Column > 0 : indexes.Contains(x.Column);
                    break;
                case TableSelectionMode.FirstRow:
                    selected = x => x.Row == 0;
                    break;
                case TableSelectionMode.HeaderRow:
                    selected = x => x.Column == 0 && x.Row > 0;
                    break;
                case TableSelectionMode.HeaderColumn:
                    selected = x => x.Row == 0 && x.Column > 0;
                    break;
                default:
                    selected = x => true;
                    break;
            }
            _selection = _cells.Where(selected).ToList();
        }

        public void FormatSelection(TableCellFormat format)
        {
            foreach (var cell in _selection)
            {
                format.Apply(cell);
            }
        }

        public override void InitializeElement()
        {
            var grid = new Grid();
            int firstRow = ShowHeaders ? 0 : 1;
            int firstColumn = ShowRowHeaders ? 0 : 1;
            for (int c = firstColumn; c < _columnCount; c++)
            {
                var column = _cells.Where(x => x.Column == c).ToList();
                var width = column.Select(x => x.Width).LastOrDefault(x => x.HasValue);
                grid.ColumnDefinitions.Add(new ColumnDefinition
                {
                    Width = width.HasValue ? new GridLength(width.Value) : column.Any(x => x.AutoWidth) ? GridLength.Auto : new GridLength(1, GridUnitType.Star)
                });
            }
            for (int r = firstRow; r < _rowCount; r++)
            {
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            }
            bool allBorders = BorderDefinition == BorderDefinition.All;
            foreach (var cell in _cells.Where(x => x.Row >= firstRow && x.Column >= firstColumn))
            {
                var border = new Border
                {
                    Background = cell.Background,
                    BorderBrush = Brushes.Black,
                    BorderThickness = allBorders ? new Thickness(0, 0, 0.5, 0.5) : new Thickness(0),
                    Padding = cell.Padding,
                    Child = new TextBlock
                    {
                        Text = cell.ShowText ? cell.Text : string.Empty,
                        FontWeight = cell.FontWeight,
                        HorizontalAlignment = cell.HorizontalAlignment,
                        VerticalAlignment = VerticalAlignment.Center,
                        TextWrapping = TextWrapping.Wrap
                    }
                };
                Grid.SetRow(border, cell.Row - firstRow);
                Grid.SetColumn(border, cell.Column - firstColumn);
                grid.Children.Add(border);
            }
            var table = new Border
            {
                BorderBrush = Brushes.Black,
                BorderThickness = allBorders ? new Thickness(0.5, 0.5, 0, 0) : new Thickness(1),
                HorizontalAlignment = _alignment,
                Child = grid
            };
            var panel = new StackPanel();
            if (!string.IsNullOrEmpty(_title))
            {
                panel.Children.Add(new TextBlock { Text = _title, FontWeight = FontWeights.Bold, HorizontalAlignment = _alignment, Margin = new Thickness(0, 0, 0, 2) });
            }
            panel.Children.Add(table);
            base.Content = panel;
        }
    }
}
