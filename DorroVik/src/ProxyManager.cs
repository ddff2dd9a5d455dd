using System.Diagnostics;
using System.Net;

namespace DorroVik
{
    /// <summary>
    /// The proxy that the program's web and service requests go through, as the proxy preferences set it
    /// (Settings.ProxyOption and the Proxy* entries).
    /// </summary>
    public static class ProxyManager
    {
        public enum PROXY_OPTION
        {
            NO_PROXY,
            SYSTEM_PROXY,
            MANUAL_PROXY
        }

        /// <summary>The proxy for requests to <paramref name="url"/>, or to any address when it is null.</summary>
        public static IWebProxy GetSystemProxy(string url = null)
        {
            var settings = Properties.Settings.Default;
            IWebProxy proxy;
            switch (settings.ProxyOption)
            {
                case PROXY_OPTION.SYSTEM_PROXY:
                    proxy = WebRequest.GetSystemWebProxy();
                    if (url != null && !proxy.IsBypassed(new System.Uri(url)))
                        proxy = new WebProxy(proxy.GetProxy(new System.Uri(url)));
                    break;
                case PROXY_OPTION.MANUAL_PROXY:
                    proxy = new WebProxy(settings.ProxyAddress, settings.ProxyPort);
                    if (!settings.ProxyUseSystemCredentials && !string.IsNullOrEmpty(settings.ProxyUser))
                    {
                        proxy.Credentials = new NetworkCredential(settings.ProxyUser, ProxyGrid.ProxyPassword);
                        return proxy;
                    }
                    break;
                default:
                    return new WebProxy();
            }
            if (settings.ProxyUseSystemCredentials)
                proxy.Credentials = CredentialCache.DefaultCredentials;
            return proxy;
        }

        /// <summary>Opens the connection settings of the system's Internet options.</summary>
        public static void OpenSystemProxySettings()
        {
            Process.Start("rundll32.exe", "inetcpl.cpl,LaunchConnectionDialog");
        }
    }
}
