/*
 * Lets a user either share a locally connected meter through a remote relay (client mode) or drive
 * a meter somebody else is sharing (support mode), and keeps the ribbon buttons in step with
 * whichever mode is active. In client mode, startClient_Click opens a TCP connection to the relay,
 * sends an XML description of the meter with a generated connection code, and starts a background
 * loop. That loop passes each incoming request to the meter and writes the reply back to the
 * relay, while ProgressChanged flashes the matching on-screen key. In support mode, the typed code
 * is decoded back into a serial number and address and handed to pmConnectionManager. A single
 * static FarSightGrid is shared by every instance and rebuilt on each connection.
 */
using Fluent;
using DorroVik;
using PnPAL.Protocol;
using PnPAL.Protocol.Modbus;
using DorroVik;
using DorroVik.ConnectionManager;
using DorroVik.Controls;
using DorroVik.Core;
using DorroVik.Projects.Networks;
using DorroVik.StatusServices;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using Color = System.Windows.Media.Color;
using Grid = System.Windows.Controls.Grid;

namespace PluginFarSight
{
    /// <summary>
    /// Interaction logic for FarSightTab.xaml
    /// </summary>
    public partial class FarSightTab : RibbonTabItem, INotifyPropertyChanged
    {
        #region Properties
        /// <summary>
        /// Host-supplied callback that places the grid into the window; it is called before
        /// _Grid.Initialize each time a grid is shown.
        /// </summary>
        public Action<Grid> GridBuilder { get; set; }
        public Action GridDestroyer { get; set; }
        /// <summary>
        /// Tells the host which meter is now active, or null after a disconnection.
        /// </summary>
        public Action<Meter> EquipmentReturn { get; set; }
        /// <summary>
        /// Its result is cast to Project when the tab is entered, so it must return a Project
        /// instance.
        /// </summary>
        internal Func<object> ProjectRetriever { get; set; }
        /// <summary>
        /// Asked on every unselection; the grid is torn down only when it returns true.
        /// </summary>
        internal Func<bool> RetrieveIsClosing { get; set; }

        private bool _CanCreateClient;
        /// <summary>
        /// This and the three flags below are always set together by ResetStatus,
        /// StartedClientStatus or StartedSupportStatus; the setters raise PropertyChanged only when
        /// the value actually changes.
        /// </summary>
        public bool CanCreateClient
        {
            get { return _CanCreateClient; }
            set
            {
                if (value != _CanCreateClient)
                {
                    _CanCreateClient = value;
                    NotifyPropertyChanged("CanCreateClient");
                }
            }
        }

        private bool _CanStopClient;
        public bool CanStopClient
        {
            get { return _CanStopClient; }
            set
            {
                if (value != _CanStopClient)
                {
                    _CanStopClient = value;
                    NotifyPropertyChanged("CanStopClient");
                }
            }
        }

        private bool _CanStartSupport;
        public bool CanStartSupport
        {
            get { return _CanStartSupport; }
            set
            {
                if (value != _CanStartSupport)
                {
                    _CanStartSupport = value;
                    NotifyPropertyChanged("CanStartSupport");
                }
            }
        }

        private bool _CanStopSupport;
        public bool CanStopSupport
        {
            get { return _CanStopSupport; }
            set
            {
                if (value != _CanStopSupport)
                {
                    _CanStopSupport = value;
                    NotifyPropertyChanged("CanStopSupport");
                }
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        private void NotifyPropertyChanged(string prop)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(prop));
        }
        #endregion Properties

        #region Internal fields
        /// <summary>
        /// Stays false after the first selection, so that switching between ribbon tabs does not
        /// rebuild the grid; it is set back to true only when the host reports it is closing.
        /// </summary>
        private bool _enteredTabFromOutside = true;

        /// <summary>
        /// Static, so every FarSightTab shares one grid and each constructor call replaces it.
        /// </summary>
        private static FarSightGrid _Grid;
        private string code = string.Empty;
        /// <summary>
        /// Modbus function code 0x06 (write single register); in client mode these requests carry
        /// key presses.
        /// </summary>
        private const int WRITE_FUNCTION = 0x06;
        /// <summary>
        /// Modbus function code 0x07 (read exception status), whose replies are read with a fixed
        /// length of 5 bytes.
        /// </summary>
        private const int FLAGS_FUNCTION = 0x07;

