/*
 * Draws one power triangle per Power on an OxyPlot Cartesian chart and keeps a matching set of
 * quantity groups for a table. RedrawTrianglePower rebuilds the chart: for each Power it decodes
 * the active and reactive values into shared fields, then CreateSeries adds a legend entry and an
 * arrow per value and updates that value's group and a power-factor group. GetStartPoint and
 * GetEndPoint read the shared running sums and current values, so those fields must be set before
 * each Power's arrows are made. AutoFit zooms both axes around the current values.
 */
using OxyPlot;
using OxyPlot.Axes;
using OxyPlot.Series;
using DorroVik.Core;
using DorroVik.DataView.Charts;
using PnPAL;
using PnPAL.Register;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Media;
using OxyPlot.Annotations;

namespace DorroVik.Instantanea.TrianglePower
{
    /// <summary>
    /// WPF plot control whose Model is set to Plot at the end of every redraw.
    /// </summary>
    [Obfuscation(Feature = "renaming", ApplyToMembers = true)]
    public class TrianglePowerChart : OxyPlot.Wpf.Plot
    {
        /// <summary>
        /// Built once in the constructor; each redraw clears and refills its series and annotations
        /// instead of making a new model.
        /// </summary>
        public PlotModel Plot { get; set; }

        /// <summary>
        /// Indexed by the phase ordinal times three plus the value's position in its Power, so each
        /// phase gets its own run of colors.
        /// </summary>
        public ColorSeries Colors { get; set; }

        /// <summary>
        /// May be null; the null checks below then skip adding groups to it.
        /// </summary>
        private TrianglePowerQuantities Quantities;

        /// <summary>
        /// These are running sums of the phases already drawn. In Ladder mode they move the next
        /// phase's triangle to the tip of the previous one. The _actual fields hold the Power
        /// currently being drawn.
        /// </summary>
        private float _lastActive; 
        private float _lastReactive;
        private float _actualActive;
        private float _actualReactive;

        /// <summary>
        /// Groups already built, found by phase and PowerType, so later redraws update them instead
        /// of adding duplicates.
        /// </summary>
        private List<TPGrupo> _tpGroups = new List<TPGrupo>();
        /// <summary>
        /// QuantityName list of the previous redraw, compared with the next one to decide whether
        /// the cached groups still fit.
        /// </summary>
        private List<string> _quantitiesNames;

        public TrianglePowerChart(TrianglePowerQuantities trianglePowerQuantities, bool gridOn)
        {
            Background = Brushes.Transparent;

            HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch;
            VerticalAlignment = System.Windows.VerticalAlignment.Stretch;

            Quantities = trianglePowerQuantities;
            Colors = new ColorSeries(ColorArrayTypes.Similar);
            // The Cartesian plot type gives both axes one scale, so an arrow's angle matches the
            // ratio of its reactive to active power.
            Plot = new PlotModel
            {
                LegendPosition = LegendPosition.RightTop,
                LegendPlacement = LegendPlacement.Outside,
                PlotAreaBorderThickness = new OxyThickness(0),
                PlotType = OxyPlot.PlotType.Cartesian
            };

            // Axis order matters: AutoFit zooms Axes[0] as the active axis and Axes[1] as the
            // reactive axis.
            Plot.Axes.Add(new LinearAxis
            {
                Position = AxisPosition.Bottom,
                Title = String.Format("{0} [W]", Utils.StringLocalizavel("GRANDEZA_PotenciaAtiva")),
                AxislineStyle = OxyPlot.LineStyle.Solid
            });

            Plot.Axes.Add(new LinearAxis
            {
                Position = AxisPosition.Left,
                Title = String.Format("{0} [VAr]", Utils.StringLocalizavel("GRANDEZA_PotenciaReativa")),
                AxislineStyle = OxyPlot.LineStyle.Solid
            });

            // Must run after both axes are added, because the grid methods only restyle axes
            // already in Plot.Axes.
            if (gridOn)
            {
                this.SetGridLines();
            }
            else
            {
                this.ClearGridLines();
            }
        }

