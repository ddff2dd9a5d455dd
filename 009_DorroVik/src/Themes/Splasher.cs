using System.Reflection;
using System.Windows;
using System.Windows.Controls;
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
    /// The start-up window: borderless, centred on the screen, with the program's name and version.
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
            Content = new TextBlock
            {
                Text = name.Name + " " + name.Version,
                FontSize = 24,
                Foreground = Brushes.White,
                HorizontalAlignment = HorizontalAlignment.Center,
                VerticalAlignment = VerticalAlignment.Center
            };
        }
    }
}
