// Stand-in for Microsoft.Shell's SingleInstance<T>: a named mutex marks the first instance; a later one hands its command line to the first over a loopback socket whose port the first writes to a file in the temp folder.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Windows;
using System.Windows.Threading;

[assembly: InternalsVisibleTo("DorroVik.Tests")]

namespace Microsoft.Shell
{
    /// <summary>The application that receives the command line of a later instance.</summary>
    public interface ISingleInstanceApp
    {
        bool SignalExternalCommandLineArgs(IList<string> args);
    }

    public static class SingleInstance<TApplication> where TApplication : class, ISingleInstanceApp
    {
        private static Mutex singleInstanceMutex;
        private static TcpListener channel;
        private static string portFile;

        /// <summary>The command line of this process, the executable path first.</summary>
        public static IList<string> CommandLineArgs { get; private set; }

        /// <summary>
        /// True in the first instance, which then listens for the arguments of later instances and hands them to
        /// the running application on its dispatcher; false in a later instance, whose arguments go to the first.
        /// </summary>
        public static bool InitializeAsFirstInstance(string uniqueName)
        {
            Dispatcher dispatcher = Dispatcher.CurrentDispatcher;
            return InitializeAsFirstInstance(uniqueName, Environment.GetCommandLineArgs(),
                args => dispatcher.BeginInvoke((Action)(() => (Application.Current as TApplication)?.SignalExternalCommandLineArgs(args))));
        }

        internal static bool InitializeAsFirstInstance(string uniqueName, IList<string> args, Action<IList<string>> deliver)
        {
            CommandLineArgs = args;
            portFile = Path.Combine(Path.GetTempPath(), uniqueName + ".port");
            bool first;
            singleInstanceMutex = new Mutex(true, uniqueName, out first);
            if (first)
                StartChannel(deliver);
            else
                SignalFirstInstance(args);
            return first;
        }

        /// <summary>Closes the channel and lets a new first instance start.</summary>
        public static void Cleanup()
        {
            if (channel != null)
            {
                channel.Stop();
                channel = null;
                File.Delete(portFile);
            }
            if (singleInstanceMutex != null)
            {
                try { singleInstanceMutex.ReleaseMutex(); } catch (ApplicationException) { }
                singleInstanceMutex.Close();
                singleInstanceMutex = null;
            }
        }

        private static void StartChannel(Action<IList<string>> deliver)
        {
            channel = new TcpListener(IPAddress.Loopback, 0);
            channel.Start();
            File.WriteAllText(portFile, ((IPEndPoint)channel.LocalEndpoint).Port.ToString());
            TcpListener listener = channel;
            new Thread(() =>
            {
                while (true)
                {
                    List<string> received = new List<string>();
                    try
                    {
                        using (TcpClient client = listener.AcceptTcpClient())
                        using (BinaryReader reader = new BinaryReader(client.GetStream()))
                        {
                            for (int n = reader.ReadInt32(); n > 0; n--)
                                received.Add(reader.ReadString());
                        }
                    }
                    catch (SocketException) { return; }
                    catch (ObjectDisposedException) { return; }
                    catch (IOException) { continue; }
                    deliver(received);
                }
            }) { IsBackground = true, Name = "SingleInstance channel" }.Start();
        }

        private static void SignalFirstInstance(IList<string> args)
        {
            try
            {
                using (TcpClient client = new TcpClient())
                {
                    client.Connect(IPAddress.Loopback, int.Parse(File.ReadAllText(portFile)));
                    using (BinaryWriter writer = new BinaryWriter(client.GetStream()))
                    {
                        writer.Write(args.Count);
                        foreach (string arg in args)
                            writer.Write(arg);
                    }
                }
            }
            catch (IOException) { }
            catch (SocketException) { }
            catch (FormatException) { }
        }
    }
}
