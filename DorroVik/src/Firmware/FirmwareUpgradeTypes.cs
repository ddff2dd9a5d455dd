using System;
using Microsoft.Win32;
using System.Windows;
using System.Xml.Serialization;
using DorroVik.Core;
using System.Windows.Controls;
using DorroVik.Controls;
using System.Threading;

namespace DorroVik.Firmware
{
    // Operation performed when upgrading (see Firmware.xml).
    public enum UpgradeRoutine
    {
        IMSPowerLoader  // Line that supports the 2 bootloaders that can be updated with the equipment account number. (version >= v1.3)
    }

    // Update continuity type.
    public enum UpgradeMode
    {
        Automatic,  // IMSPowerLoaderService is responsible for managing the upgrade process
        Manual    // The window is responsible for managing the upgrade process
    }       

    // Type of update target. 
    public enum UpgradeTarget
    {
        /// <summary>
        /// Order differs from FirmwareUpgradeMode, where Equipment is 0 and Bootloader 1; convert
        /// between them by name, not by casting.
        /// </summary>
        Bootloader,
        Equipment,
    }

    // What is being upgraded or restored.
    public enum FirmwareUpgradeMode
    {
        Equipment,
        Bootloader,
        Restoring
    }

    // Change reason.
    internal enum ChargeMode
    {
        /// <summary>
        /// Values are explicit, so reordering the members keeps their numbers.
        /// </summary>
        Lock = 0,    // Locked
        Unlock = 1,  // Free
        Reclaim = 2  // Already belongs to a company, claim ownership.
    }

    // Operation result.
    public enum UpgradeOperationResult {
        /// <summary>
        /// Every outcome except Cancelled comes in three forms: plain, with disconnect and with
        /// reconnect.
        /// </summary>
        Success,
        SuccessAndDisconnect,
        SuccessAndReconnect,
        Failure, 
        FailureAndDisconnect,
        FailureAndReconnect,
        Cancelled
    }
}
