using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using DorroVik.Core;
using DorroVik.Data;
using DorroVik.DefEquipamentos;
using DorroVik.Log;
using DorroVik.StatusServices;
using DorroVik.Tests.BlobRecovery;
using PnPAL.Physical.Layers;
using PnPAL.Protocol;
using PnPAL.Protocol.Modbus;
using Xunit;
using Slave = ModbusSlave.ModbusSlave;

namespace DorroVik.Tests.Log
{
    /// <summary>
    /// The log download tab's job, as LogUI runs it through LogLogic, on an M500 on the stand-in
    /// meter at 127.0.0.1 (registers of equip/modbus/log.xml, settings equip/memory/log.xml, header
    /// names equip/memsettings/headers.xml). The stand-in plays the meter's logger: the reading
    /// block (LMMLeituraStart at 400) shows the header (reading type 0xF0) or the record (15) of the
    /// row last written to u16IndiceLinha.
    /// </summary>
    [Collection("PnPAL")]
    public class LogDownloadTests : IDisposable
    {
        private const int Areas = 302, ReadingType = 305, AreaName = 306, LogTime = 310, RowSize = 311, RecordCount = 313, Row = 314, ObservationFlags = 315, TimeZone = 316, Block = 400;
        // The 32-bit registers that analyzers (PQ700) read instead, each as its high and low word.
        private const int ObservationFlags32 = 320, RecordCount32 = 322, Row32 = 324;
        private static readonly DateTime T0 = new DateTime(2022, 7, 1, 12, 0, 0);
        private static readonly ulong[] Headers = { PQExportFile.TimeHeader, PQExportFile.VoltageHeader };
        private uint[][] _records = Enumerable.Range(0, 3).Select(i => new[]
        {
            (uint)(T0.AddMinutes(i) - new DateTime(1970, 1, 1)).TotalSeconds,
            BitConverter.ToUInt32(BitConverter.GetBytes(220f + i), 0)
        }).ToArray();
        private readonly Slave _slave = new Slave();
        private readonly Meter _meter;
        private readonly string _blb = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".blb");

        static LogDownloadTests()
        {
            // The BLB surrogates, registered as MainWindow registers them at start.
            RuntimeHelpers.RunClassConstructor(typeof(Base.BlobFixture).TypeHandle);
        }

        public LogDownloadTests()
        {
            _slave.Holding[Areas] = 1;
            _slave.Holding[AreaName] = 'A' << 8 | '1';
            _slave.Holding[ObservationFlags] = 1;
            _slave.Holding[LogTime] = 60;
            _slave.Holding[RowSize] = 4 * 2;
            _slave.Holding[RecordCount] = 3;
            _slave.Holding[TimeZone] = 15;
            _slave.Written = _ => ShowReadingBlock();
            _slave.Start();
            _meter = Meter.CreateMeter(273, "127.0.0.1", "2.3.4a", typeof(EthernetCommunication),
                new object[] { SwapMode.None, AddressingMode.Short, null, null, null, "1001", false },
                new object[] { _slave.Port }, Protocols.ModbusTCP);
            _meter.SetCapability(EquipmentCapability.ModbusRegisters, "log.xml");
            _meter.SetCapability(EquipmentCapability.Datalog, "log.xml");
            _meter.SetCapability(EquipmentCapability.DatalogHeaders, "headers.xml");
            _meter.CreateRegisterDictionary();
            _meter.EquipFamily = EquipmentFamily.M500;
        }

        public void Dispose()
        {
            _meter.Dispose();
            _slave.Dispose();
            File.Delete(_blb);
        }

        /// <summary>
        /// The bitmask header block (reading type 0xF1), one row of two words per 64 header keys:
        /// none of keys 0 to 127 is set, and key 128 (bit 0 of the third row) is.
        /// </summary>
        private static readonly uint[][] BitmaskRows = { new uint[2], new uint[2], new uint[] { 1, 0 } };

        private void ShowReadingBlock()
        {
            int row = _meter.EquipFamily == EquipmentFamily.PQ700 ? _slave.Holding[Row32 + 1] : _slave.Holding[Row];
            uint[] values = _slave.Holding[ReadingType] == 0xF0 && row < Headers.Length ? new[] { (uint)Headers[row], (uint)(Headers[row] >> 32) }
                : _slave.Holding[ReadingType] == 0xF1 && row < BitmaskRows.Length ? BitmaskRows[row]
                : _slave.Holding[ReadingType] == 15 && row < _records.Length ? _records[row] : new uint[2];
            for (int i = 0; i < values.Length; i++)
            {
                _slave.Holding[Block + 2 * i] = (ushort)(values[i] >> 16);
                _slave.Holding[Block + 2 * i + 1] = (ushort)values[i];
            }
        }

        /// <summary>
        /// Runs the download worker's progress and completion one at a time, as the window's
        /// dispatcher does.
        /// </summary>
        private sealed class SerialContext : SynchronizationContext
        {
            private readonly object _gate = new object();

            public override void Post(SendOrPostCallback d, object state)
            {
                ThreadPool.QueueUserWorkItem(_ => { lock (_gate) d(state); });
            }
        }

