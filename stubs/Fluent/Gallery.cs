// Stand-in for Fluent.Ribbon's galleries: InRibbonGallery, GalleryItem and ColorGallery.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Fluent
{
    /// <summary>A gallery shown in a ribbon group: a list box of gallery items laid out in a row.</summary>
    public class InRibbonGallery : ListBox
    {
        /// <summary>The size of each item; NaN leaves the items at their own size.</summary>
        public static readonly DependencyProperty ItemWidthProperty = DependencyProperty.Register(
            "ItemWidth", typeof(double), typeof(InRibbonGallery), new FrameworkPropertyMetadata(double.NaN, FrameworkPropertyMetadataOptions.AffectsMeasure));
        public static readonly DependencyProperty ItemHeightProperty = DependencyProperty.Register(
            "ItemHeight", typeof(double), typeof(InRibbonGallery), new FrameworkPropertyMetadata(double.NaN, FrameworkPropertyMetadataOptions.AffectsMeasure));

        public InRibbonGallery()
        {
            ItemsPanel = RibbonTabItem.HorizontalPanel();
        }

        public double ItemWidth { get { return (double)GetValue(ItemWidthProperty); } set { SetValue(ItemWidthProperty, value); } }
        public double ItemHeight { get { return (double)GetValue(ItemHeightProperty); } set { SetValue(ItemHeightProperty, value); } }

        protected override void PrepareContainerForItemOverride(DependencyObject element, object item)
        {
            base.PrepareContainerForItemOverride(element, item);
            FrameworkElement container = element as FrameworkElement;
            if (container != null)
            {
                container.SetBinding(WidthProperty, new System.Windows.Data.Binding("ItemWidth") { Source = this });
                container.SetBinding(HeightProperty, new System.Windows.Data.Binding("ItemHeight") { Source = this });
            }
        }
    }

    /// <summary>An item of a gallery: a list box item.</summary>
    public class GalleryItem : ListBoxItem
    {
    }

    /// <summary>A choice of color: SelectedColor, and the SelectedColorChanged event raised when it changes.</summary>
    public class ColorGallery : Control
    {
        public static readonly DependencyProperty SelectedColorProperty = DependencyProperty.Register(
            "SelectedColor", typeof(Color?), typeof(ColorGallery),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnSelectedColorChanged));

        public static readonly RoutedEvent SelectedColorChangedEvent = EventManager.RegisterRoutedEvent(
            "SelectedColorChanged", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(ColorGallery));

        public Color? SelectedColor { get { return (Color?)GetValue(SelectedColorProperty); } set { SetValue(SelectedColorProperty, value); } }

        public event RoutedEventHandler SelectedColorChanged
        {
            add { AddHandler(SelectedColorChangedEvent, value); }
            remove { RemoveHandler(SelectedColorChangedEvent, value); }
        }

        private static void OnSelectedColorChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ColorGallery gallery = (ColorGallery)d;
            gallery.RaiseEvent(new RoutedEventArgs(SelectedColorChangedEvent, gallery));
        }
    }
}
