using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading.Tasks;
using DorroVik.Core;
using DorroVik.DefEquipamentos;
using DorroVik.Log;
using DorroVik.StatusServices;
using PnPAL.Physical.Layers;
using PnPAL.Protocol;
using PnPAL.Protocol.Modbus;
using Xunit;
using Slave = ModbusSlave.ModbusSlave;

namespace DorroVik.Tests.Log
{
    /// <summary>
    /// The recording tab's commands, as LogRecordingLogic runs them on the log recording that the
    /// program picks for an M500 on the stand-in meter at 127.0.0.1 (LOG_STATUS at 300, formatMemory
    /// at 301, the area count at 302: equip/modbus/log.xml).
    /// </summary>
    [Collection("PnPAL")]
    public class LogRecordingTests : IDisposable
    {
        private readonly Slave _slave = new Slave();
        private readonly Meter _meter;

        public LogRecordingTests()
        {
            _slave.Start();
            _meter = Meter.CreateMeter(273, "127.0.0.1", "2.3.4a", typeof(EthernetCommunication),
                new object[] { SwapMode.None, AddressingMode.Short, null, null, null, "1001", false },
                new object[] { _slave.Port }, Protocols.ModbusTCP);
            _meter.SetCapability(EquipmentCapability.ModbusRegisters, "log.xml");
            _meter.SetCapability(EquipmentCapability.Datalog, "log.xml");
            _meter.CreateRegisterDictionary();
            _meter.EquipFamily = EquipmentFamily.M500;
            // As the connection manager sets them up on connecting.
            LogRecordingLogic.Equipment = _meter;
            _meter.socketLogRecording = Utils.GetLogRecording(_meter);
        }

        public void Dispose()
        {
            LogRecordingLogic.Equipment = null;
            _meter.Dispose();
            _slave.Dispose();
        }

        /// <summary>
        /// The recording tab's buttons and status are bound to the recording's Status, which each
        /// command announces.
        /// </summary>
        [Fact]
        public void Start_pause_and_stop_write_their_commands_to_the_log_status()
        {
            var heard = new List<string>();
            Assert.IsAssignableFrom<INotifyPropertyChanged>(_meter.socketLogRecording).PropertyChanged += (s, e) => heard.Add(e.PropertyName);

            LogRecordingLogic.Default.StartDownload(true);
            Assert.Equal(1, _slave.Holding[300]);

            _slave.Holding[300] = 5; // the meter is recording
            LogRecordingLogic.Default.PauseDownload();
            Assert.Equal(2, _slave.Holding[300]);

            LogRecordingLogic.Default.StopDownload();
            Assert.Equal(0, _slave.Holding[300]);
            Assert.Equal(new[] { "Status", "Status", "Status" }, heard);
        }

        [Fact]
        public void Starting_a_paused_log_resumes_it_with_the_pause_command()
        {
            _slave.Holding[300] = 7;
            LogRecordingLogic.Default.StartDownload(true);
            Assert.Equal(2, _slave.Holding[300]);
        }

        [Fact]
        public void A_stopped_log_is_formatted_through_the_format_register()
        {
            LogRecordingLogic.Default.FormatMemory(true);
            Assert.Equal(1, _slave.Holding[301]);
            Assert.IsType<InfoStatus>(StatusHandler.Default.Status);
        }

        [Fact]
        public void Format_is_refused_while_recording_and_the_areas_left_are_reported()
        {
            _slave.Holding[300] = 5;
            _slave.Holding[302] = 3;
            LogRecordingLogic.Default.FormatMemory(true);
            Assert.Equal(0, _slave.Holding[301]);
            Assert.IsType<ErrorStatus>(StatusHandler.Default.Status);
        }

        [Fact]
        public void A_PQA700_format_that_leaves_areas_is_reported_after_its_retries()
        {
            _meter.EquipFamily = EquipmentFamily.PowerQualityA700;
            _meter.socketLogRecording = Utils.GetLogRecording(_meter);
            _slave.Holding[300] = 5;
            _slave.Holding[302] = 3;
            // The meter is recording and keeps its areas: the check gives up instead of polling forever.
            Assert.True(Task.Run(() => LogRecordingLogic.Default.FormatMemory(true)).Wait(TimeSpan.FromSeconds(30)));
            Assert.IsType<ErrorStatus>(StatusHandler.Default.Status);
        }
    }
}
