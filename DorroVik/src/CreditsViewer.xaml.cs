/*
 * Grid control that shows how many credits the saved group has and refreshes the count in the
 * background while visible. When it becomes visible with a session, it starts a BackgroundWorker
 * that calls UpdateCreditsView and then sleeps two minutes, repeating until cancelled. Hiding it
 * cancels and drops the worker. The group comes from CreditsManager's per-user setting, and the
 * result reaches the UI through AvailableCredits and PropertyChanged.
 */
using System;
using System.ComponentModel;
using System.Reflection;
using System.Threading;
using System.Windows;
using System.Windows.Controls;

namespace DorroVik
{
    public partial class CreditsViewer : Grid, INotifyPropertyChanged
    {
        /// <summary>
        /// Non-null only while a polling loop is meant to run. Setting it back to null lets the
        /// next visibility change start a new loop.
        /// </summary>
        private BackgroundWorker worker;

        [Obfuscation(Feature = "renaming")]
        public string AvailableCredits
        {
            get { return _availableCredits; }
            private set
            {
                _availableCredits = value;

                OnPropertyChanged("AvailableCredits");
            }
        }

        /// <summary>
        /// Starts as the no-credits text, so the display has a value before the first refresh.
        /// </summary>
        private String _availableCredits = Utils.StringLocalizavel("CREDITS_NoAvailable");

        public CreditsViewer()
        {
            InitializeComponent();
        }
        
        #region Events

        private void Control_VisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (this.IsVisible && Login.Credentials.Session != null)
            {
                // Prevents a second loop from starting on repeated visibility changes.
                if (worker == null)
                {
                    worker = new BackgroundWorker();
                    worker.WorkerSupportsCancellation = true;
                    worker.DoWork += delegate(object src, DoWorkEventArgs args)
                    {
                        while (!(src as BackgroundWorker).CancellationPending)
                        {
                            UpdateCreditsView(this, null);
                            // 120000 ms is two minutes. Cancellation is checked only when the
                            // sleep ends, so a cancelled loop waits out its current sleep before
                            // stopping.
                            Thread.Sleep(120000);
                        }
                    };

                    worker.RunWorkerAsync();
                }
            }
            else
                if (worker != null && worker.IsBusy)
                {
                    worker.CancelAsync();

                    // The old worker keeps running until it sees the flag. Clearing the field lets
                    // a new worker start in the meantime.
                    worker = null;
                }
        }
        #endregion

        public void UpdateCreditsView(object sender, RoutedEventArgs e)
        {
            // Any exception from the settings lookup or the service leaves 0, which shows the
            // no-credits text.
            int creditsAmount = 0;

            try
            {
                int CUR_GROUP_ID = CreditsManager.GetGroupIDFromSettings();

                creditsAmount = Login.ManagementService.Service.GetCreditsAmount(CUR_GROUP_ID);
            }
            catch { }

            // Example: 12 shows "12 " followed by the lowercased localized available text. 1 and
            // anything at or below 0 use their own strings.
            if (creditsAmount > 1)
                AvailableCredits = creditsAmount.ToString() + String.Format(" {0}", Utils.StringLocalizavel("CREDITS_Available").ToLower());
            else if (creditsAmount == 1)
                AvailableCredits = Utils.StringLocalizavel("CREDITS_OneAvailable");
            else
                AvailableCredits = Utils.StringLocalizavel("CREDITS_NoAvailable");
        }

        public event PropertyChangedEventHandler PropertyChanged;
        private void OnPropertyChanged(String name)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(name));
        }

        private void btnBuyCredits_Click_1(object sender, RoutedEventArgs e)
        {
        }

        private void btnCreditsSettings_Click_1(object sender, RoutedEventArgs e)
        {
            new CreditsManager()
            {
                Owner = Application.Current.MainWindow
            }.ShowDialog();

            // Runs once after the modal dialog closes, so a new group choice shows at once.
            UpdateCreditsView(this, null);
        }
    }
}
