/*
 * Converts a batch of log files on a background thread. It either converts each file on its own
 * into CSV, TXT, a re-saved .blb copy or a COMTRADE .dat, or joins all of them into one .blb
 * through BlobMergeLogic. The constructor hooks the main window's cancel event, which sets a flag
 * that the worker checks before each file. Start then runs the whole batch on a new STA thread.
 * DoneFiles (through PropertyChanged) and ProgressPercentage (through ProgressChanged) report
 * progress, and both are raised on the worker thread. ApplicationFinished reports whether any file
 * produced a warning.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using DorroVik.Data;
using DorroVik.DataView.Tables;
using DorroVik.tools.applications;

namespace DorroVik.Applications
{
    public class BatchConverterLogic : INotifyPropertyChanged, IApplication
    {
        private const string AppId = "BatchConverter";

        public enum ConvertType
        {
            Csv,
            Txt,
            Xml,
            Blbx,
            Comtrade,
			BlbMerge
        }

        /// <summary>
        /// Only ever set to true, so once cancel fires this instance stops at its next check and
        /// cannot resume.
        /// </summary>
        private bool _cancelled;
        private int _doneFiles;
        /// <summary>
        /// The divisor for ProgressPercentage, fixed at construction from the length of the file
        /// array.
        /// </summary>
        private readonly int _totalFiles;
        private readonly ConvertType _type;
        private readonly string[] _fileNames;
        private int _progressPercentage;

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
        /// Done files
        /// </summary>
        public int DoneFiles
        {
            get
            {
                return _doneFiles;
            }

            // Every assignment, including DoneFiles++, raises PropertyChanged on the calling
            // thread, which during Start is the worker thread.
            set
            {
                _doneFiles = value;
                OnPropertyChanged("DoneFiles");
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

            // Each assignment raises ProgressChanged, even when the value is unchanged, and
            // listeners receive the whole percentage with no user state.
            set
            {
                _progressPercentage = value;
                OnProgressChanged(_progressPercentage);
            }
        }

        private void OnFinished(bool hasWarning)
        {
            ApplicationFinished?.Invoke(this, new MiniAppFinishedEventArgs(AppId, _type, hasWarning));
        }

        private void OnPropertyChanged(string property)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(property));
        }

        private void OnProgressChanged(int progress)
        {
            ProgressChanged?.Invoke(this, new ProgressChangedEventArgs(progress, null));
        }

        /// <summary>
        /// fileNames must not be null, since its Length is read here, and the array reference is
        /// stored as given.
        /// </summary>
        public BatchConverterLogic(string[] fileNames, ConvertType type)
        {
            _totalFiles = fileNames.Length;
            _fileNames = fileNames;
            _type = type;
            // The static cancel event reaches every subscribed instance, and each instance only
            // sets its own flag.
            MainWindow.ActiveApplicationCancel += MainWindow_ActiveApplicationCancel;
        }

        private void MainWindow_ActiveApplicationCancel(object sender, CancelEventArgs e)
        {
            _cancelled = true;
        }

        public void Start()
        {
            Thread worker = new Thread(() =>
            {
                // Set when a file fails to open, the merge returns false, or a file throws, and
                // passed once to OnFinished at the end.
                bool hasWarning = false;
				// Logic
				if (_type == ConvertType.BlbMerge)
				{
				    // A cancel seen at this check or any later one returns without calling
				    // OnFinished, so a cancelled run raises no finished event.
				    if (_cancelled)
				    {
				        return;
				    }
                    // The merged file is named after the first input plus the current time, e.g.
                    // 'a.blb' gives 'a.blb - Novo -ddMMyyyy HHmmss.blb', and a false result from
                    // StartMerge becomes a warning.
                    if (!new BlobMergeLogic(_fileNames, $"{_fileNames[0]} - Novo -{DateTime.Now.ToString("ddMMyyyy HHmmss")}.blb").StartMerge())
                        hasWarning = true;

				    // Progress jumps straight to 100 and DoneFiles to the full count, whether or
				    // not the merge succeeded.
				    ProgressPercentage = 100;
				    DoneFiles = _fileNames.Count();
				}
				else
				{
				    foreach (string fileName in _fileNames)
				    {
				        try
				        {
				            if (_cancelled)
				            {
				                return;
				            }

				            // A null result marks a warning, but the file still counts as done
				            // below.
				            SuperBlob blob = SuperBlob.ProtoOpen(fileName, false);

				            if (blob != null)
				            {

				                if (_cancelled)
				                {
				                    return;
				                }

				                string[] stringArray;
				                switch (_type)
				                {
				                    case ConvertType.Csv:
				                        var table1 = new TableView(blob, TableType.MEASURES);
				                        stringArray = table1.ExportCSV();
				                        // ReplaceIgnoreCase swaps every '.blb' in the path, in any
				                        // letter case, so 'C:\logs\day1.BLB' is written as
				                        // 'C:\logs\day1.csv'.
				                        MainWindow.SaveTextFile(ReplaceIgnoreCase(fileName, ".blb", ".csv"), stringArray);
				                        break;
				                    case ConvertType.Txt:
				                        var table2 = new TableView(blob, TableType.MEASURES);
				                        stringArray = table2.ExportTXT();
				                        MainWindow.SaveTextFile(ReplaceIgnoreCase(fileName, ".blb", ".txt"), stringArray);
				                        break;
				                    case ConvertType.Blbx:
				                        // The copy keeps its .blb ending with ' - Novo -' and a
				                        // timestamp inserted before it, e.g. 'day1.blb' becomes
				                        // 'day1 - Novo -ddMMyyyy HHmmss.blb'.
				                        blob.ProtoSave(
				                            ReplaceIgnoreCase(fileName, ".blb",
				                                " - Novo -" + DateTime.Now.ToString("ddMMyyyy HHmmss") + ".blb"), false);
				                        break;
				                    case ConvertType.Comtrade:
				                        var comtrade = new ComtradeExport(blob);
				                        comtrade.ToComtrade(ReplaceIgnoreCase(fileName, ".blb", ".dat"), "Local");
				                        break;
				                    default:
				                        break;
				                }
				            }
				            else
				            {
				                hasWarning = true;
				            }

				            DoneFiles++;
				            // Multiplying by 100.0 keeps the division in floating point before
				            // truncation, so 3 of 8 files gives 37.5, reported as 37.
				            ProgressPercentage = (int) (DoneFiles*100.0/_totalFiles);
				        }
				        catch (Exception)
				        {
				            // A file whose open or export throws sets a warning and is not counted
				            // in DoneFiles, so the bar then stays below 100.
				            hasWarning = true;
				        }
				    }
				}
                OnFinished(hasWarning);
            });
            // SetApartmentState must come before Start. The thread is not marked as background, so
            // it keeps the process alive until the batch ends.
            worker.SetApartmentState(ApartmentState.STA);
            worker.Start();
        }

        public string GetId()
        {
            return AppId;
        }

        private static string ReplaceIgnoreCase(string text, string oldValue, string newValue)
        {
            // oldValue is escaped so its dot matches only a literal dot. newValue is returned from
            // a match evaluator, so any '$' in it is not read as a substitution.
            return Regex.Replace(text, Regex.Escape(oldValue), m => newValue, RegexOptions.IgnoreCase);
        }
    }
}
