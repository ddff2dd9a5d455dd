namespace DorroVik.DataView.Reports
{
	using DataView.Charts;
	using OxyPlot;
	using OxyPlot.Annotations;
	using OxyPlot.Axes;
	using OxyPlot.Series;
	using Properties;
	using System;
	using System.Collections.Generic;
	using System.Linq;

	/// <summary>
	/// Histogram of Pst readings per phase in 0.1-wide bins, with each phase's cumulative
	/// percentage drawn as a line against the right axis.
	/// </summary>
	public class ANEELFlickerDistChart : LineChartView
	{
		/// <summary>
		/// Upper edge of the binned range. Readings at or above the last bin start all fall into
		/// one open-ended bin.
		/// </summary>
		private const int STEPLIMIT = 3;
		private ANEELFlickerReportLogic _logic;

		private List<double> _stepList = new List<double>();
		private List<int> _distA = new List<int>();
		private List<int> _distB = new List<int>();
		private List<int> _distC = new List<int>();

		public ANEELFlickerDistChart() { }

		public ANEELFlickerDistChart(ANEELFlickerReportLogic logic)
		{
			_logic = logic;
			InitializeFields();
		}

		/// <summary>
		/// The order matters: AddAxes fills the bin lists through YAxisMax, and CreateSeries then
		/// reads them.
		/// </summary>
		private void InitializeFields()
		{
			plot = new PlotModel();
			AddAxes();
			CreateSeries();
		}

		private void AddAxes()
		{
			// Hidden axis range - matches the step limit
			double fixedLine = 3;

			// Steps of Pst95% for X axis representation
			double intervals = 0.1;

			// Max Y value needs to be calculated before other graphical elements are created
			int maxValue = YAxisMax();

			// Max Secondary Axis Value
			double maxSecVal = 100; // Accumulated percentage never exceeds 100%

			// Categories according to steps: 0.1, 0.2, 0.3 and so on...
			string[] stepLabel = { };

			// Step labels with 1 decimal point
			List<string> steps = new List<string>();
			// _stepList is filled only inside YAxisMax, called above. Without that call the
			// category axis gets no labels.
			foreach (double val in _stepList)
				steps.Add(string.Format("{0:0.0}", val));
			stepLabel = steps.ToArray();

			// X Axis formatting and considerations
			CategoryAxis categoryAxis = new CategoryAxis { Position = AxisPosition.Bottom, ItemsSource = stepLabel };
			categoryAxis.Angle = -90;
			categoryAxis.IsZoomEnabled = false;
			categoryAxis.IsPanEnabled = false;
			categoryAxis.Key = "catAxis";
			categoryAxis.Unit = "p.u.";
			plot.Axes.Add(categoryAxis);

			// MajorStep formatting for Y Axis
			double majorStep = (maxValue) / 10d;
			int divider = 10;
			while (majorStep == 0 && divider > 0)
			{
				majorStep = (maxValue) / divider;
				divider = divider / 2;
			}

			// With no counted readings, let the axis choose its own step.
			if (majorStep == 0)
				majorStep = double.NaN;

			// Y Axis formatting and considerations
			plot.Axes.Add(new LinearAxis()
			{
				Position = AxisPosition.Left,
				Minimum = 0,
				Maximum = maxValue,
				MajorStep = majorStep,
				MajorGridlineStyle = OxyPlot.LineStyle.Solid,
				MinorGridlineStyle = OxyPlot.LineStyle.None,
				Title = "Registros",
				Unit = "#",
				Key = Axis.Primary.ToString(),
				StringFormat = "F0",
				TextColor = OxyColors.Black,
				IsZoomEnabled = false,
				IsPanEnabled = false
			});

			// Fixed Axis formatting and considerations
			plot.Axes.Add(new LinearAxis()
			{
				Position = AxisPosition.Top,
				Minimum = 0,
				Maximum = fixedLine,
				MajorStep = intervals,
				Key = "linAxis",
				IsAxisVisible = false,
				TextColor = OxyColors.White,
				IsZoomEnabled = false,
				IsPanEnabled = false
			});

			// Secondary Axis formatting and considerations
			plot.Axes.Add(new LinearAxis()
			{
				Position = AxisPosition.Right,
				Minimum = 0,
				Maximum = maxSecVal,
				MajorStep = 20,
				Title = "Acumulado",
				Unit = "%",
				Key = Axis.Secondary.ToString(),
				TextColor = OxyColors.Black,
				IsZoomEnabled = false,
				IsPanEnabled = false
			});
		}

		private void CreateSeries()
		{
			Model = null;

			ColumnSeries columnSeriesA = new ColumnSeries() { Title = "Contagem PstVa", FillColor = OxyColors.Red };
			ColumnSeries columnSeriesB = new ColumnSeries() { Title = "Contagem PstVb", FillColor = OxyColors.Blue };
			ColumnSeries columnSeriesC = new ColumnSeries() { Title = "Contagem PstVc", FillColor = OxyColors.Green };
			LineSeries secondarySeriesA = new LineSeries { Color = OxyColors.Brown, StrokeThickness = 1, Title = "Pst95% Va acumulado" };
			LineSeries secondarySeriesB = new LineSeries { Color = OxyColors.Gold, StrokeThickness = 1, Title = "Pst95% Vb acumulado" };
			LineSeries secondarySeriesC = new LineSeries { Color = OxyColors.Pink, StrokeThickness = 1, Title = "Pst95% Vc acumulado" };

			// _distB, _distC and _stepList are indexed by _distA's positions, so they must be at
			// least as long. YAxisMax fills all four from the same bins.
			try
			{
				for (int i = 0; i < _distA.Count; i++)
				{
					columnSeriesA.Items.Add(new ColumnItem(_distA.ElementAt(i), i));
					// The line uses the hidden 0–3 axis, so its X is the bin's Pst value rather
					// than a category index.
					secondarySeriesA.Points.Add(new DataPoint(_stepList.ElementAt(i), SumAccumulatedDist(i, _distA)));
					columnSeriesB.Items.Add(new ColumnItem(_distB.ElementAt(i), i));
					secondarySeriesB.Points.Add(new DataPoint(_stepList.ElementAt(i), SumAccumulatedDist(i, _distB)));
					columnSeriesC.Items.Add(new ColumnItem(_distC.ElementAt(i), i));
					secondarySeriesC.Points.Add(new DataPoint(_stepList.ElementAt(i), SumAccumulatedDist(i, _distC)));
				}
			}
			catch
			{
				throw new IndexOutOfRangeException("Lists count do not match");
			}

			// Add vertical reference line
			LineAnnotation annotation = new LineAnnotation()
			{
				ClipByYAxis = true,
				Type = LineAnnotationType.Vertical,
				X = _logic.PstReference[Aneel.Default.DisturbancesNominalVoltage],
				Color = OxyColors.Black,
				XAxisKey = "linAxis",
			};

			// Drawn against linAxis, so the reference limit sits at its Pst value over the
			// columns.
			plot.Annotations.Add(annotation);

			// Reference each series to an axis - only 1 axis per type [x,y]
			columnSeriesA.YAxisKey = Axis.Primary.ToString();
			secondarySeriesA.YAxisKey = Axis.Secondary.ToString();
			secondarySeriesA.XAxisKey = "linAxis";
			columnSeriesB.YAxisKey = Axis.Primary.ToString();
			secondarySeriesB.YAxisKey = Axis.Secondary.ToString();
			secondarySeriesB.XAxisKey = "linAxis";
			columnSeriesC.YAxisKey = Axis.Primary.ToString();
			secondarySeriesC.YAxisKey = Axis.Secondary.ToString();
			secondarySeriesC.XAxisKey = "linAxis";

			// Add to Chart
			plot.Series.Add(columnSeriesA);
			plot.Series.Add(columnSeriesB);
			plot.Series.Add(columnSeriesC);
			plot.Series.Add(secondarySeriesA);
			plot.Series.Add(secondarySeriesB);
			plot.Series.Add(secondarySeriesC);

			// Chart name
			plot.Title = "Distribuição acumulada Pst95%";
			Model = plot;
		}

		/// <summary>
		/// Builds the bins as a side effect and returns the largest count, which becomes the left
		/// axis maximum. The lists are appended and never cleared, so this must run only once per
		/// instance.
		/// </summary>
		private int YAxisMax()
		{
			// step - size of intervals by which max value is calculated and by which steps are plotted
			float step = 0.1f;
			double range = 0;
			int tmp = 0, max = 0;

			// Distribution A
			while (range < STEPLIMIT)
			{
				// Bins are half-open, with the lower edge included and the upper edge excluded.
				tmp = _logic.PstA.Count(x => x < range + step && x >= range);
				_distA.Add(tmp);
				_stepList.Add(range);
				if (max < tmp)
					max = tmp;
				range += step;
			}

			// After the loop, range is the first value at or past STEPLIMIT, and this bin collects
			// everything from there up.
			tmp = _logic.PstA.Count(x => x >= range);
			_distA.Add(tmp);
			_stepList.Add(range);
			if (max < tmp)
				max = tmp;

			int tmpB = 0, tmpC = 0;
			// B and C reuse A's bin starts, so all three phases share the same categories.
			foreach (double newrange in _stepList)
			{
				if (newrange != _stepList.Last())
				{
					// Distribution B and C - count values within the step
					tmpB = _logic.PstB.Count(x => x < newrange + step && x >= newrange);
					_distB.Add(tmpB);
					if (max < tmpB)
						max = tmpB;
					tmpC = _logic.PstC.Count(x => x < newrange + step && x >= newrange);
					_distC.Add(tmpC);
					if (max < tmpC)
						max = tmpC;
				}
				else
				{
					// Distribution B and C - count values above the last step
					tmpB = _logic.PstB.Count(x => x > newrange);
					_distB.Add(tmpB);
					tmpC = _logic.PstC.Count(x => x > newrange);
					_distC.Add(tmpC);
				}
			}
			return max;
		}

		/// <summary>
		/// Gives the percentage of all counts that fall in bins 0..index. Example: counts [2, 3, 5]
		/// at index 1 give (2 + 3) * 100 / 10 = 50. If every count is zero, the result is NaN.
		/// </summary>
		private double SumAccumulatedDist(int index, List<int> list)
		{
			// Initializer sum
			int sum = list.Sum();
			int acum = 0;

			// Sum all values
			for (int i = 0; i <= index; i++)
				acum += list.ElementAt(i);

			return (acum * 100d) / sum;
		}
	}
}
