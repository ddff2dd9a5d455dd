using DorroVik.Core;
using DorroVik.DefEquipamentos;
using PnPAL;
using PnPAL.Physical.Layers;
using PnPAL.Protocol;
using PnPAL.Protocol.Modbus;
using PnPAL.Register;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Xunit;
using Slave = ModbusSlave.ModbusSlave;

namespace DorroVik.Tests.PnPAL
{
    /// <summary>
    /// The jobs that talk to a meter, against the stand-in meter over Modbus TCP on 127.0.0.1.
    /// </summary>
    [Collection("PnPAL")]
    public class StandInMeterTests : IDisposable
    {
        private const string Ip = "127.0.0.1";
        private readonly Slave _slave = new Slave();

        public StandInMeterTests()
        {
            _slave.Start();
        }

        public void Dispose()
        {
            _slave.Dispose();
        }

        /// <summary>
        /// As ConnectionUtils.AsMeter builds a saved ModbusTCP device: short addressing, no swap.
        /// </summary>
        private Meter CreateMeter()
        {
            Meter meter = Meter.CreateMeter(273, Ip, "2.3.4a", typeof(EthernetCommunication),
                new object[] { SwapMode.None, AddressingMode.Short, null, null, null, "1001", false },
                new object[] { _slave.Port }, Protocols.ModbusTCP);
            meter.SetCapability(EquipmentCapability.ModbusRegisters, "test.xml");
            meter.CreateRegisterDictionary();
            return meter;
        }

        [Fact]
        public void IdentifyEquipment_reads_the_slave_id_record()
        {
            _slave.Serial = 123456;
            _slave.Build = 77;
            using (var protocol = new ModbusTCP(SwapMode.Both, AddressingMode.Long, Ip, null, typeof(EthernetCommunication), Ip, _slave.Port))
            {
                EquipmentIdentification id = protocol.IdentifyEquipment();

                Assert.Equal("VELLENO", id.EquipInfoBase.Fabricante);
                Assert.Equal(273, id.EquipInfoBase.Equipamento.ID);
                Assert.Equal(1, id.EquipInfoBase.Modelo.ID);
                Assert.Equal("2.3.4a", id.EquipInfoBase.Firmware);
                Assert.Equal("77", id.EquipInfoBase.FirmwareBuild);
                Assert.Equal("123456", id.SerialNumber);
                Assert.Equal(new object[] { SwapMode.None, AddressingMode.Short, false }, id.Arguments);
            }
        }

        [Fact]
        public void Vendor_drivers_identify_only_their_own_brand()
        {
            _slave.Brand = "GARRITIX";
            using (var velleno = new ModbusTCP(SwapMode.None, AddressingMode.Short, Ip, null, typeof(EthernetCommunication), Ip, _slave.Port))
                Assert.Null(velleno.IdentifyEquipment());
            using (var garritix = new ModbusTCPGarritix(SwapMode.None, AddressingMode.Short, Ip, null, typeof(EthernetCommunication), Ip, _slave.Port))
                Assert.Equal("GARRITIX", garritix.IdentifyEquipment().EquipInfoBase.Fabricante);
        }

        [Fact]
        public void Register_map_of_a_saved_device_builds_the_registers()
        {
            using (Meter meter = CreateMeter())
            {
                Assert.IsType<ModbusEquipment>(meter);
                Assert.IsType<ModbusTCP>(meter.Protocol);
                var energy = (ModbusRegister)meter.Registers["Energy"];
                Assert.Equal(new object[] { 200, 100, 32, ModbusRegisterType.Holding, "Energy" }, new object[] { energy.IntAddr, energy.FloatAddr, energy.RegLength, energy.RegType, energy.Block.Name });
                Assert.IsType<ModbusBlockRegister>(meter.Registers["Current"]);
                Assert.False(meter.Registers.ContainsKey("Empty"));
            }
        }

        [Fact]
        public void A_written_register_reads_back_from_the_meter()
        {
            using (Meter meter = CreateMeter())
            {
                meter.Registers["Setpoint"].Value = 1234;
                Assert.Equal(1234, _slave.Holding[100]);

                _slave.Holding[100] = 4321;
                meter.Registers["Setpoint"].Invalidate();
                Assert.Equal(4321, meter.Registers["Setpoint"].Value);
            }
        }

        [Fact]
        public void Byte_and_bit_views_share_one_word()
        {
            _slave.Holding[101] = 0x12AB;
            _slave.Holding[102] = 0x0009;
            _slave.Holding[103] = 0x00A5;
            using (Meter meter = CreateMeter())
            {
                Assert.Equal(0x12, meter.Registers["StatusHigh"].Value);
                Assert.Equal(0xAB, meter.Registers["StatusLow"].Value);
                Assert.Equal(1, meter.Registers["Alarm"].Value);
                Assert.Equal(0xA, meter.Registers["Mode"].Value);

                meter.Registers["StatusLow"].Value = 0x34;
                meter.Registers["Alarm"].Value = 0;
                meter.Registers["Mode"].Value = 0x3;
                Assert.Equal(new ushort[] { 0x1234, 0x0001, 0x0035 }, new[] { _slave.Holding[101], _slave.Holding[102], _slave.Holding[103] });
            }
        }

        [Fact]
        public void A_byte_set_to_the_value_of_the_whole_word_is_written()
        {
            _slave.Holding[101] = 0x0012;
            using (Meter meter = CreateMeter())
            {
                Assert.Equal(0, meter.Registers["StatusHigh"].Value);

                meter.Registers["StatusHigh"].Value = 0x12;

                Assert.Equal(0x1212, _slave.Holding[101]);
            }
        }

