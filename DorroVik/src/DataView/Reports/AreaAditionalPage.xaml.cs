/*
 * Builds a follow-on page of an area report. It repeats the file, area, equipment, record and
 * data-origin fields, then continues the product header table from where the previous page
 * stopped. On construction it asks the parent AreaReportView for the supported headers after its
 * HeaderIndex, lays them into three columns, and advances the parent's HeaderIndex for each header
 * it places. When all three columns are full, it raises the parent's PageCount and stops, leaving
 * the unplaced header to open the next page. Pages must therefore be built one after another.
 */
namespace DorroVik.DataView.Reports
{
    using DorroVik.Data;
    using DorroVik.Log;
    using DorroVik.Log.Quantities;
    using System;
    using System.Linq;
    using System.Windows.Controls;

    /// <summary>
    /// Lógica interna para AreaAditionalPage.xaml
    /// </summary>
    public partial class AreaAditionalPage : Grid
    {

        private SuperBlob _dataSource;
        /// <summary>
        /// Supplies the headers still to show and receives the updated HeaderIndex and PageCount,
        /// so this page shares those counters with the first page and any other follow-on page
        /// built from it.
        /// </summary>
        private AreaReportView _parent;

        public string AreaName => _dataSource.AreaName ?? "---";
        private string EquipName => _dataSource.EquipmentDescription.Equipamento?.Name ?? "Dados não disponíveis";
        private string Model => _dataSource.EquipmentDescription.Modelo?.Name ?? " ";
        private string Serial => _dataSource.ExtendedSerialNumber ?? $"{_dataSource.SerialNumber}";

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

            // Keeps only the text after the last backslash; with no backslash, LastIndexOf returns
            // -1, the start becomes 0 and the whole path is shown.
            txtFileName.Text = _dataSource.GetPath().Substring(_dataSource.GetPath().LastIndexOf('\\') + 1);
            txtAreaName.Text = AreaName;
            txtEquip.Text = EquipName;
            txtEquipNum.Text = Serial;
            // Uses the first observation that is not a disturbance; if there is none, the
            // null-conditional yields null and the box is left empty.
            txtTotalRec.Text = $"{_dataSource.Observations.FirstOrDefault(x => !Utils.IsDisturbance(x.ObservationType))?.RowsCount}";
            // N0 shows the interval as a whole number with group separators; a null interval
            // formats to an empty string.
            txtInterval.Text = string.Format("{0:N0}", _dataSource.Observations.FirstOrDefault(x => !Utils.IsDisturbance(x.ObservationType))?.LogInterval);

            var values = System.Enum.GetValues(typeof(SuperBlob.DATA_ORIGIN));
            foreach (SuperBlob.DATA_ORIGIN value in values)
            {
                // Appends the text of every DATA_ORIGIN member whose bits are all set in
                // DataOrigin, comma separated; a member equal to zero passes this test for any
                // value.
                if ((_dataSource.DataOrigin & value) == value)
                {
                    txtDataSource.Text = txtDataSource.Text + GetSeparator(txtDataSource.Text) + StringEnum.GetStringValue(value);
                }
            }

            CreateProductHeaders();
        }

        private void CreateProductHeaders()
        {
            int maxHeight = 840;
            // The flag is read from the DaylightSavingTime header's data as text and applies to
            // every date header placed below.
            var isDaylightsavingTime = Utils.IsDayLightSavingTime(
                $"{_dataSource.GetProductAreaHeader(Log.Quantities.ProductHeaderType.DaylightSavingTime)?.Data}");

            int currentHeight = 0;
            int currentHeight2 = 0;
            int currentHeight3 = 0;

            dynamicInfo.Children.Clear();
            dynamicInfo2.Children.Clear();
            dynamicInfo3.Children.Clear();

            if (_dataSource.ProductAreaHeaders == null || !_dataSource.ProductAreaHeaders.Any())
            {
                return;
            }

            // Skip reads the parent's HeaderIndex once, when enumeration starts, so raising
            // HeaderIndex inside this loop does not change which headers come next.
            foreach (var header in _parent.GetNextProductAreaHeaders(_dataSource.ProductAreaHeaders))
            {
                var type = ProductAreaHeaderHandlers.Types[header.Header.HexValue];
                string label = StringEnum.GetStringValue(type);
                if (!string.IsNullOrWhiteSpace(label))
                {
                    string unit = $" {StringEnum.GetEnumDescription(type)}";
                    object data;
                    if (header.Data is DateTime)
                    {
                        var add = (DateTime)header.Data;
                        // Dates are shifted by the blob's time zone offset and then adjusted for
                        // daylight saving before display.
                        data = Utils.AdjustToDst(add.Add(_dataSource.TimeZoneValue.TimeOffset), isDaylightsavingTime);
                    }
                    else
                    {
                        data = header.Data;
                    }

                    // Latitude and longitude bypass formatting so their doubles are not rounded to
                    // two decimals.
                    var formatData = type != ProductHeaderType.Longitude && type != ProductHeaderType.Latitude;
                    var newLabel = new InfoTableDynamicField(label, unit, data, formatData: formatData);

                    // A column takes a field only while its total stays strictly below 840; with
                    // 24-high fields that is 34 per column (816 + 24 = 840 fails), so 102 per
                    // page.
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
                        // All three columns are full: the parent gets one more page and
                        // HeaderIndex still points at this header, so the next page starts with
                        // it.
                        _parent.PageCount += 1;
                        return;
                    }

                    // Only headers that were actually placed move the shared index forward.
                    _parent.HeaderIndex += 1;
                }
            }
        }

        /// <summary>
        /// Requires a parent whose HeaderIndex already reflects every earlier page, because
        /// building the content here consumes the next headers immediately.
        /// </summary>
        public AreaAditionalPage(SuperBlob blob, AreaReportView parent)
        {
            _dataSource = blob;
            _parent = parent;
            InitializeComponent();
            WriteBlobInformation();
        }
    }
}
