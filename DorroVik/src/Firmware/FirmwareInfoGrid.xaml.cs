using DorroVik.DefEquipamentos;
using System.Windows.Controls;

namespace DorroVik.Firmware
{
    /// <summary>
    /// The check page of the upgrade wizard: the firmware file's information beside the equipment
    /// that it goes to.
    /// </summary>
    public partial class FirmwareInfoGrid : Grid
    {
        public FirmwareInfoGrid()
        {
            InitializeComponent();
        }

        /// <summary>
        /// True when the firmware may be installed: the file is for the equipment's manufacturer,
        /// family and model, or the item names no equipment definition (a bootloader or a pending
        /// upgrade, whose serial number was checked before). A message, when given, is shown below.
        /// </summary>
        public bool Initialize(FirmwareUpgradeDescriptor fwud, CustomListViewItem equipment, string message)
        {
            EquipInfoBase eqInfo = equipment == null ? null : equipment.Tag as EquipInfoBase;
            bool matches = eqInfo == null || (eqInfo.Fabricante == fwud.Fabricante && eqInfo.Equipamento.ID == fwud.Equipamento && eqInfo.Modelo.ID == fwud.Modelo);

            txtEquipment.Text = equipment == null ? string.Empty : string.Format("{0} {1}", equipment.Header, equipment.Description);
            txtFirmware.Text = string.Format("{0} {1} {2} ({3:0.0} KB)", fwud.Fabricante, fwud.EquipmentDescription, fwud.Firmware, fwud.FirmwareSizeInKB);
            txtMessage.Text = message ?? (matches ? string.Empty : Utils.StringLocalizavel("ATUALIZACAO_FirmwareIncompativel"));
            return matches;
        }
    }
}
