/*
 * Builds a WPF save-file dialog whose filter offers one chosen file type plus a catch-all entry.
 * The constructor cleans the suggested file name, looks up localized labels through Utils, builds
 * the filter from the TipoArquivo value and configures the dialog once. Callers then read Execute
 * to show the dialog and, when it returns true, read FileName to get the chosen path.
 */
using Microsoft.Win32;
using System.Reflection;

namespace DorroVik
{
    [Obfuscation(Feature = "renaming", ApplyToMembers = true)]
    /// <summary>
    /// Traduz os tipos de arquivo permitidos no salvamento de registros
    /// </summary>
    public class PowerSaveDialog
    {
        /// <summary>
        /// Tipos permitidos para armazenar
        /// </summary>
        [Obfuscation(Feature = "renaming")]
        public enum TipoArquivo
        {
            ALLFILES,
            BLB,
            CSV,
            PQD,
            TXT,
            PNG,
            PDF,
            XPS,
            XML,
            PMP,
            FSR,
            DAT,
            NONE
        }

        /// <summary>
        /// Filter in the dialog's "label|pattern|label|pattern" form, where the first pair is the
        /// type selected by default.
        /// </summary>
        private string FiltroArquivo;
        private SaveFileDialog svd;
        private string tipoArquivo;

        /// <summary>
        /// Localized label for the "*.*" entry that ends every filter except NONE.
        /// </summary>
        private string todosArquivos;

        public PowerSaveDialog(TipoArquivo Arquivo, string titulo, string fileName = "", string folder = null)
        {
            // The suggested name goes through Utils.CorrectFilename before it reaches the dialog.
            fileName = Utils.CorrectFilename(fileName);

            todosArquivos = Utils.StringLocalizavel("ARQUIVO_ANY");
            // Every enum value has a case here, and most follow the same two-entry pattern with
            // only the label key and extension changed.
            switch(Arquivo)
            {
                case TipoArquivo.BLB:
                    tipoArquivo = Utils.StringLocalizavel("ARQUIVO_BLB");
                    FiltroArquivo = string.Format("{0} (*.blb)|*.blb|{1} (*.*)|*.*", tipoArquivo, todosArquivos);
                    break;

                case TipoArquivo.FSR:
                    tipoArquivo = Utils.StringLocalizavel("ARQUIVO_FSR");
                    FiltroArquivo = string.Format("{0} (*.fsr)|*.fsr|{1} (*.*)|*.*", tipoArquivo, todosArquivos);
                    break;

                case TipoArquivo.CSV:
                    tipoArquivo = Utils.StringLocalizavel("ARQUIVO_CSV");
                    // For example, with the labels "CSV" and "All files" this produces "CSV
                    // (*.csv)|*.csv|All files (*.*)|*.*".
                    FiltroArquivo = string.Format("{0} (*.csv)|*.csv|{1} (*.*)|*.*", tipoArquivo, todosArquivos);
                    break;

                case TipoArquivo.DAT:
                    tipoArquivo = Utils.StringLocalizavel("ARQUIVO_DAT");
                    FiltroArquivo = string.Format("{0} (*.dat)|*.dat|{1} (*.*)|*.*", tipoArquivo, todosArquivos);
                    break;

                case TipoArquivo.PQD:
                    tipoArquivo = Utils.StringLocalizavel("ARQUIVO_PQD");
                    FiltroArquivo = string.Format("{0} (*.pqd)|*.pqd|{1} (*.*)|*.*", tipoArquivo, todosArquivos);
                    break;

                case TipoArquivo.TXT:
                    tipoArquivo = Utils.StringLocalizavel("ARQUIVO_TXT");
                    FiltroArquivo = string.Format("{0} (*.txt)|*.txt|{1} (*.*)|*.*", tipoArquivo, todosArquivos);
                    break;

                case TipoArquivo.PNG:
                    tipoArquivo = Utils.StringLocalizavel("ARQUIVO_PNG");
                    FiltroArquivo = string.Format("{0} (*.png)|*.png|{1} (*.*)|*.*", tipoArquivo, todosArquivos);
                    break;

                case TipoArquivo.PDF:
                    tipoArquivo = Utils.StringLocalizavel("ARQUIVO_PDF");
                    FiltroArquivo = string.Format("{0} (*.pdf)|*.pdf|{1} (*.*)|*.*", tipoArquivo, todosArquivos);
                    break;

                case TipoArquivo.XPS:
                    tipoArquivo = Utils.StringLocalizavel("ARQUIVO_XPS");
                    FiltroArquivo = string.Format("{0} (*.xps)|*.xps|{1} (*.*)|*.*", tipoArquivo, todosArquivos);
                    break;
                
                case TipoArquivo.XML:
                    tipoArquivo = Utils.StringLocalizavel("ARQUIVO_XML");
                    FiltroArquivo = string.Format("{0} (*.xml)|*.xml|{1} (*.*)|*.*", tipoArquivo, todosArquivos);
                    break;

                case TipoArquivo.PMP:
                    // The PMP label is itself a format string, and its {0} receives the localized
                    // software name.
                    tipoArquivo = string.Format(Utils.StringLocalizavel("ARQUIVO_PMP"), Utils.StringLocalizavel("SOFTWARE_NAME"));
                    // The extension from ProjectUtils.ProjectExtension is placed right after "*",
                    // so it must carry its own leading dot to form a pattern such as "*.ext".
                    FiltroArquivo = string.Format("{0} (*{2})|*{2}|{1} (*.*)|*.*", tipoArquivo, todosArquivos, ProjectUtils.ProjectExtension);
                    break;

                case TipoArquivo.NONE:
                    // An empty filter gives the dialog no type list at all.
                    tipoArquivo = string.Empty;
                    FiltroArquivo = string.Empty;
                    break;

                case TipoArquivo.ALLFILES:
                    tipoArquivo = Utils.StringLocalizavel("ARQUIVO_ANY");
                    // Only the catch-all entry is offered, and tipoArquivo is set but not used in
                    // the filter.
                    FiltroArquivo = string.Format("{0} (*.*)|*.*", todosArquivos);
                    break;
            }

            svd = new SaveFileDialog()
            {
                Filter = FiltroArquivo,
                FileName = fileName,
                Title = titulo
            };

            // A null folder leaves InitialDirectory as an empty string, so the dialog chooses its
            // own starting folder.
            if (folder != null)
            {
                svd.InitialDirectory = folder;
            }
            else
            {
                svd.InitialDirectory = "";
            }
        }

        public bool? Execute
        {
            get
            {
                // Every read of this property opens the dialog again and blocks until it closes.
                // True means the user confirmed a name, and anything else means no file was
                // chosen.
                return svd.ShowDialog();
            }
        }

        /// <summary>
        /// This holds the name given at construction until the dialog confirms a new one, so read
        /// it only after Execute returns true.
        /// </summary>
        public string FileName { get { return svd.FileName; } }
    }
}
