/*
 * Lays out one label–value row of a report info table as a two-column grid, 140 wide for the label
 * and 100 for the value plus unit. Report pages pack these rows into columns before any layout
 * pass, so the row estimates its own height from text lengths and exposes it as CalculatedHeight.
 */
namespace DorroVik.DataView.Reports
{
    using System;
    using System.Windows;
    using System.Windows.Controls;

    public class InfoTableDynamicField : Grid
    {
        /// <summary>
        /// Always one of 24, 40, 56, 72 or 88, set once by the constructor.
        /// </summary>
        public int CalculatedHeight { get; private set; }

        public InfoTableDynamicField(string label, string unit, object data, bool formatData = true)
        {
            ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(140) });
            ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(100) });

            this.MinHeight = 20;
            this.MaxHeight = 88;

            var lbLabel = new TextBlock
            {
                Text = label,
                VerticalAlignment = VerticalAlignment.Center,
                TextWrapping = TextWrapping.Wrap,
                TextAlignment = TextAlignment.Left,
                MaxWidth = 140,
                Margin = new Thickness(0, 4, 2, 4),
                FontWeight = FontWeights.SemiBold
            };

            Grid.SetColumn(lbLabel, 0);
            this.Children.Add(lbLabel);

            // Callers in these reports pass the unit with a leading space, and the unit's length
            // counts toward the height estimate.
            string dataValue = FormatData(data, formatData) + unit;

            var lbDataUnit = new TextBlock
            {
                Text = dataValue,
                VerticalAlignment = VerticalAlignment.Center,
                TextWrapping = TextWrapping.Wrap,
                TextAlignment = TextAlignment.Left,
                MaxWidth = 100,
                Height = lbLabel.Height,
                Margin = new Thickness(0, 4, 0, 4)
            };

            Grid.SetColumn(lbDataUnit, 1);
            this.Children.Add(lbDataUnit);

            CalculateHeight(label.Length, dataValue.Length);
        }

        /// <summary>
        /// With formatting off, or for types not listed, the value falls back to its default string
        /// conversion, so null becomes empty text. Floats and doubles show two decimals with group
        /// separators. Recognised yes/no words in several languages are replaced by the localized
        /// yes or no.
        /// </summary>
        private string FormatData(object data, bool format = true)
        {
            if (format)
            {
                if (data is Enum data1)
                {
                    return StringEnum.GetStringValue(data1);
                }
                else if (data is int)
                {
                    return $"{(int)data}";
                }
                else if (data is float)
                {
                    return $"{(float)data:N2}";
                }
                else if (data is double)
                {
                    return $"{(double)data:N2}";
                }
                else if (data is string sdata && (sdata == "Sim" || sdata == "Si" || sdata == "Yes"))
                {
                    return Utils.StringLocalizavel("STRING_Sim");
                }
                else if (data is string sd && (sd == "No" || sd == "Não"))
                {
                    return Utils.StringLocalizavel("STRING_Nao");
                }
            }

            return $"{data}";
        }

        /// <summary>
        /// Picks the fewest lines, up to four, in which both texts fit at 24 label characters and
        /// 14 value characters per line, giving 24 plus 16 per extra line. For example, a
        /// 30-character label with a 10-character value needs two lines, so 40. Anything beyond
        /// four lines gets 88, matching MaxHeight.
        /// </summary>
        private void CalculateHeight(int labelLength, int valueLength)
        {
            int labelLineSize = 24;
            int valueLineSize = 14;

            if (labelLength <= labelLineSize && valueLength <= valueLineSize)
            {
                CalculatedHeight = 24;
            }
            else if (labelLength <= (2 * labelLineSize) && valueLength <= (2 * valueLineSize))
            {
                CalculatedHeight = 40;
            }
            else if (labelLength <= (3 * labelLineSize) && valueLength <= (3 * valueLineSize))
            {
                CalculatedHeight = 56;
            }
            else if (labelLength <= (4 * labelLineSize) && valueLength <= (4 * valueLineSize))
            {
                CalculatedHeight = 72;
            }
            else
            {
                CalculatedHeight = 88;
            }
        }
    }
}
