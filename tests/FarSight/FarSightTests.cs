using DorroVik.Core;
using DorroVik.DefEquipamentos;
using PluginFarSight;
using PnPAL.Physical.Layers;
using PnPAL.Protocol;
using PnPAL.Protocol.Modbus;
using System;
using Xunit;
using Slave = ModbusSlave.ModbusSlave;

namespace DorroVik.Tests.FarSight
{
    /// <summary>
    /// The remote front panel: the LCD registers of a stand-in M200 on 127.0.0.1 turned into the
    /// screen text, and the connection code that the owner of a meter hands to the remote user.
    /// </summary>
    public class FarSightTests : IDisposable
    {
        private static readonly string[] Screen = { "V1   230.1 V    ", "I1     5.02 A   ", "P     1.15 kW   ", "< MENU    ESC > " };

        private readonly Slave _slave = new Slave();

        /// <summary>
        /// The display of an M200 as its FarSight definition gives it (M200Farsight's key list and
        /// font need WPF, which the tests lack): 4 lines of 16 characters, 4 characters a register,
        /// cursor in the register after the screen.
        /// </summary>
        private class M200Display : FarSightEquipmentBase
        {
            public override int HoldValue => 0x80;
            public override int HoldTime => 1;
            public override System.Collections.Generic.List<ActionKey> Keys => null;
            public override string ImagePath => "img/M200.png";
            public override int DisplayX => 80;
            public override int DisplayY => 140;
            public override int DisplayWidth => 544;
            public override int DisplayHeight => 228;
            public override int EquipmentWidth => 700;
            public override int EquipmentHeight => 700;
            public override Font Font => null;
            public override int CharactersPerLine => 16;
            public override int LineCount => 4;
            public override int CharactersPerRegister => 4;
            public override int ScreenRegisterAmount => 16;
            public override int BitSetMask => 0x7F;
            public override string CursorRegister => "LCD[16]";
            public override string ScreenStartingRegister => "LCD[0]";
            public override string KeyboardRegister => "Teclado";
        }

        public FarSightTests()
        {
            _slave.Start();
        }

        public void Dispose()
        {
            _slave.Dispose();
        }

        /// <summary>
        /// An M200 (family 0x10A) as the program connects it; its LCD registers hold 4 characters
        /// each, the first on screen in the low byte.
        /// </summary>
        private Meter ConnectM200()
        {
            string text = string.Concat(Screen);
            for (int i = 0; i < 16; i++)
            {
                int value = text[4 * i] | text[4 * i + 1] << 8 | text[4 * i + 2] << 16 | text[4 * i + 3] << 24;
                _slave.Holding[2000 + 2 * i] = (ushort)(value >> 16);
                _slave.Holding[2001 + 2 * i] = (ushort)value;
            }
            _slave.Holding[2033] = 21;

            Meter meter = Meter.CreateMeter(0x10A, "127.0.0.1", "1.0", typeof(EthernetCommunication),
                new object[] { SwapMode.None, AddressingMode.Short, null, null, null, "1001", false },
                new object[] { _slave.Port }, Protocols.ModbusTCP);
            meter.EquipFamily = 0x10A;
            meter.SetCapability(EquipmentCapability.ModbusRegisters, "farsight.xml");
            meter.CreateRegisterDictionary();
            return meter;
        }

        [Fact]
        public void The_LCD_registers_become_the_screen_text_and_the_cursor()
        {
            using (Meter meter = ConnectM200())
            {
                FarsightScreenResult result = PluginFarSight.Utils.ReadScreen(meter, new M200Display());

                Assert.Equal(string.Join("\n", Screen), result.ScreenString);
                Assert.Equal(21, result.CursorPosition);
            }
        }

        [Fact]
        public void A_meter_that_does_not_answer_fails_the_read()
        {
            _slave.Dispose();
            using (Meter meter = ConnectM200())
            {
                Assert.Throws<EthernetException>(() => PluginFarSight.Utils.ReadScreen(meter, new M200Display()));
            }
        }

        [Fact]
        public void The_connection_code_gives_back_the_serial_number_and_the_address()
        {
            string code = PluginFarSight.Utils.GenerateConnectionCode("1234567", 7);

            Assert.Matches(@"^(\d{3} )+\d{0,2}$", code);
            Assert.Equal(7, PluginFarSight.Utils.DecodeConnectionCode(code, out long buffer, out int serial));
            Assert.Equal(1234567, serial);
            Assert.Equal(long.Parse(code.Replace(" ", "")), buffer);
        }

        [Fact]
        public void Only_the_supported_families_have_a_front_panel()
        {
            Assert.Null(PluginFarSight.Utils.GetEquipmentDefinition(null));
            Assert.Null(PluginFarSight.Utils.GetEquipmentDefinition(new VirtualMeter() { EquipFamily = 273 }));
        }
    }
}
