/*
 * Plots voltage and current waveforms taken from a SuperBlob, drawing one OxyPlot line series for
 * each selected phase/quantity pair, while WaveReplayLogic supplies the samples, cycles, current
 * moment and disturbances. SelectedViews is the state everything shares: RedrawWaveReplays clears
 * the plot, has the logic rebuild either a disturbance or the current moment, then recreates a
 * series for every entry through CreateWaveReplayChart and Drawing. The hosting ribbon controls
 * must be handed over with FeedViewWithControls before UpdateUI, because UpdateUI reads and writes
 * them. The first UpdateUI seeds the controls from the WaveReplay settings. Each UpdateUI syncs
 * the controls with the logic and redraws, and WaveReplaySave writes the control state back.
 */
using Fluent;
using OxyPlot;
using OxyPlot.Axes;
using OxyPlot.Series;
using DorroVik.Controls;
using DorroVik.Data;
using DorroVik.Log;
using DorroVik.tools.dataview.charts.wave_replay;
using System;
using System.Collections.Generic;
using System.Linq;
using Xceed.Wpf.Toolkit;
namespace DorroVik.DataView.Charts
{

    /// <summary>
    /// A line chart with its window slider turned off, driven by WaveReplayLogic and by ribbon
    /// controls it receives from outside.
    /// </summary>
    public class WaveReplayView : LineChartView
    {
        public const int DEFAULT_SAMPLES = 128;
        /// <summary>
        /// Together with MAX_QUANTITIES, this sets the size of ColorsArray and is the modulus used
        /// to turn tag enums into indices into it.
        /// </summary>
        public const int MAX_PHASES = 3;
        public const int MAX_QUANTITIES = 2;

        #region Vari√°veis Locais

        /// <summary>
        /// Makes sure InitializeWaveReplay runs only on the first UpdateUI call.
        /// </summary>
        private bool _initialized = false;
        /// <summary>
        /// Only the blob constructor assigns this. Almost every member reads it to get data, sample
        /// count, cycles and waves.
        /// </summary>
        internal WaveReplayLogic _logic = null;

        private Fluent.Button btnFrontDist;
        private Fluent.Button btnBackDist;
        private ToggleButton btnWaveVa;
        private ToggleButton btnWaveVb;
        private ToggleButton btnWaveVc;
        private ToggleButton btnWaveIa;
        private ToggleButton btnWaveIb;
        private ToggleButton btnWaveIc;
        private SwitchToggleButton btnWaveReplayPlay;
        private ToggleButton btnWaveReplayRepeat;
        private ComboBox cbxWaveSamples;
        private ComboBox cbxTimer;
        private ComboBox cbxStartCycles;
        private ComboBox cbxEndCycles;
        private ComboBox cbxVoltageType;
        private ComboBox cbxDistCycles;
        private ComboBox cbxWaveCycles;
        private ComboBox cbxZoomChart;
        #endregion

        #region Propriedades

        /// <summary>
        /// Indexed as [phase, quantity]. Both indices come from the tag enums reduced modulo the
        /// array bounds.
        /// </summary>
        public OxyColor[,] ColorsArray = new OxyColor[MAX_PHASES, MAX_QUANTITIES];

        /// <summary>
        /// Tells the base chart that this view has no time-window slider.
        /// </summary>
        protected override bool GetWindowSliderEnabled()
        {
            return false;
        }

        /// <summary>
        /// Selects between the disturbance path (AssembleDisturbance and a disturbance title) and
        /// the moment path (SetMoment and a date title).
        /// </summary>
        internal bool IsDisturbance { get; set; }

        /// <summary>
        /// Holds at most one TagView per phase/quantity pair. Every redraw rebuilds its series from
        /// this list.
        /// </summary>
        public List<TagView> SelectedViews { get; set; }

        #endregion

        #region M√©todos sobrecarregados

        public override SuperBlob GetDataSource()
        {
            return _logic.DataSource;
        }

        protected internal override string GetNameArea()
        {
            return _logic.DataSource.AreaName;
        }

        public override string GetPathName()
        {
            return _logic.DataSource.AreaName;
        }

        public override void ZoomTo(double factor)
        {
            base.ZoomAllAxes(factor);
        }

        public override void RestartFilter()
        {
        }

        #endregion

        #region Construtores

