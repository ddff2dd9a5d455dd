// Stand-in for Fluent.Ribbon's shared ribbon control properties (header, icons and size).
using System.Windows;
using System.Windows.Controls;

namespace Fluent
{
    /// <summary>
    /// The properties that the ribbon controls share. The controls add themselves as owners; a content
    /// control shows its header as its content while it has no other content, or else its icon while
    /// it has no header.
    /// </summary>
    internal static class RibbonProperties
    {
        public static readonly DependencyProperty HeaderProperty = DependencyProperty.RegisterAttached(
            "Header", typeof(object), typeof(RibbonProperties), new FrameworkPropertyMetadata(null, OnHeaderChanged));

        public static readonly DependencyProperty IconProperty = DependencyProperty.RegisterAttached(
            "Icon", typeof(object), typeof(RibbonProperties), new FrameworkPropertyMetadata(null, OnIconChanged));

        public static readonly DependencyProperty LargeIconProperty = DependencyProperty.RegisterAttached(
            "LargeIcon", typeof(object), typeof(RibbonProperties), new FrameworkPropertyMetadata(null));

        public static readonly DependencyProperty SizeProperty = DependencyProperty.RegisterAttached(
            "Size", typeof(RibbonControlSize), typeof(RibbonProperties),
            new FrameworkPropertyMetadata(RibbonControlSize.Large, FrameworkPropertyMetadataOptions.AffectsMeasure));

        public static readonly DependencyProperty SizeDefinitionProperty = DependencyProperty.RegisterAttached(
            "SizeDefinition", typeof(RibbonControlSizeDefinition), typeof(RibbonProperties),
            new FrameworkPropertyMetadata(new RibbonControlSizeDefinition(RibbonControlSize.Large, RibbonControlSize.Large, RibbonControlSize.Large), OnSizeDefinitionChanged));

        private static void OnHeaderChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ContentControl control = d as ContentControl;
            if (control != null && (control.Content == null || Equals(control.Content, e.OldValue)))
            {
                control.Content = e.NewValue;
            }
        }

        private static void OnIconChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ContentControl control = d as ContentControl;
            if (control != null && d.GetValue(HeaderProperty) == null && (control.Content == null || Equals(control.Content, e.OldValue)))
            {
                control.Content = e.NewValue;
            }
        }

        // A group box shows its controls at their large size.
        private static void OnSizeDefinitionChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            d.SetValue(SizeProperty, ((RibbonControlSizeDefinition)e.NewValue).Large);
        }
    }
}
