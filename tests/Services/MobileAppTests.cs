using System.IO;
using System.Linq;
using System.ServiceModel;
using DorroVik.mobileApp;
using DorroVik.PowerManagerUpdaterSvc;
using DorroVik.Properties;
using Xunit;

namespace DorroVik.Tests.Services
{
    /// <summary>The mobile app installer's download: the app's file from the update service (its stand-in) at the services' address.</summary>
    public class MobileAppTests
    {
        [Fact]
        public void The_app_is_downloaded_from_the_update_service_at_the_services_address()
        {
            string folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;
            byte[] apk = Enumerable.Range(0, 70000).Select(i => (byte)(i * 7)).ToArray();
            File.WriteAllBytes(Path.Combine(folder, "DorroVikMobile.apk"), apk);
            string http = string.Format("http://localhost:{0}", LocalServer.FreePort());
            ServiceHost host = UpdateServer.UpdateServer.Start(folder, http + "/svc/PowerManagerUpdaterSvc.svc");
            try
            {
                Settings.Default.ServicesAddress = http;

                DownloadOutput output = new MobileApp.UpdaterService().Service.DownloadMobileAppFile();

                Assert.Equal(apk.Length, output.dataSize);
                Assert.Equal(apk, output.fileStream);
            }
            finally
            {
                host.Close();
            }
        }
    }
}
