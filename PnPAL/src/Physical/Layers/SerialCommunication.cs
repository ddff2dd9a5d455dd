/*
 * Drives a System.IO.Ports.SerialPort as a PhysicalLayerBase, built from a positional list of port
 * settings. OpenInternal retries up to five times on the HRESULTs in BAD_SEMAPHORE_EXC and wraps
 * other port errors in SerialPortException. Each single write, and each read loop, holds SPLock.
 * IsStillValid asks COMPortInfo whether the port name still appears among the machine's working
 * serial devices. This file also holds COMPortType, the WMI connection helpers COMPortInfo uses,
 * and the serial exception type.
 */
using System;
using System.IO.Ports;
using System.Linq;
using System.Threading;
using System.Runtime.InteropServices;
using System.IO;

namespace PnPAL.Physical.Layers
{
    /// <summary>
    /// Types of serial port.
    /// </summary>
     public  enum COMPortType
    {
        /// <summary>
        /// COMPortInfo.Type picks USB when a device's Plug and Play id starts with "USB", and COM
        /// otherwise.
        /// </summary>
        COM=0,
        USB=1,
    }

    /// <summary>
    /// Represents a serial device.
    /// </summary>
    public class SerialCommunication : PhysicalLayerBase
    {
        /// <summary>
        /// Gets or sets the serial port for this instance.
        /// </summary>
        public SerialPort SP { get; set; }

        /// <summary>
        /// Guards one write call or one read loop at a time. A whole write-then-read exchange is
        /// not held under a single lock.
        /// </summary>
        private readonly object SPLock = new object();

        #region SERIAL PORT INTERNALS 

        /// <summary>
        /// HRESULTs that make OpenInternal wait and retry. Any other IOException fails the open at
        /// once.
        /// </summary>
        private static readonly int[] BAD_SEMAPHORE_EXC = new int[2] { -2147024775, -2147024865 };

        /// <summary>
        /// Number of milliseconds before a timeout occurs when a read operation does not finish.
        /// </summary>
        public override int Timeout
        {
            get
            {
                try
                {
                    return SP.ReadTimeout;
                }
                catch (InvalidOperationException invalidOperationException)
                {
                    throw new SerialPortException("Error discarding buffer. " + invalidOperationException.Message);
                }
            }
            set
            {
                try
                {
                    // One value sets both the read and the write timeout.
                    SP.ReadTimeout = value;
                    SP.WriteTimeout = value;
                }
                catch (InvalidOperationException invalidOperationException)
                {
                    throw new SerialPortException("Error discarding buffer. " + invalidOperationException.Message);
                }
            }
        }
        #endregion

        /// <summary>
        /// Creates a new instance of the SerialCommunication class.
        /// </summary>
        public SerialCommunication(params object[] args)
        {
            // Args in order are port name, baud rate, data bits, Parity, StopBits, and a timeout
            // in ms used for both reading and writing. An optional seventh int gives SetupTime,
            // which is 0 when absent. Casts throw InvalidCastException on mismatched types, such
            // as a long baud rate.
            if (args.Length < 6) throw new ArgumentOutOfRangeException("Serial port args have different size than desired");
            if (args.Any(x => x == null)) throw new ArgumentNullException("Serial port args cant be null");

            SetupTime = (args.Count() > 6) ? (int)args[6] : 0;

            SP = new SerialPort()
            {
                DtrEnable = true,
                PortName = (string)args[0],
                BaudRate = (int)args[1],
                DataBits = (int)args[2],
                Parity = (Parity)args[3],
                StopBits = (StopBits)args[4],
                ReadTimeout = (int)args[5],
                WriteTimeout = (int)args[5]
            };
        }

        /// <summary>
        /// Opens the serial communication.
        /// </summary>
        protected override bool OpenInternal()
        {
            // A null SP, or a port that is already open, skips this block and ends in the "already
            // opened" exception rather than returning true.
            if (SP != null && !SP.IsOpen)
            {
                int maxtries = 5;
                bool flag = false;
                // Stops at the first success. Each retried failure waits 500 ms, so five listed
                // failures in a row take about 2.5 s. flag then stays false, and the generic open
                // error is thrown.
                for (int i = 0; i < maxtries; i++)
                {
                    try
                    {

                        SP.Open();
                        flag = true;
                    }
                    catch (Exception exception)
                    {
                        // Marshal.GetHRForException supplies the HRESULT to match. Argument, IO
                        // and invalid-state errors are wrapped. Anything else, such as
                        // UnauthorizedAccessException for a port held by another process, is
                        // rethrown unchanged.
                        if (exception is System.IO.IOException && BAD_SEMAPHORE_EXC.Contains(Marshal.GetHRForException(exception)))
                        {
                            Thread.Sleep(500);
                            continue;
                        }
                        else if (exception is ArgumentOutOfRangeException || exception is ArgumentException || exception is IOException || exception is System.InvalidOperationException)
                        {
                            throw new SerialPortException("Error while opening serial port. " + exception.Message);
                        }
                        else
                        {
                            throw;
                        }
                    }

                    break;
                }

                if (flag)
                {
                    return true;
                }
                else
                {
                    throw new SerialPortException("Error while opening serial port. ");
                }
            }

            throw new SerialPortException("Serial port is already opened.");
        }

        protected override void PanicCloseInternal()
        {
            // The base panic handling runs first. Any error from closing the port is then ignored
            // so the panic path cannot throw.
            base.PanicCloseInternal();
            try
            {
                SP.Close();
            }
            catch
            {
            }
        }

