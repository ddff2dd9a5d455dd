namespace DorroVik.ErrorReportingSvc {
    using System;

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(ConfigurationName="ErrorReportingSvc.IErrorReportingSvc")]
    public interface IErrorReportingSvc {

        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IErrorReportingSvc/CreateOccurence", ReplyAction="http://tempuri.org/IErrorReportingSvc/CreateOccurenceResponse")]
        int CreateOccurence(string cid, byte[] logContents);

        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IErrorReportingSvc/Login", ReplyAction="http://tempuri.org/IErrorReportingSvc/LoginResponse")]
        bool Login(string session);

        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IErrorReportingSvc/Logoff", ReplyAction="http://tempuri.org/IErrorReportingSvc/LogoffResponse")]
        bool Logoff();

        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IErrorReportingSvc/GetOccurenceInfoList", ReplyAction="http://tempuri.org/IErrorReportingSvc/GetOccurenceInfoListResponse")]
        OccurenceInfo[] GetOccurenceInfoList();

        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IErrorReportingSvc/GetLog", ReplyAction="http://tempuri.org/IErrorReportingSvc/GetLogResponse")]
        byte[] GetLog(int id);

        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IErrorReportingSvc/SetObservation", ReplyAction="http://tempuri.org/IErrorReportingSvc/SetObservationResponse")]
        void SetObservation(int id, string obs);

        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IErrorReportingSvc/GetObservation", ReplyAction="http://tempuri.org/IErrorReportingSvc/GetObservationResponse")]
        string GetObservation(int id);

        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IErrorReportingSvc/RemoveOccurence", ReplyAction="http://tempuri.org/IErrorReportingSvc/RemoveOccurenceResponse")]
        bool RemoveOccurence(int id);
    }
}
