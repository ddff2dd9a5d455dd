// Stand-in for AndroidLib's AndroidController (outside this program): the Android devices that adb sees.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace RegawMOD.Android
{
    /// <summary>The devices attached over adb (the Android Debug Bridge on the PATH); none when there is no adb.</summary>
    public class AndroidController
    {
        public static AndroidController Instance { get; } = new AndroidController();

        public List<string> ConnectedDevices { get; private set; } = new List<string>();

        public bool HasConnectedDevices
        {
            get { return ConnectedDevices.Count > 0; }
        }

        /// <summary>The serial numbers of the devices that "adb devices" lists as ready.</summary>
        public void UpdateDeviceList()
        {
            ConnectedDevices = Adb("devices", -1).Split('\n').Skip(1)
                .Select(line => line.Trim().Split('\t'))
                .Where(parts => parts.Length == 2 && parts[1] == "device")
                .Select(parts => parts[0])
                .ToList();
        }

        public Device GetConnectedDevice(string serialNumber)
        {
            return new Device(serialNumber);
        }

        /// <summary>What adb printed; empty when it can't be run or doesn't end in time (ms, -1: no limit).</summary>
        internal static string Adb(string arguments, int timeout)
        {
            try
            {
                var start = new ProcessStartInfo("adb", arguments) { UseShellExecute = false, RedirectStandardOutput = true, CreateNoWindow = true };
                using (Process adb = Process.Start(start))
                {
                    var output = adb.StandardOutput.ReadToEndAsync();
                    if (!adb.WaitForExit(timeout))
                    {
                        adb.Kill();
                        return string.Empty;
                    }
                    return output.Result;
                }
            }
            catch (Exception)
            {
                return string.Empty;
            }
        }
    }

    /// <summary>One device attached over adb.</summary>
    public class Device
    {
        private readonly string _serialNumber;

        internal Device(string serialNumber)
        {
            _serialNumber = serialNumber;
        }

        /// <summary>Installs (or replaces) the app of the .apk; true when adb reports success.</summary>
        public bool InstallApk(string location, int timeout)
        {
            return AndroidController.Adb(string.Format("-s {0} install -r \"{1}\"", _serialNumber, location), timeout).Contains("Success");
        }
    }
}
