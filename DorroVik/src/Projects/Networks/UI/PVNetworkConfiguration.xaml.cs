/*
 * Edits a PV communication network in a grid whose dependency properties hold a name, a server
 * address, a server port and a protocol. GetNetwork turns these values into a
 * PVCommunicationNetworkData, and SetNetwork fills them from one. IsValidNetwork requires a name,
 * an address and a port accepted by Utils.IsPortValid before the tab adds or modifies a network.
 */
using System.Windows;
using System.Windows.Controls;
using PnPAL.Protocol;

namespace DorroVik.Projects.Networks.UI
{
    /// <summary>
    /// Interaction logic for PVNetworkConfiguration.xaml
    /// </summary>
    public partial class PvNetworkConfiguration : Grid, INetworkConfiguration
    {
        public static readonly DependencyProperty NameProperty = DependencyProperty.Register("Name", typeof(string), typeof(PvNetworkConfiguration), new PropertyMetadata(string.Empty));
        /// <summary>
        /// A new grid starts with port 1001; the value maps to ServerPort on the network.
        /// </summary>
        public static readonly DependencyProperty PortProperty = DependencyProperty.Register("Port", typeof(int), typeof(PvNetworkConfiguration), new PropertyMetadata(1001));
        public static readonly DependencyProperty ServerAddressProperty = DependencyProperty.Register("ServerAddress", typeof(string), typeof(PvNetworkConfiguration), new PropertyMetadata(string.Empty));
        /// <summary>
        /// No control in this grid sets the protocol, so new networks get ModbusPV unless
        /// SetNetwork loaded another.
        /// </summary>
        public static readonly DependencyProperty SelectedProtocolProperty = DependencyProperty.Register("SelectedProtocol", typeof(Protocols), typeof(PvNetworkConfiguration), new PropertyMetadata(Protocols.ModbusPV));

        public string Name { get => (string)GetValue(NameProperty); set => SetValue(NameProperty, value); }
        public int Port { get => (int)GetValue(PortProperty); set => SetValue(PortProperty, value); }
        public string ServerAddress { get => (string)GetValue(ServerAddressProperty); set => SetValue(ServerAddressProperty, value); }
        public Protocols SelectedProtocol { get => (Protocols)GetValue(SelectedProtocolProperty); set => SetValue(SelectedProtocolProperty, value); }


        public PvNetworkConfiguration() => InitializeComponent();
        /// <summary>
        /// The service name is fixed here rather than taken from the grid, so every network built
        /// this way carries the same value.
        /// </summary>
        public NetworkData GetNetwork(int id) =>  new PVCommunicationNetworkData
        {
            ID = id,
            Name = Name,
            Protocol = SelectedProtocol,
            ServerPort = Port,
            ServerAddress = ServerAddress,
            ServiceName = "PVCommunicationServer"
        };

        public void SetNetwork(NetworkData net)
        {
            // Networks of any other type are ignored and the fields keep their values. The service
            // name is not read back.
            if (!(net is PVCommunicationNetworkData network))
                return;
             
            Name = network.Name;
            SelectedProtocol = network.Protocol;
            Port = network.ServerPort;
            ServerAddress = network.ServerAddress;
        }

        public bool IsValidNetwork()
        {
            return !string.IsNullOrEmpty(Name)
                && !string.IsNullOrEmpty(ServerAddress)
                && Utils.IsPortValid(Port);
        }
    }
}
