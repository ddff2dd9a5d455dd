namespace DorroVik.Firmware
{
    using System;
    using System.ComponentModel;
    using System.Threading;
    using System.Windows.Controls;
    using DefEquipamentos;
    using Core;

    /// <summary>
    /// Interação lógica para UpgradeGrid.xaml
    /// </summary>
    public partial class UpgradeGrid : UserControl, INotifyPropertyChanged
    {
        BackgroundWorker bw = new BackgroundWorker() { WorkerReportsProgress = true, WorkerSupportsCancellation = true };

        Meter _equipment;

        string _CurrentStatus;
        public string CurrentStatus
        {
            get { return _CurrentStatus; }
            set
            {
                if (value != _CurrentStatus)
                {
                    _CurrentStatus = value;
                    NotifyPropertyChanged("CurrentStatus");
                }
            }
        }

        int _ProgressPercentage;
        public int ProgressPercentage
        {
            get { return _ProgressPercentage; }
            set
            {
                if (value != _ProgressPercentage)
                {
                    _ProgressPercentage = value;
                    NotifyPropertyChanged("ProgressPercentage");
                }
            }
        }

        bool _IsDownloading;
        public bool IsDownloading
        {
            get { return _IsDownloading; }
            set
            {
                if (value != _IsDownloading)
                {
                    _IsDownloading = value;
                    NotifyPropertyChanged("IsDownloading");
                }
            }
        }

        public CustomListViewItem EquipmentInfo { get; set; }

        public UpgradeGrid()
        {
        }

        public UpgradeOperationResult OperationResult { get; private set; }

        public Action<UpgradeOperationResult> ReportUpgradeResult { get; set; }

        public Func<object, bool, Meter> ConnectToEquipmentHandler { get; set; }

        public void Initialize(Meter eq, FirmwareUpgradeDescriptor fwud, Bootloader b, FirmwareUpgradeMode mode)
        {
            var eqInfo = Utils.GetAllEquipmentDefinitions().GetBestMatch(
                fwud.Fabricante,
                fwud.Equipamento,
                fwud.Modelo,
                fwud.Firmware) ?? Utils.GetAllEquipmentDefinitions().GetBestMatch(
                fwud.Fabricante,
                fwud.Equipamento);

            EquipmentInfo = (CustomListViewItem)eqInfo;

            InitializeComponent();

            // Run the firmware upgrade in a background worker
            bw.DoWork += bw_DoWork;

            // Report the result when the upgrade finishes
            bw.RunWorkerCompleted += bw_RunWorkerCompleted;

            // Update de UI about the progress of the firmware update
            bw.ProgressChanged += delegate (object s, ProgressChangedEventArgs e)
            {
                ProgressPercentage = e.ProgressPercentage;

                if (e.UserState != null)
                {
                    CurrentStatus = Utils.StringLocalizavel(e.UserState as string);
                }
            };

            bw.RunWorkerAsync(new object[] { eq, fwud, b, mode });
        }

        void SaveUpgradeInfo(FirmwareUpgradeDescriptor fwud)
        {
            string path = FirmwareUpgrader.FirmwareUpgraderTempFilePath;

            if (!System.IO.Directory.Exists(System.IO.Path.GetDirectoryName(path)))
            {
                System.IO.Directory.CreateDirectory(System.IO.Path.GetDirectoryName(path));
            }

            Utils.SerializeXML(path, typeof(FirmwareUpgradeDescriptor), fwud);
        }

        void bw_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // Pass the result upwards the view stack
            if (e.Error == null && e.Result != null)
            {
                OperationResult = UpgradeOperationResult.Success;
            }
            else
            {
                OperationResult = UpgradeOperationResult.Failure;
            }

            ReportUpgradeResult(OperationResult);
        }

        private void bw_DoWork(object sender, DoWorkEventArgs e)
        {
            if (Thread.CurrentThread.Name == null)
            {
                Thread.CurrentThread.Name = "UpgraderThread";
            }

            // Retrieve parameters
            object[] parameters = e.Argument as object[];
            Meter eq = parameters[0] as Meter;
            FirmwareUpgradeDescriptor fwud = parameters[1] as FirmwareUpgradeDescriptor;
            Bootloader b = parameters[2] as Bootloader; // used only in case of restoring a corrupted firmware
            FirmwareUpgradeMode mode = (FirmwareUpgradeMode)parameters[3];

            UpgradeTarget updateTarget = eq == null ? UpgradeTarget.Bootloader : UpgradeTarget.Equipment;

            // Starting...
            bw.ReportProgress(0, "ATUALIZACAO_StatusIniciando");

            FirmwareUpgrade fu = null;

            if (eq == null)
            {
                Meter newEq = ConnectionUtils.CreateVirtualEquipment(
                    Utils.GetAllEquipmentDefinitions().GetBestMatch(
                        fwud.Fabricante,
                        fwud.Equipamento,
                        fwud.Modelo,
                        fwud.Firmware) ?? Utils.GetAllEquipmentDefinitions().GetBestMatch(
                        fwud.Fabricante,
                        fwud.Equipamento));
                fu = Utils.GetDeserializedXML(newEq.GetCapabilityFullPath(EquipmentCapability.Upgrade), typeof(FirmwareUpgrade)) as FirmwareUpgrade;
            }
            else
            {
                fu = Utils.GetDeserializedXML(eq.GetCapabilityFullPath(EquipmentCapability.Upgrade), typeof(FirmwareUpgrade)) as FirmwareUpgrade;
            }

            try
            {
                // Get a specific firmware upgrade routine for this equipment
                IFirmwareUpgrader firmwareUpgraderSocket = FirmwareUpgrader.GetFirmwareUpgraderSocket(fu.UpgradeRoutine);
                // Register the routine's progress notifier
                firmwareUpgraderSocket.ReportUpgradeStatus = delegate (int percentage, object status)
                {
                    bw.ReportProgress(percentage, status);
                };

                if (updateTarget == UpgradeTarget.Equipment)
                {
                    // Backup the current operation parameters 
                    fwud.BackupString = firmwareUpgraderSocket.SaveEquipmentParameters(fu, eq); // FRAM 'Save' (firmware-only)
                                                                                                // Backup hardware inputs configuration
                    fwud.HardwareParameters = firmwareUpgraderSocket.SaveHardwareParameters(fu, eq);
                    // Save the equipment serial number and address
                    fwud.EquipmentSerialNumber = eq.SerialNo;
                    fwud.EquipmentAddress = eq.Protocol.Address;
                }

                // Save a upgrade info file in the temporary values folder to continue a real time upgrade that was broke
                SaveUpgradeInfo(fwud);

                // * RestartToBootloader() also restarts the bootloader on the device if passed 'null' as parameter, if not, it gets the passed Bootloader and does the same thing.
                // * Note that the bootloader, by definition, doesn't has the firmware update capability, so we must
                // convert a 'Meter' instance to a 'Bootloader' beforehand if the 'eq' parameter is not null
                Bootloader newEq = b ?? firmwareUpgraderSocket.RestartToBootloader(fu, eq);

                // Download the new firmware
                firmwareUpgraderSocket.DownloadFirmware(fwud);

                // Check the CRC calculated by the localer upgrader against the CRC coming
                // from the firmware upgrade descriptor file
                if (firmwareUpgraderSocket.CheckCRC(fwud))
                {
                    // Start the firmware upgrade
                    IsDownloading = true;
                    UpgradeOperationResult f = firmwareUpgraderSocket.UpgradeFirmware(newEq, fu, fwud, mode);
                    IsDownloading = false;

                    if (f == UpgradeOperationResult.Success)
                    {
                        // Reset and reconnect...and restore parameters, if needed
                        try
                        {
                            eq = ResettingAndReconnection(e, eq, fwud, mode, updateTarget, fu, firmwareUpgraderSocket);
                            e.Result = eq ?? (updateTarget == UpgradeTarget.Equipment || mode == FirmwareUpgradeMode.Restoring ? null : (object)b);
                        }
                        catch
                        {
                            Utils.ShowInfo("ATUALIZACAO_ReconecteUSB");
                            eq = ResettingAndReconnection(e, eq, fwud, mode, updateTarget, fu, firmwareUpgraderSocket);
                            e.Result = eq ?? (updateTarget == UpgradeTarget.Equipment || mode == FirmwareUpgradeMode.Restoring ? null : (object)b);
                        }
                    }
                }
            }
            catch { }
        }

        Meter ResettingAndReconnection(DoWorkEventArgs e, Meter eq, FirmwareUpgradeDescriptor fwud, FirmwareUpgradeMode mode, UpgradeTarget ut, FirmwareUpgrade fu, IFirmwareUpgrader firmwareUpgraderSocket)
        {
            // Restart
            eq = firmwareUpgraderSocket.ReconnectAndResetCommunication(ConnectToEquipmentHandler, mode, fu, fwud, eq);

            // Clear 'FirmwareUpgradeDescriptor' to avoid issuing a FW restore operation the next time the program executes
            Utils.SerializeXML(FirmwareUpgrader.FirmwareUpgraderTempFilePath, typeof(FirmwareUpgradeDescriptor), new FirmwareUpgradeDescriptor());

            // If we are upgrading a "live" equipment or if we are restoring a firmware, we have to load previous parameter configuration
            if (ut == UpgradeTarget.Equipment || mode == FirmwareUpgradeMode.Restoring)
            {
                // If we could not establish a connection to the equipment, we refuse to restore any previously backed up parameter
                if (eq != null)
                {
                    firmwareUpgraderSocket.RestoreParameters(fu, eq);
                }
                else e.Result = null;
            }

            // Finished
            bw.ReportProgress(100, "ATUALIZACAO_StatusConcluido");

            return eq;
        }

        // Property Changed Events and delegates
        public event PropertyChangedEventHandler PropertyChanged;
        protected void NotifyPropertyChanged(string name)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (null != handler)
            {
                handler(this, new PropertyChangedEventArgs(name));
            }
        }
    }
}
