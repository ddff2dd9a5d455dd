namespace DorroVik.SellingSvc
{
    using System.ServiceModel;
    using System.ServiceModel.Channels;

    /// <summary>The selling service's contract: charges for paid downloads.</summary>
    [ServiceContract(ConfigurationName = "SellingSvc.ISellingSvc", SessionMode = SessionMode.Required)]
    public interface ISellingSvc
    {
        [OperationContract] bool Login(string session);
        [OperationContract] bool Ping();

        /// <summary>
        /// Charges the group for the firmware's download; stage 0 reserves the charge before the upgrade, 1 confirms it
        /// after a success and 2 releases it after a failure. False: not charged (not paid).
        /// </summary>
        [OperationContract] bool ChargeFirmwareDownload(int firmwareID, int groupID, int stage);
    }

    /// <summary>WCF client of ISellingSvc.</summary>
    public class SellingSvcClient : ClientBase<ISellingSvc>, ISellingSvc
    {
        public SellingSvcClient(Binding binding, EndpointAddress remoteAddress) : base(binding, remoteAddress)
        {
        }

        public bool Login(string session) { return Channel.Login(session); }
        public bool Ping() { return Channel.Ping(); }
        public bool ChargeFirmwareDownload(int firmwareID, int groupID, int stage) { return Channel.ChargeFirmwareDownload(firmwareID, groupID, stage); }
    }
}
