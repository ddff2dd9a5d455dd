using DorroVik.Core;
using System;
using System.Linq;

namespace DorroVik.Firmware
{
    // Methods available for performing a firmware upgrade.
    public interface IFirmwareUpgrader
    {
        // Action that is called for informing the user, so he or she can be updated about the firmware upgrade progress.
        //   (Param 1) int: Progress Percentage (0 - 100)
        //   (Param 2) object: Information about current status.
        Action<int, object> ReportUpgradeStatus { get; set; }

        // Back up the equipment configuration and the account number on the hard drive
        // Parameters: FirmwareUpgrade will be used to identify the bootloader version.
        string SaveEquipmentParameters(FirmwareUpgrade fu, Meter eq);

        // Call this before doing firmware upgrading so it can save the hardware parameters read from the equipment.
        HWInput[] SaveHardwareParameters(FirmwareUpgrade fu, Meter eq);

        // Run the equipment to go in Bootloader mode.
        Bootloader RestartToBootloader(FirmwareUpgrade fu, Meter eq);

        // Download the firmware file. This method also checks if it is valid.
        void DownloadFirmware(FirmwareUpgradeDescriptor fwud);

        // Check the file if CRC has verified properly.
        bool CheckCRC(FirmwareUpgradeDescriptor fwud);

        // Upgrade the equipment firmware.
        // Parameters: FirmwareUpgrade will be used to identify the bootloader version.
        UpgradeOperationResult UpgradeFirmware(Bootloader bootloader, FirmwareUpgrade fu, FirmwareUpgradeDescriptor fwud, FirmwareUpgradeMode mode);        

        // Reconnects to the equipment and re-sets/re-instantiates the communications object.
        Meter ReconnectAndResetCommunication(Func<object, bool, Meter> ConnectToEquipmentHandler,
            FirmwareUpgradeMode mode, FirmwareUpgrade fu, FirmwareUpgradeDescriptor fwud, Meter eq);

        // Restore the entire equipment selftest and account number (if it worked).
        void RestoreParameters(FirmwareUpgrade fu, Meter eq);
    }
}
