/*
 * Backs a preferences panel for table export in WPF. The panel supplies the separator and
 * first-column choices, keeps export settings in Settings.Default in step with the chosen export
 * mode, and turns the related controls on or off. When the combo box selects a mode,
 * ComboBox_SelectionChanged writes fixed separator, decimal, header and precision values for that
 * mode and builds a help preview. For most fixed modes it also calls ClearColummnsConfig, which
 * saves the eight per-category XML configuration paths and then resets them. Choosing the custom
 * mode (index 7) restores those saved paths. The checkbox, toggle and button handlers edit the
 * same settings one category at a time.
 */
using DorroVik.Properties;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using PowerReport;

namespace DorroVik.Backstage.Preferences
{
    /// <summary>
    /// Interaction logic for TableTab.xaml
    /// </summary>
    public partial class TableTab : StackPanel
    {
        /// <summary>
        /// Static, so every TableTab in the process shares it. Only the first
        /// ComboBox_SelectionChanged call after start-up skips ClearColummnsConfig. That call is
        /// usually the one raised when the stored mode is first applied, so skipping it keeps the
        /// user's saved XML paths. Every call sets it to false at the end.
        /// </summary>
        public static bool firstAccess = true;
        /// <summary>
        /// Choices offered for the decimal mark. Each entry pairs a localization key with the
        /// character that is stored.
        /// </summary>
        private List<CSVSeparator> _decimalSeparatorValues = new List<CSVSeparator>
        {
            new CSVSeparator("PREF_Virgula", ','),
            new CSVSeparator("PREF_Ponto", '.')
        };
        /// <summary>
        /// Read-only list that the view binds to. The list itself can still be changed by whoever
        /// holds it.
        /// </summary>
        public List<CSVSeparator> DecimalSeparatorValues
        {
            get { return _decimalSeparatorValues; }
        }

        /// <summary>
        /// Choices for the column separator. The tab entry stores the letter 't', which is the same
        /// value case 10 of ComboBox_SelectionChanged writes to CSVSeparador.
        /// </summary>
        private List<CSVSeparator> _separatorValues = new List<CSVSeparator>
        {
            new CSVSeparator("PREF_Virgula", ','),
            new CSVSeparator("PREF_PontoEVirgula", ';'),
            new CSVSeparator("PREF_Espaco", 'e'),
            new CSVSeparator("PREF_Tabulacao", 't'),
            new CSVSeparator("PREF_BarraVertical", '|')
        };
        /// <summary>
        /// Choices for the first exported column. Each pairs a value name with a localization key.
        /// </summary>
        private List<FirstColumnOption> _firstColumnValues = new List<FirstColumnOption>
        {
            new FirstColumnOption("Date", "PREF_Date"),
            new FirstColumnOption("Time", "PREF_Hour")
        };
        public List<CSVSeparator> SeparatorValues
        {
            get { return _separatorValues; }
        }
        public List<FirstColumnOption> FirstColumnValues
        {
            get { return _firstColumnValues; }
        }

        /// <summary>
        /// Saved XML configuration paths for the eight export categories, filled by
        /// ClearColummnsConfig and read by case 7. Slot order: 0 measurements, 1 harmonics, 2
        /// interharmonics, 3 voltage fluctuation, 4 voltage disturbances, 5 current disturbances, 6
        /// oscillography, 7 cycle-by-cycle. A null slot means that category had no custom config
        /// when the save was taken.
        /// </summary>
        private string[] XmlConfigs = new string[8];

        public TableTab()
        {
            XmlConfigs.Initialize();
            PreferenceItem PREF_DecimalSeparator = new PreferenceItem();
            PreferenceItem PREF_Separator = new PreferenceItem();
            PreferenceItem PREF_FirstColumn = new PreferenceItem();
            ScrollViewer sv = new ScrollViewer() { VerticalScrollBarVisibility = ScrollBarVisibility.Auto };

            // Builds the XAML tree. The named controls that every handler below uses only exist
            // after this call.
            InitializeComponent();
        }

