/*
 * Shows an update window and, depending on launch options read from App, either answers a yes/no
 * question, exits at once, checks quietly for an update, or lists the available updates and lets
 * the user download the newest. In check-only and question modes the process exit code carries the
 * result: 1 means yes or an update exists, 0 otherwise. In full mode the constructor loads update
 * details from UpdaterService and stores the newest update's ID, which the Download button later
 * hands to DownloadAsync. Progress and completion events from that download update bindable
 * properties that raise PropertyChanged. After a successful, uncancelled download the file is
 * launched with /SILENT and the application shuts down.
 */
namespace PowerManagerUpdater
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows;
    using DorroVik.PowerManagerUpdaterSvc;

    public partial class MainWindow : System.Windows.Window, System.ComponentModel.INotifyPropertyChanged
    {
        /// <summary>
        /// Percentage shown to the user; set from progress events, forced to 100 on success and to
        /// 0 on cancel or error.
        /// </summary>
        private int _downloadProgress;

        /// <summary>
        /// True while the reported percentage is zero or below; completion, error and cancel always
        /// reset it to false.
        /// </summary>
        private bool _downloadAtZero;

        private bool _isDownloading;

        private string _downloadDescription;

        /// <summary>
        /// ID of the last entry returned by the service, set in the constructor; it stays 0 when
        /// the service returns no entries.
        /// </summary>
        private int _updateid;

        /// <summary>
        /// Current download, null until Download is first clicked; each click replaces it, and
        /// Cancel does nothing while it is null.
        /// </summary>
        private PowerManagerUpdater.DownloadAsync dl;

        [System.Reflection.ObfuscationAttribute(Feature="renaming")]
        public string NewVersionName { get; set; }

        [System.Reflection.ObfuscationAttribute(Feature="renaming")]
        public string NewVersionDate { get; set; }

        [System.Reflection.ObfuscationAttribute(Feature="renaming")]
        public string NewVersionChangeLog { get; set; }

        [System.Reflection.ObfuscationAttribute(Feature="renaming")]
        public string NewVersionInfoLink { get; set; }

        [System.Reflection.ObfuscationAttribute(Feature="renaming")]
        public string NewVersionSize { get; set; }

        /// <summary>
        /// The setter raises PropertyChanged on every assignment, even when the value is unchanged.
        /// </summary>
        [System.Reflection.ObfuscationAttribute(Feature="renaming")]
        public int DownloadProgress
        {
            get
            {
                return _downloadProgress;
            }

            set
            {
                _downloadProgress = value;
                OnPropertyChanged("DownloadProgress");
            }
        }

        [System.Reflection.ObfuscationAttribute(Feature="renaming")]
        public bool DownloadAtZero
        {
            get
            {
                return _downloadAtZero;
            }

            set
            {
                _downloadAtZero = value;
                OnPropertyChanged("DownloadAtZero");
            }
        }

        [System.Reflection.ObfuscationAttribute(Feature="renaming")]
        public bool IsDownloading
        {
            get
            {
                return _isDownloading;
            }

            set
            {
                _isDownloading = value;
                OnPropertyChanged("IsDownloading");
            }
        }

        [System.Reflection.ObfuscationAttribute(Feature="renaming")]
        public string DownloadDescription
        {
            get
            {
                return _downloadDescription;
            }

            set
            {
                _downloadDescription = value;
                OnPropertyChanged("DownloadDescription");
            }
        }

        public string NewVersionAvailable
        {
            get
            {
                return Utils.Localize("NovaVersaoDisponivel");
            }
        }

        public bool IsStdTheme
        {
            get
            {
                return true;
            }
        }

        private string AppName
        {
            get
            {
                return Utils.Localize("AppName");
            }
        }

        public UpdaterService UpdaterService = new UpdaterService();

        /// <summary>
        /// Status texts are localized once, when the window is constructed; Running and
        /// RunningWithPercentage share one text, and the progress handler appends the number.
        /// </summary>
        private Dictionary<DownloadStatus, string> DownloadStatusDic = new Dictionary<DownloadStatus, string>
        {
            { DownloadStatus.Stopped, Utils.Localize("DownloadNaoIniciado") },
            { DownloadStatus.Running, Utils.Localize("BaixandoAtualizacao") },
            { DownloadStatus.RunningWithPercentage, Utils.Localize("BaixandoAtualizacao") },
            { DownloadStatus.Done, Utils.Localize("DownloadConcluido") },
            { DownloadStatus.Cancelled, Utils.Localize("DownloadCancelado") },
            { DownloadStatus.Cancelling, Utils.Localize("Cancelando") },
            { DownloadStatus.Error, Utils.Localize("ErroDownload") }
        };

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The order of checks matters: question mode is tested before the zero build, so it exits
        /// even when the build is 0.
        /// </summary>
        public MainWindow()
        {
            Title = Utils.Localize("AppName");
            int currentBuild = App.CurrentBuild;
            int versionType = App.VersionType;
            bool isQuestionForUpdate = App.IsQuestionForUpdate;
            IsDownloading = false;
            // Set before InitializeComponent, so PropertyChanged usually has no subscribers yet
            // and only the backing fields change.
            DownloadDescription = DownloadStatusDic[DownloadStatus.Stopped];

            if (isQuestionForUpdate)
            {
                MessageBoxResult answer = MessageBox.Show(Utils.Localize("ExisteUpdateDesejaAtualizar"), AppName, MessageBoxButton.YesNo, MessageBoxImage.Question);
                // Shutdown only requests the exit, so the return is what stops the rest of the
                // constructor from running.
                Application.Current.Shutdown(answer == MessageBoxResult.Yes ? 1 : 0);
                return;
            }

            if (currentBuild == 0)
            {
                Application.Current.Shutdown(0);
                return;
            }

            if (App.OnlyCheckForUpdate)
            {
                bool updateExists;
                try
                {
                    // Any exception from the service counts as no update, giving exit code 0.
                    updateExists = UpdaterService.Service.ExistsUpdate_Int(currentBuild, versionType, UpdaterService.Hash, App.Isx64);
                }
                catch
                {
                    updateExists = false;
                }
                Application.Current.Shutdown(updateExists ? 1 : 0);
                return;
            }

            try
            {
                if (UpdaterService.Service.ExistsUpdate_Int(currentBuild, versionType, UpdaterService.Hash, App.Isx64))
                {
                    IEnumerable<UpdateInfo> updates = UpdaterService.Service.LoadUpdateInfo_Int(currentBuild, versionType, App.Isx64);
                    // The empty check matters because Last throws on an empty sequence.
                    if (updates.FirstOrDefault() != null)
                    {
                        UpdateInfo latest = updates.Last();
                        NewVersionName = latest.Name;
                        NewVersionDate = latest.Date.Date.ToShortDateString();
                        // Size is divided by 1024 and shown with two decimals, so 2560 gives 2.50
                        // MB under a culture that uses a dot.
                        NewVersionSize = string.Format("{0:N2} MB", latest.Size / 1024d);
                        NewVersionInfoLink = latest.MoreInfo;

                        // Names and changelogs are paired by position, then reversed so the last
                        // entry comes first; with entries A and B the text reads B, its changelog,
                        // a blank line, then A and its changelog.
                        IEnumerable<string> entries = updates
                            .Select(x => x.Name)
                            .Zip(updates.Select(y => y.Changelog), (name, changelog) => string.Format("{0}{1}{2}", name, Environment.NewLine, changelog))
                            .Reverse();
                        NewVersionChangeLog = string.Join(string.Format("{0}{0}", Environment.NewLine), entries);

                        _updateid = latest.ID;
                    }
                    // The window's content is only built when an update exists.
                    InitializeComponent();
                }
            }
            catch
            {
                // Any failure while querying, loading or building the window shows an error and
                // exits with code 0.
                MessageBox.Show(Utils.Localize("ErroRequisitarInformacoes"), AppName, MessageBoxButton.OK, MessageBoxImage.Hand);
                Application.Current.Shutdown(0);
            }
        }

        private void btnDownload_Click_1(object sender, RoutedEventArgs e)
        {
            // Both handlers are attached before StartAsync, so no event raised after the start is
            // missed.
            IsDownloading = true;
            DownloadDescription = DownloadStatusDic[DownloadStatus.Running];
            dl = new DownloadAsync(UpdaterService.Service, _updateid);
            dl.DownloadProgressChanged += new System.ComponentModel.ProgressChangedEventHandler(dl_DownloadProgressChanged);
            dl.DownloadCompleted += new DownloadAsyncCompleted(dl_DownloadCompleted);
            dl.StartAsync();
        }

        private void dl_DownloadCompleted(object sender, DownloadAsyncCompletedEventArgs e)
        {
            // A nonzero ErrorCode takes the error branch whatever the Cancelled flag says.
            if (e.ErrorCode == 0)
            {
                DownloadProgress = e.Cancelled ? 0 : 100;
                DownloadAtZero = false;
                DownloadDescription = e.Cancelled ? DownloadStatusDic[DownloadStatus.Cancelled] : DownloadStatusDic[DownloadStatus.Done];
                IsDownloading = false;

                if (!e.Cancelled)
                {
                    if (System.IO.File.Exists(e.FileName))
                    {
                        // BeginInvoke queues RunUpdate on the window's dispatcher instead of
                        // running it inside the completion handler.
                        Dispatcher.BeginInvoke(new Action<string>(RunUpdate), e.FileName);
                    }
                    else
                    {
                        // If the file is missing, the window stays open with the Done status and
                        // the process keeps running.
                        MessageBox.Show(Utils.Localize("ErroRunningUpdate"), AppName, MessageBoxButton.OK, MessageBoxImage.Hand);
                    }
                }
            }
            else
            {
                MessageBox.Show(Utils.Localize("ErroDuranteDownload"), AppName, MessageBoxButton.OK, MessageBoxImage.Hand);
                DownloadProgress = 0;
                DownloadAtZero = false;
                DownloadDescription = DownloadStatusDic[DownloadStatus.Error];
                IsDownloading = false;
            }
        }

        private void RunUpdate(string fileName)
        {
            // The downloaded file is started with the /SILENT argument before the updater exits.
            System.Diagnostics.Process.Start(fileName, "/SILENT");
            Application.Current.Shutdown();
        }

        private void dl_DownloadProgressChanged(object sender, System.ComponentModel.ProgressChangedEventArgs e)
        {
            DownloadProgress = e.ProgressPercentage;
            // A report of 0 sets DownloadAtZero and shows the plain running text; a report of 37
            // shows the shared text followed by "37 %".
            DownloadAtZero = DownloadProgress <= 0;
            DownloadDescription = DownloadAtZero
                ? DownloadStatusDic[DownloadStatus.Running]
                : string.Format("{0} {1} %", DownloadStatusDic[DownloadStatus.RunningWithPercentage], DownloadProgress);
        }

        private void btnUpdateLater_Click_1(object sender, RoutedEventArgs e)
        {
            // Starts the named executable with --no-update, then ends the updater.
            System.Diagnostics.Process.Start("DorroVik.exe", "--no-update");
            Application.Current.Shutdown();
        }

        private void btnCancel_Click_1(object sender, RoutedEventArgs e)
        {
            if (dl != null)
            {
                // Progress is reset at once, but the final Cancelled status is only set when the
                // completion event reports the cancellation.
                DownloadDescription = DownloadStatusDic[DownloadStatus.Cancelling];
                dl.CancelAsync();
                DownloadProgress = 0;
                DownloadAtZero = false;
            }
        }

        private void Hyperlink_Click_1(object sender, RoutedEventArgs e)
        {
            try
            {
                // The link stays unset when the service returned no entries; any exception from
                // Process.Start leads to the message below.
                System.Diagnostics.Process.Start(NewVersionInfoLink);
            }
            catch
            {
                MessageBox.Show(Utils.Localize("NaoFoiPossivelURL"), AppName, MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }

        protected void OnPropertyChanged(string name, bool propChanged = true)
        {
            // Copying the delegate to a local means a subscriber removed between the null check
            // and the call cannot cause a null invocation.
            var handler = PropertyChanged;

            if ((handler != null))
            {
                handler(this, new System.ComponentModel.PropertyChangedEventArgs(name));
            }
        }
    }
}
