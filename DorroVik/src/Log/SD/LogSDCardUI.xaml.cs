/*
 * Code-behind for a view that downloads log data from an SD card. The drive and area combo boxes
 * set the source on the shared LogSDLogic.Default. The start button asks for a destination file
 * and runs the download on a BackgroundWorker. When the logic raises DownloadFinished, the handler
 * relays its own DownloadFinished, saves to the chosen path and shows a success message. The path
 * must be stored before the worker starts, because the completion handler reads it later. The
 * plain classes at the end carry SD observation, drive and area data.
 */
#region

using System;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using DorroVik.StatusServices;

// ReSharper disable CheckNamespace

#endregion

namespace DorroVik.Log.SD
{
    public partial class LogSDCardUI
    {
        #region Members

        /// <summary>
        /// Destination path chosen in the save dialog, read by Default_DownloadFinished when
        /// SaveFile runs. Being static, it is shared by every instance of this view.
        /// </summary>
        private static string _fileName;
        private static bool IsDownloadFinishedSet;
        /// <summary>
        /// A new worker is created on each accepted start, so no earlier worker instance is reused.
        /// </summary>
        private BackgroundWorker bw_Download;

        #endregion

        #region Events

        [System.Reflection.Obfuscation(Feature = "renaming")]
        public virtual event EventHandler DownloadFinished;

        [System.Reflection.Obfuscation(Feature = "renaming")]
        public virtual event EventHandler DownloadStarted;

        #endregion

        #region Properties

        /// <summary>
        /// Used as the prefix of the default file name offered in the save dialog.
        /// </summary>
        internal string EquipmentName { get; set; }

        #endregion

        #region Constructors
        /// <summary>
        /// Chains to the parameterless constructor first, so components and default selections
        /// exist before the name is stored.
        /// </summary>
        public LogSDCardUI(string eqName) : this()
        {
            EquipmentName = eqName;
        }

        public LogSDCardUI()
        {
            InitializeComponent();

            // The first drive and area are preselected only when the logic reports download as
            // enabled; otherwise the combo boxes start empty.
            if (LogSDLogic.Default.IsDownloadEnabled)
            {
                cbxSelectedDrive.SelectedIndex = 0;
                cbxSelectedArea.SelectedIndex = 0;
            }
        }
        #endregion

        #region UIHandlers

        private void btnStartLogDownload_Click(object sender, RoutedEventArgs e)
        {
            // A click while a download is in progress does nothing.
            if (!LogSDLogic.Default.IsDownloading)
            {
                try
                {
                    // The default file name is formatted as "{0} {1}" and trimmed. For example,
                    // with EquipmentName null and area "Area1", " Area1" becomes "Area1". With no
                    // CurrentAreaInfo, the name comes from the AreaList entry whose path equals
                    // CurrentAreaPath.
                    var ofd = new PowerSaveDialog(PowerSaveDialog.TipoArquivo.BLB,
                        Utils.StringLocalizavel("BUTTON_AbrirBLB"), string.Format("{0} {1}", EquipmentName ?? string.Empty,
                        LogSDLogic.Default.CurrentAreaInfo == null
                        ? LogSDLogic.Default.AreaList.First(x => x.AreaPath == LogSDLogic.Default.CurrentAreaPath).
                                AreaName
                        : LogSDLogic.Default.CurrentAreaInfo.AreaName).Trim(), null);

                    // Execute is a nullable bool; false or null means the dialog was dismissed and
                    // nothing starts.
                    if (ofd.Execute == true)
                    {
                        _fileName = ofd.FileName;
                        bw_Download = new BackgroundWorker();
                        bw_Download.DoWork += bw_Download_DoWork;
                        // The UI thread's culture is passed along so the worker thread uses it for
                        // localized text.
                        bw_Download.RunWorkerAsync(Thread.CurrentThread.CurrentUICulture);
                    }
                }
                catch (Exception ex)
                {
                    // Only these exception types produce an SD access status; any other exception
                    // is caught and dropped without a status.
                    if (ex is DirectoryNotFoundException || ex is IOException)
                    {
                        var status = new ErrorStatus
                        {
                            ErrorCode =
                                ErrorStatus.GetErrorCode(ErrorCodes.Modules.Log,
                                                         ErrorCodes.Operations.ReadFromEquip,
                                                         ErrorCodes.Error.ErroModbus,
                                                         ErrorStatus.ErrorSeverity.Expected)
                        };
                        status.Title = "ERROR_SDCardAccess";
                        status.Description = "ERROR_SDCardAccess_DESCRIPTION";
                        status.InnerException = ex;
                        StatusHandler.Default.Status = status;
                    }
                }
            }
        }

        private void bw_Download_DoWork(object sender, DoWorkEventArgs e)
        {
            // BackgroundWorker runs DoWork on a pool thread, so the culture passed from the click
            // handler is applied here.
            Thread.CurrentThread.CurrentUICulture = e.Argument as CultureInfo;
            // Removing before adding keeps a single subscription across repeated downloads;
            // removing an absent handler has no effect.
            LogSDLogic.Default.DownloadFinished -= Default_DownloadFinished;
            LogSDLogic.Default.DownloadFinished += Default_DownloadFinished;
            IsDownloadFinishedSet = true;
            if (DownloadStarted != null)
            {
                DownloadStarted.Invoke(this, new EventArgs());
            }
            // Called after the subscription is in place so the finished event is not raised before
            // a handler exists.
            LogSDLogic.Default.StartDownload();
        }

