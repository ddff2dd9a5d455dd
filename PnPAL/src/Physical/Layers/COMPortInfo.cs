/*
 * Lists the machine's working serial ports by querying WMI for Plug and Play devices whose caption
 * contains "(COM". Each match becomes an immutable record holding the port name, the device ids
 * and the description. Instances come only from GetCOMPortsInfo, because the constructor is
 * private, and every call builds a fresh list. SerialCommunication.IsStillValid uses this list to
 * check whether its port still exists.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Management;

namespace PnPAL.Physical.Layers
{
    public class COMPortInfo
    {
        public string Name { get; }
        public string DeviceID { get; }
        public string PnpDeviceID { get; }
        public string Description { get; }

        /// <summary>
        /// USB serial adapters have a Plug and Play id that starts with USB.
        /// </summary>
        public COMPortType Type => PnpDeviceID.StartsWith("USB") ? COMPortType.USB : COMPortType.COM;

        public static List<COMPortInfo> GetCOMPortsInfo()
        {
            List<COMPortInfo> comPortInfoList = new List<COMPortInfo>();
            // WMI is Windows' own; elsewhere (Mono) no port is listed.
            if (Environment.OSVersion.Platform != PlatformID.Win32NT)
                return comPortInfoList;

            // Connects to the local machine's CIMV2 namespace through ProcessConnection, which
            // connects eagerly, so a WMI connection error comes out of this call.
            ManagementScope connectionScope = ProcessConnection.ConnectionScope(
                Environment.MachineName,
                ProcessConnection.ProcessConnectionOptions(),
                        @"\root\CIMV2");

            // ConfigManagerErrorCode = 0 keeps only the devices Windows reports as working, so
            // disabled or faulted adapters are never listed.
            ObjectQuery objectQuery = new ObjectQuery("SELECT * FROM Win32_PnPEntity WHERE ConfigManagerErrorCode = 0");

            ManagementObjectSearcher comPortSearcher = new ManagementObjectSearcher(connectionScope, objectQuery);

            using(comPortSearcher)
            {
                string caption = null;
                foreach (ManagementObject obj in comPortSearcher.Get())
                {
                    if (obj != null)
                    {
                        object captionObj = obj["Caption"];
                        if (captionObj != null)
                        {
                            caption = captionObj.ToString();
                            if(caption.Contains("(COM"))
                            {
                                // The name is taken from the last "(COM" onward, with its
                                // parentheses removed. For example, the caption "USB Serial Port
                                // (COM5)" gives "(COM5)", which becomes "COM5".
                                comPortInfoList.Add(new COMPortInfo(caption.Substring(caption.LastIndexOf("(COM")).Replace("(", String.Empty).Replace(")", String.Empty),
                                                                       obj["DeviceID"].ToString(),
                                                                       obj["PnpDeviceID"].ToString(),
                                                                       obj["Description"].ToString())
                                );
                            }
                        }
                    }
                }

            }
            return comPortInfoList;
        }

        COMPortInfo(string name, string deviceID, string pnpDeviceID, string description)
        {
            Name = name;
            DeviceID = deviceID;
            PnpDeviceID = pnpDeviceID;
            Description = description;
        }
    }
}
