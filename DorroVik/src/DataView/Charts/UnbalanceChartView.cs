/*
 * Builds a line chart of three phase voltages plus a voltage unbalance percentage, all read from
 * one SuperBlob. The constructor reads the system connection header to choose Delta or Wye phase
 * names. It finds the voltage header names in the Measures observation and the unbalance name in
 * the Unbalance observation when the blob has one. It then creates four lines in that order, and
 * values records each name and axis in that same order, which AutoFit relies on.
 * FeedViewWithControls must run before UpdateUI, because UpdateUI writes to the date pickers and
 * amplitude filters it stores.
 */
using OxyPlot;
using OxyPlot.Axes;
using OxyPlot.Series;
using DorroVik.Controls;
using DorroVik.Data;
using DorroVik.Log;
using DorroVik.Log.Quantities;
using DorroVik.Properties;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Xceed.Wpf.Toolkit;

namespace DorroVik.DataView.Charts
{
    using Header = DorroVik.Log.Header;

	public class UnbalanceChartView : LineChartView
	{
		private enum ConnectionType
		{
			Delta,
			Wye
		}

		/// <summary>
		/// Entry i describes plot.Series[i], so AutoFit can send each series to its axis; assigned
		/// only once the header lookups in CreateUnbalanceChart succeed.
		/// </summary>
		private KeyValuePair<string, LineChartView.Axis>[] values;

		/// <summary>
		/// True when the blob's AvailableObservations flags include Unbalance; it decides whether
		/// the unbalance line comes from the Unbalance observation or from Measures.
		/// </summary>
		private bool _HasUnbalanceObs;

		private SuperBlob _blob;

		private string _average = "Avg";

		private LineChartView.Axis _voltageAxis;

		/// <summary>
		/// The unbalance percentage is drawn against the secondary axis, apart from the voltages.
		/// </summary>
		private LineChartView.Axis _unbalanceAxis = LineChartView.Axis.Secondary;

		private KeyValuePair<string, LineChartView.Axis>[] wyeValues = new KeyValuePair<string, LineChartView.Axis>[4]
		{
			new KeyValuePair<string, LineChartView.Axis>("Van", LineChartView.Axis.Primary),
			new KeyValuePair<string, LineChartView.Axis>("Vbn", LineChartView.Axis.Primary),
			new KeyValuePair<string, LineChartView.Axis>("Vcn", LineChartView.Axis.Primary),
			new KeyValuePair<string, LineChartView.Axis>("UnbNeg", LineChartView.Axis.Secondary)
		};

		private KeyValuePair<string, LineChartView.Axis>[] deltaValues = new KeyValuePair<string, LineChartView.Axis>[4]
		{
			new KeyValuePair<string, LineChartView.Axis>("Uab", LineChartView.Axis.Primary),
			new KeyValuePair<string, LineChartView.Axis>("Ubc", LineChartView.Axis.Primary),
			new KeyValuePair<string, LineChartView.Axis>("Uca", LineChartView.Axis.Primary),
			new KeyValuePair<string, LineChartView.Axis>("UnbNeg", LineChartView.Axis.Secondary)
		};

		protected DateTimePicker dtStartFilter;

		protected DateTimePicker dtFinalFilter;

		protected AmplitudeFilter AmpFilter1;

		protected AmplitudeFilter AmpFilter2;

		private ItemsControl ddbChangeColor;

		/// <summary>
		/// False until the first UpdateUI call, which alone does the full filter restart.
		/// </summary>
		private bool _initialized;

		public UnbalanceChartView(SuperBlob blob)
		{
			_LineChartHandler = new LineChartLogic(blob);
			_HasUnbalanceObs = (blob.AvailableObservations & ObservationType.Unbalance) == ObservationType.Unbalance;
			// Stored before CreateUnbalanceChart, which reads every header through _blob.
			_blob = blob;
			InitializeChart();
			InitializeDocumentContent(Utils.StringLocalizavel("BUTTON_GraficoDesequilibrio"));
			((FrameworkElement)DocumentContent).ToolTip = blob.GetPath();
			// Runs last because it needs _blob and _LineChartHandler set above.
			CreateUnbalanceChart();
		}

