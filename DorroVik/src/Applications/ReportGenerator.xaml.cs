/*
 * WPF grid front end for report generation. It creates the ReportGeneratorLogic and shows the file
 * total. It mirrors progress and the read-file count, and fills the report grid once the logic
 * finishes.
 */
using System.Windows;
using System.Windows.Controls;
using DorroVik.DataView.Reports;

namespace DorroVik.Applications
{
    public partial class ReportGenerator : Grid
    {
        public string ApplicationId { get; set; }
        public ReportGeneratorLogic Logic { get; set; }

        public ReportGenerator(string[] fileNames)
        {
            // Logic
            Logic = new ReportGeneratorLogic(fileNames);
            Logic.ProgressChanged += OnProgressChanged;
            Logic.PropertyChanged += OnPropertyChanged;
            Logic.ApplicationFinished += OnFinished;

            // UI
            InitializeComponent();
            TotalFiles.Text = fileNames.Length.ToString();
        }

        public void Start()
        {
            Logic.Start();
        }

        /// <summary>
        /// Progress comes from the worker thread, so the bar is set through the dispatcher.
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
            // The name must match the string that ReportGeneratorLogic.ReadFiles raises.
            if (e.PropertyName.Equals("ReadFiles"))
            {
                Dispatcher.Invoke(() =>
                {
                    ReadFiles.Text = Logic.ReadFiles.ToString();
                });
            }
        }

        private void OnFinished(object sender, MiniAppFinishedEventArgs e)
        {
            // The grid is bound once to the finished list. A cancelled run raises no finished
            // event, so the grid is then left unbound.
            if (Logic.GeneratedReports.Count > 0)
            {
                Dispatcher.Invoke(() =>
                {
                    ReportGrid.ItemsSource = Logic.GeneratedReports;
                });
            }
        }
    }
}
