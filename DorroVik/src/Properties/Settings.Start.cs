using System.Configuration;

namespace DorroVik.Properties
{
    /// <summary>The saved sign-in's password, encrypted.</summary>
    public sealed partial class Settings
    {
        [UserScopedSetting, DefaultSettingValue("")]
        public string LoginPassword { get { return (string)this["LoginPassword"]; } set { this["LoginPassword"] = value; } }
    }
}
