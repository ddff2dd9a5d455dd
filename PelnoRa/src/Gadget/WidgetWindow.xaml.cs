/*
 * Hosts a widget's control in a borderless-style window that can be dragged by its bar, with the
 * bar colored from the widget. SetContent moves the control in from its previous host and
 * remembers its container. The close and restore buttons raise separate events, so listeners can
 * tell a dismissed widget from one being sent back.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace DorroVik.Gadget
{
    /// <summary>
    /// WidgetWindow.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class WidgetWindow : Window
    {
        public WidgetContainer WidgetContainer { get; private set; }
        public static readonly DependencyProperty BarColorProperty =
       DependencyProperty.Register(nameof(BarColor), typeof(Brush), typeof(WidgetWindow),
       new PropertyMetadata(Brushes.Gray));
        public Brush BarColor
        {
            get { return (Brush)GetValue(BarColorProperty); }
            set { SetValue(BarColorProperty, value); }
        }
        /// <summary>
        /// Raised only by CloseWindow, just before Close; the restore button never raises it.
        /// </summary>
        public event EventHandler Closed;
        public event EventHandler Restored;

        public WidgetWindow()
        {
            InitializeComponent();
        }

        private void Rectangle_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            // PreviewMouseDown fires for any button, but DragMove throws unless the left button is
            // down.
            if (Mouse.LeftButton == MouseButtonState.Pressed)
                DragMove();
        }

        public void SetContent(WidgetContainer container, double top, double left)
        {
            // A WPF element can have only one logical parent, so the control is first detached
            // from its current ContentControl.
            if ((container.Widget as UserControl).Parent != null)
                ((container.Widget as UserControl).Parent as ContentControl).Content = null;
            Top = top; 
            Left = left;
            content.Content = container.Widget;
            BarColor = container.Widget.WidgetColor;
            WidgetContainer = container;
        }

        private void CloseGadget_Click(object sender, RoutedEventArgs e)
        {
            CloseWindow();
        }

        private void RestoreGadget_Click(object sender, RoutedEventArgs e)
        {
            // The control is released before Restored fires, so a handler can place it in another
            // host.
            content.Content = null;
            if (Restored != null)
                Restored(this, null);
            Close();
        }

        public void CloseWindow()
        {
            if (Closed != null)
                Closed(this, null);
            Close();
        }
    }
}
