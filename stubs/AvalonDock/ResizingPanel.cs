// Stand-in for AvalonDock's ResizingPanel: panes side by side or one above the other.
using System;
using System.Windows;
using System.Windows.Controls;

namespace AvalonDock
{
    /// <summary>
    /// Lays its children out along Orientation. A child with an absolute ResizeWidth (across) or
    /// ResizeHeight (down) gets that size; the others share the rest equally.
    /// </summary>
    public class ResizingPanel : Panel
    {
        public static readonly DependencyProperty OrientationProperty = StackPanel.OrientationProperty.AddOwner(
            typeof(ResizingPanel), new FrameworkPropertyMetadata(Orientation.Horizontal, FrameworkPropertyMetadataOptions.AffectsMeasure));
        public static readonly DependencyProperty ResizeWidthProperty = DependencyProperty.RegisterAttached(
            "ResizeWidth", typeof(GridLength), typeof(ResizingPanel),
            new FrameworkPropertyMetadata(new GridLength(1, GridUnitType.Star), FrameworkPropertyMetadataOptions.AffectsParentMeasure));
        public static readonly DependencyProperty ResizeHeightProperty = DependencyProperty.RegisterAttached(
            "ResizeHeight", typeof(GridLength), typeof(ResizingPanel),
            new FrameworkPropertyMetadata(new GridLength(1, GridUnitType.Star), FrameworkPropertyMetadataOptions.AffectsParentMeasure));

        public Orientation Orientation { get { return (Orientation)GetValue(OrientationProperty); } set { SetValue(OrientationProperty, value); } }

        public static GridLength GetResizeWidth(DependencyObject element) { return (GridLength)element.GetValue(ResizeWidthProperty); }
        public static void SetResizeWidth(DependencyObject element, GridLength value) { element.SetValue(ResizeWidthProperty, value); }
        public static GridLength GetResizeHeight(DependencyObject element) { return (GridLength)element.GetValue(ResizeHeightProperty); }
        public static void SetResizeHeight(DependencyObject element, GridLength value) { element.SetValue(ResizeHeightProperty, value); }

        private bool Horizontal { get { return Orientation == Orientation.Horizontal; } }

        private GridLength LengthOf(UIElement child)
        {
            return Horizontal ? GetResizeWidth(child) : GetResizeHeight(child);
        }

        // The sizes of the children along the orientation, in a total length.
        private double[] Lengths(double total)
        {
            double[] lengths = new double[InternalChildren.Count];
            int shared = 0;
            double rest = total;
            for (int i = 0; i < lengths.Length; i++)
            {
                GridLength length = LengthOf(InternalChildren[i]);
                if (length.IsAbsolute)
                {
                    lengths[i] = Math.Min(length.Value, Math.Max(rest, 0));
                    rest -= lengths[i];
                }
                else
                {
                    lengths[i] = -1;
                    shared++;
                }
            }
            for (int i = 0; i < lengths.Length; i++)
            {
                if (lengths[i] < 0)
                {
                    lengths[i] = shared > 0 && !double.IsInfinity(rest) ? Math.Max(rest, 0) / shared : double.PositiveInfinity;
                }
            }
            return lengths;
        }

        protected override Size MeasureOverride(Size availableSize)
        {
            double[] lengths = Lengths(Horizontal ? availableSize.Width : availableSize.Height);
            double along = 0, across = 0;
            for (int i = 0; i < lengths.Length; i++)
            {
                UIElement child = InternalChildren[i];
                child.Measure(Horizontal ? new Size(lengths[i], availableSize.Height) : new Size(availableSize.Width, lengths[i]));
                along += Horizontal ? child.DesiredSize.Width : child.DesiredSize.Height;
                across = Math.Max(across, Horizontal ? child.DesiredSize.Height : child.DesiredSize.Width);
            }
            return Horizontal ? new Size(along, across) : new Size(across, along);
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            double[] lengths = Lengths(Horizontal ? finalSize.Width : finalSize.Height);
            double offset = 0;
            for (int i = 0; i < lengths.Length; i++)
            {
                InternalChildren[i].Arrange(Horizontal
                    ? new Rect(offset, 0, lengths[i], finalSize.Height)
                    : new Rect(0, offset, finalSize.Width, lengths[i]));
                offset += lengths[i];
            }
            return finalSize;
        }
    }
}
