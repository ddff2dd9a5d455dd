/*
 * Code-behind for a WPF log panel that downloads recorded observations from a meter through
 * LogLogic and saves them as .blb files. InitializeUI loads the XAML once and selects an area, and
 * cbxSelectedArea_SelectionChanged passes that area to Logic and enables the download grid. A
 * start button checks the selection and the partial range, asks for a target, subscribes exactly
 * one of two DownloadFinished handlers and calls Logic.StartDownload. In single-file mode the
 * handler saves everything to the chosen file. In separate mode the user's checkboxes are saved to
 * _userSelection and only one observation is checked at a time; each DownloadFinished saves one
 * file and starts the next download until none are left, then restores the checkboxes.
 * CanResumeLogDownload is handed to the log handler so that a download error can ask the user
 * whether to retry.
 */
using System;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Linq;
using System.Windows.Threading;
using System.IO;
using System.Xml.Serialization;
using Microsoft.Win32;
using DorroVik.StatusServices;
using System.ComponentModel;
using DorroVik.Controls;
using DorroVik.Data;

namespace DorroVik.Log
{
    //*****************************************************
    public partial class LogUI : ScrollViewer
    {
        private bool _isDownloadFinishedSet;
        private bool _isSeparateDownloadFinishedSet;
        /// <summary>
        /// Position in Logic.ObservationList of the entry being downloaded in separate mode. It is
        /// set to ObservationList.Count once no checked entry is left.
        /// </summary>
        private int _currentObservationIndex;
        /// <summary>
        /// Snapshot of every IsSelectedForDownload value taken when a separate download starts. It
        /// drives which entries are fetched, and the checkboxes are restored from it after the last
        /// one.
        /// </summary>
        private bool[] _userSelection;
        /// <summary>
        /// File names already written by the current separate download, used to spot two entries
        /// that would produce the same name.
        /// </summary>
        private System.Collections.Generic.HashSet<string> _savedFileNames;

        /// <summary>
        /// When true, the single start button runs the separate-file flow instead of the
        /// single-file one.
        /// </summary>
        public bool DownloadInSeparateFiles { get; set; }

        /// <summary>
        /// Only creates the logic object here; the XAML is loaded later by InitializeUI.
        /// </summary>
        public LogUI(DorroVik.Core.Meter currentEquipment)
        {
            DownloadInSeparateFiles = false;

            Logic = new LogLogic(currentEquipment);
            // Lets the log handler ask this panel, through CanResumeLogDownload, whether to go on
            // after a download error.
            Logic._logHandler.CanResumeLogDownloadHandler = new CanResumeLogDownloadDelegate(CanResumeLogDownload);
        }
        /// <summary>
        /// Set by the first InitializeUI call so that InitializeComponent runs only once per
        /// instance.
        /// </summary>
        private bool _isInitialized;
        

        /*************************************/
        /***************PROPERTIS*************/
        /*************************************/
        [Obfuscation(Feature ="renaming")]
        public LogLogic Logic { get; set; }

        /// <summary>
        /// Target of the current download: a full .blb path in single mode, or a folder path plus
        /// name prefix in separate mode, where the handler appends a suffix and the extension.
        /// </summary>
        private string _filename = string.Empty;