        /// <summary>
        /// Saves the current per-category XML paths and then resets every category to the localized
        /// default text, with its checkbox, path box and load button disabled. The save happens
        /// only while Cmedidas is enabled, which in practice means the custom mode was active.
        /// Because of that, calling this twice in a row (mode 1, then mode 2) keeps the first save
        /// and does not overwrite it with the default text. The modelo argument is not read.
        /// </summary>
        private void ClearColummnsConfig(int modelo)
        {
            if (Cmedidas.IsEnabled)
            {
                // A slot is filled only when the matching Config flag is on. For example,
                // ConfigHarmonicos true with path H and ConfigMedidas false give XmlConfigs[1] = H
                // and XmlConfigs[0] = null, so case 7 later re-checks only the harmonics box.
                XmlConfigs[0] = Settings.Default.ConfigMedidas ? Settings.Default.XMLConfigMedidas : null;
                XmlConfigs[1] = Settings.Default.ConfigHarmonicos ? Settings.Default.XMLConfigHarmonicos : null;
                XmlConfigs[2] = Settings.Default.ConfigInterharmonicos ? Settings.Default.XMLConfigInterharmonicos : null;
                XmlConfigs[3] = Settings.Default.ConfigFlutuacaoTensao ? Settings.Default.XMLConfigFlutuacaoTensao : null;
                XmlConfigs[4] = Settings.Default.ConfigDisturbioTensao ? Settings.Default.XMLConfigDisturbioTensao : null;
                XmlConfigs[5] = Settings.Default.ConfigDisturbioCorrente ? Settings.Default.XMLConfigDisturbioCorrente : null;
                XmlConfigs[6] = Settings.Default.ConfigOscilografia ? Settings.Default.XMLConfigOscilografia : null;
                XmlConfigs[7] = Settings.Default.ConfigCicloaCiclo ? Settings.Default.XMLConfigCicloaCiclo : null;
            }
            // The localized default text that marks a category with no custom XML file.
            // UpdateXMLObsOptions writes the same text.
            string msg = Utils.StringLocalizavel("CONFIG_Padrao");
            //Medicoes
            Cmedidas.IsChecked = false;
            Cmedidas.IsEnabled = false;
            medidaspath.IsEnabled = false;
            bcarregamedidas.IsEnabled = false;
            Settings.Default.XMLConfigMedidas = msg; 
            //Harmonicos
            Charmonicos.IsChecked = false;
            Charmonicos.IsEnabled = false;
            harmonicospath.IsEnabled = false;
            bcarregaharmonicos.IsEnabled = false;
            Settings.Default.XMLConfigHarmonicos = msg; 
            //Interarmonicos
            Cinterharmonicos.IsChecked = false;
            Cinterharmonicos.IsEnabled = false;
            interharmonicospath.IsEnabled = false;
            bcarregainterharmonicos.IsEnabled = false;
            Settings.Default.XMLConfigInterharmonicos = msg; 
            //Flutuacao de tensao
            Cflutuacaotensao.IsChecked = false;
            Cflutuacaotensao.IsEnabled = false;
            flutuacaotensaopath.IsEnabled = false;
            bcarregaflutuacaotensao.IsEnabled = false;
            Settings.Default.XMLConfigFlutuacaoTensao = msg; 
            //Disturbios Corrente
            Cdisturbioscorrente.IsChecked = false;
            Cdisturbioscorrente.IsEnabled = false;
            disturbioscorrentepath.IsEnabled = false;
            bcarregadisturbioscorrente.IsEnabled = false;
            Settings.Default.XMLConfigDisturbioCorrente = msg; 
            //Disturbios Tensao
            Cdisturbiostensao.IsChecked = false;
            Cdisturbiostensao.IsEnabled = false;
            disturbiostensaopath.IsEnabled = false;
            bcarregadisturbiostensao.IsEnabled = false;
            Settings.Default.XMLConfigDisturbioTensao = msg; 
            //Oscilografias
            Coscilografia.IsChecked = false;
            Coscilografia.IsEnabled = false;
            oscilografiapath.IsEnabled = false;
            bcarregaoscilografia.IsEnabled = false;
            Settings.Default.XMLConfigOscilografia = msg; 
            //Ciclo a Ciclo
            Ccicloaciclo.IsChecked = false;
            Ccicloaciclo.IsEnabled = false;
            cicloaciclopath.IsEnabled = false;
            bcarregacicloaciclo.IsEnabled = false;
            Settings.Default.XMLConfigCicloaCiclo = msg; 

        }

