// Stand-in for Fluent.Ribbon's Ribbon, RibbonWindow and StatusBar.
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;

namespace Fluent
{
    /// <summary>
    /// The ribbon: a tab control over its Tabs, the selected tab showing its groups. Contextual groups
    /// are kept in ContextualGroups; a tab of a hidden group is hidden with it (see RibbonTabItem.Group).
    /// </summary>
    public class Ribbon : TabControl
    {
        public Ribbon()
        {
            Tabs = new ObservableCollection<RibbonTabItem>();
            ContextualGroups = new ObservableCollection<RibbonContextualTabGroup>();
            ItemsSource = Tabs;
        }

        /// <summary>Raised when another tab is selected; selection changes of the controls inside the tabs are not passed on.</summary>
        public event SelectionChangedEventHandler SelectedTabChanged;

        public ObservableCollection<RibbonTabItem> Tabs { get; private set; }

        public ObservableCollection<RibbonContextualTabGroup> ContextualGroups { get; private set; }

        public RibbonTabItem SelectedTabItem
        {
            get { return SelectedItem as RibbonTabItem; }
            set { SelectedItem = value; }
        }

        protected override void OnSelectionChanged(SelectionChangedEventArgs e)
        {
            base.OnSelectionChanged(e);
            SelectionChangedEventHandler handler = SelectedTabChanged;
            if (handler != null)
            {
                handler(this, e);
            }
        }
    }

    /// <summary>The window that holds a ribbon: a WPF window.</summary>
    public class RibbonWindow : Window
    {
    }

    /// <summary>The ribbon window's status bar: a WPF status bar.</summary>
    public class StatusBar : System.Windows.Controls.Primitives.StatusBar
    {
    }
}
