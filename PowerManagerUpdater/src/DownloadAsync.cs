namespace PowerManagerUpdater
{
    using System;
    using System.ComponentModel;
    using System.IO;
    using DorroVik.PowerManagerUpdaterSvc;

    public enum DownloadStatus
    {
        Stopped,
        Running,
        RunningWithPercentage,
        Done,
        Cancelled,
        Cancelling,
        Error
    }

    public delegate void DownloadAsyncCompleted(object sender, DownloadAsyncCompletedEventArgs e);

    public class DownloadAsyncCompletedEventArgs : EventArgs
    {
        /// <summary>
        /// 0 when the download ended or was cancelled; 1 when it failed.
        /// </summary>
        public int ErrorCode { get; set; }

        public bool Cancelled { get; set; }

        public string FileName { get; set; }
    }

    /// <summary>
    /// Downloads an update's installer into the temporary folder, a part at a time, off the calling
    /// thread.
    /// </summary>
    public class DownloadAsync
    {
        private const int PartLength = 65536;

        private readonly IPowerManagerUpdaterSvc _service;

        private readonly int _updateID;

        private readonly BackgroundWorker _worker = new BackgroundWorker { WorkerReportsProgress = true, WorkerSupportsCancellation = true };

        public event ProgressChangedEventHandler DownloadProgressChanged;

        public event DownloadAsyncCompleted DownloadCompleted;

        public DownloadAsync(IPowerManagerUpdaterSvc service, int updateID)
        {
            _service = service;
            _updateID = updateID;
            _worker.DoWork += Download;
            _worker.ProgressChanged += (sender, e) => DownloadProgressChanged?.Invoke(this, e);
            _worker.RunWorkerCompleted += Completed;
        }

        private string FileName
        {
            get { return Path.Combine(Path.GetTempPath(), string.Format("update{0}.exe", _updateID)); }
        }

        public void StartAsync()
        {
            _worker.RunWorkerAsync();
        }

        public void CancelAsync()
        {
            _worker.CancelAsync();
        }

        private void Download(object sender, DoWorkEventArgs e)
        {
            using (FileStream file = File.Create(FileName))
            {
                long size;
                do
                {
                    if (_worker.CancellationPending)
                    {
                        e.Cancel = true;
                        return;
                    }
                    DownloadOutput part = _service.DownloadUpdateFile(_updateID, file.Length, PartLength);
                    byte[] bytes = part.fileStream ?? new byte[0];
                    size = part.dataSize;
                    file.Write(bytes, 0, bytes.Length);
                    _worker.ReportProgress(size > 0 ? (int)(file.Length * 100 / size) : 100);
                    if (bytes.Length == 0 && file.Length < size)
                        throw new EndOfStreamException();
                }
                while (file.Length < size);
                e.Cancel = _worker.CancellationPending;
            }
        }

        private void Completed(object sender, RunWorkerCompletedEventArgs e)
        {
            DownloadCompleted?.Invoke(this, new DownloadAsyncCompletedEventArgs
            {
                ErrorCode = e.Error == null ? 0 : 1,
                Cancelled = e.Cancelled,
                FileName = FileName
            });
        }
    }
}
