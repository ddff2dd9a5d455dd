/*
 * Builds a tab-separated text export of power-quality indicators: a fixed block of header lines,
 * then one row of labels and one row of values. ExportToTxt first calls GetProdistIndicators,
 * which fills the shared Indicators object from several report-logic classes over the same data
 * source. It then appends the header rows, and finally the label and value rows built from
 * GetFileData and FormatLine. The impact factor comes from a 12 by 7 table of disturbance counts,
 * binned by per-unit level and duration, summed over weighted regions and divided by a base chosen
 * from the nominal voltage. Most indicator groups are gathered in their own try block, so a
 * failing group leaves its values null and they print as dashes.
 */
using DorroVik.Data;
using DorroVik.DataView.Reports;
using DorroVik.Log;
using DorroVik.Log.Quantities;
using DorroVik.Properties;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Text;
using static DorroVik.Utils;

namespace DorroVik.DataView.Tables {
    using Header = DorroVik.Log.Header;

    public class TextExportModeNine : TextExportModeAny {
        private enum NominalVoltage {
            LowVoltage,
            MediumVoltage,
            HighVoltage
        }

        private enum IndicatorValueType {
            Percentage,
            PU,
            PowerFactor
        }

        /// <summary>
        /// Holds every exported value as nullable, so a group that could not be computed stays
        /// null; three-element tuples carry one value per phase, in the order A, B, C.
        /// </summary>
        private class ProdistIndicators {
            public double? DRP { get; set; } = null;
            public double? DRC { get; set; } = null;
            public double? PfAvg { get; set; } = null;
            public double? ImpactFactor { get; set; } = null;
            public (double?, double?, double?) THD { get; set; } = (null, null, null);
            public (double?, double?, double?) THDe { get; set; } = (null, null, null);
            public (double?, double?, double?) THDo { get; set; } = (null, null, null);
            public (double?, double?, double?) THD3 { get; set; } = (null, null, null);
            public (double?, double?, double?) THD95 { get; set; } = (null, null, null);
            public (double?, double?, double?) THDe95 { get; set; } = (null, null, null);
            public (double?, double?, double?) THDo95 { get; set; } = (null, null, null);
            public (double?, double?, double?) THD395 { get; set; } = (null, null, null);
            public double? UnbalanceFactor { get; set; } = null;
            public double? UnbalanceFactor95 { get; set; } = null;
            public (double?, double?, double?) Pst { get; set; } = (null, null, null);
            public (double?, double?, double?) Plt { get; set; } = (null, null, null);
            public (double?, double?, double?) Pst95 { get; set; } = (null, null, null);
        }

        private ProdistIndicators Indicators = new ProdistIndicators();

        private List<ANEELDisturbance> Disturbances { get; set; }

        /// <summary>
        /// Nominal voltage used to pick the impact-factor base. It is read on each access: from the
        /// settings when ManualVoltage is set, otherwise from the data source's DisturbanceUdin
        /// product header, cast to int.
        /// </summary>
        private int Udin {
            get {
                if (!Aneel.Default.ManualVoltage) {
                    var udinHeader = Logic.DataSource.GetProductAreaHeader(ProductHeaderType.DisturbanceUdin);
                    return (int)udinHeader.Data;
                }
                else
                    return (int)Aneel.Default.NominalVoltage;
            }
        }

        /// <summary>
        /// Disturbance counts stored row-major, CounterRows by CounterCols (84 entries). An entry
        /// is null when no disturbance has a numeric per-unit level.
        /// </summary>
        public List<int?> CounterTable { get; private set; }

        private const int CounterRows = 12;
        private const int CounterCols = 7;
        /// <summary>
        /// Indexed by region number 0 to 8 in CalculateImpactFactor. Region 0 has weight 0, so its
        /// cells never change the impact factor.
        /// </summary>
        private double[] WEIGHING_FACTOR = { 0, 0.04, 0.07, 0.15, 0.25, 0.36, 0.07, 0.02, 0.04 };

        private const double FI_BASE_UPTO69KV = 2.13;
        private const double FI_BASE_UPTO230KV = 1.42;

        /// <summary>
        /// Maps a row and column to the flat list: for example, Cell(3, 2) reads index 3 * 7 + 2 =
        /// 23. Null entries count as 0.
        /// </summary>
        private int Cell(int row, int column) {
            return CounterTable[(row * CounterCols) + column].GetValueOrDefault();
        }

