namespace DorroVik.ManagementSvc
{
    using System.Runtime.Serialization;
    using System.ServiceModel;
    using System.ServiceModel.Channels;

    /// <summary>A group or domain that the user belongs to, with the user's role in it and its credits.</summary>
    [DataContract]
    public class UserGroupDesc
    {
        [DataMember] public int GroupID { get; set; }
        [DataMember] public string GroupName { get; set; }
        /// <summary>0: a domain; 1: a group of a domain.</summary>
        [DataMember] public int GroupType { get; set; }
        [DataMember] public int Role { get; set; }
        /// <summary>0: spends the domain's credits; 1: the group's own.</summary>
        [DataMember] public int DebitMode { get; set; }
        [DataMember] public int Credits { get; set; }

        public override string ToString()
        {
            return GroupName;
        }
    }

    /// <summary>A user of the domain, with the user's role in it.</summary>
    [DataContract]
    public class UsersInDomainDesc
    {
        [DataMember] public string UserName { get; set; }
        [DataMember] public int RoleInDomain { get; set; }
    }

    /// <summary>A role that the signed-in user may grant to a new user.</summary>
    [DataContract]
    public class GrantableRole
    {
        [DataMember] public int RoleID { get; set; }
        [DataMember] public string RoleName { get; set; }
        [DataMember] public bool IsGranted { get; set; }
    }

    /// <summary>The management service's contract: groups, domains, users and credits.</summary>
    [ServiceContract(ConfigurationName = "ManagementSvc.IOmniCALManagementSvc", SessionMode = SessionMode.Required)]
    public interface IOmniCALManagementSvc
    {
        [OperationContract] bool Login(string session);
        [OperationContract] bool Ping();
        [OperationContract] UserGroupDesc[] LoadUserGroupRoles();
        [OperationContract] UsersInDomainDesc[] LoadGroupUsers(int groupID);
        [OperationContract] UsersInDomainDesc[] LoadListOfUsers(bool includeMyself);
        [OperationContract] GrantableRole[] GrantableRoles();
        [OperationContract] int CreateNewUser(string userName, GrantableRole[] roles, int roleInDomain, bool isAdmin);
        [OperationContract] int CreateGroup(string groupName, string newAdmin, bool isDomain, bool includeMyself);
        [OperationContract] int AddUserToGroup(string userName, int groupID, int role);
        [OperationContract] int RemoveUserFromDomain(string userName);
        [OperationContract] int RemoveGroup(int groupID);
        [OperationContract] int GetCreditsAmount(int groupID);
        [OperationContract] int TransferBetweenGroups(int originGroupID, int targetGroupID, int amount);
        [OperationContract] int ChangeCreditDistMode(int groupID, int mode);
    }

    /// <summary>WCF client of IOmniCALManagementSvc.</summary>
    public class OmniCALManagementSvcClient : ClientBase<IOmniCALManagementSvc>, IOmniCALManagementSvc
    {
        public OmniCALManagementSvcClient(Binding binding, EndpointAddress remoteAddress) : base(binding, remoteAddress)
        {
        }

        public bool Login(string session) { return Channel.Login(session); }
        public bool Ping() { return Channel.Ping(); }
        public UserGroupDesc[] LoadUserGroupRoles() { return Channel.LoadUserGroupRoles(); }
        public UsersInDomainDesc[] LoadGroupUsers(int groupID) { return Channel.LoadGroupUsers(groupID); }
        public UsersInDomainDesc[] LoadListOfUsers(bool includeMyself) { return Channel.LoadListOfUsers(includeMyself); }
        public GrantableRole[] GrantableRoles() { return Channel.GrantableRoles(); }
        public int CreateNewUser(string userName, GrantableRole[] roles, int roleInDomain, bool isAdmin) { return Channel.CreateNewUser(userName, roles, roleInDomain, isAdmin); }
        public int CreateGroup(string groupName, string newAdmin, bool isDomain, bool includeMyself) { return Channel.CreateGroup(groupName, newAdmin, isDomain, includeMyself); }
        public int AddUserToGroup(string userName, int groupID, int role) { return Channel.AddUserToGroup(userName, groupID, role); }
        public int RemoveUserFromDomain(string userName) { return Channel.RemoveUserFromDomain(userName); }
        public int RemoveGroup(int groupID) { return Channel.RemoveGroup(groupID); }
        public int GetCreditsAmount(int groupID) { return Channel.GetCreditsAmount(groupID); }
        public int TransferBetweenGroups(int originGroupID, int targetGroupID, int amount) { return Channel.TransferBetweenGroups(originGroupID, targetGroupID, amount); }
        public int ChangeCreditDistMode(int groupID, int mode) { return Channel.ChangeCreditDistMode(groupID, mode); }
    }
}