        /// <summary>
        /// Leaves _logic, plot and SelectedViews unassigned. Only the blob constructor prepares
        /// them.
        /// </summary>
        public WaveReplayView() : base() { }

        public WaveReplayView(SuperBlob blob)
        {
            ColorSeries colorSeries = new ColorSeries();

            // Quantity is the outer loop, so the first three colors go to the phases of quantity
            // index 0 and the next three to quantity index 1, filling [0,0], [1,0], [2,0], [0,1],
            // [1,1], [2,1] in that order.
            for (int i = 0; i < MAX_QUANTITIES; ++i)
            {
                for (int j = 0; j < MAX_PHASES; ++j)
                {
                    ColorsArray[j, i] = colorSeries.NextColor();
                }
            }

            // This must come before AssignDefault, because AssignDefault reads _logic.Samples to
            // limit the axis.
            _logic = new WaveReplayLogic(blob, WaveReplay.Default.Samples);

            AssignDefault();
        }

        #endregion

        #region M√©todos Locais

        /// <summary>
        /// Builds a fresh transparent plot with three axes. The order they are added in matters,
        /// because SetAxisLimits takes plot.Axes.First() as the bottom sample-index axis.
        /// </summary>
        private void AssignDefault()
        {
            Colors = new ColorSeries();
            plot = new PlotModel() { Background = OxyColors.Transparent };
            SelectedViews = new List<TagView>();

            plot.Axes.Add(new LinearAxis() { Position = AxisPosition.Bottom, AbsoluteMinimum = 0, IsPanEnabled = false, IsZoomEnabled = false });
            // Voltage series attach to this left axis through the primary key. Every other
            // quantity uses the right axis.
            plot.Axes.Add(new LinearAxis() { Position = AxisPosition.Left, Key = Axis.Primary.ToKey(), Title = @Utils.StringLocalizavel("MAP_LogTensao") });
            plot.Axes.Add(new LinearAxis() { Position = AxisPosition.Right, Key = Axis.Secondary.ToKey(), Title = @Utils.StringLocalizavel("MAP_SCR_Current") });

            // Uses the raw sample count here, not the (samples - 1) * cycles span that the other
            // limit setters use.
            SetAxisLimits(_logic.Samples);
        }

        /// <summary>
        /// Builds a series for one tag, records the tag in SelectedViews and draws it. The colour
        /// comes from the enum casts taken modulo the bounds; for example, a cast phase value of 4
        /// would land on row 4 % 3 = 1.
        /// </summary>
        public void CreateWaveReplayChart(TagView tag)
        {
            LineSeries line = new LineSeries()
            {
                Title = tag.Name,
                Tag = tag,
                CanTrackerInterpolatePoints = false,
                Color = ColorsArray[(int)tag.Phase % MAX_PHASES, (int)tag.Quantity % MAX_QUANTITIES],
                LineJoin = LineJoin.Round,
                TrackerFormatString = "{0}: \n X: {2} \n Y: {4:N3}"
            };

            if (tag.Quantity == tagquantitymeasured.ID_QM_VOLTAGE)
            {
                line.YAxisKey = Axis.Primary.ToKey();
            }
            else
            {
                line.YAxisKey = Axis.Secondary.ToKey();
            }

            // During RedrawWaveReplays every tag passed in is already in the list, so this check
            // is false and the list is not changed while that loop walks it.
            if (!SelectedViews.Exists(x => x.Phase == tag.Phase && x.Quantity == tag.Quantity))
            {
                SelectedViews.Add(tag);
            }

            // Asks the logic for the current sample values of this phase and quantity, then plots
            // them.
            Drawing(_logic.GetWave(tag.Phase, tag.Quantity), line);

            SubtitlePositioning();
        }

        /// <summary>
        /// Moves the logic to the given time, then rebuilds every selected series at that moment.
        /// </summary>
        public void Shifting(DateTime dt)
        {
            _logic.AdvanceInTime(dt);

            RedrawWaveReplays();
        }

        /// <summary>
        /// In disturbance mode the logic supplies the title text. Otherwise the title is the
        /// logic's current date as a string.
        /// </summary>
        private void PositioningTitle()
        {
            if (IsDisturbance)
            {
                string text = _logic.DisturbancesTitle();

                plot.Title = text;

                return;
            }

            plot.Title = _logic.ActualDate.ToString();
        }

