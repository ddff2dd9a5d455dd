using DorroVik.SellingSvc;
using System;
using System.Collections.Generic;
using System.IO;

namespace DorroVik.Firmware
{
    /// <summary>
    /// Firmware updates from the selling service: the list for an equipment, and the file of one of
    /// them. Each answer goes to its callback before the call returns; null when the service can't
    /// give it (not logged in, no connection).
    /// </summary>
    public class AutomaticFirmwareUpgrade
    {
        public Action<IEnumerable<FirmwareUpdateInfo>> AutomaticFirmwareUpdateListDownloaded { get; set; }

        public Action<Stream, int> FirmwareUpdateDownloaded { get; set; }

        public void LookForUpdates(string firmware, int equipmentID, int modelID, string factory)
        {
            FirmwareUpdateInfo[] list = null;
            try
            {
                list = Login.SellingService.Service.GetFirmwareUpdates(firmware, equipmentID, modelID, factory);
            }
            catch
            {
            }
            AutomaticFirmwareUpdateListDownloaded?.Invoke(list);
        }

        public void DownloadFirmwareUpdate(int firmwareID)
        {
            byte[] file = null;
            try
            {
                file = Login.SellingService.Service.DownloadFirmware(firmwareID);
            }
            catch
            {
            }
            FirmwareUpdateDownloaded?.Invoke(file == null ? null : new MemoryStream(file), file == null ? 0 : file.Length);
        }
    }

    /// <summary>An update of the list, with the definition of the equipment that it is for.</summary>
    public class AutomaticFirmwareUpdateInfoWrapper
    {
        public DefEquipamentos.EquipInfo Equipment { get; private set; }

        public FirmwareUpdateInfo UpdateInfo { get; private set; }

        public AutomaticFirmwareUpdateInfoWrapper(DefEquipamentos.EquipInfo equipment, FirmwareUpdateInfo updateInfo)
        {
            Equipment = equipment;
            UpdateInfo = updateInfo;
        }

        public override string ToString()
        {
            return string.Format("{0} {1} {2} {3}", Equipment.Fabricante, Equipment.Equipamento.Name, Equipment.Modelo.Name, UpdateInfo.Version);
        }
    }
}
