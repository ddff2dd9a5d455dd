/*
 * Builds one row of an information table as a Grid with three fixed columns of 25, 160 and 240
 * pixels. The columns hold an optional 16x16 icon, a wrapping label, and the data value followed
 * by its unit. Row height stays between 25 and 50 pixels, and FormatData turns the data object
 * into text.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;

namespace DorroVik.Controls
{
    public class InfoTableDynamicField : Grid
    {
        public InfoTableDynamicField()
        {
            ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(25) });
            ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(160) });
            ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(240) });
            MinHeight = 25;
            MaxHeight = 50;
        }
        /// <summary>
        /// imgPath is read as a relative URI; when it is null, column 0 stays empty.
        /// </summary>
        public InfoTableDynamicField(string imgPath, string label, string unit, object data)
            : this()
        {
            if (imgPath != null)
            {
                BitmapImage bmp = new BitmapImage(new Uri(imgPath, UriKind.Relative));
                Image img = new Image() { Source = bmp, Height = 16, Width = 16, VerticalAlignment = VerticalAlignment.Center };
                SetColumn(img, 0);
                Children.Add(img);
            }
            TextBlock txtLabel = new TextBlock() { Text = label, TextWrapping = TextWrapping.Wrap, MaxWidth = 160, Margin = new Thickness(4) };
            SetColumn(txtLabel, 1);
            Children.Add(txtLabel);

            // The unit is appended with no separator, so data 2.5f and unit " A" give "2.500 A" in
            // a culture that uses a decimal point.
            Label lbData = new Label() { Content = FormatData(data) + unit, VerticalAlignment = VerticalAlignment.Center, VerticalContentAlignment = VerticalAlignment.Center };
            SetColumn(lbData, 2);
            Children.Add(lbData);
        }

        /// <summary>
        /// Enums go through StringEnum.GetStringValue, int prints plainly, and float uses N3 in the
        /// current culture. data must not be null, since the last branch calls ToString on it.
        /// </summary>
        private string FormatData(object data)
        {
            Enum e = data as Enum;
            if (e != null)
            {
                return StringEnum.GetStringValue(e);
            }
            if(data is int)
            {
                return ((int)data).ToString();
            }
            if(data is float)
            {
                return ((float)data).ToString("N3");
            }
            return data.ToString();
        }
    }
}
