// Stand-ins for DorroVik's online services (outside this program): connection check, sign-in, licence, error reports.
namespace OnlineServices
{
    using System;
    using System.Collections.Concurrent;
    using System.Collections.Generic;
    using System.Linq;
    using System.ServiceModel;
    using System.Threading;
    using DorroVik.AuthenticationSvc;
    using DorroVik.ConnectionStarterSvc;
    using DorroVik.ErrorReportingSvc;
    using DorroVik.LicenseSvc;

    /// <summary>
    /// Hosts the services at the addresses that Services.URLBuilder gives: "{base}/svc/{name}.svc". The services
    /// without sessions (connection check, error reports) are on basic HTTP at the ServicesAddress setting's base; those
    /// whose contracts need a session (sign-in, licence) on net.tcp, which Mono serves (the program's own secure
    /// binding over HTTPS needs the real servers' certificate): sign-in at the net.tcp base, the licence at the port after.
    /// </summary>
    public static class Host
    {
        /// <summary>usage: OnlineServices [httpBase] [netTcpBase] [user:password ...]</summary>
        public static void Main(string[] args)
        {
            string http = args.Length > 0 ? args[0] : "http://localhost:4024";
            string tcp = args.Length > 1 ? args[1] : "net.tcp://localhost:4025";
            foreach (string account in args.Skip(2))
                AuthenticationSvc.Accounts[account.Split(':')[0]] = account.Substring(account.IndexOf(':') + 1);
            List<ServiceHost> hosts = Start(http, tcp);
            Console.WriteLine("Serving at {0}/svc, {1}/svc and {2}/svc; Enter stops.", http, tcp, NextPort(tcp));
            Console.ReadLine();
            hosts.ForEach(h => h.Close());
        }

        public static List<ServiceHost> Start(string httpBase, string netTcpBase)
        {
            var hosts = new List<ServiceHost>
            {
                Open(typeof(ConnectionStarterSvc), typeof(IConnectionStarterSvc), new BasicHttpBinding(), httpBase),
                Open(typeof(ErrorReportingSvc), typeof(IErrorReportingSvc), new BasicHttpBinding { MaxReceivedMessageSize = 50000000 }, httpBase),
                Open(typeof(AuthenticationSvc), typeof(IAuthenticationSvc), new NetTcpBinding(SecurityMode.None), netTcpBase),
                Open(typeof(LicenseSvc), typeof(ILicenseSvc), new NetTcpBinding(SecurityMode.None), NextPort(netTcpBase))
            };
            return hosts;
        }

        /// <summary>Mono's net.tcp shares no port between services: the licence service is on the next port.</summary>
        public static string NextPort(string baseAddress)
        {
            var uri = new UriBuilder(baseAddress);
            uri.Port++;
            return uri.Uri.ToString().TrimEnd('/');
        }

        private static ServiceHost Open(Type service, Type contract, System.ServiceModel.Channels.Binding binding, string baseAddress)
        {
            var host = new ServiceHost(service);
            host.AddServiceEndpoint(contract, binding, string.Format("{0}/svc/{1}.svc", baseAddress, service.Name));
            host.Open();
            return host;
        }
    }

    /// <summary>The client's clock is valid within the 1 h 30 min of skew that the program's bindings allow.</summary>
    public class ConnectionStarterSvc : IConnectionStarterSvc
    {
        public bool IsTimeInformationValid(DateTime clientTimeStamp)
        {
            return Math.Abs((DateTime.UtcNow - clientTimeStamp.ToUniversalTime()).TotalMinutes) <= 90;
        }
    }

    /// <summary>Keeps the reports sent, numbered from 1 (the ticket); an empty report gets no ticket (0).</summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single)]
    public class ErrorReportingSvc : IErrorReportingSvc
    {
        public static readonly ConcurrentDictionary<int, OccurenceInfo> Occurences = new ConcurrentDictionary<int, OccurenceInfo>();
        public static readonly ConcurrentDictionary<int, byte[]> Logs = new ConcurrentDictionary<int, byte[]>();
        private static int _lastTicket;

        public int CreateOccurence(string cid, byte[] logContents)
        {
            if (logContents == null || logContents.Length == 0)
                return 0;
            int ticket = Interlocked.Increment(ref _lastTicket);
            Logs[ticket] = logContents;
            Occurences[ticket] = new OccurenceInfo { ID = ticket, CID = cid, Date = DateTime.Now };
            return ticket;
        }

