/*
 * Describes the kinds of network a project can hold as XML-serializable subclasses of one abstract
 * base: serial port, Ethernet port, serial over Ethernet, and a server connection with
 * credentials. Each subclass stores its settings as properties and packs them into an ordered
 * Arguments array. It passes that array, together with a physical-layer type, to
 * PhysicalLayerManager.Instance to get a PhysicalLayerBase. The base turns any network into a
 * CustomListViewItem, reading the name, summary, group and icon through virtual members that the
 * subclasses override.
 */
using System;
using System.Linq;
using System.Xml.Serialization;
using PnPAL.Physical.Layers;
using PnPAL.Protocol;
using System.Windows.Controls;
using PnPAL.Physical;
using System.Windows.Media.Imaging;
using System.IO.Ports;
using static DorroVik.Utils;
using Application = System.Windows.Application;
using DorroVik.Core;
using System.Reflection;

namespace DorroVik.Projects.Networks
{
    /// <summary>
    /// XmlSerializer must see every concrete subclass listed here. Only then can a member typed as
    /// NetworkData be written and read back with its real type. A subclass left off this list
    /// cannot be serialized through the base type.
    /// </summary>
    [XmlInclude(typeof(SerialNetworkData))]
    [XmlInclude(typeof(EthernetNetworkData))]
    [XmlInclude(typeof(SerialOverEthernetNetworkData))]
    [XmlInclude(typeof(PVCommunicationNetworkData))]
    [System.Reflection.Obfuscation(Feature = "renaming")]
    public abstract class NetworkData
    {
        public NetworkData() { }

        /// <summary>
        /// NetworkList.GetNetworkByID looks networks up by this value, but nothing in this class
        /// keeps it unique.
        /// </summary>
        public int ID { get; set; }
        public String Name { get; set; }
        public NetworkDataType Type { get; set; }
        public Protocols Protocol { get; set; }
        public void RegisterEquip(EquipmentData data)
        {
        }

        [XmlIgnore]
        public string LocalizedType { get { return StringLocalizavel("REDE_" + Type.ToString()); } }

        protected static string StringLocalizavel(string resourceName) { return Utils.StringLocalizavel(resourceName); }

        [XmlIgnore]
        public virtual string NetworkName { get { return string.Empty; } }

        /// <summary>
        /// Null in the base. The subclasses return a comma-separated summary, which becomes the
        /// list item's Description.
        /// </summary>
        [XmlIgnore]
        public virtual string StringInfo { get { return null; } }
        [XmlIgnore]
        public virtual string LongStringInfo { get { return null; } }
        [XmlIgnore]
        public virtual string ImagePath { get { return @"pack://application:,,,/DorroVik;component/img/Equipamento/32_Ethernet.png"; } }

        /// <summary>
        /// Tag keeps the network object itself, so a selected list item can be mapped back to its
        /// network. Items are grouped by the localized type name.
        /// </summary>
        public static explicit operator CustomListViewItem(NetworkData data)
        {
            return new CustomListViewItem()
            {
                Header = data.Name,
                Description = data.StringInfo,
                LongDescription = data.LongStringInfo,
                Tag = data,
                Group = data.LocalizedType,
                Image = new System.Windows.Controls.Image()
                {
                    Source = new BitmapImage(new Uri(data.ImagePath))
                }
            };
        }

        /// <summary>
        /// Joins the data bits, the parity key and the stop-bits key with dashes. Each key is found
        /// by a reverse search of the values in the Utils dictionaries. If a value is stored under
        /// several keys, the first found is used. If it has no key, FirstOrDefault yields the key
        /// type's default.
        /// </summary>
        public static string GetFormat(int DataBits, Parity Paridade, StopBits SB)
        {
            return string.Format("{0}-{1}-{2}", DataBits,
                Utils.SerialParidadeDict.Where(x => x.Value == Paridade).
                Select(x => x.Key).FirstOrDefault(),

                Utils.SerialStopBitsDict.Where(x => x.Value == SB).
                Select(x => x.Key).FirstOrDefault());
        }

        
        /// <summary>
        /// Each subclass returns its settings in a fixed order. AsCommunication hands that array to
        /// PhysicalLayerManager with the layer type, and SerialNetworkData's params constructor
        /// reads the same order back.
        /// </summary>
        public abstract object[] Arguments { get; }
        public abstract PhysicalLayerBase AsCommunication();
        /// <summary>
        /// Reports which physical-layer class AsCommunication asks for, without creating one.
        /// </summary>
        abstract internal Type GetPhysicalLayerType();

        
    }

