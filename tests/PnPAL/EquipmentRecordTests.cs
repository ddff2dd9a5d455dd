using DorroVik.Core;
using DorroVik.DefEquipamentos;
using PnPAL.Protocol;
using PnPAL.Register;
using System;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using Xunit;

namespace DorroVik.Tests.PnPAL
{
    /// <summary>
    /// Saved device records, equipment definitions and the offline virtual meter.
    /// </summary>
    [Collection("PnPAL")]
    public class EquipmentRecordTests
    {
        [Fact]
        public void The_virtual_meter_holds_the_registers_of_its_map()
        {
            var virtualMeter = new VirtualMeter() { Protocol = new VirtualProtocol() };
            virtualMeter.Protocol.Registers = new System.Collections.Generic.Dictionary<string, RegisterBase>();
            virtualMeter.SetCapability(EquipmentCapability.ModbusRegisters, "test.xml");
            virtualMeter.CreateRegisterDictionary();

            Assert.Equal(new[] { "Setpoint", "StatusHigh", "StatusLow", "Alarm", "Mode", "Energy", "Voltage", "Current", "Relay1" }, virtualMeter.Registers.Keys);
            Assert.Null(virtualMeter.Registers["Energy"].Value);
            virtualMeter.Registers["Energy"].Value = 7;
            Assert.Equal(7, (int)virtualMeter.Registers["Energy"]);
            Assert.Equal(new[] { "Alarm", "Mode" }, virtualMeter.Protocol.GetRegisters("Alarm", 2).Select(x => x.Key));
        }

        [Fact]
        public void Capabilities_resolve_to_their_folders()
        {
            var meter = new ModbusEquipment();
            meter.SetCapability(EquipmentCapability.DatalogHeaders, "m.xml");
            Assert.Equal(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "equip", "memsettings", "m.xml"), meter.GetCapabilityFullPath(EquipmentCapability.DatalogHeaders));
            Assert.Null(meter.GetCapabilityFullPath(EquipmentCapability.Alarms));
            Assert.Throws<NotImplementedException>(() => Meter.GetCapabilityAddress(EquipmentCapability.None));
        }

        [Fact]
        public void A_saved_device_record_reads_back_as_its_kind()
        {
            var serializer = new XmlSerializer(typeof(EquipmentData));
            var writer = new StringWriter();
            serializer.Serialize(writer, new ModbusEquipmentData() { EquipID = 273, Address = "127.0.0.1", SerialNumber = "1001", Swap = "Word", Formato = "Short" });

            var data = (ModbusEquipmentData)serializer.Deserialize(new StringReader(writer.ToString()));
            Assert.Equal(new object[] { 273, "127.0.0.1", "1001", "Word", "Short" }, new object[] { data.EquipID, data.Address, data.SerialNumber, data.Swap, data.Formato });
            Assert.Contains("<Endereco>127.0.0.1</Endereco>", writer.ToString());
        }

        [Fact]
        public void Hardware_inputs_are_saved_and_loaded_as_XML()
        {
            string file = Path.GetTempFileName();
            try
            {
                var inputs = new HardwareInputs() { EquipmentCode = 273 };
                inputs.CurrentInputs.Input.Add(new HWInput() { Idx = 2, Type = FunctionType.Current, GainIndex = 3, Name = "I2" });
                HardwareInputs.Serialize(inputs, file);

                HWInput loaded = HardwareInputs.Deserialize(file).CurrentInputs.Input.Single();
                Assert.Equal(new object[] { 2, FunctionType.Current, 3, null, "I2" }, new object[] { loaded.Idx, loaded.Type, loaded.GainIndex, loaded.MaxValue, loaded.Name });
                Assert.Contains("<Input Idx=\"2\">", File.ReadAllText(file));
            }
            finally
            {
                File.Delete(file);
            }
        }
    }
}
