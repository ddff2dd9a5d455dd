/*
 * Holds one WCF client for the authentication service and hands it out through Service, which
 * rebuilds the client whenever it is missing or its channel has faulted. The constructor and the
 * getter build it the same way: a WS-HTTP binding, the "AuthenticationSvc" endpoint, then
 * credential validation on the new client.
 */
using System.ServiceModel;

namespace DorroVik
{
    internal class AuthService
    {
        private AuthenticationSvc.AuthenticationSvcClient _service;
        public AuthenticationSvc.AuthenticationSvcClient Service
        {
            get
            {
                // A faulted channel can't be reused, so a fresh client replaces it instead of
                // letting every later call fail.
                if (_service == null || _service.State == CommunicationState.Faulted)
                {
                    _service = new AuthenticationSvc.AuthenticationSvcClient(Services.CreateWsHttpBinding(), Services.CreateEndpointAddress("AuthenticationSvc"));
                    Services.SetCredentialsValidation<AuthenticationSvc.IAuthenticationSvc>(_service);
                }
                return _service;
            }
            private set
            {
                _service = value;
            }
        }

        public AuthService()
        {
            this.Service = new AuthenticationSvc.AuthenticationSvcClient(Services.CreateWsHttpBinding(), Services.CreateEndpointAddress("AuthenticationSvc"));
            Services.SetCredentialsValidation<AuthenticationSvc.IAuthenticationSvc>(this.Service);
        }
    }
}