    [System.Reflection.Obfuscation(Feature = "renaming")]
    public class SerialNetworkData : NetworkData
    {
        public string PortName { get; set; }
        public Int32 BaudRate { get; set; }
        public Int32 DataBits { get; set; }
        public Parity Parity { get; set; }
        public StopBits StopBits { get; set; }
        public int TimeOut { get; set; }
        public int Delay { get; set; }

        public override string NetworkName { get { return StringLocalizavel("TABITEM_Serial"); } }

        [XmlIgnore]
        public override string ImagePath { get { return @"pack://application:,,,/DorroVik;component/img/Equipamento/32_port.png"; } }

        public SerialNetworkData() : base()
        {
            // Serial networks start with Protocol None. The other subclasses leave Protocol at the
            // enum's zero value.
            this.Type = NetworkDataType.Serial;
            this.Protocol = Protocols.None;
        }
        /// <summary>
        /// Rebuilds a serial network from an array laid out like Arguments: port name, baud rate,
        /// data bits, parity, stop bits, timeout, delay. Fewer than seven items throws
        /// IndexOutOfRangeException, and an element of the wrong type throws InvalidCastException;
        /// numbers must be boxed Int32. Name is set to a fixed localized text, not to anything
        /// taken from args.
        /// </summary>
        public SerialNetworkData(params Object[]args):this()
        {

            this.PortName = (string)args[0];
            this.BaudRate = (Int32)args[1];
            this.DataBits = (Int32)args[2];
            this.Parity = (Parity)args[3];
            this.StopBits = (StopBits)args[4];
            this.TimeOut = (int)args[5];
            this.Delay = (int)args[6];
            this.Name = StringLocalizavel("PROJETOS_RedeConexaoRapida");
        }
        public override string StringInfo
        {
            get { return String.Format("{0}, {1}, {2}, {3}", PortName, BaudRate, GetFormat(DataBits,Parity, StopBits), Protocol.ToString()); }
        }

        public override string LongStringInfo
        {
            // One labelled line per setting, separated by '\n', for the list item's
            // LongDescription.
            get { return StringLocalizavel("TXT_NomeRedeSerial") + ": " + this.Name + '\n' +
                StringLocalizavel("TXT_PortaCOM") + ": " + this.PortName +
                String.Format("\n{0}: {1}", StringLocalizavel("CBX_BaudRate"), this.BaudRate) + '\n' +
                StringLocalizavel("CBX_Formato") + ": " + GetFormat(DataBits, Parity, StopBits) + '\n' +
                StringLocalizavel("TXT_Protocol") + ": " + this.Protocol.ToString();
            }
        }

        public string ShortPrettyName { get { return PortName; } }

        public override PhysicalLayerBase AsCommunication()
        {
            // The result is whatever PhysicalLayerManager returns for this layer type and argument
            // set.
            return PhysicalLayerManager.Instance.GetPhysicalLayer(typeof(SerialCommunication), Arguments);
        }

        public override object[] Arguments
        {
            // Each read builds a new array, in the order the params constructor expects.
            get { return new Object[]{ PortName, BaudRate, DataBits, Parity, StopBits, TimeOut, Delay };}
        }

        internal override Type GetPhysicalLayerType()
        {
            return typeof(SerialCommunication);
        }
    }

    [System.Reflection.Obfuscation(Feature = "renaming")]
    public class EthernetNetworkData : NetworkData
    {
        public int PortNumber { get; set; }

        [XmlIgnore]
        public override string ImagePath { get { return @"pack://application:,,,/DorroVik;component/img/Equipamento/32_Ethernet.png"; } }

        public override string NetworkName { get { return StringLocalizavel("TABITEM_RedesEthernet"); } }

        public EthernetNetworkData() : base()
        {
            this.Type = NetworkDataType.Ethernet;
        }

        public EthernetNetworkData(Object[] args) : this() 
        {
            // Only index 0 is read, and it must be a boxed int.
            this.PortNumber = (int)args[0];
        }

        public override string StringInfo
        {
            get { return String.Format("{0}, {1}", PortNumber, Protocol.ToString()); }
        }

