/*
 * Builds an interharmonics chart document for voltage or current. The constructor sets ChartType
 * before creating the logic, needs the plot model and the headers of the chosen type before
 * AddAllRanges, and sets Title and ToolTip only after PrepareDocumentContent has created the
 * document, replacing its default title with the quantity and area name.
 */
using DorroVik.Data;

using System.Windows;
using System.Windows.Controls;

namespace DorroVik.DataView.Charts {
    public class InterharmonicsChartView : HarmonicMemberChartView {

        public InterharmonicsChartView(SuperBlob blob, HarmonicType type) {
            ChartType = ChartType.InterharmonicsChart;

            _chartHandler = new InterharmonicsChartLogic(blob, ChartType);

            #region View Code

            CreatePlotModel();
            _chartHandler.CreateHeaders(type);
            PrepareDocumentContent();

            AddAllRanges(false);
            SetDefaultText();

            DocumentContent.Title = string.Format("{0} {1}",
                type == HarmonicType.Voltage ? Utils.StringLocalizavel("GRAFICO_InterharmonicosTensao") : Utils.StringLocalizavel("GRAFICO_InterharmonicosCorrente"),
                _chartHandler.GetAreaName());

            DocumentContent.ToolTip = blob.GetPath();
            #endregion
        }
    }
}
