/*
 * The body of a yes/no question with a "to all" checkbox. When the box is checked, Yes becomes
 * YesToAll and No becomes NoToAll, so the caller can apply one answer to the remaining items. The
 * buttons and keys share the same paths, and each path sets Result before it raises FinalizeWindow
 * so MessageWindow can close.
 */
using MessageWindowResult = DorroVik.Controls.MessageWindowResult;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace DorroVik.Controls
{
    /// <summary>
    /// Lógica de interacción para MessageYesToAll.xaml
    /// </summary>
    public partial class MessageYesToAll : Grid,IMessageControl
    {
        public MessageWindowResult Result { get; set; }
        public EventHandler FinalizeWindow { get; set; }
        public KeyEventHandler KeyPressed { get; set; }
        public MessageYesToAll()
        {
            KeyPressed += new KeyEventHandler(MessageYesNo_KeyDown);
            InitializeComponent();
        }

        /// <summary>
        /// Same key mapping as the plain yes/no body: Escape or N answers No, and Return, S or Y
        /// answer Yes. Keys go through the button handlers so the checkbox is honored.
        /// </summary>
        private void MessageYesNo_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape
                || e.Key == Key.N)
            {
                btnNo_Click(sender, e);
                return;
            }

            if (e.Key == Key.Return || e.Key == Key.S || e.Key == Key.Y)
            {
                btnYes_Click(sender, e);
                return;
            }
        }

        private void btnYes_Click(object sender, RoutedEventArgs e)
        {
            // IsChecked is a nullable bool, so only an explicit true selects YesToAll; an
            // unchecked or indeterminate box falls through to a plain Yes.
            if (chxYesToAll.IsChecked==true)
            {
                this.Result = Controls.MessageWindowResult.YesToAll;
                FinalizeWindow(sender, e);
                return;
            }

            this.Result = Controls.MessageWindowResult.Yes;
            FinalizeWindow(sender, e);
        }

        private void btnNo_Click(object sender, RoutedEventArgs e)
        {
            // The same rule applies to No: a checked box gives NoToAll, and otherwise the answer
            // is plain No.
            if (chxYesToAll.IsChecked == true)
            {
                this.Result = Controls.MessageWindowResult.NoToAll;
                FinalizeWindow(sender, e);
                return;
            }

            this.Result = Controls.MessageWindowResult.No;
            FinalizeWindow(sender, e);
        }
    }
}