        /// <summary>
        /// Atualiza os valores armazenados no arquivo de configuração
        /// </summary>
        private void ComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            Settings.Default.CSVSeparateTSNow = true;
            // SelectedIndex is -1 when nothing is selected. That index, and any index without a
            // case below, keeps only the writes made before the switch.
            int selected = (sender as ComboBox).SelectedIndex;
            // The mode index is saved as the export mode before any case runs, so the setting
            // follows the combo box even for modes that change nothing else.
            Settings.Default.TXTExportMode = selected;

            // Turned back on first so that case 6, which never touches it, leaves it enabled.
            // Every other listed case then sets it explicitly.
            if (!PREF_SeparateColumnsDateTime.IsEnabled)
                PREF_SeparateColumnsDateTime.IsEnabled = true;
            switch (selected)
            {
                // Fixed format: ';' separators, ',' decimals, no header, no separate timestamp and
                // 2 decimal places. All related controls are locked.
                case 0://padrão
                       //powermanager tem as configs ocultadas
                    Settings.Default.CSVSeparador = ';';
                    Settings.Default.CSVDecimal = ',';
                    Settings.Default.CSVInsertHeader = false;
                    Settings.Default.CSVSeparateTSNow = false;
                    Settings.Default.NumCasasDecimaisExport = 2;

                    //configs fixas
                    LABEL_SeparadorCSV.IsEnabled = false;
                    LABEL_SeparadorDecimais.IsEnabled = false;
                    PREF_InsertHeader.IsEnabled = false;
                    PREF_SeparateColumnsDateTime.IsEnabled = false;

                    // The help hint previews the file layout for the chosen mode, here a notice
                    // that there is no header.
                    PREF_ModoDeExportacao.HelpHint = Utils.StringLocalizavel("LABEL_Semcabecalho");
                    // Leaving custom mode clears the per-category XML paths, except on the very
                    // first selection.
                    if (!firstAccess)
                        ClearColummnsConfig(selected);
                    break;
                case 1:
                    Settings.Default.CSVInsertHeader = true;
                    Settings.Default.CSVSeparador = ';';
                    Settings.Default.CSVDecimal = ',';
                    // A separate timestamp column is allowed only when neither standard names nor
                    // all columns is fixed. For example, StandardNames false and AllColumns true
                    // give false.
                    Settings.Default.CSVSeparateTSNow = !Settings.Default.TXTExportUseStandardNames && !Settings.Default.TXTExportUseAllColumns;//se não estiver fixo, dá pra alterar

                    //configs fixas
                    LABEL_SeparadorCSV.IsEnabled = false;
                    LABEL_SeparadorDecimais.IsEnabled = true;
                    LABEL_SelectFirstColumn.IsEnabled = false;
                    PREF_SeparateColumnsDateTime.IsEnabled = false;
                    PREF_InsertHeader.IsEnabled = true;
                    Settings.Default.NumCasasDecimaisExport = 2;
                    // The preview is a tab-led header block followed by the list of visible
                    // columns. Modes 2 to 5 and 8 build it the same way.
                    PREF_ModoDeExportacao.HelpHint = 
                                     "\t" + Utils.StringLocalizavel("LABEL_Header") +
                                     "\n<Número de Controle>\nTotal de registros:\nIdentificação:\nSN:\n\n";
                    PREF_ModoDeExportacao.HelpHint +=
                        "\t" + Utils.StringLocalizavel("TABELA_ColunasVisiveis") +
                        "\nData | Hora | V_A | V_B | V_C | VminA | VminB | VmaxA | VmaxB | VmaxC | Hz";

                    if (!firstAccess)
                        ClearColummnsConfig(selected);
                    break;

                // Same fixed separators and header as mode 1, but with its own header and column
                // preview.
                case 2://matlab e twincat
                    Settings.Default.CSVInsertHeader = true;
                    Settings.Default.CSVSeparateTSNow = !Settings.Default.TXTExportUseStandardNames && !Settings.Default.TXTExportUseAllColumns;//se não estiver fixo, dá pra alterar
                    Settings.Default.CSVSeparador = ';';
                    Settings.Default.CSVDecimal = ',';
                    //configs fixas
                    LABEL_SeparadorCSV.IsEnabled = false;
                    LABEL_SeparadorDecimais.IsEnabled = true;
                    LABEL_SelectFirstColumn.IsEnabled = false;
                    PREF_InsertHeader.IsEnabled = true;
                    PREF_SeparateColumnsDateTime.IsEnabled = false;
                    Settings.Default.NumCasasDecimaisExport = 2;
                    PREF_ModoDeExportacao.HelpHint =
                                 "\t" + Utils.StringLocalizavel("LABEL_Header") +
                                 "\nFabricante: Modelo: Versão:\nNúmero de série do equipamento:\nCódigo local: Nº de registros: Intervalo de registros:\nIntervalo de amostragem:\nInício: Fim:\nRelação TP: Ligação: Relação TC:\nV1max: V1min:\nV2max: V2min:\nV3max: V3min:\nRegistros:\n\n";
                    PREF_ModoDeExportacao.HelpHint +=
                        "\t" + Utils.StringLocalizavel("TABELA_ColunasVisiveis") +
                        "\nDATA | HORA | V1 | V2 | V3 | I1 | I2 | I3";
                    if (!firstAccess)
                        ClearColummnsConfig(selected);
                    break;

                // From this mode on, the fixed modes always split the timestamp (CSVSeparateTSNow
                // true) rather than using the toggles.
                case 3:
                    Settings.Default.CSVInsertHeader = true;
                    Settings.Default.CSVSeparador = ';';
                    Settings.Default.CSVDecimal = ',';
                    Settings.Default.CSVSeparateTSNow = true;

                    //configs fixas
                    LABEL_SeparadorCSV.IsEnabled = false;
                    LABEL_SeparadorDecimais.IsEnabled = true;
                    LABEL_SelectFirstColumn.IsEnabled = false;
                    PREF_InsertHeader.IsEnabled = true;
                    PREF_SeparateColumnsDateTime.IsEnabled = false;
                    Settings.Default.NumCasasDecimaisExport = 2;
                    PREF_ModoDeExportacao.HelpHint =
                                 "\t" + Utils.StringLocalizavel("LABEL_Header") +
                                 "\nNOME DA EMPRESA:\n<Número de identificação>\nEquipamento:\nModelo:\nObservações:\n\n";
                    PREF_ModoDeExportacao.HelpHint +=
                        "\t" + Utils.StringLocalizavel("TABELA_ColunasVisiveis") +
                        "\nData | Hora | Va | Vb | Vc | VMT FASE A | VTT FASE A | FALTA FASE A | VMT FASE B | VTT FASE B | FALTA FASE B | VMT FASE C | VTT FASE C | FALTA FASE C";
                    if (!firstAccess)
                        ClearColummnsConfig(selected);
                    break;
                case 4:
                    Settings.Default.CSVInsertHeader = true;
                    Settings.Default.CSVSeparador = ';';
                    Settings.Default.CSVDecimal = ',';
                    Settings.Default.CSVSeparateTSNow = true;

                    //configs fixas
                    LABEL_SeparadorCSV.IsEnabled = false;
                    LABEL_SeparadorDecimais.IsEnabled = true;
                    LABEL_SelectFirstColumn.IsEnabled = false;
                    PREF_InsertHeader.IsEnabled = true;
                    PREF_SeparateColumnsDateTime.IsEnabled = false;
                    // Modes 4 and 5 export with 1 decimal place instead of 2.
                    Settings.Default.NumCasasDecimaisExport = 1;
                    PREF_ModoDeExportacao.HelpHint =
                                 "\t" + Utils.StringLocalizavel("LABEL_Header") +
                                 "\n<Fabricante> <Nome do equipamento> <Versão>\nEquipamento Número:\nÁrea: Número de registros: Intervalo de registros:\nInício: Fim:\nTP Original: TP: Ligação:\n\n";
                    PREF_ModoDeExportacao.HelpHint +=
                        "\t" + Utils.StringLocalizavel("TABELA_ColunasVisiveis") +
                        "\nDATA | HORA | V1 | V2 | V3 | V1MIN | V2MIN | V3MIN | V1MAX | V2MAX | V3MAX | REGISTRO";
                    if (!firstAccess)
                        ClearColummnsConfig(selected);
                    break;

                case 5:
                    Settings.Default.CSVInsertHeader = true;
                    Settings.Default.CSVSeparador = ';';
                    Settings.Default.CSVDecimal = ',';
                    Settings.Default.CSVSeparateTSNow = true;
                    //configs fixas
                    LABEL_SeparadorCSV.IsEnabled = false;
                    LABEL_SeparadorDecimais.IsEnabled = true;
                    LABEL_SelectFirstColumn.IsEnabled = false;
                    PREF_InsertHeader.IsEnabled = true;
                    PREF_SeparateColumnsDateTime.IsEnabled = false;
                    Settings.Default.NumCasasDecimaisExport = 1;
                    // This preview is built from localized labels instead of literal text, so it
                    // follows the UI language.
                    PREF_ModoDeExportacao.HelpHint =
                                 "\t" + Utils.StringLocalizavel("LABEL_Header") + "\n<Fabricante> <Nome do equipamento> <Versão>\n" +
                                 Utils.StringLocalizavel("LABEL_Equipnum") + ":\n" +
                                 Utils.StringLocalizavel("LABEL_Area") + ": " + Utils.StringLocalizavel("TXTEXPORT_NumeroRegistros") + ": " + Utils.StringLocalizavel("TXTEXPORT_IntervaloRegistros") + ":\n" +
                                 Utils.StringLocalizavel("LOG_AGENDA_Inicio") + " " + Utils.StringLocalizavel("LOG_AGENDA_Fim") + "\n" +
                                 Utils.StringLocalizavel("LABEL_originalTP") + ": " + Utils.StringLocalizavel("TP") + ": " + Utils.StringLocalizavel("INSTANTANEAS_TipoLigacao") + ":\n\n";
                    PREF_ModoDeExportacao.HelpHint +=
                        "\t" + Utils.StringLocalizavel("TABELA_ColunasVisiveis") +
                        "\nDATA | HORA | V1 | V2 | V3 | V1MIN | V2MIN | V3MIN | V1MAX | V2MAX | V3MAX | THDV1 | THDV2 |THDV3 | REGISTRO";


                    if (!firstAccess)
                        ClearColummnsConfig(selected);
                    break;
                // Only the help hint is cleared. Settings, enabled controls and the saved XML
                // paths stay as the previous mode left them, and ClearColummnsConfig is not
                // called.
                case 6://xml / sem conteúdo visivel por csv
                    PREF_ModoDeExportacao.HelpHint = "";
                    break;

                // Custom mode: every format control is unlocked and precision follows the general
                // NumCasasDecimais setting. The per-category XML choices saved by
                // ClearColummnsConfig are put back.
                case 7://personalizado
                    Settings.Default.CSVSeparateTSNow = true;
                    Settings.Default.NumCasasDecimaisExport = Settings.Default.NumCasasDecimais;

                    //configs fixas
                    LABEL_SeparadorCSV.IsEnabled = true;
                    LABEL_SeparadorDecimais.IsEnabled = true;
                    LABEL_SelectFirstColumn.IsEnabled = true;
                    PREF_InsertHeader.IsEnabled = true;
                    PREF_SeparateColumnsDateTime.IsEnabled = true;

                    PREF_ModoDeExportacao.HelpHint =
                                                     "\t" + Utils.StringLocalizavel("LABEL_Header") +
                                                     "\n<" + Utils.StringLocalizavel("LABEL_SoftwareName") + "> <" +
                                                     Utils.StringLocalizavel("TXTEXPORT_VersaoSoftware") + ">\n" +
                                                     Utils.StringLocalizavel("LABEL_Equipnum") + ":\n" +
                                                     Utils.StringLocalizavel("LABEL_Area") + ": " + Utils.StringLocalizavel("TXTEXPORT_NumeroRegistros") + ": " + Utils.StringLocalizavel("TXTEXPORT_IntervaloRegistros") + ":\n" +
                                                     Utils.StringLocalizavel("LOG_AGENDA_Inicio") + " " + Utils.StringLocalizavel("LOG_AGENDA_Fim") + "\n" +
                                                     Utils.StringLocalizavel("LABEL_originalTP") + ": " + Utils.StringLocalizavel("TP") + ": " + Utils.StringLocalizavel("INSTANTANEAS_TipoLigacao") + ":\n\n";
                    PREF_ModoDeExportacao.HelpHint +=
                                                     "\t" + Utils.StringLocalizavel("TABELA_ColunasVisiveis") +
                                                     "\n" + Utils.StringLocalizavel("LABEL_Allcolumns");



                    // Guards against handlers running before the named checkboxes exist. Once the
                    // guard passes, all eight category checkboxes are enabled.
                    if (Cmedidas != null &&
                       Charmonicos != null &&
                       Cinterharmonicos != null &&
                       Coscilografia != null &&
                       Cdisturbioscorrente != null &&
                       Cdisturbiostensao != null &&
                       Ccicloaciclo != null)
                    {
                        Cmedidas.IsEnabled = true;
                        Charmonicos.IsEnabled = true;
                        Cinterharmonicos.IsEnabled = true;
                        Cflutuacaotensao.IsEnabled = true;
                        Cdisturbioscorrente.IsEnabled = true;
                        Cdisturbiostensao.IsEnabled = true;
                        Coscilografia.IsEnabled = true;
                        Ccicloaciclo.IsEnabled = true;
                    }
                    // Each non-null slot re-checks its box and writes the saved path back into its
                    // setting. Slots left null stay unchecked with the default text
                    // ClearColummnsConfig wrote.
                    if (XmlConfigs[0] != null)
                    {
                        Cmedidas.IsChecked = true;
                        Settings.Default.XMLConfigMedidas = XmlConfigs[0];
                    }
                    if (XmlConfigs[1] != null)
                    {
                        Charmonicos.IsChecked = true;
                        Settings.Default.XMLConfigHarmonicos = XmlConfigs[1];
                    }
                    if (XmlConfigs[2] != null)
                    {
                        Cinterharmonicos.IsChecked = true;
                        Settings.Default.XMLConfigInterharmonicos = XmlConfigs[2];
                    }
                    if (XmlConfigs[3] != null)
                    {
                        Cflutuacaotensao.IsChecked = true;
                        Settings.Default.XMLConfigFlutuacaoTensao = XmlConfigs[3];
                    }
                    if (XmlConfigs[4] != null)
                    {
                        Cdisturbiostensao.IsChecked = true;
                        Settings.Default.XMLConfigDisturbioTensao = XmlConfigs[4];
                    }
                    if (XmlConfigs[5] != null)
                    {
                        Cdisturbioscorrente.IsChecked = true;
                        Settings.Default.XMLConfigDisturbioCorrente = XmlConfigs[5];
                    }
                    if (XmlConfigs[6] != null)
                    {
                        Coscilografia.IsChecked = true;
                        Settings.Default.XMLConfigOscilografia = XmlConfigs[6];
                    }
                    if (XmlConfigs[7] != null)
                    {
                        Ccicloaciclo.IsChecked = true;
                        Settings.Default.XMLConfigCicloaCiclo = XmlConfigs[7];
                    }

                    break;
                // IEC-style mode: fixed separators with a header and 2 decimal places.
                // LABEL_SelectFirstColumn is left as the previous mode set it.
                case 8://iec
                    Settings.Default.CSVInsertHeader = true;
                    Settings.Default.CSVSeparador = ';';
                    Settings.Default.CSVDecimal = ',';
                    Settings.Default.CSVSeparateTSNow = true;
                    //configs fixas
                    LABEL_SeparadorCSV.IsEnabled = false;
                    LABEL_SeparadorDecimais.IsEnabled = true;
                    PREF_InsertHeader.IsEnabled = true;
                    PREF_SeparateColumnsDateTime.IsEnabled = false;
                    Settings.Default.NumCasasDecimaisExport = 2;
                    PREF_ModoDeExportacao.HelpHint =
                                                      "\t" + Utils.StringLocalizavel("LABEL_Header") +
                                                      "\nExemplo Instrumentos Ltda Analisador P300-Versão  2.43.0 Equipamento Número: \nÁrea: Número de Registros: Intervalo de Registros: \nInício: Fim: Fim: \nInício: Fim:\nTP Original: \tTP:\tLigação:\n\n\n";
                    PREF_ModoDeExportacao.HelpHint +=
                        "\t" + Utils.StringLocalizavel("TABELA_ColunasVisiveis") +
                        "\nDATA | HORA | V1 | V2 | V3 | REGISTRO";
                    if (!firstAccess)
                        ClearColummnsConfig(selected);
                    break;

                // Plain-text mode: tab separator ('t'), ',' decimals, no header and no separate
                // timestamp, with all related controls locked. The help hint and the XML paths are
                // not changed.
                case 10://txt quebra de linha de dados
                    Settings.Default.CSVInsertHeader = false;
                    Settings.Default.CSVSeparador = 't';
                    Settings.Default.CSVDecimal = ',';
                    Settings.Default.CSVSeparateTSNow = false;

                    //configs fixas
                    LABEL_SeparadorCSV.IsEnabled = false;
                    LABEL_SeparadorDecimais.IsEnabled = false;
                    PREF_InsertHeader.IsEnabled = false;
                    PREF_SeparateColumnsDateTime.IsEnabled = false;
                    break;
            }
            // Set after every selection, including indexes with no case.
            firstAccess = false;
        }

