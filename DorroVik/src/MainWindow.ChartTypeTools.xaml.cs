/*
 * Ribbon event handlers on the main window that act on whichever document is active in the docking
 * host, found each time through _avalonHandler.GetActiveDocument().Content and a type test. The
 * consumption toggles drive a PFChartView. The time-of-use handlers load, save, edit and show rate
 * configurations on a PDEChartView through its _logic.CurrentTimeOfUseConfiguration. The
 * wave-replay handlers drive a Composer and its view: cycle ranges, sample count, voltage type,
 * disturbance stepping and playback. The histogram properties mirror the active
 * HistogramChartView's settings for ribbon bindings through PropertyChanged, and the histogram
 * handlers push those values back into the chart.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.ConstrainedExecution;
using System.Security.Policy;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Interop;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using System.Xml.Serialization;
using Fluent;
using OxyPlot;
using OxyPlot.Annotations;
using OxyPlot.Axes;
using OxyPlot.Series;
using DorroVik.Controls;
using DorroVik.DataView;
using DorroVik.DataView.Charts;
using DorroVik.DataView.Tables;
using DorroVik.Eventos;
using DorroVik.Properties;
using DorroVik.StatusServices;
using DorroVik.TimeOfUse;
using DorroVik.TimeOfUse.Serialization;
using DorroVik.tools;
using DorroVik.tools.dataview;
using DorroVik.tools.dataview.charts;
using DorroVik.tools.dataview.charts.wave_replay;
using static DorroVik.DataView.AvalonUI;
using MenuItem = Fluent.MenuItem;
using ToggleButton = Fluent.ToggleButton;
using static DorroVik.DataView.Charts.WaveReplayView;
namespace DorroVik
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>

    public partial class MainWindow : RibbonWindow, INotifyPropertyChanged
    {

        

        /// <summary>
        /// Turns the consumption display on for the active PFChartView. The flag is set before
        /// ShowModeRange and RefreshChart so that both read the new value, and UpdateUI then brings
        /// the view's controls in line with it. Other document types are ignored.
        /// </summary>
        private void btnShowConsumption_Checked(Object sender, RoutedEventArgs e)
        {
            WriteActivity("Show Consumption checked");

            if (this._avalonHandler.GetActiveDocument().Content is PFChartView c)
            {
                c.ShowConsumption = true;
                c.ShowModeRange();
                c.RefreshChart();
                c.UpdateUI();
            }
        }

        /// <summary>
        /// Mirror of the Checked handler. It clears ShowConsumption and then runs the same
        /// sequence: mode range, chart refresh and UI update.
        /// </summary>
        private void btnShowConsumption_Unchecked(Object sender, RoutedEventArgs e)
        {
            WriteActivity("Show Consumption unchecked");

            if (this._avalonHandler.GetActiveDocument().Content is PFChartView c)
            {
                c.ShowConsumption = false;
                c.ShowModeRange();
                c.RefreshChart();
                c.UpdateUI();
            }            
        }

        /// <summary>
        /// Shows or hides the time-of-use bands on the active PDEChartView from the toggle's state.
        /// A null IsChecked reads as false through GetValueOrDefault. RefreshPlot(true) is needed
        /// because HiddenTimeOfUse alone does not redraw.
        /// </summary>
        private void btnMostrarOcultarFaixasDeUso_Click(object sender, RoutedEventArgs e)
        {
            if (this._avalonHandler.GetActiveDocument().Content is PDEChartView c)
            {
                c.HiddenTimeOfUse((sender as ToggleButton).IsChecked.GetValueOrDefault());
                c.RefreshPlot(true);
            }
        }
        /// <summary>
        /// Applies a saved time-of-use profile chosen from a menu. The clicked MenuItem's
        /// DataContext must be a ConfigurationProfile, and its FileName is the XML that gets
        /// loaded.
        /// </summary>
        private void btnOpenTimeofUseProfileChart_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (this._avalonHandler.GetActiveDocument().Content is PDEChartView c)
                {
                    TimeOfUseSave timeofuse = TimeOfUseSave.LoadFromFile(((e.OriginalSource as MenuItem).DataContext as ConfigurationProfile).FileName);
                    c._logic.CurrentTimeOfUseConfiguration = timeofuse;
                    // Reapplies the current show/hide toggle state, so that a newly loaded
                    // configuration respects it before the plot is redrawn.
                    c.HiddenTimeOfUse(btnMostrarOcultarFaixasDeUso.IsChecked.Value);
                    c.RefreshPlot(true);
                }
            }
            catch (Exception err)
            {
                var errorCode = ErrorStatus.GetErrorCode(ErrorCodes.Modules.Parameterization, ErrorCodes.Operations.LoadFromXML, ErrorCodes.Error.ParseError, ErrorStatus.ErrorSeverity.Expected);
                WriteError("ERRO_ErroDeXML", "ERRO_ErroDeXML", ErrorStatus.ErrorSeverity.Expected, errorCode, err);
            }
        }

        /// <summary>
        /// Imports a time-of-use configuration from an XML file the user picks. A cancelled or
        /// closed dialog gives a null or false Execute, and nothing changes.
        /// </summary>
        private void btnCarregarXMLFaixasUso_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (this._avalonHandler.GetActiveDocument().Content is PDEChartView c)
                {
                    PowerOpenDialog powerOpenDialog = new PowerOpenDialog(PowerOpenDialog.TipoArquivo.XML, Utils.StringLocalizavel("HOROSAZONAL_ImportarTOU"), false);

                    if (powerOpenDialog.Execute.GetValueOrDefault())
                    {
                        var tou = DorroVik.TimeOfUse.Serialization.TimeOfUseSave.LoadFromFile(powerOpenDialog.FileName);
                        c._logic.CurrentTimeOfUseConfiguration = tou;
                        c.HiddenTimeOfUse(btnMostrarOcultarFaixasDeUso.IsChecked.Value);
                        c.RefreshPlot(true);
                    }
                }
            }
            catch (Exception err)
            {
                var errorCode = ErrorStatus.GetErrorCode(ErrorCodes.Modules.TimeOfUse, ErrorCodes.Operations.Deserialize, ErrorCodes.Error.ParseError, ErrorStatus.ErrorSeverity.Expected);
                WriteError("MENSAGEM_ErrorLoad", "ERROR_Load", ErrorStatus.ErrorSeverity.Expected, errorCode, err);
            }
        }
        /// <summary>
        /// Exports the active chart's time-of-use configuration to an XML file the user picks. When
        /// no configuration has been set, the user gets a warning and no dialog opens.
        /// </summary>
        private void btnSalvarXMLFaixasUso_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (this._avalonHandler.GetActiveDocument().Content is PDEChartView c)
                {
                    if (c._logic.CurrentTimeOfUseConfiguration != null)
                    {
                        PowerSaveDialog powerSaveDialog = new PowerSaveDialog(PowerSaveDialog.TipoArquivo.XML, Utils.StringLocalizavel("HOROSAZONAL_ExportarTOU"), null, null);

                        if (powerSaveDialog.Execute.GetValueOrDefault())
                        {
                            TimeOfUseSave tou = new DorroVik.TimeOfUse.Serialization.TimeOfUseSave(c._logic.CurrentTimeOfUseConfiguration.Rates, c._logic.CurrentTimeOfUseConfiguration.DayDefinitions);
                            tou = c._logic.CurrentTimeOfUseConfiguration; 
                            tou.Save(powerSaveDialog.FileName);
                        }
                    }
                    else
                        WriteWarning("HOROSAZONAL_configurationNotSet", null, null);
                }
            }
            catch (Exception err)
            {
                WriteWarning("Error_SavingFile", null, err);
            }
        }

        /// <summary>
        /// Opens the modal rate editor for the active PDEChartView. A missing configuration is
        /// first replaced by one with empty rate and day-definition collections, so the editor
        /// always receives an object.
        /// </summary>
        private void btnEditarFaixasUso_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (this._avalonHandler.GetActiveDocument().Content is PDEChartView c)
                {
                    if (c._logic.CurrentTimeOfUseConfiguration == null)
                        c._logic.CurrentTimeOfUseConfiguration = new TimeOfUseSave(new ObservableCollection<TimeOfUse.Rate>(), new ObservableCollection<TimeOfUse.DayDefinition>());

                    // Owner is set before ShowDialog so that the editor stays on top of and
                    // centred over the main window while it blocks.
                    EditTimeOfUseRates editTimeOfUseRates = new EditTimeOfUseRates(c._logic.CurrentTimeOfUseConfiguration, -1);
                    editTimeOfUseRates.Owner = this;
                    editTimeOfUseRates.ShowDialog();

                    // After the editor closes, its TimeOfUseInformation replaces the chart's
                    // configuration, whatever way the dialog was dismissed. The bands are then
                    // re-shown or hidden and redrawn.
                    c._logic.CurrentTimeOfUseConfiguration = editTimeOfUseRates.TimeOfUseInformation;
                    c.HiddenTimeOfUse(btnMostrarOcultarFaixasDeUso.IsChecked.Value);
                    c.RefreshPlot(true);
                }
            }
            catch
            {

            }
        }

        /// <summary>
        /// Lets the active Composer's view save its wave-replay state, then persists
        /// WaveReplay.Default so that the saved values outlive the session.
        /// </summary>
        private void btnSaveWaveReplay_Click(object sender, RoutedEventArgs e)
        {
            if (!(_avalonHandler.GetActiveDocument().Content is Composer c))
                return;

            c.view.WaveReplaySave();
            WaveReplay.Default.Save();
        }



        /// <summary>
        /// Steps to the previous disturbance. SetActualDisturbances moves the selection in the
        /// negative direction, and MarkSelectedItem reflects it in the composer. The view is
        /// flagged as showing a disturbance before AssembleDisturbance builds it. The redraw,
        /// auto-fit and button update must come after assembly so that they work on the new data.
        /// </summary>
        private void btnBackDist_Click(object sender, RoutedEventArgs e)
        {
            if (!(_avalonHandler.GetActiveDocument().Content is Composer c))
                return;

            c.view._logic.SetActualDisturbances(Direction.Negative);
            
            c.MarkSelectedItem();
            c.view.IsDisturbance = true;
            c.view._logic.AssembleDisturbance();
            c.view.RedrawWaveReplays();
            c.view.AutoFit();
            c.view.ModifyButtons();
        }

        /// <summary>
        /// Same sequence as the backward handler but stepping in the positive direction, so the two
        /// handlers must stay in step if either changes.
        /// </summary>
        private void btnFrontDist_Click(object sender, RoutedEventArgs e)
        {
            if (!(_avalonHandler.GetActiveDocument().Content is Composer c))
                return;

            c.view._logic.SetActualDisturbances(Direction.Positive);
            
            c.MarkSelectedItem();
            c.view.IsDisturbance = true;
            c.view._logic.AssembleDisturbance();
            c.view.RedrawWaveReplays();
            c.view.AutoFit();
            c.view.ModifyButtons();
        }

        /// <summary>
        /// Starts playback. The selected timer item's Tag is parsed as an integer number of
        /// milliseconds for the step interval; a Tag of "500" gives TimeSpan(0,0,0,0,500), half a
        /// second. A Tag that is not an integer string throws FormatException.
        /// </summary>
        private void btnWaveReplayPlay_Checked(object sender, RoutedEventArgs e)
        {
            if (!(_avalonHandler.GetActiveDocument().Content is Composer c))
                return;

            c.Play(new TimeSpan(0, 0, 0, 0, int.Parse((string)(cbxTimer.SelectedItem as ComboBoxItem).Tag)));
            // After Play, the button's IsChecked is bound one-way to the composer's Playing
            // property. When playback stops by itself, the button unchecks and the Unchecked
            // handler runs.
            BindingOperations.SetBinding(btnWaveReplayPlay, System.Windows.Controls.Primitives.ToggleButton.IsCheckedProperty, new Binding()
            {
                Source = c,
                Path = new PropertyPath("Playing"),
                Mode = BindingMode.OneWay,
                UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged,
                Converter = Utils.cvtBooleanEnabled
            });
        }

        /// <summary>
        /// Stops playback. Unlike the other handlers, it first tests for an active document,
        /// because unchecking can also come from the Playing binding or from the UI.
        /// </summary>
        private void btnWaveReplayPlay_Unchecked(object sender, RoutedEventArgs e)
        {
            if (_avalonHandler.GetActiveDocument() != null)
            {
                if (!(_avalonHandler.GetActiveDocument().Content is Composer c))
                    return;

                c.Stop();
            }
        }

        /// <summary>
        /// Flips the composer's repeat mode. The button's own state is not read, so the two only
        /// agree if they start out in agreement.
        /// </summary>
        private void btnWaveReplayRepeat_Click(object sender, RoutedEventArgs e)
        {
            if (!(_avalonHandler.GetActiveDocument().Content is Composer c))
                return;

            c.Repeat = !c.Repeat;
        }

        /// <summary>
        /// Adds a waveform series when a wave toggle is checked. The toggle's Header text is the
        /// lookup key: it selects the channel in DicLine for line voltages or in DicPhase for phase
        /// voltages. Its first character selects the quantity in DicQuantity.
        /// </summary>
        private void NewWaves_Checked(object sender, RoutedEventArgs e)
        {
            Composer c = _avalonHandler.GetActiveDocument().Content as Composer;
            string Wave = (string)(sender as ToggleButton).Header;

            if (c == null)
                return;

            if (c.view._logic.IsLineVoltage)
            {
                // When either key is missing, the toggle is disabled and unchecked, so the user
                // cannot select a wave that has no channel. Unchecking raises NewWaves_Unchecked,
                // which returns early because no selected view has that name yet.
                if (DicLine.ContainsKey(Wave) && DicQuantity.ContainsKey(Wave.First()))
                {
                    c.view.CreateWaveReplayChart(new TagView(DicLine[Wave], DicQuantity[Wave.First()])
                    {
                        Name = Wave
                    });
                }
                else
                {
                    (sender as ToggleButton).IsEnabled = false;
                    (sender as ToggleButton).IsChecked = false;
                }
            }
            else
            {
                // Phase-voltage branch. It uses the same key rules as the line branch but looks
                // the channel up in DicPhase.
                if (DicPhase.ContainsKey(Wave) && DicQuantity.ContainsKey(Wave.First()))
                {
                    c.view.CreateWaveReplayChart(new TagView(DicPhase[Wave], DicQuantity[Wave.First()])
                    {
                        Name = Wave
                    });
                }
                else
                {
                    (sender as ToggleButton).IsChecked = false;
                    (sender as ToggleButton).IsEnabled = false;
                }
            }
        }
        /// <summary>
        /// Removes a waveform series when its toggle is unchecked. The TagView is rebuilt from the
        /// same dictionaries, keyed by the Header and its first character.
        /// </summary>
        private void NewWaves_Unchecked(object sender, RoutedEventArgs e)
        {
            Composer c = _avalonHandler.GetActiveDocument().Content as Composer;
            string Wave = (string)(sender as ToggleButton).Header;

            if (c == null)
                return;

            if (c.view._logic.IsLineVoltage)
            {
                // The name check guards the dictionary lookups below, which would throw
                // KeyNotFoundException for a header that was never added as a series.
                if (!c.view.SelectedViews.Exists(x => x.Name == Wave))
                    return;

                c.view.RemoveSeries(new TagView(DicLine[Wave], DicQuantity[Wave.First()])
                {
                    Name = Wave
                });
            }
            else
            {
                if (!c.view.SelectedViews.Exists(x => x.Name == Wave))
                    return;
                c.view.RemoveSeries(new TagView(DicPhase[Wave], DicQuantity[Wave.First()])
                {
                    Name = Wave
                });
            }
        }

        /// <summary>
        /// Sets the starting cycle count from the selected item's integer Tag, with 0 when nothing
        /// is selected, and then redraws the replay.
        /// </summary>
        private void cbxStartCycles_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (!(_avalonHandler.GetActiveDocument().Content is Composer c))
                return;

            c.view._logic.CyclesStart = cbxStartCycles.SelectedIndex == -1 ? 0 : int.Parse((string)(cbxStartCycles.SelectedItem as ComboBoxItem).Tag);
            c.view.RedrawWaveReplays();
        }

        /// <summary>
        /// Same pattern for the ending cycle count: no selection gives 0, otherwise the integer Tag
        /// is used, followed by a redraw.
        /// </summary>
        private void cbxEndCycles_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (!(_avalonHandler.GetActiveDocument().Content is Composer c))
                return;

            c.view._logic.CyclesEnd = cbxEndCycles.SelectedIndex == -1 ? 0 : int.Parse((string)(cbxEndCycles.SelectedItem as ComboBoxItem).Tag);
            c.view.RedrawWaveReplays();
        }

        /// <summary>
        /// Same pattern for the number of cycles shown around a disturbance.
        /// </summary>
        private void cbxDistCycles_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (!(_avalonHandler.GetActiveDocument().Content is Composer c))
                return;

            c.view._logic.CyclesDisturbance = cbxDistCycles.SelectedIndex == -1 ? 0 : int.Parse((string)(cbxDistCycles.SelectedItem as ComboBoxItem).Tag);
            c.view.RedrawWaveReplays();
        }

        /// <summary>
        /// Switches between line-to-line and phase-to-neutral voltages. The selected item's Tag is
        /// parsed as a bool; bool.Parse accepts "True" or "False" in any case. No selection means
        /// phase voltages.
        /// </summary>
        private void cbxVoltageType_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (!(_avalonHandler.GetActiveDocument().Content is Composer c))
                return;

            c.view._logic.IsLineVoltage = cbxVoltageType.SelectedIndex == -1 ? false : bool.Parse((string)(cbxVoltageType.SelectedItem as ComboBoxItem).Tag);

            // Relabels the three wave toggles for line voltages with matching 16-pixel icons,
            // loaded from relative image paths. Because the NewWaves handlers use Header as a
            // dictionary key, these localized headers must match the keys in DicLine.
            if (c.view._logic.IsLineVoltage)
            {
                BitmapImage VaLineImg = new BitmapImage(new Uri(@"img\WaveForm\32_Uab.png", UriKind.Relative));
                Image VaLineImage = new Image()
                {
                    Source = VaLineImg,
                    Height = 16,
                    Width = 16
                };
                BitmapImage VbLineImg = new BitmapImage(new Uri(@"img\WaveForm\32_Ubc.png", UriKind.Relative));
                Image VbLineImage = new Image()
                {
                    Source = VbLineImg,
                    Height = 16,
                    Width = 16
                };
                BitmapImage VcLineImg = new BitmapImage(new Uri(@"img\WaveForm\32_Uca.png", UriKind.Relative));
                Image VcLineImage = new Image()
                {
                    Source = VcLineImg,
                    Height = 16,
                    Width = 16
                };

                btnWaveVa.Header = Utils.StringLocalizavel("CHART_Uab");
                btnWaveVa.Icon = VaLineImage;

                btnWaveVb.Header = Utils.StringLocalizavel("CHART_Ubc");
                btnWaveVb.Icon = VbLineImage;

                btnWaveVc.Header = Utils.StringLocalizavel("CHART_Uca");
                btnWaveVc.Icon = VcLineImage;
            }
            else
            {
                // Phase branch. These localized headers must match the keys in DicPhase, and their
                // first characters must match keys in DicQuantity.
                BitmapImage VaImg = new BitmapImage(new Uri(@"img\WaveForm\32_Van.png", UriKind.Relative));
                Image VaImage = new Image()
                {
                    Source = VaImg,
                    Height = 16,
                    Width = 16
                };
                BitmapImage VbImg = new BitmapImage(new Uri(@"img\WaveForm\32_Vbn.png", UriKind.Relative));
                Image VbImage = new Image()
                {
                    Source = VbImg,
                    Height = 16,
                    Width = 16
                };
                BitmapImage VcImg = new BitmapImage(new Uri(@"img\WaveForm\32_Vcn.png", UriKind.Relative));
                Image VcImage = new Image()
                {
                    Source = VcImg,
                    Height = 16,
                    Width = 16
                };
                btnWaveVa.Header = Utils.StringLocalizavel("REPORT_Van");
                btnWaveVa.Icon = VaImage;

                btnWaveVb.Header = Utils.StringLocalizavel("REPORT_Vbn");
                btnWaveVb.Icon = VbImage;

                btnWaveVc.Header = Utils.StringLocalizavel("REPORT_Vcn");
                btnWaveVc.Icon = VcImage;
            }

            // ChangeQuantity runs before the redraw so that the replay is drawn with the newly
            // chosen voltage type.
            c.view.ChangeQuantity();
            c.view.RedrawWaveReplays();
        }

        /// <summary>
        /// Sets the number of cycles displayed, with 0 when nothing is selected, then redraws.
        /// SetAxisLimits comes last so that the axes fit the new cycle span.
        /// </summary>
        private void cbxWaveCycles_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (!(_avalonHandler.GetActiveDocument().Content is Composer c))
                return;

            c.view._logic.Cycles = cbxWaveCycles.SelectedIndex == -1 ? 0 : int.Parse((string)(cbxWaveCycles.SelectedItem as ComboBoxItem).Tag);
            c.view.RedrawWaveReplays();
            c.view.SetAxisLimits();
        }

        /// <summary>
        /// Changes the samples per cycle. Unlike the cycle combos, it returns early when nothing is
        /// selected instead of falling back to 0. The variable holds the parsed Tag value.
        /// </summary>
        private void cbxWaveSamples_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (!(_avalonHandler.GetActiveDocument().Content is Composer c) || cbxWaveSamples.SelectedIndex == -1)
                return;

            int Teste = int.Parse((string)(cbxWaveSamples.SelectedItem as ComboBoxItem).Tag);
            c.view.ChangeWaveReplaySamples(Teste);
            c.view.RedrawWaveReplays();
            c.view.AutoFit();
        }



        #region Histograma

        /// <summary>
        /// Bindable step of the histogram horizontal axis. Each setter in this region stores the
        /// value and raises PropertyChanged, even when the value is unchanged. The name passed must
        /// match the property name for bindings to update.
        /// </summary>
        [Obfuscation(Feature = "renaming")]
        public double HistogramChartRangeStep
        {
            get { return _histogramChartRangeStep; }
            set
            {
                _histogramChartRangeStep = value;
                OnPropertyChanged("HistogramChartRangeStep");
            }
        }

        /// <summary>
        /// Bindable total range of the histogram horizontal axis. It is applied to the chart
        /// together with the step.
        /// </summary>
        [Obfuscation(Feature = "renaming")]
        public double HistogramChartRange
        {
            get { return _histogramChartRange; }
            set
            {
                _histogramChartRange = value;
                OnPropertyChanged("HistogramChartRange");
            }
        }

        /// <summary>
        /// The nominal value and the region bounds below are kept as strings and passed unchanged
        /// to ApplyNewRegions, which does the interpreting.
        /// </summary>
        [Obfuscation(Feature = "renaming")]
        public string HistogramNominalValue
        {
            get { return _histogramNominalValue; }
            set
            {
                _histogramNominalValue = value;
                OnPropertyChanged("HistogramNominalValue");
            }
        }

        [Obfuscation(Feature = "renaming")]
        public string HistogramAdequateMinimum
        {
            get { return _histogramAdequateMinimum; }
            set
            {
                _histogramAdequateMinimum = value;
                OnPropertyChanged("HistogramAdequateMinimum");
            }
        }

        [Obfuscation(Feature = "renaming")]
        public string HistogramAdequateMaximum
        {
            get { return _histogramAdequateMaximum; }
            set
            {
                _histogramAdequateMaximum = value;
                OnPropertyChanged("HistogramAdequateMaximum");
            }
        }

        [Obfuscation(Feature = "renaming")]
        public string HistogramPrecariousMinimum
        {
            get { return _histogramPrecariousMinimum; }
            set
            {
                _histogramPrecariousMinimum = value;
                OnPropertyChanged("HistogramPrecariousMinimum");
            }
        }

        [Obfuscation(Feature = "renaming")]
        public string HistogramPrecariousMaximum
        {
            get { return _histogramPrecariousMaximum; }
            set
            {
                _histogramPrecariousMaximum = value;
                OnPropertyChanged("HistogramPrecariousMaximum");
            }
        }

        /// <summary>
        /// Whether the adequate and precarious regions are drawn. Both the apply handlers and the
        /// region toggles use it.
        /// </summary>
        [Obfuscation(Feature = "renaming")]
        public bool AreHistogramRegionsShown
        {
            get { return _areHistogramRegionsShown; }
            set
            {
                _areHistogramRegionsShown = value;
                OnPropertyChanged("AreHistogramRegionsShown");
            }
        }

        /// <summary>
        /// Copies the state of the active histogram chart into the window's bindable properties and
        /// the grid toggle, so the ribbon shows that chart's settings. The view passed in is
        /// expected to be a HistogramChartView.
        /// </summary>
        private void UpdateHistogramChartUI(ChartView v)
        {
            var c = v as HistogramChartView;
            btnHabilitarGrid.IsChecked = c.IsGridVisible;
            HistogramChartRange = c.ChartRange;
            HistogramChartRangeStep = c.ChartRangeStep;
            HistogramNominalValue = c.HistogramNominalValue;
            HistogramAdequateMinimum = c.HistogramAdequateMinimum;
            HistogramAdequateMaximum = c.HistogramAdequateMaximum;
            HistogramPrecariousMinimum = c.HistogramPrecariousMinimum;
            HistogramPrecariousMaximum = c.HistogramPrecariousMaximum;
            AreHistogramRegionsShown = c.AreHistogramRegionsShown;

        }

        /// <summary>
        /// The clicked menu item's Tag carries the HistogramHorizontalAxis choice. It is recorded
        /// as an int in the application settings as the axis preference and then applied to the
        /// active histogram.
        /// </summary>
        private void DropDownButton_Checked(object sender, RoutedEventArgs e)
        {
            HistogramHorizontalAxis newHorizontalAxis = (HistogramHorizontalAxis)(e.OriginalSource as MenuItem).Tag;

            HistogramChartView activeChart = this._avalonHandler.GetActiveDocument().Content as HistogramChartView;

            Settings.Default.HistogramAxisPreference = (int)newHorizontalAxis;
            activeChart.ChangeHorizontalAxis(newHorizontalAxis);
        }

        /// <summary>
        /// Applies the edited range and step to the active histogram's X axis, then reapplies
        /// region visibility so the regions follow the new limits.
        /// </summary>
        private void btnApplyLimits_Click_1(object sender, RoutedEventArgs e)
        {
            HistogramChartView activeChart = this._avalonHandler.GetActiveDocument().Content as HistogramChartView;

            activeChart.ApplyNewXAxisLimits(HistogramChartRange, HistogramChartRangeStep);
            activeChart.ModifyRegionsVisibility(AreHistogramRegionsShown);
        }

        /// <summary>
        /// Applies the edited nominal value and region bounds. The first axis's title is then moved
        /// off by half the longest category length times the axis font size, so the title clears
        /// the labels; a length of 10 with a 12-point font gives a distance of 60.
        /// </summary>
        private void btnApplyNewRegionsHistogram_Click(object sender, RoutedEventArgs e)
        {
            HistogramChartView activeChart = this._avalonHandler.GetActiveDocument().Content as HistogramChartView;
            activeChart.ApplyNewRegions(HistogramNominalValue, HistogramAdequateMinimum, HistogramAdequateMaximum, HistogramPrecariousMinimum, HistogramPrecariousMaximum, AreHistogramRegionsShown);
            activeChart.plot.Axes[0].AxisTitleDistance = activeChart.biggestcategorylength / 2 * activeChart.plot.Axes[0].FontSize;
        }

        /// <summary>
        /// Shows the regions on the active histogram chart.
        /// </summary>
        private void btnShowRegions_Checked(object sender, RoutedEventArgs e)
        {
            (this._avalonHandler.GetActiveDocument().Content as HistogramChartView).ModifyRegionsVisibility(true);
        }

        /// <summary>
        /// Hides the regions on the active histogram chart.
        /// </summary>
        private void btnShowRegions_Unchecked(object sender, RoutedEventArgs e)
        {
            (this._avalonHandler.GetActiveDocument().Content as HistogramChartView).ModifyRegionsVisibility(false);
        }

        /// <summary>
        /// Keeps HistogramChartRangeStep inside the slider's bounds whenever those bounds move. For
        /// example, with a step of 0.5 and a new minimum of 1, the step becomes 1. A step above a
        /// lowered maximum is pulled down to that maximum.
        /// </summary>
        private void sliderHistChartStep_Loaded(object sender, RoutedEventArgs e)
        {
            var slider = sender as Slider;
            DependencyPropertyDescriptor dpd = DependencyPropertyDescriptor.FromProperty(Slider.MinimumProperty, typeof(Slider));
            if (dpd != null)
            {
                dpd.AddValueChanged(slider, (a, b) =>
                {
                    if (HistogramChartRangeStep < slider.Minimum)
                    {
                        HistogramChartRangeStep = slider.Minimum;
                    }
                });
            } DependencyPropertyDescriptor dpdb = DependencyPropertyDescriptor.FromProperty(Slider.MaximumProperty, typeof(Slider));
            if (dpdb != null)
            {
                dpdb.AddValueChanged(slider, (a, b) =>
                {
                    if (HistogramChartRangeStep > slider.Maximum)
                    {
                        HistogramChartRangeStep = slider.Maximum;
                    }
                });
            }
        }


        /// <summary>
        /// Applies the colour chosen in a gallery. The sender's Tag must hold a ColoredElement, and
        /// that element applies the colour itself. Any exception is logged as a chart manipulation
        /// error and unchecks the grid toggle.
        /// </summary>
        private void ColorGallery_SelectedColorChanged(object sender, RoutedEventArgs e)
        {
            WriteActivity("Mudança de cor");
            try
            {
                ((IComposedChartView)_avalonHandler.GetActiveDocument().Content).AsChartView();
                var v = (sender as FrameworkElement).Tag as ColoredElement;

                v.ApplyColorToElement();
            }
            catch (Exception err)
            {
                var errorCode = ErrorStatus.GetErrorCode(ErrorCodes.Modules.Charts, ErrorCodes.Operations.GraphicManipulation, ErrorCodes.Error.InvalidOperation, ErrorStatus.ErrorSeverity.Expected);
                WriteError("ERROR_SetGrid", "ERROR_SetGrid", ErrorStatus.ErrorSeverity.Expected, errorCode, err);
                btnHabilitarGrid.IsChecked = false;
            }

        }
        #endregion
    }
}
