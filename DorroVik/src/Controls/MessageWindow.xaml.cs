/*
 * A modal message window that builds its body from the requested MessageWindowType, hosts it, and
 * returns the body's Result once the dialog closes. The constructor adds the body to stpMain and
 * connects its FinalizeWindow to closing the window. It also routes the window's key presses to
 * the body. The static Show methods set the main window as owner and block on ShowDialog. One
 * overload also runs work on a BackgroundWorker while the dialog is open, and closes the dialog
 * when the work finishes.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.ComponentModel;


namespace DorroVik.Controls
{
    /// <summary>
    /// Interaction logic for MessageWindow.xaml
    /// </summary>
    [System.Reflection.Obfuscation(Feature = "renaming")]
    public partial class MessageWindow : Window
    {
        /// <summary>
        /// The body chosen by type; the static methods read its Result after ShowDialog returns.
        /// </summary>
        IMessageControl msgWindow;
        public MessageWindow()
        {
            InitializeComponent();
        }

        public MessageWindow(string Message, MessageWindowType type)
        {
            InitializeComponent();

            txtMessage.Text = Message;

            // Ok and None both produce the single OK button.
            switch (type)
            {
                case MessageWindowType.Ok:
                case MessageWindowType.None:
                    msgWindow = new MessageOK();
                    break;
                case MessageWindowType.YesOrNo:
                    msgWindow = new MessageYesNo();
                    break;
                case MessageWindowType.OkCancel:
                    msgWindow = new MessageOkCancel();
                    break;
                case MessageWindowType.YesToAll:
                    msgWindow = new MessageYesToAll();
                    break;
                case MessageWindowType.Loading:
                    msgWindow = new MessageLoading();
                    break;
                case MessageWindowType.EnterText:
                    msgWindow = new MessageEnterText();
                    break;
            }
            stpMain.Children.Add((Grid)msgWindow);
            msgWindow.FinalizeWindow += (CloseWindow);
            // Only bodies that set KeyPressed get the window's KeyDown, and MessageLoading leaves
            // it null.
            if (msgWindow.KeyPressed != null)
            {
                this.KeyDown += msgWindow.KeyPressed;
            }
        }

        private void CloseWindow(object sender, EventArgs e)
        {
            Close();
        }
        /// <summary>
        /// Result is filled only when the body implements IMessageWithResult. In every other case
        /// it stays empty.
        /// </summary>
        public static MessageWindowResult ShowWithResult(string message, MessageWindowType type, out string Result)
        {
            MessageWindow msgWindow = new MessageWindow(message, type);
            msgWindow.Owner = Application.Current.MainWindow;
            Result = string.Empty;

            msgWindow.ShowDialog();

            IMessageWithResult imsg = msgWindow.msgWindow as IMessageWithResult;
            if (imsg != null)
                Result = imsg.Value;

            if (msgWindow.msgWindow == null)
                return MessageWindowResult.None;
            return msgWindow.msgWindow.Result;
        }
        public static MessageWindowResult Show(string message, MessageWindowType type)
        {
            MessageWindow msgWindow = new MessageWindow(message, type);
            msgWindow.Owner = Application.Current.MainWindow;
            msgWindow.ShowDialog();

            if (msgWindow.msgWindow == null)
                return MessageWindowResult.None;
            return msgWindow.msgWindow.Result;
        }

        /// <summary>
        /// The action runs on a worker thread while the dialog blocks this one. When the action
        /// finishes, the result becomes OK, or Error if it threw, and the window closes. If the
        /// body raises FinalizeWindow first, the window closes and cancellation is requested.
        /// CancelAsync only sets a flag, so the action keeps running unless it checks that flag
        /// itself.
        /// </summary>
        public static MessageWindowResult Show(string message, MessageWindowType type, Action<object[]> action, params object[] args)
        {
            MessageWindow msgWindow = new MessageWindow(message, type);
            msgWindow.Owner = Application.Current.MainWindow;

            BackgroundWorker worker = new BackgroundWorker() { WorkerSupportsCancellation = true };
            worker.DoWork += (src, ev) => {
                try
                {
                    action(args);
                    ev.Result = MessageWindowResult.OK;
                }
                catch (Exception)
                {
                    ev.Result = MessageWindowResult.Error;
                }
            };

            worker.RunWorkerCompleted += (src, ev) => {
                msgWindow.msgWindow.Result = (MessageWindowResult)ev.Result;
                msgWindow.Close();
            };

            // This handler runs in addition to the CloseWindow handler that the constructor
            // attached.
            msgWindow.msgWindow.FinalizeWindow += (src, ev) => {
                worker.CancelAsync();
                msgWindow.Close();
            };

            // The worker is started before ShowDialog, because ShowDialog blocks until the window
            // closes.
            worker.RunWorkerAsync();

            using (new StackedCursorOverride(false))
                msgWindow.ShowDialog();

            if (msgWindow.msgWindow == null)
                return MessageWindowResult.None;
            return msgWindow.msgWindow.Result;
        }
        /// <summary>
        /// Wraps a parameterless action so it runs through the worker overload; the null args array
        /// reaches the wrapper and is ignored.
        /// </summary>
        public static MessageWindowResult Show(string message, MessageWindowType type, Action action)
        {
            Action<object[]> act = (obj) => action();
            return Show(message, type, act, null);
        }
        public static void Show(string message)
        {
            Show(message, MessageWindowType.Ok);
        }

        /// <summary>
        /// Lets the borderless window be dragged by pressing the left mouse button anywhere on it.
        /// </summary>
        private void Window_MouseLeftButtonDown_1(object sender, MouseButtonEventArgs e)
        {
            this.DragMove();
        }
    }
}