        /// <summary>
        /// Model is detached first and reattached at the end, so the view picks up the rebuilt
        /// plot, which already has the new title and series.
        /// </summary>
        private void Drawing(List<object> Values, LineSeries LineSeries)
        {
            Model = null;

            PositioningTitle();

            // The X value is the sample index. For example, 128 values become points at x = 0
            // through 127. Each value must be a boxed double, or the cast throws
            // InvalidCastException.
            for (int i = 0; i < Values.Count; ++i)
            {
                double z = (double)Values[i];
                LineSeries.Points.Add(new DataPoint(i, z));
            }

            plot.Series.Add(LineSeries);
            Model = plot;
        }

        /// <summary>
        /// Changes the sample count in the logic and widens the bottom axis to (newSamples - 1) *
        /// Cycles; for example, 64 samples over 4 cycles gives 252. No redraw happens here.
        /// </summary>
        public void ChangeWaveReplaySamples(int newSamples)
        {
            _logic.ChangeSamples(newSamples);

            SetAxisLimits((newSamples - 1) * _logic.Cycles);
        }

        /// <summary>
        /// The series are cleared before the logic rebuilds its data, then one series is recreated
        /// for each entry of SelectedViews in list order.
        /// </summary>
        public void RedrawWaveReplays()
        {
            plot.Series.Clear();

            if (IsDisturbance)
            {
                _logic.AssembleDisturbance();
            }
            else
            {
                _logic.SetMoment();
            }

            foreach (TagView tag in SelectedViews)
            {
                CreateWaveReplayChart(tag);
            }
        }

        /// <summary>
        /// Removes one tag's series and its SelectedViews entry while the view is detached from the
        /// model.
        /// </summary>
        internal void RemoveSeries(TagView tag)
        {
            if (plot.Series.Count == 0)
            {
                // With no series at all, SelectedViews is left untouched too.
                return;
            }

            Model = null;

            Series findSeries = null;

            // Matches by TagView.CompareTo. First throws InvalidOperationException when no series
            // carries an equal tag.
            findSeries = plot
                            .Series.Where(o => (o.Tag as TagView).CompareTo(tag) == 0)
                            .First();

            plot.Series.Remove(findSeries);

            // Every remaining series is cast to LineSeries here and has its zoom range recomputed
            // after the removal.
            foreach (OxyPlot.Series.LineSeries l in plot.Series)
            {
                SetMinMaxZoom(l);
            }

            // Matches on phase and quantity rather than identity. First throws if no such entry
            // exists.
            SelectedViews.Remove(SelectedViews.Where(x => x.Phase == tag.Phase && x.Quantity == tag.Quantity)
                                .First());

            Model = plot;
        }

        /// <summary>
        /// Sets the bottom axis maximum directly, without resetting the axis.
        /// </summary>
        internal void SetAxisLimits(int max)
        {
            var axis = plot.Axes.First();

            axis.AbsoluteMaximum = max;
        }

        /// <summary>
        /// Derives the span from the logic. For example, 128 samples over 2 cycles gives (128 - 1)
        /// * 2 = 254. When either value is zero or negative it uses 31, then resets the axis so the
        /// new limit takes effect.
        /// </summary>
        internal void SetAxisLimits()
        {
            var axis = plot.Axes.First();

            if (_logic.Samples > 0 && _logic.Cycles > 0)
            {
                axis.AbsoluteMaximum = (_logic.Samples - 1) * _logic.Cycles;
            }
            else
            {
                axis.AbsoluteMaximum = 31;
            }

            Reset(axis);
        }

