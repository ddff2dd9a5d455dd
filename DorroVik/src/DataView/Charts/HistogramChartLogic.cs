/*
 * Builds histogram bins around a nominal value and counts measurement values into them, one series
 * per selected column. A constructor takes either a SuperBlob, whose current observation's headers
 * are filtered to voltage, frequency and flicker columns, or a header-to-values dictionary, whose
 * keys are all used. EvaluateCategories must run before GetData, because GetData reads Categories
 * to find the bin edges. The setters for limits, nominal value and regions each call
 * EvaluateCategories again with the stored Category. GetData then counts the values in each bin
 * and scales the counts according to Type.
 */
using OxyPlot;
using DorroVik.Data;
using DorroVik.Log;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace DorroVik.DataView.Charts
{
    using Header = DorroVik.Log.Header;

    public class HistogramChartLogic
    {
        /// <summary>
        /// ChartRange is the span on each side of the nominal value, in percent of nominal, and
        /// ChartRangeStep is the bin width in the same units; the defaults of 20 and 1 give 41 bins
        /// covering nominal ±20%.
        /// </summary>
        public double ChartRange { get; private set; }
        public double ChartRangeStep { get; private set; }
        public double HistogramNominalValue { get; private set; }
        public double HistogramAdequateMinimum { get; private set; }
        public double HistogramAdequateMaximum { get; private set; }
        public double HistogramPrecariousMinimum { get; private set; }
        public double HistogramPrecariousMaximum { get; private set; }
        public bool AreHistogramRegionsShown { get; private set; }
        public string ChartTitle { get; set; }
        public SuperBlob DataSource { get; set;  }
        internal Dictionary<Header, IEnumerable<double>> DictionaryDataSource { get; set; }
        /// <summary>
        /// A value of -1 means every value is counted; any other value keeps only the first
        /// MaxElements values in GetData.
        /// </summary>
        public int MaxElements = -1;
        public enum ConfigureValuesMode
        {
            Percentage,
            Unit
        }
        /// <summary>
        /// Casts the stored setting to the enum, so 0 reads as Percentage and 1 as Unit.
        /// </summary>
        public static ConfigureValuesMode ConfigureMode
        {
            get { return (ConfigureValuesMode)Properties.Aneel.Default.ConfigureValuesMode; }
        }

        public HistogramType Type { get; set; }
        public bool IsPerUnit { get; set; }

        public HistogramHorizontalAxis Category { get; private set; }

        /// <summary>
        /// Defaults must be set and Data created before InitializeLogic runs, because that method
        /// reads DataSource and fills Data.
        /// </summary>
        public HistogramChartLogic(SuperBlob blob)
        {
	        InitializeDefaultValues();

            DataSource = blob;
            Data = new List<HistogramSeries>();
            InitializeLogic();
        }

        public HistogramChartLogic(Dictionary<Header, IEnumerable<double>> data)
        {
	        InitializeDefaultValues();

            DictionaryDataSource = data;
            Data = new List<HistogramSeries>();
            InitializeLogic();
        }

        /// <summary>
        /// In Percentage mode the stored limits are percentages of nominal and are converted here;
        /// for example, nominal 220 with AdequateMinimum 93 gives 204.6. In Unit mode the limits
        /// are used unchanged.
        /// </summary>
        private void InitializeDefaultValues()
        {
	        ChartRange = 20;
	        ChartRangeStep = 1;
	        HistogramNominalValue = Properties.Aneel.Default.NominalVoltage;
	        HistogramPrecariousMinimum = ConfigureMode == ConfigureValuesMode.Percentage
		        ? Properties.Aneel.Default.PrecariousMinimum * Properties.Aneel.Default.NominalVoltage / 100
		        : Properties.Aneel.Default.PrecariousMinimum;
	        HistogramAdequateMinimum = ConfigureMode == ConfigureValuesMode.Percentage
		        ? Properties.Aneel.Default.AdequateMinimum * Properties.Aneel.Default.NominalVoltage / 100
		        : Properties.Aneel.Default.AdequateMinimum;
	        HistogramAdequateMaximum = ConfigureMode == ConfigureValuesMode.Percentage
		        ? Properties.Aneel.Default.AdequateMaximum * Properties.Aneel.Default.NominalVoltage / 100
		        : Properties.Aneel.Default.AdequateMaximum;
	        HistogramPrecariousMaximum = ConfigureMode == ConfigureValuesMode.Percentage
		        ? Properties.Aneel.Default.PrecariousMaximum * Properties.Aneel.Default.NominalVoltage / 100
		        : Properties.Aneel.Default.PrecariousMaximum;
        }

        internal List<HistogramSeries> Data { get; set; }

        /// <summary>
        /// Adds one coloured series per chosen column, taking each series its own colour from
        /// ColorSeries. DataSource takes precedence over DictionaryDataSource whenever it is set.
        /// </summary>
        private void InitializeLogic()
        {
            var color = new ColorSeries();

            if (DataSource != null)
            {
	            foreach (var column in DataSource.GetCurrentObservation().Headers)
	            {
		            // A column is skipped only when it matches none of the five accepted quantity
		            // or characteristic values.
		            if (column.QuantityMeasured != tagquantitymeasured.ID_QM_VOLTAGE &&
		                column.QuantityMeasured != tagquantitymeasured.ID_QM_FREQUENCY &&
		                column.QuantityCharacteristic != tagquantitycharacteristic.ID_QC_FREQUENCY &&
		                column.QuantityCharacteristic != tagquantitycharacteristic.ID_QC_FLKR_PLT &&
		                column.QuantityCharacteristic != tagquantitycharacteristic.ID_QC_FLKR_PST) continue;

		            OxyColor c = color.NextColor();
		            var hs = new HistogramSeries(column.Name, column.Label, column.QuantityUnit) {Color = c};
		            Data.Add(hs);
	            }
            }
            else
            {
                foreach (var column in DictionaryDataSource)
                {
		            OxyColor c = color.NextColor();
		            var hs = new HistogramSeries(column.Key.Name, column.Key.Label, column.Key.QuantityUnit) { Color = c };
		            Data.Add(hs);
	            }
            }

            // Throws FormatException when no column qualifies, so an instance never exists with an
            // empty series list.
            if (Data.Count == 0)
                throw new FormatException("Invalid headers");
        }
        
        /// <summary>
        /// The range is truncated to a whole number and the step goes through Utils.Round, then the
        /// bins are rebuilt with the current axis mode.
        /// </summary>
        internal void SetNewLimits(double HistogramChartRange, double HistogramChartRangeStep)
        {
            ChartRange = (int)HistogramChartRange;
            ChartRangeStep = Utils.Round(HistogramChartRangeStep,1);
            EvaluateCategories(Category);
        }

        internal void SetNominalValue(double nom)
        {
            HistogramNominalValue = nom;
            EvaluateCategories(Category);
        }
        /// <summary>
        /// Stores the region limits as given, with no percentage conversion, then rebuilds the bins
        /// around the new nominal value.
        /// </summary>
        internal void SetNewRegions(double nom, double amn, double amx, double pmn, double pmx)
        {
            HistogramNominalValue = nom;
            HistogramAdequateMinimum = amn;
            HistogramAdequateMaximum = amx;
            HistogramPrecariousMinimum = pmn;
            HistogramPrecariousMaximum = pmx;
            EvaluateCategories(Category);
        }

        /// <summary>
        /// Requires DataSource; keeps int or float columns and drops the header with that HexValue.
        /// </summary>
        internal List<Header> AllHeaders()
        {
            return DataSource.GetCurrentObservation().Headers.Where(x => x.HexValue != 198139137120 && (x.Type == typeof(int) || x.Type == typeof(float))).ToList();
        }

        internal List<Header> AllHeaders(tagquantityunits quantity)
        {
            return DataSource.GetCurrentObservation().Headers.Where(x => x.QuantityUnit == quantity && x.HexValue != 198139137120 && (x.Type == typeof(int) || x.Type == typeof(float))).ToList();
        }

        internal List<HistogramCategory> Categories { get; private set; }

        /// <summary>
        /// With range 20, step 1 and nominal 100, sampleCount is 41 and halfRange is 20. The 42
        /// edges are -∞, 80.5, 81.5 … 119.5 and +∞, so the centre bin 20 spans 99.5 to 100.5 and
        /// the two outer bins catch everything beyond the range.
        /// </summary>
        internal void EvaluateCategories(HistogramHorizontalAxis category)
        {
	        Category = category;
            var nominal = HistogramNominalValue;
            var sampleCount = (int)((int)ChartRange / ChartRangeStep) * 2 + 1;
            var halfRange = sampleCount >> 1;
            var values = new double[sampleCount + 1];
            var labels = new string[sampleCount];
            values[0] = double.NegativeInfinity;
            values[sampleCount] = double.PositiveInfinity;
            // The first finite edge sits half a step above nominal × (1 − range%), which centres
            // every inner bin on a whole multiple of the step.
            values[1] = nominal * (1 - halfRange * ChartRangeStep / 100) + (ChartRangeStep / 200 * nominal);

            // Sets the label for the underflow bin; with the example values it is "<0.80" for
            // PerUnit, "<-20" for Percentage or "< 80.5" for QuantityUnit.
            switch (category)
            {
                case HistogramHorizontalAxis.PerUnit:
                    labels[0] = String.Format("<{0:F2}", 1 - halfRange * ChartRangeStep / 100);
                    break;
                case HistogramHorizontalAxis.Percentage:
                    labels[0] = String.Format("<-{0:0.###}", halfRange * ChartRangeStep);
                    break;
                case HistogramHorizontalAxis.QuantityUnit:
                    labels[0] = String.Format("< {0:0.#}", values[1]);
                    break;
            }

            for (var i = 2; i < sampleCount; i++)
            {
                // The centre bin is labelled 0 or 1 in the relative modes; in QuantityUnit mode,
                // like every inner bin, it shows its lower edge.
                if (i - 1 == halfRange)
                {
                    if (category == HistogramHorizontalAxis.QuantityUnit)
                        labels[halfRange] = values[i - 1].ToString("0.#");
                    else if (category == HistogramHorizontalAxis.Percentage)
                        labels[halfRange] = "0";
                    else
                        labels[halfRange] = "1";
                }
                else
                {
                    labels[i - 1] = category == HistogramHorizontalAxis.Percentage
                        ? String.Format("{0:0.###}", (i - 1 - halfRange) * ChartRangeStep)
                        : category == HistogramHorizontalAxis.PerUnit
                            ? String.Format("{0:F2}", 1 + (i - 1 - halfRange) * ChartRangeStep / 100)
                            : values[i - 1].ToString("0.#");
                }
                // Each edge is one step, ChartRangeStep percent of nominal, above the previous
                // one.
                values[i] = values[i - 1] + (ChartRangeStep / 100 * nominal);
            }
            // Labels the overflow bin from its lower edge; for example, values[40] of 119.5 yields
            // "> 119.5".
            labels[sampleCount - 1] = category == HistogramHorizontalAxis.Percentage
                ? String.Format(">{0:0.###}", halfRange * ChartRangeStep)
                : category == HistogramHorizontalAxis.PerUnit
                    ? String.Format(">{0:F2}", 1 + halfRange * ChartRangeStep / 100)
                    : values[sampleCount - 1].ToString("> 0.#");

            // Pairs each edge with the next one to form 41 categories from 42 edges, then attaches
            // the label with the same index.
            Categories = values.Skip(1).Zip(values, (x, y) => new HistogramCategory(y, x)).Zip(labels, (a, b) =>
                                {
                                    a.Label = b;
                                    return a;
                                }).ToList();
        }

        /// <summary>
        /// Returns anonymous objects with Count, Min and Max for each bin. With DataSource, the
        /// column's objects must be boxed floats for Cast&lt;float&gt; to succeed.
        /// </summary>
        internal IEnumerable GetData(string name)
        {
            var quantityType = DataSource != null
	            ? DataSource.GetCurrentObservation().GetHeaderByName(name)
	            : DictionaryDataSource.Keys.First(x => x.Name == name);
	        var list = DataSource != null
		        ? DataSource.GetCurrentObservation().GetAllObjects(quantityType).Cast<float>()
		        : DictionaryDataSource[quantityType].Select(x => (float) x);
	        if (MaxElements != -1)
	        {
		        list = list.Take(MaxElements);
	        }

	        var total = list.Count();
	        var halfRange = Categories.Count >> 1;
            var sampleCount = (int)(ChartRange / ChartRangeStep) * 2 + 1;
            var counts = new int[sampleCount];
            // Rebuilds the full edge list from the categories, so it matches the values array
            // built in EvaluateCategories.
            var steps = Categories.Select(x => x.Min).Concat(new[] { Categories.Last().Max }).ToArray();

            // A value lying exactly on an edge goes to the bin farther from nominal: lower bins
            // take (min, max], the centre takes (min, max) and upper bins take [min, max). With
            // the example, 99.5 falls in bin 19 and 100.5 in bin 21. Count() runs inside each
            // iteration, so the lambda reads i before it changes.
            for (var i = 0; i < halfRange; i++)
            {
                //valor > steps[i] && valor <= steps[i + 1]
                counts[i] = list.Where(x => x > steps[i] && x <= steps[i + 1]).Count();
            }
            //valor > steps[halfrange] && valor < steps[halfrange + 1]
            counts[halfRange] = list.Where(x => x > steps[halfRange] && x < steps[halfRange + 1]).Count();
            for (var i = halfRange + 1; i < sampleCount; i++)
            {
                counts[i] = list.Where(x => x >= steps[i] && x < steps[i + 1]).Count();
            }
            ChartTitle = Utils.StringLocalizavel("BUTTON_CriarHistogramaTensao");
            var stepsRanges = steps.Skip(1).Zip(steps, (x, y) => new { Min = y, Max = x });
            // Every count is scaled against the total number of values read, after the MaxElements
            // limit is applied.
            return counts.Zip(stepsRanges, (a, b) => new { Count = EvaluateValue(a, total), b.Min, b.Max });
        }

        /// <summary>
        /// Percentage mode uses 1 as the divisor when there are no values; for example, 5 out of
        /// 200 gives 2.5. Any other Type throws.
        /// </summary>
        private double EvaluateValue(int val, int count)
        {
            switch (Type)
            {
                case HistogramType.Occurrences:
                    return val;
                case HistogramType.Percentage:
                    return ((double)val * 100) / ((count == 0) ? 1 : count);
                default:
                    throw new NotImplementedException();
            }
        }

        internal void SetHistogramRegionsShown(bool areRegionsVisible)
        {
            AreHistogramRegionsShown = areRegionsVisible;
        }
    }

    /// <summary>
    /// One histogram bin with a display label; which of its edges are inclusive is decided in
    /// GetData.
    /// </summary>
    public class HistogramCategory
    {
	    public string Label { get; set; }
        public double Min { get; private set; }
        public double Max { get; private set; }
        public HistogramCategory(double min, double max)
        {
            Min = min;
            Max = max;
        }
    }

    /// <summary>
    /// Identifies one plotted column by name, label and unit, and carries the colour assigned to it
    /// when it was created.
    /// </summary>
    internal class HistogramSeries
    {
	    internal string Name { get; private set; }
	    internal string Label { get; private set; }
	    internal tagquantityunits Type { get; private set; }
	    internal OxyColor Color { get; set; }

        public HistogramSeries(string name, string label, tagquantityunits type)
        {
            Name = name;
            Label = label;
            Type = type;
        }

        public override string ToString()
        {
            return String.Format("{0} ({1})", Name, Label);
        }
    }
}