		protected void CreateUnbalanceChart()
		{
			ConnectionType connectionType = ConnectionType.Wye;
			string[] voltageNames = new string[3]
			{
				"",
				"",
				""
			};
			string unbalanceName = "";
			try
			{
				ProductHeaderData productAreaHeader = _blob.GetProductAreaHeader(ProductHeaderType.SysConn);
				if (productAreaHeader != null)
				{
					// Any SysConn header text containing "Delta" selects Delta; a missing header
					// leaves the Wye default.
					connectionType = ((!productAreaHeader.Data.ToString().Contains("Delta")) ? ConnectionType.Wye : ConnectionType.Delta);
				}
				// GetVoltageHeaderName searches the blob's current observation, so Measures must
				// be selected before the three lookups.
				_blob.Select(ObservationType.Measures);
				// If any RMS voltage series of value type VAL exists, the phase voltages are
				// looked up with type VAL. Otherwise they are looked up with type AVG.
				bool hasValueVoltages = _blob.GetCurrentObservation().Headers.Exists((Header x) => x.QuantityCharacteristic == tagquantitycharacteristic.ID_QC_RMS && x.QuantityMeasured == tagquantitymeasured.ID_QM_VOLTAGE && x.QuantityUnit == tagquantityunits.ID_QU_VOLTS && x.ValueType == tagvaluetype.ID_SERIES_VALUE_TYPE_VAL);
				// Wye looks up phases AN, BN, CN; Delta looks up the line-to-line phases AB, BC,
				// CA.
				voltageNames[0] = GetVoltageHeaderName((connectionType == ConnectionType.Wye) ? tagphase.ID_PHASE_AN : tagphase.ID_PHASE_AB, hasValueVoltages ? tagvaluetype.ID_SERIES_VALUE_TYPE_VAL : tagvaluetype.ID_SERIES_VALUE_TYPE_AVG);
				voltageNames[1] = GetVoltageHeaderName((connectionType == ConnectionType.Wye) ? tagphase.ID_PHASE_BN : tagphase.ID_PHASE_BC, hasValueVoltages ? tagvaluetype.ID_SERIES_VALUE_TYPE_VAL : tagvaluetype.ID_SERIES_VALUE_TYPE_AVG);
				voltageNames[2] = GetVoltageHeaderName((connectionType == ConnectionType.Wye) ? tagphase.ID_PHASE_CN : tagphase.ID_PHASE_CA, hasValueVoltages ? tagvaluetype.ID_SERIES_VALUE_TYPE_VAL : tagvaluetype.ID_SERIES_VALUE_TYPE_AVG);
				// Without an Unbalance observation, the unbalance header is searched in Measures,
				// which is still selected.
				if (_HasUnbalanceObs)
				{
					_blob.Select(ObservationType.Unbalance);
				}
				unbalanceName = GetUnbalanceHeaderName();
				values = new KeyValuePair<string, LineChartView.Axis>[4]
				{
					new KeyValuePair<string, LineChartView.Axis>(voltageNames[0], _voltageAxis),
					new KeyValuePair<string, LineChartView.Axis>(voltageNames[1], _voltageAxis),
					new KeyValuePair<string, LineChartView.Axis>(voltageNames[2], _voltageAxis),
					new KeyValuePair<string, LineChartView.Axis>(unbalanceName, _unbalanceAxis)
				};
				// The handler's observation follows the same switch as the lookups: Measures for
				// the three voltage lines, then Unbalance for the fourth when present.
				_LineChartHandler.DataSource.Select(ObservationType.Measures);
				_LineChartHandler.Observation = _LineChartHandler.DataSource.GetCurrentObservation();
				CreateChartLine(voltageNames[0], _voltageAxis, true);
				CreateChartLine(voltageNames[1], _voltageAxis, true);
				CreateChartLine(voltageNames[2], _voltageAxis, true);
				if (_HasUnbalanceObs)
				{
					_LineChartHandler.DataSource.Select(ObservationType.Unbalance);
					_LineChartHandler.Observation = _LineChartHandler.DataSource.GetCurrentObservation();
				}
				CreateChartLine(unbalanceName, _unbalanceAxis, true);
			}
			catch
			{
				// Any failure in the lookups or line creation surfaces as a bare FormatException;
				// the original exception is not kept.
				throw new FormatException();
			}
		}

		/// <summary>
		/// Returns the name of the first RMS voltage header in volts that has the given phase and
		/// value type.
		/// </summary>
		private string GetVoltageHeaderName(tagphase phase, tagvaluetype valueType)
		{
			return _blob.GetCurrentObservation().Headers.FirstOrDefault((Header x) => x.QuantityCharacteristic == tagquantitycharacteristic.ID_QC_RMS && x.QuantityMeasured == tagquantitymeasured.ID_QM_VOLTAGE && x.QuantityUnit == tagquantityunits.ID_QU_VOLTS && x.ValueType == valueType && x.Phase == phase).Name;
		}

