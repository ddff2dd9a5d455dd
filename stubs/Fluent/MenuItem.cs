// Stand-in for Fluent.Ribbon's MenuItem and ContextMenu.
namespace Fluent
{
    /// <summary>A ribbon menu item: a WPF menu item.</summary>
    public class MenuItem : System.Windows.Controls.MenuItem
    {
    }

    /// <summary>A ribbon context menu: a WPF context menu.</summary>
    public class ContextMenu : System.Windows.Controls.ContextMenu
    {
    }
}
