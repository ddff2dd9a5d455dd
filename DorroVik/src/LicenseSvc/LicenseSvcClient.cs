namespace DorroVik.LicenseSvc
{
    using System.ServiceModel;
    using System.ServiceModel.Channels;

    /// <summary>WCF client of ILicenseSvc.</summary>
    public class LicenseSvcClient : ClientBase<ILicenseSvc>, ILicenseSvc
    {
        public LicenseSvcClient(Binding binding, EndpointAddress remoteAddress) : base(binding, remoteAddress)
        {
        }

        public bool IsSerialNumberValid(int psn) { return Channel.IsSerialNumberValid(psn); }

        public int GetLicenseType(int psn) { return Channel.GetLicenseType(psn); }

        public string SendCIDAndReceiveLIC(string cid) { return Channel.SendCIDAndReceiveLIC(cid); }

        public string SendCIDAndReceiveDemoLICPro(string cid, int version, string data) { return Channel.SendCIDAndReceiveDemoLICPro(cid, version, data); }

        public string SendCIDAndReceiveLICPro(string cid, int version, string data) { return Channel.SendCIDAndReceiveLICPro(cid, version, data); }

        public string SendCIDAndReceiveDemoLIC(string cid) { return Channel.SendCIDAndReceiveDemoLIC(cid); }

        public bool ReleaseLicense(string lic) { return Channel.ReleaseLicense(lic); }

        public bool ReleaseLicensePro(string lic, int version) { return Channel.ReleaseLicensePro(lic, version); }

        public bool ReleasePluginLicense(int pluginID, string lic) { return Channel.ReleasePluginLicense(pluginID, lic); }

        public string GetPluginLicenseInformation(string cid, string lic, int pluginID) { return Channel.GetPluginLicenseInformation(cid, lic, pluginID); }

        public void RemovePluginOrder(int pluginOrderID) { Channel.RemovePluginOrder(pluginOrderID); }

        public bool CheckCIDValidity(string cid) { return Channel.CheckCIDValidity(cid); }
    }
}