		private string GetUnbalanceHeaderName()
		{
			// A header whose value type is unset counts as well as one marked AVG.
			return _blob.GetCurrentObservation().Headers.FirstOrDefault((Header x) => x.QuantityCharacteristic == tagquantitycharacteristic.ID_QC_S2S1 && x.QuantityMeasured == tagquantitymeasured.ID_QM_VOLTAGE && x.QuantityUnit == tagquantityunits.ID_QU_PERCENT && (x.ValueType == default(tagvaluetype) || x.ValueType == tagvaluetype.ID_SERIES_VALUE_TYPE_AVG)).Name;
		}

		/// <summary>
		/// The first call restarts the filters and then copies the visible X range into the date
		/// pickers; later calls only copy that range.
		/// </summary>
		public override void UpdateUI()
		{
			if (ddbChangeColor != null)
			{
				ddbChangeColor.ItemsSource = ColorableElements;
			}
			ModifyFilters(_initialized);
			_initialized = true;
			AmpFilter1.InitializeFilter(this);
			AmpFilter2.InitializeFilter(this);
		}

		protected override void OnKeyDown(KeyEventArgs e)
		{
			// The A key fits both Y axes to the data; every other key goes to the base handler.
			if (e.Key == Key.A)
			{
				AutoFit();
			}
			else
			{
				base.OnKeyDown(e);
			}
		}

		/// <summary>
		/// Controls are read by position: 0 start picker, 1 final picker, 2 and 3 amplitude
		/// filters, 4 the color list. A control of the wrong type becomes null.
		/// </summary>
		public override void FeedViewWithControls(params object[] controls)
		{
			dtStartFilter = (controls[0] as DateTimePicker);
			dtFinalFilter = (controls[1] as DateTimePicker);
			AmpFilter1 = (controls[2] as AmplitudeFilter);
			AmpFilter2 = (controls[3] as AmplitudeFilter);
			ddbChangeColor = (controls[4] as ItemsControl);
			AmpFilter1.InitializeFilter(this);
			AmpFilter2.InitializeFilter(this);
		}

		public override void AutoFit()
		{
			// Leaves the axes alone while the plot's series count differs from the four entries in
			// values.
			if (values != null && plot.Series.Count != values.Count())
			{
				return;
			}
			ResetAllAxes();
			OxyPlot.Axes.Axis primaryAxis = plot.Axes[1];
			OxyPlot.Axes.Axis secondaryAxis = plot.Axes[2];
			double primaryMin = double.MaxValue;
			double primaryMax = double.MinValue;
			double secondaryMin = double.MaxValue;
			double secondaryMax = double.MinValue;
			for (int i = 0; i < values.Count(); i++)
			{
				if (values[i].Value == LineChartView.Axis.Primary)
				{
					primaryMin = Math.Min(MinimoYDaSerie((LineSeries)plot.Series[i]), primaryMin);
					primaryMax = Math.Max(MaximoYDaSerie((LineSeries)plot.Series[i]), primaryMax);
				}
				else
				{
					secondaryMin = Math.Min(MinimoYDaSerie((LineSeries)plot.Series[i]), secondaryMin);
					secondaryMax = Math.Max(MaximoYDaSerie((LineSeries)plot.Series[i]), secondaryMax);
				}
			}
			double primaryRange = primaryMax - primaryMin;
			double secondaryRange = secondaryMax - secondaryMin;
			int divisions = 10;
			double primaryMargin = primaryRange / (double)divisions;
			double secondaryMargin = secondaryRange / (double)divisions;
			// The voltages are pushed into the upper half and the unbalance into the lower half,
			// so the lines do not overlap. Example: voltages 220 to 240 give range 20 and margin
			// 2, so the axis spans 196 to 242. Unbalance 0 to 2 gives range 2 and margin 0.2, so
			// that axis spans -0.2 to 4.4.
			Zoom(primaryAxis, primaryMin - primaryRange - 2.0 * primaryMargin, primaryMax + primaryMargin);
			Zoom(secondaryAxis, secondaryMin - secondaryMargin, secondaryMax + secondaryRange + 2.0 * secondaryMargin);
		}

		private void ModifyFilters(bool Selector)
		{
			// True copies the current X range into the pickers; false first resets the filter
			// state.
			if (Selector)
			{
				dtStartFilter.Value = actualAxisXMin;
				dtFinalFilter.Value = actualAxisXMax;
			}
			else
			{
				Restart_Filter();
				Reloaded_Filter();
			}
		}

		private void Reloaded_Filter()
		{
			dtStartFilter.Value = actualAxisXMin;
			dtFinalFilter.Value = actualAxisXMax;
		}

		/// <summary>
		/// Calls the base RestartFilter, then copies the resulting X range into the pickers.
		/// </summary>
		private void Restart_Filter()
		{
			RestartFilter();
			Reloaded_Filter();
		}
	}
}
