namespace DorroVik.LicenseSvc {
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(ConfigurationName="LicenseSvc.ILicenseSvc", SessionMode=System.ServiceModel.SessionMode.Required)]
    public interface ILicenseSvc {
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ILicenseSvc/IsSerialNumberValid", ReplyAction="http://tempuri.org/ILicenseSvc/IsSerialNumberValidResponse")]
        bool IsSerialNumberValid(int psn);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ILicenseSvc/GetLicenseType", ReplyAction="http://tempuri.org/ILicenseSvc/GetLicenseTypeResponse")]
        int GetLicenseType(int psn);
        
        [System.ServiceModel.OperationContractAttribute(IsTerminating=true, Action="http://tempuri.org/ILicenseSvc/SendCIDAndReceiveLIC", ReplyAction="http://tempuri.org/ILicenseSvc/SendCIDAndReceiveLICResponse")]
        string SendCIDAndReceiveLIC(string cid);
        
        [System.ServiceModel.OperationContractAttribute(IsTerminating=true, Action="http://tempuri.org/ILicenseSvc/SendCIDAndReceiveDemoLICPro", ReplyAction="http://tempuri.org/ILicenseSvc/SendCIDAndReceiveDemoLICProResponse")]
        string SendCIDAndReceiveDemoLICPro(string cid, int version, string data);
        
        [System.ServiceModel.OperationContractAttribute(IsTerminating=true, Action="http://tempuri.org/ILicenseSvc/SendCIDAndReceiveLICPro", ReplyAction="http://tempuri.org/ILicenseSvc/SendCIDAndReceiveLICProResponse")]
        string SendCIDAndReceiveLICPro(string cid, int version, string data);
        
        [System.ServiceModel.OperationContractAttribute(IsTerminating=true, Action="http://tempuri.org/ILicenseSvc/SendCIDAndReceiveDemoLIC", ReplyAction="http://tempuri.org/ILicenseSvc/SendCIDAndReceiveDemoLICResponse")]
        string SendCIDAndReceiveDemoLIC(string cid);
        
        [System.ServiceModel.OperationContractAttribute(IsTerminating=true, Action="http://tempuri.org/ILicenseSvc/ReleaseLicense", ReplyAction="http://tempuri.org/ILicenseSvc/ReleaseLicenseResponse")]
        bool ReleaseLicense(string lic);
        
        [System.ServiceModel.OperationContractAttribute(IsTerminating=true, Action="http://tempuri.org/ILicenseSvc/ReleaseLicensePro", ReplyAction="http://tempuri.org/ILicenseSvc/ReleaseLicenseProResponse")]
        bool ReleaseLicensePro(string lic, int version);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ILicenseSvc/ReleasePluginLicense", ReplyAction="http://tempuri.org/ILicenseSvc/ReleasePluginLicenseResponse")]
        bool ReleasePluginLicense(int pluginID, string lic);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ILicenseSvc/GetPluginLicenseInformation", ReplyAction="http://tempuri.org/ILicenseSvc/GetPluginLicenseInformationResponse")]
        string GetPluginLicenseInformation(string cid, string lic, int pluginID);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ILicenseSvc/RemovePluginOrder", ReplyAction="http://tempuri.org/ILicenseSvc/RemovePluginOrderResponse")]
        void RemovePluginOrder(int pluginOrderID);
        
        [System.ServiceModel.OperationContractAttribute(IsTerminating=true, Action="http://tempuri.org/ILicenseSvc/CheckCIDValidity", ReplyAction="http://tempuri.org/ILicenseSvc/CheckCIDValidityResponse")]
        bool CheckCIDValidity(string cid);
    }
}