        //***************************
        public void InitializeUI()
        {
            // The first call loads the XAML. Later calls reset the area selection and ask Logic to
            // refresh its values instead.
            if (!_isInitialized)
                InitializeComponent();
            else
            {
                // Clearing the selection first means that assigning SelectedIndex below raises
                // SelectionChanged even when the same area is chosen again.
                cbxSelectedArea.SelectedItem = null;
                Logic.CallUpdateValues();
            }

            try
            {
                _isInitialized = true;

                if (Logic.IsDownloadEnabled)
                {
                    // Picks the last area in the list, for example index 2 when there are three
                    // areas. Through SelectionChanged this sets Logic.CurrentArea.
                    cbxSelectedArea.SelectedIndex = cbxSelectedArea.Items.Count - 1;
                    
                }
            }
            catch (Exception ex)
            {
                // A timeout shows the Modbus error dialog and leaves the grid as it is. PnPAL and
                // format errors set a status and disable the download grid. Exceptions of any
                // other type are caught with no action.
                if (ex is System.TimeoutException)
                {
                    DorroVik.StatusServices.ErrorStatus error = new DorroVik.StatusServices.ErrorStatus()
                    {
                        ErrorCode = ErrorStatus.GetErrorCode(
                        StatusServices.ErrorCodes.Modules.Log,
                        StatusServices.ErrorCodes.Operations.ReadFromEquip,
                        StatusServices.ErrorCodes.Error.CommunicationFail,
                        ErrorStatus.ErrorSeverity.Expected)
                    };
                    Utils.ShowErrorModbus(ex, error);
                }
                else if (ex is PnPAL.PnPALException)
                {
                    DorroVik.StatusServices.ErrorStatus error = new DorroVik.StatusServices.ErrorStatus()
                    {
                        Title = "ERROR_MemoryFetch",
                        Description = "ERROR_MemoryFetch",
                        InnerException = ex,
                        ErrorCode = ErrorStatus.GetErrorCode(
                        StatusServices.ErrorCodes.Modules.Log,
                        StatusServices.ErrorCodes.Operations.ReadFromEquip,
                        StatusServices.ErrorCodes.Error.ErroModbus,
                        ErrorStatus.ErrorSeverity.Expected)
                    };
                    StatusHandler.Default.Status = error;
                    grdDownload.IsEnabled = false;
                }
                else if (ex is System.FormatException)
                {
                    DorroVik.StatusServices.ErrorStatus error = new DorroVik.StatusServices.ErrorStatus()
                    {
                        Title = "ERROR_NaoHaAreas",
                        Description = "ERROR_NaoHaAreas",
                        InnerException = ex,
                        ErrorCode = ErrorStatus.GetErrorCode(
                        StatusServices.ErrorCodes.Modules.Log,
                        StatusServices.ErrorCodes.Operations.ReadFromEquip,
                        StatusServices.ErrorCodes.Error.ErroModbus,
                        ErrorStatus.ErrorSeverity.Expected)
                    };
                    StatusHandler.Default.Status = error;
                    grdDownload.IsEnabled = false;
                }
            }

        }

        /// <summary>
        /// Returns whether the download should retry after exc. A stored YesToAll or NoToAll answer
        /// decides at once without asking. Otherwise the dialog's answer is stored in the settings,
        /// so choosing YesToAll or NoToAll there also settles every later call until a start button
        /// resets the setting to None.
        /// </summary>
        private bool CanResumeLogDownload(Exception exc)
        {
            if (Properties.Settings.Default.BehaviorWithDownloadErrors == MessageWindowResult.YesToAll)
                return true;
            else if (Properties.Settings.Default.BehaviorWithDownloadErrors == MessageWindowResult.NoToAll)
                return false;

            bool resume = false;
            // Flashes the main window's taskbar entry so the user notices the question.
            WinEffects.FlashWindowStart(System.Diagnostics.Process.GetCurrentProcess().MainWindowHandle);
            // Invoke is synchronous, so the dialog runs on the UI thread and resume is set before the
            // return below.
            Application.Current.Dispatcher.Invoke(
                DispatcherPriority.Normal, new System.Action(
                    delegate()
                    {
                        Properties.Settings.Default.BehaviorWithDownloadErrors = MessageWindow.Show(Utils.StringLocalizavel("EXCECAO_ErroCommTentarNovamente") + "\n\nError code: " + exc.Message,
                            MessageWindowType.YesToAll);
                        // Only Yes and YesToAll resume. A plain Yes or No is stored but, not being
                        // a "to all" answer, makes the next error ask again.
                        if (Properties.Settings.Default.BehaviorWithDownloadErrors == MessageWindowResult.Yes ||
                            Properties.Settings.Default.BehaviorWithDownloadErrors == MessageWindowResult.YesToAll)
                            resume = true;
                    }));
            return resume;
        }

