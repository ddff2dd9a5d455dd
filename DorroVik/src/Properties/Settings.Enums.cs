using System.Configuration;

// The settings entries whose types are declared in files of the program outside Properties.
namespace DorroVik.Properties
{
    public sealed partial class Settings
    {
        /// <summary>The answer kept for further download errors ("yes/no to all"); None asks again.</summary>
        [UserScopedSetting, DefaultSettingValue("None")]
        public Controls.MessageWindowResult BehaviorWithDownloadErrors { get { return (Controls.MessageWindowResult)this["BehaviorWithDownloadErrors"]; } set { this["BehaviorWithDownloadErrors"] = value; } }

        [UserScopedSetting, DefaultSettingValue("0")]
        public ProxyManager.PROXY_OPTION ProxyOption { get { return (ProxyManager.PROXY_OPTION)this["ProxyOption"]; } set { this["ProxyOption"] = value; } }
    }
}
