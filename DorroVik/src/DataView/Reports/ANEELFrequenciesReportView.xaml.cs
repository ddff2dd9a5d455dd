/*
 * Builds the first page of a frequency report from a SuperBlob. A logic object parses the blob,
 * and two chart objects built on that same logic supply OxyPlot models, which are placed in grids.
 * The header text boxes are filled from the logic and its data source. Pages after the first are
 * TransgressionTable pages over the logic's transgression records, and PageCount sizes them.
 * Dispose releases the charts and drops the logic, so most members, which read _logic, cannot be
 * used afterwards.
 */
using OxyPlot.Wpf;
using DorroVik.Data;
using System;
using System.Linq;
using System.Windows.Media;
using static DorroVik.DataView.Reports.ANEELFrequenciesReportLogic;

namespace DorroVik.DataView.Reports
{
    /// <summary>
    /// Lógica interna para ANEELFrequenciesReportView.xaml
    /// </summary>
    public partial class ANEELFrequenciesReportView : IReportWithComments, IMultiPageReport, IReport, IDisposable
    {
        /// <summary>
        /// Set once in the constructor and shared by both charts and the header properties; Dispose
        /// sets it to null.
        /// </summary>
        private ANEELFrequenciesReportLogic _logic;

        private ANEELFrequenciesDistChart _distChart;

        private ANEELFrequenciesLineChart _frequencyChart;

        private string EquipName
        {
            get
            {
                // When the equipment description has no equipment entry, a fixed placeholder text
                // is shown instead of a name.
                if (_logic.DataSource.EquipmentDescription.Equipamento == null)
                    return "Dados não disponíveis";
                return _logic.DataSource.EquipmentDescription.Equipamento.Name;
            }
        }

        private string EquipModel
        {
            get
            {
                // A single space is returned when there is no model, so the header still reads as
                // name, spaces and serial.
                if (_logic.DataSource.EquipmentDescription.Modelo == null)
                    return " ";
                return _logic.DataSource.EquipmentDescription.Modelo.Name;
            }
        }

        public string AreaName => _logic.DataSource.AreaName;

        private string Serial
        {
            get
            {
                string serial;

                serial = _logic.DataSource.ExtendedSerialNumber;

                // The extended serial wins when present. Otherwise the numeric serial is used, and
                // zero shows as "-". For example, a null extended serial with SerialNumber 1234
                // gives "1234".
                if (serial == null)
                {
                    if (_logic.DataSource.SerialNumber == 0)
                        serial = "-";
                    else
                        serial = string.Format("{0}", _logic.DataSource.SerialNumber);
                }

                return serial;
            }
        }

        /// <summary>
        /// Inicia o Relatório
        /// </summary>
        public ANEELFrequenciesReportView(SuperBlob blob)
        {
            this.InitializeComponent();

            _logic = new ANEELFrequenciesReportLogic(blob);

            // Both charts receive the same logic instance, so they plot the same parsed data that
            // the text fields below describe.
            _distChart = new ANEELFrequenciesDistChart(_logic);
            _frequencyChart = new ANEELFrequenciesLineChart(_logic);

            grdLineChart.Children.Add(new OxyPlot.Wpf.Plot()
            {
                Background = Brushes.Transparent,
                Model = _frequencyChart.plot,
                Width = 700,
                Height = 300,
            });

            grdDistChart.Children.Add(new OxyPlot.Wpf.Plot()
            {
                Background = Brushes.Transparent,
                Model = _distChart.plot,
                Width = 700,
                Height = 300,
            });


            txtAreaName.Text = this.AreaName;
            txtNumSerie.Text = $"{EquipName} {EquipModel} {Serial}";
            txtIntRegistros.Text = $"{_logic.LogInterval}";
            // First() and Last() throw on an empty sequence, so this constructor needs at least
            // one timestamp.
            txtPeriodDate.Text = $"{_logic.Timestamps.First()} {Utils.StringLocalizavel("Faltas_PreposicaoAte")} {_logic.Timestamps.Last()}";
            txtTotalRecords.Text = $"{_logic.RecordCount}";
            // The glossary embeds LogInterval as seconds, matching the interval shown in
            // txtIntRegistros.
            txtGlossary.Text = "Os limites de frequência definidos estão de acordo com o PRODIST módulo 8, revisão 12." +
                $" A frequência média representa o valor médio calculado dentro de cada intervalo de {_logic.LogInterval}s."    +
                " A frequência máxima representa o valor de pico máximo atingido dentro de cada intervalo."      +
                " A frequência mínima representa o valor de pico mínimo atingido dentro de cada intervalo.";
            txtNominalFrequecy.Text = $"{_logic.GetNominalFrequency()}";
        }


        /// <summary>
        /// Metodo implementado pela interface IReportWithComments. Mostra os comentarios 
        /// passados como parametro no relatorio.
        /// </summary>
        /// <param name="comments">Comentario a ser mostrado no formulario.</param>
        public void ReloadWithComments(string comments)
        {
            // The panel is made visible before its text is set. GetCurrentComments still returns
            // the text after HideComments collapses the panel.
            stkComments.Visibility = System.Windows.Visibility.Visible;
            txtComments.Text = comments;
        }

        /// <summary>
        /// Metodo implementado pela interface IReportWithComments. Oculta os comentarios do relatorio.
        /// </summary>
        public void HideComments()
        {
            stkComments.Visibility = System.Windows.Visibility.Collapsed;
        }

        /// <summary>
        /// Metodo implementado pela interface IReportWithComments. Retorna os comentarios atuais.
        /// </summary>
        /// <returns>Os comentarios que estao no box de comentarios do relatorio.</returns>
        public string GetCurrentComments()
        {
            return txtComments.Text;
        }

        /// <summary>
        /// Cria as paginas seguintes do multipage
        /// </summary>
        /// <param name="pageIndex">Numero da pagina</param>
        /// <returns></returns>
        public System.Windows.Controls.Grid PageContent(int pageIndex)
        {
            // Page 0 is this view itself. Any other index builds a new TransgressionTable for that
            // index over the transgression records.
            if (pageIndex == 0)
                return this;
            else
                return new TransgressionTable(_logic.TrangressionRecords, pageIndex, 1);
        }

        #region IDisposable Support
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                // The data source and logic references are cleared first, then both charts are
                // disposed and their references dropped.
                _logic.DataSource = null;

                _logic = null;

                _distChart.Dispose();
                _distChart = null;

                _frequencyChart.Dispose();
                _frequencyChart = null;
            }
        }
        #endregion

        public bool IsCommentEnabled
        {
            get
            {
                // This follows the panel's visibility, so it is true only after ReloadWithComments
                // and false after HideComments.
                return this.stkComments.Visibility == System.Windows.Visibility.Visible;
            }
        }

        public int PageCount
        {
            get
            {
               // Multiplying by 1f forces float division so the ceiling counts a partly filled
               // table page. For example, 25 records with 10 per page gives ceil(2.5) = 3, plus
               // the first page, for 4 pages. With no records the count is 1.
               return 1 + (int) Math.Ceiling(1f * _logic.TrangressionRecords.Count / TransgressionTable.MaxEventsPerPage);
            }
        }

        public string ReportTitle => Utils.StringLocalizavel("HINTS_Titulo_RelatorioFrequencia");

        public bool HasPreferences => true;
    }
}