        private void btnStartLogDownload_Click(object sender, RoutedEventArgs e)
        {
            // Separate mode reuses this button and skips all of the checks below, since the
            // separate handler runs its own copy of them.
            if (DownloadInSeparateFiles)
            {
                btnStartLogDownloadDiff_Click(sender, e);
                return;
            }

            // Forgets any "to all" answer from an earlier download, so this download asks afresh
            // on its first error.
            Properties.Settings.Default.BehaviorWithDownloadErrors = MessageWindowResult.None;
            if(Logic.ObservationList == null)
            {
                StatusHandler.Default.Status = new WarningStatus()
                {
                    Title = "WARNING_NenhumaObservacaoSelecionada",
                    Description = "WARNING_NenhumaObservacaoSelecionada",
                };
                return;
            }

            // A list with entries but none checked is rejected in the same way as a missing list.
            if (Logic.ObservationList.Where(x => x.IsSelectedForDownload).Count() == 0)
            {
                StatusHandler.Default.Status = new WarningStatus()
                {
                    Title = "WARNING_NenhumaObservacaoSelecionada",
                    Description = "WARNING_NenhumaObservacaoSelecionada",
                };
                return;
            }

            if (Logic.Settings != null)
            {
                if(Logic.Settings.PartialDataDownload == true)
                {
                    // Rejects a partial range whose start lies after its end, for example start 10
                    // and end 5. Equal bounds pass.
                    if (Logic.Settings.PartialDataDownloadStart > Logic.Settings.PartialDataDownloadEnd)
                    {
                        StatusHandler.Default.Status = new ErrorStatus
                        {
                            Title = "MEMORIA_Erro_Download_Parcial",
                            Description = "MEMORIA_Erro_Download_Parcial_desc",
                            Severity = DorroVik.StatusServices.ErrorStatus.ErrorSeverity.Expected,
                            InnerException = null,
                            ErrorCode = ErrorStatus.GetErrorCode(
                                DorroVik.StatusServices.ErrorCodes.Modules.Log,
                                DorroVik.StatusServices.ErrorCodes.Operations.ReadFromEquip,
                                DorroVik.StatusServices.ErrorCodes.Error.CommunicationTimeout,
                                DorroVik.StatusServices.ErrorStatus.ErrorSeverity.Expected)
                        };
                        return;
                    }
                }
            }
            

            try
            {
                // Clears the status, then builds the suggested name: date, time, equipment name,
                // firmware and firmware build, and area name. The characters / : < > ? * are
                // removed from the area name only, while the date and time are left as they are.
                Utils.ClearStatus();

                //***

                PowerSaveDialog psd = new PowerSaveDialog(PowerSaveDialog.TipoArquivo.BLB, Utils.StringLocalizavel("BUTTON_SalvarArquivoBLB"), DateTime.Now.ToShortDateString() + " " + DateTime.Now.ToShortTimeString()
                                + " - " + Logic._logHandler.Equipment.EquipmentName + " " + (Logic._logHandler.Equipment.Descriptor as DorroVik.DefEquipamentos.EquipInfoBase)?.Firmware
                                + (Logic._logHandler.Equipment.Descriptor as DorroVik.DefEquipamentos.EquipInfoBase)?.FirmwareBuild + " " + ((cbxSelectedArea.SelectedItem as EquipmentArea)?.Name ?? string.Empty).Replace("/", "").Replace(":", "").Replace("<", "").Replace(">", "").Replace("?", "").Replace("*", ""));
                // The save dialog is shown only when no download is running. If one is running,
                // the click does nothing.
                if (Logic.IsDownloading == false)
                    if (psd.Execute == true)
                    {
                        using (new StackedCursorOverride(Cursors.AppStarting))
                        {
                            this._filename = psd.FileName;
                            // Detaches the separate-mode handler and attaches the single-file one,
                            // so that finishing saves one file to _filename.
                            if (_isSeparateDownloadFinishedSet)
                            {
                                Logic.DownloadFinished -= Separate_DownloadFinished;
                                _isSeparateDownloadFinishedSet = false;
                            }
                            if (!_isDownloadFinishedSet)
                            {
                                Logic.DownloadFinished += Default_DownloadFinished;
                                _isDownloadFinishedSet = true;
                            }
                            // Runs the download for every checked observation;
                            // Default_DownloadFinished saves the result.
                            Logic.StartDownload();
                        }
                    }
            }
            catch (Exception ex)
            {
                // Only timeouts get a status here. Other exceptions from the dialog or
                // StartDownload are caught with no message.
                if (ex is System.TimeoutException)
                {
                    DorroVik.StatusServices.StatusHandler.Default.Status = new DorroVik.StatusServices.ErrorStatus
                    {
                        Title = "ERROR_TimeoutExeception",
                        Description = "MENSAGEM_Timeout",
                        Severity = DorroVik.StatusServices.ErrorStatus.ErrorSeverity.Expected,
                        InnerException = ex,
                        ErrorCode = ErrorStatus.GetErrorCode(
                            DorroVik.StatusServices.ErrorCodes.Modules.Utils,
                            DorroVik.StatusServices.ErrorCodes.Operations.DownloadFromEquip,
                            DorroVik.StatusServices.ErrorCodes.Error.CommunicationTimeout,
                            DorroVik.StatusServices.ErrorStatus.ErrorSeverity.Expected)
                    };
                }
            }
        }

