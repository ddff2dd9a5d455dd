// Stand-in for AvalonDock's panes: Pane, DocumentPane and DockablePane.
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace AvalonDock
{
    /// <summary>A pane: a tab control over its contents, one shown at a time.</summary>
    public abstract class Pane : TabControl
    {
        /// <summary>The docking manager whose layout holds this pane.</summary>
        internal DockingManager Manager
        {
            get
            {
                DependencyObject node = LogicalTreeHelper.GetParent(this);
                while (node != null && !(node is DockingManager))
                {
                    node = LogicalTreeHelper.GetParent(node);
                }
                return node as DockingManager;
            }
        }

        protected override void OnItemsChanged(NotifyCollectionChangedEventArgs e)
        {
            base.OnItemsChanged(e);
            DockingManager manager = Manager;
            if (e.OldItems != null && manager != null)
            {
                foreach (ManagedContent content in e.OldItems.OfType<ManagedContent>())
                {
                    manager.OnContentRemoved(content, this);
                }
            }
        }
    }

    /// <summary>A pane of documents: the selected or focused one is the manager's active document.</summary>
    public class DocumentPane : Pane
    {
        protected override void OnSelectionChanged(SelectionChangedEventArgs e)
        {
            base.OnSelectionChanged(e);
            Activate();
        }

        protected override void OnPreviewGotKeyboardFocus(KeyboardFocusChangedEventArgs e)
        {
            base.OnPreviewGotKeyboardFocus(e);
            Activate();
        }

        private void Activate()
        {
            DockingManager manager = Manager;
            ManagedContent selected = SelectedItem as ManagedContent;
            if (manager != null && selected != null)
            {
                manager.ActiveDocument = selected;
            }
        }
    }

    /// <summary>A pane of dockable contents, such as tool lists beside the documents.</summary>
    public class DockablePane : Pane
    {
    }
}
