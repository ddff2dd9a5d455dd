/*
 * Sends and receives raw bytes over TCP to an endpoint built from an IP string and a port, as one
 * PhysicalLayerBase implementation. The constructor only prepares an unconnected TcpClient.
 * OpenInternal connects it, rebuilding the client if it was disposed or nulled, and takes the
 * NetworkStream that WriteInternal and ReadInternal then share. Writes first drain stale input and
 * reconnect when they fail. Reads loop until the exact byte count arrives or the peer closes the
 * link. Socket and disposal errors reach callers as EthernetException.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace PnPAL.Physical.Layers
{
    public class EthernetCommunication : PhysicalLayerBase
    {
        protected TcpClient client;
        protected IPEndPoint serverEndPoint;
        protected NetworkStream ns;
        private readonly object[] args;
        /// <summary>
        /// Default of 5000 ms, used as both the receive and the send timeout of every TcpClient
        /// this class builds.
        /// </summary>
        private int _timeout = 5000;

        public override bool IsOpen
        {
            get
            {
                // Reports Connected only when a client and its socket exist. After ReadInternal
                // drops the client on a closed link, this returns false.
                return client != null && client.Client != null ? client.Connected : false;
            }
        }

        public override int Timeout
        {
            get
            {
                return _timeout;
            }
            set
            {
                // Only the current client's ReceiveTimeout changes here. Clients built later take
                // both their receive and send timeouts from the new value.
                if (client != null)
                {
                    client.ReceiveTimeout = value;
                }
                _timeout = value;
            }
        }

        public EthernetCommunication(params object[] args)
        {
            if (args.Length != 2) throw new ArgumentOutOfRangeException("args", "EthernetCommunication args have different size than expected.");
            if (args.Any(x => x == null)) throw new ArgumentNullException("args", "EthernetCommunication args cannot be null.");

            var port = args[1] is int ? (int)args[1] : args[1] is object[] ? (int)(args[1] as object[])[0] : 80; // Get port number;

            // IPAddress.Parse throws FormatException when args[0] is not a valid address string.
            serverEndPoint = new IPEndPoint(IPAddress.Parse((string)args[0]), port);

            client = new TcpClient()
            {
                ExclusiveAddressUse = true,
                LingerState = new LingerOption(true, 0),
                NoDelay = true,
                ReceiveTimeout = Timeout,
                SendTimeout = Timeout
            };
            // The args are kept so OpenInternal can rebuild the endpoint each time it has to
            // recreate the client.
            this.args = args;
        }

        private bool IsIPValid(string ip)
        {
            if (string.IsNullOrEmpty(ip)) return false;
            var ipParts = ip.Split('.').ToList();
            if (ipParts.Count != 4) return false;
            var ipArray = new int[4];
            for (int i = 0; i < ipParts.Count; i++)
            {
                ipArray[i] = int.Parse(ipParts[i]);
                if (ipArray[i] < 0 || ipArray[i] > 255) return false;
            }
            return true;
        }

        /// <summary>
        /// Opens the ethernet connection. Throws exception on error.
        /// </summary>
        protected override bool OpenInternal()
        {
            try
            {
                try
                {
                    // Connects only when not already connected. Every successful connect in this
                    // method is followed by a one-second pause before the stream is taken.
                    if (!client.Connected)
                    {
                        ns?.Close();
                        client.Connect(serverEndPoint);
                        Thread.Sleep(1000);
                    }
                }
                catch (ObjectDisposedException) when (true)
                {
                    // A client closed by TerminateInternal is disposed and cannot connect again. A
                    // new client is therefore built with the same options and connected to an
                    // endpoint re-derived from the stored args.
                    client = new TcpClient()
                    {
                        ExclusiveAddressUse = true,
                        LingerState = new LingerOption(true, 0),
                        NoDelay = true,
                        ReceiveTimeout = Timeout,
                        SendTimeout = Timeout
                    };
                    ns?.Close();
                    serverEndPoint = new IPEndPoint(IPAddress.Parse((string)args[0]), (args[1] is int) ? (int)args[1] : args[1] is object[] ? (int)(args[1] as object[])[0] : 80);
                    client.Connect(serverEndPoint);
                    Thread.Sleep(1000);
                }
                catch (NullReferenceException) when (true)
                {
                    // Reached when ReadInternal has set client to null after the peer closed the
                    // link. Reading client.Connected then throws, and the client is rebuilt the
                    // same way as in the disposed case.
                    client = new TcpClient()
                    {
                        ExclusiveAddressUse = true,
                        LingerState = new LingerOption(true, 0),
                        NoDelay = true,
                        ReceiveTimeout = Timeout,
                        SendTimeout = Timeout
                    };
                    ns?.Close();
                    serverEndPoint = new IPEndPoint(IPAddress.Parse((string)args[0]), (args[1] is int) ? (int)args[1] : args[1] is object[] ? (int)(args[1] as object[])[0] : 80);
                    client.Connect(serverEndPoint);
                    Thread.Sleep(1000);
                }
                if (client.Connected)
                {
                    // Blocking mode makes stream reads wait for data, up to ReceiveTimeout.
                    client.Client.Blocking = true;
                    ns = client.GetStream();
                    return true;
                } 
                return false;
            }
            catch (SocketException socketException)
            {
                throw new EthernetException(socketException.Message);
            }
            catch (ObjectDisposedException objectDisposedException)
            {
                throw new EthernetException(objectDisposedException.Message);
            }
        }

        /// <summary>
        /// Terminates the ethernet connection.
        /// </summary>
        protected override bool TerminateInternal()
        {
            ns?.Close();
            client?.Close();
            return true;
        }


        /// <summary>
        /// Writes data over the ethernet connection.
        /// </summary>
        /// <param name="data">Data being sent.</param>
        protected override bool WriteInternal(byte[] data)
        {
            // Bytes already waiting are read and discarded before sending, so the following read
            // sees the reply to this write rather than leftovers.
            if (client.Available > 0) ns.Read(new byte[client.Available], 0, client.Available);
            // i counts down 3, 2, 1. A failure at 3 or 2 reconnects and retries, and a failure at
            // 1 rethrows, so there are at most three write attempts. If Reconnect itself throws,
            // its EthernetException ends the loop.
            for (int i = 3; ; i--)
            {
                try
                {
                    ns.Write(data, 0, data.Length);
                }
                catch
                {
                    if (i == 1) throw;
                    Reconnect();
                    continue;
                }
                break;
            }
            return true;
        }

        /// <summary>
        /// Reads bytes over the ethernet connection.
        /// </summary>
        /// <param name="length">Number of bytes.</param>
        protected override byte[] ReadInternal(int length)
        {
            byte[] buffer = new byte[length];
            int bytesRead = 0;
            try
            {
                // NetworkStream.Read returns as soon as some bytes arrive, so the loop gathers
                // pieces until it has the full count. For example, a length of 8 may arrive as 3
                // bytes and then 5.
                while (bytesRead < length)
                {
                    int read = ns.Read(buffer, bytesRead, length - bytesRead);
                    // The far end closed the link: drop the client so the next transaction connects again.
                    if (read == 0) { client.Close(); client = null; break; }
                    bytesRead += read;
                }
            }
            catch (InvalidOperationException)
            {
                throw new EthernetException("Connection lost");
            }
            // A peer that closes before the full count arrives ends up here with a partial buffer.
            if (bytesRead < length) throw new EthernetException("Not enough bytes!");
            return buffer;
        }

        /// <summary>
        /// Returns 0 only for another EthernetCommunication with the same address and port, and
        /// returns 1 otherwise. It never returns a negative value, so it expresses equality, not
        /// ordering.
        /// </summary>
        public override int CompareTo(object obj)
        {
            if (!(obj is EthernetCommunication))
                return 1;
            else
            {
                EthernetCommunication pl = (EthernetCommunication)obj;
                if (!pl.serverEndPoint.Address.Equals(serverEndPoint.Address) || !pl.serverEndPoint.Port.Equals(serverEndPoint.Port))
                    return 1;
                else
                    return 0;
            }
        }


        /// <summary>
        /// Closes and reopens the connection. Any failure while doing so becomes an
        /// EthernetException that carries no inner detail.
        /// </summary>
        protected void Reconnect()
        {
            try
            {
                TerminateInternal();
                OpenInternal();
            }
            catch
            {
                throw new EthernetException("Reconnection exception");
            }
        }

        /// <summary>
        /// Nothing is cleared here. Stale input is instead drained at the start of WriteInternal.
        /// </summary>
        protected override void ClearBuffers()
        {
        }
    }


    public class EthernetException : PhysicalLayerException
    {
        public EthernetException(string msg) : base(msg) { }
    }
}