        /// <summary>
        /// Inclusive rectangle of counter-table cells, given by first and last row and first and
        /// last column.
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
        /// Sums the counts of every rectangle tagged with regionIndex. The rectangles below cover
        /// each of the 84 cells exactly once; region 0 is made of two rectangles, all of row 2 plus
        /// columns 0 to 2 of row 3. For example, region 1 adds Cell(4,0) and Cell(5,0).
        /// </summary>
        private int CountByRegion(int regionIndex) {
            var impactRegions = new List<(int RegionIndex, ImpactRegion Region)> {
                (0, new ImpactRegion(2, 2, 0, 6)),
                (0, new ImpactRegion(3, 3, 0, 2)),

                (1, new ImpactRegion(4,5,0,0)),
                (2, new ImpactRegion(6,7,0,0)),
                (3, new ImpactRegion(4,7,1,2)),
                (4, new ImpactRegion(8,11,0,2)),
                (5, new ImpactRegion(5,11,3,6)),
                (6, new ImpactRegion(3,4,3,6)),
                (7, new ImpactRegion(0,1,0,2)),
                (8, new ImpactRegion(0,1,3,6))
            };

            int sum = 0;
            foreach (var region in impactRegions.Where(x => x.RegionIndex == regionIndex).Select(x => x.Region)) {
                for (int row = region.MinRow; row <= region.MaxRow; row++) {
                    for (int col = region.MinCol; col <= region.MaxCol; col++) {
                        sum += Cell(row, col);
                    }
                }
            }
            return sum;
        }

        /// <summary>
        /// Returns null for nominal voltages up to 1000, including exactly 1000. Above 1000 and
        /// below 69000 the voltage counts as medium; 69000 and above counts as high.
        /// </summary>
        private float? CalculateImpactFactor() {
            var udinType = Udin <= 1000 ? NominalVoltage.LowVoltage :
                Udin < 69000 ? NominalVoltage.MediumVoltage : NominalVoltage.HighVoltage;

            if (udinType == NominalVoltage.LowVoltage) return null;

            double sum = 0;

            // Weighted sum over the nine regions. For example, with two disturbances in region 3
            // and one in region 5, sum = 2 * 0.15 + 1 * 0.36 = 0.66; for a medium voltage such as
            // 13800 the result is 0.66 / 2.13 ≈ 0.31.
            for (int region = 0; region < 9; region++) {
                sum += CountByRegion(region) * WEIGHING_FACTOR[region];
            }

            switch (udinType) {
                case NominalVoltage.MediumVoltage: sum /= FI_BASE_UPTO69KV; break;
                case NominalVoltage.HighVoltage: sum /= FI_BASE_UPTO230KV; break;
            }

            return (float)sum;
        }

        /// <summary>
        /// Counts the disturbances whose per-unit level falls in the row's band and whose duration
        /// falls in the column's band. It returns null when every disturbance has a NaN level,
        /// which also happens when the list is empty, because All is then true.
        /// </summary>
        private int? CountNullableCellValue(int row, int column) {

            if (Disturbances.All(x => float.IsNaN(x.QuantityLevelPU.Value))) {
                return null;
            }

            // Row bands run from the highest level down. Row 0 is 1.15 and above, row 1 is 1.1 to
            // 1.15, row 2 is 0.85 to 0.90, and so on down to row 11, which is anything up to 0.1.
            // Row 0 and row 11 are left open with double.MaxValue and double.MinValue.
            var pMinDictionary = new Dictionary<int, double> {
                {0, 1.15},{1, 1.1},{2, 0.85},
                {3, 0.8},{4, 0.7},{5, 0.6},
                {6, 0.5},{7, 0.4},{8, 0.3},
                {9, 0.2},{10, 0.1},{11, double.MinValue}
            };

            var pMaxDictionary = new Dictionary<int, double> {
                {0, double.MaxValue}, {1, 1.15}, {2, 0.90},
                {3, 0.85}, {4, 0.8}, {5, 0.7},
                {6, 0.6}, {7, 0.5}, {8, 0.4},
                {9, 0.3}, {10, 0.2}, {11, 0.1}
            };

            // Column bands grow with duration. Each column's upper bound equals the next column's
            // lower bound, from 16.666 up to 180000.
            var tMinDictionary = new Dictionary<int, double> {
                {0, 16.666}, {1, 100},
                {2, 300}, {3, 600}, {4, 1000},
                {5, 3000}, {6, 60000}
            };

            var tMaxDictionary = new Dictionary<int, double> {
                {0, 100},
                {1, 300}, {2, 600}, {3, 1000},
                {4, 3000}, {5, 60000}, { 6, 180000 }
            };

            // For example, a disturbance at 0.75 pu lasting 500 falls in row 4 (0.7 to 0.8) and
            // column 2 (300 to 600), so it is counted in CounterTable index 30.
            int cellValue =
                Disturbances
                .FilterByPuRange(pMinDictionary[row], pMaxDictionary[row])
                .FilterByDuration(column, tMinDictionary[column], tMaxDictionary[column])
                .Count();

            return cellValue;
        }

