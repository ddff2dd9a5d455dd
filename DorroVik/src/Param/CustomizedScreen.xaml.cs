/*
 * A Grid-based screen whose close button passes its click on to CloseScreen listeners. Its four
 * dependency properties hold the button visibility, a source string, a custom name and a text
 * size, so the XAML markup can bind to them.
 */
using System.Windows;
using System.Windows.Controls;
using DorroVik;
using DorroVik.Core;
using System.Printing;
using System.ComponentModel;
using DorroVik.DefEquipamentos;
using DorroVik.Param.Controls;
using DorroVik.Properties;
using Fluent;
using DorroVik.StatusServices;
using PnPAL.Register;
using DorroVik.Commands;


namespace DorroVik.Param
{
    public partial class CustomizedScreen : Grid
    {
        public CustomizedScreen()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Raised from btnClose_Click with the button's own RoutedEventArgs, but the sender is this
        /// screen rather than the button.
        /// </summary>
        public event RoutedEventHandler CloseScreen;

        public Visibility VisibilityButton
        {
            get { return (Visibility)GetValue(VisibilityButtonProperty); }
            set { SetValue(VisibilityButtonProperty, value); }
        }

        public string Source
        {
            get { return (string)GetValue(SourceProperty); }
            set { SetValue(SourceProperty, value); }
        }

        public string CustomName
        {
            get { return (string)GetValue(CustomNameProperty); }
            set { SetValue(CustomNameProperty, value); }
        }

        public double TextSize
        {
            get { return (double)GetValue(TextSizeProperty); }
            set { SetValue(TextSizeProperty, value); }
        }

        /// <summary>
        /// The defaults apply when nothing is set: the button is Visible, Source and CustomName are
        /// empty strings, and TextSize is 8.
        /// </summary>
        public static readonly DependencyProperty VisibilityButtonProperty = DependencyProperty.Register("VisibilityButton", typeof(Visibility), typeof(CustomizedScreen), new PropertyMetadata(Visibility.Visible));
        public static readonly DependencyProperty SourceProperty = DependencyProperty.Register("Source", typeof(string), typeof(CustomizedScreen), new PropertyMetadata(""));
        public static readonly DependencyProperty CustomNameProperty = DependencyProperty.Register("CustomName", typeof(string), typeof(CustomizedScreen), new PropertyMetadata(""));
        public static readonly DependencyProperty TextSizeProperty = DependencyProperty.Register("TextSize", typeof(double), typeof(CustomizedScreen), new PropertyMetadata((double)8));

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            // A click with no subscribers does nothing. Otherwise every attached handler is called
            // with this screen as sender.
            if (CloseScreen != null)
                CloseScreen(this, e);
        }
    }
}