        /// <summary>
        /// Atualiza os valores armazenados no arquivo de configuração
        /// </summary>
        private void SlideToggleButton_Click_1(object sender, RoutedEventArgs e)
        {
            // Recomputes whether a separate timestamp column is allowed once a toggle changes. It
            // is true only when both TXTExportUseStandardNames and TXTExportUseAllColumns are
            // false.
            Settings.Default.CSVSeparateTSNow = !Settings.Default.TXTExportUseStandardNames && !Settings.Default.TXTExportUseAllColumns;//se não estiver fixo, dá pra alterar
        }

        /// <summary>
        /// Exporting all columns forces standard names on and locks that option. Turning all
        /// columns off only unlocks it and leaves the standard-names value as it was. The recompute
        /// that follows gives false while all columns is on.
        /// </summary>
        private void SlideToggleButton_Click_2(object sender, RoutedEventArgs e)
        {
            if (Settings.Default.TXTExportUseAllColumns)
            {
                Settings.Default.TXTExportUseStandardNames = true;
                LABEL_UsarNomesExportacaoPadrao.IsEnabled = false;

            }
            else
            {

                LABEL_UsarNomesExportacaoPadrao.IsEnabled = true;
            }
            Settings.Default.CSVSeparateTSNow = !Settings.Default.TXTExportUseStandardNames && !Settings.Default.TXTExportUseAllColumns;//se não estiver fixo, dá pra alterar
        }

