/*
 * Wraps a login session to the selling service. The constructor logs in with the session string,
 * and the Service property logs in again whenever the client is missing, faulted or
 * unauthenticated. The base class timer pings through that property.
 */
using System;
using DorroVik.SellingSvc;
using System.ServiceModel;

namespace DorroVik
{
    public class SellingService : KeepServiceAliveBase
    {
        private String _session;
        private Boolean _auth;
        private SellingSvcClient _service = null;

        public SellingSvcClient Service
        {
            get
            {
                // Every read while unauthenticated retries the login, so callers get null rather
                // than an unauthenticated client.
                if (_service == null || _service.State == CommunicationState.Faulted || !_auth)
                {
                    _auth = this.StartService();
                }

                if (!_auth)
                    return null;

                return _service;
            }
        }

        internal bool IsAuthenticated
        {
            get { return _auth; }
        }

        public SellingService(String session)
        {
            _session = session;
            _auth = StartService();
        }

        protected override bool KeepServiceAlive()
        {
            // Goes through Service, so a faulted channel is reopened first; if login fails,
            // Service is null and the resulting exception makes the base timer call StartService.
            return Service.Ping();
        }

        protected override bool StartService()
        {
            // Each call replaces the client with a new one, using the WS binding and the HTTPS svc
            // address.
            _service = new SellingSvcClient(Services.CreateWsHttpBinding(), Services.CreateEndpointAddress("SellingSvc", true));
            Services.SetCredentialsValidation<DorroVik.SellingSvc.ISellingSvc>(_service);
            return _service.Login(_session);
        }
    }
}
