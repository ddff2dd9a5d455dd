using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace DorroVik.Tests.Services
{
    /// <summary>Serves one document over HTTP on a free port of this machine, for any address asked of it, and keeps the requests' queries.</summary>
    internal sealed class LocalServer : IDisposable
    {
        private readonly HttpListener _listener = new HttpListener();
        public readonly List<string> Queries = new List<string>();
        public string Address { get; private set; }

        public LocalServer(string document, string contentType = "text/xml")
        {
            int port = FreePort();
            Address = string.Format("http://localhost:{0}/", port);
            // Any host name: as a proxy, the server is asked for the addresses of other hosts.
            _listener.Prefixes.Add(string.Format("http://+:{0}/", port));
            _listener.Start();
            new Thread(() =>
            {
                try
                {
                    while (true)
                    {
                        HttpListenerContext context = _listener.GetContext();
                        lock (Queries)
                            Queries.Add(context.Request.Url.Query);
                        byte[] body = Encoding.UTF8.GetBytes(document);
                        context.Response.ContentType = contentType + "; charset=utf-8";
                        context.Response.OutputStream.Write(body, 0, body.Length);
                        context.Response.Close();
                    }
                }
                catch (Exception) { }
            }) { IsBackground = true }.Start();
        }

        public static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        public void Dispose()
        {
            _listener.Close();
        }
    }
}
