/*
 * Grid-based editor for serial-over-Ethernet network settings. The name, IP address, port and
 * protocol are held as dependency properties for binding, converted to and from
 * SerialOverEthernetNetworkData, and checked through Utils helpers.
 */
using PnPAL.Protocol;
using System.Windows;
using System.Windows.Controls;

namespace DorroVik.Projects.Networks.UI {
    /// <summary>
    /// Interaction logic for SerialOverEthernetConfiguration.xaml
    /// </summary>
    public partial class SerialOverEthernetConfiguration : Grid, INetworkConfiguration {
        public static readonly DependencyProperty NameProperty =
           DependencyProperty.Register("Name", typeof(string), typeof(SerialOverEthernetConfiguration), new PropertyMetadata(string.Empty));

        public string Name {
            get { return (string)GetValue(NameProperty); }
            set { base.SetValue(NameProperty, value); }
        }

        public static readonly DependencyProperty IPAddressProperty =
          DependencyProperty.Register("IPAddress", typeof(string), typeof(SerialOverEthernetConfiguration), new PropertyMetadata(string.Empty));

        public string IPAddress {
            get { return (string)GetValue(IPAddressProperty); }
            set { base.SetValue(IPAddressProperty, value); }
        }

        /// <summary>
        /// The port defaults to 1001 until binding or SetNetwork changes it.
        /// </summary>
        public static readonly DependencyProperty PortProperty =
         DependencyProperty.Register("Port", typeof(int), typeof(SerialOverEthernetConfiguration), new PropertyMetadata(1001));

        public int Port {
            get { return (int)GetValue(PortProperty); }
            set { base.SetValue(PortProperty, value); }
        }

        public static readonly DependencyProperty SelectedProtocolProperty =
       DependencyProperty.Register("SelectedProtocol", typeof(Protocols), typeof(SerialOverEthernetConfiguration), new PropertyMetadata(default(Protocols)));

        public Protocols SelectedProtocol {
            get { return (Protocols)GetValue(SelectedProtocolProperty); }
            set { base.SetValue(SelectedProtocolProperty, value); }
        }

        public SerialOverEthernetConfiguration() {
            InitializeComponent();
        }

        /// <summary>
        /// Builds a fresh network object on every call with the id the caller chooses, so later
        /// edits do not touch objects returned earlier.
        /// </summary>
        public NetworkData GetNetwork(int id) {
            return new SerialOverEthernetNetworkData() { ID = id, Name = this.Name, Protocol = this.SelectedProtocol, PortNumber = this.Port, IP = this.IPAddress };
        }

        public void SetNetwork(NetworkData net) {
            SerialOverEthernetNetworkData newNet = net as SerialOverEthernetNetworkData;
            // Networks of any other type are ignored and the current values stay.
            if (newNet == null) return;
            this.Name = newNet.Name;
            this.SelectedProtocol = newNet.Protocol;
            this.Port = newNet.PortNumber;
            this.IPAddress = newNet.IP;
        }

        public bool IsValidNetwork() {
            // All three checks must pass: a non-empty Name, an IP accepted by Utils.IsIPValid and
            // a port accepted by Utils.IsPortValid. The protocol is not checked.
            return !string.IsNullOrEmpty(Name) && Utils.IsIPValid(IPAddress) && Utils.IsPortValid(Port);
        }
    }
}