        internal void RedrawTrianglePower(IEnumerable<Power> powerList, MODE_TRIANGLE_POWER mode, Meter Equipment)
        {
            // The model is detached while series and annotations are rebuilt and assigned again at
            // the end.
            this.Model = null;

            // Annotations hold both the axis lines and all arrows, so clearing drops the old
            // triangles and the two black lines through the origin are added back first.
            Plot.Annotations.Clear();

            Plot.Annotations.Add(new LineAnnotation()
            {
                LineStyle = OxyPlot.LineStyle.Solid,
                Color = OxyColors.Black,
                Type = LineAnnotationType.LinearEquation,
                Y = 0
            });

            Plot.Annotations.Add(new LineAnnotation()
            {
                LineStyle = OxyPlot.LineStyle.Solid,
                Color = OxyColors.Black,
                Type = LineAnnotationType.Vertical,
                X = 0
            });

            Plot.Series.Clear();

            // The running sums restart at the origin, so Ladder stacking begins at (0, 0) for the
            // first Power.
            this._actualActive = 0;
            this._actualReactive = 0;
            this._lastActive = 0;
            this._lastReactive = 0;

            if (powerList != null)
            {
                int i = 0;
                Boolean needsClearOfQuantities = true;
                List<String> newQuantities = powerList.Select(x => x.QuantityName).ToList();

                // On the first call there are no previous names, so the groups are cleared. Later,
                // they are cleared only if either list holds a name the other lacks: previous [A,
                // B] and new [B, A] keep them, new [A, C] clears them.
                if (newQuantities != null && _quantitiesNames != null)
                {
                    needsClearOfQuantities = newQuantities.Exists(x => !_quantitiesNames.Contains(x)) || _quantitiesNames.Exists(x => !newQuantities.Contains(x));
                }

                if (needsClearOfQuantities)
                {
                    Quantities.GroupQuantities.Clear();
                    _tpGroups.Clear();
                }

                _quantitiesNames = newQuantities;

                foreach (Power pw in powerList)
                {
                    PowerPhase phase = pw.Values.First().PowerPhase;
                    // Color base is the phase ordinal times three; the phase comes from the first
                    // value, so an empty Values list makes First throw.
                    i = (int)pw.Values.First().PowerPhase * 3;

                    // A missing Active or Reactive value counts as 0 instead of failing.
                    PowerValue activeValue = pw.Values.FirstOrDefault(x => x.PowerType == PowerType.Active);
                    if (activeValue != null)
                    {
                        this._actualActive = PnPAL.DataConversionHub.HexToFloat(activeValue.Value);
                    }
                    else
                    {
                        this._actualActive = 0;
                    }
                    PowerValue reactiveValue = pw.Values.FirstOrDefault(x => x.PowerType == PowerType.Reactive);
                    if (reactiveValue != null)
                    {
                        this._actualReactive = PnPAL.DataConversionHub.HexToFloat(reactiveValue.Value);
                    }
                    else
                    {
                        this._actualReactive = 0;
                    }

                    CreateSeries(pw, ref i, Equipment);

                    // Ladder adds this phase's vector to the sums so the next Power starts at its
                    // tip; other modes reset them so each triangle starts at the origin. Example:
                    // after P=100, Q=50, Ladder starts the next Power at (100, 50).
                    if (mode == MODE_TRIANGLE_POWER.Ladder)
                    {
                        this._lastActive += this._actualActive;
                        this._lastReactive += this._actualReactive;
                    }
                    else 
                    {
                        this._lastActive = 0;
                        this._lastReactive = 0;
                    }
                }
            }

            this.Model = Plot;
        }

        /// <summary>
        /// i is incremented once per value, giving consecutive colors within the Power. The
        /// power-factor group is handled once per Power, even when Quantities is null.
        /// </summary>
        private void CreateSeries(Power pw, ref int i, Meter Equipment)
        {
            foreach (PowerValue powerValue in pw.Values)
            {
                this.AddSeries(powerValue, i++);

                if (Quantities != null)
                {
                    this.CreatePowerGroup(powerValue);
                }
            }

            this.CreatePowerFactorGroup(pw, Equipment);
        }

