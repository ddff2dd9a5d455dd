using DorroVik.Core;
using DorroVik.Firmware;
using DorroVik.Tests.PnPAL;
using PnPAL.Protocol;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using Xunit;

namespace DorroVik.Tests.Equipment
{
    /// <summary>
    /// The firmware upgrade of a meter in its bootloader: the file's check, and the HDLC commands
    /// that carry it to a stand-in bootloader on the line.
    /// </summary>
    public class FirmwareTests
    {
        private readonly List<byte[]> _requests = new List<byte[]>();

        private IMSPowerLoaderFirmwareUpgrader Upgrader()
        {
            return new IMSPowerLoaderFirmwareUpgrader() { ReportUpgradeStatus = (percent, status) => { } };
        }

        /// <summary>
        /// A bootloader on the line: it keeps each request's payload and acknowledges it with the
        /// command's name; left in error, it answers the first start (or as many as told) with BERR.
        /// </summary>
        private Bootloader Connect(bool answers = true, int rejectedStarts = 1)
        {
            Func<byte[], byte[]> bootloader = frame =>
            {
                var payload = new List<byte>();
                for (int i = 1; i < frame.Length - 1; i++)
                    payload.Add(frame[i] == 0x7D ? (byte)(frame[++i] ^ 0x20) : frame[i]);
                _requests.Add(payload.Take(payload.Count - 2).ToArray());
                string command = Encoding.ASCII.GetString(payload.ToArray(), 0, 4);
                bool inError = command == "BSTA" && Commands().Count(c => c == "BSTA") <= rejectedStarts;
                return answers ? HdlcBootloaderTests.Frame(Encoding.ASCII.GetBytes(inError ? "BERR" : command)) : null;
            };
            return new Bootloader() { Protocol = new HDLCProtocol(null, null, ScriptedLine.Type, bootloader) };
        }

        private IEnumerable<string> Commands()
        {
            return _requests.Select(r => Encoding.ASCII.GetString(r, 0, 4));
        }

        [Fact]
        public void The_firmware_goes_to_the_bootloader_in_packets_after_its_start_and_preparation()
        {
            byte[] file = Enumerable.Range(1, 8).Select(i => (byte)i).ToArray();
            var fwud = new FirmwareUpgradeDescriptor() { FileContents = file, CRCOriginal = 0x11223344, Polynomial = 0x04C11DB7 };

            var result = Upgrader().UpgradeFirmware(Connect(), new FirmwareUpgrade() { PacketSize = 4 }, fwud, FirmwareUpgradeMode.Equipment);

            Assert.Equal(UpgradeOperationResult.Success, result);
            Assert.Equal(new[] { "BIDN", "BSTA", "BERR", "BSTA", "BPRE", "BDOW", "BDOW", "BFIN" }, Commands());
            Assert.Equal(new byte[] { 0, 0, 0, 0, 0x04, 0xC1, 0x1D, 0xB7 }, _requests[1].Skip(4));
            Assert.Equal(new byte[] { 0x11, 0x22, 0x33, 0x44, 0, 0, 0, 8 }, _requests[4].Skip(4));
            Assert.Equal(new byte[] { 0, 0, 0, 4, 0, 0, 0, 0, 1, 2, 3, 4 }, _requests[5].Skip(4));
            Assert.Equal(new byte[] { 0, 0, 0, 4, 0, 0, 0, 0, 5, 6, 7, 8 }, _requests[6].Skip(4));
        }

        [Fact]
        public void A_bootloader_that_does_not_answer_fails_the_upgrade()
        {
            var fwud = new FirmwareUpgradeDescriptor() { FileContents = new byte[4] };

            Assert.Equal(UpgradeOperationResult.Failure, Upgrader().UpgradeFirmware(Connect(false), new FirmwareUpgrade() { PacketSize = 4 }, fwud, FirmwareUpgradeMode.Equipment));
            Assert.Equal(new[] { "BIDN" }, Commands());
        }

        [Fact]
        public void A_bootloader_that_rejects_the_start_again_fails_the_upgrade_before_the_download()
        {
            var fwud = new FirmwareUpgradeDescriptor() { FileContents = new byte[4] };

            Assert.Equal(UpgradeOperationResult.Failure, Upgrader().UpgradeFirmware(Connect(rejectedStarts: 2), new FirmwareUpgrade() { PacketSize = 4 }, fwud, FirmwareUpgradeMode.Equipment));
            Assert.Equal(new[] { "BIDN", "BSTA", "BERR", "BSTA" }, Commands());
        }

        [Fact]
        public void A_restore_takes_a_backup_that_holds_a_register_without_a_value()
        {
            var fwud = new FirmwareUpgradeDescriptor() { FileContents = new byte[4], BackupString = "Ia:5;Ib:" };

            Assert.Equal(UpgradeOperationResult.Success, Upgrader().UpgradeFirmware(Connect(), new FirmwareUpgrade() { PacketSize = 4 }, fwud, FirmwareUpgradeMode.Restoring));
            Assert.Equal("BFIN", Commands().Last());
        }

