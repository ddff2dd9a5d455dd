using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using PowerReport.Elements;
using PowerReport.Layouts;
using PowerReport.Pages;

namespace PowerReport
{
    /// <summary>
    /// A report of fixed pages: its layouts are laid out on pages of one size, each page with a
    /// header, a footer, the page number and a watermark behind the content.
    /// </summary>
    public class Report
    {
        private Size _pageSize = PageSize.A4.Oriented(PageOrientation.Vertical);
        private Thickness _margins = PageMargins.QuartInchMargin.Margins;
        private LayoutBase[] _layouts = new LayoutBase[0];
        private Func<int, ReportElement> _header;
        private Func<int, ReportElement> _footer;
        private Func<int, ReportElement> _watermark;
        private string _pageNumberFormat;

        public Report()
        {
            PageList = new List<ReportPage>();
            WatermarkOpacity = 1;
        }

        /// <summary>
        /// The pages built by the last CreateReport.
        /// </summary>
        public List<ReportPage> PageList { get; private set; }

        /// <summary>
        /// The document of the pages, when CreateReport was asked for one; otherwise null.
        /// </summary>
        public FixedDocument FixedDocument { get; private set; }

        /// <summary>
        /// Opacity of the watermark, from 0 to 1.
        /// </summary>
        public double WatermarkOpacity { get; set; }

        /// <summary>
        /// Sets the page and the layouts, and lays the elements out once, so that their sizes are
        /// known before the report is created.
        /// </summary>
        protected void InitializeReport(PageSize size, PageOrientation orientation, PageMargins margins, params LayoutBase[] layouts)
        {
            ClearLayout();
            _pageSize = size.Oriented(orientation);
            _margins = margins.Margins;
            _layouts = layouts;
            var content = ContentSize(0);
            foreach (var layout in _layouts)
            {
                layout.Paginate(content);
            }
        }

        /// <summary>
        /// Sets what each page gets, built anew for every page from the page's index: a header at
        /// the top, a footer at the bottom, the page number below it (pageNumberFormat with {0} for
        /// the page and {1} for the page count) and a watermark behind the content. Each may be
        /// null.
        /// </summary>
        protected void AddDecorations(Func<int, ReportElement> header, Func<int, ReportElement> footer, string pageNumberFormat, Func<int, ReportElement> watermark)
        {
            _header = header;
            _footer = footer;
            _pageNumberFormat = pageNumberFormat;
            _watermark = watermark;
        }

        /// <summary>
        /// Lays the layouts out on pages and builds them (PageList); with createDocument, also the
        /// FixedDocument that shows them.
        /// </summary>
        protected void CreateReport(bool createDocument)
        {
            ReleasePages();
            var header = _header?.Invoke(0);
            var footer = _footer?.Invoke(0);
            var pageNumber = _pageNumberFormat == null ? null : new TextBlock { HorizontalAlignment = HorizontalAlignment.Right };
            var content = ContentSize(Height(header) + Height(footer) + Height(pageNumber));
            var panels = _layouts.SelectMany(x => x.Paginate(content)).ToList();
            for (int i = 0; i < panels.Count; i++)
            {
                if (i > 0)
                {
                    header = _header?.Invoke(i);
                    footer = _footer?.Invoke(i);
                }
                if (pageNumber != null)
                {
                    if (i > 0)
                    {
                        pageNumber = new TextBlock { HorizontalAlignment = HorizontalAlignment.Right };
                    }
                    pageNumber.Text = string.Format(_pageNumberFormat, i + 1, panels.Count);
                }
                PageList.Add(new ReportPage(CreatePage(panels[i], header, footer, pageNumber, _watermark?.Invoke(i))));
            }
            if (createDocument)
            {
                FixedDocument = new FixedDocument();
                FixedDocument.DocumentPaginator.PageSize = _pageSize;
                foreach (var page in PageList)
                {
                    FixedDocument.Pages.Add(page.GetPageContent());
                }
            }
        }

        /// <summary>
        /// Drops the pages and lets the elements go, so that the report can be laid out again.
        /// </summary>
        public void ClearLayout()
        {
            ReleasePages();
            foreach (var layout in _layouts)
            {
                layout.Release();
            }
        }

        /// <summary>
        /// Reports that rebuild their content override this; the base drops the pages.
        /// </summary>
        public virtual void Refresh()
        {
            ClearLayout();
        }

        private void ReleasePages()
        {
            foreach (var page in PageList)
            {
                foreach (var child in page.Page.Children.OfType<Grid>())
                {
                    child.Children.Clear();
                }
                page.Page.Children.Clear();
            }
            PageList.Clear();
            FixedDocument = null;
        }

        private Size ContentSize(double decorations)
        {
            return new Size(Math.Max(0, _pageSize.Width - _margins.Left - _margins.Right),
                Math.Max(0, _pageSize.Height - _margins.Top - _margins.Bottom - decorations));
        }

        private double Height(FrameworkElement element)
        {
            if (element == null)
            {
                return 0;
            }
            element.Measure(new Size(ContentSize(0).Width, double.PositiveInfinity));
            return element.DesiredSize.Height;
        }

        private FixedPage CreatePage(Panel content, FrameworkElement header, FrameworkElement footer, FrameworkElement pageNumber, FrameworkElement watermark)
        {
            var area = ContentSize(0);
            var grid = new Grid { Width = area.Width, Height = area.Height };
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            grid.RowDefinitions.Add(new RowDefinition());
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            Add(grid, header, 0);
            if (watermark != null)
            {
                watermark.Opacity = WatermarkOpacity;
                watermark.HorizontalAlignment = HorizontalAlignment.Center;
                watermark.VerticalAlignment = VerticalAlignment.Center;
                watermark.IsHitTestVisible = false;
                Add(grid, watermark, 1);
            }
            Add(grid, content, 1);
            Add(grid, footer, 2);
            Add(grid, pageNumber, 3);

            var page = new FixedPage { Width = _pageSize.Width, Height = _pageSize.Height };
            FixedPage.SetLeft(grid, _margins.Left);
            FixedPage.SetTop(grid, _margins.Top);
            page.Children.Add(grid);
            page.Measure(_pageSize);
            page.Arrange(new Rect(_pageSize));
            return page;
        }

        private static void Add(Grid grid, FrameworkElement element, int row)
        {
            if (element == null)
            {
                return;
            }
            Grid.SetRow(element, row);
            grid.Children.Add(element);
        }
    }
}
