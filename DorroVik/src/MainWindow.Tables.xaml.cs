/*
 * Handles the ribbon buttons and view events for table documents in the main window: choosing
 * columns, filtering lines by time range or by validity, converting the observation interval,
 * opening tables from a file or a blob, and exporting to CSV, TXT and XML. Most handlers read the
 * active document from _avalonHandler and cast its content to TableView, so a table must be the
 * active document. Opening a table attaches view_Loaded, view_Closed, view_Selected and
 * view_Deselected to the new view. Loaded and Selected refill the shared ribbon controls from that
 * view, and Deselected and Closed switch the ribbon tab.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Runtime.Remoting.Contexts;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media.TextFormatting;
using System.Windows.Threading;
using Fluent;
using DorroVik.Data;
using DorroVik.DataView;
using DorroVik.DataView.Charts;
using DorroVik.DataView.Reports;
using DorroVik.DataView.Tables;
using DorroVik.Eventos;
using DorroVik.Properties;
using DorroVik.StatusServices;
using Xceed.Wpf.Toolkit.Primitives;

namespace DorroVik
{
    /// <summary>
    /// Lógica interna para MainWindow.xaml
    /// </summary>
    public partial class MainWindow : RibbonWindow, INotifyPropertyChanged
    {
        #region Buttons Events

        #region TableButtons

        /// <summary>
        /// Switches off the saved column configuration for the active table's type while the user
        /// chooses columns, then switches it back on. For HARMONICS with ConfigHarmonicos true, the
        /// flag is false during FilterColumns, and afterwards the flag is set true again and
        /// XMLConfigHarmonicos is written back with the remembered path.
        /// </summary>
        private void btnModificarColunas_Click(object sender, RoutedEventArgs e)
        {
            // isConfigSaved records whether the type had a saved configuration, and so whether the
            // second switch must restore it. path stays empty unless the flag was true.
            bool isConfigSaved = true;
            string path = "";
            
            WriteActivity("Modificar Colunas Clicked");
            //setting up the columns to be shown
            var view = _avalonHandler.GetActiveDocument().Content as TableView;

            //clear the last catched error message to be reused
            Utils.ClearStatus();

            //the saved column configuration of the table type is disabled while the columns are chosen
            switch (view.CurrentType)
            {
                // Each case copies the flag. The path is read and the flag cleared only when the
                // flag was true.
                case TableType.MEASURES:
                    isConfigSaved = Settings.Default.ConfigMedidas;
                    if (isConfigSaved)
                    {
                        path = Settings.Default.XMLConfigMedidas;
                        Settings.Default.ConfigMedidas = false;
                    }
                    break;
                case TableType.HARMONICS:
                    isConfigSaved = Settings.Default.ConfigHarmonicos;
                    if (isConfigSaved)
                    {
                        path = Settings.Default.XMLConfigHarmonicos;
                        Settings.Default.ConfigHarmonicos = false;
                    }
                    break;
                case TableType.FLICKER:
                    isConfigSaved = Settings.Default.ConfigFlutuacaoTensao;
                    if (isConfigSaved)
                    {
                        path = Settings.Default.XMLConfigFlutuacaoTensao;
                        Settings.Default.ConfigFlutuacaoTensao = false;
                    }
                    break;
                case TableType.DISTURBANCES:
                    isConfigSaved = Settings.Default.ConfigDisturbioTensao;
                    if (isConfigSaved)
                    {
                        path = Settings.Default.XMLConfigDisturbioTensao;
                        Settings.Default.ConfigDisturbioTensao = false;
                    }
                    break;
                case TableType.WAVEFORM:
                    isConfigSaved = Settings.Default.ConfigOscilografia;
                    if (isConfigSaved)
                    {
                        path = Settings.Default.XMLConfigOscilografia;
                        Settings.Default.ConfigOscilografia = false;
                    }
                    break;
                case TableType.CYCLE:
                    isConfigSaved = Settings.Default.ConfigCicloaCiclo;
                    if (isConfigSaved)
                    {
                        path = Settings.Default.XMLConfigCicloaCiclo;
                        Settings.Default.ConfigCicloaCiclo = false;
                    }
                    break;
                case TableType.INRUSH:
                    isConfigSaved = Settings.Default.ConfigDisturbioCorrente;
                    if (isConfigSaved)
                    {
                        path = Settings.Default.XMLConfigDisturbioCorrente;
                        Settings.Default.ConfigDisturbioCorrente = false;
                    }
                    break;
                case TableType.DEMAND:
                    isConfigSaved = Settings.Default.ConfigDemanda;
                    if (isConfigSaved)
                    {
                        path = Settings.Default.XMLConfigDemanda;
                        Settings.Default.ConfigDemanda = false;
                    }
                    break;
                case TableType.INTERHARMONICS:
                    isConfigSaved = Settings.Default.ConfigInterharmonicos;
                    if (isConfigSaved)
                    {
                        path = Settings.Default.XMLConfigInterharmonicos;
                        Settings.Default.ConfigInterharmonicos = false;
                    }
                    break;
                // Any other table type has no saved configuration to suspend, so nothing is
                // cleared here and nothing is restored afterwards.
                default:
                    isConfigSaved = false;
                    break;
            }

            // The previous column choice is cleared before FilterColumns builds the new one.
            view.ColunasConfig.Clear();
            if (view.FilterColumns())
            {

                // Only one success message is shown, chosen in order: a saved configuration comes
                // before a loaded one, which comes before a plain column change.
                if (view.columnsSaved)
                    WriteSuccess("SALVAR_ColunasConfig");
                else if (view.columnsLoaded)
                    WriteSuccess("CARREGAR_ColunasConfig");
                else
                    WriteSuccess("TABELAS_ColunasModificadas");
            }

            // The table info bar is refreshed whether or not FilterColumns reported a change.
            grdInfoTable.UpdateTableBar();

            //restoring the saved column configuration
            if (isConfigSaved)
            {
                // The restore writes back the path remembered before FilterColumns, so any value
                // stored in that setting while the columns were being chosen is replaced.
                switch (view.CurrentType)
                {
                    case TableType.MEASURES:
                        Settings.Default.ConfigMedidas = true;
                        Settings.Default.XMLConfigMedidas = path;
                        break;
                    case TableType.HARMONICS:
                        Settings.Default.ConfigHarmonicos = true;
                        Settings.Default.XMLConfigHarmonicos = path;
                        break;
                    case TableType.FLICKER:
                        Settings.Default.ConfigFlutuacaoTensao = true;
                        Settings.Default.XMLConfigFlutuacaoTensao = path;
                        break;
                    case TableType.DISTURBANCES:
                        Settings.Default.ConfigDisturbioTensao = true;
                        Settings.Default.XMLConfigDisturbioTensao = path;
                        break;
                    case TableType.WAVEFORM:
                        Settings.Default.ConfigOscilografia = true;
                        Settings.Default.XMLConfigOscilografia = path;
                        break;
                    case TableType.CYCLE:
                        Settings.Default.ConfigCicloaCiclo = true;
                        Settings.Default.XMLConfigCicloaCiclo = path;
                        break;
                    case TableType.INRUSH:
                        Settings.Default.ConfigDisturbioCorrente = true;
                        Settings.Default.XMLConfigDisturbioCorrente = path;
                        break;
                    case TableType.DEMAND:
                        Settings.Default.ConfigDemanda = true;
                        Settings.Default.XMLConfigDemanda = path;
                        break;
                    case TableType.INTERHARMONICS:
                        Settings.Default.ConfigInterharmonicos = true;
                        Settings.Default.XMLConfigInterharmonicos = path;
                        break;
                }
            }
        }

        /// <summary>
        /// Removes the validity-only line filter by calling FilterLines(false) on the active table.
        /// Unlike the filter button, it shows no success message.
        /// </summary>
        private void btnResetLinhasSomenteValidos_Click(object sender, RoutedEventArgs e)
        {
            WriteActivity("Resetar Linhas Somente Válidos Clicked");
            // The StackedCursorOverride scope is disposed when the using block ends, even if
            // FilterLines throws.
            using (new StackedCursorOverride(false))
            {
                var view = _avalonHandler.GetActiveDocument().Content as TableView;
                
                view.FilterLines(false);
            }
        }

        /// <summary>
        /// Moves both date pickers back to the table's first and last register. This handler calls
        /// no filter method itself.
        /// </summary>
        private void btnResetLinhas_Click(object sender, RoutedEventArgs e)
        {
            WriteActivity("Reset Linhas Clicked");

            var view = _avalonHandler.GetActiveDocument().Content as TableView;
            
            dtInicioFiltro.Value = view.GetTableInfo().FirstRegister;
            dtFinalFiltro.Value = view.GetTableInfo().LastRegister;

            WriteSuccess("TABELA_LinhasModificadas");
        }


        /// <summary>
        /// Keeps only valid lines in the active table by calling FilterLines(true), then reports
        /// success.
        /// </summary>
        private void btnFiltrarSomenteValidos_Click(object sender, RoutedEventArgs e)
        {
            WriteActivity("Filtrar Linhas Somente Válidos Clicked");
            using (new StackedCursorOverride(false))
            {
                var view = _avalonHandler.GetActiveDocument().Content as TableView;
                view.FilterLines(true);
                WriteSuccess("TABELA_LinhasModificadas");
            }
        }

        /// <summary>
        /// Filters the active table's lines to the interval set in the two date pickers. If either
        /// picker's text does not parse as a date, nothing happens.
        /// </summary>
        private void btnFiltrarLinhas_Click(object sender, RoutedEventArgs e)
        {
            WriteActivity("Filtrar Linhas Clicked");
            using (new StackedCursorOverride(false))
            {
                DateTime inicio, final;
                if (DateTime.TryParse(dtInicioFiltro.Value.ToString(), out inicio) &&
                     DateTime.TryParse(dtFinalFiltro.Value.ToString(), out final))
                {
                    var view = _avalonHandler.GetActiveDocument().Content as TableView;

                    // The interval is clamped to the table's span. For a table spanning 10:00 to
                    // 12:00 and a choice of 09:00 to 13:00, the pickers become 10:00 and 12:00
                    // before filtering.
                    if (view.GetTableInfo().FirstRegister > dtInicioFiltro.Value)
                    {
                        dtInicioFiltro.Value = view.GetTableInfo().FirstRegister;
                    }

                    if (view.GetTableInfo().LastRegister < dtFinalFiltro.Value)
                    {
                        dtFinalFiltro.Value = view.GetTableInfo().LastRegister;
                    }

                    try
                    {
                        // The filter uses the picker values after clamping. The info bar is
                        // refreshed whether or not FilterLines reports a change.
                        bool filtered = view.FilterLines((DateTime)dtInicioFiltro.Value, (DateTime)dtFinalFiltro.Value);
                        grdInfoTable.UpdateTableBar();
                        if (filtered)
                        {
                            WriteSuccess("TABELA_LinhasModificadas");
                        }
                        // The drop-down closes only when filtering does not throw.
                        btnFiltrarLinhas.IsDropDownOpen = false;
                    }
                    catch (Exception exc)
                    {
                        // Any exception from filtering is reported as an expected error in the
                        // charts module, and both pickers are reset to the table's full span. The
                        // drop-down stays open.
                        ulong code;
                        code = ErrorStatus.GetErrorCode(ErrorCodes.Modules.Charts,
                                                ErrorCodes.Operations.GraphicManipulation,
                                                ErrorCodes.Error.InvalidOperation,
                                                ErrorStatus.ErrorSeverity.Expected);
                        WriteError("ERROR_ForaTempo", "ERROR_ForaTempo", ErrorStatus.ErrorSeverity.Expected, code, exc);
                        dtInicioFiltro.Value = view.GetTableInfo().FirstRegister;
                        dtFinalFiltro.Value = view.GetTableInfo().LastRegister;
                    }

                }
            }
        }

        /// <summary>
        /// Converts the active table to the observation interval chosen in the combo box. Nothing
        /// happens when no entry is selected.
        /// </summary>
        private void btnChangeBLBInterval_Click(object sender, RoutedEventArgs e)
        {
            using (new StackedCursorOverride(false))
            {
                if (cbxChangeBLBInterval.SelectedIndex != -1)
                {
                    var view = _avalonHandler.GetActiveDocument().Content as TableView;
                    // Each item is a KeyValuePair<float, string> from GetPossibleConversions,
                    // bound in view_Loaded or view_Selected. The float key is the value passed to
                    // the conversion.
                    view.ConvertObservationInterval(((KeyValuePair<float, string>)cbxChangeBLBInterval.SelectedItem).Key);

                    drpChangeBLBInterval.IsDropDownOpen = false;
                    WriteSuccess("TABELA_ConversaoSucesso");
                }
            }
        }
        #endregion


        #region FileButtons

        /// <summary>
        /// Opens a table from a file by reading it into a SuperBlob with ProtoOpen. A null blob is
        /// ignored without a message, the bool result of the blob overload is discarded, and
        /// exceptions other than IOException propagate to the caller.
        /// </summary>
        private void OpenTable(string filename, TableType type = TableType.UNDEFINED)
        {
            try
            {
                SuperBlob blob = SuperBlob.ProtoOpen(filename, true);
                if (blob != null)
                    OpenTable(blob, type);
            }
            catch (IOException)
            {
                // An IOException while reading the file becomes a warning instead of an error.
                WriteWarning("EXCEPTION_HasOpen");
            }
        }

        /// <summary>
        /// Adds a table view for the blob to the dock and wires its events. Returns true on
        /// success. Returns false after cleanup for format, null-reference and file-not-found
        /// failures, and rethrows every other exception.
        /// </summary>
        private bool OpenTable(SuperBlob blob, TableType type = TableType.UNDEFINED)
        {
            using (new StackedCursorOverride(false))
            {
                try
                {
                    // Shows the busy status through the calling thread's dispatcher and waits for
                    // that operation to finish before building the view.
                    Dispatcher.CurrentDispatcher.BeginInvoke(DispatcherPriority.Send, new Action(() => { WriteBusy("TABELA_CarregandoTabela"); })).Wait();

                    // AlreadyAdded is false until AddAvalonView succeeds, so the catch block
                    // removes a dock child only when the view was actually added.
                    AlreadyAdded = false;
                    IAvalonView View = DataView.AvalonUI.AddTable(blob, type);

                    _avalonHandler.AddAvalonView(View as IAvalonView);
                    AlreadyAdded = true;

                    // The handlers are attached before OnLoad is called, so a Loaded event raised
                    // during OnLoad reaches view_Loaded.
                    View.Loaded += view_Loaded;
                    View.Closed += view_Closed;
                    View.Selected += view_Selected;
                    View.Deselected += view_Deselected;

                    (View as TableView).OnLoad(View, new RoutedEventArgs());

                    // The view field keeps the most recently opened table.
                    // UnregisterViewTableEvents detaches handlers only from that one.
                    view = (TableView)View;

                    return true;
                }
                catch (Exception ex)
                {
                    if (AlreadyAdded)
                    {
                        // The catch block assumes the failed view is the last child of the dock
                        // and removes it by index.
                        _avalonHandler.RemoveDock(_avalonHandler.Children.Count - 1);
                    }

                    // If the container can be torn down, the main grid is cleared too.
                    if (_avalonHandler.TryDestroyingContainer())
                    {
                        ClearMainGrid();
                    }

                    if (ex is FormatException)
                    {
                        WriteWarning("WARNING_TabelaDados");
                    }
                    else if (ex is NullReferenceException)
                    {
                        // A NullReferenceException thrown anywhere in the try block, including
                        // inside an event handler, is reported as an invalid blob.
                        WriteWarning("ERROR_BlobInvalido");
                    }
                    else if (ex is FileNotFoundException)
                    {
                        WriteWarning("ERROR_XmlConfigFileNotFound");
                    }
                    else
                    {
                        // Any other exception is rethrown with its stack trace intact, after the
                        // dock has already been cleaned up.
                        throw;
                    }
                    return false;
                }
            }
        }

        /// <summary>
        /// Detaches the four handlers attached in OpenTable from the table held in the view field.
        /// It must list the same events as the wiring there.
        /// </summary>
        private void UnregisterViewTableEvents()
        {
            view.Loaded -= view_Loaded;
            view.Closed -= view_Closed;
            view.Selected -= view_Selected;
            view.Deselected -= view_Deselected;
        }

        /// <summary>
        /// Runs when a table view finishes loading. It copies the view's state into the shared
        /// ribbon controls and rebuilds the custom report menu for its data source.
        /// </summary>
        private void view_Loaded(object sender, RoutedEventArgs e)
        {
            TableView tableview = sender as TableView;

            // Showing discontinuities is turned off for cycle, waveform, inrush and disturbance
            // tables, and turned on for every other type.
            if (tableview.CurrentType == TableType.CYCLE || tableview.CurrentType == TableType.WAVEFORM || tableview.CurrentType == TableType.INRUSH || tableview.CurrentType == TableType.DISTURBANCES)
                btnMostrarDescontinuidades.IsEnabled = false;
            else
                btnMostrarDescontinuidades.IsEnabled = true;

            grdInfoTable.SetDataSource(tableview.GetDataSource());
            // Time filtering is available only when the view says it can be filtered by time.
            btnFiltrarLinhas.IsEnabled = tableview.IsTimeFilterable();

            //Ajusta a exibição das datas para o primeiro e último registro
            dtInicioFiltro.Value = tableview.GetTableInfo().FirstRegister;
            dtFinalFiltro.Value = tableview.GetTableInfo().LastRegister;

            EnableButtons(tableview);
            WriteSuccess("TABELA_AbertaSucesso");

            //Mostrar Descontinuidades
            btnMostrarDescontinuidades.IsChecked = tableview.AreDiscontinuitiesShown;
            // These window properties mirror the view's discontinuity state so the bindings on the
            // ribbon stay in step with the table.
            IsShowingDiscontinuities = tableview.AreDiscontinuitiesShown;
            HasDiscontinuities = tableview.HasDiscontinuities;



            //dynamically adding the possible conversions
            cbxChangeBLBInterval.ItemsSource = tableview.GetPossibleConversions();
            // DisplayMemberPath shows the string half of each conversion pair.
            // btnChangeBLBInterval_Click reads the float key.
            cbxChangeBLBInterval.DisplayMemberPath = "Value";

            // The first conversion is preselected only when the table offers at least one.
            if (cbxChangeBLBInterval.Items.Count > 0)
            {
                cbxChangeBLBInterval.SelectedIndex = 0;
            }

            ((IAvalonView)tableview).DocumentContent?.Focus();

            // The custom report menu is cleared before one new settings panel is added, so it
            // never holds panels for more than one table.
            btnCustomReportOpen.Items.Clear();
            var customreport = new CustomReportSettingsInterface(tableview.GetDataSource());
            btnCustomReportOpen.Items.Add(customreport);

            // Brings the table operations tab forward for a load.
            SelectTab(tabelasGroup, tabTabelasOperacoes, ActionTab.Load);
        }
        /// <summary>
        /// Refreshes the shared ribbon controls when a table becomes the selected document. It does
        /// the same refresh as view_Loaded, except that the discontinuities button's enabled state,
        /// the success message and the custom report menu are left as they were.
        /// </summary>
        private void view_Selected(object sender, EventArgs e)
        {
            TableView view = sender as TableView;

            btnFiltrarLinhas.IsEnabled = view.IsTimeFilterable(); ;
            //Ajusta a exibição das datas para o primeiro e último registro
            dtInicioFiltro.Value = view.GetTableInfo().FirstRegister;
            dtFinalFiltro.Value = view.GetTableInfo().LastRegister;
            grdInfoTable.SetDataSource(view.GetDataSource());

            //Mostrar Descontinuidades
            btnMostrarDescontinuidades.IsChecked = view.AreDiscontinuitiesShown;
            IsShowingDiscontinuities = view.AreDiscontinuitiesShown;
            HasDiscontinuities = view.HasDiscontinuities;

            //dynamically adding the possible conversions
            cbxChangeBLBInterval.ItemsSource = view.GetPossibleConversions();
            cbxChangeBLBInterval.DisplayMemberPath = "Value";

            if (cbxChangeBLBInterval.Items.Count > 0)
            {
                cbxChangeBLBInterval.SelectedIndex = 0;
            }

            EnableButtons(view);

            ((IAvalonView)view).DocumentContent?.Focus();

            SelectTab(tabelasGroup, tabTabelasOperacoes, ActionTab.Select);
        }
        /// <summary>
        /// Lets SelectTab react to the table losing focus.
        /// </summary>
        private void view_Deselected(object sender, EventArgs e)
        {
            SelectTab(tabelasGroup, tabTabelasOperacoes, ActionTab.Deselect);
        }
        /// <summary>
        /// Detaches the info bar from the closed table's data source, switches the tab and clears
        /// the status text.
        /// </summary>
        private void view_Closed(object sender, EventArgs e)
        {
            grdInfoTable.SetDataSource(null);
            SelectTab(tabelasGroup, tabTabelasOperacoes, ActionTab.Close);
            Utils.ClearStatus();
        }

        /// <summary>
        /// Enables only the menu items that apply to the view's observation types, and sets the
        /// visibility of the export buttons.
        /// </summary>
        private void EnableButtons(TableView view)
        {
            // tipos is a flag set. A menu item's type is present only when all of its bits are set
            // in tipos.
            ObservationType tipos = view.GetObservationTypes();

            btnAlternateTable.IsEnabled = false;
            //Loop para habilitar os botões somente pertinentes ao tipo da mesma
            foreach (Fluent.MenuItem item in btnAlternateTable.Items)
            {
                if (item.Tag != null)
                {
                    ObservationType tipo = (ObservationType)item.Tag;
                    // An alternate-table item is enabled when the view has its observation type
                    // and it is not the table already shown. With flags for A and B while A's
                    // table is shown, the A item is disabled and the B item enabled.
                    item.IsEnabled = (tipos & tipo) == tipo && view.CurrentType != Utils.dicTableType[tipo];
                    // The drop-down is enabled when at least one of its items is.
                    btnAlternateTable.IsEnabled |= item.IsEnabled;
                }
            }

            // Each export button's Tag holds the ValidTableTypes it supports. The button is
            // collapsed for any other table type.
            btnExportarParaXML.Visibility = (btnExportarParaXML.Tag as ValidTableTypes).Contains(view.CurrentType) ? Visibility.Visible : Visibility.Collapsed;

            btnExportarParaComtrade.Visibility = (btnExportarParaComtrade.Tag as ValidTableTypes).Contains(view.CurrentType) ? Visibility.Visible : Visibility.Collapsed;

            SetVisibleItems(btnCriarGraficoTabela, tipos, view);
            SetVisibleItems(btnCriarRelatorioTabela, tipos, view);
        }

        /// <summary>
        /// Enables the chart or report menu items whose rule list in Tag matches the view. The
        /// parent button is enabled when any item is.
        /// </summary>
        private void SetVisibleItems(DropDownButton btn, ObservationType types, TableView view)
        {
            btn.IsEnabled = false;
            foreach (Fluent.MenuItem mnu in btn.Items)
            {
                bool rules = false;
                // A Tag that is not a List<object> leaves the item disabled.
                if (mnu.Tag != null && mnu.Tag is List<object>)
                {
                    List<object> lstRules = mnu.Tag as List<object>;
                    // The list may start with a ChartOperation, and the remaining entries are
                    // ObservationType values. Without a leading operator, Or is used and the loop
                    // starts at index 0.
                    bool BoolRules = lstRules[0] is ChartOperation;
                    ChartOperation chop = BoolRules ? (ChartOperation)lstRules[0] : ChartOperation.Or;

                    // Or starts from false and And starts from true. Any other operator starts
                    // from true and is never changed by the loop, so it leaves the item enabled.
                    rules = chop != ChartOperation.Or;

                    for (int k = BoolRules ? 1 : 0; k < lstRules.Count; k++)
                    {
                        ObservationType tipo = (ObservationType)lstRules[k];

                        if (chop == ChartOperation.Or)
                        {
                            // Or: the item is enabled when any listed type is present in the flags
                            // and maps to the table currently shown. For example, a list with X
                            // and Y matches a view whose flags include Y and whose table is Y's.
                            rules |= (types & tipo) == tipo && view.CurrentType == Utils.dicTableType[tipo];

                        }
                        else if (chop == ChartOperation.And)
                        {
                            // And: every listed type must be present in the flags, and some entry
                            // in the list must map to the current table type.
                            rules &= ((types & tipo) == tipo && lstRules.Exists(x => Utils.dicTableType[(ObservationType)x] == view.CurrentType));
                        }
                    }
                }

                mnu.IsEnabled = rules;
                btn.IsEnabled |= rules;
            }
        }

        /// <summary>
        /// Exports the active table to a CSV file chosen in a save dialog. Mode 10 of TXTExportMode
        /// runs the asynchronous export with progress reports. The other modes export
        /// synchronously.
        /// </summary>
        private async void btnExportarParaCSV_Click(object sender, RoutedEventArgs e)
        {
            WriteActivity("Exportar para CSV Clicked");

            TableView view = _avalonHandler.GetActiveDocument().Content as TableView;

            // The suggested name is the blob file name after its last backslash, with .blb
            // replaced by .csv, so C:\d\a.blb becomes a.csv.
            string suggestedFileName = view.GetTableInfo().FileName.Split('\\').Last().Replace(".blb", ".csv");
            // Outside mode 10, the name is built from the current date and time, the serial number
            // and the area name. Characters such as / : < > ? * are removed because they are not
            // valid in file names.
            string defaultFileName = Settings.Default.TXTExportMode == 10 ? suggestedFileName : $"{DateTime.Now.ToShortDateString()} {DateTime.Now.ToShortTimeString()}  No{view.GetTableInfo().SerialNumber} {view.GetTableInfo().AreaName}".Replace("/", "").Replace(":", "").Replace("<", "").Replace(">", "").Replace("?", "").Replace("*", "");

            PowerSaveDialog psd = new PowerSaveDialog(PowerSaveDialog.TipoArquivo.CSV, Utils.StringLocalizavel("EXPORTAR_TabelaCSV"), defaultFileName, null);

            //Tenta salvar o arquivo
            if (psd.Execute.Value)
            {
                // The cursor override stays in place across the await until the export and the
                // write finish.
                using (new StackedCursorOverride(false))
                {
                    try
                    {
                        string[] CSVText = null;
                        if (Settings.Default.TXTExportMode == 10)
                        {
                            CSVText = await view.ExportCSVAsync(progress =>
                              {
                                  WriteProgress(Utils.StringLocalizavel("MESSAGE_Export_InProgress"), "", progress);
                              });

                            // Mode 10 writes UTF-8 without a byte order mark. The other branch
                            // uses SaveTextFile's default encoding.
                            SaveTextFile(psd.FileName, CSVText, new UTF8Encoding(false));
                        }
                        else
                        {
                            CSVText = view.ExportCSV();
                            // A cancelled export (the third mode's details window) gives no lines: no file is written.
                            if (CSVText == null) return;
                            SaveTextFile(psd.FileName, CSVText);
                        }
                        
                        WriteSuccess("TABELA_ArquivoCSVGerado");
                    }
                    catch (Exception ex)
                    {
                        // Any failure during export or writing, including one after the await, is
                        // caught here and reported as an expected error with this fixed error
                        // code.
                        ulong code;

                        code = ErrorStatus.GetErrorCode(ErrorCodes.Modules.Validation,
                                            ErrorCodes.Operations.Cryptograph,
                                            ErrorCodes.Error.CryptographicError,
                                            ErrorStatus.ErrorSeverity.Expected);

                        WriteError("Error_SavingFile", "Error_SavingFile", ErrorStatus.ErrorSeverity.Expected, code, ex);
                    }
                }
            }
        }

        /// <summary>
        /// Exports the active table to a TXT file. It follows the CSV handler, except that outside
        /// mode 10 the default name is the area name, and no cursor override wraps the work.
        /// </summary>
        private async void btnExportarParaTXT_Click(object sender, RoutedEventArgs e)
        {
            WriteActivity("Exportar para TXT Clicked");

            TableView view = _avalonHandler.GetActiveDocument().Content as TableView;

            // In mode 10 the default name is the blob file name with .blb replaced by .txt.
            string suggestedFileName = view.GetTableInfo().FileName.Split('\\').Last().Replace(".blb", ".txt");
            string defaultFileName = Settings.Default.TXTExportMode == 10 ? suggestedFileName : view.GetTableInfo().AreaName;

            PowerSaveDialog psd = new PowerSaveDialog(PowerSaveDialog.TipoArquivo.TXT, Utils.StringLocalizavel("EXPORTAR_TabelaTXT"), defaultFileName, null);

            //Tenta salvar o arquivo
            if (psd.Execute.Value)
            {
                try
                {
                    string[] CSVText = null;
                    if (Settings.Default.TXTExportMode == 10)
                    {
                        CSVText = await view.ExportTXTAsync(progress =>
                        {
                            WriteProgress(Utils.StringLocalizavel("MESSAGE_Export_InProgress"), "", progress);
                        });

                        // As in the CSV export, mode 10 writes UTF-8 without a byte order mark.
                        SaveTextFile(psd.FileName, CSVText, new UTF8Encoding(false));
                    }
                    else
                    {
                        CSVText = view.ExportTXT();
                        // A cancelled export (the third mode's details window) gives no lines: no file is written.
                        if (CSVText == null) return;
                        SaveTextFile(psd.FileName, CSVText);
                    }
                    
                    WriteSuccess("TABELA_ArquivoTXTGerado");
                }
                catch (Exception ex)
                {
                    // Any exception from exporting or saving is reported with the same error code
                    // as the CSV export.
                    ulong code;

                    code = ErrorStatus.GetErrorCode(ErrorCodes.Modules.Validation,
                                            ErrorCodes.Operations.Cryptograph,
                                            ErrorCodes.Error.CryptographicError,
                                            ErrorStatus.ErrorSeverity.Expected);

                   WriteError("Error_SavingFile", "Error_SavingFile", ErrorStatus.ErrorSeverity.Expected, code, ex);
                }
            }
        }

        /// <summary>
        /// Writes the active table's data source to an XML file through ConvertBlobToUFUXml, using
        /// the area name as the default file name. This handler shows no success message of its
        /// own.
        /// </summary>
        private void btnExportarParaXML_Click(object sender, RoutedEventArgs e)
        {
            WriteActivity("Exportar para XML Clicked");

            TableView view = _avalonHandler.GetActiveDocument().Content as TableView;


            PowerSaveDialog psd = new PowerSaveDialog(PowerSaveDialog.TipoArquivo.XML, Utils.StringLocalizavel("EXPORTAR_TabelaXML"), view.GetTableInfo().AreaName, null);

            //Tenta salvar o arquivo
            if (psd.Execute.Value)
            {
                try
                {
                    // A failure during conversion is caught below and reported as an error saving
                    // the file.
                    ConvertBlobToUFUXml(view?.GetDataSource(), psd.FileName);
                }
                catch (Exception ex)
                {
                    ulong code;

                    code = ErrorStatus.GetErrorCode(ErrorCodes.Modules.Validation,
                                            ErrorCodes.Operations.Cryptograph,
                                            ErrorCodes.Error.CryptographicError,
                                            ErrorStatus.ErrorSeverity.Expected);

                    WriteError("Error_SavingFile", "Error_SavingFile", ErrorStatus.ErrorSeverity.Expected, code, ex);
                }
            }
        }

        #endregion

        #region ReportButtons


        #endregion
        #endregion
    }
}
