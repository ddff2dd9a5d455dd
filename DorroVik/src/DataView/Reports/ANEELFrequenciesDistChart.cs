/*
 * Builds a histogram of the average frequency readings in bins around the nominal frequency, plus
 * a line of the cumulative percentage. The constructor first sets the bin window from the nominal
 * frequency and the configured percentage, then AddAxes creates the bins and their labels, then
 * CreateSeries plots one column and one cumulative point per bin. This order matters because
 * _steps and _distribution stay null until CreateSteps runs inside AddAxes.
 */
namespace DorroVik.DataView.Reports
{
	using DataView.Charts;
	using OxyPlot;
	using OxyPlot.Axes;
	using OxyPlot.Series;
	using Properties;
	using System.Collections.Generic;
	using System.Linq;

	public class ANEELFrequenciesDistChart : LineChartView
	{
		private ANEELFrequenciesReportLogic _logic;
		private List<double> _steps;
		private List<int> _distribution;

		private float _stepMin = 59;
		private float _stepMax = 61;

		public ANEELFrequenciesDistChart() { }

		public ANEELFrequenciesDistChart(ANEELFrequenciesReportLogic logic)
		{
			_logic = logic;

			// Chart Name
			plot = new PlotModel() { Title = Utils.StringLocalizavel("REPORT_FreqDistribution"), Background = OxyColors.Transparent };

			SetStepBoundaries();
			AddAxes();
			CreateSeries();
		}

		private void AddAxes()
		{
			// CreateSteps has to run before the labels are built, since it creates the _steps and
			// _distribution lists that AddAxes and CreateSeries both read.
			CreateSteps();

			// Add Steps to custom list and convert it to an array - labels are formatted with two decimals
			List<string> steps = new List<string>();
			_steps.ForEach((double x) => steps.Add(string.Format("{0:0.00}", x)));

			// X Axis
			plot.Axes.Add(new CategoryAxis { Position = AxisPosition.Bottom, ItemsSource = steps.ToArray(), Angle = -90, IsZoomEnabled = false, IsPanEnabled = false, Key = "catAxis" });

			// Main Y Axis - Left
			plot.Axes.Add(new LinearAxis { Position = AxisPosition.Left, Minimum = 0, Maximum = _logic.RecordCount, Title = Utils.StringLocalizavel("TXTEXPORT_Registros"), Unit = "#", Key = string.Format("{0}", Axis.Primary), TextColor = OxyColors.Black, IsZoomEnabled = false, IsPanEnabled = false });

			// Hidden Parameterized Axis
			plot.Axes.Add(new LinearAxis { Position = AxisPosition.Top, Minimum = _stepMin, Maximum = _stepMax, Key = "linAxis", IsAxisVisible = false, IsZoomEnabled = false, IsPanEnabled = false });

			// Secondary Axis - Right
			plot.Axes.Add(new LinearAxis { Position = AxisPosition.Right, Minimum = 0, Maximum = 100, MajorStep = 20, Unit = "%", Key = string.Format("{0}", Axis.Secondary), TextColor = OxyColors.Black, IsZoomEnabled = false, IsPanEnabled = false });
		}

		private void CreateSeries()
		{
			Model = null;

			// Primary Y Axis
			ColumnSeries barSeries = new ColumnSeries() { Title = Utils.StringLocalizavel("REPORT_Count"), YAxisKey = string.Format("{0}", Axis.Primary) };

			// Initialize secondary Y Axis
			LineSeries lineSeries = new LineSeries { Color = OxyColors.Blue, StrokeThickness = 1, Title = Utils.StringLocalizavel("REPORT_Accumulated"), YAxisKey = string.Format("{0}", Axis.Secondary), XAxisKey = "linAxis" };

			// Fill chart lists
			for (int i = 0, count = _distribution.Count; i < count; i++)
			{
				// Columns sit at the category index, while each cumulative point uses its bin's
				// lower bound on the hidden linAxis, which spans the same window. After the loop
				// the count axis maximum is reset to the tallest bin.
				barSeries.Items.Add(new ColumnItem(_distribution[i], i));
				lineSeries.Points.Add(new DataPoint(_steps[i], SumAccumulatedDistribution(i)));
			}

			// Get the max value for mainAxis
			plot.Axes.First(x => x.Key == Axis.Primary.ToString()).Maximum = _distribution.Max();

			// Add to chart
			plot.Series.Add(barSeries);
			plot.Series.Add(lineSeries);
			Model = plot;
		}

		private void CreateSteps()
		{
			_distribution = new List<int>();
			_steps = new List<double>();

			// Twenty equal steps across the window: at 60 Hz and 1% the window is 59.4 to 60.6 and
			// each step is 0.06.
			float step = (_stepMax - _stepMin) / 20;
			float range = _stepMin;

			// x <= range
			CalculateStep((float x) => x <= range, range);

			range += step;
			while (range < _stepMax)
			{
				// Each inner bin counts readings in [range, range + step) and is labelled by its
				// lower bound. Count runs at once inside CalculateStep, so the captured range is
				// read before the next increment.
				CalculateStep((float x) => x < range + step && x >= range, range);
				range += step;
			}

			// x >= range
			CalculateStep((float x) => x >= range, range);
		}

		/// <summary>
		/// Appends a count and its label together, keeping _distribution and _steps the same length
		/// and aligned by index.
		/// </summary>
		private void CalculateStep(System.Func<float, bool> predicate, double range)
		{
			_distribution.Add(_logic.AvgFrequencies.Count(predicate));
			_steps.Add(range);
		}

		/// <summary>
		/// Percentage of all counted readings that fall in bins 0 to index: counts 2, 3, 5 at index
		/// 1 give 5 * 100 / 10 = 50. With no readings at all this is 0/0, giving NaN.
		/// </summary>
		private double SumAccumulatedDistribution(int index)
		{
			return (_distribution.Take(index + 1).Sum() * 100d) / _distribution.Sum();
		}

		/// <summary>
		/// Reads the nominal frequency from the report header.
		/// </summary>
		/// <returns>Nominal frequency</returns>
		private int GetNominalFrequency()
		{
			// Returns 60 when the header is missing or holds any value other than the enum
			// default; only the default value yields 50.
			Log.ProductHeaderData productHData = _logic.DataSource.GetProductAreaHeader(Log.Quantities.ProductHeaderType.NominalFreq);
			if (productHData == null || (Log.Quantities.Quantities.NominalFrequency) productHData.Data != default(Log.Quantities.Quantities.NominalFrequency))
				return 60; // Defaults to 60Hz
			return 50;
		}

		private void SetStepBoundaries()
		{
			int nominalFrequency = GetNominalFrequency();
			float nominalPercentageDiff = Aneel.Default.NominalFrequencyPercentage;

			// Predefined minimum value
			if (nominalPercentageDiff < 0.1f)
				nominalPercentageDiff = 0.1f;
			// Predefined maximum value
			else if (nominalPercentageDiff > 10f)
				nominalPercentageDiff = 10f;
			
			// The window is the nominal frequency plus or minus the clamped percentage: 50 Hz at
			// 2% gives 49 to 51.
			_stepMin = nominalFrequency - (nominalFrequency * nominalPercentageDiff / 100f);
			_stepMax = nominalFrequency + (nominalFrequency * nominalPercentageDiff / 100f);
		}
	}
}
