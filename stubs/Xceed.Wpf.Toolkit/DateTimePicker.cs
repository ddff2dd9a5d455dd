// Stand-in for the Xceed Extended WPF Toolkit's DateTimePicker.
using System;
using System.Globalization;
using System.Windows;
using Xceed.Wpf.Toolkit.Primitives;

namespace Xceed.Wpf.Toolkit
{
    public enum DateTimeFormat
    {
        FullDateTime,
        Custom
    }

    /// <summary>
    /// A date and time edited as text, in the culture's full date and time or, with Format Custom, in
    /// FormatString; the buttons step it by a day. It has no calendar pop-up.
    /// </summary>
    public class DateTimePicker : UpDownBase<DateTime?>
    {
        public static readonly DependencyProperty FormatProperty = DependencyProperty.Register(
            "Format", typeof(DateTimeFormat), typeof(DateTimePicker), new FrameworkPropertyMetadata(DateTimeFormat.FullDateTime, OnFormatChanged));
        public static readonly DependencyProperty FormatStringProperty = DependencyProperty.Register(
            "FormatString", typeof(string), typeof(DateTimePicker), new FrameworkPropertyMetadata(null, OnFormatChanged));

        public DateTimeFormat Format { get { return (DateTimeFormat)GetValue(FormatProperty); } set { SetValue(FormatProperty, value); } }
        public string FormatString { get { return (string)GetValue(FormatStringProperty); } set { SetValue(FormatStringProperty, value); } }

        private string Pattern
        {
            get { return Format == DateTimeFormat.Custom && !string.IsNullOrEmpty(FormatString) ? FormatString : "F"; }
        }

        protected override DateTime? ConvertTextToValue(string text)
        {
            if (string.IsNullOrWhiteSpace(text))
            {
                return null;
            }
            DateTime value;
            if (DateTime.TryParseExact(text, Pattern, CultureInfo.CurrentCulture, DateTimeStyles.None, out value))
            {
                return value;
            }
            return DateTime.Parse(text, CultureInfo.CurrentCulture);
        }

        protected override string ConvertValueToText()
        {
            return Value.HasValue ? Value.Value.ToString(Pattern, CultureInfo.CurrentCulture) : string.Empty;
        }

        protected override void OnIncrement()
        {
            Value = (Value ?? DateTime.Now).AddDays(1);
        }

        protected override void OnDecrement()
        {
            Value = (Value ?? DateTime.Now).AddDays(-1);
        }

        private static void OnFormatChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((DateTimePicker)d).SyncTextWithValue();
        }
    }
}
