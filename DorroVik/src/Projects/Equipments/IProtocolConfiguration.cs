namespace DorroVik.Projects.Equipments
{
    /// <summary>
    /// The protocol settings grid of the equipment tab (Modbus or Ethernet): it shows an equipment
    /// and builds one from the common selections and its own fields.
    /// </summary>
    public interface IProtocolConfiguration
    {
        EquipmentSettings CommonEquipmentSettings { get; set; }

        Core.EquipmentData GetEquipment();

        void SetEquipment(Core.EquipmentData eq);

        bool IsValidEquipment();

        void UpdateLists(DefEquipamentos.EquipInfo eq);
    }
}