        /// <summary>
        /// Shared by the eight load buttons. The sender's Name decides which category setting
        /// receives the chosen path.
        /// </summary>
        private void btnOpenConfig_Click(object sender, RoutedEventArgs e)
        {
            // Writes the clicked button's name to the console.
            Console.WriteLine("{0}", (sender as Button).Name);
            PowerOpenDialog open = new PowerOpenDialog(PowerOpenDialog.TipoArquivo.XML, Utils.StringLocalizavel("BACKSTAGE_Abrir"), false);
            // Nothing changes when the dialog is cancelled.
            if (open.Execute == true)
            {
                try
                {
                    // The file must exist and its name must end in ".xml". The check is
                    // case-sensitive, so a name ending in ".XML" fails it. A failed check throws
                    // NotSupportedException, which the catch below handles.
                    if (System.IO.File.Exists(open.FileName) && open.FileName.EndsWith(".xml"))
                        switch ((sender as Button).Name)
                        {
                            case "bcarregamedidas":
                                Settings.Default.XMLConfigMedidas = open.FileName;
                                break;
                            case "bcarregaharmonicos":
                                Settings.Default.XMLConfigHarmonicos = open.FileName;
                                break;
                            case "bcarregainterharmonicos":
                                Settings.Default.XMLConfigInterharmonicos = open.FileName;
                                break;
                            case "bcarregaflutuacaotensao":
                                Settings.Default.XMLConfigFlutuacaoTensao = open.FileName;
                                break;
                            case "bcarregadisturbiostensao":
                                Settings.Default.XMLConfigDisturbioTensao = open.FileName;
                                break;
                            case "bcarregadisturbioscorrente":
                                Settings.Default.XMLConfigDisturbioCorrente = open.FileName;
                                break;
                            case "bcarregaoscilografia":
                                Settings.Default.XMLConfigOscilografia = open.FileName;
                                break;
                            case "bcarregacicloaciclo":
                                Settings.Default.XMLConfigCicloaCiclo = open.FileName;
                                break;
                            // Names that match no case are ignored, so the chosen path is not
                            // stored anywhere.
                            default:
                                break;
                        }
                    else
                        throw new NotSupportedException();

                }
                catch (NotSupportedException)
                {

                    // On a rejected file, only the measurements setting is emptied. Other
                    // categories keep their previous path.
                    if ((sender as Button).Name == "bcarregamedidas")
                        Settings.Default.XMLConfigMedidas = string.Empty;
                   
                }
            }


        }