        private void CreatePowerGroup(PowerValue pw)
        {
            // The first call for a phase and type builds a group with one block holding one
            // FloatValue; later calls only push the new raw value into it.
            TPGrupo v = _tpGroups.FirstOrDefault(x => x.Phase == pw.PowerPhase && x.Type == pw.PowerType);

            if (v == null)
            {
                v = new TPGrupo(pw.PowerType, pw.PowerPhase);
                v.Bloco = new Bloco[1];
                Bloco a = new Bloco();
                a.Grandeza = new Grandeza[1];
                a.Grandeza[0] = new FloatValue();
                v.Bloco[0] = a;
                a.Grandeza[0]._name = pw.LocalizedName;
                // GetUnit throws for any type other than Apparent, Active or Reactive, so a value
                // of another type fails here.
                a.Grandeza[0].Unit = TrianglePowerLogic.GetUnit(pw.PowerType);
                a.Grandeza[0].Colspan = 1;
                a.Grandeza[0].UpdateValue(pw.Value);

                if (Quantities != null)
                {
                    Quantities.GroupQuantities.Add(v);
                    Quantities.ReorderGroups();
                }

                _tpGroups.Add(v);
            }
            else
            {
                v.Bloco[0].Grandeza[0].UpdateValue(pw.Value);
            }
        }

        /// <summary>
        /// Keyed by phase with PowerType.Cos. The block takes its value from the meter through
        /// UpdateTargets, using the bindings set below, so it is refreshed from Equipment on every
        /// redraw rather than from pw.
        /// </summary>
        private void CreatePowerFactorGroup(Power pw, Meter Equipment)
        {
            PowerPhase phase = pw.Values.First().PowerPhase;
            TPGrupo v = _tpGroups.FirstOrDefault(x => x.Phase == phase && x.Type == PowerType.Cos);

            if (v == null)
            {
                v = new TPGrupo(PowerType.Cos, phase);
                v.Bloco = new BlocoPF[1];
                BlocoPF a = new BlocoPF();
                a.Grandeza = new Grandeza[1];
                a.Grandeza[0] = new PFValue();
                v.Bloco[0] = a;
                a.Grandeza[0].Unit = "";
                a.Grandeza[0].Colspan = 1;

                // A phase outside these four cases leaves the name and both binding strings unset.
                switch (phase)
                {
                    case PowerPhase.PHASE1:
                        a.Grandeza[0]._name = Utils.StringLocalizavel("INSTANTANEAS_FatorDePotenciaFaseA");
                        (a.Grandeza[0] as PFValue).PFCharacteristic = "u32CaractIndCap[IDX_PHASE_1]";
                        a.StartBinding = "fpFatorPotencia[IDX_PHASE_1]";
                        break;
                    case PowerPhase.PHASE2:
                        a.Grandeza[0]._name = Utils.StringLocalizavel("INSTANTANEAS_FatorDePotenciaFaseB");
                        (a.Grandeza[0] as PFValue).PFCharacteristic = "u32CaractIndCap[IDX_PHASE_2]";
                        a.StartBinding = "fpFatorPotencia[IDX_PHASE_2]";
                        break;
                    case PowerPhase.PHASE3:
                        a.Grandeza[0]._name = Utils.StringLocalizavel("INSTANTANEAS_FatorDePotenciaFaseC");
                        (a.Grandeza[0] as PFValue).PFCharacteristic = "u32CaractIndCap[IDX_PHASE_3]";
                        a.StartBinding = "fpFatorPotencia[IDX_PHASE_3]";
                        break;
                    case PowerPhase.PHASE_TOTAL:
                        a.Grandeza[0]._name = Utils.StringLocalizavel("INSTANTANEAS_FatorDePotenciaTotal");
                        (a.Grandeza[0] as PFValue).PFCharacteristic = "u32CaractIndCapTotal";
                        a.StartBinding = "fpFatorPotenciaTotal";
                        break;
                }

                a.UpdateTargets(Equipment);

                if (Quantities != null)
                {
                    Quantities.GroupQuantities.Add(v);
                    Quantities.ReorderGroups();
                }

                _tpGroups.Add(v);
            }
            else
            {
                v.Bloco[0].UpdateTargets(Equipment);
            }
        }

