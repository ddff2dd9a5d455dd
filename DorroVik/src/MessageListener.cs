using System;
using System.ComponentModel;
using System.Windows.Threading;

namespace DorroVik
{
    /// <summary>
    /// Carries the start-up progress messages and the copyright line to the splash screen. Each message lets the
    /// dispatcher render once, so the splash shows it while the main window is still being built.
    /// </summary>
    public class MessageListener : INotifyPropertyChanged
    {
        private static MessageListener _instance;
        private string _message;
        private string _copyright;

        public static MessageListener Instance
        {
            get { return _instance ?? (_instance = new MessageListener()); }
        }

        public string Message
        {
            get { return _message; }
            set { _message = value; OnPropertyChanged("Message"); }
        }

        public string Copyright
        {
            get { return _copyright; }
            set { _copyright = value; OnPropertyChanged("Copyright"); }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public void ReceiveMessage(string message)
        {
            Message = message;
            DoEvents();
        }

        public void ReceiveCopyright(string copyright)
        {
            Copyright = copyright;
            DoEvents();
        }

        private static void DoEvents()
        {
            Dispatcher.CurrentDispatcher.Invoke(DispatcherPriority.Background, new Action(delegate { }));
        }

        private void OnPropertyChanged(string name)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
    }
}