        /// <summary>
        /// Rebuilds the table from scratch in row-major order, matching the indexing used by Cell.
        /// Disturbances must already be set, or the All call in CountNullableCellValue throws.
        /// </summary>
        private void InitializeCounterTable() {
            CounterTable = new List<int?>();
            for (int row = 0; row < CounterRows; row++)
                for (int col = 0; col < CounterCols; col++)
                    CounterTable.Add(CountNullableCellValue(row, col));
        }

        /// <summary>
        /// Fills Indicators from the current data source. Each group's exceptions are swallowed, so
        /// later groups still run and failed ones keep their earlier values, which are null on a
        /// new instance.
        /// </summary>
        public void GetProdistIndicators() {

            SuperBlob superBlob = Logic.DataSource;

            try {
                var logic = new ConformityReportLogic(superBlob);
                // Index 0 of GetIndicatorMax supplies DRP and index 1 supplies DRC.
                Indicators.DRP = logic.GetIndicatorMax(0);
                Indicators.DRC = logic.GetIndicatorMax(1);
            }
            catch { }

            // Switches the data source to its measures observation before reading the AvgPF
            // column. This step sits outside any try block, so an exception here leaves
            // GetProdistIndicators and ExportToTxt.
            superBlob.Select(ObservationType.Measures);
            Indicators.PfAvg = (float)superBlob.GetCurrentObservation()
                .GetAllObjects(superBlob.GetCurrentObservation().Headers.FirstOrDefault(x => x.Name.Equals("AvgPF"))).Cast<float>().Average();

            try {
                var disturbancesLogic = new ANEELDisturbancesReportLogic(superBlob);
                Disturbances = disturbancesLogic.Disturbances;
                // The counter table has to be built before CalculateImpactFactor, which reads it
                // through Cell.
                InitializeCounterTable();
                Indicators.ImpactFactor = CalculateImpactFactor();
            }
            catch { }

            try {
                var dataLogic = new ANEELHarmonicsReportLogic(superBlob);
                var thd95 = dataLogic.GetThd95Array();

                // The plain values are averages over each phase's THD series, while the
                // third-harmonic, even and odd values are taken directly from the harmonics logic.
                Indicators.THD = (dataLogic.ThdA.Average(), dataLogic.ThdB.Average(), dataLogic.ThdC.Average());
                Indicators.THD3 = (dataLogic.Thd3A, dataLogic.Thd3B, dataLogic.Thd3C);
                Indicators.THDe = (dataLogic.ThdEvenA, dataLogic.ThdEvenB, dataLogic.ThdEvenC);
                Indicators.THDo = (dataLogic.ThdOddA, dataLogic.ThdOddB, dataLogic.ThdOddC);
                // Each element of thd95 is one phase's list, read at positions 0 to 3 for the
                // total, even, odd and third-harmonic 95% values in the four assignments below.
                Indicators.THD95 = (((List<double>)thd95[0]).ElementAt(0), ((List<double>)thd95[1]).ElementAt(0), ((List<double>)thd95[2]).ElementAt(0));
                Indicators.THDe95 = (((List<double>)thd95[0]).ElementAt(1), ((List<double>)thd95[1]).ElementAt(1), ((List<double>)thd95[2]).ElementAt(1));
                Indicators.THDo95 = (((List<double>)thd95[0]).ElementAt(2), ((List<double>)thd95[1]).ElementAt(2), ((List<double>)thd95[2]).ElementAt(2));
                Indicators.THD395 = (((List<double>)thd95[0]).ElementAt(3), ((List<double>)thd95[1]).ElementAt(3), ((List<double>)thd95[2]).ElementAt(3));
            }
            catch { }

            try {
                var unbLogic = new ANEELUnbalanceReportLogic(superBlob);

                Indicators.UnbalanceFactor = unbLogic.UnbData.Average();
                Indicators.UnbalanceFactor95 = unbLogic.Unb95;
            }
            catch { }

            try {
                var flickerLogic = new ANEELFlickerReportLogic(superBlob);

                Indicators.Pst95 = (flickerLogic.Pst95A, flickerLogic.Pst95B, flickerLogic.Pst95C);
                Indicators.Plt = (flickerLogic.PltA.Average(), flickerLogic.PltB.Average(), flickerLogic.PltC.Average());
                Indicators.Pst = (flickerLogic.PstA.Average(), flickerLogic.PstB.Average(), flickerLogic.PstC.Average());
            }
            catch { }
        }

