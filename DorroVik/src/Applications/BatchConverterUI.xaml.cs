/*
 * Hosts a batch conversion in a WPF grid: it builds the BatchConverterLogic, shows the total file
 * count, and mirrors the progress and the done-file count as the logic reports them.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace DorroVik.Applications
{
    public partial class BatchConverterUI : Grid
    {
        public string ApplicationId { get; set; }
        public BatchConverterLogic Logic { get; set; }

        public BatchConverterUI(string[] fileNames, BatchConverterLogic.ConvertType type)
        {
            // Logic
            Logic = new BatchConverterLogic(fileNames, type);
            Logic.ProgressChanged += OnProgressChanged;
            Logic.PropertyChanged += OnPropertyChanged;

            // UI
            InitializeComponent();
            TotalFiles.Text = fileNames.Length.ToString();
        }

        /// <summary>
        /// Start
        /// </summary>
        public void Start()
        {
            Logic.Start();
        }

        /// <summary>
        /// Progress events arrive on the logic's worker thread, so the update is marshalled to the
        /// UI thread, and Invoke blocks the worker until it has run.
        /// </summary>
        private void OnProgressChanged(object sender, System.ComponentModel.ProgressChangedEventArgs e)
        {
            Dispatcher.Invoke(() =>
            {
                ConversionProgress.Value = e.ProgressPercentage;
            });
        }

        private void OnPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Only DoneFiles changes are shown, and the value is read back from Logic rather than
            // taken from the event.
            if (e.PropertyName.Equals("DoneFiles"))
            {
                Dispatcher.Invoke(() =>
                {
                    FilesRead.Text = Logic.DoneFiles.ToString();
                });
            }
        }
    }
}
