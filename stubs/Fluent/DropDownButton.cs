// Stand-in for Fluent.Ribbon's DropDownButton: a header button that opens its items in a pop-up.
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Shapes;

namespace Fluent
{
    /// <summary>
    /// A button with a header whose items open below it. Opening raises DropDownOpened, so that
    /// callers can fill the items first; a click on a menu item closes it. An item that is an element
    /// (a menu item, separator, button or panel) stands as it is; any other item gets a menu item.
    /// </summary>
    public class DropDownButton : HeaderedItemsControl
    {
        public static readonly DependencyProperty LargeIconProperty = RibbonProperties.LargeIconProperty.AddOwner(typeof(DropDownButton));
        public static readonly DependencyProperty SizeDefinitionProperty = RibbonProperties.SizeDefinitionProperty.AddOwner(typeof(DropDownButton));

        public static readonly DependencyProperty IsDropDownOpenProperty = DependencyProperty.Register(
            "IsDropDownOpen", typeof(bool), typeof(DropDownButton),
            new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnIsDropDownOpenChanged));

        static DropDownButton()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(DropDownButton), new FrameworkPropertyMetadata(typeof(DropDownButton)));
            TemplateProperty.OverrideMetadata(typeof(DropDownButton), new FrameworkPropertyMetadata(CreateTemplate()));
        }

        public DropDownButton()
        {
            AddHandler(System.Windows.Controls.MenuItem.ClickEvent, new RoutedEventHandler((s, e) => IsDropDownOpen = false), true);
        }

        public event EventHandler DropDownOpened;

        public object LargeIcon { get { return GetValue(LargeIconProperty); } set { SetValue(LargeIconProperty, value); } }
        public RibbonControlSizeDefinition SizeDefinition { get { return (RibbonControlSizeDefinition)GetValue(SizeDefinitionProperty); } set { SetValue(SizeDefinitionProperty, value); } }
        public bool IsDropDownOpen { get { return (bool)GetValue(IsDropDownOpenProperty); } set { SetValue(IsDropDownOpenProperty, value); } }

        private static void OnIsDropDownOpenChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            DropDownButton button = (DropDownButton)d;
            if ((bool)e.NewValue && button.DropDownOpened != null)
            {
                button.DropDownOpened(button, EventArgs.Empty);
            }
        }

        protected override DependencyObject GetContainerForItemOverride()
        {
            return new MenuItem();
        }

        // A toggle button showing the header and a down arrow, and a pop-up holding the items, both tied to IsDropDownOpen.
        private static ControlTemplate CreateTemplate()
        {
            Binding isOpen = new Binding("IsDropDownOpen") { RelativeSource = RelativeSource.TemplatedParent, Mode = BindingMode.TwoWay };

            FrameworkElementFactory header = new FrameworkElementFactory(typeof(ContentPresenter));
            header.SetValue(ContentPresenter.ContentProperty, new TemplateBindingExtension(HeaderProperty));
            header.SetValue(VerticalAlignmentProperty, VerticalAlignment.Center);
            FrameworkElementFactory arrow = new FrameworkElementFactory(typeof(Path));
            arrow.SetValue(Path.DataProperty, Geometry.Parse("M0,0 L3.5,4 L7,0 Z"));
            arrow.SetValue(Shape.FillProperty, SystemColors.ControlTextBrush);
            arrow.SetValue(MarginProperty, new Thickness(3, 0, 0, 0));
            arrow.SetValue(VerticalAlignmentProperty, VerticalAlignment.Center);
            FrameworkElementFactory content = new FrameworkElementFactory(typeof(StackPanel));
            content.SetValue(StackPanel.OrientationProperty, Orientation.Horizontal);
            content.AppendChild(header);
            content.AppendChild(arrow);

            FrameworkElementFactory toggle = new FrameworkElementFactory(typeof(System.Windows.Controls.Primitives.ToggleButton));
            toggle.AppendChild(content);
            toggle.SetBinding(System.Windows.Controls.Primitives.ToggleButton.IsCheckedProperty, isOpen);

            FrameworkElementFactory items = new FrameworkElementFactory(typeof(ItemsPresenter));
            FrameworkElementFactory border = new FrameworkElementFactory(typeof(Border));
            border.SetValue(Border.BackgroundProperty, SystemColors.MenuBrush);
            border.SetValue(Border.BorderBrushProperty, SystemColors.ActiveBorderBrush);
            border.SetValue(Border.BorderThicknessProperty, new Thickness(1));
            border.AppendChild(items);

            FrameworkElementFactory popup = new FrameworkElementFactory(typeof(Popup));
            popup.SetBinding(Popup.IsOpenProperty, isOpen);
            popup.SetValue(Popup.StaysOpenProperty, false);
            popup.SetValue(Popup.PlacementProperty, PlacementMode.Bottom);
            popup.AppendChild(border);

            FrameworkElementFactory root = new FrameworkElementFactory(typeof(Grid));
            root.AppendChild(toggle);
            root.AppendChild(popup);
            return new ControlTemplate(typeof(DropDownButton)) { VisualTree = root };
        }
    }
}
