extern alias updater;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.ServiceModel;
using System.Threading;
using updater::DorroVik.PowerManagerUpdaterSvc;
using updater::PowerManagerUpdater;
using Xunit;

namespace DorroVik.Tests.Updater
{
    using App = updater::PowerManagerUpdater.App;

    public class UpdaterTests
    {
        [Theory]
        [InlineData("1574 pro -c -p x64", true, false, true)]
        [InlineData("1574 pro -u -p x86", false, true, false)]
        [InlineData("1574 pro -p x64", false, false, true)]
        public void ReadArguments_reads_the_three_runs_that_DorroVik_starts(string line, bool check, bool question, bool x64)
        {
            App.ReadArguments(line.Split(' '));
            Assert.Equal(1574, App.CurrentBuild);
            Assert.Equal(1, App.VersionType);
            Assert.Equal(check, App.OnlyCheckForUpdate);
            Assert.Equal(question, App.IsQuestionForUpdate);
            Assert.Equal(x64, App.Isx64);
        }

        [Fact]
        public void A_newer_build_is_found_listed_and_downloaded()
        {
            string folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;
            byte[] installer = Enumerable.Range(0, 150000).Select(i => (byte)i).ToArray();
            File.WriteAllBytes(Path.Combine(folder, "1600_1_x64.exe"), installer);
            File.WriteAllText(Path.Combine(folder, "1600_1_x64.txt"), "fixes");
            ServiceHost host = UpdateServer.UpdateServer.Start(folder, PointSettingAtFreePort());
            try
            {
                App.ReadArguments("1574 pro -c -p x64".Split(' '));
                var updater = new UpdaterService();
                Assert.True(updater.Service.ExistsUpdate_Int(App.CurrentBuild, App.VersionType, updater.Hash, App.Isx64));
                UpdateInfo latest = updater.Service.LoadUpdateInfo_Int(App.CurrentBuild, App.VersionType, App.Isx64).Last();
                Assert.Equal("fixes", latest.Changelog);

                DownloadAsyncCompletedEventArgs done = Download(updater.Service, latest.ID);
                Assert.Equal(0, done.ErrorCode);
                Assert.Equal(installer, File.ReadAllBytes(done.FileName));
            }
            finally
            {
                host.Close();
            }
        }

        [Fact]
        public void An_unreachable_server_fails_the_check_and_the_download_and_a_later_call_opens_anew()
        {
            string address = PointSettingAtFreePort();
            var updater = new UpdaterService();
            Assert.ThrowsAny<CommunicationException>(() => updater.Service.ExistsUpdate_Int(1574, 1, updater.Hash, true));
            Assert.Equal(1, Download(updater.Service, 1).ErrorCode);

            string folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;
            ServiceHost host = UpdateServer.UpdateServer.Start(folder, address);
            try
            {
                Assert.False(updater.Service.ExistsUpdate_Int(1574, 1, updater.Hash, true));
            }
            finally
            {
                host.Close();
            }
        }

        [Fact]
        public void A_cancel_while_the_last_part_comes_in_ends_the_download_cancelled()
        {
            var service = new CancelledDuringEachPart();
            service.Download = new DownloadAsync(service, 1);
            DownloadAsyncCompletedEventArgs result = null;
            var completed = new ManualResetEvent(false);
            service.Download.DownloadCompleted += (sender, e) => { result = e; completed.Set(); };
            service.Download.StartAsync();
            Assert.True(completed.WaitOne(30000));
            Assert.Equal(0, result.ErrorCode);
            Assert.True(result.Cancelled);
        }

        /// <summary>The user presses Cancel while each part is on its way; the whole installer is one part.</summary>
        private class CancelledDuringEachPart : IPowerManagerUpdaterSvc
        {
            public DownloadAsync Download;

            public bool ExistsUpdate_Int(int build, int versionType, string hash, bool isx64) { throw new System.NotSupportedException(); }

            public UpdateInfo[] LoadUpdateInfo_Int(int build, int versionType, bool isx64) { throw new System.NotSupportedException(); }

            public DownloadOutput DownloadMobileAppFile() { throw new System.NotSupportedException(); }

            public DownloadOutput DownloadUpdateFile(int updateID, long offset, int length)
            {
                Download.CancelAsync();
                return new DownloadOutput { fileStream = new byte[10], dataSize = 10 };
            }
        }

        private static string PointSettingAtFreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            string address = string.Format("http://localhost:{0}/svc/PowerManagerUpdaterSvc.svc", port);
            updater::PowerManagerUpdater.Properties.Settings.Default.UpdaterServiceAddress = address;
            return address;
        }

        private static DownloadAsyncCompletedEventArgs Download(IPowerManagerUpdaterSvc service, int updateID)
        {
            DownloadAsyncCompletedEventArgs result = null;
            var completed = new ManualResetEvent(false);
            var download = new DownloadAsync(service, updateID);
            download.DownloadCompleted += (sender, e) => { result = e; completed.Set(); };
            download.StartAsync();
            Assert.True(completed.WaitOne(30000));
            return result;
        }
    }
}
