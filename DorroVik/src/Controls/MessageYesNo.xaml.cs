/*
 * The body of a yes/no question. The Yes and No buttons set Result and then raise FinalizeWindow,
 * which MessageWindow uses to close. Keyboard shortcuts map onto the same two paths.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace DorroVik.Controls
{
    /// <summary>
    /// Lógica de interacción para MessageYesNo.xaml
    /// </summary>
    public partial class MessageYesNo : Grid, IMessageControl
    {
        public MessageWindowResult Result { get; set; }
        public EventHandler FinalizeWindow { get; set; }
        public KeyEventHandler KeyPressed { get; set; }
        public MessageYesNo()
        {
            KeyPressed += new KeyEventHandler(MessageYesNo_KeyDown);
            InitializeComponent();
        }

        private void MessageYesNo_KeyDown(object sender, KeyEventArgs e)
        {
            // Escape or N answers No; these keys are checked first, so Escape never reaches the
            // Yes branch.
            if (e.Key == Key.Escape
                || e.Key == Key.N)
            {
                btnNo_Click(sender, e);
                return;
            }

            // Return, S or Y answer Yes; any other key leaves the dialog open with no result set.
            if (e.Key == Key.Return || e.Key == Key.S || e.Key == Key.Y)
            {
                btnYes_Click(sender, e);
                return;
            }
        }

        private void btnYes_Click(object sender, RoutedEventArgs e)
        {
            this.Result = Controls.MessageWindowResult.Yes;
            FinalizeWindow(sender, e);
        }

        private void btnNo_Click(object sender, RoutedEventArgs e)
        {
            this.Result = Controls.MessageWindowResult.No;
            // FinalizeWindow must already be assigned, which MessageWindow does right after it
            // constructs this control.
            FinalizeWindow(sender, e);
        }
    }
}
