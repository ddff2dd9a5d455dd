namespace DorroVik.AuthenticationSvc {
    using System;

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(ConfigurationName="AuthenticationSvc.IAuthenticationSvc", SessionMode=System.ServiceModel.SessionMode.Required)]
    public interface IAuthenticationSvc {

        [System.ServiceModel.OperationContractAttribute(ProtectionLevel=System.Net.Security.ProtectionLevel.EncryptAndSign, Action="http://tempuri.org/IAuthenticationSvc/Login", ReplyAction="http://tempuri.org/IAuthenticationSvc/LoginResponse")]
        bool Login(string username, string password);

        [System.ServiceModel.OperationContractAttribute(ProtectionLevel=System.Net.Security.ProtectionLevel.EncryptAndSign, Action="http://tempuri.org/IAuthenticationSvc/ChangePassword", ReplyAction="http://tempuri.org/IAuthenticationSvc/ChangePasswordResponse")]
        bool ChangePassword(string username, string newPassword);

        [System.ServiceModel.OperationContractAttribute(ProtectionLevel=System.Net.Security.ProtectionLevel.EncryptAndSign, Action="http://tempuri.org/IAuthenticationSvc/GetSession", ReplyAction="http://tempuri.org/IAuthenticationSvc/GetSessionResponse")]
        string GetSession();

        [System.ServiceModel.OperationContractAttribute(IsTerminating=true, ProtectionLevel=System.Net.Security.ProtectionLevel.EncryptAndSign, Action="http://tempuri.org/IAuthenticationSvc/Logoff", ReplyAction="http://tempuri.org/IAuthenticationSvc/LogoffResponse")]
        bool Logoff();

        [System.ServiceModel.OperationContractAttribute(ProtectionLevel=System.Net.Security.ProtectionLevel.EncryptAndSign, Action="http://tempuri.org/IAuthenticationSvc/LoginWithSession", ReplyAction="http://tempuri.org/IAuthenticationSvc/LoginWithSessionResponse")]
        bool LoginWithSession(string session);

        [System.ServiceModel.OperationContractAttribute(ProtectionLevel=System.Net.Security.ProtectionLevel.EncryptAndSign, Action="http://tempuri.org/IAuthenticationSvc/GetUserID", ReplyAction="http://tempuri.org/IAuthenticationSvc/GetUserIDResponse")]
        int GetUserID();

        [System.ServiceModel.OperationContractAttribute(ProtectionLevel=System.Net.Security.ProtectionLevel.EncryptAndSign, Action="http://tempuri.org/IAuthenticationSvc/GetUserInfo", ReplyAction="http://tempuri.org/IAuthenticationSvc/GetUserInfoResponse")]
        UserInfo GetUserInfo();

        [System.ServiceModel.OperationContractAttribute(ProtectionLevel=System.Net.Security.ProtectionLevel.EncryptAndSign, Action="http://tempuri.org/IAuthenticationSvc/UpdateInfo", ReplyAction="http://tempuri.org/IAuthenticationSvc/UpdateInfoResponse")]
        bool UpdateInfo(UserInfo userInfo);

        [System.ServiceModel.OperationContractAttribute(ProtectionLevel=System.Net.Security.ProtectionLevel.EncryptAndSign, Action="http://tempuri.org/IAuthenticationSvc/CreateNewAccount", ReplyAction="http://tempuri.org/IAuthenticationSvc/CreateNewAccountResponse")]
        int CreateNewAccount(string username, string password);

        [System.ServiceModel.OperationContractAttribute(ProtectionLevel=System.Net.Security.ProtectionLevel.EncryptAndSign, Action="http://tempuri.org/IAuthenticationSvc/GetName", ReplyAction="http://tempuri.org/IAuthenticationSvc/GetNameResponse")]
        string GetName();

        [System.ServiceModel.OperationContractAttribute(ProtectionLevel=System.Net.Security.ProtectionLevel.EncryptAndSign, Action="http://tempuri.org/IAuthenticationSvc/SendMail", ReplyAction="http://tempuri.org/IAuthenticationSvc/SendMailResponse")]
        void SendMail();
    }
}
