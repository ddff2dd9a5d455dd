/*
 * Runs a wizard that converts .pqexport files into blob files. The intro page takes paths joined
 * by ';', typed or picked, and enables Next only while each path exists with the .pqexport
 * extension. Entering Page1 lists the areas found and their per-observation record counts, all
 * unselected, and the select, deselect and invert buttons set those flags. Finish asks for an
 * output folder, converts each selected area with one PQExportConverter, saves each blob there
 * while asking before overwriting, and reports whether all were saved. Page1 stores the path text
 * in CurrentSourcePQExFile, and Finish converts that text.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Shapes;
using System.ComponentModel;
using System.IO;
using DorroVik.Log.SD.PQExportConverter;
using DorroVik.Data;
using System.Windows.Forms;
using static DorroVik.Log.SD.LogPQExport;
using Microsoft.Practices.EnterpriseLibrary.Logging;
using Xceed.Wpf.Toolkit;

namespace DorroVik
{
    /// <summary>
    /// Interaction logic for PQExportWizardWindow.xaml
    /// </summary>
    public partial class PQExportWizardWindow : Window, INotifyPropertyChanged
    {
        public const string FILE_PATH_SEPARATOR = ";";

        /// <summary>
        /// Created in wizard_Finish only after a folder is chosen, and disposed at the end of that
        /// handler.
        /// </summary>
        private PQExportConverter converter;
        private String DirPath = string.Empty, CurrentSourcePQExFile = string.Empty;   // Local onde será salvo o arquivo convertido
        /// <summary>
        /// Reset to true at each Finish and ANDed with each conversion result, so one failed area,
        /// one declined save or one exception leaves it false.
        /// </summary>
        private bool saved = true;                                              // Indica se todas as áreas selecionadas foram salvas

        public PQExportWizardWindow()
        {
            this.KeyDown += new System.Windows.Input.KeyEventHandler(PQExportWizardWindow_KeyDown);
            InitializeComponent();
        }

        public PQExportWizardWindow(string FilePath) : this()
        {
            // Setting Text raises TextChanged, so a preset path is checked, and Next enabled, the
            // same way as a typed one.
            this.txtCaminhoArquivoPQExp.Text = FilePath;
        }

        private void PQExportWizardWindow_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                this.Close();
            }
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Keeps the wizard above other windows once it is shown.
            this.Topmost = true;
        }

        /// <summary>
        /// Seleciona todas as áreas na listbox de áreas encontradas.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnSelectAll_Click(object sender, RoutedEventArgs e)
        {
            // Only the flags change here; wizard_Finish later reads them from lstAreas.Items.
            foreach (var item in (ObservableCollection<ExtSDAreaInformation>)this.lstAreas.ItemsSource)
            {
                item.IsSelectedForDownload = true;
            }
        }

        /// <summary>
        /// Deseleciona todas as áreas na listbox de áreas encontradas.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnDeselectAll_Click(object sender, RoutedEventArgs e)
        {
            foreach (var item in (ObservableCollection<ExtSDAreaInformation>)this.lstAreas.ItemsSource)
            {
                item.IsSelectedForDownload = false;
            }
        }

        /// <summary>
        /// Inverte a seleção de todas as áreas na listbox de áreas encontradas.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnInvertAll_Click(object sender, RoutedEventArgs e)
        {
            foreach (var item in (ObservableCollection<ExtSDAreaInformation>)this.lstAreas.ItemsSource)
            {
                item.IsSelectedForDownload = !item.IsSelectedForDownload;
            }
        }

        /// <summary>
        /// Permite que o usuário selecione os arquivos que ele deseja converter.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnProcurarArquivoPQExp_Click(object sender, RoutedEventArgs e)
        {
            PowerOpenDialog openDialog = new PowerOpenDialog(PowerOpenDialog.TipoArquivo.PQEXPORT, Utils.StringLocalizavel("CONVERSAO_ConverterArquivoPQExport"), false);
            if ((bool)openDialog.Execute)
            {
                // Several picks are joined with ';', the separator that the text-changed check
                // splits on; CreateFileInformation and PQExportConverter later receive the joined
                // text as one string.
                this.txtCaminhoArquivoPQExp.Text = string.Join(";", openDialog.FileNames);
            }
        }

        /// <summary>
        /// Verifica se o caminho do arquivo de entrada existe e é um arquivo .pqexport
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void txtCaminhoArquivoIMS_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                // Empty segments from a doubled or trailing ';' are dropped before the check.
                string[] files = (sender as System.Windows.Controls.TextBox).Text.Split(";".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
                foreach (var file in files)
                {
                    FileInfo fi = new FileInfo(file);
                    // The extension test is an exact, case-sensitive match, and one missing or
                    // mismatched file disables Next for the whole list.
                    if (!fi.Exists || fi.Extension != ".pqexport")
                    {
                        this.IntroPage.CanSelectNextPage = false;
                        return;
                    }
                }

                this.IntroPage.CanSelectNextPage = true;
            }
            catch
            {
                // Paths that FileInfo rejects end up here and disable Next.
                this.IntroPage.CanSelectNextPage = false;
            }
        }

        /// <summary>
        /// Evento que carrega os areas encontradas no arquivoPQExp, e permite
        /// que o usuário escolha quais arquivos ele deseja converter.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void wizard_PageChanged(object sender, RoutedEventArgs e)
        {
            // Only arriving on Page1 reloads the list, so going back and then forward rebuilds it
            // and drops earlier selections.
            if ((sender as Xceed.Wpf.Toolkit.Wizard).CurrentPage == this.Page1)
            {
                try
                {
                    Utils.SetCursor(Utils.Ponteiro.Wait);
                    //Obter string do caminho separado por ; (passa indiferente de terem espaços (string.Join(";", fileList.SelectedIndexes) => "1; 2; 3")
                    var FilePath = this.txtCaminhoArquivoPQExp.Text;

                    ObservableCollection<ExtSDAreaInformation> lista = new ObservableCollection<ExtSDAreaInformation>();

                    // Reads the area names and, for each area, tuples whose first item is the area
                    // name and whose second item carries an observation type and its record count.
                    var fileInformation = PQExportConverter.CreateFileInformation(FilePath);
                    string info = "";
                    foreach (var item in fileInformation.AreaNames)
                    {
                        foreach (var obsInfo in fileInformation.ObservationsInfo.Where((x) => x.Item1 == item))
                        {
                            // Builds text such as "<type>: 120   <type>: 40   " for one area; info
                            // is reset after each area so that counts do not carry over to the
                            // next one.
                            info += string.Format("{0}: {1}   ",
                                LocalizedObservationConverter.GetStringFromObsType(obsInfo.Item2.ObservationType),
                                obsInfo.Item2.TotalRecords);
                        }
                        lista.Add(new ExtSDAreaInformation { VisibleAreaName = item, AreaInformation = info, IsSelectedForDownload = false });
                        info = "";
                        Utils.ClearStatus();
                    }

                    lstAreas.ItemsSource = lista;

                    Utils.SetCursor(Utils.Ponteiro.Arrow);
                    // Finish is allowed only when at least one area was found.
                    this.Page1.CanFinish = lista.Count > 0;
                    // Stored only after a successful read, so Finish converts the same text that
                    // produced the list.
                    CurrentSourcePQExFile = FilePath;
                }
                catch (Exception ex)
                {
                    System.Windows.MessageBox.Show(string.Format("Erro durante a operação. Não foi possível obter informações das observações do arquivo .pqexport."));
                    try { Utils.SetCursor(Utils.Ponteiro.Arrow); } catch { }
                    // Any other exception is reported and swallowed, which leaves the previous
                    // list and Finish state in place; out-of-memory is rethrown after the message
                    // and the cursor reset.
                    if (ex is OutOfMemoryException)
                    {
                        throw ex;
                    }
                }
            }
        }

        private void wizard_Finish(object sender, RoutedEventArgs e)
        {
            System.Windows.Forms.FolderBrowserDialog folderBrowserDialog = new System.Windows.Forms.FolderBrowserDialog()
            {
                ShowNewFolderButton = true,
                SelectedPath = System.IO.Path.GetDirectoryName(CurrentSourcePQExFile)
            };
            System.Windows.Forms.DialogResult dialogResult = folderBrowserDialog.ShowDialog();

            // Exceção que ocorrer durante a conversão
            Exception ex = null;
            bool isSomethingSelected = false;

            if (dialogResult == System.Windows.Forms.DialogResult.OK)
            {
                DirPath = folderBrowserDialog.SelectedPath + @"\";
                // One converter serves every selected area; for each area, StartConversion runs
                // before SuperBlobFileName and SaveBlob are used.
                converter = new PQExportConverter(CurrentSourcePQExFile);
                try
                {
                    this.saved = true;
                    foreach (ExtSDAreaInformation item in this.lstAreas.Items)
                    {
                        if (item.IsSelectedForDownload)
                        {
                            isSomethingSelected = true;
                            using (StackedCursorOverride stack = new StackedCursorOverride(false))
                            {
                                // The &= keeps saved false once any area fails, while the loop
                                // still goes on to the remaining areas.
                                this.saved &= converter.StartConversion(item.VisibleAreaName);
                            }
                            // An existing file triggers an overwrite prompt: Yes overwrites it, No
                            // opens a save dialog for another name, and only cancelling that
                            // dialog falls through and marks the area as unsaved.
                            if (File.Exists(DirPath + @"\" + converter.SuperBlobFileName))
                            {
                                if (System.Windows.MessageBox.Show(string.Format(Utils.StringLocalizavel("AVISO_Sobreescrever"), DirPath + @"\" + converter.SuperBlobFileName),
                                    Utils.StringLocalizavel("MAP_Sobrescrever"), System.Windows.MessageBoxButton.YesNo) == System.Windows.MessageBoxResult.Yes)
                                {
                                    using (StackedCursorOverride stack = new StackedCursorOverride(false))
                                    {
                                        converter.SaveBlob(DirPath + @"\" + converter.SuperBlobFileName);
                                    }
                                    continue;
                                }
                                else
                                {
                                    PowerSaveDialog powerSaveDialog = new PowerSaveDialog(PowerSaveDialog.TipoArquivo.BLB, Utils.StringLocalizavel("SD_SalvarArquivo"),
                                        converter.SuperBlobFileName, DirPath);
                                    if ((bool)powerSaveDialog.Execute)
                                    {
                                        using (StackedCursorOverride stack = new StackedCursorOverride(false))
                                        {
                                            converter.SaveBlob(powerSaveDialog.FileName);
                                        }
                                        continue;
                                    }
                                }
                                this.saved = false;
                                continue;
                            }
                            else
                            {
                                using (StackedCursorOverride stack = new StackedCursorOverride(false))
                                {
                                    converter.SaveBlob(DirPath + @"\" + converter.SuperBlobFileName);
                                }
                            }
                        }
                    }
                }
                catch (Exception mainEx)
                {
                    // An exception stops the remaining areas; it is kept so that out-of-memory can
                    // be rethrown after the user is told.
                    ex = mainEx;
                    this.saved = false;
                }

                // Success is reported only when something was selected and every selected area was
                // converted and saved; an empty selection shows the may-not-be-saved message.
                if (this.saved && isSomethingSelected)
                {
                    System.Windows.MessageBox.Show(string.Format(Utils.StringLocalizavel("CONVERSAO_FilesSavedSuccessfully")));
                }
                else
                {
                    System.Windows.MessageBox.Show(string.Format(Utils.StringLocalizavel("CONVERSAO_FilesMayNotBeSavedSuccessfully")));
                    if (ex is OutOfMemoryException)
                    {
                        throw ex;
                    }
                }
            }
            else
            {
                // Cancelling the folder dialog converts nothing and marks the Finish event as
                // handled.
                e.Handled = true;
            }
            // Runs on both paths, and the null-conditional dispose covers the case where no
            // converter was ever created.
            Utils.SetCursor(Utils.Ponteiro.Arrow);
            // Free the memory used in the conversion
            converter?.Dispose();
        }

        public event PropertyChangedEventHandler PropertyChanged;
    }
}
