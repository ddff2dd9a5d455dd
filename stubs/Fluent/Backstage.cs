// Stand-in for Fluent.Ribbon's Backstage, BackstageTabControl and BackstageTabItem.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;

namespace Fluent
{
    /// <summary>
    /// The ribbon's application menu: a header button that opens its content (a BackstageTabControl)
    /// over the window while IsOpen is true.
    /// </summary>
    public class Backstage : HeaderedContentControl
    {
        public static readonly DependencyProperty IsOpenProperty = DependencyProperty.Register(
            "IsOpen", typeof(bool), typeof(Backstage), new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        static Backstage()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(Backstage), new FrameworkPropertyMetadata(typeof(Backstage)));
            TemplateProperty.OverrideMetadata(typeof(Backstage), new FrameworkPropertyMetadata(CreateTemplate()));
        }

        public bool IsOpen { get { return (bool)GetValue(IsOpenProperty); } set { SetValue(IsOpenProperty, value); } }

        private static ControlTemplate CreateTemplate()
        {
            Binding isOpen = new Binding("IsOpen") { RelativeSource = RelativeSource.TemplatedParent, Mode = BindingMode.TwoWay };

            FrameworkElementFactory toggle = new FrameworkElementFactory(typeof(System.Windows.Controls.Primitives.ToggleButton));
            toggle.SetValue(ContentControl.ContentProperty, new TemplateBindingExtension(HeaderProperty));
            toggle.SetBinding(System.Windows.Controls.Primitives.ToggleButton.IsCheckedProperty, isOpen);

            FrameworkElementFactory content = new FrameworkElementFactory(typeof(ContentPresenter));
            FrameworkElementFactory border = new FrameworkElementFactory(typeof(Border));
            border.SetValue(Border.BackgroundProperty, SystemColors.WindowBrush);
            border.AppendChild(content);

            FrameworkElementFactory popup = new FrameworkElementFactory(typeof(Popup));
            popup.SetBinding(Popup.IsOpenProperty, isOpen);
            popup.SetValue(Popup.StaysOpenProperty, false);
            popup.SetValue(Popup.PlacementProperty, PlacementMode.Bottom);
            popup.AppendChild(border);

            FrameworkElementFactory root = new FrameworkElementFactory(typeof(Grid));
            root.AppendChild(toggle);
            root.AppendChild(popup);
            return new ControlTemplate(typeof(Backstage)) { VisualTree = root };
        }
    }

    /// <summary>The pages of the backstage: a tab control with its tabs on the left.</summary>
    public class BackstageTabControl : TabControl
    {
        public BackstageTabControl()
        {
            TabStripPlacement = Dock.Left;
        }
    }

    /// <summary>A page of the backstage: a tab item.</summary>
    public class BackstageTabItem : TabItem
    {
    }
}
