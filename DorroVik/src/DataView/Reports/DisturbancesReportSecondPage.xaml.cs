/*
 * Builds the second page of the disturbance report. It shows a 12-by-7 table that counts
 * disturbances by per-unit level band and duration band, an optional ITIC chart, and an impact
 * factor derived from that table. The constructor first fills in per-unit levels from the nominal
 * voltage when none are present. It then fills CounterTable and computes the impact factor from
 * the table cells, grouped into nine sensitivity regions. Each cell count comes from chaining the
 * DisturbanceExtensions filters, which also tag every counted disturbance with the region letter
 * of its cell.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Controls;
using OxyPlot;
using OxyPlot.Axes;
using DorroVik.Data;
using DorroVik.DataView.Charts;
using DorroVik.Log.Quantities;
using DorroVik.Properties;
using EquipmentCore;
using Aneel = DorroVik.Properties.Aneel;

namespace DorroVik.DataView.Reports
{
    public partial class DisturbancesReportSecondPage : Grid
    {
        /// <summary>
        /// Voltage class chosen in CalculateImpactFactor from Udin: up to 1000 is low, below 69000
        /// is medium, and anything higher is high.
        /// </summary>
        private enum NominalVoltage{
            LowVoltage,
            MediumVoltage,  //BaseUpTo69kV
            HighVoltage     //BaseUpTo230kV
        }

        //IMPACT FACTOR
        private double[] WEIGHING_FACTOR = { 0.0, 0.04, 0.07, 0.15, 0.25, 0.36, 0.07, 0.02, 0.04 };
        /// <summary>
        /// Divisors for the weighted sum, so the result is read against the fixed reference of 1.00
        /// written to fiReference. Medium voltage uses the first and high voltage the second.
        /// </summary>
        private const double FI_BASE_UPTO69KV = 2.13;
        private const double FI_BASE_UPTO230KV = 1.42;


        /// <summary>
        /// Stays null when CreateITICChart returns early or is skipped for legacy P600 data.
        /// </summary>
        public OxyPlot.PlotModel Plot { get; private set; }
        public string Footer => Utils.StringLocalizavel("REPORT_Disclaimer");

        /// <summary>
        /// Taken from the report logic as the same list, so the per-unit levels and region tags set
        /// here are written onto those disturbance objects.
        /// </summary>
        private List<ANEELDisturbance> _disturbances;

        /// <summary>
        /// Inclusive row and column bounds of a rectangular block of CounterTable cells.
        /// </summary>
        private class ImpactRegion {
            public int MinRow { get; private set; }
            public int MaxRow { get; private set; }
            public int MinCol { get; private set; }
            public int MaxCol { get; private set; }
            public ImpactRegion(int minRow, int maxRow, int minCol, int maxCol) {
                this.MinRow = minRow;
                this.MaxRow = maxRow;
                this.MinCol = minCol;
                this.MaxCol = maxCol;
            }
        }


        /// <summary>
        /// Order matters: per-unit levels must exist before the table is counted, and the table
        /// must be filled before the impact factor reads it.
        /// </summary>
        public DisturbancesReportSecondPage(SuperBlob dataSource, ANEELDisturbancesReportLogic logic)
        {
            _disturbances = logic.Disturbances;
            _dataSource = dataSource;

            //Add the QuantityLevelPU value if it hadn't the therefore older format
            if (_disturbances.All(x => float.IsNaN(x.QuantityLevelPU.Value)))
            {
                // All is also true for an empty list, where ForEach does nothing. Each level is
                // divided by Udin: a level of 110 with Udin 127 gives about 0.866 pu. XML imports
                // read Udin as a float, other sources through Convert.ToInt32.
                _disturbances.ForEach(x=> x.QuantityLevelPU = x.QuantityLevel /
                                                              (dataSource.DataOrigin == SuperBlob.DATA_ORIGIN.XML_IMPORT
                                                          ? (float)Udin
                                                          : Convert.ToInt32(Udin)));
            }

            if (!(dataSource.EquipmentDescription.Equipamento.ID == EquipmentUtils.P600 && logic.IsP600Legacy))
                CreateITICChart(dataSource);

            // Must run before CalculateImpactFactor, which reads the table through Cell.
            InitializeCounterTable();

            // Connects the named elements that CalculateImpactFactor and the visibility line below
            // write to, so those steps follow it.
            InitializeComponent();

            CalculateImpactFactor();

            InterruptionAsSagWarningText.Visibility = Aneel.Default.InterruptionAsSag && Aneel.Default.AggregateByTime
                ? System.Windows.Visibility.Visible
                : System.Windows.Visibility.Collapsed;
        }

        /// <summary>
        /// The manually set nominal voltage wins over the value stored in the data source's
        /// disturbance header.
        /// </summary>
        private object Udin => Aneel.Default.ManualVoltage
                                    ? Aneel.Default.NominalVoltage
                                    : _dataSource.GetProductAreaHeader(ProductHeaderType.DisturbanceUdin).Data;

        public ObservableCollection<int?> CounterTable { get; private set; }
        private SuperBlob _dataSource;
        /// <summary>
        /// Rows are per-unit level bands and columns are duration bands, stored row-major in
        /// CounterTable: index = row * 7 + column.
        /// </summary>
        private const int CounterRows = 12;
        private const int CounterCols = 7;
        public void CreateITICChart(SuperBlob DataSource)
        {
            // Without any product headers no chart is built and Plot keeps its previous value.
            if (DataSource.ProductAreaHeaders.Count == 0)
            {
                return;
            }

            List<string> phases;
            DataView.Charts.DisturbancesChart itic;

            // A missing header falls back to the enum default. Connection types not listed leave
            // the phase list empty, so CreateDisturbancesChart is never called.
            switch ((Quantities.SysConn?)DataSource.GetProductAreaHeader(ProductHeaderType.SysConn)?.Data ?? default(Quantities.SysConn))
            {
                case Quantities.SysConn.Estrela:
                    phases = new List<string> { "A", "B", "C" };
                    break;
                case Quantities.SysConn.Delta:
                case Quantities.SysConn.Delta4W:
                    phases = new List<string> {"AB", "BC", "CA" };
                    break;
                case Quantities.SysConn.Monofasico:
                    phases = new List<string> { "A" };
                    break;
                case Quantities.SysConn.Bifasico:
                    phases = new List<string> { "AB" };
                    break;
                case Quantities.SysConn.BifasicoN:
                    phases = new List<string> { "A", "B" };
                    break;
                default:
                    phases = new List<string>();
                    break;
            }

            itic = new Charts.DisturbancesChart(DataSource);
            foreach (var axis in itic.plot.Axes)
            {
                axis.IsPanEnabled = false;
                axis.IsZoomEnabled = false;
            }

            foreach (var phase in phases)
                itic.CreateDisturbancesChart(phase);

            Plot = itic.Model;
            Plot.Title = "ITIC";
            Plot.TitleFontSize = 15;
        }

        public void CalculateImpactFactor()
        {
            // Same conversion as the constructor. For example, 13800 falls in the medium class and
            // 138000 in the high class.
            var udin = _dataSource.DataOrigin == SuperBlob.DATA_ORIGIN.XML_IMPORT ? (float)Udin : System.Convert.ToInt32(Udin);
            var uN = (udin <= 1000) ? NominalVoltage.LowVoltage :
                        (udin < 69000) ? NominalVoltage.MediumVoltage : NominalVoltage.HighVoltage;

            // No impact factor is computed for low voltage; both fields show dashes.
            if (uN == NominalVoltage.LowVoltage)
            {
                impactFactorTxt.Text = "---";
                fiReference.Text = "---";
                return;
            }

            var fi = 0.0;
            // Sums each region's cell counts times its weight. Index 0 (region A) has weight 0.0
            // and adds nothing. For example, 3 events in region 4 (0.25) and 2 in region 5 (0.36)
            // give 1.47, which at medium voltage becomes 1.47 / 2.13 = 0.69.
            for (var regionIndex = 0; regionIndex < 9; regionIndex++)
                fi += CountByRegion(regionIndex) * WEIGHING_FACTOR[regionIndex];

            switch (uN)
            {
                case NominalVoltage.MediumVoltage:
                    fi /= FI_BASE_UPTO69KV;
                    break;
                case NominalVoltage.HighVoltage:
                    fi /= FI_BASE_UPTO230KV;
                    break;
            }

            // Two decimals, so 0.6901 is shown as "0.69".
            impactFactorTxt.Text = string.Format("{0:0.00}", fi);
            fiReference.Text = "1.00";
        }

        /// <summary>
        /// Adds the CounterTable cells of every block tagged with regionIndex. Null cells count as
        /// zero through Cell.
        /// </summary>
        private int CountByRegion(int regionIndex)
        {
            var regions = new List<(int, ImpactRegion)>
            {
                (0, new ImpactRegion(2, 2, 0, 6)),
                (0, new ImpactRegion(3, 3, 0, 2)),
                (1, new ImpactRegion(4, 5, 0, 0)),
                (2, new ImpactRegion(6, 7, 0, 0)),
                (3, new ImpactRegion(4, 7, 1, 2)),
                (4, new ImpactRegion(8, 11, 0, 2)),
                (5, new ImpactRegion(5, 11, 3, 6)),
                (6, new ImpactRegion(3, 4, 3, 6)),
                (7, new ImpactRegion(0, 1, 0, 2)),
                (8, new ImpactRegion(0, 1, 3, 6))
            };

            var fi = 0;
            foreach (var region in regions.Where(x => x.Item1 == regionIndex).Select(x=>x.Item2))
            {
                for (var line = region.MinRow; line <= region.MaxRow; line++)
                {
                    for (var column = region.MinCol; column <= region.MaxCol; column++)
                    {
                        fi += Cell(line, column);
                    }
                }
            }

            return fi;
        }

        private void InitializeCounterTable()
        {
            CounterTable = new ObservableCollection<int?>();

            // The outer variable carries the row index (0–11) and the inner one the column (0–6).
            // Entries are therefore added row by row, which is the order Cell expects.
            for (var column = 0; column < CounterRows; column++)
            {
                for (var line = 0; line < CounterCols; line++)
                {
                    CounterTable.Add(CountNullableCellValue(column, line));
                }
            }
        }

        /// <summary>
        /// Counts the disturbances falling in one level band and one duration band. When every
        /// per-unit level is NaN, including when there are no disturbances, each cell is null and
        /// the impact factor works out to 0.
        /// </summary>
        private int? CountNullableCellValue(int row, int column)
        {
            if (_disturbances.All(x => float.IsNaN(x.QuantityLevelPU.Value)))
            {
                return null;
            }

            // These values are passed as the exclusive lower bound. Row 0 is above 1.15 pu, row 1
            // is above 1.1 and up to 1.15, and row 11 is everything up to 0.1. Levels above 0.9
            // and up to 1.1 fall in no row.
            var maxLevels = new Dictionary<int, double>
            {
                { 0, 1.15 },
                { 1, 1.1 },
                { 2, 0.85 },
                { 3, 0.8 },
                { 4, 0.7 },
                { 5, 0.6 },
                { 6, 0.5 },
                { 7, 0.4 },
                { 8, 0.3 },
                { 9, 0.2 },
                { 10, 0.1 },
                { 11, Double.MinValue },
            };

            // Upper bounds, inclusive. Row 2, for example, is above 0.85 and up to 0.9 pu.
            var minLevels = new Dictionary<int, double>
            {
                { 0, Double.MaxValue },
                { 1, 1.15 },
                { 2, 0.9 },
                { 3, 0.85 },
                { 4, 0.8 },
                { 5, 0.7 },
                { 6, 0.6 },
                { 7, 0.5 },
                { 8, 0.4 },
                { 9, 0.3 },
                { 10, 0.2 },
                { 11, 0.1 },
            };

            // Durations in milliseconds, with bounds from 16.666 ms up to 180000 ms. How the
            // column edges are compared depends on the column; see FilterByDuration.
            var minDurations = new Dictionary<int, double>
            {
                { 0, 16.666 },
                { 1, 100 },
                { 2, 300 },
                { 3, 600 },
                { 4, 1000 },
                { 5, 3000 },
                { 6, 60000 },
            };

            var maxDurations = new Dictionary<int, double>
            {
                { 0, 100 },
                { 1, 300 },
                { 2, 600 },
                { 3, 1000 },
                { 4, 3000 },
                { 5, 60000 },
                { 6, 180000 },
            };

            // A disturbance at 0.75 pu lasting 450 ms lands in row 4, column 2, which is region D.
            // The region step tags each matched event and then returns the same query, which Count
            // enumerates again.
            return _disturbances
                    .FilterByPuRange(maxLevels[row], minLevels[row])
                    .FilterByDuration(column, minDurations[column], maxDurations[column])
                    .ApplySensitivityRegion(row, column)
                    .Count();
        }

        private int Cell(int row, int column)
        {
            // Same row-major index as InitializeCounterTable fills. Null becomes 0.
            return CounterTable[row * CounterCols + column] ?? 0;
        }
    }

    public static class DisturbanceExtensions
    {
        public static IEnumerable<ANEELDisturbance> PuLessOrEqualTo(this IEnumerable<ANEELDisturbance> list, double value)
        {
            // A null or NaN per-unit level fails the comparison, so it is never kept.
            return list.Where(x => (double?) x.QuantityLevelPU <= value);
        }

        public static IEnumerable<ANEELDisturbance> PuHigherThan(this IEnumerable<ANEELDisturbance> list, double value)
        {
            return list.Where(x => (double?) x.QuantityLevelPU > value);
        }

        public static IEnumerable<ANEELDisturbance> DurationHigherThan(this IEnumerable<ANEELDisturbance> list, double value)
        {
            return list.Where(x => x.Duration.Value.TotalMilliseconds > value);
        }

        public static IEnumerable<ANEELDisturbance> DurationHigherOrEqualTo(this IEnumerable<ANEELDisturbance> list, double value)
        {
            return list.Where(x => x.Duration.Value.TotalMilliseconds >= value);
        }

        public static IEnumerable<ANEELDisturbance> DurationLowerThan(this IEnumerable<ANEELDisturbance> list, double value)
        {
            return list.Where(x => x.Duration.Value.TotalMilliseconds < value);
        }

        public static IEnumerable<ANEELDisturbance> DurationLowerOrEqualTo(this IEnumerable<ANEELDisturbance> list, double value)
        {
            return list.Where(x => x.Duration.Value.TotalMilliseconds <= value);
        }

        public static IEnumerable<ANEELDisturbance> FilterByPuRange(this IEnumerable<ANEELDisturbance> list, double minPu, double maxPu)
        {
            // The lower bound is exclusive and the upper bound inclusive.
            return list.PuHigherThan(minPu).PuLessOrEqualTo(maxPu);
        }

        /// <summary>
        /// Column 0 includes both ends (16.666 to 100 ms). Column 6 excludes both ends. Columns 1–5
        /// exclude the lower end and include the upper.
        /// </summary>
        public static IEnumerable<ANEELDisturbance> FilterByDuration(this IEnumerable<ANEELDisturbance> list, int column, double minDuration, double maxDuration)
        {
            if (column == 0)
            {
                return list.DurationHigherOrEqualTo(minDuration).DurationLowerOrEqualTo(maxDuration);
            }
            if(column == 6)
            {
                return list.DurationHigherThan(minDuration).DurationLowerThan(maxDuration);
            }
            return list.DurationHigherThan(minDuration).DurationLowerOrEqualTo(maxDuration);
        }

        /// <summary>
        /// Maps the cell to a region letter. Cells outside rows 0–11 and columns 0–6 get None. Row
        /// 4, columns 3–6 reach G because F starts at row 5.
        /// </summary>
        public static IEnumerable<ANEELDisturbance> ApplySensitivityRegion(this IEnumerable<ANEELDisturbance> list, int row, int column)
        {
            var sensitivityRegion = ANEELSensitivityRegion.None;
            if ((row == 2 && (column >= 0 && column <= 6)) ||
                (row == 3 && (column >= 0 && column <= 2)))
            {
                sensitivityRegion = ANEELSensitivityRegion.A;
            }
            else if((row == 4) && (column == 0)||
                 (row == 5) && (column == 0))
            {
                sensitivityRegion = ANEELSensitivityRegion.B;
            }
            else if ((row == 6) && (column == 0) ||
                     (row == 7) && (column == 0))
            {
                sensitivityRegion = ANEELSensitivityRegion.C;
            }
            else if ((row >= 4 && row <= 7) && ((column == 1) || (column == 2)))
            {
                sensitivityRegion = ANEELSensitivityRegion.D;
            }
            else if ((row >= 8 && row <= 11) && ((column >= 0) && (column <= 2)))
            {
                sensitivityRegion = ANEELSensitivityRegion.E;
            }
            else if ((row >= 5 && row <= 11) && ((column >= 3) && (column <= 6)))
            {
                sensitivityRegion = ANEELSensitivityRegion.F;
            }
            else if (((row == 3) || (row == 4)) && ((column >= 3) && (column <= 6)))
            {
                sensitivityRegion = ANEELSensitivityRegion.G;
            }
            else if (((row == 0) || (row == 1)) && ((column >= 0) && (column <= 2)))
            {
                sensitivityRegion = ANEELSensitivityRegion.H;
            }
            else if (((row == 0) || (row == 1)) && ((column >= 3) && (column <= 6)))
            {
                sensitivityRegion = ANEELSensitivityRegion.I;
            }

            // Runs immediately, not lazily, and overwrites any earlier region tag on each
            // disturbance in the filtered list.
            foreach (var disturbance in list)
            {
                disturbance.SensitivityRegion = sensitivityRegion;
            }

            return list;
        }
    }
}
