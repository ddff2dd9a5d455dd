/*
 * Modal dialog that asks for a text value under a prompt (Attribute), limited to Length
 * characters. Its properties raise PropertyChanged for data binding. The window's system menu is
 * removed once its handle exists. OK or Enter accepts only when the text fits in Length, and
 * Cancel or Escape restores the value the dialog opened with. Every exit goes through the
 * FinalizeWindow delegate, which both Show methods set to Close before calling ShowDialog.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;

namespace DorroVik.Controls
{
    public partial class MessageEnterText : Window, INotifyPropertyChanged, IMessageControl, IMessageWithResult
    {
        public event PropertyChangedEventHandler PropertyChanged;
        void OnPropertyChanged(string Name)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(Name));
        }

        public MessageWindowResult Result { get; set; }

        /// <summary>
        /// Must be assigned before any button or key handler runs, since they call it without a
        /// null check.
        /// </summary>
        public EventHandler FinalizeWindow { get; set; }
        public KeyEventHandler KeyPressed { get; set; }
        
        private int _length;

        /// <summary>
        /// Win32 calls used to read and rewrite the window's style bits.
        /// </summary>
        [DllImport("user32.dll")]
private static extern int SetWindowLong(IntPtr hwnd, int index, int value);

[DllImport("user32.dll")]
private static extern int GetWindowLong(IntPtr hwnd, int index);

/// <summary>
/// GWL_STYLE selects the style value, and WS_SYSMENU is the style bit for the title-bar system
/// menu.
/// </summary>
private const int GWL_STYLE = -16;
        private const int WS_SYSMENU = 0x80000;

        public int Length
        {
            get { return _length; }
            set { _length = value; OnPropertyChanged("Length"); }
        }

        private string _attribute;
        public string Attribute
        {
            get { return _attribute; }
            set { _attribute = value; OnPropertyChanged("Attribute"); }
        }

        private string _value;
        public string Value
        {
            get { return _value; }
            set { _value = value; OnPropertyChanged("Value"); }
        }

        /// <summary>
        /// This constructor does not hook SourceInitialized, so its window keeps the system menu.
        /// </summary>
        public MessageEnterText()
        {
            InitializeComponent();
        }

        private string _restoreValue;
        public MessageEnterText(string text, string value = null, int maxLength = 9999)
        {
            // Subscribed before InitializeComponent so the style change runs once the native
            // handle is created.
            this.SourceInitialized += Window_SourceInitialized;
            InitializeComponent();
            Attribute = text == null ? string.Empty : text;
            Value = value;
            Length = maxLength;
            _restoreValue = value;
            txtValue.Focus();
            // Places the caret after any preset text.
            txtValue.CaretIndex = (value == null ? 0 : value.Count());
        }

        void Window_SourceInitialized(object sender, EventArgs e)
        {
            var hwnd = new WindowInteropHelper(this).Handle;
            var value = GetWindowLong(hwnd, GWL_STYLE);
            // Clearing WS_SYSMENU removes the system menu and the title-bar close button, which
            // leaves OK, Cancel, Enter and Escape as the ways out.
            SetWindowLong(hwnd, GWL_STYLE, (value & ~WS_SYSMENU));
        }

        /// <summary>
        /// The length from the object initializer replaces the constructor's 9999 default. The
        /// result is the edited text after OK, or the original value after Cancel or Escape.
        /// </summary>
        public static string Show(string attribute, string value, int length = 9999)
        {
            var box = new MessageEnterText(attribute, value) { Length = length };
            box.FinalizeWindow += (src, e) => box.Close();
            box.ShowDialog();
            return box.Value;
        }

        private void btnOk_Click(object sender, RoutedEventArgs e)
        {
            // A null Value counts as 0 characters; with Length 4, "12345" does nothing and the
            // dialog stays open.
            if ((Value == null ? 0 : Value.Count()) <= Length)
            {
                Result = MessageWindowResult.OK;
                FinalizeWindow(sender, e);
            }
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            Result = MessageWindowResult.Cancel;
            Value = _restoreValue;
            FinalizeWindow(sender, e);
        }

        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                Result = MessageWindowResult.Cancel;
                Value = _restoreValue;
                FinalizeWindow(sender, e);
            }
            else if (e.Key == Key.Enter && txtValue.Text.Count() <= Length)
            {
                Result = MessageWindowResult.OK;
                FinalizeWindow(sender, e);
            }
        }


        /// <summary>
        /// Adds a Close handler on each call. Text receives Value after OK and the original value
        /// otherwise.
        /// </summary>
        public MessageWindowResult Show(out string Text)
        {
            FinalizeWindow += (src, e) => this.Close();
            ShowDialog();
            if (Result == MessageWindowResult.OK) {
                Text = Value;
            }
            else {
				Text = _restoreValue;
			}

            return Result;
        }
    }
}
