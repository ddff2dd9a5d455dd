/*
 * Loads parameter and time-of-use profiles from XML folders into bindable collections. It also
 * opens, creates and closes projects, exports or annotates the active report, opens measurement
 * files as tables, reports and charts, and enters the automation and relay modes that lock the
 * other ribbon tabs. Each profile load finishes by setting a HasAvailable flag, whose setter
 * raises PropertyChanged so the ribbon can react. The project handlers compare the project
 * returned by Project.NovoProjeto or AbrirProjeto with CurrentProject to tell success from a
 * cancel, then disconnect the current equipment, show the equipment tab and reinitialise the
 * lists. DesbloquearTabs undoes the tab blocking done when automation or relays start.
 */
using Fluent;
using DorroVik;
using DorroVik.Automation;
using DorroVik.Backstage;
using DorroVik.Core;
using DorroVik.Param;
using DorroVik.StatusServices;
using DorroVik.TimeOfUse.Serialization;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using Grid = System.Windows.Controls.Grid;
using MessageBox = System.Windows.MessageBox;
using Panel = System.Windows.Controls.Panel;
using TextBox = System.Windows.Controls.TextBox;

namespace DorroVik
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : RibbonWindow, INotifyPropertyChanged
    {
        #region Globals

        /// <summary>
        /// Tells bindings whether ParameterProfiles holds any entry. The setter raises
        /// PropertyChanged on every assignment, even when the value is unchanged, and
        /// LoadParameterProfiles sets it at the end of each reload.
        /// </summary>
        [Obfuscation(Feature = "renaming")]
        public bool HasAvailableParameterProfiles
        {
            get => _hasAvailableParameterProfiles;

            set
            {
                _hasAvailableParameterProfiles = value;
                OnPropertyChanged(nameof(HasAvailableParameterProfiles));
            }
        }

        /// <summary>
        /// Profiles offered for the current equipment. LoadParameterProfiles clears and refills
        /// this same instance rather than replacing it, so existing bindings see the changes.
        /// </summary>
        [Obfuscation(Feature = "renaming")]
        public ObservableCollection<ConfigurationProfile> ParameterProfiles { get; set; }

        /// <summary>
        /// LoadTOUProfiles sets this from the count of TimeofUseProfiles after each scan. Like the
        /// parameter flag, it notifies on every set.
        /// </summary>
        [Obfuscation(Feature = "renaming")]
        public bool HasAvailableTimeofUseProfiles
        {
            get => _hasAvailableTimeofUseProfiles;

            set
            {
                _hasAvailableTimeofUseProfiles = value;
                OnPropertyChanged(nameof(HasAvailableTimeofUseProfiles));
            }
        }

        /// <summary>
        /// LoadTOUProfiles fills this with one entry per XML file in TouProfilesFolder that loads
        /// to a non-null profile.
        /// </summary>
        [Obfuscation(Feature = "renaming")]

        public ObservableCollection<ConfigurationProfile> TimeofUseProfiles { get; set; }

        /// <summary>
        /// Two equipment descriptions match only when Fabricante, Equipamento and Modelo are all
        /// equal. The comparison calls Equals on eq1's fields, so those fields must be non-null.
        /// </summary>
        private bool CompareEquipments(DefEquipamentos.EquipInfoBase eq1, DefEquipamentos.EquipInfoBase eq2)
        {
            return (eq1.Fabricante.Equals(eq2.Fabricante) &&
                    eq1.Equipamento.Equals(eq2.Equipamento) &&
                    eq1.Modelo.Equals(eq2.Modelo));
        }

        /// <summary>
        /// The TOU profiles are loaded first, then the offline parameter profiles are appended to
        /// _allProfiles. Equipment-specific parameter profiles are loaded separately through
        /// LoadParameterProfiles.
        /// </summary>
        [Obfuscation(Feature = "renaming")]
        public void LoadProfiles()
        {
            WriteActivity("Loading TOU profiles");
            LoadTOUProfiles();
            LoadOfflineProfiles();
        }
                
        /// <summary>
        /// Rebuilds ParameterProfiles for one equipment from the special-profile folder. Both lists
        /// are cleared before anything else, so a null eqInfo leaves them empty and reports that no
        /// profiles are available.
        /// </summary>
        private void LoadParameterProfiles(DefEquipamentos.EquipInfo eqInfo)
        {
            ParameterProfiles.Clear();
            if (_specialProfiles == null)
            {
                _specialProfiles = new List<ConfigurationProfile>();
            }

            // Clearing before LoadSpecialProfiles runs keeps each call from appending a second
            // copy of files read on an earlier call.
            _specialProfiles.Clear();

            if (eqInfo == null)
            {
                HasAvailableParameterProfiles = false;
                return;
            }

            LoadSpecialProfiles();

            try
            {
                // A profile is kept only when its EquipBase equals eqInfo and its name contains
                // one of the three profile markers. An exception during the filter is swallowed,
                // and any profiles added before it stay in the list.
                _specialProfiles
                    .Where(x => x.EquipBase.Equals(eqInfo) &&
                                (x.ProfileName.Contains(_prodistProfile) ||
                                 x.ProfileName.Contains(_prodistVfiProfile) || 
                                 x.ProfileName.Contains(_pqProfile)))
                    .ToList()
                    .ForEach(x => ParameterProfiles.Add(x));
            }
            catch { }

            // The flag reflects what actually reached the collection, so a filter that matched
            // nothing reports false.
            HasAvailableParameterProfiles = ParameterProfiles.Count > 0;
        }

        /// <summary>
        /// Reads every .xml file under SpecialParamProfilesFolder, including subfolders, as a
        /// ParamSerialize. It appends one profile for the first known equipment definition that
        /// matches the file. A missing folder leaves _specialProfiles untouched, and files that
        /// fail to parse or match nothing are skipped without notice.
        /// </summary>
        internal void LoadSpecialProfiles()
        {
            if (!Directory.Exists(SpecialParamProfilesFolder))
            {
                return;
            }
            
            var equipInfoArray = Utils.GetAllEquipmentDefinitions().Equipamentos;

            if (_specialProfiles == null)
            {
                _specialProfiles = new List<ConfigurationProfile>();
            }

            foreach (string path in Directory.EnumerateFiles(SpecialParamProfilesFolder, "*.xml",
                SearchOption.AllDirectories))
            {
                // The extension must be exactly ".xml", so the test is case-sensitive: a file
                // named A.XML is skipped even though the search pattern listed it.
                if (Path.GetExtension(path) != ".xml")
                {
                    continue;
                }

                ParamSerialize paramSerialize = null;

                try
                {
                    // Parametrizacao.GetXmlFile supplies the XML text for the ParamSerialize root,
                    // which XmlSerializer then turns into an object. A parse failure, or a null
                    // result that later fails at paramSerialize.Equipment, ends in the empty
                    // catch, and the file is skipped.
                    using (StringReader sr = new StringReader(Parametrizacao.GetXmlFile(path, nameof(ParamSerialize))))
                    {
                        System.Xml.Serialization.XmlSerializer XmlSer =
                                new System.Xml.Serialization.XmlSerializer(typeof(ParamSerialize));
                        paramSerialize = XmlSer.Deserialize(sr) as ParamSerialize;
                    }

                    // The break stops at the first matching definition, so each file adds at most
                    // one profile.
                    foreach (var eqInfo in equipInfoArray)
                    {
                        DefEquipamentos.EquipInfoBase eqBase = new DefEquipamentos.EquipInfoBase(eqInfo);
                        if (paramSerialize.Equipment.Equals(eqBase))
                        {
                            _specialProfiles.Add(new ConfigurationProfile(paramSerialize.Name, path, typeof(ParamSerialize), eqBase));
                            break;
                        }
                    }
                }
                catch { }
            }
        }

        /// <summary>
        /// Works like LoadSpecialProfiles, but scans only the top level of ParamProfilesFolder and
        /// adds matches to _allProfiles. That list is not cleared here, so entries from earlier
        /// calls remain.
        /// </summary>
        internal void LoadOfflineProfiles()
        {
            if (!Directory.Exists(ParamProfilesFolder))
            {
                return;
            }

            var equipInfoArray = Utils.GetAllEquipmentDefinitions().Equipamentos;

            foreach (string path in Directory.EnumerateFiles(ParamProfilesFolder))
            {
                if (Path.GetExtension(path) != ".xml")
                {
                    continue;
                }

                ParamSerialize paramSerialize = null;

                try
                {
                    using (StringReader sr = new StringReader(Parametrizacao.GetXmlFile(path, nameof(ParamSerialize))))
                    {
                        System.Xml.Serialization.XmlSerializer XmlSer =
                                new System.Xml.Serialization.XmlSerializer(typeof(ParamSerialize));
                        paramSerialize = XmlSer.Deserialize(sr) as ParamSerialize;
                    }

                    foreach (var eqInfo in equipInfoArray)
                    {
                        DefEquipamentos.EquipInfoBase eqBase = new DefEquipamentos.EquipInfoBase(eqInfo);
                        if (paramSerialize.Equipment.Equals(eqBase))
                        {
                            _allProfiles.Add(new ConfigurationProfile(paramSerialize.Name, path, typeof(ParamSerialize), eqBase));
                            break;
                        }
                    }
                }
                catch { }
            }

            // When the folder is missing, the method returns before reaching this line and the
            // flag keeps its previous value.
            HasAvailableOfflineParameterProfiles = _allProfiles.Count > 0;
        }

        /// <summary>
        /// Rebuilds TimeofUseProfiles from the .xml files directly inside TouProfilesFolder. Files
        /// that TimeOfUseSave.LoadFromFile rejects, by throwing or by returning null, are skipped.
        /// </summary>
        internal void LoadTOUProfiles()
        {
            TimeofUseProfiles.Clear();

            string touProfilesFolder = TouProfilesFolder;

            if (Directory.Exists(touProfilesFolder))
            {
                foreach (string path in Directory.EnumerateFiles(touProfilesFolder))
                {
                    if (Path.GetExtension(path) == ".xml")
                    {
                        try
                        {
                            var touProfile = TimeOfUseSave.LoadFromFile(path);

                            if (touProfile != null)
                            {
                                // Each profile is tagged with CurrentEquipment's descriptor as it
                                // is at load time. The tag is null when no equipment is selected
                                // or when the descriptor is not an EquipInfo.
                                var equipment = (CurrentEquipment != null) ? CurrentEquipment.Descriptor as DefEquipamentos.EquipInfo : null;
                                TimeofUseProfiles.Add(new ConfigurationProfile(touProfile.Name, path, typeof(TimeOfUseSave), equipment));
                            }
                        }
                        catch
                        {
                        }
                    }
                }
            }
            // This also runs when the folder is missing, so after the Clear above the flag becomes
            // false.
            HasAvailableTimeofUseProfiles = TimeofUseProfiles.Count > 0;
        }

        /// <summary>
        /// The list is rescanned every time the drop-down opens, so files added since the last scan
        /// appear.
        /// </summary>
        private void btnLoadTouProfiles_DropDownOpened(object sender, EventArgs e)
        {
            LoadTOUProfiles();
        }

        /// <summary>
        /// Forwards to ConnManager. The getter returns null while ConnManager is unset, but the
        /// setter dereferences it, so ConnManager must exist before a project is assigned.
        /// </summary>
        [Obfuscation(Feature = "renaming")]
        public Project CurrentProject
        {
            get
            {
                if (ConnManager == null)
                {
                    return null;
                }
                return ConnManager.CurrentProject;
            }

            set
            {
                ConnManager.CurrentProject = value;
                OnPropertyChanged(nameof(CurrentProject));
            }
        }

        /// <summary>
        /// Raises PropertyChanged with the given name. Nothing happens when no handler is attached.
        /// </summary>
        protected void OnPropertyChanged(string name)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }

        /// <summary>
        /// Runs the status clear and the switch to the equipment tab even when no project is open.
        /// </summary>
        private void btnFecharProjeto_Click(object sender, RoutedEventArgs e)
        {
            StatusHandler.Default.Status = new ActivityStatus("Fechar Projeto Clicked");

            if (CurrentProject != null)
            {
                // Closing sets IsQuickProject back to true; the new and open handlers set it to
                // false.
                IsQuickProject = true;
                AttemptToDisconnectCurrentEquipment();
                CurrentProject = null;
                // Clearing the remembered project in the recent settings too means the closed
                // project is no longer stored as the current one.
                Properties.Recent.Default.CurrentProject = null;
            }
            Utils.ClearStatus();
            mainRibbon.SelectedTabItem = mainTabEquipamento;
        }

        private void btnNovoProjeto_Click(object sender, RoutedEventArgs e)
        {
            StatusHandler.Default.Status = new ActivityStatus("Novo Projeto Clicked");
            // NovoProjeto returns the current project (null when none is open) when no project was
            // created. Both branches below show the same "no project open" status.
            Project parProj = Project.NovoProjeto(CurrentProject);
            // A non-null result that differs from the open project means a project was created.
            // The equipment is disconnected before CurrentProject changes, and the lists are
            // reinitialised only after the new project is assigned.
            if (parProj != null && parProj != CurrentProject)
            {
                IsQuickProject = false;
                AttemptToDisconnectCurrentEquipment();
                // The status shows the bare file name, so Plant.pmp is shown as Plant.
                string projectName = Path.GetFileNameWithoutExtension(parProj.FileName);
                StatusHandler.Default.Status = new SuccessStatus
                {
                        Title = "PROJETOS_ProjetoCriadoSucesso",
                        LocalizedDescription = String.Format(Utils.StringLocalizavel("PROJETOS_ProjetoSucesso"), projectName)
                };

                mainRibbon.SelectedTabItem = mainTabEquipamento;
                CurrentProject = parProj;

                InicializarListasRedesEquipamentos();
            }
            else if (parProj == null && CurrentProject == null)
            {
                StatusHandler.Default.Status = new InfoStatus("PROJETOS_NenhumProjetoAberto", "MENSAGEM_NenhumProjetoAberto");
            }
            else
            {
                // Cancelou a operação
                StatusHandler.Default.Status = new InfoStatus("PROJETOS_NenhumProjetoAberto", "MENSAGEM_NenhumProjetoAberto");
            }
        }

        /// <summary>
        /// Opens a project file chosen in a dialog. AbrirProjeto receives the current project, and
        /// the comparison below treats getting that same project back as a cancelled open.
        /// </summary>
        private void btnAbrirProjeto_Click(object sender, RoutedEventArgs e)
        {
            StatusHandler.Default.Status = new ActivityStatus("Abrir Projeto Clicked");

            PowerOpenDialog dlg = new PowerOpenDialog(PowerOpenDialog.TipoArquivo.PMP, Utils.StringLocalizavel("PROJETOS_SelecionarArquivoDeProjeto"), false);
            Project parProj = null;

            // GetValueOrDefault treats a null dialog result the same as a cancel, so parProj stays
            // null.
            if (dlg.Execute.GetValueOrDefault())
            {
                parProj = Project.AbrirProjeto(dlg.FileName, CurrentProject);
                IsQuickProject = false;
            }

            if (parProj != null)
            {
                // The equipment is disconnected whenever AbrirProjeto returned any project,
                // including when it handed back the one already open.
                AttemptToDisconnectCurrentEquipment();

                if (CurrentProject != parProj) // Se ele não cancelou a operação
                {
                    StatusHandler.Default.Status = new SuccessStatus
                    {
                            Title = "PROJETOS_ProjetoAbertoSucesso",
                            LocalizedDescription = String.Format(Utils.StringLocalizavel("PROJETOS_ProjetoCarregadoSucesso"), dlg.SafeFileName)
                    };
                    CurrentProject = parProj;
                    // The project stores the full path chosen in the dialog, while the success
                    // message above shows only SafeFileName.
                    CurrentProject.FileName = dlg.FileName;
                    mainRibbon.SelectedTabItem = mainTabEquipamento;
                    InicializarListasRedesEquipamentos();
                }
                else
                {
                    StatusHandler.Default.Status =
                            new InfoStatus("PROJETOS_NenhumProjetoAberto", "PROJETOS_NenhumProjetoAberto");
                }
            }
            else
            {
                StatusHandler.Default.Status =
                        new InfoStatus("PROJETOS_NenhumProjetoAberto", "PROJETOS_NenhumProjetoAberto");
            }
        }

        private void btnAbrirProjetoTemp_Click(object sender, RoutedEventArgs e)
        {
            // Runs the same open flow as the main open button.
            btnAbrirProjeto_Click(sender, e);
        }

        /// <summary>
        /// Opens a project from the recent-files list, with sender expected to be the
        /// RecentFileDescriptor. Unlike the open button, this handler disconnects the equipment
        /// only after a different project has actually been obtained.
        /// </summary>
        private void tabProjetosRecentes_Selected(object sender, RoutedEventArgs e)
        {
            RecentFileDescriptor selItem = sender as RecentFileDescriptor;
            Project parProj = Project.AbrirProjeto(selItem.FilePath, CurrentProject);
            // AbrirProjeto gives back the current project, or null when none is open, if the
            // file could not be opened.
            if (parProj == null || parProj == CurrentProject)
            {
                StatusHandler.Default.Status =
                        new InfoStatus("PROJETOS_NenhumProjetoAberto", "PROJETOS_NenhumProjetoAberto");
                return;
            }

            StatusHandler.Default.Status = new SuccessStatus
            {
                    Title = "PROJETOS_ProjetoAbertoSucesso",
                    LocalizedDescription = String.Format(Utils.StringLocalizavel("MENSAGEM_ProjetoAbertoSucesso"), Path.GetFileNameWithoutExtension(selItem.FilePath))
            };

            IsQuickProject = false;
            AttemptToDisconnectCurrentEquipment();

            // The new project is assigned only after the disconnect, so the disconnect still acts
            // on the previous project's equipment.
            CurrentProject = parProj;

            mainRibbon.SelectedTabItem = mainTabEquipamento;
            InicializarListasRedesEquipamentos();
        }

        public event PropertyChangedEventHandler PropertyChanged;

        #endregion

        #region Toolbar (Relatorio)

        /// <summary>
        /// Unwraps the active docking item: its content is a DocumentViewer whose Tag holds the
        /// ReportView. The method returns null when the Tag is not a ReportView.
        /// </summary>
        private DataView.Reports.ReportView GetActiveDocument()
        {
            var item = _avalonHandler.GetActiveDocument();
            var cItem = item.Content as DocumentViewer;
            return cItem.Tag as DataView.Reports.ReportView;
        }

        /// <summary>
        /// Copies the XPS stream into a new file in the temp folder, in 8192-byte chunks, until
        /// Read returns 0. The file is named "temp" plus a running counter plus ".xps".
        /// </summary>
        private string GetXPSPath(Stream xps, int id)
        {
            string tempFolderName = Path.GetTempPath();
            string tempFileName = "temp";

            // The counter is read and then advanced, so each call gets its own name: with
            // tempFileCount at 3 the file is temp3.xps and the next call gets temp4.xps.
            int _tempFileCount = tempFileCount++;

            string path = Path.Combine(tempFolderName, tempFileName + _tempFileCount.ToString() + ".xps");
            byte[] buffer = new byte[8192];
            int count;

            // FileMode.Create overwrites any file left over under the same name.
            FileStream fileWritingStream = new FileStream(path, FileMode.Create, FileAccess.Write);
            while ((count = xps.Read(buffer, 0, buffer.Length)) > 0)
                fileWritingStream.Write(buffer, 0, count);
            fileWritingStream.Close();

            return path;
        }

        private void btnPreferenciasANEEL_Click(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Exports the active report's FixedDocument to the chosen XPS path. Export failures become
        /// an error status instead of propagating.
        /// </summary>
        private void btnExportarXPS_Click(object sender, RoutedEventArgs e)
        {
            WriteActivity("Exportar XPS Clicked");
            PowerSaveDialog dlg = new PowerSaveDialog(PowerSaveDialog.TipoArquivo.XPS, Utils.StringLocalizavel("RelatorioSalvar"), string.Format("Report"), null);
            if (dlg.Execute.Value)
            {
                Relatorios.ReportExport re = new Relatorios.ReportExport(((_avalonHandler.GetActiveDocument().Content as DocumentViewer).Tag as DataView.Reports.ReportView).DocumentViewer.Document as System.Windows.Documents.FixedDocument);

                try
                {
                    re.FixedDocumentToXPS(dlg.FileName);
                    WriteSuccess("REPORT_ExportSuccess", null);
                }
                catch (Exception ex)
                {
                    // Builds the report-manipulation error code that the error status carries
                    // along with the exception.
                    ulong errorCode = ErrorStatus.GetErrorCode(ErrorCodes.Modules.Reports, ErrorCodes.Operations.ReportManipulation, ErrorCodes.Error.InvalidOperation, ErrorStatus.ErrorSeverity.Expected);
                    WriteError("EXCECAO_Erro", "EXCECAO_Erro", ErrorStatus.ErrorSeverity.Alarming, errorCode, ex);
                }
            }
        }

        /// <summary>
        /// Exports to PDF the report that is active when the dialog is confirmed.
        /// </summary>
        private void btnExportarPDF_Click(object sender, RoutedEventArgs e)
        {
            WriteActivity("Exportar PDF Clicked");
            PowerSaveDialog dlg = new PowerSaveDialog(PowerSaveDialog.TipoArquivo.PDF, Utils.StringLocalizavel("RelatorioSalvar"), string.Format("Report"), null);

            if (dlg.Execute.Value)
            {
                DataView.Reports.ReportView report = ((_avalonHandler.GetActiveDocument().Content as DocumentViewer).Tag as DataView.Reports.ReportView);
                ExportToPDF(report, dlg.FileName);
            }
        }

        /// <summary>
        /// ReportExport receives the report's document as a FixedDocument. Errors from the PDF
        /// conversion are reported through WriteError rather than thrown.
        /// </summary>
        private void ExportToPDF(DataView.Reports.ReportView Report, string path)
        {
            Relatorios.ReportExport re =
                    new Relatorios.ReportExport(Report.DocumentViewer.Document as System.Windows.Documents.FixedDocument);

            try
            {
                re.FixedDocumentToPDF(path);
                WriteSuccess("REPORT_ExportSuccess", null);
            }
            catch (Exception ex)
            {
                ulong errorCode = ErrorStatus.GetErrorCode(ErrorCodes.Modules.Reports, ErrorCodes.Operations.ReportManipulation, ErrorCodes.Error.InvalidOperation, ErrorStatus.ErrorSeverity.Expected);
                WriteError("EXCECAO_Erro", "EXCECAO_Erro", ErrorStatus.ErrorSeverity.Alarming, errorCode, ex);
            }
        }

        /// <summary>
        /// CSV export is limited to the month digest report. The save dialog is shown first; then
        /// any other report type, or no active report, ends with an error status and no file
        /// written.
        /// </summary>
        private void btnExportCSV_Click(object sender, RoutedEventArgs e)
        {
            var dlg = new PowerSaveDialog(
                PowerSaveDialog.TipoArquivo.CSV,
                Utils.StringLocalizavel("RelatorioSalvar"),
                "Report",
                null);
            // Comparing with true also treats a null dialog result as a cancel.
            if (dlg.Execute != true) return;

            var report = GetActiveDocument();
            if (report?.Type != DataView.Reports.ReportType.MonthDigest)
            {
                WriteError(
                    "EXCECAO_Erro", "Relatório atual não é Resumo Mensal.",
                    ErrorStatus.ErrorSeverity.Expected, 0);
                return;
            }

            // Comments come from the month digest grid when the content is one. Otherwise an empty
            // MonthDigestComments is passed, and the client name and info arguments become null.
            var grid = report.GetContentGrid() as DataView.Reports.MonthDigestReportView;
            var comments
                = grid?.CollectComments() ?? new Relatorios.ReportExport.MonthDigestComments();

            // The CSV is written from the report's TheBlob, with fields separated by semicolons.
            Relatorios.ReportExport.ExportMonthDigestCsv(
                report.TheBlob,
                dlg.FileName,
                comments,
                ";",
                grid?.ClientNameText,
                grid?.ClientInfoText);
            WriteSuccess("REPORT_ExportSuccess", null);
        }



        /// <summary>
        /// Opens a modal editor seeded with the report's current comments and whether comments are
        /// enabled. Validated text that differs from the current comments reloads the report; any
        /// other close hides the comments.
        /// </summary>
        private void btnAddCommentReport_Click(object sender, RoutedEventArgs e)
        {
            WriteActivity("Adicionar comentário clicado");
            DataView.Reports.ReportView report = GetActiveDocument();

            var cmtWindow = new DataView.Charts.ReportCommentWindow(report.GetReportComments(), report.IsCommentEnabled());
            cmtWindow.Owner = this;
            cmtWindow.ShowDialog();

            if (cmtWindow.ValidatedText)
            {
                // The report is reloaded only when the edited comments differ from the current
                // ones. Hide, or a cancel while comments were hidden, hides them.
                if (cmtWindow.ReportComments != report.GetReportComments())
                {
                    // The cursor override and busy status are held for the length of the reload,
                    // then the status is cleared inside the same using block.
                    using (StackedCursorOverride bs = new StackedCursorOverride())
                    {
                        WriteBusy("REPORT_CarregandoRelatorio");
                        report.ReloadWithComments(cmtWindow.ReportComments);
                        Utils.ClearStatus();
                    }
                }
            }
            else
            {
                // The cursor override and busy status also cover hiding the comments.
                using (StackedCursorOverride bs = new StackedCursorOverride())
                {
                    WriteBusy("REPORT_CarregandoRelatorio");
                    report.HideComments();
                    Utils.ClearStatus();
                }
            }
        }

        private void btnPreferenciasRelatorio_Click(object sender, RoutedEventArgs e)
        {
            WriteActivity("Preferencia de Relatorio Clicked");
        }

        private void btnDesregistrar_Click(object sender, RoutedEventArgs e)
        {
        }


        #endregion

        #region  Toolbar (Backstage)

        internal bool HasValidated { get; set; }

        private void btnExibirLicenca_Click(object sender, RoutedEventArgs e)
        {
        }

        private void linkConfigProxy_Click(object sender, RoutedEventArgs e)
        {
            // Proxy settings are edited in a modal window owned by this one.
            new ProxyWindow { Owner = this }.ShowDialog();
        }

        /// <summary>
        /// Opens a .blb file and passes it to AbrirArquivoBlbComo with the table fallback turned
        /// on. An IOException from ProtoOpen is shown as the EXCEPTION_HasOpen warning; other
        /// exceptions are not caught here.
        /// </summary>
        private void btnAbrirBlbPadrao_Click(object sender, RoutedEventArgs e)
        {
            WriteActivity("Abrir Blb Padrao Clicked");
            PowerOpenDialog dlg = new PowerOpenDialog(PowerOpenDialog.TipoArquivo.BLB, Utils.StringLocalizavel("BACKSTAGE_Abrir"), false);
            if (dlg.Execute.Value)
            {
                using (StackedCursorOverride ch = new StackedCursorOverride())
                {
                    try
                    {
                        var superBlob = Data.SuperBlob.ProtoOpen(dlg.FileName, true);

                        if (superBlob != null)
                        {
                            AbrirArquivoBlbComo(superBlob, true);
                        }
                    }
                    catch (IOException)
                    {
                        WriteWarning("EXCEPTION_HasOpen", "HINT_HasOpen");
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Opens the blob in each view the settings enable, in the order table, report, chart.
        /// hasOpened records whether any view has opened so far; after that, later views receive a
        /// Clone of the blob while the first view keeps the original.
        /// </summary>
        private void AbrirArquivoBlbComo(Data.SuperBlob blob, bool openTableByDefault = false)
        {
            var hasOpenedSomething = false;

            using (StackedCursorOverride ch = new StackedCursorOverride())
            {
                var hasOpened = false;

                // The saved table type is mapped to an observation flag and ANDed with
                // AvailableObservations. A result of zero means the blob lacks that data, so the
                // table type of the first observation is used instead.
                if (Properties.Settings.Default.OpenTable)
                {
                    // Fallback to measure
                    if ((blob.AvailableObservations &
                         StringEnum.ToObservationType((DataView.Tables.TableType)Properties.Settings.Default.TipoTabela)) ==
                        0)
                    {
                        DataView.Tables.TableType tableType =
                                StringEnum.ToTableViewType(blob.Observations.First().ObservationType);
                        hasOpened |= OpenTable(blob, tableType);
                    }
                    else
                    {
                        hasOpened |= OpenTable(blob,
                                (DataView.Tables.TableType)Properties.Settings.Default.TipoTabela);
                    }
                }

                if (Properties.Settings.Default.OpenReport)
                {
                    // Requesting a report or a chart sets hasOpenedSomething even if opening
                    // fails, but the table branch does not. So when only tables are enabled, the
                    // status is cleared at the end.
                    hasOpenedSomething = true;

                    hasOpened |= OpenReport(hasOpened ? blob.Clone() as Data.SuperBlob : blob, (DataView.Reports.ReportType)Properties.Settings.Default.TipoRelatorio);
                }

                if (Properties.Settings.Default.OpenChart)
                {
                    hasOpenedSomething = true;
                    var plotType = Properties.Settings.Default.TipoGrafico;

                    // Harmonics and flicker line charts are given their matching observation type
                    // explicitly. Every other chart type uses OpenChart's default.
                    if ((DataView.Charts.ChartType)plotType == DataView.Charts.ChartType.HarmonicsChart)
                    {
                        hasOpened |= OpenChart(hasOpened ? blob.Clone() as Data.SuperBlob : blob, (DataView.Charts.ChartType)plotType, Data.ObservationType.Harmonics);
                    }
                    else if ((DataView.Charts.ChartType)plotType == DataView.Charts.ChartType.FlickerLineChart)
                    {
                        hasOpened |= OpenChart(hasOpened ? blob.Clone() as Data.SuperBlob : blob, (DataView.Charts.ChartType)plotType, Data.ObservationType.Flicker);
                    }
                    else
                    {
                        hasOpened |= OpenChart(hasOpened ? blob.Clone() as Data.SuperBlob : blob, (DataView.Charts.ChartType)plotType);
                    }
                }

                // When nothing opened and the caller allows the fallback, a table for the first
                // observation's type is opened. A blob with no observations opens nothing.
                if (!hasOpened && openTableByDefault)
                {
                    hasOpenedSomething = true;

                    if (blob.Observations.Count > 0)
                    {
                        var plotObservationType = blob.Observations[0].ObservationType;
                        OpenTable(blob, StringEnum.ToTableViewType(plotObservationType));
                    }
                }

                if (!hasOpenedSomething)
                {
                    Utils.ClearStatus();
                }
            }
        }

        /// <summary>
        /// Opens the blob in the single view selected by openMode, using the saved type when that
        /// view's auto-open setting is on. Modes not listed open nothing.
        /// </summary>
        private void AbrirArquivoBlbComo(Utils.BlbMode openMode, Data.SuperBlob blob)
        {
            using (StackedCursorOverride ch = new StackedCursorOverride())
            {
                switch (openMode)
                {
                case Utils.BlbMode.Table:
                    {
                        // With table auto-open off, the harmonics table is used instead of the
                        // saved table type.
                        DataView.Tables.TableType viewType = Properties.Settings.Default.OpenTable ? (DataView.Tables.TableType)Properties.Settings.Default.TipoTabela : DataView.Tables.TableType.HARMONICS;
                        OpenTable(blob, viewType);
                        break;
                    }
                case Utils.BlbMode.Chart:
                    {
                        // When chart auto-open is off, the frequency chart is used instead of the saved
                        // chart type.
                        DataView.Charts.ChartType plotType = Properties.Settings.Default.OpenChart ? (DataView.Charts.ChartType)Properties.Settings.Default.TipoGrafico : DataView.Charts.ChartType.FrequencyChart;
                        OpenChart(blob, plotType);
                        break;
                    }
                case Utils.BlbMode.Report:
                    {
                        // When report auto-open is off, the conformity report is used instead of
                        // the saved report type.
                        DataView.Reports.ReportType reportType = Properties.Settings.Default.OpenReport ? (DataView.Reports.ReportType)Properties.Settings.Default.TipoRelatorio : DataView.Reports.ReportType.ANEELConformity;
                        OpenReport(blob, reportType);
                        break;
                    }
                default:
                    {
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Starts automation on a connected equipment that supports it, chosen by the user. The
        /// handler does nothing while the context is already locked, or when the chooser closes
        /// without a choice.
        /// </summary>
        private void btnAutomation_Click(object sender, RoutedEventArgs e)
        {
            if (ContextIsLocked)
            {
                return;
            }

            ChooseEquipmentWindow chsWindow = new ChooseEquipmentWindow(ConnectedEquipments, DefEquipamentos.EquipmentCapability.Automation, Utils.StringLocalizavel("Label_Automacao"), Utils.StringLocalizavel("CHOOSEWINDOW_AutomationDesc"))
            {
                Owner = this
            };

            chsWindow.ShowDialog();

            if (chsWindow.ChosenEquipment == null)
            {
                return;
            }

            CurrentEquipment = chsWindow.ChosenEquipment;

            // The context status is updated with the choice only when more than one equipment is
            // connected.
            if (ConnectedEquipments.Count > 1)
            {
                UpdateContextStatus(sender, CurrentEquipment);
            }
            using (StackedCursorOverride _curOverride = new StackedCursorOverride())
            {
                // The context is locked, the other tabs are blocked and the content is cleared
                // before automationTab.Start runs.
                ContextIsLocked = true;
                BlocksAllTabsExcept(automationTab);
                RemoveFilhosExcetoRibbon(null);
                automationGroup.Visibility = Visibility.Visible;
                mainRibbon.SelectedTabItem = automationTab;
                automationTab.Start(CurrentEquipment);
            }
        }

        /// <summary>
        /// Toggle handler: checking opens the relay view for a chosen equipment, and unchecking
        /// removes that view and re-enables the tabs. Cancelling the chooser, or choosing an
        /// equipment in automatic mode, unchecks the button again.
        /// </summary>
        private void btnAcionamentos_Click(object sender, RoutedEventArgs e)
        {
            if (btnAcionamentos.IsChecked == true)
            {
                ChooseEquipmentWindow chsWindow = new ChooseEquipmentWindow(ConnectedEquipments, DefEquipamentos.EquipmentCapability.Relays,
                        Utils.StringLocalizavel("BUTTON_Acionamentos"), Utils.StringLocalizavel("CHOOSEWINDOW_RelaysDesc"))
                {
                        Owner = this
                };

                chsWindow.ShowDialog();

                if (chsWindow.ChosenEquipment == null)
                {
                    btnAcionamentos.IsChecked = false;
                    return;
                }

                CurrentEquipment = chsWindow.ChosenEquipment;

                if (ConnectedEquipments.Count > 1)
                {
                    UpdateContextStatus(sender, CurrentEquipment);
                }

                using (StackedCursorOverride _stk = new StackedCursorOverride())
                {
                    StatusHandler.Default.Status = new ActivityStatus
                    {
                            Title = "Janela Acionamentos Iniciada"
                    };

                    StatusHandler.Default.Status = new InfoStatus
                    {
                            Title = "INFO_Acionamentos",
                            Description = "INFO_AcionamentosOpen"
                    };

                    try
                    {
                        string momodeRegister = "u16OperationMode";
                        string ctrlRegister = "u32TipoControle";

                        // Relays are refused when u16OperationMode reads 0xFF00, or when
                        // u32TipoControle is present and not 1. A missing register does not block
                        // on its own.
                        if (CurrentEquipment.Registers.ContainsKey(momodeRegister) && CurrentEquipment.Registers[momodeRegister].Value == 0xFF00
                         || CurrentEquipment.Registers.ContainsKey(ctrlRegister) && CurrentEquipment.Registers[ctrlRegister].Value != 1)
                        {
                            StatusHandler.Default.Status = new WarningStatus
                            {
                                    Title = "WARNING_EquipModoAutomatico",
                                    Description = "WARNING_EquipModoAutomatico_Desc"
                            };

                            btnAcionamentos.IsChecked = false;
                            return;
                        }

                        // The content is cleared and every tab except tabProgramacao is blocked
                        // before AcionUI builds the grid that becomes the main content.
                        RemoveFilhosExcetoRibbon(null);
                        BlocksAllTabsExcept(tabProgramacao);
                        AcionUI tabAcionamentos = new AcionUI(CurrentEquipment);
                        Grid gridAcionamentos = tabAcionamentos.LoadAcionamentos();

                        SetMainGridContent(gridAcionamentos);

                        // After the view opens, any change of ribbon tab unchecks the button.
                        mainRibbon.SelectedTabChanged += (src, ev) =>
                        {
                            if (btnAcionamentos.IsChecked.Value)
                                btnAcionamentos.IsChecked = false;
                        };
                    }
                    catch (Exception ex)
                    {
                        // A failure while reading registers or building the view is reported as a
                        // communication error, and the context status is cleared.
                        ClearContextStatus();
                        StatusHandler.Default.Status = new ErrorStatus
                        {
                                Title = "ERROR_FalhaAcionamentos",
                                Description = "MENSAGEM_LostCommunication",
                                Severity = ErrorStatus.ErrorSeverity.Expected,
                                InnerException = ex,
                                ErrorCode = ErrorStatus.GetErrorCode(ErrorCodes.Modules.Outputs,
                                        ErrorCodes.Operations.ReadFromEquip, ErrorCodes.Error.CommunicationFail,
                                        ErrorStatus.ErrorSeverity.Expected)
                        };
                    }
                }
            }
            else
            {
                // Unchecking reverses the open: it clears the status and content, then re-enables
                // the tabs.
                StatusHandler.Default.Status = new ActivityStatus { Title = "Janela Acionamentos Finalizada" };
                Utils.ClearStatus();
                RemoveFilhosExcetoRibbon(null);
                DesbloquearTabs();
            }
        }

        #endregion

        /// <summary>
        /// The setter raises PropertyChanged only when a different element is assigned. Assigning
        /// the same instance again does nothing.
        /// </summary>
        public UIElement MainGridContent
        {
            get { return _MainGridContent; }
            set
            {
                if (value != _MainGridContent)
                {
                    _MainGridContent = value;
                    OnPropertyChanged(nameof(MainGridContent));
                }
            }
        }

        /// <summary>
        /// Re-enables every ribbon tab and its group, except tabs whose Tag is the string NOLOCK,
        /// which are left as they are. It then enables the backstage, resets tabsBloqued and clears
        /// the context status.
        /// </summary>
        internal void DesbloquearTabs()
        {
            foreach (RibbonTabItem tabItem in mainRibbon.Tabs)
            {
                if (!(tabItem.Tag is string) || (string)tabItem.Tag != "NOLOCK")
                {
                    if (tabItem.Group != null)
                    {
                        tabItem.Group.IsEnabled = true;
                    }
                    tabItem.IsEnabled = true;
                }
            }

            ribbonBackstage.IsEnabled = true;
            tabsBloqued = false;
            ClearContextStatus();
        }
    }
}
