// Stand-in for the update server (outside this program): serves the installers of one folder.
namespace UpdateServer
{
    using System;
    using System.IO;
    using System.Linq;
    using System.ServiceModel;
    using DorroVik.PowerManagerUpdaterSvc;

    /// <summary>
    /// The mobile app's installer is the folder's one ".apk" file.
    /// Each installer in the folder is named "build_type_x64.exe" or "build_type_x86.exe", type
    /// numbered as the updater numbers it; "build_type_x64.txt" beside it holds its change log.
    /// An update's ID is its place in the folder's sorted list, from 1.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single)]
    public class UpdateServer : IPowerManagerUpdaterSvc
    {
        private readonly string _folder;

        public UpdateServer(string folder)
        {
            _folder = folder;
        }

        /// <summary>
        /// usage: UpdateServer folder [address]; the address defaults to the updater's setting.
        /// </summary>
        public static void Main(string[] args)
        {
            string address = args.Length > 1 ? args[1] : "http://localhost:4024/svc/PowerManagerUpdaterSvc.svc";
            ServiceHost host = Start(args[0], address);
            Console.WriteLine("Serving {0} at {1}; Enter stops.", args[0], address);
            Console.ReadLine();
            host.Close();
        }

        public static ServiceHost Start(string folder, string address)
        {
            var host = new ServiceHost(new UpdateServer(folder));
            var binding = new BasicHttpBinding { MaxReceivedMessageSize = 20000000 };
            host.AddServiceEndpoint(typeof(IPowerManagerUpdaterSvc), binding, address);
            host.Open();
            return host;
        }

        private string[] Installers
        {
            get { return Directory.GetFiles(_folder, "*.exe").OrderBy(f => f).ToArray(); }
        }

        public bool ExistsUpdate_Int(int build, int versionType, string hash, bool isx64)
        {
            return LoadUpdateInfo_Int(build, versionType, isx64).Length > 0;
        }

        public UpdateInfo[] LoadUpdateInfo_Int(int build, int versionType, bool isx64)
        {
            string[] installers = Installers;
            return installers
                .Select((file, index) => new { file, id = index + 1, parts = Path.GetFileNameWithoutExtension(file).Split('_') })
                .Where(x => x.parts.Length == 3 && int.Parse(x.parts[0]) > build && x.parts[1] == versionType.ToString() && x.parts[2] == (isx64 ? "x64" : "x86"))
                .OrderBy(x => int.Parse(x.parts[0]))
                .Select(x => new UpdateInfo
                {
                    ID = x.id,
                    Name = "Build " + x.parts[0],
                    Date = File.GetLastWriteTime(x.file),
                    Size = new FileInfo(x.file).Length / 1024,
                    MoreInfo = new Uri(Path.ChangeExtension(x.file, "txt")).AbsoluteUri,
                    Changelog = File.Exists(Path.ChangeExtension(x.file, "txt")) ? File.ReadAllText(Path.ChangeExtension(x.file, "txt")) : ""
                })
                .ToArray();
        }

        public DownloadOutput DownloadUpdateFile(int updateID, long offset, int length)
        {
            using (FileStream file = File.OpenRead(Installers[updateID - 1]))
            {
                file.Position = offset;
                var part = new byte[Math.Max(0, Math.Min(length, file.Length - offset))];
                int read = 0;
                while (read < part.Length)
                    read += file.Read(part, read, part.Length - read);
                return new DownloadOutput { fileStream = part, dataSize = file.Length };
            }
        }

        public DownloadOutput DownloadMobileAppFile()
        {
            string apk = Directory.GetFiles(_folder, "*.apk").FirstOrDefault();
            if (apk == null)
                return new DownloadOutput();
            byte[] file = File.ReadAllBytes(apk);
            return new DownloadOutput { fileStream = file, dataSize = file.Length };
        }
    }
}
