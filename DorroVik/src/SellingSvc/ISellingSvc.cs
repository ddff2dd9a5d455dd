using System.Runtime.Serialization;
using System.ServiceModel;
using System.ServiceModel.Channels;

namespace DorroVik.SellingSvc
{
    /// <summary>A firmware update that the selling service offers for an equipment.</summary>
    [DataContract]
    public class FirmwareUpdateInfo
    {
        [DataMember] public int ID { get; set; }
        [DataMember] public string Factory { get; set; }
        [DataMember] public int EquipmentID { get; set; }
        [DataMember] public int ModelID { get; set; }
        [DataMember] public string Version { get; set; }
    }

    /// <summary>The selling service's contract, as SellingService and the firmware upgrade call it.</summary>
    [ServiceContract(ConfigurationName = "SellingSvc.ISellingSvc")]
    public interface ISellingSvc
    {
        /// <summary>Opens the service for a session of the authentication service.</summary>
        [OperationContract(Action = "http://tempuri.org/ISellingSvc/Login", ReplyAction = "http://tempuri.org/ISellingSvc/LoginResponse")]
        bool Login(string session);

        [OperationContract(Action = "http://tempuri.org/ISellingSvc/Ping", ReplyAction = "http://tempuri.org/ISellingSvc/PingResponse")]
        bool Ping();

        /// <summary>
        /// Charges a group for a firmware download; mode: 0 to take the credit before an upgrade, 1
        /// when it succeeded, 2 when it failed or was cancelled. False: not charged (not paid).
        /// </summary>
        [OperationContract(Action = "http://tempuri.org/ISellingSvc/ChargeFirmwareDownload", ReplyAction = "http://tempuri.org/ISellingSvc/ChargeFirmwareDownloadResponse")]
        bool ChargeFirmwareDownload(int firmwareID, int groupID, int mode);

        /// <summary>The updates for an equipment that runs the given firmware.</summary>
        [OperationContract(Action = "http://tempuri.org/ISellingSvc/GetFirmwareUpdates", ReplyAction = "http://tempuri.org/ISellingSvc/GetFirmwareUpdatesResponse")]
        FirmwareUpdateInfo[] GetFirmwareUpdates(string firmware, int equipmentID, int modelID, string factory);

        /// <summary>The firmware file of an update.</summary>
        [OperationContract(Action = "http://tempuri.org/ISellingSvc/DownloadFirmware", ReplyAction = "http://tempuri.org/ISellingSvc/DownloadFirmwareResponse")]
        byte[] DownloadFirmware(int firmwareID);
    }

    /// <summary>WCF client of ISellingSvc.</summary>
    public class SellingSvcClient : ClientBase<ISellingSvc>, ISellingSvc
    {
        public SellingSvcClient(Binding binding, EndpointAddress remoteAddress) : base(binding, remoteAddress)
        {
        }

        public bool Login(string session)
        {
            return Channel.Login(session);
        }

        public bool Ping()
        {
            return Channel.Ping();
        }

        public bool ChargeFirmwareDownload(int firmwareID, int groupID, int mode)
        {
            return Channel.ChargeFirmwareDownload(firmwareID, groupID, mode);
        }

        public FirmwareUpdateInfo[] GetFirmwareUpdates(string firmware, int equipmentID, int modelID, string factory)
        {
            return Channel.GetFirmwareUpdates(firmware, equipmentID, modelID, factory);
        }

        public byte[] DownloadFirmware(int firmwareID)
        {
            return Channel.DownloadFirmware(firmwareID);
        }
    }
}
