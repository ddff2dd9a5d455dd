/*
 * A modal progress window owned by the application's main window. Start shows it with ShowDialog,
 * which blocks the caller until Stop closes it, so Stop and ReportProgress have to be reached from
 * code that runs while the dialog is up. Value, MaximumValue and IsIndeterminate are dependency
 * properties for binding, while Message is a plain property set once in the constructor.
 */
using System.Windows;
using System.Windows.Controls;

namespace DorroVik
{
    /// <summary>
    /// Lógica interna para BusyWindow.xaml
    /// </summary>
    public partial class BusyWindow : Window
    {
        public string Message { get; set; }

        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register("Value", typeof(int), typeof(BusyWindow), new PropertyMetadata(0));
        public int Value
        {
            get { return (int)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        public static readonly DependencyProperty MaximumValueProperty = DependencyProperty.Register("MaximumValue", typeof(int), typeof(BusyWindow), new PropertyMetadata(0));
        public int MaximumValue
        {
            get { return (int)GetValue(MaximumValueProperty); }
            set { SetValue(MaximumValueProperty, value); }
        }

        public static readonly DependencyProperty IsIndeterminateProperty = DependencyProperty.Register("IsIndeterminate", typeof(bool), typeof(BusyWindow), new PropertyMetadata(true));
        public bool IsIndeterminate
        {
            get { return (bool)GetValue(IsIndeterminateProperty); }
            set { SetValue(IsIndeterminateProperty, value); }
        }

        public BusyWindow(string message)
        {
            Message = message;
            Owner = Application.Current.MainWindow;
            InitializeComponent();
        }

        public void Start()
        {
            ShowDialog();
        }

        public void Stop()
        {
            Close();
        }

        /// <summary>
        /// ReportProgress changes only Value; IsIndeterminate stays at its default of true until a
        /// caller sets it to false.
        /// </summary>
        public void ReportProgress(int value)
        {
            Value = value;
        }
    }
}
