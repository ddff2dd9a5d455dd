/*
 * Text box that shows a register value, read as a number of seconds, as a duration such as "1d 02h
 * 03m 04s", and writes edits back. The float? Value property is bound two-way to the register's
 * Value. The conversion goes through this control's DataConversionHub converter unless a different
 * converter is passed in. Changes to Value flow into Text through the ValueChanged callback. Typed
 * text flows into Value through OnTextChanged. Text that does not parse is replaced by the last
 * good value. A null or NaN value is shown as "---".
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using PnPAL;
using PnPAL.Register;

namespace DorroVik.Controls
{
    /// <summary>
    /// Formata um TextBox com a hora em segundos para o formato padrão
    /// do dispositivo.
    /// Setando esse componente é setado o Binding no registrador correspondente
    /// </summary>
    [System.Reflection.Obfuscation(Feature = "renaming", ApplyToMembers = true)]
    public class BindTimeSpanTextBox : TextBox, IBindableField, IValueConverter
    {
        /// <summary>
        /// Custom TimeSpan pattern with escaped literal unit letters; 93784 seconds (86400 + 7200 +
        /// 180 + 4) prints as "1d 02h 03m 04s".
        /// </summary>
        private const string Format = @"d\d\ hh\h\ mm\m\ ss\s";
        /// <summary>
        /// Last value parsed from typed text; it starts at 0, so a bad first edit shows "0d 00h 00m
        /// 00s".
        /// </summary>
        private float? LastValue = 0;
        public const string NaNRepresentation = "---";

        /// <summary>
        /// Registered under Utils.ValuePath; the default is null, so the box shows "---" until a
        /// value arrives.
        /// </summary>
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register(Utils.ValuePath,
            typeof(float?), typeof(BindTimeSpanTextBox), new PropertyMetadata(null, new PropertyChangedCallback(ValueChanged)));

        public RegisterBase Reg { get; private set; }
        public Type CastType { get; private set; }
        public object ValueAsObject
        {
            get
            {
                return Value;
            }
            set
            {
                Value = (float?)value;
            }
        }

        [System.Reflection.Obfuscation(Feature = "renaming")]
        public float? Value
        {
            get { return ((float?)GetValue(ValueProperty)); }
            set { SetValue(ValueProperty, value); }
        }


        #region IBindableField Members

        [System.Reflection.Obfuscation(Feature = "renaming")]
        public BindingExpressionBase bindExpression { get; set; }

        public string GetTextValue()
        {
            return Text;
        }

        public void SetTextValue(string s)
        {
            Text = s;
        }

        #endregion



        protected override void OnTextChanged(TextChangedEventArgs e)
        {
            base.OnTextChanged(e);
            // Clearing the box stores 0 seconds. If setting Value rewrote Text through
            // ValueChanged, the reset that follows empties the box again.
            if (string.IsNullOrEmpty(Text)) {
                Value = 0;
                Text = string.Empty;
                Select(Text.Length, 0);
                return;
            }
            // A lone "-" and the placeholder are left as they are, so they neither parse nor
            // revert.
            if (Text != "-" && Text != NaNRepresentation) {
                TimeSpan t;
                if (TimeSpan.TryParseExact(Text, Format, CultureInfo.CurrentCulture, out t))
                {
                    Value = (float)t.TotalSeconds;
                    LastValue = Value;
                }
                else
                {
                    // SetValue with an unchanged value raises no callback, so ValueChanged is
                    // called directly to replace the bad text with the formatted last value. The
                    // caret is then moved to the end.
                    Value = LastValue;
                    ValueChanged(this, new DependencyPropertyChangedEventArgs(ValueProperty, null, Value));
                    Select(Text.Length, 0);
                }
            }
        }

        public BindTimeSpanTextBox()
        {

        }

        private static void ValueChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            BindTimeSpanTextBox t = o as BindTimeSpanTextBox;
            var newValue = e.NewValue as float?;

            // Both null and NaN show as the placeholder rather than a duration.
            if (newValue == null || float.IsNaN(newValue.Value))
            {
                t.Text = NaNRepresentation;
                return;
            }

            t.Text = TimeSpan.FromSeconds(newValue.Value).ToString(Format);
        }

        /// <summary>
        /// With no converter given, this control converts between the register value and seconds.
        /// Throws PnPALException if the first transfer to the target fails.
        /// </summary>
        public BindTimeSpanTextBox(RegisterBase r, UpdateSourceTrigger u, IValueConverter conv = null, object param = null)
        {
            Reg = r;

            Binding b = new Binding
            {
                Mode = BindingMode.TwoWay,
                Source = Reg,
                UpdateSourceTrigger = u,
                Path = new PropertyPath(Utils.ValuePath),
                ConverterCulture = CultureInfo.CurrentCulture,
                NotifyOnTargetUpdated = true,
                Converter = conv ?? this,
                ConverterParameter = param
            };

            bindExpression = SetBinding(ValueProperty, b);
            if (bindExpression.Status == BindingStatus.UpdateTargetError)
                throw new PnPALException();
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return DataConversionHub.HexToFloat((int?)value);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return DataConversionHub.FloatToHex((float)value);
        }
    }
}
