/*
 * Handles the main window's ribbon commands. They open .blb files for XML export, run batch
 * converters as a mini application inside the main grid, and pass chart commands to the document
 * that _avalonHandler reports as active. A batch run creates a BatchConverterUI, subscribes
 * OnMiniApplicationFinished to its ApplicationFinished event, puts it in the main grid, disables
 * the operation group boxes and then starts it. When it finishes, the handler reports the result,
 * unlocks the tabs and swaps the Cancel button for Close. After a CSV batch with no warnings, the
 * .csv beside each recorded input file may have its first two columns swapped in place, depending
 * on the custom export settings. Each chart handler casts the active document to the chart view
 * type it expects.
 */
using System;
using System.CodeDom.Compiler;
using System.IO;
using System.Windows;
using System.ComponentModel;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using System.Windows.Controls;
using System.Windows.Shapes;
using Fluent;
using DorroVik.Applications;
using DorroVik.Controls;
using DorroVik.Data;
using DorroVik.DataView;
using DorroVik.DataView.Charts;
using DorroVik.DataView.Reports;
using XceedWpfToolkit = Xceed.Wpf.Toolkit;
using DorroVik.Properties;
using System.Windows.Threading;

namespace DorroVik
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : RibbonWindow, INotifyPropertyChanged
    {
        #region Tools
        /// <summary>
        /// The mini application currently owned by the window, or null when none is open. It stays
        /// set while its tab is unselected so that TabAplicacao_OnSelected can put it back into the
        /// main grid, and it is cleared only by BtnFecharMiniAplicacao_OnClick.
        /// </summary>
        System.Windows.UIElement _activeApplication = null;

        #region Último lote submetido
        /// <summary>
        /// Último lote de arquivos blb submetido para conversão em lote. Mantido para
        /// possibilitar pós-processamento dos .csv gerados.
        /// </summary>
        private IEnumerable<string> _lastBatchInputFiles;
        /// <summary>Tipo do último lote submetido.</summary>
        private BatchConverterLogic.ConvertType _lastBatchType;

        #endregion
        /// <summary>
        /// Source of the active document that every chart handler below casts to LineChartView,
        /// CycleChart, HarmonicMemberChartView or PFChartView.
        /// </summary>
        AvalonUI _avalonHandler;
        #endregion
        #region Fluent UI Event Handlers
        #region Backstage Tab

        /// <summary>
        /// Starts a merge of several .blb files as a batch mini application. This path records
        /// neither _lastBatchInputFiles nor _lastBatchType, and it does not call
        /// LockApplicationTab.
        /// </summary>
        private void BtnMergeBlbs_OnClick(object sender, RoutedEventArgs e)

        {

            WriteActivity("Convert to XML Clicked");

            var dlg = new PowerOpenDialog(
                    PowerOpenDialog.TipoArquivo.BLB,
                    Utils.StringLocalizavel("BACKSTAGE_Abrir"),
                    true);

            // Execute.Value is true only when the user confirmed the dialog; otherwise nothing
            // happens.
            if (dlg.Execute.Value)
            {

                try
                {
                    // A merge needs at least two inputs: selecting one file only shows a warning
                    // and starts nothing.
                    if(dlg.FileNames.Count() > 1)
                    {
                        BatchConverterUI application = new BatchConverterUI(dlg.FileNames, BatchConverterLogic.ConvertType.BlbMerge);

                        // The finish handler is attached before Start, so a finish raised during
                        // or right after Start still reaches OnMiniApplicationFinished.
                        application.Logic.ApplicationFinished += OnMiniApplicationFinished;
                        _activeApplication = application;
                        SetMainGridContent(_activeApplication);
                        OnMiniApplicationStarted();
                        application.Start();
                    }
                    else
                    {
                        WriteWarning("Seleção deve conter pelo menos dois arquivos binários.");

                    }

                }
                catch
                {
                    // Any exception from building or starting the converter is reported with the
                    // generic open-failure keys instead of propagating.
                    WriteWarning("EXCEPTION_HasOpen", "HINT_HasOpen");
                }
            }
        }

        /// <summary>
        /// Converts a single .blb file to XML. The dialog is created with false as its third
        /// argument and read through FileName, unlike the batch paths, which read FileNames.
        /// </summary>
        private void BtnConvertBlbToXml_OnClick(object sender, RoutedEventArgs e)
        {
            WriteActivity("Convert to XML Clicked");
            var dlg = new PowerOpenDialog(
                    PowerOpenDialog.TipoArquivo.BLB,
                    Utils.StringLocalizavel("BACKSTAGE_Abrir"),
                    false);

            if (dlg.Execute.Value)
            {
                try
                {
                    SuperBlob blob;
                    // The StackedCursorOverride lives only for the using block, so it covers the
                    // file load but not the info dialog that ConvertBlobToUFUXml shows next.
                    using (new StackedCursorOverride(false))
                    {
                        blob = SuperBlob.ProtoOpen(dlg.FileName);
                    }
                    ConvertBlobToUFUXml(blob);
                }
                catch
                {
                    // Failures while loading the blob and failures while converting it both end
                    // here with the same generic warning.
                    WriteWarning("EXCEPTION_HasOpen", "HINT_HasOpen");
                }
            }
        }

        /// <summary>
        /// Asks the user for export metadata and writes three XML exports (PQV, PQI, PQE) from one
        /// blob. A null blob, or a dialog closed without IsValid, returns without output or
        /// message.
        /// </summary>
        private void ConvertBlobToUFUXml(SuperBlob blob, string path = null)
        {
            if (blob != null)
            {
                var iDlg = new XMLConverterInfo { Owner = Application.Current.MainWindow };
                iDlg.ShowDialog();

                if (iDlg.IsValid)
                {
                    WriteBusy(Utils.StringLocalizavel("FILE_Exporting"));
                    // An explicit non-blank path wins; otherwise the blob's own path is used. Only
                    // the directory of this path reaches XMLFileExportInfo, so the file name part
                    // is ignored.
                    var xmlPath = !string.IsNullOrWhiteSpace(path) ? path : blob.GetPath();
                    using (new StackedCursorOverride(false))
                    {
                        XMLFileExportInfo fileInfo = new XMLFileExportInfo(iDlg.CompanyName, iDlg.InstallationCode, iDlg.SetCode, System.IO.Path.GetDirectoryName(xmlPath), iDlg.CompanyCode, iDlg.ValidRegsExport, iDlg.MeasureType);
                        // Each converter runs in its own statement, so all three exports are
                        // attempted even when an earlier one returns false.
                        bool resultPQV = new BlobFromXMLPQV(blob, fileInfo).Convert();
                        bool resultPQI = new BlobFromXMLPQI(blob, fileInfo).Convert();
                        bool resultPQE = new BlobFromXMLPQE(blob, fileInfo).Convert();

                        // A single warning covers any combination of failures; the return exits
                        // inside the using block, which still disposes the cursor override.
                        if (!resultPQV || !resultPQI || !resultPQE)
                        {
                            WriteWarning(Utils.StringLocalizavel("FILE_AppExportWarning"));
                            return;
                        }

                        WriteSuccess(Utils.StringLocalizavel("FILE_AppExportSuccess"));
                    }
                }
            }
            return;
        }

        /// <summary>
        /// The Application tab is locked before the file dialog opens; ConvertMultipleBlobs unlocks
        /// it again if the dialog is cancelled.
        /// </summary>
        private void BtnConvertBlbToBlbx_OnClick(object sender, RoutedEventArgs e)
        {
            WriteActivity("Convert blb to blbx clicked");
            LockApplicationTab();
            ConvertMultipleBlobs(Applications.BatchConverterLogic.ConvertType.Blbx);
        }

        /// <summary>
        /// Opens a multi-select .blb dialog and runs a BatchConverterUI of the given type. On
        /// confirm, the tabs stay locked until OnMiniApplicationFinished unlocks them; on cancel,
        /// DesbloquearTabs runs right away.
        /// </summary>
        private void ConvertMultipleBlobs(BatchConverterLogic.ConvertType type)
        {
            PowerOpenDialog dlg = new PowerOpenDialog(
                PowerOpenDialog.TipoArquivo.BLB,
                Utils.StringLocalizavel("BACKSTAGE_Abrir"),
                true);

            if (dlg.Execute.Value)
            {
                using (new StackedCursorOverride(false))
                {
                    // Memoriza o lote antes de iniciar para que, ao finalizar, os .csv
                    // gerados possam ser pós-processados.
                    _lastBatchInputFiles = dlg.FileNames;
                    // The type is stored next to the file list. The finish handler reads only the
                    // list and takes the type from the event arguments.
                    _lastBatchType = type;

                    BatchConverterUI application = new BatchConverterUI(dlg.FileNames, type);
                    // Subscribing before Start ensures the finish event, which performs the CSV
                    // post-processing and unlocks the tabs, is not missed.
                    application.Logic.ApplicationFinished += OnMiniApplicationFinished;
                    _activeApplication = application;
                    SetMainGridContent(_activeApplication);
                    OnMiniApplicationStarted();
                    application.Start();
                }
                // The return skips DesbloquearTabs, which is only for the cancelled-dialog path.
                return;
            }
            DesbloquearTabs();
        }

        /// <summary>
        /// Sets the running state of the mini-app controls: the batch and XML group boxes are
        /// disabled so no second operation starts, and only Cancel is offered until the run
        /// finishes.
        /// </summary>
        private void OnMiniApplicationStarted()
        {

            UpdateGroupboxesVisibility(false);

            CloseMiniAppGbx.Visibility = Visibility.Visible;
            btnCancelarMiniAplicacao.Visibility = Visibility.Visible;
            btnFecharMiniAplicacao.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Writes each entry of lines as its own line, overwriting any existing file (append is
        /// false). An empty array yields an empty file. Uses Encoding.Default, the same encoding
        /// PostProcessCsvInPlace reads and writes with.
        /// </summary>
        public static void SaveTextFile(string fileName, string[] lines)
        {
            using (StreamWriter writer = new StreamWriter(fileName, false, System.Text.Encoding.Default))
            {
                foreach (var line in lines)
                    writer.WriteLine(line);
            }
        }

        /// <summary>
        /// Same as the overload above but with a caller-chosen encoding.
        /// </summary>
        public static void SaveTextFile(string fileName, string[] lines, System.Text.Encoding encoding)
        {
            using (StreamWriter writer = new StreamWriter(fileName, false, encoding))
            {
                foreach (var line in lines)
                    writer.WriteLine(line);
            }
        }

        #region CSV custom (TSNow): converter em largura dos TimeStamps

        /// <summary>Verifica se o modo corrente e o CSV "custom" (TXTExportMode == 7).</summary>
        private static bool IsCustomCsvMode()
        {
            // Only export mode 7 is subject to the timestamp column swap; every other mode leaves
            // CSV files untouched.
            return Settings.Default.TXTExportMode == 7;
        }

        /// <summary>Verifica se a primeira coluna selecionada e a de tempo (true-time first).</summary>
        private static bool IsTimeFirstSetting()
        {
            string cfg = Settings.Default.SelectFirstColumn;
            // A null or empty setting counts as "Date", which makes the method return false.
            if (string.IsNullOrEmpty(cfg)) cfg = "Date";
            // Case-insensitive match: "Time" or "TIME" gives true; any other value, including
            // "Date", gives false.
            return cfg.Equals("Time", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>Resolve o separador literal correspondente ao marcador "tab","esp" ou caractere unico.</summary>
        private static char ResolveCsvSeparator(char configured)
        {
            // The single-character setting encodes tab as 't' and space as 'e', so a literal 't'
            // or 'e' can never act as a separator; for example ';' is returned unchanged.
            if (configured == 't') return '\t';      // 'tab'
            if (configured == 'e') return ' ';       // 'esp'
            return configured;
        }

        /// <summary>Troca o primeiro e o segundo campos de uma linha CSV (preserva restante).</summary>
        private static string SwapFirstTwoFields(string line, char separator)
        {
            // Lines that are null, empty or contain no separator come back unchanged, so blank or
            // single-field lines are safe to pass.
            if (string.IsNullOrEmpty(line)) return line;
            int idx1 = line.IndexOf(separator);
            if (idx1 < 0) return line;
            // idx2 marks the end of the second field. When it is -1 the line has exactly two
            // fields, and the second one runs to the end of the line.
            int idx2 = line.IndexOf(separator, idx1 + 1);
            string first = line.Substring(0, idx1);
            string second = idx2 >= 0 ? line.Substring(idx1 + 1, idx2 - idx1 - 1) : line.Substring(idx1 + 1);
            // Example with ';': "a;b" has idx1 = 1 and idx2 = -1, so it returns "b;a".
            if (idx2 < 0) return second + separator + first;
            // Example: "a;b;c" has idx1 = 1 and idx2 = 3; first is "a", second is "b", and
            // line.Substring(3) is ";c", which gives "b;a;c". Every field after the second keeps
            // its position and its leading separator.
            return second + separator + first + line.Substring(idx2);
        }

        /// <summary>
        /// Reescreve um CSV ja gravado trocando os TimeStamps (primeira e segunda colunas).
        /// Chamado apenas quando CSVSeparateTSNow == True e a configuracao exige Time
        /// na primeira coluna.
        /// Com CSVInsertHeader == false a primeira linha e tratada como registro.
        /// </summary>
        private static void PostProcessCsvInPlace(string csvPath)
        {
            // Four guards must all pass: custom mode 7, CSVSeparateTSNow set, Time configured as
            // the first column, and the file present. If any fails, the file is left exactly as
            // written.
            if (!IsCustomCsvMode()) return;
            if (!Settings.Default.CSVSeparateTSNow) return;
            if (!IsTimeFirstSetting()) return;      // Date primeiro: ja esta na ordem certa
            if (!File.Exists(csvPath)) return;

            char sep = ResolveCsvSeparator(Settings.Default.CSVSeparador);
            // The whole file is loaded into memory and rewritten with the same Encoding.Default
            // used for reading, so the encoding is not changed by the round trip.
            string[] lines = File.ReadAllLines(csvPath, Encoding.Default);
            // An empty file is not rewritten.
            if (lines.Length == 0) return;

            int startIdx = 0;
            // When a header is present, its first two names are swapped too, so the labels stay
            // aligned with the swapped data columns; the loop then starts at the first data row.
            if (Settings.Default.CSVInsertHeader)
            {
                if (lines[0].Length > 0)
                    lines[0] = SwapFirstTwoFields(lines[0], sep);
                startIdx = 1;
            }

            // Without a header, startIdx stays 0 and every line, including the first, is treated
            // as a record and swapped.
            for (int i = startIdx; i < lines.Length; i++)
                lines[i] = SwapFirstTwoFields(lines[i], sep);

            // The rewrite is in place; running this twice on the same file would swap the columns
            // back to their original order.
            File.WriteAllLines(csvPath, lines, Encoding.Default);
        }
        #endregion

        /// <summary>
        /// Após conversão blb→csv com sucesso (ConvertType.Csv), percorre os .blb
        /// do último lote e reordena os TimeStamps dos .csv gerados (ver PostProcessCsvInPlace).
        /// Em seguida informa o resultado e libera a interface.
        /// </summary>
        private void OnMiniApplicationFinished(object sender, MiniAppFinishedEventArgs e)
        {
            // The branches select on ApplicationName. Only "BatchConverter" and "ReportGenerator"
            // get a result message, but the final block below runs for any name.
            if (e.ApplicationName == "BatchConverter")
            {
                // Post-processing runs only for Csv batches that finished without warnings and
                // only when a batch list was recorded. It runs on the thread that raised the
                // event, before the Dispatcher.Invoke calls.
                if (e.Type == BatchConverterLogic.ConvertType.Csv && !e.HasWarning && _lastBatchInputFiles != null)
                {
                    try
                    {
                        foreach (string blbPath in _lastBatchInputFiles)
                        {
                            // Each output is taken to sit next to its input with the extension
                            // swapped, e.g. "a.blb" becomes "a.csv". Files that do not exist are
                            // skipped inside PostProcessCsvInPlace.
                            string csvPath = System.IO.Path.ChangeExtension(blbPath, ".csv");
                            PostProcessCsvInPlace(csvPath);
                        }
                    }
                    catch
                    {
                        // An exception on any file stops processing of the rest of the list and is
                        // reported as an export warning. A success or warning message from the
                        // block below follows it.
                        WriteWarning(Utils.StringLocalizavel("FILE_AppExportWarning"));
                    }
                }

                // Dispatcher.Invoke runs the message on the window's dispatcher thread and waits
                // for it, whatever thread raised the finish event.
                Dispatcher.Invoke(new Action(() =>
                {
                    // A failed merge gets its own message; any other batch warning falls back to
                    // the generic export warning.
                    if (e.HasWarning && e.Type == BatchConverterLogic.ConvertType.BlbMerge)
                    {
                        WriteWarning("Não foi possível unir os arquivos binários");
                    }
                    else if (e.HasWarning)
                    {
                        WriteWarning(Utils.StringLocalizavel("FILE_AppExportWarning"));
                    }
                    else
                    {
                        WriteSuccess(Utils.StringLocalizavel("FILE_AppExportSuccess"));
                    }
                }));
            }
            else if (e.ApplicationName == "ReportGenerator")
            {
                Dispatcher.Invoke(new Action(() =>
                {
                    // The report grid is made visible only if the main grid still holds the
                    // ReportGenerator; if another view replaced it, only the message is shown.
                    ReportGenerator generator = this.MainGridContent as ReportGenerator;
                    if (generator != null)
                    {
                        generator.ReportGrid.Visibility = Visibility.Visible;
                    }
                    if (e.HasWarning)
                    {
                        WriteWarning(Utils.StringLocalizavel("REPORT_AppExportWarning"));
                    }
                    else
                    {
                        WriteSuccess(Utils.StringLocalizavel("REPORT_AppExportSuccess"));
                    }
                }));
            }

            // Runs for every finished application: it unlocks the tabs, re-enables the group
            // boxes, and leaves the mini-app box showing Close instead of Cancel so the result
            // stays on screen until the user closes it.
            Dispatcher.Invoke(new Action(() =>
            {
                DesbloquearTabs();

                UpdateGroupboxesVisibility(true);

                CloseMiniAppGbx.Visibility = Visibility.Visible;
                btnCancelarMiniAplicacao.Visibility = Visibility.Collapsed;
                btnFecharMiniAplicacao.Visibility = Visibility.Visible;
            }));
        }

        /// <summary>
        /// Selects the Application tab and locks every other tab through BlocksAllTabsExcept, so
        /// the user stays on the running batch.
        /// </summary>
        private void LockApplicationTab()
        {
            mainRibbon.SelectedTabItem = tabAplicacao;
            BlocksAllTabsExcept(tabAplicacao);
        }


        private void TabAplicacao_OnSelected(object sender, RoutedEventArgs e)
        {
            // The casts to object compare references. The active application is put back only if
            // something else occupies the main grid, which avoids resetting content that is
            // already shown.
            if (_activeApplication != null && this.MainGridContent != (object)_activeApplication)
            {
                SetMainGridContent(_activeApplication);
            }
        }

        private void TabAplicacao_OnUnselected(object sender, RoutedEventArgs e)
        {
            // Content is removed only if it is the active application; _activeApplication keeps
            // its reference so returning to the tab can restore it.
            if (this.MainGridContent != null && this.MainGridContent == _activeApplication)
            {
                RemoveFilhosExcetoRibbon(null);
            }
        }

        /// <summary>
        /// Tears down the mini application: unlocks the tabs, clears the grid only if it still
        /// shows the app, drops the reference, restores the group boxes and hides all mini-app
        /// controls.
        /// </summary>
        private void BtnFecharMiniAplicacao_OnClick(object sender, RoutedEventArgs e)
        {
            DesbloquearTabs();
            if (this.MainGridContent == (object)_activeApplication)
            {
                ClearMainGrid();
            }
            _activeApplication = null;

            UpdateGroupboxesVisibility(true);

            CloseMiniAppGbx.Visibility = Visibility.Collapsed;
            btnCancelarMiniAplicacao.Visibility = Visibility.Collapsed;
            btnFecharMiniAplicacao.Visibility = Visibility.Collapsed;

            // Forces a garbage collection after the last reference to the mini application has
            // been dropped.
            GC.Collect();
        }

        private void BtnCancelarMiniAplicacao_OnClick(object sender, RoutedEventArgs e)
        {
            // The null-conditional call raises the cancel event only if a subscriber exists; the
            // close steps run afterwards in every case.
            ActiveApplicationCancel?.Invoke(this, new System.ComponentModel.CancelEventArgs());
            BtnFecharMiniAplicacao_OnClick(sender, e);
        }

        /// <summary>
        /// Both group boxes are toggled together; false while a mini application runs, true once it
        /// finishes or is closed.
        /// </summary>
        private void UpdateGroupboxesVisibility(bool showGroups)
        {
            BatchOperationsGbx.IsEnabled = showGroups;
            XMLOperationsGbx.IsEnabled = showGroups;
        }
        #endregion Backstage Tab

        #region Processing Tab

        /// <summary>
        /// Builds a blob from a chosen XML file using the given file type, connection and udin,
        /// then opens it through AbrirArquivoBlbComo with true as its second argument.
        /// </summary>
        private void OpenUFUXml(XMLFileType type, ConnectionType connection, float udin)
        {
            WriteActivity("Importar XML Clicked");
            var dlg = new PowerOpenDialog(
                    PowerOpenDialog.TipoArquivo.XML,
                    Utils.StringLocalizavel("BACKSTAGE_Abrir"),
                    false);

            if (dlg.Execute.Value)
            {
                using (new StackedCursorOverride(false))
                {
                    try
                    {
                        var blob = SuperBlob.GenerateBlobFromXML(dlg.FileName, type, connection, udin);
                        // A null result opens nothing and shows no message.
                        if (blob != null)
                            AbrirArquivoBlbComo(blob, true);
                    }
                    catch
                    {
                        WriteWarning("EXCEPTION_HasOpen", "HINT_HasOpen");
                        // Any exception from parsing or opening shows the generic open warning and
                        // ends the method.
                        return;
                    }
                }
            }
        }
        #endregion

        #region Visualization Tab

        #region Charts Group

        #region Generic Charts Group

        /// <summary>
        /// Saves the checked quantities of both chart axes to the configuration, but only if at
        /// least one quantity is checked on the primary axis.
        /// </summary>
        private void btnSaveConfiguration_Click(object sender, RoutedEventArgs e)
        {
            WriteActivity("Salvar grandezas e medições no arquivo de configuração CLICLKED");
            var handler = (_avalonHandler.GetActiveDocument().Content as DorroVik.DataView.Charts.LineChartView);
            // Counts only gallery items whose content is a ToggleButton in the checked state;
            // unchecked, indeterminate and non-toggle items are ignored.
            var enabled = galleryGrandezas.Items
                .OfType<GalleryItem>()
                .Select(it => it.Content as System.Windows.Controls.Primitives.ToggleButton)
                .Where(tb => tb != null && tb.IsChecked == true)
                .Any();
            if (!enabled)
            {
                System.Windows.MessageBox.Show("Para salvar a configuração, selecione pelo menos uma grandeza no eixo primário.", "Aviso", MessageBoxButton.OK,
                                                                                       MessageBoxImage.Asterisk);
                return;
            }

            // Primary is saved before secondary; the secondary axis is saved even when none of its
            // quantities is checked.
            handler.SaveActiveQuantities(DorroVik.DataView.Charts.LineChartView.Axis.Primary, this.galleryGrandezas);
            handler.SaveActiveQuantities(DorroVik.DataView.Charts.LineChartView.Axis.Secondary, this.galleryGrandezasSecundario);
            System.Windows.MessageBox.Show("Configuração salva com sucesso.", "Aviso", MessageBoxButton.OK,
                                                                                   MessageBoxImage.Asterisk);
        }

        /// <summary>
        /// Restores saved quantities onto the chart from GetActiveContent, unlike the other chart
        /// handlers, which use GetActiveDocument. If nothing is saved for the primary axis, it
        /// falls back to plotting the first data column.
        /// </summary>
        private void btnLoadConfiguration_Click(object sender, RoutedEventArgs e)
        {
            WriteActivity("Carregar grandezas e medições do arquivo de configuração CLICKED");
            var handler = (_avalonHandler.GetActiveContent().Content as DorroVik.DataView.Charts.LineChartView);
            bool primaryLoaded = handler.loadQuantitiesAndMeasurements(DorroVik.DataView.Charts.LineChartView.Axis.Primary, this.galleryGrandezas);
            // A secondary selection is applied only if one was saved and the secondary gallery is
            // visible; otherwise the user is told to open that axis first, and the primary result
            // stays in place.
            bool hadSecondarySaved = !string.IsNullOrEmpty(Properties.Settings.Default.SecondaryActiveQuantities);
            bool secondaryVisible = (this.galleryGrandezasSecundario.Visibility == Visibility.Visible);
            if (hadSecondarySaved)
            {
                if (!secondaryVisible)
                    System.Windows.MessageBox.Show("Para carregar as grandezas salvas no eixo secundário, abra o eixo secundário primeiro.", "Aviso", MessageBoxButton.OK,
                                                                                       MessageBoxImage.Asterisk);
                else
                    handler.loadQuantitiesAndMeasurements(DorroVik.DataView.Charts.LineChartView.Axis.Secondary, this.galleryGrandezasSecundario);
            }
            // The fallback runs only when the saved primary setting is empty and loading reported
            // failure. CreateChartLine is called even if firstHeader is empty; in that case the
            // gallery loop below is skipped.
            if (string.IsNullOrEmpty(Properties.Settings.Default.PrimaryActiveQuantities) && !primaryLoaded)
            {
                string firstHeader = handler._LineChartHandler.GetFirstHeaderName();
                handler.CreateChartLine(firstHeader, DorroVik.DataView.Charts.LineChartView.Axis.Primary, true);
                if (!string.IsNullOrEmpty(firstHeader))
                {
                    // Finds the toggle button whose DataContext string equals the first header and
                    // checks it so the gallery matches the plotted line; the search stops at the
                    // first match.
                    foreach (var gi in galleryGrandezas.Items.OfType<GalleryItem>())
                    {
                        var tb = gi.Content as System.Windows.Controls.Primitives.ToggleButton;
                        if (tb != null)
                        {
                            string header = tb.DataContext as string;
                            if (header != null && header == firstHeader)
                            {
                                tb.IsChecked = true;
                                return;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Clears both axes, then rebuilds both galleries from the handler's EnabledLeft and
        /// EnabledRight sets so the toggles show the emptied chart.
        /// </summary>
        private void btnLimparGrandezasLinha_Click(object sender, RoutedEventArgs e)
        {
            WriteActivity("Limpar Grafico de Linhas Clicked");
            var handler = (_avalonHandler.GetActiveDocument().Content as DorroVik.DataView.Charts.LineChartView);
            handler.ClearChart(DorroVik.DataView.Charts.LineChartView.Axis.Primary);
            handler.ClearChart(DorroVik.DataView.Charts.LineChartView.Axis.Secondary);
            handler.PopulateSeriesOptions(this.galleryGrandezas, LineChartView.Axis.Primary, handler.EnabledLeft);
            handler.PopulateSeriesOptions(this.galleryGrandezasSecundario, LineChartView.Axis.Secondary, handler.EnabledRight);
        }

        private void btnShowDiscontinuity_Click(object sender, RoutedEventArgs e)
        {
            WriteActivity("Exibir descontinuidades Clicked");
            var handler = (_avalonHandler.GetActiveDocument().Content as DorroVik.DataView.Charts.LineChartView);
            // The button's checked state is passed straight through; IsChecked.Value expects the
            // button to be either checked or unchecked.
            handler.ShowDiscontinuities(btnShowDiscontinuity.IsChecked.Value);
        }

        private void btnShowInvalidRecords_Click(object sender, RoutedEventArgs e)
        {
            WriteActivity("Exibir registros inválidos Clicked");
            var handler = (_avalonHandler.GetActiveDocument().Content as DorroVik.DataView.Charts.LineChartView);
            handler.ShowInvalidRecords(btnShowInvalidRecords.IsChecked.Value);
        }
        private void btnShowSamples_Click(object sender, RoutedEventArgs e)
        {
            WriteActivity("Exibir registros inválidos Clicked");
            var handler = (_avalonHandler.GetActiveDocument().Content as DorroVik.DataView.Charts.LineChartView);
            handler.ShowSamples(btnShowSamples.IsChecked.Value);
        }

        private void btnShowCycleAnnotation_Click(object sender, RoutedEventArgs e)
        {
            WriteActivity("Exibir marca de distúrbio");
            var handler = (_avalonHandler.GetActiveDocument().Content as DorroVik.DataView.Charts.CycleChart);
            // These cycle-chart handlers read the state from the sender cast to SwitchToggleButton
            // rather than from a named field, so they only work when wired to such a button.
            handler.ShowAnnotation((sender as DorroVik.Controls.SwitchToggleButton).IsChecked.Value);
        }

        private void btnEnableCounting_Click(object sender, RoutedEventArgs e)
        {
            WriteActivity("Habilitar para marcação no gráfico");
            var handler = (_avalonHandler.GetActiveDocument().Content as DorroVik.DataView.Charts.CycleChart);
            handler.EnableCounting((sender as DorroVik.Controls.SwitchToggleButton).IsChecked.Value);
        }

        private void btnShowRanges_Click(object sender, RoutedEventArgs e)
        {
            WriteActivity("Habilitar faixas de conformidade Clicked");
            var handler = _avalonHandler.GetActiveDocument().Content as DorroVik.DataView.Charts.LineChartView;
            // Casts the active document to LineChartView and passes the btnShowRange state to
            // ShowRanges.
            handler.ShowRanges(btnShowRange.IsChecked.Value);
        }

        #endregion Generic Charts Group

        #region Harmonics View Group

        /// <summary>
        /// The three parity buttons share one sequence: set visible orders (Even, Both or Odd),
        /// call UpdateUI, then AutoFit so the axes fit the orders now shown.
        /// </summary>
        private void btnMostrarPares_Click(object sender, RoutedEventArgs e)
        {
            WriteActivity("Mostrar Pares Clicked");

            using (new StackedCursorOverride(false))
            {
           
                var harmonicHandler = _avalonHandler.GetActiveDocument().Content as HarmonicMemberChartView;
                if (harmonicHandler != null)
                {
                    harmonicHandler.SetOrdersVisibleByParity(Parity.Even);
                    harmonicHandler.UpdateUI();
                    harmonicHandler.AutoFit();
                  
                }
            }


        }

        private void btnMostrarTodas_Click(object sender, RoutedEventArgs e)
        {
            WriteActivity("Mostrar Todas Clicked");

            using (new StackedCursorOverride(false))
            {
                var harmonicHandler = _avalonHandler.GetActiveDocument().Content as HarmonicMemberChartView;
                if (harmonicHandler != null)
                {
                    harmonicHandler.SetOrdersVisibleByParity(Parity.Both);
                    harmonicHandler.UpdateUI();
                    harmonicHandler.AutoFit();
                }
            }



        }


        private void btnMostrarImpares_Click(object sender, RoutedEventArgs e)
        {
            WriteActivity("Mostrar Impares Clicked");

            using (new StackedCursorOverride(false))
            {
                var harmonicHandler = _avalonHandler.GetActiveDocument().Content as HarmonicMemberChartView;
                if (harmonicHandler != null)
                {
                    harmonicHandler.SetOrdersVisibleByParity(Parity.Odd);
                    harmonicHandler.UpdateUI();
                    harmonicHandler.AutoFit();
                 
                }
            }

        }

        /// <summary>
        /// Steps the harmonic view one record back; unlike the parity buttons there is no AutoFit,
        /// so the axis scale is kept between records.
        /// </summary>
        private void btnVoltarRegistro_Click(object sender, RoutedEventArgs e)
        {
            WriteActivity("Voltar Registro Clicked");
            var harmonicHandler = _avalonHandler.GetActiveDocument().Content as HarmonicMemberChartView;
            if (harmonicHandler != null)
            {
                harmonicHandler.Shifting(DorroVik.DataView.Charts.Direction.Negative);
                harmonicHandler.UpdateUI();
           
            }
        }

        private void btnAvancarRegistro_Click(object sender, RoutedEventArgs e)
        {
            WriteActivity("Avançar Registro Clicked");
            var harmonicHandler = _avalonHandler.GetActiveDocument().Content as HarmonicMemberChartView;
            if (harmonicHandler != null)
            {
                harmonicHandler.Shifting(DorroVik.DataView.Charts.Direction.Positive);
                harmonicHandler.UpdateUI();
              
            }
        }

        private void btnAlternateHarmonicsAvg_Click(object sender, RoutedEventArgs e)
        {
            WriteActivity("Alternate Harmonic Avg Clicked");
            // The average button passes 1 to ChangeChart, while the value button below passes 0;
            // both then refresh the view.
            int type = 1;

            using (new StackedCursorOverride(false))
            {

                var harmonicHandler = _avalonHandler.GetActiveDocument().Content as HarmonicMemberChartView;
                if (harmonicHandler != null)
                {
                    harmonicHandler.ChangeChart(type);
                    harmonicHandler.UpdateUI();
                }
            }
        }

        private void btnAlternateHarmonicsVal_Click(object sender, RoutedEventArgs e)
        {
            WriteActivity("Alternate Harmonic Val Clicked");
            using (new StackedCursorOverride(false))
            {

                int type = 0;

                var harmonicHandler = _avalonHandler.GetActiveDocument().Content as HarmonicMemberChartView;
                if (harmonicHandler != null)
                {
                    harmonicHandler.ChangeChart(type);
                    harmonicHandler.UpdateUI();
                }
                
            }
        }

        /// <summary>
        /// Resets the harmonic view to its default orders, copies the resulting ViewOrders into the
        /// text box that belongs to the clicked button (IHarm or general harmonics), then applies
        /// them.
        /// </summary>
        private void btnChartPatterns_Click(object sender, RoutedEventArgs e)
        {
            var harmonicHandler = _avalonHandler.GetActiveDocument().Content as HarmonicMemberChartView;
            if (harmonicHandler != null)
            {
                harmonicHandler.SetDefaultText();
                (sender == btnChartPatternsIHarm ? txtChartIHarm : txtChartHarmonics).Text = harmonicHandler.ViewOrders;
                bool success = harmonicHandler.ChangeOrders();

                if (success)
                    harmonicHandler.UpdateUI();
                else
                {

                    // A failed ChangeOrders is reported as an expected parse error with a code
                    // built from the Charts module, the Parse operation and InvalidOperation.
                    var parseGenericError = StatusServices.ErrorStatus.GetErrorCode(StatusServices.ErrorCodes.Modules.Charts
                                                                                            , StatusServices.ErrorCodes.Operations.Parse
                                                                                            , StatusServices.ErrorCodes.Error.InvalidOperation, StatusServices.ErrorStatus.ErrorSeverity.Expected);
                    WriteError("ERROR_InvalidOperation", "ERROR_ParseIncorreto_Desc", StatusServices.ErrorStatus.ErrorSeverity.Expected, parseGenericError);
                }
            }
            
        }

        /// <summary>
        /// Works in the opposite direction from btnChartPatterns_Click: the text from the clicked
        /// button's own box becomes ViewOrders, and the same parse-error report follows on failure.
        /// </summary>
        private void btnChartApplyChanges_Click(object sender, RoutedEventArgs e)
        {
            var harmonicHandler = _avalonHandler.GetActiveDocument().Content as HarmonicMemberChartView;
            if (harmonicHandler != null)
            {
                harmonicHandler.ViewOrders = (sender == btnChartApplyChangesIHarm ? txtChartIHarm : txtChartHarmonics).Text;
                bool success = harmonicHandler.ChangeOrders();

                if (success)
                    harmonicHandler.UpdateUI();
                else
                {

                    var parseGenericError = StatusServices.ErrorStatus.GetErrorCode(StatusServices.ErrorCodes.Modules.Charts
                                                                                            , StatusServices.ErrorCodes.Operations.Parse
                                                                                            , StatusServices.ErrorCodes.Error.InvalidOperation, StatusServices.ErrorStatus.ErrorSeverity.Expected);
                    WriteError("ERROR_InvalidOperation", "ERROR_ParseIncorreto_Desc", StatusServices.ErrorStatus.ErrorSeverity.Expected, parseGenericError);
                }
            }
        }

        /// <summary>
        /// THD display is driven by the checked and unchecked events rather than by click; each
        /// sets ShowDistortion and redraws the chart.
        /// </summary>
        private void btnShowTHD_Checked(object sender, RoutedEventArgs e)
        {
            var harmonicHandler = _avalonHandler.GetActiveDocument().Content as HarmonicMemberChartView;
            if (harmonicHandler != null)
            {
                harmonicHandler.ShowDistortion = true;
                harmonicHandler.RefreshChart();
            }
        }

        private void btnShowTHD_Unchecked(object sender, RoutedEventArgs e)
        {
            var harmonicHandler = _avalonHandler.GetActiveDocument().Content as HarmonicMemberChartView;
            if (harmonicHandler != null)
            {
                harmonicHandler.ShowDistortion = false;
                harmonicHandler.RefreshChart();
            }
        }

        #endregion Harmonic View Group

        #region PF View Group
        private void btnAtualizarkVAr_Click(object sender, RoutedEventArgs e)
        {
            var pfHandler = _avalonHandler.GetActiveDocument().Content as DorroVik.DataView.Charts.PFChartView;
            // Plots a simulated series from the current kVAr spinner value on the active power
            // factor chart.
            pfHandler.PlotSimulatedkVAr(spinPFkVAr.Value);
        }

        private void btnRemoverSimulacaokVAr_Click(object sender, RoutedEventArgs e)
        {
            var pfHandler = _avalonHandler.GetActiveDocument().Content as DorroVik.DataView.Charts.PFChartView;
            pfHandler.RemoveSimulatedSeries();
        }

        private void btnLimparGrandezasPF_Click(object sender, RoutedEventArgs e)
        {
            WriteActivity("Limpar Grafico de Fator de Potência Clicked");
            // Clears the power factor chart and repopulates its quantity gallery so no toggle
            // stays checked for a removed series.
            var handler = (_avalonHandler.GetActiveDocument().Content as DorroVik.DataView.Charts.PFChartView);
            handler.ClearChart();
            handler.PopulateSeriesOptions(this.galleryGrandezasPFChart);
        }

        private void spin_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            WriteActivity("spinner Changed");
            var pfHandler = _avalonHandler.GetActiveDocument().Content as DorroVik.DataView.Charts.PFChartView;
            // Leaves early when no power factor chart is active, since the value change can occur
            // with another document in front.
            if (pfHandler == null)
                return;
            var spinner = sender as Spinner;
            // Each spinner wired here must carry a PFType in its Tag; the cast chooses which
            // reference limit the new value adjusts.
            pfHandler.AdjustReferenceRange(spinner.Value, (DataView.Charts.PFType)spinner.Tag);
        }

        private void btnShowReferenceRange_Click(object sender, RoutedEventArgs e)
        {
            WriteActivity("Show reference range Clicked");
            var handler = (_avalonHandler.GetActiveDocument().Content as DorroVik.DataView.Charts.PFChartView);
            // Passes the btnShowReferenceRange state to ShowReferenceRange, then refreshes the
            // view through UpdateUI.
            handler.ShowReferenceRange(btnShowReferenceRange.IsChecked.Value);

            if (handler != null)
            {
                handler.UpdateUI();
            }

        }
        /// <summary>
        /// Turning generation on recomputes the mode range before the chart is redrawn and the UI
        /// refreshed; the unchecked handler below follows the same order with false.
        /// </summary>
        private void btnShowGeneration_Checked(object sender, RoutedEventArgs e)
        {
            WriteActivity("Show Generation checked");

            var handler = (_avalonHandler.GetActiveDocument().Content as DorroVik.DataView.Charts.PFChartView);

            if (handler != null)
            {
                handler.ShowGeneration = true;
                handler.ShowModeRange();
                handler.RefreshChart();
                handler.UpdateUI();
            }
        }

        private void btnShowGeneration_Unchecked(object sender, RoutedEventArgs e)
        {
            WriteActivity("Show Generation unchecked");

            var handler = (_avalonHandler.GetActiveDocument().Content as DorroVik.DataView.Charts.PFChartView);

            if (handler != null)
            {
                handler.ShowGeneration = false;
                handler.ShowModeRange();
                handler.RefreshChart();
                handler.UpdateUI();
            }
        }




        #endregion PF View Group

        #endregion

        #endregion

        #endregion
    }
}
