using System.Xml.Serialization;

namespace DorroVik.Firmware
{
    /// <summary>
    /// How a meter is upgraded, read from the file that its FirmwareUpdate capability names
    /// (Firmware.xml): the routine, the registers it backs up and writes, the packet size and the
    /// waits for the device to restart.
    /// </summary>
    public class FirmwareUpgrade
    {
        public UpgradeRoutine UpgradeRoutine { get; set; }

        /// <summary>
        /// Bytes of firmware sent in each BDOW call.
        /// </summary>
        public int PacketSize { get; set; }

        /// <summary>
        /// Milliseconds that the device needs to start its bootloader, and to boot normally.
        /// </summary>
        public int SleepTimeBootloader { get; set; }

        public int SleepTimeNormalBoot { get; set; }

        /// <summary>
        /// Register that asks the device to save its parameters to the backup area; it reads back
        /// true when done.
        /// </summary>
        public string AferRegister { get; set; }

        public string RestartToUpgradeRegister { get; set; }

        public string RebootEquipment { get; set; }

        [XmlArrayItem("Register")]
        public string[] HardwareConfigRegisters { get; set; }

        [XmlArrayItem("Register")]
        public string[] CurrentRegisters { get; set; }

        [XmlArrayItem("Register")]
        public string[] CurrentCalibrationRegisters { get; set; }
    }
}