        public bool Login(string session) { return AuthenticationSvc.Sessions.ContainsKey(session ?? string.Empty); }
        public bool Logoff() { return true; }
        public OccurenceInfo[] GetOccurenceInfoList() { return Occurences.Values.OrderBy(o => o.ID).ToArray(); }
        public byte[] GetLog(int id) { return Logs.TryGetValue(id, out byte[] log) ? log : null; }
        public void SetObservation(int id, string obs) { if (Occurences.TryGetValue(id, out OccurenceInfo o)) o.Observation = obs; }
        public string GetObservation(int id) { return Occurences.TryGetValue(id, out OccurenceInfo o) ? o.Observation : null; }
        public bool RemoveOccurence(int id) { return Occurences.TryRemove(id, out _) & Logs.TryRemove(id, out _); }
    }

    /// <summary>
    /// Sign-in against the accounts it holds (Accounts: user name to password). A session of the service is one
    /// client; a signed-in client gets a session string that the other services accept.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession)]
    public class AuthenticationSvc : IAuthenticationSvc
    {
        public static readonly ConcurrentDictionary<string, string> Accounts = new ConcurrentDictionary<string, string>();
        public static readonly ConcurrentDictionary<string, string> Sessions = new ConcurrentDictionary<string, string>();
        private static readonly ConcurrentDictionary<string, UserInfo> Profiles = new ConcurrentDictionary<string, UserInfo>();

        private string _user;
        private string _session;

        public bool Login(string username, string password)
        {
            if (username == null || !Accounts.TryGetValue(username, out string known) || known != password)
                return false;
            _user = username;
            _session = Guid.NewGuid().ToString("N");
            Sessions[_session] = username;
            return true;
        }

        public bool LoginWithSession(string session)
        {
            if (session == null || !Sessions.TryGetValue(session, out string user))
                return false;
            _user = user;
            _session = session;
            return true;
        }

        public bool ChangePassword(string username, string newPassword)
        {
            if (_user == null || _user != username)
                return false;
            Accounts[username] = newPassword;
            return true;
        }

        public string GetSession() { return _session; }

        public bool Logoff()
        {
            bool wasIn = _session != null && Sessions.TryRemove(_session, out _);
            _user = _session = null;
            return wasIn;
        }

        public int GetUserID() { return _user == null ? -1 : Accounts.Keys.OrderBy(k => k).ToList().IndexOf(_user) + 1; }

        public UserInfo GetUserInfo()
        {
            return _user == null ? null : Profiles.GetOrAdd(_user, u => new UserInfo { Name = u, CreationDate = DateTime.Today });
        }

        public bool UpdateInfo(UserInfo userInfo)
        {
            if (_user == null)
                return false;
            Profiles[_user] = userInfo;
            return true;
        }

        /// <summary>The new account's ID, or -1 when the name is taken.</summary>
        public int CreateNewAccount(string username, string password)
        {
            return Accounts.TryAdd(username, password) ? Accounts.Keys.OrderBy(k => k).ToList().IndexOf(username) + 1 : -1;
        }

        public string GetName() { return _user == null ? null : GetUserInfo().Name; }

        public void SendMail() { }
    }

    /// <summary>The licence server's stand-in refuses every request: no serial is valid and no licence is issued.</summary>
    public class LicenseSvc : ILicenseSvc
    {
        public bool IsSerialNumberValid(int psn) { return false; }
        public int GetLicenseType(int psn) { return 0; }
        public string SendCIDAndReceiveLIC(string cid) { return string.Empty; }
        public string SendCIDAndReceiveDemoLICPro(string cid, int version, string data) { return string.Empty; }
        public string SendCIDAndReceiveLICPro(string cid, int version, string data) { return string.Empty; }
        public string SendCIDAndReceiveDemoLIC(string cid) { return string.Empty; }
        public bool ReleaseLicense(string lic) { return false; }
        public bool ReleaseLicensePro(string lic, int version) { return false; }
        public bool ReleasePluginLicense(int pluginID, string lic) { return false; }
        public string GetPluginLicenseInformation(string cid, string lic, int pluginID) { return string.Empty; }
        public void RemovePluginOrder(int pluginOrderID) { }
        public bool CheckCIDValidity(string cid) { return false; }
    }
}
