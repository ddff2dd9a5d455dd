using DorroVik.Core;
using System.Text;
using System.Xml.Serialization;

namespace DorroVik.Firmware
{
    /// <summary>
    /// One firmware upgrade: the firmware file's key information and contents, and what was backed
    /// up from the meter. It is saved to FirmwareUpgrader.FirmwareUpgraderTempFilePath while an
    /// upgrade runs, so that an interrupted one can be restored.
    /// </summary>
    public class FirmwareUpgradeDescriptor
    {
        public UpgradeMode UpgradeMode { get; set; }

        /// <summary>
        /// The firmware's number on the update server (automatic mode).
        /// </summary>
        public int FirmwareID { get; set; }

        public uint CRCOriginal { get; set; }

        public uint CRCEncrypted { get; set; }

        public ulong Polynomial { get; set; }

        public string EquipmentDescription { get; set; }

        public string Fabricante { get; set; }

        public int Equipamento { get; set; }

        public int Modelo { get; set; }

        public string Firmware { get; set; }

        public double FirmwareSizeInKB { get; set; }

        public byte[] FileContents { get; set; }

        public string BackupString { get; set; }

        public HWInput[] HardwareParameters { get; set; }

        public string EquipmentSerialNumber { get; set; }

        /// <summary>
        /// The meter's Modbus address, as its protocol holds it.
        /// </summary>
        public object EquipmentAddress { get; set; }

        /// <summary>
        /// Resource key of the reason the firmware file was refused; null when it is valid.
        /// </summary>
        [XmlIgnore]
        public string ErrorCode { get; set; }

        public FirmwareUpgradeDescriptor()
        {
        }

        /// <summary>
        /// From the bootloader's BIDN answer: "BIDN", equipment family and model (2 bytes each,
        /// big-endian), firmware version (4 characters), serial number (4 bytes, big-endian) and the
        /// manufacturer's name.
        /// </summary>
        public FirmwareUpgradeDescriptor(byte[] identification)
        {
            Equipamento = (identification[4] << 8) + identification[5];
            Modelo = (identification[6] << 8) + identification[7];
            Firmware = Encoding.Default.GetString(identification, 8, 4).Replace("\0", "");
            EquipmentSerialNumber = ((identification[12] << 24) + (identification[13] << 16) + (identification[14] << 8) + identification[15]).ToString();
            Fabricante = Encoding.Default.GetString(identification, 16, identification.Length - 16).Replace("\0", "");
        }
    }
}
