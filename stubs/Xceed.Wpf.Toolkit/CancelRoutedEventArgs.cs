// Stand-in for the Xceed Extended WPF Toolkit's cancelable routed event (Xceed.Wpf.Toolkit.Core).
using System.Windows;

namespace Xceed.Wpf.Toolkit.Core
{
    public delegate void CancelRoutedEventHandler(object sender, CancelRoutedEventArgs e);

    /// <summary>A routed event whose handler can cancel what is about to happen.</summary>
    public class CancelRoutedEventArgs : RoutedEventArgs
    {
        public CancelRoutedEventArgs(RoutedEvent routedEvent) : base(routedEvent)
        {
        }

        public CancelRoutedEventArgs(RoutedEvent routedEvent, object source) : base(routedEvent, source)
        {
        }

        public bool Cancel { get; set; }
    }
}
