using System.Windows;
using System.Windows.Documents;
using System.Windows.Markup;

namespace PowerReport.Pages
{
    /// <summary>
    /// A paper size in device-independent units (1/96 inch), portrait.
    /// </summary>
    public class PageSize
    {
        public PageSize(double width, double height)
        {
            Width = width;
            Height = height;
        }

        public double Width { get; private set; }

        public double Height { get; private set; }

        /// <summary>
        /// 210 x 297 mm.
        /// </summary>
        public static readonly PageSize A4 = new PageSize(210 / 25.4 * 96, 297 / 25.4 * 96);

        internal Size Oriented(PageOrientation orientation)
        {
            return orientation == PageOrientation.Vertical ? new Size(Width, Height) : new Size(Height, Width);
        }
    }

    public enum PageOrientation
    {
        Vertical,
        Horizontal
    }

    /// <summary>
    /// The blank border of a page, in device-independent units.
    /// </summary>
    public class PageMargins
    {
        public PageMargins(Thickness margins)
        {
            Margins = margins;
        }

        public Thickness Margins { get; private set; }

        /// <summary>
        /// A quarter of an inch on every side.
        /// </summary>
        public static readonly PageMargins QuartInchMargin = new PageMargins(new Thickness(96 / 4.0));
    }

    /// <summary>
    /// One page of a report, ready for a FixedDocument.
    /// </summary>
    public class ReportPage
    {
        private PageContent _content;

        internal ReportPage(FixedPage page)
        {
            Page = page;
        }

        internal FixedPage Page { get; private set; }

        /// <summary>
        /// The page as document content. A page belongs to one document, so every call returns
        /// the same content.
        /// </summary>
        public PageContent GetPageContent()
        {
            if (_content == null)
            {
                _content = new PageContent();
                ((IAddChild)_content).AddChild(Page);
            }
            return _content;
        }
    }
}
