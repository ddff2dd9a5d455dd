namespace DorroVik.AuthenticationSvc
{
    using System;
    using System.Runtime.Serialization;
    using System.ServiceModel;
    using System.ServiceModel.Channels;

    /// <summary>The profile of the signed-in user, as the authentication service keeps it.</summary>
    [DataContract]
    public class UserInfo
    {
        [DataMember] public string Name { get; set; }
        [DataMember] public string Address { get; set; }
        [DataMember] public string Phone { get; set; }
        [DataMember] public string Occupation { get; set; }
        [DataMember] public byte[] Avatar { get; set; }
        [DataMember] public DateTime CreationDate { get; set; }
    }

    /// <summary>WCF client of IAuthenticationSvc.</summary>
    public class AuthenticationSvcClient : ClientBase<IAuthenticationSvc>, IAuthenticationSvc
    {
        public AuthenticationSvcClient(Binding binding, EndpointAddress remoteAddress) : base(binding, remoteAddress)
        {
        }

        public bool Login(string username, string password) { return Channel.Login(username, password); }

        public bool ChangePassword(string username, string newPassword) { return Channel.ChangePassword(username, newPassword); }

        public string GetSession() { return Channel.GetSession(); }

        public bool Logoff() { return Channel.Logoff(); }

        public bool LoginWithSession(string session) { return Channel.LoginWithSession(session); }

        public int GetUserID() { return Channel.GetUserID(); }

        public UserInfo GetUserInfo() { return Channel.GetUserInfo(); }

        public bool UpdateInfo(UserInfo userInfo) { return Channel.UpdateInfo(userInfo); }

        public int CreateNewAccount(string username, string password) { return Channel.CreateNewAccount(username, password); }

        public string GetName() { return Channel.GetName(); }

        public void SendMail() { Channel.SendMail(); }
    }
}
