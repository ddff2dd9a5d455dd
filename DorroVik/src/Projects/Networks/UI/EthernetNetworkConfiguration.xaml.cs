/*
 * Edits an Ethernet network in a grid whose dependency properties hold the network's name, port
 * and protocol. GetNetwork builds an EthernetNetworkData from these values, SetNetwork copies one
 * back into them, and IsValidNetwork decides whether the tab's add and modify buttons go ahead.
 */
using PnPAL.Protocol;
using System.Windows;
using System.Windows.Controls;

namespace DorroVik.Projects.Networks.UI
{
    /// <summary>
    /// Interaction logic for EthernetNetworkConfiguration.xaml
    /// </summary>
    public partial class EthernetNetworkConfiguration : Grid, INetworkConfiguration
    {
        public static readonly DependencyProperty NameProperty = DependencyProperty.Register("Name", typeof(string), typeof(EthernetNetworkConfiguration), new PropertyMetadata(string.Empty));
        /// <summary>
        /// A new grid starts with port 1001 and the ModbusTCP protocol.
        /// </summary>
        public static readonly DependencyProperty PortProperty = DependencyProperty.Register("Port", typeof(int), typeof(EthernetNetworkConfiguration), new PropertyMetadata(1001));
        public static readonly DependencyProperty SelectedProtocolProperty = DependencyProperty.Register("SelectedProtocol", typeof(Protocols), typeof(EthernetNetworkConfiguration), new PropertyMetadata(Protocols.ModbusTCP));

        public string Name { get => (string)GetValue(NameProperty); set => SetValue(NameProperty, value); }
        public int Port { get => (int)GetValue(PortProperty); set => SetValue(PortProperty, value); }
        public Protocols SelectedProtocol { get => (Protocols)GetValue(SelectedProtocolProperty); set => SetValue(SelectedProtocolProperty, value); }

        public EthernetNetworkConfiguration() => InitializeComponent();
        public NetworkData GetNetwork(int id)
        {
            return new EthernetNetworkData
            {
                ID = id,
                Name = Name,
                Protocol = SelectedProtocol,
                PortNumber = Port
            };
        }

        public void SetNetwork(NetworkData net)
        {
            // Networks of any other type are ignored, and the fields keep their values.
            if (!(net is EthernetNetworkData network))
                return;

            Name = network.Name;
            SelectedProtocol = network.Protocol;
            Port = network.PortNumber;
        }

        /// <summary>
        /// Only the name and port are checked; the protocol always has a value because of its
        /// default.
        /// </summary>
        public bool IsValidNetwork()
        {
            return !string.IsNullOrEmpty(Name)
                && Utils.IsPortValid(Port);
        }
    }
}
