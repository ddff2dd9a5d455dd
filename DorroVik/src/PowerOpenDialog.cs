/*
 * Wraps the WPF OpenFileDialog: the constructor turns a file type into a localized filter that
 * pairs the type's pattern with an all-files entry, and the properties show the dialog and pass
 * its results through. Filter strings alternate description and pattern, separated by '|'.
 */
using System.Reflection;

namespace DorroVik
{
	[Obfuscation(Feature = "renaming", ApplyToMembers = true)]
	public class PowerOpenDialog
	{
		private string FiltroArquivo;
		[Obfuscation(Feature = "renaming")]
		public enum TipoArquivo
		{
			BLB,
			CSV,
			PQD,
			TXT,
			IMS,
			XML,
			PMP,
			PNG,
			PQEXPORT,
			FSR,
			ALLFILES,
			IED,
		}
		private Microsoft.Win32.OpenFileDialog opd;
		private string tipoArquivo;
		private string todosArquivos;

		/// <summary>
		/// Example for IMS: "&lt;IMS label&gt; (*.ims)|*.ims|&lt;any-files label&gt; (*.*)|*.*",
		/// where both labels come from the localized strings.
		/// </summary>
		public PowerOpenDialog(TipoArquivo Arquivo, string titulo, bool allowMultiSelect = false)
		{
			todosArquivos = Utils.StringLocalizavel("ARQUIVO_ANY");
			switch (Arquivo)
			{
				case TipoArquivo.BLB:
					tipoArquivo = Utils.StringLocalizavel("ARQUIVO_BLB");
					this.FiltroArquivo = string.Format("{0} (*.blb)|*.blb|{1} (*.*)|*.*", tipoArquivo, todosArquivos);
					break;

				case TipoArquivo.FSR:
					tipoArquivo = Utils.StringLocalizavel("ARQUIVO_FSR");
					this.FiltroArquivo = string.Format("{0} (*.fsr)|*.fsr|{1} (*.*)|*.*", tipoArquivo, todosArquivos);
					break;

				case TipoArquivo.CSV:
					tipoArquivo = Utils.StringLocalizavel("ARQUIVO_CSV");
					this.FiltroArquivo = string.Format("{0} (*.csv)|*.csv|{1} (*.*)|*.*", tipoArquivo, todosArquivos);
					break;

				case TipoArquivo.PQD:
					tipoArquivo = Utils.StringLocalizavel("ARQUIVO_PQD");
					this.FiltroArquivo = string.Format("{0} (*.pqd)|*.pqd|{1} (*.*)|*.*", tipoArquivo, todosArquivos);
					break;

				case TipoArquivo.TXT:
					tipoArquivo = Utils.StringLocalizavel("ARQUIVO_TXT");
					this.FiltroArquivo = string.Format("{0} (*.txt)|*.txt|{1} (*.*)|*.*", tipoArquivo, todosArquivos);
					break;

				case TipoArquivo.IMS:
					tipoArquivo = Utils.StringLocalizavel("ARQUIVO_IMS");
					this.FiltroArquivo = string.Format("{0} (*.ims)|*.ims|{1} (*.*)|*.*", tipoArquivo, todosArquivos);
					break;

				case TipoArquivo.XML:
					tipoArquivo = Utils.StringLocalizavel("ARQUIVO_XML");
					this.FiltroArquivo = tipoArquivo + " (*.xml)|*.xml|" + todosArquivos + " (*.*)|*.*";
					break;
				// The PMP label is itself a format string filled with the software name; the
				// extension is appended after "*", so it must carry its leading dot, as ".png"
				// does below to give "*.png".
				case TipoArquivo.PMP:
					tipoArquivo = string.Format(Utils.StringLocalizavel("ARQUIVO_PMP"),
						Utils.StringLocalizavel("SOFTWARE_NAME"));
					this.FiltroArquivo = string.Format("{0} (*{2})|*{2}|{1} (*.*)|*.*", tipoArquivo, todosArquivos,
						ProjectUtils.ProjectExtension);
					break;
				case TipoArquivo.PNG:
					tipoArquivo = Utils.StringLocalizavel("ARQUIVO_PNG");
					this.FiltroArquivo = string.Format("{0} (*{2})|*{2}|{1} (*.*)|*.*", tipoArquivo, todosArquivos, ".png");
					break;
				case TipoArquivo.PQEXPORT:
					tipoArquivo = Utils.StringLocalizavel("ARQUIVO_PQEXPORT");
					this.FiltroArquivo = string.Format("{0} (*{2})|*{2}|{1} (*.*)|*.*", tipoArquivo, todosArquivos, ".pqexport");
					break;
				case TipoArquivo.IED:
					tipoArquivo = Utils.StringLocalizavel("ARQUIVO_IED");
					this.FiltroArquivo = string.Format("{0} (*{2})|*{2}|{1} (*.*)|*.*", tipoArquivo, todosArquivos, ".ied");
					break;
				case TipoArquivo.ALLFILES:
					tipoArquivo = Utils.StringLocalizavel("ARQUIVO_ANY");
					this.FiltroArquivo = string.Format("{0} (*.*)|*.*", todosArquivos);
					break;
			}
			opd = new Microsoft.Win32.OpenFileDialog
			{
				Filter = FiltroArquivo,
				InitialDirectory = "",
				Title = titulo,
				Multiselect = allowMultiSelect
			};
		}

		public bool? Execute
		{
			// Every read opens the modal dialog anew, so callers should read it once; a cancelled
			// dialog yields false.
			get { return opd.ShowDialog(); }
		}

		public string FileName
		{
			get { return opd.FileName; }
		}

		public string[] FileNames
		{
			// Holds all selected files only when allowMultiSelect was true; otherwise it holds the
			// single chosen file.
			get { return opd.FileNames; }
		}

		public string SafeFileName
		{
			// Unlike SafeFileNames, which keeps extensions, this strips the extension as well as
			// the directory, e.g. "C:\x\med.ims" gives "med".
			get { return System.IO.Path.GetFileNameWithoutExtension(opd.SafeFileName); }
		}

		public string[] SafeFileNames
		{
			get { return opd.SafeFileNames; }
		}
	}
}