        /// <summary>
        /// The tab's observation list is bound to the logic: choosing an area has it read the
        /// area's observations.
        /// </summary>
        private static ObservableCollection<EquipmentObservation> ChooseFirstArea(LogLogic logic)
        {
            ObservableCollection<EquipmentObservation> observations = null;
            logic.PropertyChanged += (s, e) => { if (e.PropertyName == LogLogic.ObservationListPropertyPath) observations = logic.ObservationList; };
            logic.CurrentArea = 0;
            return observations;
        }

        /// <summary>
        /// Starts the download on a thread of its own, as the window's thread, and opens the BLB
        /// that the finished download is saved to.
        /// </summary>
        private SuperBlob Download(LogLogic logic)
        {
            var finished = new ManualResetEventSlim();
            logic.DownloadFinished += (s, e) => { logic.SaveFile(_blb); finished.Set(); };
            logic.DownloadCancelled += (s, e) => finished.Set();
            Task start = Task.Run(() =>
            {
                SynchronizationContext.SetSynchronizationContext(new SerialContext());
                try
                {
                    logic.StartDownload();
                }
                finally
                {
                    SynchronizationContext.SetSynchronizationContext(null);
                }
            });

            Assert.True(start.Wait(20000));
            Assert.True(finished.Wait(20000));
            return ProtoSerializer.ProtoOpen<SuperBlob>(_blb);
        }

        [Fact]
        public void An_area_downloads_into_a_blb_with_its_headers_and_records()
        {
            var logic = new LogLogic(_meter);
            ObservableCollection<EquipmentObservation> observations = ChooseFirstArea(logic);
            Assert.Equal(3, observations.Single().RecordsCount);
            SuperBlob blob = Download(logic);
            Assert.Equal("A1", blob.AreaName);
            ObservationBase obs = Assert.IsType<MeasureObservation>(blob.Observations.Single());
            Assert.Equal(new[] { "tsNow", "Voltage" }, obs.Headers.Select(h => h.Name));
            Assert.Equal(60f, obs.LogInterval);
            Assert.Equal(new[] { T0, T0.AddMinutes(1), T0.AddMinutes(2) }, obs.Records.Select(r => r.TimeStamp));
            Assert.Equal(new object[] { 220f, 221f, 222f }, obs.Records.Select(r => r.Data[1]));
        }

        [Fact]
        public void Bitmask_headers_of_several_rows_choose_the_quantities_of_each_row()
        {
            // Header keys of headers.xml: tsNow -1 (always), Current 64, Voltage 128.
            var logic = new LogLogic(_meter);
            logic.Settings.BitMaskHeaders = true;
            ObservableCollection<EquipmentObservation> observations = ChooseFirstArea(logic);
            Assert.Equal(3, observations.Single().RecordsCount);
            ObservationBase obs = Download(logic).Observations.Single();
            Assert.Equal(new[] { "tsNow", "Voltage" }, obs.Headers.Select(h => h.Name));
            Assert.Equal(new object[] { 220f, 221f, 222f }, obs.Records.Select(r => r.Data[1]));
        }

        [Fact]
        public void A_partial_download_from_an_analyzer_whose_probed_record_is_being_written_starts_at_the_first_record_of_the_range()
        {
            // Five records logged a minute apart with a gap after the third, which the meter is
            // writing (its time reads -1): 12:00, 12:01, -1, 12:10, 12:11.
            _meter.EquipFamily = EquipmentFamily.PQ700;
            _records = new[] { 0, 1, -1, 10, 11 }.Select(m => new[]
            {
                m < 0 ? uint.MaxValue : (uint)(T0.AddMinutes(m) - new DateTime(1970, 1, 1)).TotalSeconds,
                BitConverter.ToUInt32(BitConverter.GetBytes(220f + m), 0)
            }).ToArray();
            _slave.Holding[ObservationFlags32 + 1] = 1;
            _slave.Holding[RecordCount32 + 1] = 5;
            var logic = new LogLogic(_meter);
            ObservableCollection<EquipmentObservation> observations = ChooseFirstArea(logic);
            Assert.Equal(5, observations.Single().RecordsCount);
            // The tab's partial download: from 12:04 on.
            logic.Settings.PartialDataDownload = true;
            logic.StartAreaDateTime = T0.AddMinutes(4);
            logic.EndAreaDateTime = T0.AddMinutes(12);
            // The range is searched while the download starts, on the window's thread.
            ObservationBase obs = Download(logic).Observations.Single();
            Assert.Equal(new[] { T0.AddMinutes(10), T0.AddMinutes(11) }, obs.Records.Select(r => r.TimeStamp));
        }

        [Fact]
        public void A_meter_without_areas_offers_no_download_and_says_why()
        {
            _slave.Holding[Areas] = 0;

            Assert.False(new LogLogic(_meter).IsDownloadEnabled);
            Assert.Equal("ERROR_NaoHaAreas", ((ErrorStatus)StatusHandler.Default.Status).Title.Key);
        }
    }
}