        // Connection fields
        private NetworkStream _farsightNetworkStream;
        private BackgroundWorker _pollingThread;
        private TcpClient _client;
        /// <summary>
        /// Keeps the polling loop running; clearing it ends the loop after its current 100 ms
        /// sleep.
        /// </summary>
        private bool _readingMode;
        
        // Client fields
        private DispatcherTimer clientUpdate;
        /// <summary>
        /// Key value taken from the latest write reply, used to find the key to highlight.
        /// </summary>
        private int clientkey;

        // Timer paliativo para desconexão sem timeout.
        private int dataAvailableCount = 0;
        #endregion Internal fields

        #region Constructor
        public FarSightTab()
        {
            // The handler is removed before it is added, so that even a repeated hookup leaves
            // exactly one subscription.
            _Grid = new FarSightGrid();
            _Grid.SignalDisconnection -= _Grid_SignalDisconnection;
            _Grid.SignalDisconnection += _Grid_SignalDisconnection;

            InitializeComponent();
        }
        #endregion Constructor

        #region Internal methods
        private void ResetStatus()
        {
            // Sharing is offered only when a meter is connected and it is not itself reached
            // through the ModbusPV remote protocol, and support only when no meter is connected.
            CanCreateClient = _Grid.VirtualEquipment != null && !(_Grid.VirtualEquipment.Protocol is ModbusPV);
            CanStopClient = false;
            CanStartSupport = _Grid.VirtualEquipment is null;
            CanStopSupport = false;
        }

        private void StartedClientStatus()
        {
            CanCreateClient = false;
            CanStopClient = true;
            CanStartSupport = false;
            CanStopSupport = false;
        }

        private void StartedSupportStatus()
        {
            CanCreateClient = false;
            CanStopClient = false;
            CanStartSupport = false;
            CanStopSupport = true;
        }
        #endregion Internal methods

        #region External methods
        internal void SetEquipment(Meter _currentEquipment)
        {
            _Grid.VirtualEquipment = _currentEquipment;
        }
        #endregion External methods

        #region UI interactions

        private void RibbonTabItem_Selected(object sender, RoutedEventArgs e)
        {
            // Runs once per visit from outside the tab: it gives the connection manager the
            // current project and meter, and builds the grid only when a Meter is present.
            if (_enteredTabFromOutside)
            {
                _enteredTabFromOutside = false;
                ResetStatus();

                pmConnectionManager.CurrentProject = (Project)ProjectRetriever();
                pmConnectionManager.CurrentEquipment = _Grid.VirtualEquipment;

                if (_Grid.VirtualEquipment is Meter)
                {
                    GridBuilder(_Grid);
                    _Grid.Initialize();
                }
            }
        }

        private void RibbonTabItem_Unselected(object sender, RoutedEventArgs e)
        {
            // Unselection only tears down when the host says it is closing, so the grid survives
            // ordinary tab switches.
            if (RetrieveIsClosing())
            {
                _enteredTabFromOutside = true;
                GridDestroyer();
                _Grid.Terminate();
                ResetStatus();
            }
        }

        private void startClient_Click(object sender, RoutedEventArgs e)
        {
            // Client mode needs a local meter to relay to.
            if (_Grid.VirtualEquipment is null)
            {
                DorroVik.Utils.ShowErrorExternalLocalization(Properties.Resources.ERROR_EquipamentoNaoConectado);
                return;
            }

            try
            {
                _client = new TcpClient();
                // Connects to the configured relay address on port 4018; a refused or unreachable
                // connection lands in the SocketException branch.
                _client.Connect(DorroVik.Properties.Settings.Default.FarSightRelayAddress, 4018);
                _farsightNetworkStream = _client.GetStream();

                // The meter's protocol Address must be a boxed byte, because
                // GenerateConnectionCode unboxes it with a (byte) cast.
                code = GenerateConnectionCode(_Grid.VirtualEquipment.SerialNo, _Grid.VirtualEquipment.Protocol.Address);
                // dynamic lets Firmware be read from the descriptor at run time, whatever its
                // static type.
                dynamic descriptor = _Grid.VirtualEquipment.Descriptor;
                byte[] data = Encoding.Default.GetBytes($"<pm><equip id=\"{_Grid.VirtualEquipment.EquipFamily}\" model=\"{_Grid.VirtualEquipment.Model}\" firmware=\"{descriptor.Firmware}\" sn=\"{_Grid.VirtualEquipment.SerialNo}\"/><farsight code=\"{code}\"/></pm>");

                _farsightNetworkStream.Flush();
                _farsightNetworkStream.Write(data, 0, data.Length);

                // The worker runs _checkNetworkStream, and ReportProgress hands each meter reply
                // back to the UI thread through ProgressChanged.
                _pollingThread = new BackgroundWorker() { WorkerReportsProgress = true, WorkerSupportsCancellation = true };
                _pollingThread.DoWork += _checkNetworkStream;
                _pollingThread.ProgressChanged += _pollingThread_ProgressChanged;

                initializeClientUpdateTimer();

                // Set before RunWorkerAsync so that the loop's first check already sees true.
                _readingMode = true;
                _pollingThread.RunWorkerAsync();
                _Grid.SetClientCode(code);
                StartedClientStatus();
            }
            catch (SocketException ex)
            {
                DorroVik.Utils.ShowErrorExternalLocalization(Properties.Resources.ERROR_ConexaoServidorRemoto);
            }
            catch (Exception ex)
            {
                DorroVik.Utils.ShowErrorExternalLocalization(Properties.Resources.ERROR_ConexaoServidorRemotoGenerico);
            }
        }

