using System.Configuration;

namespace DorroVik.Properties
{
    /// <summary>
    /// Where the online services are (Services.URLBuilder) and the welcome screen's feeds are read from; set them to
    /// point the program at the stand-ins of stubs/OnlineServices.
    /// </summary>
    public sealed partial class Settings
    {
        [UserScopedSetting, DefaultSettingValue("http://www.services.example:4024")]
        public string ServicesAddress { get { return (string)this["ServicesAddress"]; } set { this["ServicesAddress"] = value; } }

        [UserScopedSetting, DefaultSettingValue("https://www.services.example:443")]
        public string ServicesHttpsAddress { get { return (string)this["ServicesHttpsAddress"]; } set { this["ServicesHttpsAddress"] = value; } }

        [UserScopedSetting, DefaultSettingValue("http://www.newsportal.example/br/informativos/noticias/feed/")]
        public string NewsFeedAddress { get { return (string)this["NewsFeedAddress"]; } set { this["NewsFeedAddress"] = value; } }

        [UserScopedSetting, DefaultSettingValue("http://weather.service.msn.com/data.aspx")]
        public string WeatherServiceAddress { get { return (string)this["WeatherServiceAddress"]; } set { this["WeatherServiceAddress"] = value; } }
    }
}
