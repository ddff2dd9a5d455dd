using DorroVik.DataView.Charts;
using System.Windows;

namespace DorroVik.tools.dataview.charts.dialogs
{
	/// <summary>
	/// Caixa de diálogo para salvar como PNG
	/// </summary>
	public partial class DialogSaveAsPNG : Window
	{
		/// <summary>
		/// The OK handler uses View, so only the ChartView constructor supports exporting.
		/// </summary>
		private ChartView View { get; set; }

		/// <summary>
		/// Inicializador Default
		/// </summary>
		public DialogSaveAsPNG()
		{
			InitializeComponent();
		}

		/// <summary>
		/// Inicializador que pega a tela que vai ser exportada
		/// </summary>
		/// <param name="view">Tela que será exportada</param>
		public DialogSaveAsPNG(ChartView view)
		{
			View = view;
			// InitializeComponent must run first because it creates TitleField.
			InitializeComponent();
			this.TitleField.Text = view.ActualModel.Title;
		}

		/// <summary>
		/// Botão de Impressão de Gráfico
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void btnPrintChart_Click(object sender, RoutedEventArgs e)
		{
			if (View.ActualModel.Title != this.TitleField.Text)
			{
				// The title is changed on the chart model before the save dialog opens, so it
				// stays changed even if saving is cancelled.
				View.ActualModel.Title = this.TitleField.Text;
			}

			PowerSaveDialog dlg = new PowerSaveDialog(PowerSaveDialog.TipoArquivo.PNG, Utils.StringLocalizavel("SALVAR_PNG"), this.TitleField.Text, null);

			if (dlg.Execute.Value)
			{
				View.ExportToPNG(dlg.FileName);
			}

			// The window closes whether or not a file was saved.
			this.Close();
		}

		/// <summary>
		/// Botão de Cancelamento da Janela
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void btnCancel_Click(object sender, RoutedEventArgs e)
		{
			this.Close();
		}
	}
}