        [Obsolete("This is not used anymore and has been replaced by \"CreatePowerFactorGroup\".")]
        private void CreateCosFiGroup(Power pw)
        {
            PowerPhase phase = pw.Values.First().PowerPhase;
            TPGrupo v = _tpGroups.FirstOrDefault(x => x.Phase == phase && x.Type == PowerType.Cos);

            if (v == null)
            {
                v = new TPGrupo(PowerType.Cos, phase);
                v.Bloco = new Bloco[1];
                Bloco a = new Bloco();
                a.Grandeza = new Grandeza[1];
                a.Grandeza[0] = new FloatValue();
                v.Bloco[0] = a;
                a.Grandeza[0]._name = "INSTANTANEA_Cosfi_" + phase.ToString();
                a.Grandeza[0].Colspan = 1;
                a.Grandeza[0].UpdateValue(GetCosFi(pw.Values));

                if (Quantities != null)
                {
                    Quantities.GroupQuantities.Add(v);
                    Quantities.ReorderGroups();
                }

                _tpGroups.Add(v);
            }
            else
            {
                v.Bloco[0].Grandeza[0].UpdateValue(GetCosFi(pw.Values));
            }
        }

        private float? GetCosFi(List<PowerValue> list)
        {
            float? cos;

            try
            {
                float? actualActive = PnPAL.DataConversionHub.HexToFloat(list.First(x => x.PowerType == PowerType.Active).Value);
                float? actualApparent = PnPAL.DataConversionHub.HexToFloat(list.First(x => x.PowerType == PowerType.Apparent).Value);

                cos = actualActive / actualApparent;
            }
            catch
            {
                cos = 1;
            }

            return cos;
        }

        private void AddSeries(PowerValue pw, int index)
        {
            // This series has no points; it only gives the legend a titled, colored entry, while
            // the arrow of the same color draws the vector.
            Plot.Series.Add(new LineSeries()
            {
                Title = String.Format("{0}", Utils.StringLocalizavel(pw.LocalizedName)),
                Color = this.Colors.ElementAt(index)
            });

            ArrowAnnotation ann = new ArrowAnnotation()
            {
                StartPoint = this.GetStartPoint(pw),
                EndPoint = this.GetEndPoint(pw),
                Color = this.Colors.ElementAt(index),
                Layer = AnnotationLayer.AboveSeries
            };

            // The total arrow goes below the series and is 1.5 times thicker, while per-phase
            // arrows are drawn above the series.
            if (pw.PowerPhase == PowerPhase.PHASE_TOTAL)
            {
                ann.Layer = AnnotationLayer.BelowSeries;
                ann.StrokeThickness *= 1.5;
            }

            Plot.Annotations.Add(ann);
        }

        /// <summary>
        /// Per-phase Active and Apparent arrows start at the running tip and Reactive starts where
        /// that phase's Active arrow ends; total arrows ignore the sums. Example in Ladder, after
        /// phase 1 (P=100, Q=50), phase 2 (P=80, Q=20) has Active from (100, 50) and Reactive from
        /// (180, 50).
        /// </summary>
        private DataPoint GetStartPoint(PowerValue pw)
        {
            if (pw.PowerPhase == PowerPhase.PHASE_TOTAL && (pw.PowerType == PowerType.Active || pw.PowerType == PowerType.Apparent))
            {
                return new DataPoint(0, 0);
            }
            else if (pw.PowerPhase == PowerPhase.PHASE_TOTAL && pw.PowerType == PowerType.Reactive)
            {
                return new DataPoint(_actualActive, 0);
            }
            else if (pw.PowerType == PowerType.Reactive)
            {
                return new DataPoint(_lastActive + _actualActive, _lastReactive);
            }
            else
            {
                return new DataPoint(_lastActive, _lastReactive);
            }
        }

