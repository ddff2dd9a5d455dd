/*
 * Builds five conformity reports for each log file on a background STA thread and exports them to
 * PDF. The SeparateReports setting chooses between one PDF per report type and one combined PDF
 * per log. For each file it opens the blob, builds one report view per type inside a hidden
 * window, and records each type's success in a GeneratedReport added to GeneratedReports. Progress
 * counts single reports out of five per file, while ReadFiles counts files. A cancel stops at the
 * next check without raising ApplicationFinished; otherwise ApplicationFinished says whether
 * anything failed.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Threading;
using DorroVik.Data;
using DorroVik.DataView.Reports;
using DorroVik.Properties;
using DorroVik.Relatorios;

namespace DorroVik.Applications
{
    public class ReportGeneratorLogic : INotifyPropertyChanged, IApplication
    {
        private const string AppId = "ReportGenerator";

        private readonly string[] _fileNames;
        private readonly int _totalFiles;
        private bool _cancelled;
        private int _readFiles;
        /// <summary>
        /// Counts single reports across all files, running from 0 to _totalFiles * 5 with five
        /// types per file.
        /// </summary>
        private int _doneReports;
        private int _progressPercentage;
        /// <summary>
        /// Filled on the worker thread and holds only files that opened; the UI reads it after
        /// ApplicationFinished.
        /// </summary>
        public List<GeneratedReport> GeneratedReports { get; private set; }

        /// <summary>
        /// This order is the order in which reports are built and, in single-report mode, the page
        /// order of the combined PDF. The progress formulas assume exactly five entries.
        /// </summary>
        private List<ReportType> _reportTypes = new List<ReportType>
        {
            ReportType.ANEELConformity,
            ReportType.ANEELFlicker,
            ReportType.ANEELDisturbances,
            ReportType.ANEELHarmonics,
            ReportType.ANEELUnbalance
        };

        /// <summary>
        /// Property changed event
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Progress changed event
        /// </summary>
        public event ProgressChangedEventHandler ProgressChanged;

        /// <summary>
        /// Application finished event
        /// </summary>
        public event MiniAppFinishedEventHandler ApplicationFinished;

        /// <summary>
        /// fileNames must not be null, since its Length is read here.
        /// </summary>
        public ReportGeneratorLogic(string[] fileNames)
        {
            _fileNames = fileNames;
            _totalFiles = _fileNames.Length;
            GeneratedReports = new List<GeneratedReport>();
            MainWindow.ActiveApplicationCancel += MainWindow_ActiveApplicationCancel;
        }

        private void MainWindow_ActiveApplicationCancel(object sender, CancelEventArgs e)
        {
            _cancelled = true;
        }

        /// <summary>
        /// Read files
        /// </summary>
        public int ReadFiles
        {
            get
            {
                return _readFiles; 
            }
            set
            {
                _readFiles = value;
                OnPropertyChanged("ReadFiles");
            }
        }

        /// <summary>
        /// Read progress
        /// </summary>
        public int ProgressPercentage
        {
            get
            {
                return _progressPercentage;
            }

            set
            {
                _progressPercentage = value;
                OnProgressChanged(_progressPercentage);
            }
        }

        public void Start()
        {
            // The mode is read from settings when the worker runs, not when the logic is
            // constructed.
            Thread worker = new Thread(() =>
            {
                if (Settings.Default.SeparateReports)
                {
                    CreateSeparateReports();
                }
                else
                {
                    CreateSingleReport();
                }
            });
            // Report views and windows are created on this thread, and WPF requires an STA thread
            // for them; the state must be set before Start.
            worker.SetApartmentState(ApartmentState.STA);
            worker.Start();
        }

        private void CreateSeparateReports()
        {
            var hasWarning = false;
            // Each file that opens gets its own GeneratedReport, so the list can be shorter than
            // the input.
            foreach (string fileName in _fileNames)
            {
                try
                {
                    if (_cancelled)
                    {
                        return;
                    }

                    var blob = SuperBlob.ProtoOpen(fileName, false);

                    if (blob != null)
                    {
                        var generatedReport = new GeneratedReport {FileName = fileName};
                        foreach (var type in _reportTypes)
                        {
                            if (_cancelled)
                            {
                                return;
                            }

                            try
                            {
                                ReportView rpt;
                                // ANEELConformity and ANEELDisturbances have their own view
                                // classes, while the other three types share ReportView.
                                if (type == ReportType.ANEELConformity)
                                    rpt = new PowerReportView(blob, type, false, true);
                                else if (type == ReportType.ANEELDisturbances)
                                    rpt = new MultiPageReportView(blob, type, false, true);
                                else
                                    rpt = new ReportView(blob, type, false, true);

                                var sv = new System.Windows.Controls.ScrollViewer {Content = rpt};
                                // The view sits in a borderless, almost fully transparent window
                                // kept out of the taskbar, and showing it lets WPF lay the view
                                // out before its document is exported.
                                var window = new Window
                                {
                                    Content = sv,
                                    WindowStyle = WindowStyle.None,
                                    AllowsTransparency = true,
                                    Opacity = 0.001,
                                    ShowInTaskbar = false
                                };
                                window.Show();
                                // Export reads the FixedDocument shown in the view's
                                // DocumentViewer; the 'as' cast yields null if it is any other
                                // document type.
                                var export = new ReportExport(
                                    (rpt.DocumentViewer.Document as FixedDocument));
                                string suffix = GeneratedReport.GetSuffix(type) + ".pdf";
                                // The file's extension is replaced with the per-type
                                // suffix, giving names like "log_tensao.pdf", one PDF per report
                                // type.
                                export.FixedDocumentToPDF(System.IO.Path.ChangeExtension(fileName, null) + suffix, null);
                                window.Close();
                                // The success flag is set only after the PDF is written and the
                                // window closed; an exception anywhere before that marks this type
                                // as failed instead.
                                generatedReport.SetExportResult(type, true);
                            }
                            catch (Exception)
                            {
                                generatedReport.SetExportResult(type, false);
                                hasWarning = true;
                            }
                            // Progress advances per report, whether it succeeded or not: with 2
                            // files, after 3 reports it is 3*100/10 = 30, using integer division.
                            _doneReports++;
                            ProgressPercentage = _doneReports*100/(_totalFiles*5);
                        }
                        GeneratedReports.Add(generatedReport);
                        blob.Clear();
                    }
                    else
                    {
                        // A file that cannot be opened still advances progress by its five
                        // reports, so the bar keeps pace with the file count.
                        _doneReports += 5;
                        ProgressPercentage = _doneReports*100/(_totalFiles*5);
                        hasWarning = true;
                    }
                }
                catch (Exception)
                {
                    // If opening throws, the warning is set but _doneReports does not advance, so
                    // progress then ends below 100; ReadFiles still counts the file.
                    hasWarning = true;
                }
                ReadFiles++;
            }
            // Reached only when no cancel check returned early.
            OnFinished(hasWarning);
        }

        private void CreateSingleReport()
        {
            var hasWarning = false;
            foreach (string fileName in _fileNames)
            {
                try
                {
                    if (_cancelled)
                    {
                        return;
                    }

                    var blob = SuperBlob.ProtoOpen(fileName, false);

                    if (blob != null)
                    {
                        var generatedReport = new GeneratedReport {FileName = fileName};
                        // One hidden window is reused for all five views of this file and closed
                        // after the last one.
                        var window = new Window
                        {
                            WindowStyle = WindowStyle.None,
                            AllowsTransparency = true,
                            Opacity = 0.001,
                            ShowInTaskbar = false
                        };
                        window.Show();
                        // Gathers the pages of all five views, adding each view's pages as soon as
                        // that view is built.
                        var finalDocument = new FixedDocument();
                        foreach (var type in _reportTypes)
                        {
                            if (_cancelled)
                            {
                                return;
                            }
                            try
                            {
                                ReportView rpt;
                                if (type == ReportType.ANEELConformity)
                                {
                                    // Conformity and disturbance views supply several pages
                                    // through GetPages, while each other type adds a single page
                                    // from GetPage.
                                    rpt = new PowerReportView(blob, type, true, true);
                                    (rpt as PowerReportView).GetPages().ForEach(page => { finalDocument.Pages.Add(page); });
                                }
                                else if (type == ReportType.ANEELDisturbances)
                                {
                                    rpt = new MultiPageReportView(blob, type, true, true);
                                    (rpt as MultiPageReportView).GetPages().ForEach(page => { finalDocument.Pages.Add(page); });
                                }
                                else
                                {
                                    rpt = new ReportView(blob, type, true, true);
                                    finalDocument.Pages.Add(rpt.GetPage());
                                }

                                var sv = new System.Windows.Controls.ScrollViewer {Content = rpt};
                                window.Content = sv;
                                generatedReport.SetExportResult(type, true);
                            }
                            catch (Exception)
                            {
                                generatedReport.SetExportResult(type, false);
                                hasWarning = true;
                            }
                            _doneReports++;
                            ProgressPercentage = _doneReports * 100 / (_totalFiles * 5);
                            // Content is released after every type, including one whose view
                            // failed to build, so the next view takes its place.
                            window.Content = null;
                        }
                        window.Close();
                        var export = new ReportExport(finalDocument);
                        // The combined PDF replaces the log's extension, e.g. 'day1.blb' becomes
                        // 'day1.pdf'.
                        export.FixedDocumentToPDF(System.IO.Path.ChangeExtension(fileName, ".pdf"), null);
                        GeneratedReports.Add(generatedReport);
                        // Invoking a no-op at SystemIdle priority on this thread's dispatcher
                        // makes it first process any higher-priority work already queued, before
                        // the pages are cleared.
                        Dispatcher.CurrentDispatcher.Invoke(DispatcherPriority.SystemIdle, new DispatcherOperationCallback(delegate { return null; }), null);
                        // Runs only after the PDF is written, emptying each page of the exported
                        // document.
                        ClearDocument(export.FixedDocument);
                        blob.Clear();
                    }
                    else
                    {
                        _doneReports += 5;
                        ProgressPercentage = _doneReports*100/(_totalFiles*5);
                        hasWarning = true;
                    }
                }
                catch (Exception)
                {
                    hasWarning = true;
                }
                ReadFiles++;
            }
            OnFinished(hasWarning);
        }

        private void ClearDocument(FixedDocument document)
        {
            // Each PageContent's FixedPage loses all its children, while the pages themselves stay
            // in the document.
            foreach (var child in document.Pages.Select(x => x.Child))
            {
                child.Children.Clear();
            }
        }

        public string GetId()
        {
            return AppId;
        }

        private void OnFinished(bool hasWarning)
        {
            // This overload leaves the event's Type at its default value.
            ApplicationFinished?.Invoke(this, new MiniAppFinishedEventArgs(AppId, hasWarning));
        }

        private void OnProgressChanged(int progress)
        {
            ProgressChanged?.Invoke(this, new ProgressChangedEventArgs(progress, null));
        }

        private void OnPropertyChanged(string property)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(property));
        }
    }
}
