/*
 * Holds one page of digest content. FitNewChild appends an element to MainPanel only when its
 * ActualHeight fits in the space left under the page's Height, and it adds that height to a
 * running total.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Xps.Packaging;

namespace DorroVik.DataView.Reports
{
    /// <summary>
    /// Interaction logic for DigestPage.xaml
    /// </summary>
    public partial class DigestPage : Grid
    {
        private double _currentHeight;
        public DigestPage()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Elements that are not FrameworkElement are always rejected. The running total only
        /// grows, because this class never removes children.
        /// </summary>
        public bool FitNewChild(UIElement element)
        {
            if (element is FrameworkElement f)
            {
                if (CanFit(f.ActualHeight))
                {
                    MainPanel.Children.Add(element);
                    _currentHeight += f.ActualHeight;

                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Searches only the direct children of MainPanel and returns null when none has the given
        /// Name.
        /// </summary>
        public UIElement GetElement(string name)
        {
            foreach (var child in MainPanel.Children)
            {
                if (child is FrameworkElement frm && frm.Name == name)
                    return child as UIElement;
            }
            return null;
        }

        /// <summary>
        /// The page counts as full when less than 15 units of its ActualHeight are left.
        /// </summary>
        public bool IsFull => (this.ActualHeight - _currentHeight) < 15;
        private bool CanFit(double elementHeight)
        {
            // Current height plus the element's height must stay below Height + 0.01. With
            // Height 1000, current 400 and element 300, 700 < 1000.01, so it fits.
            return (elementHeight + _currentHeight) < (this.Height + 0.01); // gambi
        }


    }
}