        /// <summary>
        /// Swaps selected voltage tags between phase-to-neutral and line-to-line form when they do
        /// not match the logic's IsLineVoltage setting. The tags are renamed in place.
        /// </summary>
        internal void ChangeQuantity()
        {
            var LstTagsView = SelectedViews.Where(x => x.Quantity == tagquantitymeasured.ID_QM_VOLTAGE)
                                                      .Select(x => x)
                                                      .ToList();

            // Each of the three looks up the first selected voltage tag for one phase position,
            // whichever form it currently has. A null result is skipped later by ChangePhase.
            TagView Vab = LstTagsView.Where(x => x.Phase == tagphase.ID_PHASE_AB || x.Phase == tagphase.ID_PHASE_AN)
                                          .Select(x => x)
                                          .FirstOrDefault();

            TagView Vbc = LstTagsView.Where(x => x.Phase == tagphase.ID_PHASE_BC || x.Phase == tagphase.ID_PHASE_BN)
                                          .Select(x => x)
                                          .FirstOrDefault();

            TagView Vca = LstTagsView.Where(x => x.Phase == tagphase.ID_PHASE_CA || x.Phase == tagphase.ID_PHASE_CN)
                                          .Select(x => x)
                                          .FirstOrDefault();

            // && binds tighter than ||. The swap runs when a neutral phase is selected with line
            // voltage on, or when a line phase is selected with line voltage off.
            bool swapVoltagePhases = LstTagsView.Exists(x => x.Phase == tagphase.ID_PHASE_AN || x.Phase == tagphase.ID_PHASE_BN || x.Phase == tagphase.ID_PHASE_CN) && _logic.IsLineVoltage || LstTagsView.Exists(x => x.Phase == tagphase.ID_PHASE_AB || x.Phase == tagphase.ID_PHASE_BC || x.Phase == tagphase.ID_PHASE_CA) && !_logic.IsLineVoltage;

            if (swapVoltagePhases)
            {
                ChangePhase(Vab, tagphase.ID_PHASE_AN, tagphase.ID_PHASE_AB);
                ChangePhase(Vbc, tagphase.ID_PHASE_BN, tagphase.ID_PHASE_BC);
                ChangePhase(Vca, tagphase.ID_PHASE_CN, tagphase.ID_PHASE_CA);
            }
        }

        /// <summary>
        /// Toggles a tag between the two phases. For example, AN becomes AB and AB becomes AN, and
        /// any other phase becomes First. The name is then taken from DicWaveVoltageName for the
        /// new phase.
        /// </summary>
        private static void ChangePhase(TagView Phase, tagphase First, tagphase Second)
        {
            if (Phase != null)
            {
                Phase.Phase = Phase.Phase == First ? Second : First;
                Phase.Name = TagView.DicWaveVoltageName[Phase.Phase];
            }
        }

        #endregion

        #region Fun√ß√µes Controle de WaveReplay

        /// <summary>
        /// The array is positional and holds 22 entries. Each `as` cast yields null on a type
        /// mismatch, so the caller must keep exactly this order.
        /// </summary>
        public override void FeedViewWithControls(params object[] controls)
        {
            btnFrontDist = controls[0] as Fluent.Button;
            btnBackDist = controls[1] as Fluent.Button;
            btnWaveVa = controls[2] as ToggleButton;
            btnWaveVb = controls[3] as ToggleButton;
            btnWaveVc = controls[4] as ToggleButton;
            btnWaveIa = controls[5] as ToggleButton;
            btnWaveIb = controls[6] as ToggleButton;
            btnWaveIc = controls[7] as ToggleButton;
            btnWaveReplayPlay = controls[8] as SwitchToggleButton;
            btnWaveReplayRepeat = controls[9] as ToggleButton;
            cbxWaveSamples = controls[10] as ComboBox;
            cbxTimer = controls[11] as ComboBox;
            cbxStartCycles = controls[12] as ComboBox;
            cbxEndCycles = controls[13] as ComboBox;
            cbxVoltageType = controls[14] as ComboBox;
            cbxDistCycles = controls[15] as ComboBox;
            cbxWaveCycles = controls[16] as ComboBox;
            cbxZoomChart = controls[17] as ComboBox;
            startDatePicker = controls[18] as DateTimePicker;
            endDatePicker = controls[19] as DateTimePicker;

            amplitudeFilter1 = controls[20] as AmplitudeFilter;
            amplitudeFilter2 = controls[21] as AmplitudeFilter;
        }

        /// <summary>
        /// The first call seeds the controls from settings. Every call then syncs them with the
        /// logic, so the first call redraws twice.
        /// </summary>
        public override void UpdateUI()
        {
            if (!_initialized)
            {
                InitializeWaveReplay();
                _initialized = true;
            }

            ModifyButtons();
        }

