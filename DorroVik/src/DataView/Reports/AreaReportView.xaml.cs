/*
 * Renders the first page of an area report from a SuperBlob and also drives its pagination as an
 * IMultiPageReport. The constructor fills the file, area, equipment, record count, interval and
 * data-origin fields. It then places product headers, filtered and ordered by
 * ProductAreaHeaderHandlers.Types, into three height-limited columns. HeaderIndex counts headers
 * already handled, and PageCount grows by one whenever the columns overflow. PageContent builds
 * AreaAditionalPage instances that read and advance the same two counters through
 * GetNextProductAreaHeaders, so pages after the first must be built in order.
 */
namespace DorroVik.DataView.Reports
{
    using DorroVik.Data;
    using DorroVik.Log;
    using DorroVik.Log.Quantities;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;

    /// <summary>
    /// Lógica interna para AreaReportView.xaml
    /// </summary>
    public partial class AreaReportView : Grid, IMultiPageReport
    {
        /// <summary>
        /// Starts at one for this page and is raised each time a page's columns overflow.
        /// </summary>
        private int _pageCount = 1;
        private SuperBlob _dataSource;
        /// <summary>
        /// Number of supported headers already placed or skipped, across this page and the
        /// follow-on pages.
        /// </summary>
        private int _headerIndex;

        public string AreaName => _dataSource.AreaName ?? "---";
        private string EquipName => _dataSource.EquipmentDescription.Equipamento?.Name ?? "Dados não disponíveis";
        private string Model => _dataSource.EquipmentDescription.Modelo?.Name ?? " ";
        private string Serial => _dataSource.ExtendedSerialNumber ?? $"{_dataSource.SerialNumber}";

        public int PageCount { get => _pageCount; set => _pageCount = value; }
        public int HeaderIndex { get => _headerIndex; set => _headerIndex = value; }
        public string ReportTitle => Utils.StringLocalizavel("REPORT_TitleArea").ToUpper();
        public bool HasPreferences => false;

        private void WriteBlobInformation()
        {
            string GetSeparator(string value)
            {
                if (!string.IsNullOrWhiteSpace(txtDataSource.Text))
                {
                    return ", ";
                }

                return string.Empty;
            }

            // Shows only the file name after the last backslash, or the whole path when there is
            // none.
            txtFileName.Text = _dataSource.GetPath().Substring(_dataSource.GetPath().LastIndexOf('\\') + 1);
            txtAreaName.Text = AreaName;
            txtEquip.Text = EquipName;
            txtEquipNum.Text = Serial;
            txtTotalRec.Text = $"{_dataSource.Observations.FirstOrDefault(x => !Utils.IsDisturbance(x.ObservationType))?.RowsCount}";
            // The interval is shown with default formatting here, and is empty when no
            // non-disturbance observation exists.
            txtInterval.Text = $"{_dataSource.Observations.FirstOrDefault(x => !Utils.IsDisturbance(x.ObservationType))?.LogInterval}";

            var values = System.Enum.GetValues(typeof(SuperBlob.DATA_ORIGIN));
            foreach (SuperBlob.DATA_ORIGIN value in values)
            {
                // Collects the text of each fully set DATA_ORIGIN flag into one comma-separated
                // list.
                if ((_dataSource.DataOrigin & value) == value)
                {
                    txtDataSource.Text = txtDataSource.Text + GetSeparator(txtDataSource.Text) + StringEnum.GetStringValue(value);
                }
            }

            CreateProductHeaders();
        }

        /// <summary>
        /// Yields at most one header per key of ProductAreaHeaderHandlers.Types, following the
        /// order of those keys rather than the list order. For each key it takes the first list
        /// entry with that HexValue, dropping unmatched headers and later duplicates. Being an
        /// iterator, it rescans the list on each enumeration.
        /// </summary>
        private IEnumerable<ProductHeaderData> SupportedProductAreaHeaders(List<ProductHeaderData> list)
        {
            foreach (var key in ProductAreaHeaderHandlers.Types.Keys)
            {
                var header = list.FirstOrDefault(x => x.Header.HexValue == key);
                if (header != null)
                {
                    yield return header;
                }
            }
        }

