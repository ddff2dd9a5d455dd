using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using PowerReport.Elements;

namespace PowerReport.Layouts
{
    /// <summary>
    /// Places report elements on pages. Elements are kept by slot; an empty (null) slot takes no
    /// room.
    /// </summary>
    public abstract class LayoutBase
    {
        private readonly List<ReportElement> _elements = new List<ReportElement>();
        private List<Panel> _pages = new List<Panel>();

        public IList<ReportElement> Elements
        {
            get { return _elements; }
        }

        /// <summary>
        /// Puts the element in the given slot, replacing what was there; without a slot, after
        /// the last one.
        /// </summary>
        public void LayElement(ReportElement element, int position = -1)
        {
            if (position < 0)
            {
                _elements.Add(element);
                return;
            }
            while (_elements.Count <= position)
            {
                _elements.Add(null);
            }
            _elements[position] = element;
        }

        /// <summary>
        /// Adds the elements after the last slot, in order.
        /// </summary>
        public void LayElements(params ReportElement[] elements)
        {
            _elements.AddRange(elements);
        }

        /// <summary>
        /// Puts the element in the given slot and moves the following ones down by one.
        /// </summary>
        public void InsertElement(ReportElement element, int position)
        {
            while (_elements.Count < position)
            {
                _elements.Add(null);
            }
            _elements.Insert(position, element);
        }

        /// <summary>
        /// Lays the elements out on pages whose content area has the given size, and returns
        /// one measured and arranged panel per page.
        /// </summary>
        internal IList<Panel> Paginate(Size content)
        {
            Release();
            _pages = CreatePages(content).ToList();
            foreach (var page in _pages)
            {
                page.Width = content.Width;
                page.Height = content.Height;
                page.Measure(content);
                page.Arrange(new Rect(content));
            }
            return _pages;
        }

        protected abstract IEnumerable<Panel> CreatePages(Size content);

        /// <summary>
        /// Takes the elements out of the pages, so that they can be laid out again.
        /// </summary>
        internal void Release()
        {
            foreach (var page in _pages)
            {
                page.Children.Clear();
            }
            _pages.Clear();
        }
    }

    /// <summary>
    /// Elements one below the other, across as many pages as they need. An element that does
    /// not fit in what is left of a page starts the next one.
    /// </summary>
    public class LayoutVfn : LayoutBase
    {
        protected override IEnumerable<Panel> CreatePages(Size content)
        {
            var pages = new List<Panel>();
            StackPanel page = null;
            double used = 0;
            foreach (var element in Elements.Where(x => x != null))
            {
                element.Measure(new Size(content.Width, double.PositiveInfinity));
                double height = element.DesiredSize.Height;
                if (page == null || (used > 0 && used + height > content.Height))
                {
                    page = new StackPanel();
                    pages.Add(page);
                    used = 0;
                }
                page.Children.Add(element);
                used += height;
            }
            if (pages.Count == 0)
            {
                pages.Add(new StackPanel());
            }
            return pages;
        }
    }

    /// <summary>
    /// One page: slots 0 and 1 side by side at the top, slot 2 below them across the page,
    /// taking the height that is left.
    /// </summary>
    public class LayoutH2V1 : LayoutBase
    {
        protected override IEnumerable<Panel> CreatePages(Size content)
        {
            var grid = new Grid();
            grid.ColumnDefinitions.Add(new ColumnDefinition());
            grid.ColumnDefinitions.Add(new ColumnDefinition());
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            grid.RowDefinitions.Add(new RowDefinition());
            for (int i = 0; i < Elements.Count && i < 3; i++)
            {
                var element = Elements[i];
                if (element == null)
                {
                    continue;
                }
                if (i < 2)
                {
                    // Top aligned, so that each top element is as high as its own content.
                    element.VerticalAlignment = VerticalAlignment.Top;
                    Grid.SetColumn(element, i);
                }
                else
                {
                    Grid.SetRow(element, 1);
                    Grid.SetColumnSpan(element, 2);
                }
                grid.Children.Add(element);
            }
            return new[] { grid };
        }
    }
}
