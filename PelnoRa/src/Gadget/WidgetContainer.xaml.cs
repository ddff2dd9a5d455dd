using System.Windows;
using System.Windows.Controls;

namespace DorroVik.Gadget
{
    /// <summary>
    /// Hosts a widget on the welcome screen's canvas, under a bar in the widget's colour with its
    /// option, detach and close buttons. The host handles Close and Deattach.
    /// </summary>
    public partial class WidgetContainer : UserControl
    {
        private IWidget _widget;

        public event RoutedEventHandler Close;

        public event RoutedEventHandler Deattach;

        public OptionButtonTypes OptionButtonType { get; set; }

        public IWidget Widget
        {
            get { return _widget; }
            set
            {
                _widget = value;
                content.Content = value;
                bar.Background = value.WidgetColor;
            }
        }

        public WidgetContainer()
        {
            InitializeComponent();
        }

        private void Options_Click(object sender, RoutedEventArgs e)
        {
            Widget.OnShowOptions(OptionButtonType);
        }

        private void Deattach_Click(object sender, RoutedEventArgs e)
        {
            if (Deattach != null)
                Deattach(this, e);
        }

        private void Close_Click(object sender, RoutedEventArgs e)
        {
            if (Close != null)
                Close(this, e);
        }
    }
}
