using DorroVik.Core;
using DorroVik.Projects.Networks;
using DorroVik.Tools.Reset;
using PnPAL.Protocol;
using System;
using System.IO;
using System.IO.Ports;
using System.Xml.Serialization;
using Xunit;
using Slave = ModbusSlave.ModbusSlave;

namespace DorroVik.Tests.Program
{
    /// <summary>
    /// Counter resets as the reset tab runs them on the stand-in meter (a reset descriptor built from the
    /// saved device, its model's reset file, Zeramentos.Reset), a model's reset file, and how the results
    /// of several meters add up.
    /// </summary>
    [Collection("PnPAL")]
    public class ResetTests : IDisposable
    {
        private readonly Slave _slave = new Slave();
        private readonly ResetDescriptor _descriptor;
        private readonly string _appPath = Utils.appPath;

        public ResetTests()
        {
            _slave.Start();
            // The program's folder as Mono takes it: appPath ends in a Windows separator.
            Utils.appPath = AppDomain.CurrentDomain.BaseDirectory;
            ModbusEquipmentData record = StandInMeter.Record(_slave);
            record.equipDef.Zeramentos = "program.xml";
            _descriptor = new ResetDescriptor(record);
            _slave.Holding[390] = 7;
        }

        public void Dispose()
        {
            Utils.appPath = _appPath;
            _descriptor.Equip.Dispose();
            _slave.Dispose();
        }

        [Fact]
        public void A_demand_reset_writes_its_register_on_the_meter()
        {
            StatusResetHandler result = Zeramentos.Reset(_descriptor.Resets.TiposDeZeramento[0], _descriptor);

            Assert.Equal(STATUS_RESET.SucessMulticast, result.Status);
            Assert.Equal(1, _slave.Holding[390]);
        }

        [Fact]
        public void A_broadcast_reset_is_sent_only_on_a_serial_network()
        {
            StatusResetHandler result = Zeramentos.Reset(_descriptor.Resets.TiposDeZeramento[0], _descriptor, true);

            Assert.Equal(STATUS_RESET.ErrorCommunication, result.Status);
            Assert.Equal(7, _slave.Holding[390]);
        }

        [Fact]
        public void A_broadcast_that_cannot_be_sent_fails_the_reset()
        {
            ModbusEquipmentData record = StandInMeter.Record(_slave);
            record.equipDef.Zeramentos = "program.xml";
            record.Address = "1";
            record.Network = new SerialNetworkData { PortName = "/dev/no-such-port", BaudRate = 9600, DataBits = 8, StopBits = StopBits.One, TimeOut = 100, Protocol = Protocols.ModbusRTU };
            var descriptor = new ResetDescriptor(record);
            try
            {
                Assert.Equal(STATUS_RESET.ErrorCommunication, Zeramentos.Reset(descriptor.Resets.TiposDeZeramento[0], descriptor, true).Status);
            }
            finally
            {
                descriptor.Equip.Dispose();
            }
        }

        [Fact]
        public void A_meter_that_does_not_answer_fails_the_reset()
        {
            _slave.Dispose();

            Assert.Equal(STATUS_RESET.ErrorMulticast, Zeramentos.Reset(_descriptor.Resets.TiposDeZeramento[0], _descriptor).Status);
        }

        [Fact]
        public void A_reset_file_lists_the_resets_with_their_registers()
        {
            const string file = "<Zeramentos xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"><TiposDeZeramento>"
                + "<TipoZeramento xsi:type=\"ZDemandas\"><Variaveis><Variavel>ResetDemand</Variavel></Variaveis></TipoZeramento>"
                + "<TipoZeramento xsi:type=\"ZTOU\"><Variaveis><Variavel>SelfRead2</Variavel></Variaveis><ZeramentoManual>true</ZeramentoManual><Index>2</Index></TipoZeramento>"
                + "</TiposDeZeramento></Zeramentos>";

            var resets = (Zeramentos)new XmlSerializer(typeof(Zeramentos)).Deserialize(new StringReader(file));

            Assert.Equal(new[] { typeof(ZDemandas), typeof(ZTOU) }, resets.TiposDeZeramento.ConvertAll(x => x.Type));
            Assert.Equal(new[] { "ResetDemand" }, resets.TiposDeZeramento[0].Variaveis);
            var tou = (ZTOU)resets.TiposDeZeramento[1];
            Assert.Equal(2, tou.Index);
            Assert.True(tou.ZeramentoManual);
            Assert.Null(tou.Value);
        }

        [Fact]
        public void One_failed_meter_makes_the_whole_reset_fail()
        {
            StatusResetHandler result = new StatusResetHandler();

            result += STATUS_RESET.SucessMulticast;
            Assert.Equal(STATUS_RESET.SucessMulticast, result.Status);
            result += STATUS_RESET.ErrorMulticast;
            result += STATUS_RESET.SucessMulticast;
            Assert.Equal(STATUS_RESET.ErrorMulticast, result.Status);
        }
    }
}