        /// <summary>
        /// Fixes the column order and labels of the exported rows, and the unit style for each
        /// value.
        /// </summary>
        private List<(string Label, double? Value, IndicatorValueType ValueType)> GetFileData(ProdistIndicators indicators) {
            return new List<(string, double?, IndicatorValueType)>() {
                ("DRP", Indicators.DRP, IndicatorValueType.Percentage),
                ("DRC", Indicators.DRC, IndicatorValueType.Percentage),
                ("Fp_Med", Indicators.PfAvg, IndicatorValueType.PowerFactor),
                ("FI", Indicators.ImpactFactor, IndicatorValueType.PU),
                ("DTT Va", Indicators.THD.Item1, IndicatorValueType.Percentage),
                ("DTT Vb", Indicators.THD.Item2,IndicatorValueType.Percentage),
                ("DTT Vc", Indicators.THD.Item3,IndicatorValueType.Percentage),
                ("DTTp Va", Indicators.THDe.Item1,IndicatorValueType.Percentage),
                ("DTTp Vb", Indicators.THDe.Item2,IndicatorValueType.Percentage),
                ("DTTp Vc", Indicators.THDe.Item3,IndicatorValueType.Percentage),
                ("DTTi Va", Indicators.THDo.Item1,IndicatorValueType.Percentage),
                ("DTTi Vb", Indicators.THDo.Item2,IndicatorValueType.Percentage),
                ("DTTi Vc", Indicators.THDo.Item3,IndicatorValueType.Percentage),
                ("DTT3 Va", Indicators.THD3.Item1,IndicatorValueType.Percentage),
                ("DTT3 Vb", Indicators.THD3.Item2,IndicatorValueType.Percentage),
                ("DTT3 Vc", Indicators.THD3.Item3,IndicatorValueType.Percentage),
                ("DTT 95% Va", Indicators.THD95.Item1,IndicatorValueType.Percentage),
                ("DTT 95% Vb", Indicators.THD95.Item2,IndicatorValueType.Percentage),
                ("DTT 95% Vc", Indicators.THD95.Item3,IndicatorValueType.Percentage),
                ("DTTp 95% Va", Indicators.THDe95.Item1,IndicatorValueType.Percentage),
                ("DTTp 95% Vb", Indicators.THDe95.Item2,IndicatorValueType.Percentage),
                ("DTTp 95% Vc", Indicators.THDe95.Item3,IndicatorValueType.Percentage),
                ("DTTi 95% Va", Indicators.THDo95.Item1,IndicatorValueType.Percentage),
                ("DTTi 95% Vb", Indicators.THDo95.Item2,IndicatorValueType.Percentage),
                ("DTTi 95% Vc", Indicators.THDo95.Item3,IndicatorValueType.Percentage),
                ("DTT3 95% Va", Indicators.THD395.Item1,IndicatorValueType.Percentage),
                ("DTT3 95% Vb", Indicators.THD395.Item2,IndicatorValueType.Percentage),
                ("DTT3 95% Vc", Indicators.THD395.Item3,IndicatorValueType.Percentage),
                ("FD", Indicators.UnbalanceFactor,IndicatorValueType.Percentage),
                ("FD 95%", Indicators.UnbalanceFactor95,IndicatorValueType.Percentage),
                ("Pst Va [p.u]", Indicators.Pst.Item1,IndicatorValueType.PU),
                ("Pst Vb [p.u]", Indicators.Pst.Item2,IndicatorValueType.PU),
                ("Pst Vc [p.u]", Indicators.Pst.Item3,IndicatorValueType.PU),
                ("Plt Va [p.u]", Indicators.Plt.Item1,IndicatorValueType.PU),
                ("Plt Vb [p.u]", Indicators.Plt.Item2,IndicatorValueType.PU),
                ("Plt Vc [p.u]", Indicators.Plt.Item3,IndicatorValueType.PU),
                ("Pst 95% Va [p.u]", Indicators.Pst95.Item1,IndicatorValueType.PU),
                ("Pst 95% Vb [p.u]", Indicators.Pst95.Item2,IndicatorValueType.PU),
                ("Pst 95% Vc [p.u]", Indicators.Pst95.Item3,IndicatorValueType.PU),
            };
        }

