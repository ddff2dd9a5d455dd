/*
 * Builds service addresses and WCF bindings for the client's remote services and checks
 * connectivity before they are used. URLBuilder joins the configured HTTP or HTTPS base address, a
 * folder and a service name, and the CreateEndpointAddress overloads wrap such URLs with a DNS
 * identity. CreateWsHttpBinding produces a secure-conversation binding over HTTPS and, as a side
 * effect, installs a process-wide server certificate callback. SetCredentialsValidation then pins
 * a given client's service certificate to the stored thumbprint. Connect and IsNetworkAvailable
 * gate calls on a usable network interface and a server-side clock check.
 */
using DorroVik.ConnectionStarterSvc;
using DorroVik.SellingSvc;
using System;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.IdentityModel.Selectors;
using System.Security.Cryptography.X509Certificates;
using System.ServiceModel.Security.Tokens;
using System.ServiceModel.Security;
using System.Xml;
using System.Net;
using System.Windows.Forms;
using System.Net.Security;

namespace DorroVik
{
    [System.Reflection.Obfuscation(Feature = "renaming", ApplyToMembers = true)]
    public static class Services
    {
        public const string POWERMANAGER_URL = "http://www.services.example:4024";
        public const string POWERMANAGER_HTTPS_URL = "https://www.services.example:443";
        public const string FILE_SERVICE = "http://www.services.example:4026";
        internal const string AUTH_ADDRESS = "https://www.services.example:443";
        internal static bool ServicesDebug
        {
            get { return false; }
        }

        /// <summary>
        /// Tolerance of one hour thirty minutes applied to message timestamps by
        /// CreateWsHttpBinding.
        /// </summary>
        private static readonly TimeSpan MAXIMUM_ACCEPTABLE_SERVER_SKEW = new TimeSpan(1, 30, 0);

        public static readonly string CertificateIssuer = "CN=services.example";
        public static readonly string CertificateIdentity = "services.example";
        public static readonly string CertificateThumbprint = "10E552C134BF48215BC4AC9B981CF1B051CE134A";

        public static readonly string UserFeedbackSvcAddress = "UserFeedbackSvc";
        public static readonly string ErrorReportingSvcAddress = "ErrorReportingSvc";
        public static readonly string LicenseSvcAddress = "LicenseSvc";
        public static readonly string ConnectionStarterAddress = "ConnectionStarterSvc";
        public static readonly string StoreAddress = "StoreSvc";

        /// <summary>
        /// The folder goes before the service name. URLBuilder("LicenseSvc", true, "svc") gives
        /// the ServicesHttpsAddress setting (AUTH_ADDRESS by default) + "/svc/LicenseSvc.svc".
        /// </summary>
        public static string URLBuilder(string serviceName, bool isHttps, string folder)
        {
            return string.Format("{0}/{2}/{1}.svc", isHttps ? Properties.Settings.Default.ServicesHttpsAddress : Properties.Settings.Default.ServicesAddress, serviceName, folder);
        }
        public static EndpointAddress CreateEndpointAddress(string svcName, string url, string folder)
        {
            var endpointIdentity = EndpointIdentity.CreateDnsIdentity(CertificateIdentity);
            return new EndpointAddress(new Uri(string.Format("{0}/{1}/{2}.svc", url, folder, svcName)), endpointIdentity);
        }
        
        /// <summary>
        /// A service named by asmx is served over plain HTTP on the services' own port unless default_port is set;
        /// without useSvcSuffix the address ends at the service's name.
        /// </summary>
        public static EndpointAddress CreateEndpointAddress(string address = null, bool isHttps = true, string folder = "svc", bool useSvcSuffix = true, string asmx = null, bool default_port = true)
        {
            var endpointIdentity = EndpointIdentity.CreateDnsIdentity(CertificateIdentity);
            // Passing asmx overrides address, and isHttps then follows default_port, so the
            // caller's isHttps is ignored.
            if (asmx != null)
            {
                address = asmx;
                isHttps = default_port;
            }
            string url = URLBuilder(address, isHttps, folder);
            // Without the suffix the last four characters are cut off, so ".../svc/LicenseSvc.svc"
            // becomes ".../svc/LicenseSvc".
            return new EndpointAddress(new Uri(useSvcSuffix ? url : url.Substring(0, url.Length - ".svc".Length)), endpointIdentity);
        }