        /// <summary>
        /// Packs the serial number and a one-byte address into a spaced decimal code that
        /// supportFarsight_Click can reverse. The 4 serial bytes and the address are XORed with a
        /// random key from 8 to 255 and followed by the key and two zero bytes. Because the top two
        /// bytes are zero, the Int64 is always positive and below 2^48. Example: serial "1",
        /// address 5, key 8 gives bytes 09 08 08 08 0D 08 00 00 = 8852062341129, shown as "885 206
        /// 234 112 9".
        /// </summary>
        internal static string GenerateConnectionCode(string serialNo, object code)
        {
            var rnd = new Random();

            // serialNo must parse as an int, or int.Parse throws.
            byte[] serialNoBytes = BitConverter.GetBytes(int.Parse(serialNo));

            byte xorKey = (byte)(rnd.Next(248) + 8);
            for (int i = 0; i < serialNoBytes.Length; i++)
                serialNoBytes[i] ^= xorKey;

            byte controlKey = (byte)((byte)code ^ xorKey);

            List<byte> bytes = new List<byte>();
            bytes.AddRange(serialNoBytes);
            bytes.Add(controlKey);
            bytes.Add(xorKey);
            bytes.Add(0x00);
            bytes.Add(0x00);

            long resultNumber = BitConverter.ToInt64(bytes.ToArray(), 0);
            // Adds a space after every complete group of three digits, so a length that divides by
            // 3 ends with a trailing space; the decoder strips every space before parsing.
            return Regex.Replace(resultNumber.ToString(), ".{3}", "$0 ");
        }

        private void initializeClientUpdateTimer()
        {
            clientUpdate = new DispatcherTimer();
            // A one-shot 230 ms timer: its Tick releases every highlighted key and then stops
            // itself.
            clientUpdate.Interval = new TimeSpan(0, 0, 0, 0, 230);
            clientUpdate.Tick -= clientUpdate_Tick;
            clientUpdate.Tick += clientUpdate_Tick;
        }

        private void clientUpdate_Tick(object sender, EventArgs e)
        {
            // Clears the effect on all keys rather than only the last one, so presses that arrived
            // during the interval are released too.
            foreach (var btn in _Grid.FarsightDefinition.Keys)
                _Grid.DoButtonEffect(btn, false, true);

            clientUpdate.Stop();
        }

        private void _pollingThread_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            // Client events
            if (e.UserState != null)
            {
                // Each reply from the meter lowers the invalid-use counter by one, never below
                // zero, and the connected message reflects whether it is still above zero.
                _Grid.KeyBoardInvalidUse = _Grid.KeyBoardInvalidUse > 0 ? _Grid.KeyBoardInvalidUse - 1 : 0;
                _Grid.SetConnectedMessage(_Grid.KeyBoardInvalidUse > 0);

                var response = e.UserState as byte[];

                switch (response[1])
                {
                    case WRITE_FUNCTION:
                        // The key value is read big-endian from the two bytes just before the
                        // final two bytes of the reply; for example, bytes …00 05 xx xx give
                        // clientkey 5.
                        clientkey = (response[response.Length - 4] << 8) + response[response.Length - 3];
                        _Grid.DoButtonEffect(_Grid.FarsightDefinition.Keys.FirstOrDefault(x => x.KeyValue == clientkey), true, false);
                        // The timer is started only when it is idle, so a key highlighted
                        // mid-interval may be released after less than 230 ms.
                        if (!clientUpdate.IsEnabled)
                            clientUpdate.Start();
                        break;
                }
            }
        }

