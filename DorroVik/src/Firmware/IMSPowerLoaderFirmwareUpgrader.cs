/*
 * Upgrades a meter's firmware in stages. It backs up register values and hardware inputs, restarts
 * the device into a bootloader, checks the image CRC, streams the image through bootloader RPC
 * calls, then reconnects and writes the saved values back. BackupValues and _hwInputs carry the
 * saved data from the save methods, or from the descriptor when restoring, to RestoreParameters.
 * Every stage reports progress through ReportUpgradeStatus as a percentage plus a status key, so
 * that delegate must be assigned before the first call.
 */
namespace DorroVik.Firmware
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading;
    using EquipmentCore;
    using Core;
    using DefEquipamentos;
    using PnPAL;
    using PnPAL.Physical;
    using PnPAL.Physical.Layers;
    using PnPAL.Protocol;
    using Log;

    public class IMSPowerLoaderFirmwareUpgrader : IFirmwareUpgrader
    {
        /// <summary>
        /// Maps register name to saved value; a null value is written to the backup string as an
        /// empty field after the colon.
        /// </summary>
        Dictionary<string, int?> BackupValues = new Dictionary<string, int?>();
        const int INT_ADD_SETNEWADDRESS_BROADCAST = 52000; // 0xCB20
        const int FLOAT_ADD_SETNEWADDRESS_BROADCAST = 26000; // 0x6590
        const int DEFAULT_SERIAL_NUMBER = 1234567;

        /// <summary>
        /// Hardware input configuration reapplied by RestoreParameters, which skips it while it is
        /// null.
        /// </summary>
        List<HWInput> _hwInputs;

        /// <summary>
        /// The three register-name lists that make up a backup; callers flatten them into one list
        /// in this order.
        /// </summary>
        string[][] ParameterBackup(FirmwareUpgrade fu)
        {
            return new string[][]
            {
                fu.HardwareConfigRegisters,
                fu.CurrentRegisters,
                fu.CurrentCalibrationRegisters
            };
        }

        /// <summary>
        /// Returns null when Utils.Check rejects the meter; otherwise returns the backup string
        /// built from the freshly read register values.
        /// </summary>
        public string SaveEquipmentParameters(FirmwareUpgrade fu, Meter eq)
        {
            var checkResult = Utils.Check(eq);

            if (checkResult)
            {
                ReportUpgradeStatus(0, "ATUALIZACAO_StatusSalvarParametros");
                // Request FRAM "Save" -> save all current parameters to "Backup" FRAM area
                eq.Registers[fu.AferRegister].Invalidate();
                eq.Registers[fu.AferRegister].Value = DataConversionHub.BoolToHex(true);
                ReportUpgradeStatus(1, "ATUALIZACAO_StatusSalvarParametros");

                // Spins until the save register reads true again, with no other exit from the
                // loop.
                do
                {
                    eq.Registers[fu.AferRegister].Invalidate();
                }
                while (!DataConversionHub.HexToBool(eq.Registers[fu.AferRegister].Value));
                ReportUpgradeStatus(2, "ATUALIZACAO_StatusSalvarParametros");

                // Read all firmware registers
                var regs = ParameterBackup(fu)
                    .Aggregate((a, b) => a.Concat(b).ToArray())
                    .Where(x => eq.Registers.ContainsKey(x))
                    .ToList();

                // Example: hardware {A,B}, current {C}, calibration {D}, and a meter with no C
                // gives regs A,B,D, loaded in one batch call.
                regs.ForEach(x => eq.Registers[x].Invalidate());
                eq.Protocol.LoadRegisters(regs.Select(x => eq.Registers[x]));
                ReportUpgradeStatus(4, "ATUALIZACAO_StatusSalvarParametros");
                // Save the values read
                BackupValues.Clear();

                foreach (string regName in regs)
                {
                    // A name listed in more than one of the three lists would make Add throw on
                    // the duplicate key.
                    BackupValues.Add(regName, eq.Registers[regName].Value);
                }
                ReportUpgradeStatus(5, "ATUALIZACAO_StatusSalvarParametros");

                // Example result: "A:10;B:;D:3", where B held null.
                return GenerateBackupString(BackupValues);
            }

            return null;
        }

        /// <summary>
        /// Captures the meter's hardware inputs into _hwInputs so RestoreParameters can reapply
        /// them, or returns null when Utils.Check fails.
        /// </summary>
        public HWInput[] SaveHardwareParameters(FirmwareUpgrade fu, Meter eq)
        {
            var checkResult = Utils.Check(eq);

            if (checkResult)
            {
                IHwFunctions hwFunc = new IMSFunctions(eq);

                _hwInputs = hwFunc.GetHwInputs();

                return _hwInputs.ToArray();
            }

            return null;
        }

        /// <summary>
        /// Writes 1 to the restart register and closes the meter's link. It then waits
        /// SleepTimeBootloader in ten slices, reporting 5 to 14, and returns a Bootloader that
        /// talks HDLC over serial with the meter's connection arguments.
        /// </summary>
        public Bootloader RestartToBootloader(FirmwareUpgrade fu, Meter eq)
        {
            eq.Registers[fu.RestartToUpgradeRegister].Invalidate();
            eq.Registers[fu.RestartToUpgradeRegister].Value = 1;

            eq.Protocol.PhysicalLayer.Dispose();

            for (int i = 0; i < 10; i++)
            {
                // Integer division: 5005 ms gives ten 500 ms sleeps.
                Thread.Sleep(fu.SleepTimeBootloader / 10);
                ReportUpgradeStatus(5 + i, "ATUALIZACAO_IniciandoBootloader");
            }

            Bootloader newEq = new Bootloader()
            {
                Protocol = new HDLCProtocol(
                                        null,
                                        null,
                                        typeof(SerialCommunication),
                                        eq.Protocol.Arguments)
            };

            return newEq;
        }

        public void DownloadFirmware(FirmwareUpgradeDescriptor fwud)
        {
            switch (fwud.UpgradeMode)
            {
                case UpgradeMode.Manual:
                    break;
                case UpgradeMode.Automatic:
                default:
                    break;
            }
        }

        /// <summary>
        /// The inverse of this format is parsed in UpgradeFirmware's Restoring branch.
        /// </summary>
        string GenerateBackupString(Dictionary<string, int?> BackupValues)
        {
            return string.Join(";", BackupValues.Select(x => string.Format("{0}:{1}", x.Key, x.Value)));
        }

        /// <summary>
        /// Compares the CRC32 of the file bytes with the descriptor's CRCEncrypted value.
        /// </summary>
        public bool CheckCRC(FirmwareUpgradeDescriptor fwud)
        {
            ReportUpgradeStatus(25, "ATUALIZACAO_VerificandoConsistencia");
            return Crc32.Compute(fwud.FileContents) == fwud.CRCEncrypted;
        }

        /// <summary>
        /// Returns Failure if the bootloader twice refuses to start or if any step throws. The
        /// bootloader link is disposed in every case.
        /// </summary>
        public UpgradeOperationResult UpgradeFirmware(Bootloader _bootloader, FirmwareUpgrade _firmwareUpgrade, FirmwareUpgradeDescriptor _fwud, FirmwareUpgradeMode mode)
        {
            ReportUpgradeStatus(30, "ATUALIZACAO_TransmitindoFirmware");

            try
            {
                if (mode == FirmwareUpgradeMode.Restoring)
                {
                    // Backup firmware file on the device and get ready to restore its parameters after the firmware upgrading has finished
                    BackupValues = new Dictionary<string, int?>();
                    // RemoveEmptyEntries drops empty segments such as a trailing ";". Example:
                    // "A:10;B:" gives A=10 and B=null. A segment with no colon throws, and the
                    // catch turns that into Failure.
                    foreach (var item in _fwud.BackupString.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
                    {
                        BackupValues.Add(item.Split(':')[0], item.Split(':')[1] == "" ? (int?)null : int.Parse(item.Split(':')[1]));
                    }

                    _hwInputs = new List<HWInput>();
                    if (_fwud.HardwareParameters != null)
                    {
                        foreach (var hwip in _fwud.HardwareParameters)
                        {
                            _hwInputs.Add(hwip);
                        }
                    }
                }

                byte[] resultArray = null;


                resultArray = (byte[])_bootloader.Protocol.RPCHandler.CallFunction("BIDN", (ulong)0);
                // On a false start, BERR is sent and BSTA is retried once; a second false ends
                // with Failure.
                bool ok = (bool)_bootloader.Protocol.RPCHandler.CallFunction("BSTA", _fwud.Polynomial);
                if (!ok)
                {
                    _bootloader.Protocol.RPCHandler.CallFunction("BERR");
                    ok = (bool)_bootloader.Protocol.RPCHandler.CallFunction("BSTA", _fwud.Polynomial);
                    if (!ok)
                    {
                        return UpgradeOperationResult.Failure;
                    }
                }
                // The original CRC and the total length are announced before any data packet.
                _bootloader.Protocol.RPCHandler.CallFunction("BPRE", _fwud.CRCOriginal, _fwud.FileContents.Length);

                for (int packet = 0; packet < _fwud.FileContents.Length; packet += _firmwareUpgrade.PacketSize)
                {
                    // Example: length 1000 and PacketSize 256 give offsets 0, 256, 512 and 768,
                    // reported as 30, 42, 55 and 68.
                    ReportUpgradeStatus((int)(30 + (50.0 * (double)packet / (double)_fwud.FileContents.Length)), "ATUALIZACAO_TransmitindoFirmware");
                    _bootloader.Protocol.RPCHandler.CallFunction("BDOW", _firmwareUpgrade.PacketSize, 0, Utils.SubArray(_fwud.FileContents, packet, _firmwareUpgrade.PacketSize));
                }

                _bootloader.Protocol.RPCHandler.CallFunction("BFIN");

                return UpgradeOperationResult.Success;
            }
            catch
            {
                // Any exception from parsing or from the RPC calls becomes Failure, so callers see
                // no exception.
                return UpgradeOperationResult.Failure;
            }
            finally
            {
                // Runs after success, failure and the early return alike, pausing 500 ms before
                // closing the bootloader link.
                Thread.Sleep(500);
                _bootloader.Protocol.PhysicalLayer.Dispose();
            }
        }

        /// <summary>
        /// Waits for the device to boot and opens a new serial link. It repeats the FRAM save
        /// handshake, writes back BackupValues and then _hwInputs, and reboots the meter. It
        /// finally reopens the link and formats the log memory. Nothing happens after the link is
        /// reopened if Utils.Check fails.
        /// </summary>
        public void RestoreParameters(FirmwareUpgrade fu, Meter eq)
        {
            Thread.Sleep(fu.SleepTimeBootloader);

            // The link disposed during RestartToBootloader is replaced before any register access.
            eq.Protocol.PhysicalLayer =
                PhysicalLayerManager.Instance.GetPhysicalLayer(
                    type: typeof(SerialCommunication),
                    args: eq.Protocol.Arguments);

            var checkResult = Utils.Check(eq);

            if (checkResult)
            {
                ReportUpgradeStatus(85, "ATUALIZACAO_RestaurandoParametros");
                // Request FRAM "Save" -> save all current parameters to "Backup" FRAM area
                eq.Registers[fu.AferRegister].Invalidate();
                eq.Registers[fu.AferRegister].Value = DataConversionHub.BoolToHex(true);
                ReportUpgradeStatus(86, "ATUALIZACAO_RestaurandoParametros");
                do
                {
                    eq.Registers[fu.AferRegister].Invalidate();
                }
                while (!DataConversionHub.HexToBool(eq.Registers[fu.AferRegister].Value));
                ReportUpgradeStatus(87, "ATUALIZACAO_RestaurandoParametros");

                // Invalidate all firmware registers
                var regs = ParameterBackup(fu)
                    .Aggregate((a, b) => a.Concat(b).ToArray())
                    .Where(x => eq.Registers.ContainsKey(x))
                    .ToList();

                regs.ForEach(x => eq.Registers[x].Invalidate());

                // Restauro os valores
                int percent = 0;
                foreach (var item in BackupValues)
                {
                    // Example: four entries report 87, 89, 91 and 93. An empty map skips the loop,
                    // so the count is never used as a divisor.
                    ReportUpgradeStatus((int)(87 + 8.0 * ((double)percent++ / (double)BackupValues.Count)), "ATUALIZACAO_RestaurandoParametros");
                    eq.Registers[item.Key].Value = item.Value;
                }

                // Restore the device hardware inputs (if possible)
                if (_hwInputs != null)
                {
                    // Hardware inputs come from SaveHardwareParameters or from the descriptor
                    // copied in Restoring mode.
                    new IMSFunctions(eq).SetHwInputs(_hwInputs);
                }

                // Reboot the device
                eq.Registers[fu.RebootEquipment].Invalidate();
                eq.Registers[fu.RebootEquipment].Value = 1;

                ReportUpgradeStatus(95, "ATUALIZACAO_ReiniciandoEquipamento");
                // Waits SleepTimeNormalBoot in five slices for the reboot, reporting 95 to 99.
                for (int i = 0; i < 5; i++)
                {
                    Thread.Sleep(fu.SleepTimeNormalBoot / 5);
                    ReportUpgradeStatus(95 + i, "ATUALIZACAO_ReiniciandoEquipamento");
                }

                // Format the Smart Meter
                ReportUpgradeStatus(99, "ATUALIZACAO_Formatando");
                eq.Protocol.PhysicalLayer.Dispose();
                Thread.Sleep(fu.SleepTimeBootloader);
                // GetType is read from the disposed layer only to pick the same layer type for the
                // new connection.
                eq.Protocol.PhysicalLayer =
                    PhysicalLayerManager.Instance.GetPhysicalLayer(
                        type: eq.Protocol.PhysicalLayer.GetType(),
                        args: eq.Protocol.Arguments);
                LogRecordingLogic.Default.FormatMemory(false);

                if (eq != null)
                {
                    eq.Protocol.PhysicalLayer =
                        PhysicalLayerManager.Instance.GetPhysicalLayer(
                            type: eq.Protocol.PhysicalLayer.GetType(),
                            args: eq.Protocol.Arguments);
                }
            }
        }

        /// <summary>
        /// Receives a percentage and a status key; invoked directly, so it must be non-null.
        /// </summary>
        public Action<int, object> ReportUpgradeStatus { get; set; }

        /// <summary>
        /// Waits SleepTimeNormalBoot, reporting 80 to 84 as i/2 rounds down. It reconnects only
        /// when there is no meter in Restoring mode or a live meter in Equipment mode. Otherwise eq
        /// is returned as given, with its address updated when it is not null.
        /// </summary>
        public Meter ReconnectAndResetCommunication(Func<object, bool, Meter> ConnectToEquipmentHandler, FirmwareUpgradeMode mode, FirmwareUpgrade fu, FirmwareUpgradeDescriptor fwud, Meter eq)
        {
            for (int i = 0; i < 10; i++)
            {
                Thread.Sleep(fu.SleepTimeNormalBoot / 10);
                ReportUpgradeStatus(80 + (i / 2), "ATUALIZACAO_ReiniciandoEquipamento");
            }

            // Try restabilishing connection up to 4 times
            if ((eq == null && mode == FirmwareUpgradeMode.Restoring) || (eq != null && mode == FirmwareUpgradeMode.Equipment))
            {
                // With the do-while test n-- > 0, this allows four attempts: n is tested at 3, 2,
                // 1 and 0.
                int n = 3;

                do
                {
                    Thread.Sleep(1000);

                    if (fwud.Equipamento == EquipmentUtils.P600_2 || fwud.Equipamento == EquipmentUtils.P700 || fwud.Equipamento == EquipmentUtils.P300_2 || fwud.Equipamento == EquipmentUtils.PQ600 || fwud.Equipamento == EquipmentUtils.PQ700 || fwud.Equipamento == EquipmentUtils.PQA700 || fwud.Equipamento == EquipmentUtils.PQ300 || fwud.Equipamento == EquipmentUtils.MQ700)
                    {
                        // These models are always reached at address 1, which overwrites the saved
                        // address before connecting.
                        fwud.EquipmentAddress = (byte)1;
                    }

                    // The second argument is true only for T500_2.
                    eq = ConnectToEquipmentHandler((byte)fwud.EquipmentAddress, fwud.Equipamento == EquipmentUtils.T500_2);

                    if (eq != null)
                    {
                        break;
                    }
                }
                while (n-- > 0);

                if (eq == null)
                {
                    // Null means no attempt connected, and RestoreParameters is then skipped by
                    // the caller.
                    return null;
                }
            }

            if (eq != null)
            {
                // The protocol address is set from the descriptor, so it is 1 for the models
                // listed above.
                eq.Protocol.Address = (byte)fwud.EquipmentAddress;
            }

            return eq;
        }
    }
}