        public override string LongStringInfo
        {
            get { return StringLocalizavel("TXT_NomeRedeEthernet") + ": " + Name + String.Format("\n{0}: {1}",StringLocalizavel("TXT_Porta"), PortNumber) + '\n' +
                StringLocalizavel("TXT_Protocol") + ": " + Protocol.ToString();
            }
        }

        public override PhysicalLayerBase AsCommunication()
        {
            return PhysicalLayerManager.Instance.GetPhysicalLayer(typeof(EthernetCommunication), Arguments);
        }

        public override object[] Arguments
        {
            get { return new Object[]{ PortNumber }; }
        }

        internal override Type GetPhysicalLayerType()
        {
            return typeof(EthernetCommunication);
        }
    }

    [System.Reflection.Obfuscation(Feature = "renaming")]
    public class SerialOverEthernetNetworkData : NetworkData
    {
        public int PortNumber { get; set; }
        public string IP { get; set; }

        public override string NetworkName { get { return StringLocalizavel("REDE_SerialOverEthernet"); } }

        [XmlIgnore]
        public override string ImagePath { get { return @"pack://application:,,,/DorroVik;component/img/Equipamento/32_EthSerial.png"; } }

        public SerialOverEthernetNetworkData()
            : base()
        {
            this.Type = NetworkDataType.SerialOverEthernet;
        }

        public override string StringInfo
        {
            get { return String.Format("{0}, {1}, {2}", IP, PortNumber, Protocol.ToString()); }
        }

        public override string LongStringInfo
        {
            get
            {
                return StringLocalizavel("TXT_NomeRedeEthernet") + ": " + Name + '\n' +
                StringLocalizavel("TXT_EnderecoIP") + ": " + IP + String.Format("\n{0}: {1}", StringLocalizavel("TXT_Porta"), PortNumber) + '\n' +
                StringLocalizavel("TXT_Protocol") + ": " + Protocol.ToString();
            }
        }

        public override PhysicalLayerBase AsCommunication()
        {
            // Asks for the same EthernetCommunication layer as EthernetNetworkData, but with two
            // arguments (IP, then port) instead of one.
            return PhysicalLayerManager.Instance.GetPhysicalLayer(typeof(EthernetCommunication), Arguments);
        }

        public override object[] Arguments
        {
            get { return new Object[]{IP, PortNumber}; }
        }

        internal override Type GetPhysicalLayerType()
        {
            return typeof(EthernetCommunication);
        }
    }

    [System.Reflection.Obfuscation(Feature = "renaming")]
    public class PVCommunicationNetworkData : NetworkData
    {
        public String ServerAddress { get; set; }
        public int ServerPort { get; set; }
        public String Username { get; set; }
        public String Password { get; set; }
        public string ServiceName { get; set; }

        [XmlIgnore]
        public override string ImagePath { get { return @"pack://application:,,,/DorroVik;component/img/Equipamento/32_Ethernet.png"; } }

        public override string NetworkName { get { return StringLocalizavel("TABITEM_RedesPVCommunication"); } }

        public PVCommunicationNetworkData() : base() { this.Type = NetworkDataType.PVCommunication; }

        [Obfuscation(Feature ="renaming")]
        public void Initialize(int id, Protocols prot, int port, string address, string svcName)
        {
            this.ID = id; this.Protocol = prot;
            this.ServerPort = port; this.ServerAddress = address;
            this.ServiceName = svcName;
        }

        public override PhysicalLayerBase AsCommunication()
        {
            return PhysicalLayerManager.Instance.GetPhysicalLayer(typeof(PVCommunication), Arguments);
        }

        internal override Type GetPhysicalLayerType()
        {
            return typeof(PVCommunication);
        }

        public override object[] Arguments
        {
            // The credentials sit between the port and the service name. PVCommunication receives
            // the values in exactly this order.
            get { return new Object[] { ServerAddress, ServerPort, Username, Password, ServiceName }; }
        }

        public override string StringInfo
        {
            // Username "op", ServerAddress "srv" and ServerPort 8080 give "op@srv:8080". A null
            // Username makes the text start with "@".
            get { return String.Format("{0}@{1}:{2}", Username, ServerAddress, ServerPort); }
        }

        public override string LongStringInfo
        {
            // Gives the same text as StringInfo, so the short and long descriptions match.
            get { return StringInfo; }
        }
    }
}