        [Fact]
        public void A_value_wider_than_its_bit_range_leaves_the_other_bits_alone()
        {
            _slave.Holding[103] = 0x00A5;
            using (Meter meter = CreateMeter())
            {
                meter.Registers["Mode"].Value = 0x13;

                Assert.Equal(0x0035, _slave.Holding[103]);
            }
        }

        [Fact]
        public void A_long_register_on_short_addressing_spans_two_words()
        {
            using (Meter meter = CreateMeter())
            {
                meter.Registers["Energy"].Value = 0x12345;
                Assert.Equal(new ushort[] { 0x0001, 0x2345 }, new[] { _slave.Holding[200], _slave.Holding[201] });

                _slave.Holding[200] = 0xFFFF;
                meter.Registers["Energy"].Invalidate();
                Assert.Equal(unchecked((int)0xFFFF2345), meter.Registers["Energy"].Value);
            }
        }

        [Fact]
        public void Bulk_reads_and_writes_go_in_one_frame()
        {
            _slave.Input[0] = 2200;
            _slave.Input[1] = 15;
            using (Meter meter = CreateMeter())
            {
                // The MSB and LSB halves of a word are merged into one value.
                meter.Protocol.WriteRegisters(new[] { "Setpoint", "StatusHigh", "StatusLow" }, new[] { 5, 0x12, 0x34 }, false);
                Assert.Equal(new ushort[] { 5, 0x1234 }, new[] { _slave.Holding[100], _slave.Holding[101] });

                // A block-only register fetches its whole block, filling its neighbour too.
                Assert.Equal(15, meter.Registers["Current"].Value);
                _slave.Input[0] = 0;
                Assert.Equal(2200, meter.Registers["Voltage"].Value);

                Assert.Throws<InvalidOperationException>(() => meter.Protocol.WriteRegisters(new[] { "Setpoint", "Voltage" }, new[] { 1, 2 }, false));
            }
        }

        /// <summary>
        /// ModbusTCP on test.xml, with the registers that a frame's cache update picks open to the test.
        /// </summary>
        private class TcpCacheUpdate : ModbusTCP
        {
            public TcpCacheUpdate(int port)
                : base(SwapMode.None, AddressingMode.Short, Ip, System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "equip", "modbus", "test.xml"), typeof(EthernetCommunication), Ip, port) { }

            public IEnumerable<string> Keys(params byte[] frame) => GetRegistersToUpdate(frame, frame, AddressingMode.Short, false).Select(r => r.Key);
        }

        [Fact]
        public void A_write_updates_the_cache_of_the_written_coil_or_holding_register_only()
        {
            using (var tcp = new TcpCacheUpdate(_slave.Port))
            {
                Assert.Equal(new[] { "Setpoint" }, tcp.Keys(0, 1, 0, 0, 0, 6, 1, 0x06, 0, 100, 1, 2));
                Assert.Equal(new[] { "Relay1" }, tcp.Keys(0, 1, 0, 0, 0, 6, 1, 0x05, 0, 0, 0xFF, 0));
            }
        }

        [Fact]
        public void A_broadcast_is_carried_out_without_a_reply()
        {
            using (Meter meter = CreateMeter())
            {
                meter.Protocol.SendBroadcastMessage(new List<RegisterBase> { meter.Registers["Setpoint"] }, 77);
                for (int i = 0; i < 50 && _slave.Holding[100] != 77; i++)
                    Thread.Sleep(20);
                Assert.Equal(77, _slave.Holding[100]);

                meter.Registers["Setpoint"].Invalidate();
                Assert.Equal(77, meter.Registers["Setpoint"].Value);
            }
        }

        [Fact]
        public void Device_functions_run_by_name()
        {
            using (Meter meter = CreateMeter())
            {
                Assert.True(meter.HasFunction("SlaveID"));
                Assert.False(meter.HasFunction("BlockRequest"));
                var reply = (byte[])meter.RunFunction("SlaveID", Ip);
                Assert.Equal(new byte[] { 1, 0x11, 24, (byte)'V' }, new[] { reply[0], reply[1], reply[2], reply[3] });
                Assert.Throws<ProtocolException>(() => meter.RunFunction("BlockRequest"));
            }
        }

        [Fact]
        public void An_exception_reply_raises_ModbusException()
        {
            using (Meter meter = CreateMeter())
            {
                // The stand-in does not serve coils (function 1).
                var ex = Assert.Throws<ModbusException>(() => meter.Registers["Relay1"].Value);
                Assert.Equal("Modbus error. Error code 1", ex.Message);
                Assert.IsAssignableFrom<PnPALException>(ex);
            }
        }

        [Fact]
        public void A_link_that_the_meter_closes_is_connected_again_by_the_next_read()
        {
            _slave.Holding[100] = 5;
            using (Meter meter = CreateMeter())
            {
                Assert.Equal(5, meter.Registers["Setpoint"].Value);
                _slave.CloseOnRequest = true;
                meter.Registers["Setpoint"].Invalidate();
                Assert.Throws<EthernetException>(() => meter.Registers["Setpoint"].Value);

                _slave.Holding[100] = 6;
                Assert.Equal(6, meter.Registers["Setpoint"].Value);
            }
        }

        [Fact]
        public void A_meter_that_does_not_answer_raises_EthernetException()
        {
            int port = _slave.Port;
            _slave.Dispose();
            using (var protocol = new ModbusTCP(SwapMode.None, AddressingMode.Short, Ip, null, typeof(EthernetCommunication), Ip, port))
                Assert.Throws<EthernetException>(() => protocol.IdentifyEquipment());
        }
    }
}
