using System.Windows;
using System.Windows.Controls;

namespace DorroVik
{
    /// <summary>A dialog that shows one control (a backstage grid) with a button that closes it.</summary>
    public class EmptyWindow : Window
    {
        public EmptyWindow(UIElement content, string closeText)
        {
            var close = new Button { Content = closeText, IsCancel = true, MinWidth = 75, Margin = new Thickness(8), HorizontalAlignment = HorizontalAlignment.Right };
            close.Click += (s, e) => Close();
            var panel = new DockPanel();
            DockPanel.SetDock(close, Dock.Bottom);
            panel.Children.Add(close);
            panel.Children.Add(content);
            Content = panel;
            SizeToContent = SizeToContent.WidthAndHeight;
            WindowStartupLocation = WindowStartupLocation.CenterOwner;
            Owner = Application.Current.MainWindow;
        }
    }
}