        private void stopClient_Click(object sender, RoutedEventArgs e)
        {
            StopFarsightClient();
        }
        
        internal void StopFarsightClient()
        {
            // Clearing the flag first stops the worker before the socket is closed beneath it.
            _readingMode = false;
            _Grid.HasExternalConnection = false;
            _Grid.ShowClientBar = Visibility.Collapsed;
            _Grid.ShowSupportBar = Visibility.Collapsed;
            _Grid.Terminate();

            if (_client != null)
                _client.Close();

            // CanStopSupport is true only after StartedSupportStatus, so it tells support mode
            // apart from client mode here.
            if (CanStopSupport) // Support mode
            {
                pmConnectionManager.ForceDisconnect();
                pmConnectionManager_Disconnected(null, null);
            }

            ResetStatus();
        }

        /// <summary>
        /// Runs on the worker thread and polls the relay every 100 ms. External-connection status
        /// is shown as true while dataAvailableCount is above zero: it is set to 20 on each arrival
        /// and lowered by one on each empty poll, so the status drops about 2 s after the last
        /// request.
        /// </summary>
        private void _checkNetworkStream(object sender, DoWorkEventArgs e)
        {
            while (_readingMode)
            {
                _Grid.SignalExternalConnection(dataAvailableCount > 0);
                
                // Client operation
                if (_farsightNetworkStream.DataAvailable)
                {
                    dataAvailableCount = 20;
                    try
                    {
                        List<byte> dataIn = new List<byte>();

                        // Collects every byte that has already arrived as one request, whose
                        // function code is then read from index 1.
                        while (_farsightNetworkStream.DataAvailable)
                        {
                            var n = _farsightNetworkStream.ReadByte();
                            if (n == -1)
                                break;
                            else 
                                dataIn.Add((byte)n);
                        }

                        byte[] response;
                        switch (dataIn[1])
                        {
                            case WRITE_FUNCTION:
                                // A write-single-register reply echoes the request, so the
                                // expected length equals the request length.
                                response = (_Grid.VirtualEquipment.Protocol as ModbusBase).SendAndReceiveMessage(dataIn.ToArray(), dataIn.Count);
                                break;
                            case FLAGS_FUNCTION:
                                response = (_Grid.VirtualEquipment.Protocol as ModbusBase).SendAndReceiveMessage(dataIn.ToArray(), 5);
                                break;
                            default:
                                // Other function codes have variable-length replies, read through
                                // SendMessageAndReceiveUnknownLengthResponse with an argument of
                                // 2.
                                response = (_Grid.VirtualEquipment.Protocol as ModbusBase).SendMessageAndReceiveUnknownLengthResponse(dataIn.ToArray(), 2);
                                break;
                        }

                        // The reply is reported to the UI thread for the key effect before it is
                        // forwarded to the relay.
                        _pollingThread.ReportProgress(0, response);
                        _farsightNetworkStream.Write(response, 0, response.Length);
                    }
                    catch { }
                }
                else
                    dataAvailableCount = dataAvailableCount > 0 ? dataAvailableCount - 1 : 0;

                Thread.Sleep(100);
            }
        }

