/*
 * Drives a WPF wizard that converts an .ims file into a blob file. Picking a target equipment sets
 * EquipmentTarget and moves to Page1; an existing .ims path enables the next page; entering Page2
 * runs BlobFromIMS synchronously and stores its result in Blob0 with a suggested .blb path.
 * Finishing writes Blob0 with BinaryFormatter to that path, reports the outcome and can open the
 * file in the main window. Computed flags are bound through INotifyPropertyChanged and
 * re-announced by hand whenever the blob or the output path changes.
 */
using Microsoft.Win32;
using DorroVik.Data;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Reflection;
using System.Runtime.Serialization.Formatters.Binary;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Xceed.Wpf.Toolkit;

namespace DorroVik
{
	/// <summary>
	/// Interaction logic for ConversionWizardWindow.xaml
	/// </summary>
	public partial class ConversionWizardWindow : Window, INotifyPropertyChanged
	{
		public ConversionWizardWindow()
		{
			// Detaching before attaching keeps a single subscription; removing a handler that was
			// never added does nothing.
			this.KeyDown -= new KeyEventHandler(ConversionWizardWindow_KeyDown);
			this.KeyDown += new KeyEventHandler(ConversionWizardWindow_KeyDown);
			InitializeComponent();
		}

		private void ConversionWizardWindow_KeyDown(object sender, KeyEventArgs e)
		{
			if (e.Key == Key.Escape)
				this.Close();
		}

		public ConversionWizardWindow(string FilePath) : this() // Chama o construtor sem parâmetros
		{
			InitializeComponent();
			txtCaminhoArquivoIMS.Text = FilePath;
		}

		private Data.SuperBlob _blob0;

		internal BlobFromIMS.Target EquipmentTarget { get; set; }

		[Obfuscation(Feature = "renaming")]
		public SuperBlob Blob0
		{
			get { return _blob0; }
			// The flag properties below have no state of their own and are computed from Blob0, so
			// each is announced again whenever the blob is replaced.
			set
			{
				_blob0 = value;
				OnPropertyChanged("Blob0");
				OnPropertyChanged("HasMeasures");
				OnPropertyChanged("HasHarmonics");
				OnPropertyChanged("HasDisturbances");
				OnPropertyChanged("CanFinish");
			}
		}

		[Obfuscation(Feature = "renaming")]
		public bool IsPathValid
		{
			get
			{
				// Case-sensitive suffix test: "out.BLB", or a bare folder path such as the one set
				// by the folder picker, leaves Finish disabled until a name ending in .blb is
				// typed.
				if (txtCaminhoArquivoBLB.Text.EndsWith(".blb")) return true;
				else return false;
			}
		}

		[Obfuscation(Feature = "renaming")]
		public bool CanFinish
		{
			get
			{
				if (Blob0 != null && IsPathValid) return true;
				else return false;
			}
		}

		[Obfuscation(Feature = "renaming")]
		public bool HasMeasures
		{
			get
			{
				// Bit test on the flags value: true only when the Measures bit is set in
				// AvailableObservations.
				if (Blob0 != null && (Blob0.AvailableObservations & ObservationType.Measures) == ObservationType.Measures) return true;
				else return false;
			}
		}

		[Obfuscation(Feature = "renaming")]
		public bool HasHarmonics
		{
			get
			{
				if (Blob0 != null && (Blob0.AvailableObservations & ObservationType.Harmonics) == ObservationType.Harmonics) return true;
				else return false;
			}
		}

		[Obfuscation(Feature = "renaming")]
		public bool HasDisturbances
		{
			get
			{
				if (Blob0 != null && (Blob0.AvailableObservations & ObservationType.Disturbances) == ObservationType.Disturbances) return true;
				else return false;
			}
		}

		private void Window_Loaded(object sender, RoutedEventArgs e)
		{
			this.Topmost = true;
		}

		private void txtCaminhoArquivoBLB_TextChanged(object sender, TextChangedEventArgs e)
		{
			// IsPathValid reads the text box directly, so bindings learn of its change only
			// through these explicit notifications.
			OnPropertyChanged("IsPathValid");
			OnPropertyChanged("CanFinish");
		}

		protected void OnPropertyChanged(string name)
		{
			PropertyChangedEventHandler handler = PropertyChanged;
			if (handler != null)
				handler(this, new PropertyChangedEventArgs(name));
		}

		private void btnProcurarArquivoIMS_Click(object sender, RoutedEventArgs e)
		{
			PowerOpenDialog opd = new PowerOpenDialog(PowerOpenDialog.TipoArquivo.IMS, Utils.StringLocalizavel("CONVERSAO_ConverterArquivoIMS"));
			if (opd.Execute.Value == true)
			{
				txtCaminhoArquivoIMS.Text = opd.FileName;
			}
		}