        /// <summary>
        /// Passes the checkbox's Name to UpdateXMLObsOptions, which picks the category. This one
        /// handler can therefore serve all eight checkboxes.
        /// </summary>
        private void Cmedidas_Checked(object sender, RoutedEventArgs e)
        {

            UpdateXMLObsOptions((sender as CheckBox).Name, true);
        }




        /// <summary>
        /// Atualiza os valores armazenados no arquivo de configuração
        /// </summary>
        private void Cmedidas_Unchecked(object sender, RoutedEventArgs e)
        {
            UpdateXMLObsOptions((sender as CheckBox).Name, false);
        }

        /// <summary>
        /// Turns a category's path box and load button on or off according to the checkbox state.
        /// Unchecking also writes the localized default text into that category's setting, dropping
        /// any custom path. Checking does not restore a path; case 7 of ComboBox_SelectionChanged
        /// does that from XmlConfigs. Exceptions thrown inside are caught and ignored, and unknown
        /// names do nothing.
        /// </summary>
        private void UpdateXMLObsOptions(string name, bool value)
        {
            try
            {
                string msg = Utils.StringLocalizavel("CONFIG_Padrao");
                switch (name)
                {
                    case "Cmedidas":
                        if (!value)
                            Settings.Default.XMLConfigMedidas = msg;
                        medidaspath.IsEnabled = value;
                        bcarregamedidas.IsEnabled = value;
                        break;
                    case "Charmonicos":
                        if (!value)
                            Settings.Default.XMLConfigHarmonicos = msg;
                        harmonicospath.IsEnabled = value;
                        bcarregaharmonicos.IsEnabled = value;
                        break;
                    case "Cinterharmonicos":
                        if (!value)
                            Settings.Default.XMLConfigInterharmonicos = msg;
                        interharmonicospath.IsEnabled = value;
                        bcarregainterharmonicos.IsEnabled = value;
                        break;
                    case "Cflutuacaotensao":
                        if (!value)
                            Settings.Default.XMLConfigFlutuacaoTensao = msg;
                        flutuacaotensaopath.IsEnabled = value;
                        bcarregaflutuacaotensao.IsEnabled = value;
                        break;
                    case "Cdisturbiostensao":
                        if (!value)
                            Settings.Default.XMLConfigDisturbioTensao = msg;
                        disturbiostensaopath.IsEnabled = value;
                        bcarregadisturbiostensao.IsEnabled = value;
                        break;
                    case "Cdisturbioscorrente":
                        if (!value)
                            Settings.Default.XMLConfigDisturbioCorrente = msg;
                        disturbioscorrentepath.IsEnabled = value;
                        bcarregadisturbioscorrente.IsEnabled = value;
                        break;
                    case "Coscilografia":
                        if (!value)
                            Settings.Default.XMLConfigOscilografia = msg;
                        oscilografiapath.IsEnabled = value;
                        bcarregaoscilografia.IsEnabled = value;
                        break;
                    case "Ccicloaciclo":
                        if (!value)
                            Settings.Default.XMLConfigCicloaCiclo = msg;
                        cicloaciclopath.IsEnabled = value;
                        bcarregacicloaciclo.IsEnabled = value;

                        break;
                    default:
                        break;

                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// When the checkbox loads, runs the Checked or Unchecked logic once. This makes the path
        /// box and button match the stored checkbox state, because no change event has fired yet.
        /// </summary>
        private void Cmedidas_Loaded(object sender, RoutedEventArgs e)
        {
            if ((sender as CheckBox).IsChecked.Value)
                Cmedidas_Checked(sender, e);
            else
                Cmedidas_Unchecked(sender, e);
        }



    }

}