        /// <summary>
        /// Clears every toggle and the selections of every combo box except the zoom combo box.
        /// </summary>
        private void DeselectAll()
        {
            btnWaveVa.IsChecked = false;
            btnWaveVb.IsChecked = false;
            btnWaveVc.IsChecked = false;
            btnWaveIa.IsChecked = false;
            btnWaveIb.IsChecked = false;
            btnWaveIc.IsChecked = false;
            cbxWaveSamples.SelectedIndex = -1;
            cbxTimer.SelectedIndex = -1;
            btnWaveReplayPlay.IsChecked = false;
            btnWaveReplayRepeat.IsChecked = false;
            cbxStartCycles.SelectedIndex = -1;
            cbxEndCycles.SelectedIndex = -1;
            cbxDistCycles.SelectedIndex = -1;
            cbxVoltageType.SelectedIndex = -1;
            cbxWaveCycles.SelectedIndex = -1;
        }

        /// <summary>
        /// A series toggle is checked only when its button is enabled and the saved setting is on.
        /// If any of the six is left unchecked, Va is checked as well. The combo indexes come
        /// straight from settings, and the zoom combo box is fixed at index 4.
        /// </summary>
        internal void InitializeWaveReplay()
        {
            DeselectAll();

            bool tvva = btnWaveVa.IsEnabled && WaveReplay.Default.Va;
            bool tvvb = btnWaveVb.IsEnabled && WaveReplay.Default.Vb;
            bool tvvc = btnWaveVc.IsEnabled && WaveReplay.Default.Vc;
            bool tvia = btnWaveIa.IsEnabled && WaveReplay.Default.Ia;
            bool tvib = btnWaveIb.IsEnabled && WaveReplay.Default.Ib;
            bool tvic = btnWaveIc.IsEnabled && WaveReplay.Default.Ic;

            btnWaveVa.IsChecked = tvva;
            btnWaveVb.IsChecked = tvvb;
            btnWaveVc.IsChecked = tvvc;
            btnWaveIa.IsChecked = tvia;
            btnWaveIb.IsChecked = tvib;
            btnWaveIc.IsChecked = tvic;

            if (!(tvva && tvvb && tvvc && tvia && tvib && tvic))
            {
                btnWaveVa.IsChecked = true;
            }

            cbxWaveSamples.Text         = WaveReplay.Default.Samples.ToString();
            cbxTimer.SelectedIndex      = WaveReplay.Default.PlayBack;
            cbxStartCycles.SelectedIndex = WaveReplay.Default.CyclesStart;
            cbxEndCycles.SelectedIndex   = WaveReplay.Default.CyclesEnd;
            cbxDistCycles.SelectedIndex  = WaveReplay.Default.CyclesDist;
            cbxVoltageType.SelectedIndex = WaveReplay.Default.VoltageType;
            cbxWaveCycles.SelectedIndex  = WaveReplay.Default.WaveCycles;
            cbxZoomChart.SelectedIndex = 4;

            RedrawWaveReplays();
        }

        public event EventHandler UpdateControls;

