using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;

namespace DorroVik.Themes
{
    /// <summary>
    /// Holds the splash window that ThemeLoader shows while the program starts, until the main
    /// window closes it.
    /// </summary>
    public static class Splasher
    {
        public static Window Splash { get; set; }

        public static void ShowSplash()
        {
            if (Splash != null)
                Splash.Show();
        }
    }

    /// <summary>
    /// The start-up window: borderless, centred on the screen, with the program's name and version and the
    /// messages of MessageListener.
    /// </summary>
    public class SplashScreen : Window
    {
        public SplashScreen()
        {
            AssemblyName name = Assembly.GetExecutingAssembly().GetName();
            WindowStyle = WindowStyle.None;
            ResizeMode = ResizeMode.NoResize;
            WindowStartupLocation = WindowStartupLocation.CenterScreen;
            ShowInTaskbar = false;
            Topmost = true;
            Width = 400;
            Height = 200;
            Background = Brushes.DimGray;
            var panel = new StackPanel { VerticalAlignment = VerticalAlignment.Center };
            panel.Children.Add(new TextBlock
            {
                Text = name.Name + " " + name.Version,
                FontSize = 24,
                Foreground = Brushes.White,
                HorizontalAlignment = HorizontalAlignment.Center
            });
            // The start-up progress and the copyright line that the main window reports while it is built.
            foreach (string line in new[] { "Message", "Copyright" })
            {
                var text = new TextBlock { Foreground = Brushes.White, HorizontalAlignment = HorizontalAlignment.Center, Margin = new Thickness(4) };
                text.SetBinding(TextBlock.TextProperty, new Binding(line) { Source = MessageListener.Instance });
                panel.Children.Add(text);
            }
            Content = panel;
        }
    }
}
