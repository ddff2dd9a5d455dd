using DorroVik.Core;
using DorroVik.DefEquipamentos;
using PluginFarSight;
using PnPAL.Physical.Layers;
using PnPAL.Protocol;
using PnPAL.Protocol.Modbus;
using System;
using System.ComponentModel;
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
        /// As the front panel shows the connected meter: the grid's screen worker reads the screen
        /// of its model's display definition, and each character takes its glyph of the display's font.
        /// </summary>
        [Fact]
        public void The_LCD_registers_become_the_screen_text_the_cursor_and_the_glyphs()
        {
            using (Meter meter = ConnectM200())
            {
                FarSightEquipmentBase display = PluginFarSight.Utils.GetEquipmentDefinition(meter);
                var work = new DoWorkEventArgs(new object[] { meter, display });
                new FarSightGrid().bw_screen_DoWork(null, work);
                FarsightScreenResult result = Assert.IsType<FarsightScreenResult>(work.Result);
                FontCharacter[][] glyphs = display.Font.GetCharacters(result.ScreenString);

                Assert.Equal(string.Join("\n", Screen), result.ScreenString);
                Assert.Equal(21, result.CursorPosition);
                Assert.Equal(Screen, glyphs.Select(line => new string(line.Select(g => (char)g.CharacterIndex).ToArray())));
            }
        }

        /// <summary>
        /// The code that the sharing side makes of its meter's serial number and address, read back
        /// as the support side reads it when it connects (supportFarsight_Click).
        /// </summary>
        [Fact]
        public void The_connection_code_gives_back_the_serial_number_and_the_address()
        {
            string code = FarSightTab.GenerateConnectionCode("1234567", (byte)7);

            byte[] bytes = BitConverter.GetBytes(long.Parse(code.Replace(" ", "")));
            for (int i = 0; i < 5; i++)
                bytes[i] ^= bytes[5];
            Assert.Equal(1234567, BitConverter.ToInt32(bytes, 0));
            Assert.Equal(7, bytes[4]);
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