        [Fact]
        public void A_firmware_file_whose_CRC_does_not_match_is_refused()
        {
            byte[] contents = Encoding.ASCII.GetBytes("123456789");
            var fwud = new FirmwareUpgradeDescriptor() { FileContents = contents, CRCEncrypted = 0xCBF43926 };

            Assert.True(Upgrader().CheckCRC(fwud));
            fwud.FileContents = contents.Reverse().ToArray();
            Assert.False(Upgrader().CheckCRC(fwud));
        }

        /// <summary>
        /// A meter in its bootloader, upgraded with a file that names the firmware it brings, which
        /// no definition names: the upgrade takes the routine of the equipment's definition. The
        /// grid's Initialize runs bw_DoWork on its BackgroundWorker with these arguments.
        /// </summary>
        [Fact]
        public void A_meter_in_its_bootloader_takes_a_firmware_that_no_definition_names()
        {
            Utils.PathXMLEquipmentDefinitions = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "equip", "defs");
            string saved = FirmwareUpgrader.FirmwareUpgraderTempFilePath;
            FirmwareUpgrader.FirmwareUpgraderTempFilePath = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".xml");
            var fwud = new FirmwareUpgradeDescriptor() { Fabricante = "VELLENO", Equipamento = 273, Modelo = 1, Firmware = "2.4.0", FileContents = Encoding.ASCII.GetBytes("123456789"), CRCEncrypted = 0xCBF43926 };
            Bootloader bootloader = Connect();
            var work = new DoWorkEventArgs(new object[] { null, fwud, bootloader, FirmwareUpgradeMode.Bootloader });
            try
            {
                typeof(UpgradeGrid).GetMethod("bw_DoWork", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(new UpgradeGrid(), new object[] { null, work });
            }
            finally
            {
                File.Delete(FirmwareUpgrader.FirmwareUpgraderTempFilePath);
                FirmwareUpgrader.FirmwareUpgraderTempFilePath = saved;
            }

            Assert.Same(bootloader, work.Result);
            Assert.Equal("BFIN", Commands().Last());
        }

        /// <summary>
        /// The grid's BackgroundWorker: bw_DoWork with these arguments, then bw_RunWorkerCompleted
        /// with its result or error, which the grid reports upwards.
        /// </summary>
        private static UpgradeOperationResult RunGrid(UpgradeGrid grid, object[] arguments)
        {
            var reported = new List<UpgradeOperationResult>();
            grid.ReportUpgradeResult = result => reported.Add(result);
            Utils.PathXMLEquipmentDefinitions = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "equip", "defs");
            string saved = FirmwareUpgrader.FirmwareUpgraderTempFilePath;
            FirmwareUpgrader.FirmwareUpgraderTempFilePath = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".xml");
            var work = new DoWorkEventArgs(arguments);
            Exception error;
            try
            {
                error = Record.Exception(() => typeof(UpgradeGrid).GetMethod("bw_DoWork", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(grid, new object[] { null, work }))?.InnerException;
            }
            finally
            {
                File.Delete(FirmwareUpgrader.FirmwareUpgraderTempFilePath);
                FirmwareUpgrader.FirmwareUpgraderTempFilePath = saved;
            }
            typeof(UpgradeGrid).GetMethod("bw_RunWorkerCompleted", BindingFlags.Instance | BindingFlags.NonPublic)
                .Invoke(grid, new object[] { null, new RunWorkerCompletedEventArgs(error == null ? work.Result : null, error, false) });
            return Assert.Single(reported);
        }

        [Fact]
        public void A_restore_whose_meter_does_not_come_back_is_reported_as_failed()
        {
            var fwud = new FirmwareUpgradeDescriptor() { Fabricante = "VELLENO", Equipamento = 273, Modelo = 1, Firmware = "2.3.4a", FileContents = Encoding.ASCII.GetBytes("123456789"), CRCEncrypted = 0xCBF43926, BackupString = "Ia:5", EquipmentAddress = (byte)1 };
            var grid = new UpgradeGrid() { ConnectToEquipmentHandler = (address, wide) => null };

            Assert.Equal(UpgradeOperationResult.Failure, RunGrid(grid, new object[] { null, fwud, Connect(), FirmwareUpgradeMode.Restoring }));
            Assert.Equal("BFIN", Commands().Last());
        }

        [Fact]
        public void An_upgrade_for_a_meter_family_without_a_definition_is_reported_as_failed()
        {
            var fwud = new FirmwareUpgradeDescriptor() { Fabricante = "VELLENO", Equipamento = 999, Modelo = 1, Firmware = "1.0", FileContents = Encoding.ASCII.GetBytes("123456789"), CRCEncrypted = 0xCBF43926 };

            Assert.Equal(UpgradeOperationResult.Failure, RunGrid(new UpgradeGrid(), new object[] { null, fwud, Connect(), FirmwareUpgradeMode.Bootloader }));
        }
    }
}