        /// <summary>
        /// Resumes after the headers already handled. For example, with HeaderIndex at 102 the
        /// 103rd supported header comes first; the skip count is fixed when enumeration begins.
        /// </summary>
        public IEnumerable<ProductHeaderData> GetNextProductAreaHeaders(List<ProductHeaderData> list)
        {
            foreach (var header in SupportedProductAreaHeaders(list).Skip(HeaderIndex))
            {
                yield return header;
            }
        }

        private void CreateProductHeaders()
        {
            int maxHeight = 840;
            var isDaylightsavingTime = Utils.IsDayLightSavingTime(
                $"{_dataSource.GetProductAreaHeader(Log.Quantities.ProductHeaderType.DaylightSavingTime)?.Data}");

            int currentHeight = 0;
            int currentHeight2 = 0;
            int currentHeight3 = 0;

            dynamicInfo.Children.Clear();
            dynamicInfo2.Children.Clear();
            dynamicInfo3.Children.Clear();

            // With no headers the columns stay empty and neither HeaderIndex nor PageCount
            // changes.
            if (_dataSource.ProductAreaHeaders == null || !_dataSource.ProductAreaHeaders.Any())
            {
                return;
            }

            foreach (var header in SupportedProductAreaHeaders(_dataSource.ProductAreaHeaders))
            {
                var type = ProductAreaHeaderHandlers.Types[header.Header.HexValue];
                string label = StringEnum.GetStringValue(type);
                // Headers whose type has no label are not shown but still count toward
                // HeaderIndex, so later pages do not revisit them.
                if (string.IsNullOrWhiteSpace(label))
                {
                    HeaderIndex += 1;
                    continue;
                }

                string unit = $" {StringEnum.GetEnumDescription(type)}";

                object data;
                if (header.Data is DateTime)
                {
                    var add = (DateTime)header.Data;
                    // Date values are moved by the blob's time zone offset, then adjusted using
                    // the daylight-saving flag read above.
                    data = Utils.AdjustToDst(add.Add(_dataSource.TimeZoneValue.TimeOffset), isDaylightsavingTime);
                }
                else
                {
                    data = header.Data;
                }

                var formatData = type != ProductHeaderType.Longitude && type != ProductHeaderType.Latitude;
                var newLabel = new InfoTableDynamicField(label, unit, data, formatData: formatData);

                // Fills column one, then two, then three, each only while its running height stays
                // strictly below 840.
                if (currentHeight + newLabel.CalculatedHeight < maxHeight)
                {
                    dynamicInfo.Children.Add(newLabel);
                    currentHeight += newLabel.CalculatedHeight;
                }
                else if (currentHeight2 + newLabel.CalculatedHeight < maxHeight)
                {
                    dynamicInfo2.Children.Add(newLabel);
                    currentHeight2 += newLabel.CalculatedHeight;
                }
                else if (currentHeight3 + newLabel.CalculatedHeight < maxHeight)
                {
                    dynamicInfo3.Children.Add(newLabel);
                    currentHeight3 += newLabel.CalculatedHeight;
                }
                else
                {
                    // Overflow: one more page is needed, and HeaderIndex is left on this header so
                    // the next page begins with it.
                    _pageCount++;
                    return;
                }

                HeaderIndex += 1;

            }
        }

        /// <summary>
        /// Index 0 returns this view; any other index builds a new follow-on page from the current
        /// HeaderIndex, so only whether the index is zero matters.
        /// </summary>
        public Grid PageContent(int pageIndex)
        {
            if (pageIndex == 0)
            {
                return this;
            }

            return new AreaAditionalPage(_dataSource, this);
        }

        /// <summary>
        /// Members that read _dataSource, including PageContent for later pages, throw after this.
        /// </summary>
        public void Dispose()
        {
            this.Children.Clear();
            _dataSource = null;
        }

        /// <summary>
        /// Builds the first page at once, so HeaderIndex and PageCount are set by the time the
        /// constructor returns.
        /// </summary>
        public AreaReportView(SuperBlob blob)
        {
            _dataSource = blob;
            InitializeComponent();
            WriteBlobInformation();
        }
    }
}
