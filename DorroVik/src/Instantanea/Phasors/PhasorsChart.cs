/*
 * Draws a set of phasors on an OxyPlot polar chart and keeps two companion controls in step with
 * it: a table of quantity groups and a scale legend. RedrawPhasors is the entry point. It empties
 * the chart and rescales each phasor's magnitude to a 0–100 plot radius, using either an automatic
 * round-number maximum or a fixed value from PhasorsTab. Then, for every phasor enabled in
 * PhasorState, it draws an arrow and label and adds or updates that phasor's table group.
 * CreateScale converts the axis step back to volts and amperes for the legend, and runs again
 * whenever the magnitude axis transform changes. ShowPhasor, HidePhasor and ShowPF only change
 * flags that the next redraw reads.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Media;
using OxyPlot;
using OxyPlot.Axes;
using OxyPlot.Annotations;
using OxyPlot.Series;
using DorroVik.Controls.PhasorsScale;
using DorroVik.DataView.Charts;

namespace DorroVik.Instantanea.Phasors
{
	[Obfuscation(Feature = "renaming")]
	public class PhasorsChart : OxyPlot.Wpf.Plot
	{
		public OxyPlot.PlotModel Plot { get; set; }
		/// <summary>
		/// Indexed by the integer value of a phasor's PhasorType, so each phasor type keeps one
		/// color across its arrow, label and legend entry.
		/// </summary>
		public ColorSeries Colors { get; set; }
		private PhasorsChartQuantities Quantities;
		/// <summary>
		/// Every phasor starts visible. The indexer in RedrawPhasors and CreateScale throws
		/// KeyNotFoundException for a PhasorType that is not one of these keys.
		/// </summary>
		private Dictionary<SupportedPhasors, bool> PhasorState = new Dictionary<SupportedPhasors, bool> { { SupportedPhasors.VaN, true }, { SupportedPhasors.VbN, true }, { SupportedPhasors.VcN, true }, { SupportedPhasors.VNG, true }, { SupportedPhasors.Ia, true }, { SupportedPhasors.Ib, true }, { SupportedPhasors.Ic, true }, { SupportedPhasors.IN, true }, { SupportedPhasors.U0, true }, { SupportedPhasors.U1, true }, { SupportedPhasors.U2, true }, { SupportedPhasors.I0, true }, { SupportedPhasors.I1, true }, { SupportedPhasors.I2, true } };
		private DorroVik.Controls.PhasorsScale.PhasorsScale ScaleInfo;
		private bool ShowPowerFactor;
		private string voltageUnit = "V";
		private string currentUnit = "A";
		/// <summary>
		/// The last list passed to RedrawPhasors, kept so the axis-transform handler can rebuild
		/// the scale legend without new data.
		/// </summary>
		private IEnumerable<PhasorRepresentation> _actualList;
		private double[] MinMagScale = new double[2];
		/// <summary>
		/// Mirrors the groups added to Quantities.GroupQuantities, so both are cleared together and
		/// a phasor's group can be found here by name instead of being rebuilt.
		/// </summary>
		private List<Grupo> _phGroups = new List<Grupo>();

		public PhasorsChart(PhasorsChartQuantities qtCtrl, DorroVik.Controls.PhasorsScale.PhasorsScale scCtrl, bool gridOn)
		{
			this.Background = Brushes.Transparent;

			HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch;
			VerticalAlignment = System.Windows.VerticalAlignment.Stretch;
			this.Quantities = qtCtrl;
			this.ScaleInfo = scCtrl;
			Colors = new ColorSeries(ColorArrayTypes.Phase);
			// In a polar plot every DataPoint below has X as the magnitude and Y as the angle in
			// degrees.
			Plot = new PlotModel
			{
				LegendPosition = LegendPosition.RightTop, LegendPlacement = LegendPlacement.Outside,
				PlotAreaBorderThickness = new OxyThickness(0), PlotMargins = new OxyThickness(60, 20, 4, 40),
				PlotType = PlotType.Polar
			};
			// The angle axis spans a full turn from -180 to 180, with labelled spokes every 90
			// degrees and dashed minor spokes every 15.
			Plot.Axes.Add(new AngleAxis
			{
				StringFormat = "0.##", StartAngle = -180, EndAngle = 180, MajorStep = 90, MinorStep = 15, Minimum = -180, Maximum = 180,
				MajorGridlineColor = OxyColors.Gray, MinorGridlineColor = OxyColors.LightGray, MinorGridlineStyle = LineStyle.Dash
			});
			// Later code reads this as Axes[1], so it must stay the second axis added.
			Plot.Axes.Add(new MagnitudeAxis());
			if (gridOn)
				SetGridLines();
			else
				ClearGridLines();
		}

		public void AddSeries(PhasorRepresentation ph, int index)
		{
			// The model is detached while series and annotations change, so the view never renders
			// a half-built plot; the last line of the method reattaches it.
			this.Model = null;
			// The series holds no points; it only gives the phasor a colored legend entry with its
			// unit.
			this.Plot.Series.Add(new LineSeries
			{
				Title = String.Format("{0} [{1}]", ph.Title, ph.Unit),
				Color = Colors.ElementAt((int)ph.PhasorType)
			});
			var phasor = new ArrowAnnotation()
			{
				StartPoint = new DataPoint(0, 0),
				EndPoint = new DataPoint(ph.PhasorMagnitude, ph.Angle),
				Color = Colors.ElementAt((int)ph.PhasorType),
				Layer = AnnotationLayer.AboveSeries
			};
			var text = new TextAnnotation()
			{
				Text = ph.Title,
				TextColor = Colors.ElementAt((int)ph.PhasorType),
				FontSize = 20,
				TextPosition = phasor.EndPoint,
				Stroke = OxyColors.Transparent,
			};
			// Phasors pointing below the horizontal (angle under -0.05 degrees) get their label
			// aligned to the top, so the text hangs below the tip.
			if (ph.Angle < -5e-02)
			{
				text.TextVerticalAlignment = OxyPlot.VerticalAlignment.Top;
			}
			// Throws if the plot has no magnitude axis. A radius 5% past the axis maximum places
			// the arc just outside the outer ring.
			var radius = Plot.Axes.OfType<MagnitudeAxis>().SingleOrDefault().ActualMaximum * 1.05;
			// Twenty headless gray segments, each 7 degrees long and starting one degree apart,
			// overlap into an arc from 10 to 36 degrees; they are added again on every call.
			for (int i = 10; i < 30; i++)
			{
				Plot.Annotations.Add(new ArrowAnnotation()
				{
					StartPoint = new DataPoint(radius, i),
					EndPoint = new DataPoint(radius, i + 7),
					HeadWidth = 0,
					Color = OxyColors.Gray
				});
			}
			// The only segment with a head, ending the arc at 37 degrees to show the direction of
			// increasing angle.
			Plot.Annotations.Add(new ArrowAnnotation()
			{
				StartPoint = new DataPoint(radius, 30),
				EndPoint = new DataPoint(radius, 37),
				Color = OxyColors.Gray
			});
			Plot.Annotations.Add(phasor);
			Plot.Annotations.Add(text);
			this.Model = Plot;
		}

		internal void RedrawPhasors(IEnumerable<PhasorRepresentation> phList, DorroVik.Core.Meter Equipment)
		{
			// Each AddSeries call reattaches the model, so if no phasor is enabled the model stays
			// detached.
			this.Model = null;
			Plot.Annotations.Clear();
			_actualList = phList;
			this.Plot.Series.Clear();
			bool RefreshGroups = true;
			if(_actualList != null && phList != null)
			{
				List<PhasorRepresentation> phContains = new List<PhasorRepresentation>();
				foreach(var v in phList)
				{
					if (this.PhasorState[v.PhasorType])
						phContains.Add(v);
				}
				// _actualList was just set to phList, so this compares the incoming list with its
				// enabled subset and is true when any incoming phasor is hidden. It stays true
				// when phList is null.
				RefreshGroups = _actualList.ToList().Exists(x => !phContains.Contains(x))
					|| phContains.ToList().Exists(x => !_actualList.Contains(x));
			}
			// Groups are also discarded when a power-factor group exists but power factor is
			// switched off, because CreatePFGroup only adds or updates groups.
			if (RefreshGroups
				|| _phGroups.Exists(x => x._name == "INSTANTANEAS_FatorDePotencia".StringLocalizavel() && !this.ShowPowerFactor))
			{
				this.Quantities.GroupQuantities.Clear();
				this._phGroups.Clear();
			}
			if (phList != null)
			{
				// Each unit's largest magnitude is rounded up by GetMax and mapped to radius 100.
				// For example, a 230 V maximum rounds to 500, so a 230 V phasor is drawn at 46.
				if (PhasorsTab.VoltageAutoScale)
				{
					var MaxValues = phList.GroupBy(x => x.Unit)
						.Select(x => new { Unit = x.Key, Max = GetMax(x.Max(y => y.Magnitude)) });
					foreach (var ph in phList)
					{
						if (ph.Unit == voltageUnit)
							ph.PhasorMagnitude = 100 * ph.Magnitude / MaxValues.First(y => y.Unit == ph.Unit).Max;
					}
				}
				else
				{
					// With a fixed scale, the PhasorsTab value is drawn at radius 100: a magnitude
					// equal to it lands on 100.
					var MaximumValue = PhasorsTab._voltageScaleValueInt;
					foreach (var ph in phList)
					{
						if (ph.Unit == voltageUnit)
							ph.PhasorMagnitude = 100 * ph.Magnitude / MaximumValue;
					}
				}
				// Currents are scaled the same way, with their own auto or fixed setting.
				if (PhasorsTab.CurrentAutoScale)
				{
					var MaxValues = phList.GroupBy(x => x.Unit)
						.Select(x => new { Unit = x.Key, Max = GetMax(x.Max(y => y.Magnitude)) });
					foreach (var ph in phList)
					{
						if (ph.Unit == currentUnit)
							ph.PhasorMagnitude = 100 * ph.Magnitude / MaxValues.First(y => y.Unit == ph.Unit).Max;
					}
				}
				else
				{
					var MaximumValue = PhasorsTab._currentScaleValueInt;
					foreach (var ph in phList)
					{
						if (ph.Unit == currentUnit)
							ph.PhasorMagnitude = 100 * ph.Magnitude / MaximumValue;
					}
				}
			}
			if (phList != null)
			{
				int index = 0;
				// Holding syncLock keeps drawing and group updates from overlapping the equipment
				// read in PhasorsLogic, which takes the same lock.
				lock (PhasorsLogic.syncLock)
				{
					foreach (var ph in phList)
					{
						if (PhasorState[ph.PhasorType])
						{
							AddSeries(ph, index++);
							CreatePhasorGroup(ph);
						}
					}
					if (ShowPowerFactor)
						CreatePFGroup(Equipment);
				}
			}
			if (phList != null)
				CreateScale(phList);
			// Removing the handler before adding it keeps repeated redraws from attaching it more
			// than once.
			var magAxis = this.Plot.Axes[1] as MagnitudeAxis;
			magAxis.TransformChanged -= MagnitudeAxis_TransformChanged;
			magAxis.TransformChanged += MagnitudeAxis_TransformChanged;
		}

		/// <summary>
		/// Rebuilds the legend from the last phasor list whenever the magnitude axis transform
		/// changes.
		/// </summary>
		private void MagnitudeAxis_TransformChanged(object src, EventArgs ev)
		{
			if (this._actualList != null)
				CreateScale(this._actualList);
		}

		/// <summary>
		/// Returns the smallest value of 1, 2 or 5 times a power of ten that is at least guide: 7
		/// gives 10, 12 gives 20 and 230 gives 500. Any guide of 1 or less, including zero, gives
		/// 1, and NaN is returned unchanged.
		/// </summary>
		private double GetMax(double guide)
		{
			var validValues = new int[] { 1, 2, 5, 10 };
			while (!Double.IsNaN(guide))
			{
				foreach (var v in validValues)
				{
					if (v >= guide)
						return v;
				}
				validValues = validValues.Select(x => x * 10).ToArray();
			}
			return guide;
		}

		private void CreateScale(IEnumerable<PhasorRepresentation> phList)
		{
			var magnitudeAxis = this.Plot.Axes[1] as MagnitudeAxis;
			// This is the number of major rings from the center to the axis maximum. If it is NaN
			// the legend is left unchanged.
			var majorSteps = magnitudeAxis.ActualMaximum / magnitudeAxis.ActualMajorStep;
			if (!Double.IsNaN(majorSteps))
			{
				var scaleValues = new List<ScaleQuantityValue>();
				var voltages = phList.Where(x => x.Unit == this.voltageUnit && this.PhasorState[x.PhasorType]);
				if (voltages != null && voltages.Count() > 0)
				{
					// The first enabled voltage with a nonzero, non-NaN magnitude gives the
					// plot-to-volts ratio. Magnitude*100/PhasorMagnitude is the real value at
					// radius 100, and dividing by the ring count gives the value per ring. For
					// example, 230 V drawn at 46 puts 500 V at radius 100; with an axis maximum of
					// 100 and a step of 20 that is 5 rings, or 100 V per ring.
					PhasorRepresentation oldPhasor = voltages.FirstOrDefault(x => x.Magnitude != 0 && !Double.IsNaN(x.Magnitude));
					// With no usable voltage the legend's last value is 0.
					double lastValue = 0;
					if (oldPhasor != null)
						lastValue = oldPhasor.Magnitude * 100 / oldPhasor.PhasorMagnitude / majorSteps;
					var sv = new ScaleQuantityValue()
					{
						FirstValue = 0,
						LastValue = lastValue,
						QuantityName = "UNIDADE_Volts".StringLocalizavel(),
						Unit = voltageUnit
					};
					scaleValues.Add(sv);
				}
				var currents = phList.Where(x => x.Unit == this.currentUnit && this.PhasorState[x.PhasorType]);
				if (currents != null && currents.Count() > 0)
				{
					// Currents get the same derivation, in amperes.
					PhasorRepresentation esteFasor = currents.FirstOrDefault(x => x.Magnitude != 0 && !Double.IsNaN(x.Magnitude));
					double ultimoValor = 0;
					if (esteFasor != null)
						ultimoValor = esteFasor.Magnitude * 100 / esteFasor.PhasorMagnitude / majorSteps;
					var sc = new ScaleQuantityValue()
					{
						FirstValue = 0,
						LastValue = ultimoValor,
						QuantityName = "UNIDADE_Amperes".StringLocalizavel(),
						Unit = currentUnit
					};
					scaleValues.Add(sc);
				}
				// Half the smaller plot dimension divided by the ring count, passed to Populate
				// with the values.
				var skippedValues = (int)(Math.Min(Plot.Height, Plot.Width) / (majorSteps * 2));
				ScaleInfo.Populate(scaleValues, skippedValues);
			}
		}

		/// <summary>
		/// Keeps one group per LongTitleKey. The first time a phasor is drawn it gets a one-block,
		/// one-value table group; later redraws only push the new reading into that value.
		/// </summary>
		private void CreatePhasorGroup(PhasorRepresentation ph)
		{
			var existingPhGrupo = _phGroups.FirstOrDefault(x => x._name == ph.LongTitleKey);
			if (existingPhGrupo == null)
			{
				existingPhGrupo = new Grupo();
				existingPhGrupo._name = ph.LongTitleKey;
				existingPhGrupo.Bloco = new Bloco[1];
				Bloco epBloco = new Bloco();
				epBloco.Grandeza = new Grandeza[1];
				epBloco.Grandeza[0] = new PhasorValue { HideUnit = true };
				existingPhGrupo.Bloco[0] = epBloco;
				var pValue = epBloco.Grandeza[0];
				pValue._name = ph.Title;
				pValue.Unit = ph.Unit;
				pValue.Colspan = 2;
				pValue.UpdateValue(ph);
				// When Quantities is null the group is tracked only in _phGroups.
				Quantities?.GroupQuantities.Add(existingPhGrupo);
				_phGroups.Add(existingPhGrupo);
			}
			else
				existingPhGrupo.Bloco[0].Grandeza[0].UpdateValue(ph);
		}

		/// <summary>
		/// Power factor comes from the meter, not from a phasor. The block is bound by the string
		/// keys below and refreshed with UpdateTargets on each redraw, and the group is found by
		/// the same localized name that RedrawPhasors checks.
		/// </summary>
		private void CreatePFGroup(DorroVik.Core.Meter Equipment)
		{
			var existingPhGrupo = _phGroups.FirstOrDefault(x => x._name == "INSTANTANEAS_FatorDePotencia".StringLocalizavel());
			if (existingPhGrupo == null)
			{
				existingPhGrupo = new Grupo();
				existingPhGrupo._name = "INSTANTANEAS_FatorDePotencia".StringLocalizavel();
				existingPhGrupo.Bloco = new BlocoPF[1];
				BlocoPF epBloco = new BlocoPF();
				epBloco.Grandeza = new Grandeza[1];
				Grandeza pfGrandeza = new PFValue();
				epBloco.Grandeza[0] = pfGrandeza;
				existingPhGrupo.Bloco[0] = epBloco;
				pfGrandeza._name = "INSTANTANEAS_FatorDePotenciaTotal".StringLocalizavel();
				pfGrandeza.Unit = "";
				pfGrandeza.Colspan = 2;
				(pfGrandeza as PFValue).PFCharacteristic = "u32CaractIndCapTotal";
				epBloco.StartBinding = "fpFatorPotenciaTotal";
				epBloco.UpdateTargets(Equipment);
				Quantities?.GroupQuantities.Add(existingPhGrupo);
				_phGroups.Add(existingPhGrupo);
			}
			else
				existingPhGrupo.Bloco[0].UpdateTargets(Equipment);
		}

		internal void SetGridLines()
		{
			foreach (var axis in this.Plot.Axes)
				axis.MinorGridlineThickness = 1;
			// NaN lets OxyPlot choose the ring spacing, and the legend's per-ring values follow
			// whatever step it picks.
			this.Plot.Axes[1].MajorStep = double.NaN;
			ScaleInfo.Visibility = Visibility.Visible;
		}

		internal void ClearGridLines()
		{
			foreach (var axis in this.Plot.Axes)
				axis.MinorGridlineThickness = 0;
			// Since magnitudes are normalized to 100, a step of 100 leaves only the full-scale
			// ring.
			this.Plot.Axes[1].MajorStep = 100;
		}

		/// <summary>
		/// This and the other flag setters take effect at the next RedrawPhasors.
		/// </summary>
		internal void ShowPhasor(SupportedPhasors pha)
		{
			this.PhasorState[pha] = true;
		}

		internal void HidePhasor(SupportedPhasors pha)
		{
			this.PhasorState[pha] = false;
		}

		internal void ShowPF(bool arg)
		{
			this.ShowPowerFactor = arg;
		}

	}
}
