using DorroVik.PluginManagerSvc;
using System.Reflection;

namespace DorroVik.Plugins
{
    [Obfuscation(Feature = "renaming", ApplyToMembers = true)]
    public class PluginID
    {
        public const int PLUGIN_ADFAKE = 0;
        public const int PLUGIN_PASS_RECOVERY_M500 = 1;
        public const int PLUGIN_RENLETO_ID = 20;
        public const int PLUGIN_ERROR_MANAGER = 2;
        public const int PLUGIN_LICENSE_MANAGER = 3;
        public const int PLUGIN_FAR_SIGHT = 21;
        public const int PLUGIN_MB_ANALYZER = 4;
    }
    public class PluginManagerService
    {
        private PluginManagerSvcClient _service;
        public PluginManagerSvcClient Service
        {
            get
            {
                // A faulted WCF client cannot be reused, so a new one replaces it; a client in any
                // other state is returned as it is.
                if (_service == null || _service.State == System.ServiceModel.CommunicationState.Faulted)
                {
                    _service = new PluginManagerSvcClient(Services.CreateWsHttpBinding(0x10000), Services.CreateEndpointAddress("PluginManagerSvc", "https://www.plugin-services.example:443", "svc"));
                    DorroVik.Services.SetCredentialsValidation<DorroVik.PluginManagerSvc.IPluginManagerSvc>(_service);
                }
                return _service;
            }
            private set
            {
                _service = value;
            }
        }

        /// <summary>
        /// Builds the first client and applies credential validation to it.
        /// </summary>
        public PluginManagerService()
        {

            Service = new PluginManagerSvcClient(Services.CreateWsHttpBinding(0x10000), Services.CreateEndpointAddress("PluginManagerSvc", "https://www.plugin-services.example:443", "svc"));
            DorroVik.Services.SetCredentialsValidation<DorroVik.PluginManagerSvc.IPluginManagerSvc>(Service);
        }
    }
}