        public static System.ServiceModel.Channels.Binding CreateStreamingBinding()
        {
            // Sets the proxy for all WebRequest traffic in the process, not only for this binding.
            WebRequest.DefaultWebProxy = ProxyManager.GetSystemProxy();
            // Streamed MTOM transfer for large payloads. Message, buffer, string and array limits
            // are int.MaxValue minus one, while each read takes at most 8 KB (0x2000).
            return new BasicHttpBinding
            {
                TransferMode = TransferMode.Streamed,
                MaxReceivedMessageSize = 0x7ffffffe,
                MaxBufferSize = 0x7ffffffe,
                ReaderQuotas = new XmlDictionaryReaderQuotas
                {
                    MaxBytesPerRead = 0x2000,
                    MaxStringContentLength = 0x7ffffffe,
                    MaxArrayLength = 0x7ffffffe
                },
                MessageEncoding = WSMessageEncoding.Mtom
            };
        }

        public static System.ServiceModel.Channels.Binding CreateWsHttpBinding(int maxBytesPerRead = 65536)
        {
            WebRequest.DefaultWebProxy = ProxyManager.GetSystemProxy();

            var skew = MAXIMUM_ACCEPTABLE_SERVER_SKEW;

            // Replaces the process-wide callback on every call. A certificate with no SSL policy
            // errors passes. One with errors passes only if it is an X509Certificate2 whose
            // thumbprint and issuer name equal the stored values.
            System.Net.ServicePointManager.ServerCertificateValidationCallback =
                delegate(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors)
                {
                    if (sslPolicyErrors == SslPolicyErrors.None) return true;
                    var cert = certificate as X509Certificate2;
                    if (cert == null) return false;
                    return (cert.Thumbprint == CertificateThumbprint && cert.IssuerName.Name == CertificateIssuer);
                };
            // Secure conversation bootstrapped by SSL negotiation; false means the client needs no
            // certificate of its own.
            var sreb = SecurityBindingElement.CreateSecureConversationBindingElement(
                SecurityBindingElement.CreateSslNegotiationBindingElement(false));
			var transactionBinding = new TransactionFlowBindingElement();
            var encodingBinding = new TextMessageEncodingBindingElement
            {
                ReaderQuotas = new XmlDictionaryReaderQuotas
                    {
                        MaxArrayLength = 0x7ffffffe,
                        MaxBytesPerRead = maxBytesPerRead,
                        MaxNameTableCharCount = 5242880,
                        MaxDepth = 32,
                        MaxStringContentLength = 5242880
                    }
            };
            // Accepts responses up to 50,000,000 bytes. The reader quotas above cap strings and
            // name tables at 5,242,880 characters and nesting at 32 levels.
            var transportBinding = new HttpsTransportBindingElement { MaxReceivedMessageSize = 50000000 };
            var customBinding = new CustomBinding(sreb, transactionBinding, encodingBinding, transportBinding);
            // The symmetric element comes from the secure conversation element. The skew must be
            // set on it and on its bootstrap element, since each checks timestamps on its own
            // messages. Leaving either at the default five minutes would reject clients whose
            // clocks differ by more.
            var sbe = customBinding.Elements.Find<SymmetricSecurityBindingElement>();
            sbe.LocalClientSettings.MaxClockSkew = skew;
            sbe.LocalServiceSettings.MaxClockSkew = skew;
            var binding = ((SecureConversationSecurityTokenParameters)sbe.ProtectionTokenParameters).BootstrapSecurityBindingElement;
            binding.LocalClientSettings.MaxClockSkew = skew;
            binding.LocalServiceSettings.MaxClockSkew = skew;

            // Ten minutes, one minute longer than the nine-minute keep-alive period in
            // KeepServiceAliveBase.
            customBinding.ReceiveTimeout = new TimeSpan(0, 10, 0);
            return customBinding;
        }

