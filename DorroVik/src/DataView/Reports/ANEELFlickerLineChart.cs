/*
 * Draws the Pst trend of phases A, B and C against time, with a dashed flat line at the Pst
 * reference for the configured nominal voltage. The constructor builds a new PlotModel, then
 * AddAxes sizes both axes from the data, then CreateSeries fills the series and hands the plot to
 * Model. PstA, PstB, PstC and Time are read by position, so the i-th value of each Pst list
 * belongs to the i-th timestamp.
 */
namespace DorroVik.DataView.Reports
{
	using DataView.Charts;
	using OxyPlot;
	using OxyPlot.Axes;
	using OxyPlot.Series;
	using Properties;
	using System;
	using System.Collections.Generic;
	using System.Linq;

	public class ANEELFlickerLineChart : LineChartView
	{
		private ANEELFlickerReportLogic _logic;

		private List<double> _pstVal = new List<double>();
		private List<double> _pltVal = new List<double>();
		private List<DateTime> _time = new List<DateTime>();

		public ANEELFlickerLineChart(ANEELFlickerReportLogic logic)
		{
			_logic = logic;
			InitializeFields();
		}

		private void InitializeFields()
		{
			plot = new PlotModel();
			AddAxes();
			CreateSeries();
		}

		/// <summary>
		/// The Pst axis spans the lowest to the highest value over all three phases, with ten major
		/// steps; when every value is equal, e.g. 0.8, the span is zero and the step falls back to
		/// a tenth of the maximum, 0.08. The date axis is limited to the first and last timestamps,
		/// and its step cuts that span into seven parts.
		/// </summary>
		private void AddAxes()
		{
			// Pst values
			double minPst = _logic.PstA.Min();
			if (minPst > _logic.PstB.Min())
				minPst = _logic.PstB.Min();
			if (minPst > _logic.PstC.Min())
				minPst = _logic.PstC.Min();

			double maxPst = _logic.PstA.Max();
			if (maxPst < _logic.PstB.Max())
				maxPst = _logic.PstB.Max();
			if (maxPst < _logic.PstC.Max())
				maxPst = _logic.PstC.Max();

			// Y Axis - Left
			plot.Axes.Add(new LinearAxis()
			{
				Position = AxisPosition.Left,
				Minimum = minPst,
				Maximum = maxPst,
				MajorStep = ((maxPst - minPst) > 0) ? (maxPst - minPst) / 10 : (maxPst / 10),
				MajorGridlineStyle = OxyPlot.LineStyle.Solid,
				Title = "Pst",
				Unit = "p.u.",
				StringFormat = "F2",
				IsZoomEnabled = false,
				IsPanEnabled = false
			});

			// X Axis - Bottom
			plot.Axes.Add(new DateTimeAxis()
			{
				Position = AxisPosition.Bottom,
				AbsoluteMinimum = DateTimeAxis.ToDouble(_logic.Time.First()),
				AbsoluteMaximum = DateTimeAxis.ToDouble(_logic.Time.Last()),
				MajorStep = ((DateTimeAxis.ToDouble(_logic.Time.Last()) - DateTimeAxis.ToDouble(_logic.Time.First())) / 7),
				StringFormat = "dd/MM HH:mm",
				Title = Utils.StringLocalizavel("REPORT_DateTime"),
				TextColor = OxyColors.Black,
				IsZoomEnabled = false,
				IsPanEnabled = false
			});
		}

		private void CreateSeries()
		{
			Model = null;

			LineSeries lineSeriesA = new LineSeries { Color = OxyColors.Red, StrokeThickness = 1, Title = "PstA" };
			LineSeries lineSeriesB = new LineSeries { Color = OxyColors.Blue, StrokeThickness = 1, Title = "PstB" };
			LineSeries lineSeriesC = new LineSeries { Color = OxyColors.Green, StrokeThickness = 1, Title = "PstC" };
			LineSeries lineRelV1 = new LineSeries { Color = OxyColors.Black, StrokeThickness = 1 };

			// Reference Pst looked up by the configured nominal voltage; it is added at every
			// timestamp so the dashed line covers the whole time axis.
			double normalVal = _logic.PstReference[Aneel.Default.DisturbancesNominalVoltage];
			try
			{
				// One pass per timestamp; any exception inside the loop, such as ElementAt running
				// past a shorter Pst list, is rethrown as IndexOutOfRangeException.
				for (int i = 0; i < _logic.Time.Count(); i++)
				{
					double tmp = DateTimeAxis.ToDouble(_logic.Time.ElementAt(i));
					DataPoint dataPointA = new DataPoint(tmp, _logic.PstA.ElementAt(i));
					lineSeriesA.Points.Add(dataPointA);
					DataPoint dataPointB = new DataPoint(tmp, _logic.PstB.ElementAt(i));
					lineSeriesB.Points.Add(dataPointB);
					DataPoint dataPointC = new DataPoint(tmp, _logic.PstC.ElementAt(i));
					lineSeriesC.Points.Add(dataPointC);
					lineRelV1.Points.Add(new DataPoint(tmp, normalVal));
				}
			}
			catch
			{
				throw new IndexOutOfRangeException();
			}
			lineRelV1.LineStyle = LineStyle.Dash;
			plot.Series.Add(lineSeriesA);
			plot.Series.Add(lineSeriesB);
			plot.Series.Add(lineSeriesC);
			plot.Series.Add(lineRelV1);
			plot.Title = "Tendência de Pst";
			plot.Background = OxyColors.Transparent;
			this.Model = plot;
		}
	}
}