		private void btnP600_Click(object sender, RoutedEventArgs e)
		{
			// Each equipment button records the conversion target and goes straight to the file
			// selection page.
			this.EquipmentTarget = BlobFromIMS.Target.P600;
			wizardConversao.CurrentPage = Page1;
		}

		private void btnP300_Click(object sender, RoutedEventArgs e)
		{
			EquipmentTarget = BlobFromIMS.Target.P300;
			wizardConversao.CurrentPage = Page1;
		}

		private void btnSMCM_Click(object sender, RoutedEventArgs e)
		{
			EquipmentTarget = BlobFromIMS.Target.SMCM;
			wizardConversao.CurrentPage = Page1;
		}

		private void txtCaminhoArquivoIMS_TextChanged(object sender, TextChangedEventArgs e)
		{
			try
			{
				// FileInfo throws on an empty or malformed path, which the catch turns into a
				// disabled Next button; the extension comparison is case-sensitive, so "a.IMS" is
				// also rejected.
				FileInfo afile = new FileInfo((sender as TextBox).Text);
				if (afile.Exists && afile.Extension == ".ims")
					Page1.CanSelectNextPage = true;
				else
					Page1.CanSelectNextPage = false;
			}
			catch
			{
				Page1.CanSelectNextPage = false;
			}
		}

		private void wizardConversao_PageChanged(object sender, RoutedEventArgs e)
		{
			if ((sender as Wizard).CurrentPage == Page2)
			{
				// Conversion runs on the UI thread, so the wait cursor is set on the main window
				// before it and restored after.
				Application.Current.MainWindow.Cursor = Cursors.Wait;
				BlobFromIMS ims = new BlobFromIMS(EquipmentTarget, txtCaminhoArquivoIMS.Text);
				ims.GerarBlb();
				this.Blob0 = ims.Blob;

				if (Blob0 != null)
				{
					// The OR keeps any origin flags already set on the blob.
					Blob0.DataOrigin |= SuperBlob.DATA_ORIGIN.ANALISADOR;
					// Replace swaps every ".ims" in the path, e.g. D:\dados\med.ims becomes
					// D:\dados\med.blb.
					txtCaminhoArquivoBLB.Text = txtCaminhoArquivoIMS.Text.Replace(".ims", ".blb");
				}
				Application.Current.MainWindow.Cursor = Cursors.Arrow;
			}
		}

		public event PropertyChangedEventHandler PropertyChanged;

		private void btnSelecionarDiretorioBLB_Click(object sender, RoutedEventArgs e)
		{
			FolderPickerLib.FolderPickerDialog dlg = new FolderPickerLib.FolderPickerDialog();
			dlg.Topmost = true;
			var ret = ((Window)dlg).ShowDialog();
			if (ret.GetValueOrDefault() == true)
			{
				txtCaminhoArquivoBLB.Text = dlg.SelectedPath;
			}
		}

		private void wizardConversao_Finish(object sender, RoutedEventArgs e)
		{
			// Three outcomes: null means the path was empty and nothing was written, true a
			// successful save, false any exception while opening or serializing.
			bool? retorno = null;
			try
			{
				if (!String.IsNullOrEmpty(txtCaminhoArquivoBLB.Text))
				{
					Stream fstream = File.Open(txtCaminhoArquivoBLB.Text, FileMode.Create);
					BinaryFormatter serializer = new BinaryFormatter();
					serializer.Serialize(fstream, Blob0);
					fstream.Close();
					retorno = true;
				}
			}
			catch
			{
				retorno = false;
			}
			string mensagem = string.Empty;
			if (!retorno.HasValue)
			{
				mensagem = Utils.StringLocalizavel("CONVERSAO_NenhumArquivoSalvo") + "\n";
			}
			else if (retorno == true)
			{
				mensagem += String.Format(Utils.StringLocalizavel("CONVERSAO_ArquivoSalvoSucesso"), Utils.StringLocalizavel("OBSM500_Instantaneos")) + "\n";
			}
			else if (retorno == false)
			{
				mensagem += String.Format(Utils.StringLocalizavel("CONVERSAO_ArquivoNaoFoiSalvo"), Utils.StringLocalizavel("OBSM500_Instantaneos")) + "\n";
			}

			System.Windows.MessageBox.Show(mensagem, Utils.StringLocalizavel("CONVERSAO_CompatibilidadeSmartAnalisador"));
			if (chkOpenOnComplete.IsChecked.Value)
			{
				// Built as an argument list for OpenFileFromArgs: the entry assembly's full name
				// first, then the saved file path.
				List<string> args = new List<string>
				{
					Assembly.GetEntryAssembly().FullName, txtCaminhoArquivoBLB.Text
				};
				(Application.Current.MainWindow as MainWindow).OpenFileFromArgs(args);
			}
		}
	}
}