        private void supportFarsight_Click(object sender, RoutedEventArgs e)
        {
            var _network = new PVCommunicationNetworkData();
            // Support mode reaches the shared meter over ModbusPV through the relay host on port
            // 8085.
            _network.Initialize(0, Protocols.ModbusPV, 8085, "http://" + DorroVik.Properties.Settings.Default.FarSightRelayAddress, "FarsightService");

            var window = new WindowSimpleForm(DorroVik.Utils.StringLocalizavel("BUTTON_Pref_OK"),
                                              DorroVik.Utils.StringLocalizavel("BUTTON_Pref_Cancelar"),
                                              new String[] { Properties.Resources.LABEL_DigiteOCodigo });
            window.Owner = Application.Current.MainWindow;
            window.ShowDialog();

            if (window.Values != null && window.Values.Count() > 0 && !String.IsNullOrEmpty(window.Values[0]))
            {
                byte code = 0;
                try
                {
                    string codeCombined = window.Values[0];
                    // Reverses GenerateConnectionCode: spaces are removed, the number is parsed as
                    // a long, and bytes 0–4 are XORed with the key stored at byte 5. That recovers
                    // the serial number (bytes 0–3) and the address (byte 4). With the example
                    // code "885 206 234 112 9", key 8 gives serial 1 and address 5.
                    var buffer = long.Parse(string.Join("", codeCombined.Split(' ')));
                    byte[] bytes = BitConverter.GetBytes(buffer);

                    byte xOrKey = bytes[5];
                    for (int i = 0; i < 5; i++)
                        bytes[i] = (byte)(bytes[i] ^ xOrKey);

                    int serialNo = BitConverter.ToInt32(bytes, 0);
                    DorroVik.Properties.Settings.Default.QuickConnectionSerialNumber = serialNo;
                    // The raw code is kept in settings only while ForceConnect runs; the finally
                    // block clears it whatever the outcome.
                    DorroVik.Properties.Settings.Default.PVMeterConnectionString = buffer;
                    code = bytes[4];
                }
                catch
                {
                    StatusHandler.Default.Status = new ErrorStatus() { LocalizedTitle = Properties.Resources.LABEL_ErroConexaoRemota, LocalizedDescription = Properties.Resources.LABEL_ParsingError };
                    return;
                }

                try
                {
                    pmConnectionManager.ForceConnect(_network, code);
                    // A connection counts as successful only if the manager ended up with a
                    // current equipment.
                    if (pmConnectionManager.CurrentEquipment != null)
                    {
                        _Grid.StartSupportMode();
                        DorroVik.Utils.ClearStatus();
                        StartedSupportStatus();
                    }
                    else
                        StatusHandler.Default.Status = new ErrorStatus() { LocalizedTitle = Properties.Resources.LABEL_ErroConexaoRemota, LocalizedDescription = Properties.Resources.ERROR_ConexaoServidorRemoto };
                }
                catch
                {
                    StatusHandler.Default.Status = new ErrorStatus() { LocalizedTitle = Properties.Resources.LABEL_ErroConexaoRemota, LocalizedDescription = Properties.Resources.ERROR_ErroConectarEquipamentoRemoto };
                }
                finally
                {
                    DorroVik.Properties.Settings.Default.PVMeterConnectionString = 0x0L;
                }
            }
        }

        private void stopSupportFarsight_Click(object sender, RoutedEventArgs e)
        {
            pmConnectionManager.ForceDisconnect();
            // pmConnectionManager_Disconnected calls ResetStatus, which clears CanStopSupport, so
            // StopFarsightClient does not disconnect the manager a second time.
            pmConnectionManager_Disconnected(sender, null);
            StopFarsightClient();
        }

        private void _Grid_SignalDisconnection(object sender, EventArgs e)
        {
            pmConnectionManager.ForceDisconnect();
            pmConnectionManager_Disconnected(sender, null);

            // When client mode is active, its socket and worker are also shut down; otherwise only
            // the buttons are reset.
            if (_readingMode)
                StopFarsightClient();
            else
                ResetStatus();

            StatusHandler.Default.Status = new WarningStatus() { LocalizedTitle = Properties.Resources.LABEL_Desconectado, LocalizedDescription = Properties.Resources.LABEL_ConexaoPerdida };
        }

        private void pmConnectionManager_StatusChanged(object sender, StatusEventArgs e)
        {
            StatusHandler.Default.Status = e.Info;

            // Shows a wait cursor only while the manager reports Loading.
            switch (e.CurrentState)
            {
                case StatusEventArgs.State.Loading:
                    DorroVik.Utils.SetCursor(DorroVik.Utils.Ponteiro.Wait);
                    break;
                default:
                    DorroVik.Utils.SetCursor(DorroVik.Utils.Ponteiro.Arrow);
                    break;
            }
        }

        private void pmConnectionManager_Connected(object sender, RoutedEventArgs e)
        {
            // A new connection discards the old grid and builds a fresh one bound to the newly
            // connected meter, then reports that meter to the host.
            GridDestroyer();
            _Grid = new FarSightGrid();
            _Grid.SignalDisconnection -= _Grid_SignalDisconnection;
            _Grid.SignalDisconnection += _Grid_SignalDisconnection;
            _Grid.VirtualEquipment = (sender as ConnectionMngControl).CurrentEquipment;
            ResetStatus();

            GridBuilder(_Grid);
            _Grid.Initialize();

            EquipmentReturn(_Grid.VirtualEquipment);
        }

        private void pmConnectionManager_Disconnected(object sender, RoutedEventArgs e)
        {
            // Clearing the meter before ResetStatus makes support available again and client mode
            // unavailable.
            _Grid.VirtualEquipment = null;
            EquipmentReturn(null);
            ResetStatus();
        }
        #endregion UI interactions
    }
}