        /// <summary>
        /// Appends the fixed header lines ahead of the indicator rows. The interval is formatted as
        /// minutes:seconds'hundredths and the first and last register timestamps as day/month/year
        /// with hundredths. Both transformer-ratio lines print RTP.
        /// </summary>
        private void InsertFileHeader() {

            Rows.AddRange(new string[]{
                "VELLENO Power Quality Soluções em Energia Ltda. PowerMANAGER desktop 2.11.65",
                $"Equipamento Número: {SerialNumber}",
                $"Área: {Logic.DataSource.AreaName}",
                $"Número de Registros: {CurrentObservation.RecordSize}",
                $"Intervalo de Registros: {SecondsToTimeSpan(CurrentObservation.LogInterval):mm\\:ss\\'ff}",
                $"Início:  {CurrentObservation.FirstRegister:dd/MM/yyyy HH:mm:ss:ff}",
                $"Fim: {CurrentObservation.LastRegister:dd/MM/yyyy HH:mm:ss:ff}",
                $"TP Original: {RTP}",
                $"TP: {RTP}",
                $"Ligação: {ConnectionType}"
            });

        }

        /// <summary>
        /// Reads only the first AvgLC value of the measures observation: 1 gives "i", 2 gives "c",
        /// and any other value gives an empty suffix. It re-selects the measures observation before
        /// reading.
        /// </summary>
        private string GetPowerFactorCharacteristic() {
            string pfChar = string.Empty;

            Logic.DataSource.Select(ObservationType.Measures);

            switch (((EnumObject)Logic.DataSource.GetCurrentObservation()
                .GetAllObjects(Logic.DataSource.GetCurrentObservation().Headers
                .FirstOrDefault(x => x.Name.Equals("AvgLC")))
                .First()).Valor) {
                case 1: pfChar = "i"; break;
                case 2: pfChar = "c"; break;
                case 0:
                default: pfChar = ""; break;
            }

            return pfChar;
        }

        /// <summary>
        /// Returns the suffix placed after a formatted value: "%" for percentages, the power-factor
        /// character for power factors, and nothing for per-unit values.
        /// </summary>
        private string GetUnitType(IndicatorValueType valueType) {
            switch (valueType) {
                case IndicatorValueType.PowerFactor: return GetPowerFactorCharacteristic();
                case IndicatorValueType.Percentage:  return "%";
                case IndicatorValueType.PU:          return "";
                default:                             return "";
            }
        }

        /// <summary>
        /// Missing values print as "---". Others get two decimals in the current culture plus the
        /// unit, so 0.926 as a power factor with characteristic 1 prints "0.93i" (or "0,93i" where
        /// a comma is the decimal separator).
        /// </summary>
        private string FormatLine(double? indicator, IndicatorValueType valueType) {
            if (!indicator.HasValue) return "---";
            return indicator.Value.ToString("F2", CultureInfo.CurrentCulture) + GetUnitType(valueType);
        }

        private void InsertFileLines() {

            var data = GetFileData(Indicators);
            var line = new StringBuilder();

            // Both rows put a tab after every field, the last one included, so they end with a
            // trailing tab and their columns line up with the labels.
            data.ForEach(x => line.Append(x.Label + "\t"));
            Rows.Add(line.ToString());
            line.Clear();
            data.ForEach(x => line.Append(FormatLine(x.Value, x.ValueType) + "\t"));
            Rows.Add(line.ToString());

        }

        public TextExportModeNine(TableLogic logic, char separator) : base(logic, separator) { }

        /// <summary>
        /// Order matters: the indicators are computed first, then the header rows are appended and
        /// the two indicator rows follow them.
        /// </summary>
        public override string[] ExportToTxt() {

            GetProdistIndicators();
            InsertFileHeader();
            InsertFileLines();

            return Rows.ToArray();
        }

        /// <summary>
        /// Always throws NotSupportedException; ExportToTxt in this class never calls it.
        /// </summary>
        protected override string DateTimeToString(DateTime timestamp, int? index = null) {
            throw new NotSupportedException();
        }
    }
}