        public static System.ServiceModel.Channels.Binding CreateBasicBinding()
        {
            WebRequest.DefaultWebProxy = ProxyManager.GetSystemProxy();
            return new BasicHttpBinding{
				UseDefaultWebProxy = true,
				BypassProxyOnLocal = false
			};
        }

        public static bool Connect()
        {
			// Lifts the per-host connection limit process-wide before anything else, even when the
			// check below returns false.
			System.Net.ServicePointManager.DefaultConnectionLimit = int.MaxValue;
            if (!IsNetworkAvailable()) return false;

            try
            {
                // Uses the plain HTTP ServicesAddress and the basic binding. The server judges the
                // client's current UTC time, and any exception, such as no route or a timeout,
                // yields false.
                var svc = new ConnectionStarterSvcClient(CreateBasicBinding(), new EndpointAddress(URLBuilder(ConnectionStarterAddress, false, "svc")));
                return svc.IsTimeInformationValid(DateTime.UtcNow);
            }
            catch
            {
                return false;
            }
        }

        public static void SetCredentialsValidation<T>(ClientBase<T> service) where T : class
        {
            // Custom mode makes WCF call only the validator below, which checks the thumbprint and
            // nothing else about the certificate.
            service.ClientCredentials.ServiceCertificate.Authentication.CertificateValidationMode = X509CertificateValidationMode.Custom;
            service.ClientCredentials.ServiceCertificate.Authentication.CustomCertificateValidator = new PowerMANAGERCertificateValidator(CertificateThumbprint);
        }

        public static bool IsNetworkAvailable()
        {
            // Zero accepts interfaces of any speed.
            return IsNetworkAvailable(0);
        }

        public static bool IsNetworkAvailable(long minimumSpeed)
        {
            // Quick overall check first. Then the first interface decides that is up, is neither
            // loopback nor tunnel, runs at minimumSpeed bits per second or more, and has no
            // "virtual" in its name or description.
            if (!System.Net.NetworkInformation.NetworkInterface.GetIsNetworkAvailable())
                return false;
            foreach (var ni in System.Net.NetworkInformation.NetworkInterface.GetAllNetworkInterfaces())
            {
                if (ni.OperationalStatus == System.Net.NetworkInformation.OperationalStatus.Up
                    && (ni.NetworkInterfaceType != System.Net.NetworkInformation.NetworkInterfaceType.Loopback
                    && ni.NetworkInterfaceType != System.Net.NetworkInformation.NetworkInterfaceType.Tunnel)
                    && ni.Speed >= minimumSpeed
                    && ni.Description.IndexOf("virtual", StringComparison.OrdinalIgnoreCase) < 0
                    && ni.Name.IndexOf("virtual", StringComparison.OrdinalIgnoreCase) < 0
                    && !ni.Description.Equals("Microsoft Loopback Adapter", StringComparison.OrdinalIgnoreCase))
                {
                    return true;
                }
            }
            // No qualifying interface, including an empty list, means no network.
            return false;
        }
    }

    public class PowerMANAGERCertificateValidator : X509CertificateValidator
    {
        private string allowedThumbprint;
        public PowerMANAGERCertificateValidator(string allowedThumbprint)
        {
            // A null thumbprint fails at construction rather than at each validation.
            this.allowedThumbprint = allowedThumbprint ?? throw new ArgumentNullException("Must have a valid thumbprint");
        }
        public override void Validate(X509Certificate2 certificate)
        {
            if (certificate == null) throw new ArgumentNullException("Certificate was not found.");
            // Ordinal, case-sensitive comparison with X509Certificate2.Thumbprint, which is
            // upper-case hex, so the stored value must be upper-case without spaces.
            if (allowedThumbprint != certificate.Thumbprint)
            {
                throw new System.IdentityModel.Tokens.SecurityTokenValidationException("Certificate does not have a valid thumbprint.");
            }
        }

    }

}
