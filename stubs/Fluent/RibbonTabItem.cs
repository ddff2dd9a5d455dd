// Stand-in for Fluent.Ribbon's RibbonTabItem, RibbonGroupBox and RibbonContextualTabGroup.
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Markup;

namespace Fluent
{
    /// <summary>
    /// A ribbon tab: a tab item whose content is its row of groups. Selecting and unselecting it
    /// raise Selector.Selected and Selector.Unselected (Unselected also as an event of its own).
    /// </summary>
    [ContentProperty("Groups")]
    public class RibbonTabItem : TabItem
    {
        public static readonly RoutedEvent UnselectedEvent = Selector.UnselectedEvent.AddOwner(typeof(RibbonTabItem));

        /// <summary>The contextual group of the tab: the tab is visible only while the group is.</summary>
        public static readonly DependencyProperty GroupProperty = DependencyProperty.Register(
            "Group", typeof(RibbonContextualTabGroup), typeof(RibbonTabItem), new FrameworkPropertyMetadata(null, OnGroupChanged));

        public RibbonTabItem()
        {
            Groups = new ObservableCollection<RibbonGroupBox>();
            Content = new ItemsControl { ItemsSource = Groups, ItemsPanel = HorizontalPanel() };
        }

        public event RoutedEventHandler Unselected { add { AddHandler(UnselectedEvent, value); } remove { RemoveHandler(UnselectedEvent, value); } }

        public ObservableCollection<RibbonGroupBox> Groups { get; private set; }

        public RibbonContextualTabGroup Group
        {
            get { return (RibbonContextualTabGroup)GetValue(GroupProperty); }
            set { SetValue(GroupProperty, value); }
        }

        private static void OnGroupChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            RibbonTabItem tab = (RibbonTabItem)d;
            if (e.NewValue != null)
            {
                tab.SetBinding(VisibilityProperty, new Binding("Visibility") { Source = e.NewValue });
            }
            else
            {
                BindingOperations.ClearBinding(tab, VisibilityProperty);
            }
        }

        internal static ItemsPanelTemplate HorizontalPanel()
        {
            FrameworkElementFactory panel = new FrameworkElementFactory(typeof(StackPanel));
            panel.SetValue(StackPanel.OrientationProperty, Orientation.Horizontal);
            return new ItemsPanelTemplate(panel);
        }
    }

    /// <summary>A group of controls on a ribbon tab, with a header, laid out in a row.</summary>
    public class RibbonGroupBox : HeaderedItemsControl
    {
        public RibbonGroupBox()
        {
            ItemsPanel = RibbonTabItem.HorizontalPanel();
        }
    }

    /// <summary>A header over the tabs that belong to one context: they are shown or hidden with it.</summary>
    public class RibbonContextualTabGroup : Control
    {
        public static readonly DependencyProperty HeaderProperty = DependencyProperty.Register(
            "Header", typeof(string), typeof(RibbonContextualTabGroup), new FrameworkPropertyMetadata(null));

        public string Header { get { return (string)GetValue(HeaderProperty); } set { SetValue(HeaderProperty, value); } }
    }
}
