#region Usings

using DorroVik.Log;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Markup;

#endregion

namespace DorroVik.DataView.Charts
{
    /// <summary>
    /// Interaction logic for WaveReplayDataView.xaml
    /// </summary>
    /// <remarks>Control onde estão localizados os momentos em que os registros foram feitos.
    /// <para>componente esquerdo de <see cref="Composer"/></para>    
    /// </remarks>
    /// <see cref="WaveReplayView"/>
    /// <see cref="Composer"/>
    public partial class WaveReplayDataView : ListBox
    {
        private DorroVik.Data.SuperBlob DataSource { get; set; }

        /// <summary>
        /// This constructor fills the list right away. The parameterless one leaves it empty with
        /// no data source.
        /// </summary>
        public WaveReplayDataView(DorroVik.Data.SuperBlob blob)
        {
            InitializeComponent();

            DataSource = blob;

            // Create inner content
            CreateDst();
        }

        public WaveReplayDataView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Cria as entradas que representarão os valores de tempo
        /// </summary>
        private void CreateDst()
        {
            // Every returned object must be a DateTime, or the foreach cast throws. The list keeps
            // the returned order, which is the order Play steps through.
            foreach (DateTime moment in GetAllMoments())
            {
                ListBoxItem lbItem = new ListBoxItem();
                // Composer parses this text and searches for it by exact string, so the format
                // must stay identical in both places.
                lbItem.Content = moment.ToString("yyyy/MM/dd HH:mm:ss.fff", System.Globalization.CultureInfo.CurrentCulture);
                this.AddChild(lbItem);
            }
        }

        /// <summary>
        /// Obtém os valores informados(registrados) nas observações.
        /// </summary>
        /// <returns></returns>
        private List<object> GetAllMoments()
        {
            DorroVik.Data.ObservationBase ob = DataSource.GetCurrentObservation();
            // First throws InvalidOperationException when the observation has no "tsNow" header.
            var header1 = ob.Headers.Where(x => x.Name == "tsNow").First();

            return ob.GetAllObjects(header1);
        }

    }
}