        /// <summary>
        /// Rebuilds the control state from the logic and SelectedViews, raises UpdateControls and
        /// redraws.
        /// </summary>
        internal void ModifyButtons()
        {
            tagphase PhaseA = tagphase.ID_PHASE_AN;
            tagphase PhaseB = tagphase.ID_PHASE_BN;
            tagphase PhaseC = tagphase.ID_PHASE_CN;
            tagphase PhaseAb = tagphase.ID_PHASE_AB;
            tagphase PhaseBc = tagphase.ID_PHASE_BC;
            tagphase PhaseCa = tagphase.ID_PHASE_CA;

            tagquantitymeasured QuantVoltage = tagquantitymeasured.ID_QM_VOLTAGE;
            tagquantitymeasured QuantCurrent = tagquantitymeasured.ID_QM_CURRENT;

            // The disturbance navigation buttons need disturbances to exist and the logic to be
            // able to move in that direction.
            btnFrontDist.IsEnabled = _logic.HasDisturbances && _logic.CanAdvanceDisturbances();
            btnBackDist.IsEnabled = _logic.HasDisturbances && _logic.CanRecedeDisturbances();

            bool Current = _logic.ExistsQuantity(tagquantitymeasured.ID_QM_CURRENT);
            bool Voltage = _logic.ExistsQuantity(tagquantitymeasured.ID_QM_VOLTAGE);

            btnWaveVa.IsEnabled = Voltage;
            btnWaveVb.IsEnabled = Voltage;
            btnWaveVc.IsEnabled = Voltage;
            btnWaveIa.IsEnabled = Current;
            btnWaveIb.IsEnabled = Current;
            btnWaveIc.IsEnabled = Current;

            // A voltage toggle counts as checked for either the neutral form or the line-to-line
            // form of its phase. Current toggles match only the neutral phase.
            btnWaveVa.IsChecked = SelectedViews.Exists(x => (x.Phase == PhaseA || x.Phase == PhaseAb) && x.Quantity == QuantVoltage);
            btnWaveVb.IsChecked = SelectedViews.Exists(x => (x.Phase == PhaseB || x.Phase == PhaseBc) && x.Quantity == QuantVoltage);
            btnWaveVc.IsChecked = SelectedViews.Exists(x => (x.Phase == PhaseC || x.Phase == PhaseCa) && x.Quantity == QuantVoltage);
            btnWaveIa.IsChecked = SelectedViews.Exists(x => x.Phase == PhaseA && x.Quantity == QuantCurrent);
            btnWaveIb.IsChecked = SelectedViews.Exists(x => x.Phase == PhaseB && x.Quantity == QuantCurrent);
            btnWaveIc.IsChecked = SelectedViews.Exists(x => x.Phase == PhaseC && x.Quantity == QuantCurrent);

            // When no item's Tag matches the logic's value, the combo box falls back to index 0.
            // For example, 100 samples with no item tagged "100" selects the first item.
            int SampleIndex = SearchIndex(cbxWaveSamples, _logic.Samples.ToString());
            int DistCyclesIndex = SearchIndex(cbxDistCycles, _logic.CyclesDisturbance.ToString());
            int StartCyclesIndex = SearchIndex(cbxStartCycles, _logic.CyclesStart.ToString());
            int EndCyclesIndex = SearchIndex(cbxEndCycles, _logic.CyclesEnd.ToString());
            int WaveCyclesIndex = SearchIndex(cbxWaveCycles, _logic.Cycles.ToString());
            int VoltageTypeIndex = _logic.IsLineVoltage ? 1 : 0;

            cbxWaveSamples.SelectedIndex = SampleIndex != -1 ? SampleIndex : 0;
            cbxDistCycles.SelectedIndex = DistCyclesIndex != -1 ? DistCyclesIndex : 0;
            cbxStartCycles.SelectedIndex = StartCyclesIndex != -1 ? StartCyclesIndex : 0;
            cbxEndCycles.SelectedIndex = EndCyclesIndex != -1 ? EndCyclesIndex : 0;
            cbxWaveCycles.SelectedIndex = WaveCyclesIndex != -1 ? WaveCyclesIndex : 0;
            cbxVoltageType.SelectedIndex = VoltageTypeIndex != -1 ? VoltageTypeIndex : 0;

            // This second pass narrows the quantity-level enabling to each phase, always checking
            // the neutral phase IDs.
            if (_logic.ExistsQuantity(tagquantitymeasured.ID_QM_VOLTAGE))
            {
                btnWaveVa.IsEnabled = _logic.ExistsPhase(tagphase.ID_PHASE_AN);
                btnWaveVb.IsEnabled = _logic.ExistsPhase(tagphase.ID_PHASE_BN);
                btnWaveVc.IsEnabled = _logic.ExistsPhase(tagphase.ID_PHASE_CN);
            }

            if (_logic.ExistsQuantity(tagquantitymeasured.ID_QM_CURRENT))
            {
                btnWaveIa.IsEnabled = _logic.ExistsPhase(tagphase.ID_PHASE_AN);
                btnWaveIb.IsEnabled = _logic.ExistsPhase(tagphase.ID_PHASE_BN);
                btnWaveIc.IsEnabled = _logic.ExistsPhase(tagphase.ID_PHASE_CN);
            }

            // The sender passed to UpdateControls is an array holding the play button, the repeat
            // button and the timer combo box, not this view.
            UpdateControls(new object[] { btnWaveReplayPlay, btnWaveReplayRepeat, cbxTimer }, new EventArgs());

            RedrawWaveReplays();
        }