        private void Default_DownloadFinished(object sender, EventArgs e)
        {
            // Writes all downloaded data to the one path chosen in the save dialog, then reports
            // success.
            Logic.SaveFile(_filename);
            StatusHandler.Default.Status = new SuccessStatus()
            {
                Title = "MEMMASSA_Completo",
                Description = "MEMMASSA_Completo",

            };
        }

        private void btnStopLogDownload_Click(object sender, RoutedEventArgs e)
        {
            // Asks for confirmation if a download is running. The result is not needed here.
            CheckDownloadingAndStop();
        }

        //*************************** OnSelection Changed
        private void cbxSelectedArea_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Ignores events from anything but a ComboBox, and the null selection that
            // InitializeUI sets.
            if (!(sender is ComboBox))
                return;
            else if ((sender as ComboBox).SelectedItem == null)
                return;
            try
            {
                using (new StackedCursorOverride(false))
                {
                    // A selected item that is not an EquipmentArea gives a NullReferenceException
                    // here, which the handler below reports as an invalid observation.
                    Logic.CurrentArea = ((sender as ComboBox).SelectedItem as EquipmentArea).Index;

                    //***
                    int listSize = lstObservationList.Items.Count;
                    // The download grid is enabled only when Logic reports the area as valid and
                    // the list holds at least one observation.
                    bool AreaIsValid = Logic.IsValidArea && listSize > 0;
                    grdDownload.IsEnabled = AreaIsValid;
                    //***
                }
            }
            catch (Exception ex)
            {
                // The checks are independent ifs. A timeout disables the grid and shows the Modbus
                // dialog, a null reference only sets a status, and an invalid operation only
                // disables the grid.
                if (ex is System.TimeoutException)
                {
                    grdDownload.IsEnabled = false;
                    DorroVik.StatusServices.ErrorStatus error = new DorroVik.StatusServices.ErrorStatus()
                    {
                        ErrorCode = ErrorStatus.GetErrorCode(
                        StatusServices.ErrorCodes.Modules.Log,
                        StatusServices.ErrorCodes.Operations.ReadFromEquip,
                        StatusServices.ErrorCodes.Error.ErroModbus,
                        ErrorStatus.ErrorSeverity.Expected)
                    };
                    Utils.ShowErrorModbus(ex, error);
                }
                if (ex is System.NullReferenceException)
                {
                    StatusHandler.Default.Status = new DorroVik.StatusServices.ErrorStatus()
                    {
                        Title = "ERROR_InvalidObservation",
                        Description = "ERROR_InvalidObservation",
                        Severity = ErrorStatus.ErrorSeverity.Expected,
                        InnerException = ex,
                        ErrorCode = ErrorStatus.GetErrorCode(
                        StatusServices.ErrorCodes.Modules.Log,
                        StatusServices.ErrorCodes.Operations.ReadFromEquip,
                        StatusServices.ErrorCodes.Error.InvalidOperation,
                        ErrorStatus.ErrorSeverity.Expected)
                    };
                }

                if (ex is System.InvalidOperationException)
                {
                    grdDownload.IsEnabled = false;
                }
            }
        }
        //***************************
        #region ---===} FINALIZE {===---

