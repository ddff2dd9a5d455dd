using System;
using DorroVik.Core;
using DorroVik.TimeOfUse.Serialization;
using DorroVik.TOUDownload;
using DorroVik.TOUDownload.Data;
using PnPAL;
using Xunit;
using Slave = ModbusSlave.ModbusSlave;

namespace DorroVik.Tests.TimeOfUse
{
    /// <summary>
    /// A time-of-use download from a BRAVAZO-type meter (equip/timeofuse/bravazo.xml) through the
    /// handler that its download definition names, against the stand-in meter at 127.0.0.1.
    /// </summary>
    [Collection("PnPAL")]
    public class TouDownloadTests : IDisposable
    {
        private readonly Slave _slave = new Slave();
        private readonly Meter _meter;
        private readonly ITOUDownloadHandler _handler;

        public TouDownloadTests()
        {
            _slave.Start();
            _meter = StandInTouMeter.Connect(_slave, "tou.xml", "bravazo.xml");
            // As TimeOfUseDownloadUI takes it.
            _handler = TimeOfUseEquipDefinition.TimeOfUseFullDescriptionForEquip(_meter).GetDownloadHandler();
        }

        public void Dispose()
        {
            _meter.Dispose();
            _slave.Dispose();
        }

        private void Store(string register, float value)
        {
            _meter.Registers[register].Value = DataConversionHub.FloatToHex(value);
        }

        [Fact]
        public void A_download_reads_each_column_from_its_period_and_rate_then_the_status()
        {
            Store("fpPontaP2EnergiaAtiva[IDX_ENERGY_IMPORT]", 12.5f);
            Store("fpPontaP1EnergiaAtiva[IDX_ENERGY_IMPORT]", 7.25f);
            Store("fpPontaP2MaximaDemanda", 3.5f);
            Store("fpForaPontaIndP1EnergiaReativa[IDX_ENERGY_IMPORT]", 40f);
            _slave.Holding[1100] = 0x7F;
            var config = new DownloadConfig();
            config.InfoColumns.Add(TimeOfUseInformations.StatusTOU);
            config.MeasureColumns.Add(new DownloadColumns { Period = TimeOfUsePeriods.Current, Rate = "P", Measures = { TimeOfUseMeasures.Phfwd, TimeOfUseMeasures.Pd_max } });
            config.MeasureColumns.Add(new DownloadColumns { Period = TimeOfUsePeriods.Last, Rate = "P", Measures = { TimeOfUseMeasures.Phfwd } });
            config.MeasureColumns.Add(new DownloadColumns { Period = TimeOfUsePeriods.Last, Rate = "FPi", Measures = { TimeOfUseMeasures.Qhfwd } });

            Assert.IsType<TOUDownload.BRAVAZO.TOUDownloadBRAVAZO>(_handler);
            Assert.True(_handler.CheckConfig(_meter, config));
            object[] row = _handler.Download(_meter, config);

            // Measures first, column by column, then the status bits 4 to 6.
            Assert.Equal(new object[] { 12.5f, 3.5f, 7.25f, 40f, 0x70 }, row);
        }

        [Fact]
        public void A_measure_the_meter_does_not_offer_downloads_as_empty()
        {
            Store("fpPontaP2EnergiaAtiva[IDX_ENERGY_EXPORT]", 1f);
            var config = new DownloadConfig();
            config.MeasureColumns.Add(new DownloadColumns { Period = TimeOfUsePeriods.Current, Rate = "P", Measures = { TimeOfUseMeasures.Phrev, TimeOfUseMeasures.Pd_lst } });

            Assert.Equal(new object[] { 1f, null }, _handler.Download(_meter, config));
        }

        [Fact]
        public void A_rate_the_meter_lacks_fails_the_configuration_check()
        {
            var config = new DownloadConfig();
            config.MeasureColumns.Add(new DownloadColumns { Period = TimeOfUsePeriods.Current, Rate = "Peak", Measures = { TimeOfUseMeasures.Phfwd } });

            Assert.False(_handler.CheckConfig(_meter, config));
        }

        [Fact]
        public void Each_download_reads_the_time_of_use_status_anew()
        {
            var config = new DownloadConfig();
            config.InfoColumns.Add(TimeOfUseInformations.StatusTOU);

            _slave.Holding[1100] = 0x10;
            Assert.Equal(new object[] { 0x10 }, _handler.Download(_meter, config));
            _slave.Holding[1100] = 0x20;
            Assert.Equal(new object[] { 0x20 }, _handler.Download(_meter, config));
        }

        [Fact]
        public void Each_reactive_quadrant_of_an_IMS_meter_downloads_from_its_own_register()
        {
            using (Meter ims = StandInTouMeter.Connect(_slave, "ims.xml", "ims.xml"))
            {
                _slave.Holding[3002] = 1;      // rate 0 in use,
                _slave.Holding[3011] = 0x466F; // named "Fora"
                _slave.Holding[3012] = 0x7261;
                string[] registers =
                {
                    "fpTOUdEnergiaReativa[IDX_ENERGY_IMPORT_CAPACITIVE]", "fpTOUdEnergiaReativa[IDX_ENERGY_IMPORT_INDUCTIVE]",
                    "fpTOUdEnergiaReativa[IDX_ENERGY_EXPORT]", "fpTOUdEnergiaReativa[IDX_ENERGY_EXPORT_CAPACITIVE]",
                    "fpTOUdEnergiaReativa[IDX_ENERGY_EXPORT_INDUCTIVE]", "fpTOUDemandaReativaCapacitiva_Max", "fpTOUDemandaReativaIndutiva_Max"
                };
                for (int i = 0; i < registers.Length; i++)
                    ims.Registers[registers[i]].Value = DataConversionHub.FloatToHex(i + 1);
                ITOUDownloadHandler handler = TimeOfUseEquipDefinition.TimeOfUseFullDescriptionForEquip(ims).GetDownloadHandler();
                var config = new DownloadConfig();
                config.MeasureColumns.Add(new DownloadColumns
                {
                    Period = TimeOfUsePeriods.Current,
                    Rate = "Fora",
                    Measures = { TimeOfUseMeasures.Qhfwd_c, TimeOfUseMeasures.Qhfwd_i, TimeOfUseMeasures.Qhrev, TimeOfUseMeasures.Qhrev_c, TimeOfUseMeasures.Qhrev_i, TimeOfUseMeasures.Qdc_max, TimeOfUseMeasures.Qdi_max }
                });

                Assert.True(handler.CheckConfig(ims, config));
                Assert.Equal(new object[] { 1f, 2f, 3f, 4f, 5f, 6f, 7f }, handler.Download(ims, config));
            }
        }
    }
}
