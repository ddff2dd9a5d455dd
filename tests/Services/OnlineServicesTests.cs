using System;
using System.Collections.Generic;
using System.ServiceModel;
using DorroVik.AuthenticationSvc;
using DorroVik.LicenseSvc;
using Xunit;

namespace DorroVik.Tests.Services
{
    /// <summary>
    /// The clients of the sign-in and licence services against their stand-ins (stubs/OnlineServices) on this machine.
    /// Their contracts need a session: the stand-ins serve them on net.tcp, which Mono has.
    /// </summary>
    public class OnlineServicesTests : IDisposable
    {
        private readonly string _tcp = string.Format("net.tcp://localhost:{0}", LocalServer.FreePort());
        private readonly List<ServiceHost> _hosts;

        public OnlineServicesTests()
        {
            OnlineServices.AuthenticationSvc.Accounts["ana"] = "s3nha";
            _hosts = OnlineServices.Host.Start(string.Format("http://localhost:{0}", LocalServer.FreePort()), _tcp);
        }

        public void Dispose()
        {
            _hosts.ForEach(h => h.Abort());
        }

        private EndpointAddress Address(string service)
        {
            return new EndpointAddress(string.Format("{0}/svc/{1}.svc", service == "LicenseSvc" ? OnlineServices.Host.NextPort(_tcp) : _tcp, service));
        }

        [Fact]
        public void Sign_in_opens_a_session_and_wrong_credentials_are_refused()
        {
            var client = new AuthenticationSvcClient(new NetTcpBinding(SecurityMode.None), Address("AuthenticationSvc"));

            Assert.False(client.Login("ana", "errada"));
            Assert.False(client.Login("joao", "s3nha"));
            Assert.True(client.Login("ana", "s3nha"));
            string session = client.GetSession();
            Assert.False(string.IsNullOrEmpty(session));
            Assert.Equal("ana", client.GetName());
            Assert.True(client.UpdateInfo(new UserInfo { Name = "Ana Souza", Phone = "(11) 98765-4321" }));
            Assert.Equal("(11) 98765-4321", client.GetUserInfo().Phone);

            var other = new AuthenticationSvcClient(new NetTcpBinding(SecurityMode.None), Address("AuthenticationSvc"));
            Assert.True(other.LoginWithSession(session));
            Assert.True(client.Logoff());
            Assert.False(new AuthenticationSvcClient(new NetTcpBinding(SecurityMode.None), Address("AuthenticationSvc")).LoginWithSession(session));
        }

        [Fact]
        public void The_licence_server_refuses_every_client_code()
        {
            var client = new LicenseSvcClient(new NetTcpBinding(SecurityMode.None), Address("LicenseSvc"));

            Assert.False(client.CheckCIDValidity("AAAAAAAAAAA-BBBBBBBBBBB"));
            Assert.False(client.IsSerialNumberValid(123456789));
            Assert.Equal(string.Empty, client.SendCIDAndReceiveLIC("AAAAAAAAAAA-BBBBBBBBBBB"));
        }
    }
}
