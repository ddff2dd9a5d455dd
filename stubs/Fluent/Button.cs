// Stand-in for Fluent.Ribbon's buttons: Button and ToggleButton.
using System.Windows;

namespace Fluent
{
    /// <summary>A ribbon button: a WPF button with a header, icons and a ribbon size.</summary>
    public class Button : System.Windows.Controls.Button
    {
        public static readonly DependencyProperty HeaderProperty = RibbonProperties.HeaderProperty.AddOwner(typeof(Button));
        public static readonly DependencyProperty IconProperty = RibbonProperties.IconProperty.AddOwner(typeof(Button));
        public static readonly DependencyProperty LargeIconProperty = RibbonProperties.LargeIconProperty.AddOwner(typeof(Button));
        public static readonly DependencyProperty SizeProperty = RibbonProperties.SizeProperty.AddOwner(typeof(Button));
        public static readonly DependencyProperty SizeDefinitionProperty = RibbonProperties.SizeDefinitionProperty.AddOwner(typeof(Button));

        public object Header { get { return GetValue(HeaderProperty); } set { SetValue(HeaderProperty, value); } }
        public object Icon { get { return GetValue(IconProperty); } set { SetValue(IconProperty, value); } }
        public object LargeIcon { get { return GetValue(LargeIconProperty); } set { SetValue(LargeIconProperty, value); } }
        public RibbonControlSize Size { get { return (RibbonControlSize)GetValue(SizeProperty); } set { SetValue(SizeProperty, value); } }
        public RibbonControlSizeDefinition SizeDefinition { get { return (RibbonControlSizeDefinition)GetValue(SizeDefinitionProperty); } set { SetValue(SizeDefinitionProperty, value); } }
    }

    /// <summary>A ribbon toggle button: a WPF toggle button with a header, icons, a size and a group name.</summary>
    public class ToggleButton : System.Windows.Controls.Primitives.ToggleButton
    {
        public static readonly DependencyProperty HeaderProperty = RibbonProperties.HeaderProperty.AddOwner(typeof(ToggleButton));
        public static readonly DependencyProperty IconProperty = RibbonProperties.IconProperty.AddOwner(typeof(ToggleButton));
        public static readonly DependencyProperty LargeIconProperty = RibbonProperties.LargeIconProperty.AddOwner(typeof(ToggleButton));
        public static readonly DependencyProperty SizeProperty = RibbonProperties.SizeProperty.AddOwner(typeof(ToggleButton));
        public static readonly DependencyProperty SizeDefinitionProperty = RibbonProperties.SizeDefinitionProperty.AddOwner(typeof(ToggleButton));

        /// <summary>Toggle buttons of one group name, under one parent, are checked one at a time.</summary>
        public static readonly DependencyProperty GroupNameProperty = DependencyProperty.Register(
            "GroupName", typeof(string), typeof(ToggleButton), new FrameworkPropertyMetadata(null));

        public object Header { get { return GetValue(HeaderProperty); } set { SetValue(HeaderProperty, value); } }
        public object Icon { get { return GetValue(IconProperty); } set { SetValue(IconProperty, value); } }
        public object LargeIcon { get { return GetValue(LargeIconProperty); } set { SetValue(LargeIconProperty, value); } }
        public RibbonControlSize Size { get { return (RibbonControlSize)GetValue(SizeProperty); } set { SetValue(SizeProperty, value); } }
        public RibbonControlSizeDefinition SizeDefinition { get { return (RibbonControlSizeDefinition)GetValue(SizeDefinitionProperty); } set { SetValue(SizeDefinitionProperty, value); } }
        public string GroupName { get { return (string)GetValue(GroupNameProperty); } set { SetValue(GroupNameProperty, value); } }

        protected override void OnChecked(RoutedEventArgs e)
        {
            base.OnChecked(e);
            if (string.IsNullOrEmpty(GroupName))
            {
                return;
            }
            System.Windows.Controls.Panel parent = System.Windows.Media.VisualTreeHelper.GetParent(this) as System.Windows.Controls.Panel;
            if (parent == null)
            {
                return;
            }
            foreach (object child in parent.Children)
            {
                ToggleButton other = child as ToggleButton;
                if (other != null && other != this && other.GroupName == GroupName && other.IsChecked == true)
                {
                    other.IsChecked = false;
                }
            }
        }
    }
}
