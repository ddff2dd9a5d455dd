// Stand-in for the FarSight relay server: owners share a meter under a connection code, remote users reach it by that code.
using PnPAL.PVServer;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.ServiceModel;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;

namespace FarSightRelay
{
    /// <summary>
    /// Owners connect by TCP (port 4018) and announce their meter with
    /// &lt;pm&gt;&lt;equip ... sn="serial"/&gt;&lt;farsight code="code"/&gt;&lt;/pm&gt;; the connection then carries the
    /// remote user's Modbus frames to the owner and the meter's answers back. Remote users reach a
    /// shared meter through the PV communication service (http://host:8085/FarsightService),
    /// naming it by its connection code.
    /// </summary>
    public class Relay : IDisposable
    {
        private readonly Dictionary<long, Tuple<PVMeter, NetworkStream>> _shared = new Dictionary<long, Tuple<PVMeter, NetworkStream>>();
        private TcpListener _listener;
        private ServiceHost _host;

        internal static Relay Current { get; private set; }

        public void Start(string host, int sharePort = 4018, int supportPort = 8085)
        {
            Current = this;
            _listener = new TcpListener(IPAddress.Parse(host), sharePort);
            _listener.Start();
            new Thread(Accept) { IsBackground = true }.Start();
            try
            {
                OpenSupportService(host, supportPort);
            }
            catch (Exception e)
            {
                Console.WriteLine("Remote users can't be served here: " + e.Message);
            }
        }

        /// <summary>
        /// The service that remote users reach (WCF with message security, which needs the .NET
        /// Framework; where it can't start, only owners are served).
        /// </summary>
        private void OpenSupportService(string host, int supportPort)
        {
            var binding = new WSHttpBinding(SecurityMode.Message);
            binding.Security.Message.ClientCredentialType = MessageCredentialType.None;
            _host = new ServiceHost(typeof(RelayService));
            _host.AddServiceEndpoint(typeof(IPVCommunicationServer), binding, string.Format("http://{0}:{1}/FarsightService", host, supportPort));
            _host.Credentials.ServiceCertificate.Certificate = Certificate();
            _host.Open();
        }

        /// <summary>
        /// The certificate whose name the plug-in's service identity expects.
        /// </summary>
        private static X509Certificate2 Certificate()
        {
            using (RSA rsa = RSA.Create(2048))
            {
                var request = new CertificateRequest("CN=WMSvc-meterhost.example", rsa, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
                using (X509Certificate2 cert = request.CreateSelfSigned(DateTimeOffset.Now.AddDays(-1), DateTimeOffset.Now.AddYears(1)))
                    return new X509Certificate2(cert.Export(X509ContentType.Pfx), (string)null, X509KeyStorageFlags.Exportable);
            }
        }

        private void Accept()
        {
            try
            {
                while (true)
                {
                    TcpClient owner = _listener.AcceptTcpClient();
                    NetworkStream stream = owner.GetStream();
                    var hello = new StringBuilder();
                    while (!hello.ToString().Contains("</pm>"))
                    {
                        int b = stream.ReadByte();
                        if (b < 0)
                            break;
                        hello.Append((char)b);
                    }
                    Match code = Regex.Match(hello.ToString(), "farsight code=\"([0-9 ]+)\"");
                    Match serial = Regex.Match(hello.ToString(), "sn=\"([0-9]+)\"");
                    if (code.Success && serial.Success)
                    {
                        long key = long.Parse(code.Groups[1].Value.Replace(" ", ""));
                        lock (_shared)
                            _shared[key] = Tuple.Create(new PVMeter() { SerialNumber = int.Parse(serial.Groups[1].Value), ConnectionCode = key }, stream);
                    }
                    else
                        owner.Close();
                }
            }
            catch (SocketException) { }
            catch (ObjectDisposedException) { }
        }

        internal PVMeter[] Meters()
        {
            lock (_shared)
                return _shared.Values.Select(x => x.Item1).ToArray();
        }

        internal NetworkStream Find(long code)
        {
            lock (_shared)
                return _shared.TryGetValue(code, out var meter) ? meter.Item2 : null;
        }

        public void Dispose()
        {
            _listener?.Stop();
            if (_host != null && _host.State == CommunicationState.Opened)
                _host.Close();
        }

        /// <summary>
        /// FarSightRelay [host]: serves until the process is stopped; the host defaults to 127.0.0.1.
        /// </summary>
        public static void Main(string[] args)
        {
            using (var relay = new Relay())
            {
                relay.Start(args.Length > 0 ? args[0] : "127.0.0.1");
                Console.WriteLine("FarSight relay: owners on port 4018, remote users on port 8085");
                Thread.Sleep(Timeout.Infinite);
            }
        }
    }

    /// <summary>
    /// One remote user's session: the shared meter it connected to, and the frames to and from it.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession)]
    public class RelayService : IPVCommunicationServer
    {
        private NetworkStream _meter;

        public void Open() { }

        public void Close() { }

        public PVMeter[] GetMeters()
        {
            return Relay.Current.Meters();
        }

        public bool ConnectToMeter(PVMeter meter)
        {
            _meter = Relay.Current.Find(meter.ConnectionCode);
            return _meter != null;
        }

        public void Write(byte[] question)
        {
            _meter.Write(question, 0, question.Length);
        }

        /// <summary>
        /// The meter's answer, or null when it does not come within the owner's 5 s.
        /// </summary>
        public byte[] Read(int length)
        {
            var answer = new byte[length];
            _meter.ReadTimeout = 5000;
            try
            {
                for (int read = 0; read < length; )
                {
                    int n = _meter.Read(answer, read, length - read);
                    if (n == 0)
                        return null;
                    read += n;
                }
                return answer;
            }
            catch (IOException)
            {
                return null;
            }
        }

        public void BeginTransaction() { }

        public void EndTransaction() { }
    }
}
