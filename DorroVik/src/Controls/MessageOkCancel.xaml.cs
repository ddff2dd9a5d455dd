/*
 * The body of an OK/Cancel message. Each button stores its Result and then raises FinalizeWindow
 * so the hosting MessageWindow closes. Return and Escape map onto the same two paths.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace DorroVik.Controls
{
    /// <summary>
    /// Interaction logic for MessageOkCancel.xaml
    /// </summary>
    public partial class MessageOkCancel : Grid, IMessageControl
    {
        public MessageWindowResult Result { get; set; }
        public EventHandler FinalizeWindow { get; set; }
        public KeyEventHandler KeyPressed { get; set; }

        public MessageOkCancel()
        {
            KeyPressed += new KeyEventHandler(MessageOkCancel_KeyDown);
            InitializeComponent();
        }

        /// <summary>
        /// Escape acts as Cancel and Return as OK; other keys are ignored and leave the window
        /// open.
        /// </summary>
        private void MessageOkCancel_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)//Cancel
            {
                btnCancel_Click(sender, e);
                return;
            }

            if (e.Key == Key.Return)//OK
            {
                btnOk_Click(sender, e);
                return;
            }
        }
        private void btnOk_Click(object sender, RoutedEventArgs e)
        {
            this.Result = Controls.MessageWindowResult.OK;
            this.FinalizeWindow(sender, e);
        }

        /// <summary>
        /// Result is set before FinalizeWindow is raised, because the window's static Show methods
        /// read Result once the dialog has closed.
        /// </summary>
        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            this.Result = Controls.MessageWindowResult.Cancel;
            this.FinalizeWindow(sender, e);
        }
    }
}
