/*
 * Window that probes each address in a list on one network for a device, using a BackgroundWorker
 * that the constructor starts. For each address the scan reports progress, tries every generic
 * protocol built for that address until one identifies the equipment, and asks the user whether to
 * add a found device to EquipmentList.Default on the UI thread. Progress reports refresh
 * EquipmentTab's shared list view, and the window closes itself when the worker ends, whether it
 * finished, was cancelled or stopped on an exception.
 */
namespace DorroVik.Projects.Equipments
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Linq;
    using System.Threading;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Threading;

    using Fluent;

    using PnPAL;
    using PnPAL.Physical;
    using PnPAL.Protocol;
    using PnPAL.Protocol.Modbus;

    using DorroVik.Core;
    using DorroVik.DefEquipamentos;
    using DorroVik.Projects.Networks;
    using DorroVik.StatusServices;
    using static DorroVik.StatusServices.ErrorCodes;

    /// <summary>
    /// Interaction logic for ScanningWindow.xaml
    /// </summary>
    public partial class ScanningWindow : Window, INotifyPropertyChanged
    {
        #region properties

        private BackgroundWorker _worker;
        /// <summary>
        /// Values set on each protocol's physical layer as Timeout and SetupTime during discovery.
        /// </summary>
        private const int TIMEOUT_DESCOBERTA = 200;
        private const int SETUPTIME_DESCOBERTA = 20;
        private NetworkData Network;
        private IEnumerable<string> AddressList;

        /// <summary>
        /// This property and the two progress properties below raise PropertyChanged only when the
        /// value actually changes.
        /// </summary>
        public string WindowTitle
        {
            get
            {
                return _WindowTitle;
            }
            set
            {
                if (value != _WindowTitle)
                {
                    _WindowTitle = value;
                    NotifyPropertyChanged("WindowTitle");
                }
            }
        }

        private string _WindowTitle;

        public int ProgressValue
        {
            get
            {
                return _ProgressValue;
            }
            set
            {
                if (value != _ProgressValue)
                {
                    _ProgressValue = value;
                    NotifyPropertyChanged("ProgressValue");
                }
            }
        }

        private int _ProgressValue;


        public string ProgressValueText
        {
            get
            {
                return _ProgressValueText;
            }
            set
            {
                if (value != _ProgressValueText)
                {
                    _ProgressValueText = value;
                    NotifyPropertyChanged("ProgressValueText");
                }
            }
        }

        private string _ProgressValueText;
        #endregion
        public ScanningWindow(IEnumerable<string> addList, NetworkData network)
        {
            InitializeComponent();
            Network = network;
            this.AddressList = addList;
            // The title is the localized "searching" text followed by the network name and an
            // ellipsis.
            WindowTitle = string.Format("{0} {1}...", Utils.StringLocalizavel("DESCOBERTA_ProcurandoEquipamentosNaRede"), network.Name);
            this._worker = new BackgroundWorker();
            this._worker.WorkerSupportsCancellation = true;
            this._worker.WorkerReportsProgress = true;
            // All handlers are attached before RunWorkerAsync, so the first progress report and
            // the completion are never missed.
            this._worker.ProgressChanged += _worker_ProgressChanged;
            this._worker.RunWorkerCompleted += _worker_RunWorkerCompleted;
            this._worker.DoWork += Scan;
            // Closing the window stops the scan at the next address, as the Cancel button does.
            this.Closing += (s, e) => this._worker.CancelAsync();
            this._worker.RunWorkerAsync();
        }

        private void _worker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // Runs after a normal end, a cancellation or an exception; the exception in e.Error is
            // not read, and the window simply closes.
            Utils.ClearStatus();
            Close();
        }

        /// <summary>
        /// BackgroundWorker raises this on the thread that started it, here the window's UI thread,
        /// so the shared list view can be rebuilt to show equipment added so far.
        /// </summary>
        private void _worker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            EquipmentTab.UpdateSource();

            ProgressValue = e.ProgressPercentage;
            ProgressValueText = string.Format(Utils.StringLocalizavel("MENSAGEM_ProcurandoEndereco"), e.UserState.ToString());
        }

        private void Scan(object sender, DoWorkEventArgs e)
        {
            int count = 0;

            foreach (var address in AddressList)
            {
                // The count is increased before dividing, so with four addresses the reports are
                // 25, 50, 75 and 100. The report is sent before the cancellation check, so the
                // last address shown may not have been probed.
                _worker.ReportProgress((100 * ++count) / AddressList.Count(), address);
                if (_worker.CancellationPending)
                {
                    e.Cancel = true;
                    return;
                }

                try
                {
                    EquipmentData eqData = null;
                    var protocols = ConnectionUtils.CreateGenericProtocol(Network, address);
                    // Each protocol built for the address is tried in turn; a failure in one is
                    // ignored so the next can be tried. Every protocol is disposed, including the
                    // one that identified the device.
                    foreach (var prot in protocols)
                    {
                        try
                        {
                            prot.PhysicalLayer.Timeout = TIMEOUT_DESCOBERTA;
                            prot.PhysicalLayer.SetupTime = SETUPTIME_DESCOBERTA;

                            eqData = ConnectionUtils.IdentifyEquipmentDataFromProtocol(Network, address, prot, true);
                            if (eqData != null)
                            {
                                break;
                            }
                        }
                        catch
                        {
                            // Fail Silently
                        }
                        finally
                        {
                            prot.Dispose();
                        }
                    }

                    if (eqData != null)
                    {
                        StatusHandler.Default.Status = new SuccessStatus()
                        {
                            Title = string.Format(Utils.StringLocalizavel("MENSAGEM_EquipamentoEncontrado"), eqData.Address),
                            LocalizedDescription = string.Format(Utils.StringLocalizavel("MENSAGEM_EquipamentoEncontrado"), eqData.Address),
                        };
                        AddEquipmentToList(eqData);
                    }
                }
                catch(Exception exception)
                {
                    // Only errors raised outside the per-protocol loop reach here. Communication
                    // failures are mapped to an error code: Modbus errors are checked first, then
                    // timeouts, then serial port errors, and anything else becomes a bad protocol
                    // parameter. All of them are shown and the scan moves on to the next address.
                    if(exception is TimeoutException || exception is PnPALException || exception is System.IO.IOException)
                    {
                        ErrorStatus errSt = new ErrorStatus();
                        ErrorCodes.Error internalErr = exception is PnPAL.Protocol.Modbus.ModbusException ? ErrorCodes.Error.InvalidProtocolConfig :
                            exception is TimeoutException ? ErrorCodes.Error.NoProtocolAnswer :
                            exception is PnPAL.Physical.Layers.SerialPortException ? ErrorCodes.Error.NoPortAvailable : ErrorCodes.Error.BadProtocolParameter;
                        Modules mod = ErrorCodes.Modules.NetworkList;
                        Operations op = ErrorCodes.Operations.ConnectEquip;
                        errSt.ErrorCode = ErrorStatus.GetErrorCode(mod, op, internalErr, ErrorStatus.ErrorSeverity.Expected);
                        Utils.ShowErrorModbus(exception, errSt);
                    }
                    else if(exception is UnauthorizedAccessException || exception is InvalidOperationException)
                    {
                        StatusHandler.Default.Status = new ErrorStatus()
                        {
                            Title = "EXCEPTION_SerialPortException",
                            Description = "EXCEPTION_SerialPortException_Desc",
                            Severity = ErrorStatus.ErrorSeverity.Expected,
                            InnerException = exception,
                            ErrorCode = ErrorStatus.GetErrorCode(ErrorCodes.Modules.NetworkList, Operations.LocalizeEquip, ErrorCodes.Error.ElementNull, ErrorStatus.ErrorSeverity.Expected)
                        };

                    }
                    else
                    {
                        // Any other exception ends the scan; BackgroundWorker passes it to
                        // RunWorkerCompleted, which closes the window.
                        throw;
                    }
                }
            }
        }

        

        /// <summary>
        /// Runs on the worker thread. The question box holds up the scan until the user answers,
        /// and its text joins the localized phrases with the equipment name, model, serial number
        /// and address.
        /// </summary>
        private void AddEquipmentToList(EquipmentData eqData)
        {
            EquipInfoBase eInfo = eqData.equipDef;
            string equipName = eInfo.Equipamento.Name;
            string equipModel = eInfo.Modelo.Name;

            

            if (MessageBox.Show(string.Format("{4} {0} {1} {8} {3} {5} {2}. {7}",
                equipName, equipModel, eqData.Address, eqData.SerialNumber, Utils.StringLocalizavel("DESCOBERTA_EquipamentoEncontrado"),
                Utils.StringLocalizavel("DESCOBERTA_EquipamentoEncontradoEnd"), Utils.StringLocalizavel("DESCOBERTA_EquipamentoNumeroSerie"),
                Utils.StringLocalizavel("DESCOBERTA_DesejaAdicionarLista"), Utils.StringLocalizavel("DESCOBERTA_NumeroSerie")),
                Utils.StringLocalizavel("DESCOBERTA_Mensagem"), MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
            {
                // The collection is changed through the UI dispatcher, so its CollectionChanged
                // handlers, including the save in EquipmentTab, run on the UI thread. BeginInvoke
                // lets the scan go on without waiting for the addition.
                Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                {
                    EquipmentList.Default.Equipments.Add(eqData);

                    StatusHandler.Default.Status = new SuccessStatus("INFO_AddEquipSuccess", "DESCOBERTA_EquipamentoAdicionadoComSucesso");
                    // The static flag is true only while ShowInfo runs; any queued addition that
                    // reaches this check during that time records its status but shows no message.
                    if (!infoOpened)
                    {
                        infoOpened = true;
                        Utils.ShowInfo("DESCOBERTA_EquipamentoAdicionadoComSucesso");
                        infoOpened = false;
                    }
                }));
            }
        }

        #region PropertyChanged
        public event PropertyChangedEventHandler PropertyChanged;

        protected void NotifyPropertyChanged(string name)
        {
            PropertyChangedEventHandler handler = this.PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(name));
            }
        }
        #endregion

        private static bool infoOpened = false;
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // Requests cancellation only: the address being probed is finished, and Scan stops
            // before it starts the next one.
            _worker.CancelAsync();
        }
    }
}
