namespace PowerManagerUpdater
{
    using System;
    using System.Security.Cryptography;
    using System.ServiceModel;
    using System.Text;
    using DorroVik.PowerManagerUpdaterSvc;

    /// <summary>
    /// Opens the update service at the address of Settings.UpdaterServiceAddress, and opens it again
    /// after a fault.
    /// </summary>
    public class UpdaterService
    {
        private PowerManagerUpdaterSvcClient _service;

        private int _code = 0;

        public PowerManagerUpdaterSvcClient Service
        {
            get
            {
                if (_service == null || _service.State == CommunicationState.Faulted)
                {
                    var binding = new BasicHttpBinding { MaxReceivedMessageSize = 20000000 };
                    binding.ReaderQuotas.MaxArrayLength = int.MaxValue;
                    _service = new PowerManagerUpdaterSvcClient(binding, new EndpointAddress(Properties.Settings.Default.UpdaterServiceAddress));
                }
                return _service;
            }
        }

        public string Hash
        {
            get
            {
                using (MD5 md5 = MD5.Create())
                    return BitConverter.ToString(md5.ComputeHash(Encoding.UTF8.GetBytes(_code.ToString()))).Replace("-", "");
            }
        }
    }
}