        /// <summary>
        /// Scans the items in order and compares each item's Tag string to FindStr. Every item must
        /// be a ComboBoxItem, or the foreach cast throws. Returns -1 when nothing matches.
        /// </summary>
        internal int SearchIndex(ComboBox ComboBox, string FindStr)
        {
            int i = 0;

            foreach (System.Windows.Controls.ComboBoxItem item in ComboBox.Items)
            {
                if ((string)item.Tag == FindStr)
                {
                    return i;
                }

                ++i;
            }

            return -1;
        }

        /// <summary>
        /// Copies the control state into the WaveReplay settings. IsChecked.Value throws if a
        /// toggle is in the null state, short.Parse throws on non-numeric sample text, and a combo
        /// box with no selection is stored as -1.
        /// </summary>
        internal void WaveReplaySave()
        {
            WaveReplay.Default.Va = btnWaveVa.IsChecked.Value;
            WaveReplay.Default.Vb = btnWaveVb.IsChecked.Value;
            WaveReplay.Default.Vc = btnWaveVc.IsChecked.Value;
            WaveReplay.Default.Ia = btnWaveIa.IsChecked.Value;
            WaveReplay.Default.Ib = btnWaveIb.IsChecked.Value;
            WaveReplay.Default.Ic = btnWaveIc.IsChecked.Value;
            WaveReplay.Default.Samples = short.Parse(cbxWaveSamples.Text);
            WaveReplay.Default.PlayBack = cbxTimer.SelectedIndex;
            WaveReplay.Default.CyclesStart = cbxStartCycles.SelectedIndex;
            WaveReplay.Default.CyclesEnd = cbxEndCycles.SelectedIndex;
            WaveReplay.Default.CyclesDist = cbxDistCycles.SelectedIndex;
            WaveReplay.Default.VoltageType = cbxVoltageType.SelectedIndex;
            WaveReplay.Default.WaveCycles = cbxWaveCycles.SelectedIndex;
        }

        #endregion

        #region Dicion√°rios

        /// <summary>
        /// Maps a quantity letter to its quantity. Both 'V' and 'U' mean voltage.
        /// </summary>
        public static Dictionary<char, tagquantitymeasured> DicQuantity = new Dictionary<char, tagquantitymeasured>()
        {
            { 'V', tagquantitymeasured.ID_QM_VOLTAGE },
            { 'U', tagquantitymeasured.ID_QM_VOLTAGE },
            { 'I', tagquantitymeasured.ID_QM_CURRENT }
        };

        /// <summary>
        /// Maps localized phase-to-neutral labels to phases. Voltage and current labels share the
        /// same phase IDs, so the quantity has to be found separately. The localized keys must all
        /// differ, or the static initializer throws.
        /// </summary>
        public static Dictionary<string, tagphase> DicPhase = new Dictionary<string, tagphase>()
        {
            { Utils.StringLocalizavel("REPORT_Van"), tagphase.ID_PHASE_AN },
            { Utils.StringLocalizavel("REPORT_Vbn"), tagphase.ID_PHASE_BN },
            { Utils.StringLocalizavel("REPORT_Vcn"), tagphase.ID_PHASE_CN },
            { Utils.StringLocalizavel("CHART_Ian"), tagphase.ID_PHASE_AN },
            { Utils.StringLocalizavel("CHART_Ibn"), tagphase.ID_PHASE_BN },
            { Utils.StringLocalizavel("CHART_Icn"), tagphase.ID_PHASE_CN }
        };
        /// <summary>
        /// Does the same for line-to-line voltage labels, while the current labels still map to
        /// neutral phases.
        /// </summary>
        public static Dictionary<string, tagphase> DicLine = new Dictionary<string, tagphase>()
        {
            { Utils.StringLocalizavel("CHART_Uab"), tagphase.ID_PHASE_AB },
            { Utils.StringLocalizavel("CHART_Ubc"), tagphase.ID_PHASE_BC },
            { Utils.StringLocalizavel("CHART_Uca"), tagphase.ID_PHASE_CA },
            { Utils.StringLocalizavel("CHART_Ian"), tagphase.ID_PHASE_AN },
            { Utils.StringLocalizavel("CHART_Ibn"), tagphase.ID_PHASE_BN },
            { Utils.StringLocalizavel("CHART_Icn"), tagphase.ID_PHASE_CN }
        };
        #endregion
    }
}
