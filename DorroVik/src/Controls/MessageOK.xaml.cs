/*
 * The body of a single-button message. Return, Escape or the OK button all set Result to OK and
 * raise FinalizeWindow, which MessageWindow uses to close itself.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace DorroVik.Controls
{
    /// <summary>
    /// Interaction logic for MessageOK.xaml
    /// </summary>
    public partial class MessageOK : Grid, IMessageControl
    {
        public MessageWindowResult Result { get; set; }
        public EventHandler FinalizeWindow { get; set; }
        public KeyEventHandler KeyPressed { get; set; }

        public MessageOK()
        {
            // KeyPressed is only a delegate property; MessageWindow adds it to its own KeyDown
            // event, so keys reach this handler through the window.
            KeyPressed += new KeyEventHandler(MessageOk_KeyDown);
            InitializeComponent();
        }
        private void MessageOk_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return || e.Key == Key.Escape)
            {
                btnOk_Click(sender, e);
                return;
            }
        }

        private void btnOk_Click(object sender, RoutedEventArgs e)
        {
            this.Result = Controls.MessageWindowResult.OK;
            // FinalizeWindow has to be assigned before any click; MessageWindow assigns it right
            // after it constructs this control.
            FinalizeWindow(sender, e);
        }
    }
}
