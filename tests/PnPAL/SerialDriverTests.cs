using DorroVik.Core;
using EquipmentCapability = DorroVik.DefEquipamentos.EquipmentCapability;
using PnPAL.Protocol;
using PnPAL.Protocol.Modbus;
using PnPAL.Register;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Xunit;
using Slave = ModbusSlave.ModbusSlave;

namespace DorroVik.Tests.PnPAL
{
    /// <summary>
    /// The Modbus RTU drivers, over a scripted line (PhysicalLayerManager.AddCustomPhysicalLayer)
    /// that passes their frames to the stand-in meter or answers them itself.
    /// </summary>
    [Collection("PnPAL")]
    public class SerialDriverTests
    {
        private readonly Slave _slave = new Slave();

        [Fact]
        public void Modbus_RTU_frames_carry_the_address_and_a_CRC()
        {
            using (Meter meter = Meter.CreateMeter(273, "7", "2.3.4a", ScriptedLine.Type,
                new object[] { SwapMode.None, AddressingMode.Short, null, null, null, "1", false },
                new object[] { ScriptedLine.Rtu(_slave) }, Protocols.ModbusRTU))
            {
                meter.SetCapability(EquipmentCapability.ModbusRegisters, "test.xml");
                meter.CreateRegisterDictionary();

                meter.Registers["Setpoint"].Value = 0x0102;
                _slave.Holding[101] = 0xBEEF;
                Assert.Equal(0xEF, meter.Registers["StatusLow"].Value);

                var line = (ScriptedLine)meter.Protocol.PhysicalLayer;
                Assert.Equal(new byte[] { 7, 0x06, 0, 100, 1, 2 }, line.Written[0].Take(6));
                Assert.Equal(0x0102, _slave.Holding[100]);
            }
        }

        /// <summary>
        /// ModbusRTU on test.xml, with the registers that a frame's cache update picks open to the test.
        /// </summary>
        private class RtuCacheUpdate : ModbusRTU
        {
            public RtuCacheUpdate(Func<byte[], byte[]> meter)
                : base(SwapMode.None, AddressingMode.Short, 7, Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "equip", "modbus", "test.xml"), ScriptedLine.Type, meter) { }

            public IEnumerable<string> Keys(params byte[] frame) => GetRegistersToUpdate(frame, frame, AddressingMode.Short, false).Select(r => r.Key);
        }

        [Fact]
        public void A_write_updates_the_cache_of_the_written_coil_or_holding_register_only()
        {
            using (var rtu = new RtuCacheUpdate(ScriptedLine.Rtu(_slave)))
            {
                Assert.Equal(new[] { "Setpoint" }, rtu.Keys(7, 0x06, 0, 100, 1, 2, 0, 0));
                Assert.Equal(new[] { "Relay1" }, rtu.Keys(7, 0x05, 0, 0, 0xFF, 0, 0, 0));
            }
        }

        [Fact]
        public void CRC_is_the_Modbus_CRC16_low_byte_first()
        {
            byte[] frame = { 0x01, 0x03, 0x00, 0x00, 0x00, 0x0A, 0, 0 };
            CRC.EvaluateCRC(frame);
            Assert.Equal(new byte[] { 0xC5, 0xCD }, frame.Skip(6));
        }

        [Fact]
        public void Bad_CRC_and_exception_replies_raise_ModbusException()
        {
            Func<byte[], byte[]> meter = ScriptedLine.Rtu(_slave);
            using (var rtu = new ModbusRTU(SwapMode.None, AddressingMode.Short, 7, null, ScriptedLine.Type, (Func<byte[], byte[]>)(f => { var r = meter(f); r[r.Length - 1] ^= 1; return r; })))
                Assert.Equal("Invalid CRC Code.", Assert.Throws<ModbusException>(() => { rtu.RunFunction("CheckEquip", 7); }).Message);

            // The stand-in does not serve Read Exception Status (function 7).
            using (var rtu = new ModbusRTU(SwapMode.None, AddressingMode.Short, 7, null, ScriptedLine.Type, meter))
                Assert.Equal("Modbus error. Error code 1", Assert.Throws<ModbusException>(() => { rtu.RunFunction("GetExceptionFlags", (byte)7); }).Message);
        }

        [Fact]
        public void A_broadcast_that_fails_to_go_out_leaves_the_link_and_the_address_to_the_next_read()
        {
            Func<byte[], byte[]> meter = ScriptedLine.Rtu(_slave);
            using (Meter rtu = Meter.CreateMeter(273, "7", "2.3.4a", ScriptedLine.Type,
                new object[] { SwapMode.None, AddressingMode.Short, null, null, null, "1", false },
                new object[] { (Func<byte[], byte[]>)(f => f[0] == 0 ? throw new TimeoutException() : meter(f)) }, Protocols.ModbusRTU))
            {
                rtu.SetCapability(EquipmentCapability.ModbusRegisters, "test.xml");
                rtu.CreateRegisterDictionary();
                _slave.Holding[100] = 42;

                Assert.Throws<TimeoutException>(() => rtu.Protocol.SendBroadcastMessage(new List<RegisterBase> { rtu.Registers["Setpoint"] }, 77));

                // Another thread (a reader's timer) gets the link, and asks address 7 again.
                rtu.Registers["Setpoint"].Invalidate();
                var read = Task.Run(() => rtu.Registers["Setpoint"].Value);
                Assert.True(read.Wait(5000));
                Assert.Equal(42, read.Result);
            }
        }

