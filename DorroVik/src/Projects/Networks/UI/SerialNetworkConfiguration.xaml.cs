/*
 * Edits a serial network: protocol, COM port, baud rate, a frame format string, timeout and delay.
 * The format string is split on dashes into data bits, a parity letter and a stop-bits key, so a
 * value such as 8-N-1 gives 8 data bits, Parity.None and StopBits.One. The list of ports is read
 * again from COMPortInfo when the grid is built and each time the port drop-down opens. That list
 * is stored in Utils.ListPortNames, which SetNetwork searches by port name.
 */
using PnPAL.Physical.Layers;
using PnPAL.Protocol;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Fluent;
using System.IO.Ports;
using System.Collections.Generic;

namespace DorroVik.Projects.Networks.UI
{
    /// <summary>
    /// Interaction logic for NetworkConfiguration.xaml
    /// </summary>
    public partial class SerialNetworkConfiguration : Grid, INetworkConfiguration
    {
        public static readonly DependencyProperty SelectedProtocolProperty = DependencyProperty.Register("SelectedProtocol", typeof(Protocols), typeof(SerialNetworkConfiguration), new PropertyMetadata(Protocols.ModbusRTU));
        public static readonly DependencyProperty SelectedPortProperty = DependencyProperty.Register("SelectedPort", typeof(COMPortInfo), typeof(SerialNetworkConfiguration), new PropertyMetadata(null));
        public static readonly DependencyProperty BaudRateProperty = DependencyProperty.Register("BaudRate", typeof(int), typeof(SerialNetworkConfiguration), new PropertyMetadata(19200));
        public static readonly DependencyProperty NameProperty = DependencyProperty.Register("Name", typeof(string), typeof(SerialNetworkConfiguration), new PropertyMetadata(string.Empty));
        /// <summary>
        /// A new grid starts with the first entry of Utils.SerialFormato, 19200 baud, a timeout of
        /// 1000, a delay of 0 and the ModbusRTU protocol.
        /// </summary>
        public static readonly DependencyProperty FormatProperty = DependencyProperty.Register("Format", typeof(string), typeof(SerialNetworkConfiguration), new PropertyMetadata(Utils.SerialFormato.First()));
        public static readonly DependencyProperty TimeoutProperty = DependencyProperty.Register("Timeout", typeof(int), typeof(SerialNetworkConfiguration), new PropertyMetadata(1000));
        /// <summary>
        /// The property is registered under the name Delay, which is the name bindings use, and the
        /// Delay property reads and writes it.
        /// </summary>
        public static readonly DependencyProperty IntervalProperty = DependencyProperty.Register("Delay", typeof(int), typeof(SerialNetworkConfiguration), new PropertyMetadata(0));

        /// <summary>
        /// Maps the parity letter in the format string to a Parity value; GetNetwork upper-cases
        /// the letter first, so e and E both give Even.
        /// </summary>
        internal static readonly Dictionary<string, Parity> MapStringToParity = new Dictionary<string, Parity>
        {
            {"N", Parity.None },
            {"E", Parity.Even },
            {"O", Parity.Odd },
            {"M", Parity.Mark },
            {"S", Parity.Space }
        };

        /// <summary>
        /// Maps the stop-bits part of the format string, where the key 3 stands for OnePointFive.
        /// </summary>
        internal static readonly Dictionary<string, StopBits> MapStringToStopBits = new Dictionary<string, StopBits>
        {
            {"0", StopBits.None },
            {"1", StopBits.One },
            {"2", StopBits.Two },
            {"3", StopBits.OnePointFive }
        };

        public Protocols SelectedProtocol { get => (Protocols)GetValue(SelectedProtocolProperty); set => SetValue(SelectedProtocolProperty, value); }
        public COMPortInfo SelectedPort { get => (COMPortInfo)GetValue(SelectedPortProperty); set => SetValue(SelectedPortProperty, value); }
        public int BaudRate { get => (int)GetValue(BaudRateProperty); set => SetValue(BaudRateProperty, value); }
        public string Name { get => (string)GetValue(NameProperty); set => SetValue(NameProperty, value); }
        public string Format { get => (string)GetValue(FormatProperty); set => SetValue(FormatProperty, value); }
        public int Timeout { get => (int)GetValue(TimeoutProperty); set => SetValue(TimeoutProperty, value); }
        public int Delay { get => (int)GetValue(IntervalProperty); set => SetValue(IntervalProperty, value); }

        public SerialNetworkConfiguration()
        {
            InitializeComponent();
            // Fills the port drop-down as soon as the grid exists, so SetNetwork can find ports
            // without the drop-down being opened first.
            this.UpdateSource();
        }

        /// <summary>
        /// Needs a selected port and a format with at least three dash-separated parts. A parity or
        /// stop-bits key missing from the maps throws KeyNotFoundException, and IsValidNetwork
        /// checks the port and that the format is not empty before the tab calls this.
        /// </summary>
        public NetworkData GetNetwork(int id)
        {
            string[] format = Format.Split('-');
            return new SerialNetworkData
            {
                ID = id,
                Name = Name,
                PortName = SelectedPort.Name,
                Protocol = SelectedProtocol,
                BaudRate = BaudRate,
                TimeOut = Timeout,
                Delay = Delay,
                DataBits = int.Parse(format[0]),
                Parity = MapStringToParity[format[1].ToUpper()],
                StopBits = MapStringToStopBits[format[2]]
            };
        }

        public void SetNetwork(NetworkData net)
        {
            if (!(net is SerialNetworkData network))
                return;

            Name = network.Name;
            SelectedProtocol = network.Protocol;
            // The port is looked up by name in the last list read. If the port is no longer
            // present it becomes null, and IsValidNetwork then fails until another port is chosen.
            SelectedPort = Utils.ListPortNames.FirstOrDefault(x => x.Name == network.PortName);
            BaudRate = network.BaudRate;
            Timeout = network.TimeOut;
            Delay = network.Delay;
            // The format string is rebuilt from the stored data bits, parity and stop bits so the
            // format field shows it.
            Format = NetworkData.GetFormat(network.DataBits, network.Parity, network.StopBits);
        }

        public bool IsValidNetwork()
        {
            return !string.IsNullOrEmpty(Format)
                && !string.IsNullOrEmpty(Name)
                && SelectedPort != null;
        }

        /// <summary>
        /// Reading the ports again when the drop-down opens lets ports plugged in after the grid
        /// was built appear.
        /// </summary>
        private void ComboBox_DropDownOpened(object sender, System.EventArgs e) => UpdateSource();
        private void UpdateSource()
        {
            Utils.ListPortNames = COMPortInfo.GetCOMPortsInfo();

            // The current selection is kept before ItemsSource is replaced and then written back
            // to SelectedPort.
            var selectedElement = (cbxPortName.SelectedItem as COMPortInfo);
            cbxPortName.ItemsSource = Utils.ListPortNames;
            SelectedPort = selectedElement;
        }
    }
}
