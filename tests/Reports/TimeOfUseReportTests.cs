using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using DorroVik.Data;
using DorroVik.DataView.Reports;
using DorroVik.Log;
using DorroVik.Properties;
using DorroVik.TimeOfUse;
using DorroVik.TimeOfUse.Serialization;
using Xunit;

namespace DorroVik.Tests.Reports
{
    [Collection("Aneel settings")]
    public class TimeOfUseReportTests
    {
        /// <summary>
        /// A Monday of hourly records: the active energy register (kWh) grows 10 an hour, 30 an hour
        /// from 18:00 to 21:00; the demand is 10 kW, 30 kW in those hours and 35 kW at 20:00.
        /// </summary>
        static SuperBlob MondayLog()
        {
            var columns = new[]
            {
                ("Phfwd", "Ph", ReportFixture.Code(0, tagquantitymeasured.ID_QM_ENERGY, tagvaluetype.ID_SERIES_VALUE_TYPE_VAL, tagquantityunits.ID_QU_WATTHOURS)),
                ("Pdl", "Pdl", ReportFixture.Code(0, tagquantitymeasured.ID_QM_POWER, tagvaluetype.ID_SERIES_VALUE_TYPE_VAL, tagquantityunits.ID_QU_WATTS,
                    tagquantitycharacteristic.ID_QC_P_DEMAND)),
            };
            var energy = Enumerable.Range(0, 24).Select(h => h <= 18 ? 10f * h : h <= 21 ? 180 + 30f * (h - 18) : 270 + 10f * (h - 21));
            var demand = Enumerable.Range(0, 24).Select(h => h == 20 ? 35000f : h >= 18 && h <= 21 ? 30000f : 10000f);
            return ReportFixture.Blob(ReportFixture.Observation<MeasureObservation>(3600, columns,
                energy.Zip(demand, (e, d) => new[] { e, d }).ToList()));
        }

        [Fact]
        public void Time_of_use_report_gives_the_energy_of_each_rate_range_and_the_total_with_its_bill()
        {
            ReportFixture.InEnglish(() =>
            {
                Aneel.Default.UseDefaultTimeOfUse = false;
                Aneel.Default.EnergyRegister = false;
                Settings.Default.EnableEnergyFareValues = true;
                Settings.Default.EnergyDemandFareP = 2f;
                Settings.Default.EnergyConsuptionFareP = 0.5f;
                var peak = new Rate { Name = "Ponta" };
                var weekdays = new DayDefinition(new[] { ExtendedDayOfWeek.Monday, ExtendedDayOfWeek.Tuesday, ExtendedDayOfWeek.Wednesday,
                    ExtendedDayOfWeek.Thursday, ExtendedDayOfWeek.Friday });
                weekdays.Ranges.Add(new DayRange { Start = new TimeSpan(18, 0, 0), Stop = new TimeSpan(21, 0, 0), Rate = peak, DayDefinitionType = DayDefinitionType.Normal });

                var logic = new TimeOfUseReportLogic(MondayLog());
                // A profile loaded in the report's tools takes effect when the report refreshes.
                logic.CurrentTimeOfUseConfiguration = new TimeOfUseSave(new ObservableCollection<Rate> { peak }, new ObservableCollection<DayDefinition> { weekdays });
                logic.Refresh();

                // 00:00-17:00 outside the range, 18:00-21:00 (both ends) inside, 22:00-23:00 outside.
                Assert.Equal(new[] { (false, 18), (true, 4), (false, 2) }, logic.Energies.Select(x => (x.Range != null, x.EnergyActive.Count)));
                // 270 - 180 kWh in the range; the hour after its stop goes to the next stretch.
                Assert.Equal(new[] { 0f, 90f, 10f }, logic.Energies.Select(x => x.AccumulatedEnergy));
                Assert.True(logic.HasDemand && logic.HasEnergy);
                // The area table: area, equipment, period, interval and record count.
                var area = logic.AreaInfo.Rows.Select(x => x.Values.Single()).ToList();
                Assert.Equal(("Feeder 3", "Analyzer  SN-77", "3600", "24"), (area[0], area[1], area[3], area[4]));

                var total = logic.Fares[0];
                Assert.Equal(("290.00", "35000.00"), (total.energy, total.demand));
                // The simulated bill: 35 kW at 2 a kW and 290 kWh at 0.5 a kWh.
                Assert.Equal((70f, 145f), (total.DemandValue, total.EnergyValue));
                // The rate's line, as the report builds it for the ranges of one colour (WPF's
                // colour comparison does not run here).
                var rate = new MyFare(weekdays, weekdays.Ranges, logic.HasDemand, logic.Energies, logic.IsLogBindedEnergy());
                Assert.Equal(("Ponta", "90.00", "35000.00"), (rate.name, rate.energy, rate.demand));
            });
        }

        [Fact]
        public void Time_of_use_report_needs_energy_or_demand_columns()
        {
            var columns = new[] { ("AvgVaN", "Van", ReportFixture.AverageVoltage(tagphase.ID_PHASE_AN)) };
            var blob = ReportFixture.Blob(ReportFixture.Observation<MeasureObservation>(3600, columns, new[] { new[] { 220f } }));

            Assert.Throws<FormatException>(() => new TimeOfUseReportLogic(blob));
        }
    }
}