        /// <summary>
        /// Terminates the communication.
        /// </summary>
        protected override bool TerminateInternal()
        {
            if (SP != null)
            {
                try
                {
                    // Waits 100 ms after closing. An IOException during close is reported as false
                    // instead of being thrown.
                    SP.Close();
                    Thread.Sleep(100);
                }
                catch (IOException ioException)
                {
                    return false;
                }

                return true;
            }
            return true;
        }

        /// <summary>
        /// Sends a bytearray through the Serial Port.
        /// </summary>
        /// <param name="data">Bytes for sending.</param>
        /// <returns>True if bytes have been written successfully.</returns>
        protected override bool WriteInternal(byte[] data)
        {
            try
            {
                lock (SPLock)
                {
                    SP.Write(data, 0, data.Length);
                }
            }
            catch (InvalidOperationException e)
            {
                throw new SerialPortException("Error writing to buffer. " + e.Message);
            }
            return true;
        }

        /// <summary>
        /// Reads a number of bytes from the serial port.
        /// </summary>
        /// <param name="length">How many bytes we want to read.</param>
        /// <returns>Array of bytes that were read.</returns>
        protected override byte[] ReadInternal(int length)
        {
            try
            {
                byte[] buffer = new byte[length];
                int bytesRead = 0;

                lock (SPLock)
                {
                    // BaseStream.Read returns as soon as some bytes arrive, so the loop repeats
                    // until exactly length bytes are in the buffer. A read timeout raises
                    // TimeoutException, which is not wrapped here.
                    while (bytesRead < length)
                        bytesRead += SP.BaseStream.Read(buffer, bytesRead, length - bytesRead);
                }

                return buffer;
            }
            catch (InvalidOperationException e)
            {
                throw new SerialPortException("Error writing to buffer. " + e.Message);
            }
        }

        /// <summary>
        /// Checks if the com port specified in the subconnection is still valid
        /// </summary>
        public override bool IsStillValid
        {
            get
            {
                if (SP != null)
                {
                    // Queries WMI on every access. On non-Windows platforms the port list is
                    // empty, so this always returns false there.
                    COMPortInfo portInfo = COMPortInfo.GetCOMPortsInfo().FirstOrDefault(o => o.Name == SP.PortName);
                    return (portInfo != null) ? true : false;
                }
                return false;
            }
        }

        /// <summary>
        /// Return if the port is open
        /// </summary>
        public override bool IsOpen
        {
            get
            {
                return SP.IsOpen;
            }
        }

        /// <summary>
        /// Method to check if a serial port is equal to another serial port.
        /// </summary>
        public override int CompareTo(object obj)
        {
            // Returns 1 for another type or a different port name. It returns -1 when the port
            // name matches but the framing differs, for example COM3 at 9600 against COM3 at
            // 19200. It returns 0 when both match.
            if (!(obj is SerialCommunication))
                return 1;
            else
            {
                SerialCommunication pl = (SerialCommunication)obj;
                if (pl.SP.PortName != SP.PortName)
                {
                    return 1;
                }
                else
                {
                    if (pl.SP.Parity == SP.Parity && pl.SP.DataBits == SP.DataBits && pl.SP.StopBits == SP.StopBits && pl.SP.BaudRate == SP.BaudRate)
                    {
                        // On a match this instance adopts the larger read and write timeouts of
                        // the two, so comparing also changes this object.
                        if (pl.SP.ReadTimeout > SP.ReadTimeout)
                            SP.ReadTimeout = pl.SP.ReadTimeout;

                        if (pl.SP.WriteTimeout > SP.WriteTimeout)
                            SP.WriteTimeout = pl.SP.WriteTimeout;
                        return 0;
                    }
                    return -1;
                }
            }
        }

        protected override void ClearBuffers()
        {
            if (SP != null && SP.IsOpen)
            {
                // Discards pending input one byte at a time until BytesToRead reaches zero. Does
                // nothing when the port is closed or SP is null.
                while (SP.BytesToRead != 0)
                    SP.ReadByte();
            }
        }
    }

    /// <summary>
    /// WMI connection helpers that COMPortInfo uses to list serial devices.
    /// </summary>
    internal class ProcessConnection
    {
        public static System.Management.ConnectionOptions ProcessConnectionOptions()
        {

            System.Management.ConnectionOptions options = new System.Management.ConnectionOptions();

            // Impersonates the calling user and enables privileges on the WMI connection.
            options.Impersonation = System.Management.ImpersonationLevel.Impersonate;
            options.Authentication = System.Management.AuthenticationLevel.Default;
            options.EnablePrivileges = true;

            return options;

        }

        public static System.Management.ManagementScope ConnectionScope
        (string machineName, System.Management.ConnectionOptions options, string path)
        {

            System.Management.ManagementScope connectScope = new System.Management.ManagementScope();

            // Builds a path such as \\MACHINE\root\CIMV2 from the machine name and the namespace
            // path.
            connectScope.Path = new System.Management.ManagementPath
                         (@"\\" + machineName + path);

            connectScope.Options = options;

            // Connects eagerly, so a WMI connection failure comes out of this method rather than
            // later, at query time.
            connectScope.Connect();

            return connectScope;

        }

    }

    /// <summary>
    /// Raised for serial port failures that this file converts from framework exceptions.
    /// </summary>
    public class SerialPortException : PhysicalLayerException
    {
        public SerialPortException(string msg) : base(msg) { }
    }
}
