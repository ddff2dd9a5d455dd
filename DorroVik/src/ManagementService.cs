/*
 * Wraps the management service client for one login session. Service starts the client lazily, and
 * StartService creates it, attaches credential validation and logs in with the stored session. The
 * keep-alive hook pings through Service, so a faulted client is rebuilt and logged in again before
 * the ping is sent.
 */
using DorroVik.ManagementSvc;
using System.ServiceModel;

namespace DorroVik
{
    public class ManagementService : KeepServiceAliveBase
    {
        string _session;

        private OmniCALManagementSvcClient _service;
        public OmniCALManagementSvcClient Service
        {
            get
            {
                // The login result that StartService returns is ignored here; the new client is
                // handed back either way.
                if (_service == null || _service.State == CommunicationState.Faulted)
                    this.StartService();
                return _service;
            }
        }

        public ManagementService(string session)
        {
            this._session = session;
        }

        protected override bool KeepServiceAlive()
        {
            return Service.Ping();
        }

        protected override bool StartService()
        {
            _service = new OmniCALManagementSvcClient(Services.CreateWsHttpBinding(), Services.CreateEndpointAddress("OmniCALManagementSvc", useSvcSuffix: true));
            Services.SetCredentialsValidation<ManagementSvc.IOmniCALManagementSvc>(_service);
            return _service.Login(_session);
        }
    }
}