        private void Default_DownloadFinished(object sender, EventArgs e)
        {
            // Unsubscribes first, so each download completion triggers this handler once.
            LogSDLogic.Default.DownloadFinished -= Default_DownloadFinished;
            if (DownloadFinished != null)
            {
                DownloadFinished.Invoke(this, new EventArgs());
            }
            // Saves to the path stored by the start click.
            LogSDLogic.Default.SaveFile(_fileName);
            MessageBox.Show(Utils.StringLocalizavel("MEMORIA_ArquivoSalvoSucesso"),
                    Utils.StringLocalizavel("SOFTWARE_NAME"), MessageBoxButton.OK, MessageBoxImage.Asterisk);
        }

        private void cbxSelectedArea_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                var comboBox = sender as ComboBox;
                if (comboBox.SelectedItem != null)
                {
                    // Both the area info and its path are set from the same selected item; the
                    // path is the value matched against AreaList in the start handler.
                    LogSDLogic.Default.CurrentAreaInfo = comboBox.SelectedItem as SDAreaInformation;
                    // The wait cursor is shown only while the path assignment runs and ends when
                    // the region is disposed.
                    using (WaitCursor.InThisRegion)
                    {
                        LogSDLogic.Default.CurrentAreaPath =
                            (comboBox.SelectedItem as SDAreaInformation).AreaPath;
                    }
                }
                // After an area change, an empty observation list is reported as an SD card access
                // error; otherwise any prior status is cleared.
                if (lstObservations.Items.Count > 0)
                {
                    Utils.ClearStatus();
                }
                else
                {
                    var status = new ErrorStatus
                    {
                        ErrorCode =
                            ErrorStatus.GetErrorCode(ErrorCodes.Modules.Log,
                                                     ErrorCodes.Operations.ReadFromEquip,
                                                     ErrorCodes.Error.ErroModbus,
                                                     ErrorStatus.ErrorSeverity.Expected)
                    };
                    status.Title = "ERROR_SDCardAccess";
                    status.Description = "ERROR_SDCardAccess_DESCRIPTION";
                    StatusHandler.Default.Status = status;
                }
            }
            catch (Exception ex)
            {
                if (ex is DirectoryNotFoundException || ex is IOException)
                {
                    var status = new ErrorStatus
                    {
                        ErrorCode =
                            ErrorStatus.GetErrorCode(ErrorCodes.Modules.Log,
                                                     ErrorCodes.Operations.ReadFromEquip,
                                                     ErrorCodes.Error.ErroModbus,
                                                     ErrorStatus.ErrorSeverity.Expected)
                    };
                    status.Title = "ERROR_SDCardAccess";
                    status.Description = "ERROR_SDCardAccess_DESCRIPTION";
                    status.InnerException = ex;
                    StatusHandler.Default.Status = status;
                }
            }
        }

        private void cbxDriveList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // A null selection, or an item that is not DriveInformation, returns without changing
            // the current drive.
            var drive = (sender as ComboBox).SelectedItem as DriveInformation;
            if (drive == null)
            {
                return;
            }
            using (WaitCursor.InThisRegion)
            {
                LogSDLogic.Default.CurrentDrive = drive.Root;
            }
        }

        /// <summary>
        /// Status is cleared when the view appears and when it leaves, so messages from this view
        /// do not carry over.
        /// </summary>
        private void Grid_Loaded(object sender, RoutedEventArgs e)
        {
            Utils.ClearStatus();
        }

        private void Grid_Unloaded(object sender, RoutedEventArgs e)
        {
            Utils.ClearStatus();
        }

        #endregion
    }
    /// <summary>
    /// Observation extended with SD file metadata such as file names, sizes, record counts and area
    /// name; recordsCount is passed straight to the base constructor.
    /// </summary>
    [System.Reflection.Obfuscation(Feature = "renaming", ApplyToMembers = true)]
    public class EquipmentSDObservation : EquipmentObservation
    {
        public EquipmentSDObservation(int recordsCount) : base(recordsCount)
        {
        }

        public int FileSize { get; set; }

        public string InfFile { get; set; }

        public string HeaderFile { get; set; }

        public string DataFile { get; set; }

        public ushort FileType { get; set; }

        public int LastRecord { get; set; }

        public ushort LastFile { get; set; }

        public uint TotalRecords { get; set; }

        public ushort TotalLines { get; set; }

        public ushort RecordSize { get; set; }

        public ushort LogTime { get; set; }

        public ushort FieldCount { get; set; }

        public string AreaName { get; set; }

        public int NominalFrequency { get; set; }
    }

    /// <summary>
    /// Drive entry for the drive combo box; Root is what gets assigned to
    /// LogSDLogic.Default.CurrentDrive.
    /// </summary>
    [System.Reflection.Obfuscation(Feature = "renaming", ApplyToMembers = true)]
    public class DriveInformation
    {
        //Used by Binding, cannot be static.
        public string FriendlyName { get; set; }

        public string Root { get; set; }
    }

    /// <summary>
    /// Area entry for the area combo box; AreaName feeds the default file name and AreaPath becomes
    /// CurrentAreaPath.
    /// </summary>
    [System.Reflection.Obfuscation(Feature = "renaming", ApplyToMembers = true)]
	public class SDAreaInformation
    {
        public string AreaName { get; set; }

        public string AreaPath { get; set; }
    }
}
