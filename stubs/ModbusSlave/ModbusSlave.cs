// Stand-in for a meter: a Modbus TCP slave (or RTU behind a serial device server) that answers from the register tables it holds.
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace ModbusSlave
{
    /// <summary>
    /// Answers read holding (3) and input (4) registers, write single (6) and multiple (16)
    /// registers and report slave id (17) from 16-bit holding and input tables. Any other
    /// function gets exception 1, an address range outside the table exception 2. Unit id 0 is a
    /// broadcast: it is carried out and not answered.
    /// </summary>
    public class ModbusSlave : IDisposable
    {
        public ushort[] Holding { get; } = new ushort[0x10000];

        public ushort[] Input { get; } = new ushort[0x10000];

        public string Brand { get; set; } = "VELLENO";
        public int Serial { get; set; } = 1001;
        public int Family { get; set; } = 273;
        public int Model { get; set; } = 1;
        public int Major { get; set; } = 2;
        public int Minor { get; set; } = 3;
        public int Patch { get; set; } = 4;
        public char Suffix { get; set; } = 'a';
        public int Build { get; set; }

        /// <summary>
        /// Called, under the tables' lock, with the first holding address of every write: lets a
        /// caller play a meter whose registers answer what was written before (a logger's reading
        /// block, for one).
        /// </summary>
        public Action<int> Written { get; set; }

        /// <summary>
        /// When set, the meter stands behind a serial device server: requests come as Modbus RTU
        /// frames (address, PDU, CRC), one frame a burst of bytes, and only the frames for this
        /// address are answered.
        /// </summary>
        public byte? RtuAddress { get; set; }

        /// <summary>
        /// When set, the next request closes the link instead of being answered: a far end that
        /// drops the connection. It is cleared when it has acted.
        /// </summary>
        public bool CloseOnRequest { get; set; }

        private TcpListener _listener;

        public int Port => ((IPEndPoint)_listener.LocalEndpoint).Port;

        /// <summary>
        /// Listens on 127.0.0.1; port 0 takes a free one (see Port).
        /// </summary>
        public void Start(int port = 0)
        {
            _listener = new TcpListener(IPAddress.Loopback, port);
            _listener.Start();
            new Thread(() =>
            {
                try
                {
                    while (true)
                    {
                        TcpClient client = _listener.AcceptTcpClient();
                        new Thread(() => Serve(client)) { IsBackground = true }.Start();
                    }
                }
                catch (SocketException) { }
                catch (ObjectDisposedException) { }
            }) { IsBackground = true }.Start();
        }

        public void Dispose()
        {
            _listener?.Stop();
        }

        private void Serve(TcpClient client)
        {
            using (client)
            using (NetworkStream ns = client.GetStream())
            {
                try
                {
                    while (true)
                    {
                        if (RtuAddress != null)
                        {
                            AnswerRtu(client, ns);
                            continue;
                        }
                        byte[] header = ReadExactly(ns, 7);
                        byte[] pdu = ReadExactly(ns, ((header[4] << 8) | header[5]) - 1);
                        if (CloseOnRequest)
                        {
                            CloseOnRequest = false;
                            return;
                        }
                        byte[] reply = Answer(pdu);
                        if (header[6] == 0)
                            continue;
                        byte[] frame = header.Take(4).Concat(new[] { (byte)((reply.Length + 1) >> 8), (byte)(reply.Length + 1), header[6] }).Concat(reply).ToArray();
                        ns.Write(frame, 0, frame.Length);
                    }
                }
                catch (IOException) { }
            }
        }

        private void AnswerRtu(TcpClient client, NetworkStream ns)
        {
            byte[] buffer = new byte[300];
            int length = ns.Read(buffer, 0, buffer.Length);
            if (length == 0)
                throw new IOException("Connection closed");
            // The silence that ends an RTU frame.
            Thread.Sleep(20);
            while (client.Available > 0 && length < buffer.Length)
                length += ns.Read(buffer, length, buffer.Length - length);
            if (length < 4 || (buffer[0] != RtuAddress && buffer[0] != 0) || !Crc(buffer, length - 2).SequenceEqual(buffer.Skip(length - 2).Take(2)))
                return;
            byte[] reply = new[] { buffer[0] }.Concat(Answer(buffer.Skip(1).Take(length - 3).ToArray())).ToArray();
            if (buffer[0] == 0)
                return;
            reply = reply.Concat(Crc(reply, reply.Length)).ToArray();
            ns.Write(reply, 0, reply.Length);
        }

        /// <summary>
        /// The Modbus CRC-16 of the first length bytes, low byte first.
        /// </summary>
        private static byte[] Crc(byte[] data, int length)
        {
            ushort crc = 0xFFFF;
            for (int i = 0; i < length; i++)
            {
                crc ^= data[i];
                for (int bit = 0; bit < 8; bit++)
                    crc = (ushort)((crc & 1) != 0 ? (crc >> 1) ^ 0xA001 : crc >> 1);
            }
            return new[] { (byte)crc, (byte)(crc >> 8) };
        }

        private static byte[] ReadExactly(Stream s, int length)
        {
            byte[] buffer = new byte[length];
            for (int read = 0; read < length; )
            {
                int n = s.Read(buffer, read, length - read);
                if (n == 0)
                    throw new IOException("Connection closed");
                read += n;
            }
            return buffer;
        }

        /// <summary>
        /// The reply PDU to a request PDU.
        /// </summary>
        public byte[] Answer(byte[] pdu)
        {
            byte function = pdu[0];
            int address = pdu.Length > 2 ? (pdu[1] << 8) | pdu[2] : 0;
            int amount = pdu.Length > 4 ? (pdu[3] << 8) | pdu[4] : 0;
            lock (Holding)
            {
                switch (function)
                {
                    case 0x03:
                    case 0x04:
                        if (amount < 1 || amount > 125 || address + amount > 0x10000)
                            return new byte[] { (byte)(function | 0x80), 0x02 };
                        ushort[] table = function == 0x03 ? Holding : Input;
                        return new[] { function, (byte)(2 * amount) }
                            .Concat(table.Skip(address).Take(amount).SelectMany(w => new[] { (byte)(w >> 8), (byte)w })).ToArray();
                    case 0x06:
                        Holding[address] = (ushort)amount;
                        Written?.Invoke(address);
                        return pdu;
                    case 0x10:
                        if (address + amount > 0x10000 || pdu[5] != 2 * amount)
                            return new byte[] { (byte)(function | 0x80), 0x02 };
                        for (int i = 0; i < amount; i++)
                            Holding[address + i] = (ushort)((pdu[6 + 2 * i] << 8) | pdu[7 + 2 * i]);
                        Written?.Invoke(address);
                        return pdu.Take(5).ToArray();
                    case 0x11:
                        return new byte[] { 0x11, 24 }.Concat(Identification()).ToArray();
                    default:
                        return new byte[] { (byte)(function | 0x80), 0x01 };
                }
            }
        }

        /// <summary>
        /// Brand (3 characters), serial (4 bytes) and family (2 bytes) little-endian, model,
        /// firmware patch, minor, major (2 bytes little-endian) and suffix, 8 option bytes (build
        /// number in the 4th and 5th; the last one's flags: short addressing, no swap) and the run
        /// indicator.
        /// </summary>
        private byte[] Identification()
        {
            return Brand.Take(3).Select(c => (byte)c)
                .Concat(BitConverter.GetBytes(Serial))
                .Concat(new[] { (byte)Family, (byte)(Family >> 8), (byte)Model, (byte)Patch, (byte)Minor, (byte)Major, (byte)(Major >> 8), (byte)Suffix })
                .Concat(new byte[] { 0, 0, 0, (byte)(Build >> 8), (byte)Build, 0, 0, 0 })
                .Concat(new byte[] { 0xFF }).ToArray();
        }

        /// <summary>
        /// ModbusSlave [port] [holding-address=value ...]: serves until the process is stopped.
        /// </summary>
        public static void Main(string[] args)
        {
            using (var slave = new ModbusSlave())
            {
                foreach (string arg in args.Skip(1))
                    slave.Holding[int.Parse(arg.Split('=')[0])] = ushort.Parse(arg.Split('=')[1]);
                slave.Start(args.Length > 0 ? int.Parse(args[0]) : 502);
                Console.WriteLine("Modbus TCP slave on 127.0.0.1:{0}", slave.Port);
                Thread.Sleep(Timeout.Infinite);
            }
        }
    }
}
