using System.IO;

namespace DorroVik.Firmware
{
    /// <summary>
    /// The upgrade routines and the file that keeps an upgrade in progress.
    /// </summary>
    public static class FirmwareUpgrader
    {
        public static string FirmwareUpgraderTempFilePath = Path.Combine(Utils.EquipBasePath, "temp", "FirmwareUpgrade.xml");

        /// <summary>
        /// True when an upgrade was interrupted: the saved descriptor still holds a firmware file
        /// (a finished or cancelled upgrade leaves an empty one).
        /// </summary>
        public static bool HasPendingUpgrade()
        {
            if (!File.Exists(FirmwareUpgraderTempFilePath))
                return false;
            try
            {
                var fwud = Utils.GetDeserializedXML(FirmwareUpgraderTempFilePath, typeof(FirmwareUpgradeDescriptor)) as FirmwareUpgradeDescriptor;
                return fwud != null && fwud.FileContents != null && fwud.FileContents.Length > 0;
            }
            catch
            {
                return false;
            }
        }

        public static IFirmwareUpgrader GetFirmwareUpgraderSocket(UpgradeRoutine routine)
        {
            switch (routine)
            {
                case UpgradeRoutine.IMSPowerLoader:
                    return new IMSPowerLoaderFirmwareUpgrader();
                default:
                    return null;
            }
        }
    }
}