        [Fact]
        public void T160_writes_a_bit_range_at_its_short_address()
        {
            // The bit range's short address (103) is not its long one (51).
            string map = Path.Combine(Path.GetTempPath(), "t160-" + Guid.NewGuid().ToString("N") + ".xml");
            File.WriteAllText(map, @"<Modbus><Table Name=""Settings"" Type=""Holding"" ByteSize=""Short"">
  <Value Name=""Mode""><Address><Short>103</Short><Long>51</Long><Byte>BitRange</Byte><BitRange>7:4</BitRange></Address></Value>
</Table></Modbus>");
            using (Meter t160 = Meter.CreateMeter(260, "5", "1.0", ScriptedLine.Type,
                new object[] { null, null, null, null, null, "1", false },
                new object[] { ScriptedLine.Rtu(_slave) }, Protocols.ModbusRTU))
            {
                t160.SetCapability(EquipmentCapability.ModbusRegisters, map);
                t160.CreateRegisterDictionary();

                t160.Protocol.WriteRegisters(new[] { "Mode" }, new[] { 3 }, false);

                Assert.Equal(new ushort[] { 0x30, 0 }, new[] { _slave.Holding[103], _slave.Holding[51] });
            }
            File.Delete(map);
        }

        [Fact]
        public void A_T500_long_write_that_gets_no_answer_leaves_short_addressing_to_the_next_read()
        {
            // Register 400 is written as a long one; the setpoint's short address (100) is not its
            // long one (50).
            string map = Path.Combine(Path.GetTempPath(), "t500-" + Guid.NewGuid().ToString("N") + ".xml");
            File.WriteAllText(map, @"<Modbus><Table Name=""Settings"" Type=""Holding"" ByteSize=""Short"">
  <Value Name=""Setpoint""><Address><Short>100</Short><Long>50</Long></Address></Value>
  <Value Name=""Ratio""><Address><Short>400</Short><Long>400</Long></Address></Value>
</Table></Modbus>");
            Func<byte[], byte[]> meter = ScriptedLine.Rtu(_slave);
            _slave.Holding[100] = 42;
            using (Meter t500 = Meter.CreateMeter(174, "5", "1.0", ScriptedLine.Type,
                new object[] { null, null, null, null, null, "1", false },
                new object[] { (Func<byte[], byte[]>)(f => f[1] == 0x06 && (f[2] << 8 | f[3]) == 400 ? null : meter(f)) }, Protocols.ModbusRTU))
            {
                t500.SetCapability(EquipmentCapability.ModbusRegisters, map);
                t500.CreateRegisterDictionary();

                Assert.Throws<TimeoutException>(() => t500.Registers["Ratio"].Value = 7);

                Assert.Equal(42, t500.Registers["Setpoint"].Value);
            }
            File.Delete(map);
        }

        [Fact]
        public void T161plus_identifies_by_firmware_and_writes_its_BCD_serial()
        {
            _slave.Holding[0] = 0x0012;
            _slave.Holding[1] = 0x3456;
            _slave.Holding[2] = 0x7890;
            _slave.Holding[3] = 0x12D;
            _slave.Holding[4] = 0x5B61;
            using (var t161 = new ModbusT161plus(SwapMode.None, AddressingMode.Short, 5, null, ScriptedLine.Type, ScriptedLine.Rtu(_slave)))
            {
                EquipmentIdentification id = t161.IdentifyEquipment();
                Assert.Equal("001234567890", id.SerialNumber);
                Assert.Equal("V301", id.EquipInfoBase.Firmware);

                Assert.True(t161.WriteSerialNumber("98765"));
                Assert.Equal(new ushort[] { 0, 0x0009, 0x8765 }, _slave.Holding.Take(3));

                _slave.Holding[4] = 0;
                Assert.Null(t161.IdentifyEquipment());
            }
        }

        [Fact]
        public void P300_memory_commands_use_functions_30_and_31()
        {
            // Function 30 answers [address][30][command][area count][CRC]; function 31 is echoed.
            Func<byte[], byte[]> legacy = f =>
            {
                byte[] reply = f[1] == 30 ? new byte[] { f[0], 30, f[2], f[3], 4, 0, 0 } : f;
                CRC.EvaluateCRC(reply);
                return reply;
            };
            using (var p300 = new ModbusP300(SwapMode.None, AddressingMode.Short, 9, null, ScriptedLine.Type, legacy))
            {
                p300.SetArea(2);
                p300.SetRegister(0x105);
                p300.SetBlockSize(16);
                p300.LoadRegister(p300.Registers["QuantAreas"]);
                Assert.Equal(4, ((RegVELLENOLegacy)p300.Registers["QuantAreas"]).Response.ElementAt(4));

                p300.Registers["IniciarLog"].Value = 1;

                var line = (ScriptedLine)p300.PhysicalLayer;
                Assert.Equal(new byte[] { 9, 30, 0, 3, 2, 1, 5, 16 }, line.Written[0].Take(8));
                Assert.Equal(new byte[] { 9, 31, 0, 1, 0, 1 }, line.Written[1].Take(6));
                Assert.Equal(2, line.Written.Count);
            }
        }
    }
}