        internal void Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Cancels closing when a download is running and the user declines to stop it.
            e.Cancel = !CheckDownloadingAndStop();
        }
        /// <summary>
        /// Returns true when nothing is downloading, or when the user agreed and StopDownload was
        /// called. Returns false when the user answers No, leaving the download running.
        /// </summary>
        internal bool CheckDownloadingAndStop()
        {
            if (Logic.IsDownloading)
            {
                if (MessageBox.Show(Utils.StringLocalizavel("WARNING_CancelDownload"), 
                    Utils.StringLocalizavel("WARNING_Aviso"), MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.No)
                    return false;
                Logic.StopDownload();
            }
            return true;
        }
        #endregion ---===} FINALIZE {===---

        private void pbrDownloadPercentage_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
        }

        private void btnSelectAll_Click(object sender, RoutedEventArgs e)
        {
            // Nothing to change when no observation list is loaded; the same holds for Deselect
            // All.
            if (Logic.ObservationList == null)
                return;

            foreach (var observation in Logic.ObservationList)
            {
                observation.IsSelectedForDownload = true;
            }
        }

        private void btnDeselectAll_Click(object sender, RoutedEventArgs e)
        {
            if (Logic.ObservationList == null)
                return;

            foreach (var observation in Logic.ObservationList)
            {
                observation.IsSelectedForDownload = false;
            }
        }

        //----- START LOG SEPARATED DOWNLOAD -----

        private void btnStartLogDownloadDiff_Click(object sender, RoutedEventArgs e)
        {
            // Applies the same checks as the single-file start, including resetting the remembered
            // error answer, before asking for a folder.
            Properties.Settings.Default.BehaviorWithDownloadErrors = MessageWindowResult.None;
            if (Logic.ObservationList == null)
            {
                StatusHandler.Default.Status = new WarningStatus()
                {
                    Title = "WARNING_NenhumaObservacaoSelecionada",
                    Description = "WARNING_NenhumaObservacaoSelecionada",
                };
                return;
            }

            if (Logic.ObservationList.Where(x => x.IsSelectedForDownload).Count() == 0)
            {
                StatusHandler.Default.Status = new WarningStatus()
                {
                    Title = "WARNING_NenhumaObservacaoSelecionada",
                    Description = "WARNING_NenhumaObservacaoSelecionada",
                };
                return;
            }

            if (Logic.Settings != null)
            {
                if (Logic.Settings.PartialDataDownload == true)
                {
                    if (Logic.Settings.PartialDataDownloadStart > Logic.Settings.PartialDataDownloadEnd)
                    {
                        StatusHandler.Default.Status = new ErrorStatus
                        {
                            Title = "MEMORIA_Erro_Download_Parcial",
                            Description = "MEMORIA_Erro_Download_Parcial_desc",
                            Severity = DorroVik.StatusServices.ErrorStatus.ErrorSeverity.Expected,
                            InnerException = null,
                            ErrorCode = ErrorStatus.GetErrorCode(
                                DorroVik.StatusServices.ErrorCodes.Modules.Log,
                                DorroVik.StatusServices.ErrorCodes.Operations.ReadFromEquip,
                                DorroVik.StatusServices.ErrorCodes.Error.CommunicationTimeout,
                                DorroVik.StatusServices.ErrorStatus.ErrorSeverity.Expected)
                        };
                        return;
                    }
                }
            }

            try
            {
                Utils.ClearStatus();

                // Builds the name prefix from date, time, equipment name and area name, with / : <
                // > ? * removed from the whole string, so a date such as one containing slashes
                // loses them. Unlike the single-file name, it has no firmware.
                string foldername = string.Format("{0} {1} - {2} {3}",
                          DateTime.Now.ToShortDateString(),
                          DateTime.Now.ToShortTimeString(),
                          Logic._logHandler.Equipment.EquipmentName,
                          (cbxSelectedArea.SelectedItem as EquipmentArea).Name).Replace("/", "").Replace(":", "").Replace("<", "").Replace(">", "").Replace("?", "").Replace("*", "");

                // The folder picker comes from Windows Forms; its OK result is a
                // System.Windows.Forms.DialogResult.
                var psd = new System.Windows.Forms.FolderBrowserDialog();
                if (Logic.IsDownloading == false)
                    if (psd.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                    {
                        using (new StackedCursorOverride(Cursors.AppStarting))
                        {
                            // Here _filename is the folder plus prefix, not a file.
                            // Separate_DownloadFinished adds the type suffix and .blb for each
                            // file.
                            _filename = Path.Combine(psd.SelectedPath, foldername);
                            // Swaps the handlers the opposite way to the single-file start, so
                            // that each finish saves one observation.
                            if (_isDownloadFinishedSet)
                            {
                                Logic.DownloadFinished -= Default_DownloadFinished;
                                _isDownloadFinishedSet = false;
                            }

                            if (!_isSeparateDownloadFinishedSet)
                            {
                                Logic.DownloadFinished += Separate_DownloadFinished;
                                _isSeparateDownloadFinishedSet = true;
                            }

                            // Checked recordings are fetched one at a time from the first checked
                            // position. Separate_DownloadFinished starts each next one.
                            _userSelection = Logic.ObservationList.Select(x => x.IsSelectedForDownload).ToArray();
                            // Because of the check above at least one entry is checked, so this is
                            // not -1. For example, the selection [false, true, false, true] gives
                            // 1.
                            _currentObservationIndex = Array.IndexOf(_userSelection, true);
                            // A new set for each run, so names from an earlier download do not
                            // count as duplicates.
                            _savedFileNames = new System.Collections.Generic.HashSet<string>();
                            // Leaves only the current entry checked, so the next StartDownload
                            // fetches just that observation.
                            UpdateObservationsInSeparateDownload();

                            Logic.StartDownload();
                        }
                    }
            }
            catch (Exception ex)
            {
                if (ex is System.TimeoutException)
                {
                    DorroVik.StatusServices.StatusHandler.Default.Status = new DorroVik.StatusServices.ErrorStatus
                    {
                        Title = "ERROR_TimeoutExeception",
                        Description = "MENSAGEM_Timeout",
                        Severity = DorroVik.StatusServices.ErrorStatus.ErrorSeverity.Expected,
                        InnerException = ex,
                        ErrorCode = ErrorStatus.GetErrorCode(
                            DorroVik.StatusServices.ErrorCodes.Modules.Utils,
                            DorroVik.StatusServices.ErrorCodes.Operations.DownloadFromEquip,
                            DorroVik.StatusServices.ErrorCodes.Error.CommunicationTimeout,
                            DorroVik.StatusServices.ErrorStatus.ErrorSeverity.Expected)
                    };
                }
            }
        }

        /// <summary>
        /// Runs after each single-observation download in separate mode. Nothing happens when
        /// _filename is blank.
        /// </summary>
        private void Separate_DownloadFinished(object sender, EventArgs e)
        {
            if (!string.IsNullOrWhiteSpace(_filename))
            {
                string extra = _filename;
                // Picks a suffix from the type of the entry just downloaded. Oscillography and
                // Waveform share one suffix, and a type not listed gets none.
                switch (Logic.ObservationList.ElementAt(_currentObservationIndex).ObservationType)
                {
                    case DorroVik.Data.ObservationType.Measures:
                        extra += "_Medicoes";
                        break;
                    case DorroVik.Data.ObservationType.Harmonics:
                        extra += "_Harmonicos";
                        break;
                    case DorroVik.Data.ObservationType.Interharmonics:
                        extra += "_Interharmonicos";
                        break;
                    case DorroVik.Data.ObservationType.Flicker:
                        extra += "_Flutuacao";
                        break;
                    case DorroVik.Data.ObservationType.Inrush:
                        extra += "_DisturbiosCorrente";
                        break;
                    case DorroVik.Data.ObservationType.Disturbances:
                        extra += "_DisturbiosTensao";
                        break;
                    case DorroVik.Data.ObservationType.Cycle:
                        extra += "_CicloACiclo";
                        break;
                    case DorroVik.Data.ObservationType.Oscillography:
                    case DorroVik.Data.ObservationType.Waveform:
                        extra += "_Oscilografia";
                        break;
                    case DorroVik.Data.ObservationType.Unbalance:
                        extra += "_Desequilibrio";
                        break;
                }
                // For example, folder C:\Data with prefix P and Harmonics gives
                // C:\Data\P_Harmonicos.blb. A name already saved by this download gets the
                // entry's position, e.g. C:\Data\P_Harmonicos_3.blb, so no file is overwritten.
                if (!_savedFileNames.Add(extra))
                    extra += "_" + (_currentObservationIndex + 1);
                // The extension is added after the duplicate check, so the set holds names without
                // .blb.
                extra += ".blb";

                // Saves only what was just fetched, because only this entry was checked for the
                // download.
                Logic.SaveFile(extra);
                // Moves to the next checked entry after the current one. With [false, true, false,
                // true] the index goes 1, then 3, then -1, which becomes Count (4) below and ends
                // the run.
                _currentObservationIndex = Array.IndexOf(_userSelection, true, _currentObservationIndex + 1);
                if (_currentObservationIndex < 0)
                    _currentObservationIndex = Logic.ObservationList.Count;

                // Success is shown only after the last checked entry has been saved.
                if (_currentObservationIndex >= Logic.ObservationList.Count)
                {
                    // Puts back the user's original checkboxes. The loop stops at the shorter of
                    // the list and the snapshot.
                    for (int i = 0; i < Logic.ObservationList.Count && i < _userSelection.Length; i++)
                        Logic.ObservationList.ElementAt(i).IsSelectedForDownload = _userSelection[i];
                    StatusHandler.Default.Status = new SuccessStatus()
                    {
                        Title = "MEMMASSA_Completo",
                        Description = "MEMMASSA_Completo",

                    };
                }
                else
                {
                    // Checks only the next entry, waits one second and starts its download; this
                    // handler runs again when that download finishes.
                    UpdateObservationsInSeparateDownload();
                    System.Threading.Thread.Sleep(1000);
                    Logic.StartDownload();
                }
            }
        }

        /// <summary>
        /// Checks exactly the entry at _currentObservationIndex and clears every other one. When
        /// the index equals Count, nothing is checked.
        /// </summary>
        private void UpdateObservationsInSeparateDownload()
        {
            for (int i = 0; i < Logic.ObservationList.Count; i++)
                Logic.ObservationList.ElementAt(i).IsSelectedForDownload = (i == _currentObservationIndex);
        }

        //----- END LOG SEPARATED DOWNLOAD -----
    }
}
