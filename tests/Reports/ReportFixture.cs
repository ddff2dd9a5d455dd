using System;
using System.Collections.Generic;
using System.Linq;
using DorroVik.Data;
using DorroVik.Log;
using DorroVik.Properties;
using DorroVik.DefEquipamentos;

namespace DorroVik.Tests.Reports
{
    using Header = DorroVik.Log.Header;

    /// <summary>
    /// Blobs as a download leaves them: a time column (tsNow) and float columns whose header
    /// codes carry the phase, quantity, value type and unit that the report logics look for.
    /// </summary>
    internal static class ReportFixture
    {
        internal static readonly DateTime Start = new DateTime(2024, 5, 6, 0, 0, 0);

        internal static ulong Code(tagphase phase, tagquantitymeasured measured, tagvaluetype type, tagquantityunits unit,
            tagquantitycharacteristic characteristic = 0)
        {
            return ((ulong)phase << 43) | ((ulong)measured << 38) | ((ulong)type << 32) | ((ulong)unit << 19) | ((ulong)characteristic << 6);
        }

        internal static ulong AverageVoltage(tagphase phase)
        {
            return Code(phase, tagquantitymeasured.ID_QM_VOLTAGE, tagvaluetype.ID_SERIES_VALUE_TYPE_AVG, tagquantityunits.ID_QU_VOLTS);
        }

        /// <summary>
        /// One valid record every interval seconds from Start; column i of a row is the value of
        /// columns[i].
        /// </summary>
        internal static T Observation<T>(float interval, IList<(string name, string label, ulong code)> columns, IList<float[]> rows)
            where T : ObservationBase, new()
        {
            return Observation<T>(interval, columns, rows.Select(r => r.Cast<object>().ToArray()).ToList());
        }

        internal static T Observation<T>(float interval, IList<(string name, string label, ulong code)> columns, IList<object[]> rows)
            where T : ObservationBase, new()
        {
            var obs = new T();
            obs.Headers.Add(new Header
            {
                Name = "tsNow", Label = "tsNow", Type = typeof(DateTime), IsVisible = true,
                HexValue = Code(0, 0, tagvaluetype.ID_SERIES_VALUE_TYPE_TIME, tagquantityunits.ID_QU_TIMESTAMP)
            });
            for (int i = 0; i < columns.Count; i++)
            {
                obs.Headers.Add(new Header
                {
                    Name = columns[i].name, Label = columns[i].label, Type = typeof(float), HexValue = columns[i].code,
                    Position = i + 1, PositionInRawData = i + 1, IsVisible = true
                });
            }
            for (int r = 0; r < rows.Count; r++)
            {
                var time = Start.AddSeconds(interval * r);
                obs.Records.Add(new LogRecord { TimeStamp = time, IsValid = true, Data = new object[] { time }.Concat(rows[r]).ToArray() });
            }
            obs.ColumnsCount = columns.Count + 1;
            obs.RowsCount = rows.Count;
            obs.LogInterval = interval;
            obs.FirstRegister = Start;
            obs.LastRegister = Start.AddSeconds(interval * (rows.Count - 1));
            return obs;
        }

        /// <summary>
        /// Runs the action under en-US, a culture of the header translation table.
        /// </summary>
        internal static void InEnglish(Action action)
        {
            var culture = System.Threading.Thread.CurrentThread.CurrentCulture;
            System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("en-US");
            try
            {
                action();
            }
            finally
            {
                System.Threading.Thread.CurrentThread.CurrentCulture = culture;
            }
        }

        internal static SuperBlob Blob(params ObservationBase[] observations)
        {
            var blob = new SuperBlob(observations.Aggregate((ObservationType)0, (x, y) => x | y.ObservationType))
            {
                AreaName = "Feeder 3",
                ExtendedSerialNumber = "SN-77",
            };
            blob.EquipmentDescription.Equipamento = new EquipDesc { ID = 500, Name = "Analyzer" };
            blob.Observations.AddRange(observations);
            return blob;
        }

        /// <summary>
        /// The voltage limits in volts, a star connection with its three phases, and every record
        /// selection mode off (all valid records, no monthly template, no voltage drop).
        /// </summary>
        internal static void VoltageLimits(double nominal, double adequateMin, double adequateMax, double precariousMin, double precariousMax)
        {
            var s = Aneel.Default;
            s.ConfigureValuesMode = 1;
            s.NominalVoltage = nominal;
            s.AdequateMinimum = adequateMin;
            s.AdequateMaximum = adequateMax;
            s.PrecariousMinimum = precariousMin;
            s.PrecariousMaximum = precariousMax;
            s.ConnectionMode = 1;
            s.Fase1 = s.Fase2 = s.Fase3 = true;
            s.ANEEL1008Records = s.ANEEL1008RecordsDate = s.MonthlyReportTemplate = false;
            s.UseValidAndInvalidRecords = s.AllowFilterEventRecords = false;
            s.DeliveryPointVoltageDropMode = 0;
            s.DRP = 3f;
            s.DRC = 0.5f;
        }
    }
}
