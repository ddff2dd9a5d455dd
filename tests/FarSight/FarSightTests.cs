using DorroVik.Core;
using DorroVik.DefEquipamentos;
using PluginFarSight;
using PnPAL.Physical.Layers;
using PnPAL.Protocol;
using PnPAL.Protocol.Modbus;
using System;
using System.Linq;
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

        /// <summary>
        /// As the front panel shows the connected meter: its model's display definition, the screen
        /// read from its registers, and each character's glyph of the display's font.
        /// </summary>
        [Fact]
        public void The_LCD_registers_become_the_screen_text_the_cursor_and_the_glyphs()
        {
            using (Meter meter = ConnectM200())
            {
                FarSightEquipmentBase display = PluginFarSight.Utils.GetEquipmentDefinition(meter);
                FarsightScreenResult result = PluginFarSight.Utils.ReadScreen(meter, display);
                FontCharacter[][] glyphs = display.Font.GetCharacters(result.ScreenString);

                Assert.Equal(string.Join("\n", Screen), result.ScreenString);
                Assert.Equal(21, result.CursorPosition);
                Assert.Equal(Screen, glyphs.Select(line => new string(line.Select(g => (char)g.CharacterIndex).ToArray())));
            }
        }

        [Fact]
        public void A_meter_that_does_not_answer_fails_the_read()
        {
            _slave.Dispose();
            using (Meter meter = ConnectM200())
            {
                Assert.Throws<EthernetException>(() => PluginFarSight.Utils.ReadScreen(meter, PluginFarSight.Utils.GetEquipmentDefinition(meter)));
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
            Assert.IsType<MMW04Farsight>(PluginFarSight.Utils.GetEquipmentDefinition(new VirtualMeter() { EquipFamily = 267, Model = 3 }));
            Assert.IsType<M300Farsight>(PluginFarSight.Utils.GetEquipmentDefinition(new VirtualMeter() { EquipFamily = 267, Model = 5 }));
        }
    }
}
