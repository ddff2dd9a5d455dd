using System.Configuration;

namespace DorroVik.Properties
{
    /// <summary>The settings of the program's start: the proxy choice and the saved sign-in.</summary>
    public sealed partial class Settings
    {
        [UserScopedSetting, DefaultSettingValue("SYSTEM_PROXY")]
        public ProxyManager.PROXY_OPTION ProxyOption { get { return (ProxyManager.PROXY_OPTION)this["ProxyOption"]; } set { this["ProxyOption"] = value; } }

        [UserScopedSetting, DefaultSettingValue("")]
        public string LoginPassword { get { return (string)this["LoginPassword"]; } set { this["LoginPassword"] = value; } }
    }
}