        /// <summary>
        /// Per-phase Active ends at (sum P, previous Q) and Reactive and Apparent at (sum P, sum
        /// Q), closing the triangle: phase 2 above ends at (180, 50) and (180, 70). Totals use only
        /// their own values, so P=180, Q=70 ends at (180, 0) and (180, 70).
        /// </summary>
        private DataPoint GetEndPoint(PowerValue pw)
        {
            float meanActive = _lastActive + _actualActive;
            float meanReactive = _lastReactive + _actualReactive;

            switch (pw.PowerType)
            {
                case PowerType.Apparent:
                    if (pw.PowerPhase == PowerPhase.PHASE_TOTAL)
                    {
                        return new DataPoint(_actualActive, _actualReactive);
                    }
                    else
                    {
                        return new DataPoint(meanActive, meanReactive);
                    }                    
                case PowerType.Active:
                    if (pw.PowerPhase == PowerPhase.PHASE_TOTAL)
                    {
                        return new DataPoint(_actualActive, 0);
                    }
                    else
                    {
                        return new DataPoint(meanActive, _lastReactive);
                    }
                case PowerType.Reactive:
                    if (pw.PowerPhase == PowerPhase.PHASE_TOTAL)
                    {
                        return new DataPoint(_actualActive, _actualReactive);
                    }
                    else
                    {
                        return new DataPoint(meanActive, meanReactive);
                    }
                default:
                    throw new NotImplementedException();
            }
        }

        internal void ClearGridLines()
        {
            foreach(Axis axis in this.Plot.Axes)
            {
                axis.MajorGridlineStyle = OxyPlot.LineStyle.None;
                axis.MinorGridlineStyle = OxyPlot.LineStyle.None;
            }
        }

        internal void SetGridLines()
        {
            foreach (Axis axis in this.Plot.Axes)
            {
                axis.MajorGridlineStyle = OxyPlot.LineStyle.Dash;
                axis.MinorGridlineStyle = OxyPlot.LineStyle.Dash;
            }
        }

        /// <summary>
        /// Takes the Active and Reactive minimum and maximum across all Powers and widens each by
        /// 15 percent, pulling zero into the range. Example: actives 100, 80, 180 give min
        /// -0.15*180 = -27 and max 207. An empty list leaves the axes alone; a Power without an
        /// Active or Reactive value makes First throw.
        /// </summary>
        [Obfuscation(Feature = "renaming")]
        public void AutoFit(List<Power> powers)
        {
            if (powers.Count > 0)
            {
                double actMin = powers
                                .Select(x => x.Values.First(y => y.PowerType == PowerType.Active))
                                .Min(x => PnPAL.DataConversionHub.HexToFloat(x.Value));
                double actMax = powers
                                .Select(x => x.Values.First(y => y.PowerType == PowerType.Active))
                                .Max(x => PnPAL.DataConversionHub.HexToFloat(x.Value));

                double reaMin = powers
                                .Select(x => x.Values.First(y => y.PowerType == PowerType.Reactive))
                                .Min(x => PnPAL.DataConversionHub.HexToFloat(x.Value));
                double reaMax = powers
                                .Select(x => x.Values.First(y => y.PowerType == PowerType.Reactive))
                                .Max(x => PnPAL.DataConversionHub.HexToFloat(x.Value));

                if (actMin > 0)
                {
                    actMin = -0.15 * actMax;
                }
                else
                {
                    actMin += 0.15 * actMin;
                }

                // When all values are negative, actMax comes from the already widened actMin: min
                // -50 becomes -57.5, so max -20 becomes 8.625.
                if (actMax < 0)
                {
                    actMax = -0.15 * actMin;
                }
                else
                {
                    actMax += 0.15 * actMax;
                }

                if (reaMin > 0)
                {
                    reaMin = -0.15 * reaMax;
                }
                else
                {
                    reaMin += 0.15 * reaMin;
                }

                if (reaMax < 0)
                {
                    reaMax = -0.15 * reaMin;
                }
                else
                {
                    reaMax += 0.15 * reaMax;
                }

                this.Plot.Axes[0].Zoom(actMin, actMax);         // ACTIVE
                this.Plot.Axes[1].Zoom(reaMin, reaMax);         // REACTIVE                
            }
        }
    }
}
