/*
 * Presents DigestLogic statistics as a multi-page report. The constructor computes the statistics
 * and groups them into one DigestStatisticSummary per QuantityGroup. It then places the summaries
 * on DigestPage instances, opening a new page whenever the current one rejects a summary. The
 * comment members look up a panel named stkComments in the first page and a TextBlock named
 * txtComments inside that panel.
 */
using DorroVik.Data;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;

namespace DorroVik.DataView.Reports
{
    public class DigestReportView : IMultiPageReport, IReportWithComments
    {
        private DigestLogic _logic;
        private List<DigestPage> _pages;

        /// <summary>
        /// Looked up from the first page on every access; it is null when no child of that page has
        /// this name.
        /// </summary>
        private StackPanel stkComments
        {
            get
            {
                return _pages.First().GetElement("stkComments") as StackPanel;
            }
        }
        private TextBlock txtComments
        {
            get
            {
                if (stkComments is null) return null;
                foreach (var txt in stkComments.Children)
                {
                    if (txt is TextBlock block && block.Name == "txtComments")
                        return block;
                }
                return null;
            }
        }

        public bool IsCommentEnabled => stkComments != null && stkComments.Visibility == System.Windows.Visibility.Visible;

        public int PageCount => _pages.Count;

        public string AreaName => _logic.DataSource.AreaName;

        public string ReportTitle => "RELATÓRIO RESUMO";

        public bool HasPreferences => true;

        public DigestReportView(SuperBlob blob)
        {
            _logic = new DigestLogic(blob);
            _pages = new List<DigestPage>();
            CreatePages();
            
        }

        private void CreatePages()
        {
            // With no quantities, no page is created and PageCount is 0.
            if (!_logic.Quantities.Any())
                return;

            var logicSummaries = CreateSummaries();
            
            _pages.Add(new DigestPage());
            for(int i = 0; i < logicSummaries.Count; i++)
            {
                // A summary that does not fit on the last page starts a new page; the result of
                // FitNewChild on that new page is not checked.
                if(!_pages.Last().FitNewChild(logicSummaries[i]))
                {
                    var newPage = new DigestPage();
                    newPage.FitNewChild(logicSummaries[i]);
                    _pages.Add(newPage);
                }
            }
        }

        public List<DigestStatisticSummary> CreateSummaries()
        {
            var summaries = new List<DigestStatisticSummary>();
            // GroupBy keeps the order in which groups first appear in Quantities, which is
            // DigestLogic's load order. Key.Value requires every quantity to have a Group.
            foreach(var group in _logic.Quantities.GroupBy(x => x.Group))
            {
                summaries.Add(new DigestStatisticSummary(_logic.TitleByGroup[group.Key.Value], group.ToList()));
            }

            return summaries;
        }

        public void Dispose()
        {
            // After Dispose, PageCount is 0 and AreaName cannot be read, because _logic is null.
            _pages.Clear();
            _logic = null;
        }

        public string GetCurrentComments()
        {
            return txtComments?.Text;
        }

        public void HideComments()
        {
            if(stkComments != null)
                stkComments.Visibility = System.Windows.Visibility.Collapsed;
        }

        public Grid PageContent(int pageIndex)
        {
            return _pages[pageIndex];
        }

        /// <summary>
        /// Unlike HideComments, this method has no null check, so the first page must contain
        /// stkComments with a txtComments block.
        /// </summary>
        public void ReloadWithComments(string comments)
        {
            stkComments.Visibility = System.Windows.Visibility.Visible;
            txtComments.Text = comments;
        }

    }
}
