/*
 * Wires the main window's chart ribbon to the charts shown in the docking area. A chart starts in
 * btnCreateChart_Click, which opens a file chosen by the user and passes it to OpenChart. LoadView
 * builds the views, hooks them to the ribbon controls of their chart type and registers them with
 * _avalonHandler. CreateChart then runs for each view at background priority and attaches the
 * Loaded, Closed, Selected and Deselected handlers, which keep the info grid, the ribbon groups
 * and the tabs in step with the active chart. Ribbon button handlers act on whichever document is
 * active at the time of the click.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using Microsoft.Win32;
using Fluent;
using DorroVik.Data;
using DorroVik.DataView.Charts;
using DorroVik.StatusServices;
using DorroVik.tools.dataview.charts.dialogs;
using Xceed.Wpf.Toolkit;
using DorroVik.DataView;
using Microsoft.Win32;
using Controls = System.Windows.Controls;
using System.IO;

namespace DorroVik
{
    public partial class MainWindow
    {
        #region Ribbon Handling
        /// <summary>
        /// Shows or hides ribbon groups for the given chart type. Only group boxes whose Tag is a
        /// ValidChartTypes list are touched. With disabled false, a LineChart view makes groups
        /// listing LineChart visible and collapses the rest; with disabled true (used on deselect)
        /// the result is inverted.
        /// </summary>
        private void EnableRibbonButtons(ChartView view, bool disabled = false)
        {
            // Visibility for matching controls; the Inv value is the opposite and goes to controls
            // that don't match.
            Visibility toggleComponentVisibility = (disabled) ? Visibility.Collapsed : Visibility.Visible;
            Visibility toggleComponentVisibilityInv = (disabled) ? Visibility.Visible : Visibility.Collapsed;

            ChartType type = view.ChartType;

            foreach (RibbonTabItem item in mainRibbon.Tabs)
            {
                foreach (RibbonGroupBox groupBox in item.Groups)
                {
                    if (groupBox.Tag is ValidChartTypes)
                    {
                        ValidChartTypes v_types = groupBox.Tag as ValidChartTypes;
                        groupBox.Visibility = (v_types.Contains(type)) ? toggleComponentVisibility : toggleComponentVisibilityInv;
                    }
                }
            }
            // The colour group only makes sense when the unknown chart exposes a coloured element
            // collection; for other view types it keeps its current visibility.
            if (view is UnknownChartView)
            {
                groupChartColors.Visibility = ((view as UnknownChartView).GetView().RetrieveColoredElementCollection != null) ?
                    toggleComponentVisibility : toggleComponentVisibilityInv;
            }
            // The records-window combo is limited to the three chart types that use a sliding
            // register window.
            cbxRegistrosJanela.Visibility = (type == ChartType.LineChart || type == ChartType.PowerFactorChart || type == ChartType.PowerDemandEnergyChart) ?
                toggleComponentVisibility : toggleComponentVisibilityInv;
        }

        /// <summary>
        /// Zooms the active chart out by passing 0.9 to ZoomTo. Zoom-in below passes 1.1.
        /// </summary>
        private void btnMenosZoom_Click(object sender, RoutedEventArgs e)
        {
            WriteActivity("Menos Zoom Clicked");
            // The view is resolved outside the try, so only a failing ZoomTo is reported through
            // WriteError.
            ChartView view = (_avalonHandler.GetActiveDocument().Content as IComposedChartView).AsChartView();
            try
            {
                view.ZoomTo(0.9);
            }
            catch (Exception er)
            {
                ulong errorCode = ErrorStatus.GetErrorCode(ErrorCodes.Modules.Charts, ErrorCodes.Operations.GraphicManipulation, ErrorCodes.Error.InvalidOperation, ErrorStatus.ErrorSeverity.Expected);

                WriteError("ERROR_SetZoom", "ERROR_SetZoom", ErrorStatus.ErrorSeverity.Expected, errorCode, er);
            }
            return;
        }

        private void btnMaisZoom_Click(object sender, RoutedEventArgs e)
        {
            WriteActivity("Mais Zoom Clicked");
            ChartView view = (_avalonHandler.GetActiveDocument().Content as IComposedChartView).AsChartView();
            try
            {
                view.ZoomTo(1.1);
            }
            catch (Exception er)
            {
                ulong errorCode = ErrorStatus.GetErrorCode(ErrorCodes.Modules.Charts, ErrorCodes.Operations.GraphicManipulation, ErrorCodes.Error.InvalidOperation, ErrorStatus.ErrorSeverity.Expected);

                WriteError("ERROR_SetZoom", "ERROR_SetZoom", ErrorStatus.ErrorSeverity.Expected, errorCode, er);
            }
            return;
        }

        /// <summary>
        /// Toggles the grid from the view's current IsGridVisible state.
        /// </summary>
        private void btnHabilitarGrid_Click(object sender, RoutedEventArgs e)
        {
            WriteActivity("Habilitar Grid Clicked");
            try
            {
                ChartView view = (_avalonHandler.GetActiveDocument().Content as IComposedChartView).AsChartView();
                view.SetGrid(!view.IsGridVisible);
            }
            catch (Exception er)
            {
                {
                    ulong errorCode = ErrorStatus.GetErrorCode(ErrorCodes.Modules.Charts, ErrorCodes.Operations.GraphicManipulation, ErrorCodes.Error.InvalidOperation, ErrorStatus.ErrorSeverity.Expected);

                    WriteError("ERROR_SetGrid", "ERROR_SetGrid", ErrorStatus.ErrorSeverity.Expected, errorCode, er);
                }
                // On failure the toggle button is unchecked so it doesn't show a grid state that
                // wasn't applied.
                btnHabilitarGrid.IsChecked = false;
            }
            return;
        }

        /// <summary>
        /// Fits the active chart to its data. This handler has no try, so exceptions from AutoFit
        /// propagate to the caller.
        /// </summary>
        private void btnSizeToFit_Click(object sender, RoutedEventArgs e)
        {
            WriteActivity("AutoEscala Clicked");
            ChartView view = (_avalonHandler.GetActiveDocument().Content as IComposedChartView).AsChartView();

            //if it is a LineChart, RestartFilter first
            if (view is LineChartView)
            {
                (view as LineChartView).Restart_Filter();
            }
            view.AutoFit();
        }

        /// <summary>
        /// Applies the start and end dates from the ribbon date pickers as the time filter of the
        /// active line chart.
        /// </summary>
        private void btnAplicarFiltroGrafico_Click(object sender, RoutedEventArgs e)
        {
            WriteActivity("Filtro no Tempo Clicked");
            LineChartView view = (_avalonHandler.GetActiveDocument().Content as IComposedChartView).AsChartView() as LineChartView;
            DateTime newFilterInitial;
            // The picker values go through ToString and TryParse, so an unset picker fails to
            // parse and leads to the empty-filter error below.
            bool inicial = DateTime.TryParse(dtInicioFiltroGrafico.Value.ToString(), out newFilterInitial);
            DateTime newFilterFinal;
            bool final = DateTime.TryParse(dtFinalFiltroGrafico.Value.ToString(), out newFilterFinal);

            // Both parses have already run, so the non-short-circuit & only combines the two
            // results.
            if (inicial & final)
            {
                if (view.IsValidFilter(newFilterInitial, newFilterFinal))
                {
                    view.SetTimeInterval(newFilterInitial, newFilterFinal);
                    // The applied range is also stored as the current X axis limits on the view.
                    view.actualAxisXMin = newFilterInitial;
                    view.actualAxisXMax = newFilterFinal;
                    // On success the filter drop-down closes and any earlier status message is
                    // cleared.
                    this.btnFiltrarGraficos.IsDropDownOpen = false;
                    Utils.ClearStatus();
                }
                else
                {
                    ulong errorCode = ErrorStatus.GetErrorCode(ErrorCodes.Modules.Charts, ErrorCodes.Operations.GraphicManipulation, ErrorCodes.Error.InvalidOperation, ErrorStatus.ErrorSeverity.Expected);

                    WriteError("ERROR_ForaTempo", "ERROR_ForaTempo", ErrorStatus.ErrorSeverity.Alarming, errorCode);

                    // When the range is rejected, the view reloads its filter state so the pickers
                    // don't keep the invalid values.
                    view.Reloaded_Filter();
                    return;
                }
            }
            else
            {
                ulong errorCode = ErrorStatus.GetErrorCode(ErrorCodes.Modules.Charts, ErrorCodes.Operations.GraphicManipulation, ErrorCodes.Error.InvalidOperation, ErrorStatus.ErrorSeverity.Expected);

                WriteError("ERROR_FiltroVazio", "ERROR_FiltroVazio", ErrorStatus.ErrorSeverity.Alarming, errorCode);
                view.Reloaded_Filter();
            }
        }

        /// <summary>
        /// Sets an absolute zoom from the selected item's Tag, read as a percentage. For example,
        /// Tag "150" gives 150 / 100.0 = 1.5.
        /// </summary>
        private void cbxZoomGrafico_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var content = _avalonHandler.GetActiveDocument().Content;
            // SelectionChanged can fire while a non-chart document is active; in that case nothing
            // happens.
            if (!(content is IComposedChartView))
            {
                return;
            }
            ChartView view = (content as IComposedChartView).AsChartView();
            try
            {
                double zoom = double.Parse((cbxZoomGrafico.SelectedItem as ComboBoxItem).Tag as string) / 100.0;
                // AutoFit runs first so the zoom factor is applied from the fitted scale rather
                // than on top of an earlier zoom.
                view.AutoFit();
                view.ZoomTo(zoom);
            }
            catch (Exception er)
            {
                ulong errorCode = ErrorStatus.GetErrorCode(ErrorCodes.Modules.Charts, ErrorCodes.Operations.GraphicManipulation, ErrorCodes.Error.InvalidOperation, ErrorStatus.ErrorSeverity.Expected);

                WriteError("ERROR_SetZoom", "ERROR_SetZoom", ErrorStatus.ErrorSeverity.Expected, errorCode, er);
            }
        }

        /// <summary>
        /// Sets how many registers the slider window shows. The selected Tag holds a span in the
        /// same unit as the observation's LogInterval.
        /// </summary>
        private void cbxRegistrosJanela_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            IDockPaneWithSlider view = (_avalonHandler.GetActiveDocument().Content as ChartView).GetSliderObject();
            if (view != null)
            {
                try
                {
                    int value;
                    if (int.TryParse(((sender as System.Windows.Controls.ComboBox).SelectedItem as ComboBoxItem).Tag as string, out value))
                    {
                        float interval = (view as ChartView).GetDataSource().GetCurrentObservation().LogInterval;
                        // A span shorter than one log interval would give a window with less than
                        // one register, so the user is warned instead.
                        if (interval > value)
                        {
                            WriteWarning("WARNING_IntervaloCurto", "WARNING_IntervaloCurtoDesc");
                            return;
                        }
                        // The register count is the span divided by the interval, rounded. For
                        // example, a Tag of 600 with an interval of 10 gives a window of 60
                        // registers.
                        view.SetRegisterWindow((int)Utils.Round(value / interval, 0), interval);
                        Utils.ClearStatus();
                    }
                }
                catch (Exception er)
                {
                    ulong errorCode = ErrorStatus.GetErrorCode(ErrorCodes.Modules.Charts, ErrorCodes.Operations.GraphicManipulation, ErrorCodes.Error.InvalidOperation, ErrorStatus.ErrorSeverity.Expected);

                    WriteError("ERROR_SetZoom", "ERROR_SetZoom", ErrorStatus.ErrorSeverity.Expected, errorCode, er);
                }
            }
        }

        /// <summary>
        /// The PNG export dialog is owned by the main window but shown modelessly. Printing below
        /// uses ShowDialog and blocks until it closes.
        /// </summary>
        private void btnExportarPng_Click(object sender, RoutedEventArgs e)
        {
            WriteActivity("Export PNG Clicked");
            DialogSaveAsPNG png = new DialogSaveAsPNG((_avalonHandler.GetActiveDocument().Content as IComposedChartView).AsChartView());

            png.Owner = this;

            png.Show();
        }

        private void btnPrintChart_Click(object sender, RoutedEventArgs e)
        {
            WriteActivity("Print Chart Clicked");
            var container = new PrintChartDialog((_avalonHandler.GetActiveDocument().Content as IComposedChartView).AsChartView());
            container.Owner = this;
            container.ShowDialog();
            return;
        }
        #endregion

        #region Chart Creation
        /// <summary>
        /// Ribbon menu items carry the ChartType in CommandParameter and the allowed observation
        /// types in Tag.
        /// </summary>
        private void btnCreateChart_Click(object sender, RoutedEventArgs e)
        {
            var item = sender as Fluent.MenuItem;
            if (item != null && item.CommandParameter != null)
            {
                ChartType type = (ChartType)item.CommandParameter;
                ValidObservationType allowedObs = item.Tag as ValidObservationType;
                WriteActivity($"{type} Clicked");

                // The user picks a blob file. Nothing happens if the dialog is cancelled.
                PowerOpenDialog dlg = new PowerOpenDialog(PowerOpenDialog.TipoArquivo.BLB, Utils.StringLocalizavel("GRAFICO_AbrirArquivoBlb"), false);

                if (dlg.Execute == true)
                {
                    try
                    {
                        // An IOException from opening the file is reported with the
                        // EXCEPTION_HasOpen warning. A null blob is skipped without any message.
                        SuperBlob blob = SuperBlob.ProtoOpen(dlg.FileName, true);
                        if (blob != null)
                        {
                            WriteActivity($"{type} Started");
                            // Types in InvalidChartTypes can't be charted, so the user gets the
                            // ERROR_ChartOnlyTable warning instead.
                            if (!InvalidChartTypes.Contains(type))
                            {

                                //when trying to create a line chart, there must be an observation
                                if (type == ChartType.LineChart)
                                {
                                    // The first allowed observation type from the menu item's Tag
                                    // picks which observation the line chart uses.
                                    OpenChart(blob, type, (ObservationType)allowedObs[0]);
                                }
                                else if (type == ChartType.WaveForm)
                                {
                                    OpenChart(blob, type, ObservationType.Waveform);
                                }
                                else
                                {
                                    OpenChart(blob, type);
                                }
                            }
                            else
                            {
                                WriteWarning("ERROR_ChartOnlyTable");
                            }
                        }
                    }
                    catch (IOException)
                    {
                        WriteWarning("EXCEPTION_HasOpen");
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Builds the views for a blob and queues their creation. A return of true means the
        /// creation was queued, not that it finished. Only format, cast, null-reference and
        /// out-of-range exceptions are turned into a warning and false; all others are rethrown.
        /// </summary>
        internal bool OpenChart(SuperBlob blob, ChartType type, ObservationType? expectedType = null)
        {
            using (new StackedCursorOverride())
            {
                WriteBusy("GRAFICO_CarregandoGrafico");
                // AlreadyAdded is reset here and set to true by CreateChart. The catch below uses
                // it to decide whether the last dock must be removed.
                AlreadyAdded = false;

                try
                {
                    Utils.SetCursor(Utils.Ponteiro.Wait);

                    // If LoadView returns null, the foreach below throws NullReferenceException,
                    // which the catch turns into the data warning.
                    var viewList = LoadView(blob, type, expectedType);

                    foreach (var view in viewList)
                    {
                        // Requisito 4173 - Desempenho na função ZOOM additional invocations

                        // When clicking over the charts buttons, it operates in the current GUI thread, not allowing external events to be received. 
                        // This causes the window to stop until the chart finishes rendering. The desire was to keep all the operations in the
                        // Dispatched thread, but each button operation is performed under the GUI thread.

                        // In order to minimize this effect, we put the operation to be executed after the chart creation. This operation is also
                        // in the Dispatched thread, but when the chart finishes, the buttons operation will be executed.

                        // -> https://social.msdn.microsoft.com/Forums/vstudio/en-US/e9092abe-c0f4-42bb-a9fc-742a47540082/find-when-an-operation-with-an-uielement-completes?forum=wpf

                        //Launching the chart dispatcher
                        //After its deployment, we call the SetCursor to return it back to Arrow.
                        Dispatcher.CurrentDispatcher.BeginInvoke(new System.Func<IAvalonView, ChartType, bool>(CreateChart), DispatcherPriority.Background, view, type)
                            .Completed += (src, ev) =>
                            {
                                // The cursor returns to the arrow only when a queued CreateChart
                                // finishes; the Wait cursor set above stays until then.
                                Utils.SetCursor(Utils.Ponteiro.Arrow);
                            };
                    }

                    return true;
                }
                catch (Exception e)
                {
                    if (e is FormatException || e is InvalidCastException || e is NullReferenceException || e is ArgumentOutOfRangeException)
                    {
                        // Cleanup order matters: the container is destroyed and the grid cleared
                        // before any partly added dock is removed.
                        if (_avalonHandler.TryDestroyingContainer())
                        {
                            ClearMainGrid();
                        }
                        if (AlreadyAdded == true)
                            _avalonHandler.RemoveDock(_avalonHandler.Children.Count - 1);

                        WriteWarning("WARNING_GraficoDados");
                        Utils.SetCursor(Utils.Ponteiro.Arrow);
                        return false;
                    }
                    else
                    {
                        throw;
                    }
                }
            }
        }

        /// <summary>
        /// Creates the views for a chart type, connects them to the ribbon controls of that type
        /// and registers each one with _avalonHandler. Returns null when AddChart gives no view or
        /// the type has no wiring case below; views are registered only if the method reaches its
        /// end.
        /// </summary>
        private List<IAvalonView> LoadView(SuperBlob blob, ChartType type, ObservationType? expectedType = null)
        {
            List<IAvalonView> views = new List<IAvalonView>();

            //If it is a harmonics/interharmonics
            //Load two charts instead of one
            switch (type)
            {
                case ChartType.HarmonicsChart:
                case ChartType.InterharmonicsChart:
                    // Harmonic types make a voltage view and a current view. Either one may be
                    // missing, so the list can hold zero, one or two views.
                    IAvalonView vView = AvalonUI.AddHarmonicMemberChart(blob, HarmonicType.Voltage, type);
                    if (vView != null)
                    {
                        views.Add(vView);
                    }

                    IAvalonView iView = AvalonUI.AddHarmonicMemberChart(blob, HarmonicType.Current, type);
                    if (iView != null)
                    {
                        views.Add(iView);
                    }
                    break;

                default:
                    IAvalonView view = AvalonUI.AddChart(blob, type, expectedType);
                    if (view == null)
                    {
                        return null;
                    }
                    views.Add(view);
                    break;
            }

            // Each case passes that chart type's ribbon controls to the view. Most cases use
            // views[0], because only the harmonic types produce more than one view.
            switch (type)
            {
                case ChartType.LineChart:
                case ChartType.FlickerLineChart:
                case ChartType.HarmonicsLineChart:
                    (views[0] as ChartView).FeedViewWithControls(seletorGrandezas, seletorGrandezasSecundario,
                        galleryGrandezas, galleryGrandezasSecundario, dtInicioFiltroGrafico, dtFinalFiltroGrafico, ctrlAmplitudeFilter1, ctrlAmplitudeFilter2,
                        btnEditChartElementColor, btnShowDiscontinuity, btnShowInvalidRecords, btnShowRange, btnShowSamples);
                    break;

                case ChartType.HarmonicsChart:
                    // Both the voltage and the current view share the same harmonic controls.
                    views.ForEach(x => (x as ChartView).FeedViewWithControls(txtChartHarmonics, btnMostrarPares,
                        btnMostrarImpares, btnShowTHD, btnAlternateHarmonics, btnAlternateHarmonicsAvg, btnAlternateHarmonicsVal));
                    break;

                case ChartType.InterharmonicsChart:
                    views.ForEach(x => (x as ChartView).FeedViewWithControls(txtChartIHarm, btnMostrarParesIHarm,
                        btnMostrarImparesIHarm, btnShowTID, btnAlternateInterharmonics, btnAlternateInterharmonicsAvg, btnAlternateInterharmonicsVal));
                    break;

                case ChartType.PowerFactorChart:
                    (views[0] as ChartView).FeedViewWithControls(galleryGrandezasPFChart, groupPowerFactorSimulatekVAr, dtInicioFiltroGrafico,
                        dtFinalFiltroGrafico, ctrlAmplitudeFilter1, ctrlAmplitudeFilter2, btnShowReferenceRange, btnEditChartElementColor, btnShowGeneration, btnShowConsumption);
                    break;

                case ChartType.PowerFactorPhasorChart:
                    (views[0] as ChartView).FeedViewWithControls();
                    break;

                case ChartType.WaveReplayChart:
                    (views[0] as Composer).view.FeedViewWithControls(btnFrontDist, btnBackDist, btnWaveVa, btnWaveVb, btnWaveVc, btnWaveIa, btnWaveIb, btnWaveIc, btnWaveReplayPlay,
                        btnWaveReplayRepeat, cbxWaveSamples, cbxTimer, cbxStartCycles, cbxEndCycles, cbxVoltageType, cbxDistCycles, cbxWaveCycles,
                        cbxZoomGrafico, dtInicioFiltroGrafico, dtFinalFiltroGrafico, ctrlAmplitudeFilter1, ctrlAmplitudeFilter2);
                    break;

                case ChartType.PowerDemandEnergyChart:
                    (views[0] as ChartView).FeedViewWithControls(seletorPowerEnergyDemand, galleryPowerEnergyDemand,
                        btnMostrarOcultarFaixasDeUso, dtInicioFiltroGrafico, dtFinalFiltroGrafico, ctrlAmplitudeFilter1, ctrlAmplitudeFilter2);
                    break;

                case ChartType.HistogramChart:
                    (views[0] as ChartView).FeedViewWithControls(seletorPowerEnergyDemand, galleryPowerEnergyDemand, new Action<ChartView>(x => UpdateHistogramChartUI(x)),
                    btnShowRegions, groupHistogramRanges);
                    break;

                case ChartType.WaveForm:
                    (views[0] as ChartView).FeedViewWithControls(seletorGrandezas, seletorGrandezasSecundario,
                        galleryGrandezas, galleryGrandezasSecundario, dtInicioFiltroGrafico, dtFinalFiltroGrafico, ctrlAmplitudeFilter1,
                        ctrlAmplitudeFilter2, btnEditChartElementColor, null, null, null);
                    break;

                case ChartType.UnbalanceChart:
                    (views[0] as ChartView).FeedViewWithControls(dtInicioFiltroGrafico, dtFinalFiltroGrafico, ctrlAmplitudeFilter1,
                        ctrlAmplitudeFilter2, btnEditChartElementColor);
                    break;

                case ChartType.CycleChart:
                    (views[0] as ChartView).FeedViewWithControls(seletorGrandezas, seletorGrandezasSecundario,
                        galleryGrandezas, galleryGrandezasSecundario, dtInicioFiltroGrafico, dtFinalFiltroGrafico,
                        ctrlAmplitudeFilter1, ctrlAmplitudeFilter2, btnEditChartElementColor, null, null,
                        btnShowCycleAnnotation, btnEnableCounting);
                    break;

                case ChartType.Disturbances:
                    (views[0] as ChartView).FeedViewWithControls(XAxisSelector, YAxisSelector, phaseGallery, btnHabilitarITIC, btnClearChart);
                    break;

                case ChartType.FrequencyChart:
                    (views[0] as ChartView).FeedViewWithControls(seletorGrandezas, seletorGrandezasSecundario,
                        galleryGrandezas, galleryGrandezasSecundario, dtInicioFiltroGrafico, dtFinalFiltroGrafico,
                        ctrlAmplitudeFilter1, ctrlAmplitudeFilter2, btnEditChartElementColor);
                    break;

                // Unknown charts get no controls here; CreateChart(IUnknownChart) wires their
                // colour button.
                case ChartType.UnknownChart:
                    break;

                default:
                    return null;
            }
            // Only views that reach this point are added to the docking handler.
            views.ForEach(x => _avalonHandler.AddAvalonView(x));
            return views;
        }

        /// <summary>
        /// Sets up a chart supplied from outside. Its Grid is placed in the groupUnknown ribbon
        /// group, replacing any previous one, then the standard CreateChart path runs with
        /// UnknownChart as the type.
        /// </summary>
        internal bool CreateChart(IUnknownChart chart)
        {
            groupUnknown.Items.Clear();
            ChartView view = _avalonHandler.AddUnknownChart(chart);

            groupUnknown.Items.Add(chart as Grid);
            view.FeedViewWithControls(btnEditChartElementColor);

            return CreateChart(view, ChartType.UnknownChart);
        }

        /// <summary>
        /// Finishes setting up a view: a Composer is unwrapped to its ChartView, the chart type is
        /// set, the lifecycle handlers are attached and OnLoad is called directly.
        /// </summary>
        internal bool CreateChart(IAvalonView view, ChartType type = ChartType.UnknownChart)
        {
            using (new StackedCursorOverride())
            {
                try
                {
                    ChartView av_view = (view is Composer) ? (view as Composer).AsChartView() : view as ChartView;
                    // Marks that a dock now exists for this chart, for OpenChart's cleanup.
                    AlreadyAdded = true;

                    av_view.ChartType = type;

                    // Each handler is removed before it is added, so calling this again on the
                    // same view still leaves a single subscription.
                    av_view.Loaded -= chart_Loaded;
                    av_view.Loaded += chart_Loaded;

                    av_view.Closed -= chart_Closed;
                    av_view.Closed += chart_Closed;

                    av_view.Selected -= chart_Selected;
                    av_view.Selected += chart_Selected;

                    av_view.Deselected -= chart_Deselected;
                    av_view.Deselected += chart_Deselected;

                    av_view.OnLoad(view, new RoutedEventArgs());

                    WriteSuccess("GRAFICO_Sucesso");
                    return true;
                }
                catch (NullReferenceException)
                {
                    if (_avalonHandler.TryDestroyingContainer())
                    {
                        ClearMainGrid();
                    }
                    // The failed view is taken to be the last dock added, so the last child is
                    // removed.
                    _avalonHandler.RemoveDock(_avalonHandler.Children.Count - 1);
                    WriteWarning("WARNING_GraficoDados");
                    return false;
                }
            }
        }
        #endregion

        // Binding and control events of the AvalonView
        private void chart_Loaded(object sender, RoutedEventArgs e)
        {
            // Runs when a chart finishes loading: binds the info grid to its data, shows its
            // ribbon groups, loads the chart tab and makes the chart the active document.
            IAvalonView view = sender as IAvalonView;
            ChartView av_view = (view is Composer) ? (view as Composer).AsChartView() : view as ChartView;
            grdInfoChart.SetDataSource(view.GetDataSource(), av_view.DependenciesObservation);
            av_view.UpdateUI();
            EnableRibbonButtons(av_view);
            UpdateControls(av_view);
            SelectTab(graficosRibbonGroup, tabGraficos, ActionTab.Load);
            _avalonHandler.SetActiveContent(view.DocumentContent);
        }

        /// <summary>
        /// Hides the ribbon groups of the deselected chart and clears the unknown-chart group. A
        /// Composer also stops its playback.
        /// </summary>
        private void chart_Deselected(object sender, EventArgs e)
        {
            IAvalonView view = sender as IAvalonView;
            ChartView av_view = (view is Composer) ? (view as Composer).AsChartView() : view as ChartView;
            EnableRibbonButtons(av_view, true);
            groupUnknown.Items.Clear();
            if (view is Composer)
            {
                (view as Composer).Stop();
            }
            SelectTab(graficosRibbonGroup, tabGraficos, ActionTab.Deselect);
        }

        /// <summary>
        /// Restores the ribbon state for the newly selected chart; this mirrors chart_Loaded,
        /// without the activation step.
        /// </summary>
        private void chart_Selected(object sender, EventArgs e)
        {
            IAvalonView view = sender as IAvalonView;
            ChartView av_view = (view is Composer) ? (view as Composer).AsChartView() : view as ChartView;
            grdInfoChart.SetDataSource(view.GetDataSource(), av_view.DependenciesObservation);
            av_view.UpdateUI();
            if (view is UnknownChartView)
            {
                IUnknownChart unk = (view as UnknownChartView).GetView();
                // Deselect clears groupUnknown, so the unknown chart's Grid is added back only
                // when the group is empty, which avoids adding it twice.
                if (groupUnknown.Items.Count == 0)
                {
                    groupUnknown.Items.Add(unk as Grid);
                }
            }
            EnableRibbonButtons(av_view);
            UpdateControls(av_view);
            SelectTab(graficosRibbonGroup, tabGraficos, ActionTab.Select);
        }

        private void chart_Closed(object sender, EventArgs e)
        {
            // Closing a chart unbinds the info grid.
            grdInfoChart.SetDataSource(null, null);
            SelectTab(graficosRibbonGroup, tabGraficos, ActionTab.Close);
        }

        // Common event handler between chart and histogram
        private void UpdateControls(ChartView view)
        {
            // Keeps the grid toggle in step with the selected view, then focuses its content if it
            // has any.
            btnHabilitarGrid.IsChecked = view.IsGridVisible;
            view.DocumentContent?.Focus();
        }

        #region Chart Buttons
        [System.Reflection.Obfuscation(Feature="renaming")]
        public List<PreferencesSource> ChartItemsSource { get; set; }
        [System.Reflection.Obfuscation(Feature="renaming")]
        public List<PreferencesSource> ReportItemsSource { get; set; }
        [System.Reflection.Obfuscation(Feature="renaming")]
        public List<PreferencesSource> TableItemsSource { get; set; }

        /// <summary>
        /// When the ribbon button initializes, it fills its menu from PopulateTableSource with
        /// new-item handlers and refreshes the preference sources. Both initializers below call
        /// PopulatePreferencesSource, so it runs once for each button.
        /// </summary>
        private void btnGraficoTabela_Initialized(object sender, EventArgs e)
        {
            btnCriarGraficoTabela.ItemsSource = PopulateTableSource(btnOpenChart, newItemChart_Click);
            this.PopulatePreferencesSource();
        }

        private void btnRelatorioTabela_Initialized(object sender, EventArgs e)
        {
            btnCriarRelatorioTabela.ItemsSource = PopulateTableSource(btnOpenReport, newItemReport_Click);
            this.PopulatePreferencesSource();
        }
        #endregion
    }
}
