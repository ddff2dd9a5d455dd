/*
 * A text box that shows and edits a nullable float held in the Value dependency property, usually
 * bound to one or more registers. Typing is parsed in OnTextChanged and pushed into Value. Changes
 * to Value are written back as text by the static ValueChanged callback. The two paths re-enter
 * each other and stop only when a value no longer changes. LastValue keeps the last accepted
 * number so that text that won't parse can be rolled back.
 */
using System;
using System.Linq;
using System.Windows;
using System.Globalization;
using PnPAL.Register;
using System.Windows.Data;
using PnPAL;
using System.Reflection;
using System.Windows.Controls;

namespace DorroVik.Controls
{
    /// <summary>
    /// TextBox for binding floating point numbers
    /// </summary>
    [Obfuscation(Feature="renaming", ApplyToMembers=true)]
    public class BindFloatTextBox : TextBox, IBindableField, IValueConverter
    {
        /// <summary>
        /// Shown when Value is null; OnTextChanged skips this text, so it is never parsed back into
        /// a number.
        /// </summary>
        public const string NaNRepresentation = "---";

        /// <summary>
        /// The value of the control as Dependency Propert.
        /// </summary>
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register(Utils.ValuePath, typeof(float?), typeof(BindFloatTextBox), new PropertyMetadata(null, ValueChanged));

        /// <summary>
        /// Last accepted number, restored when the text stops parsing; it starts at 0 and is
        /// refreshed at the end of every text change that does not end in a separator.
        /// </summary>
        private float? LastValue = 0;

        public BindFloatTextBox()
        {

        }

        /// <summary>
        /// The Register we are bind to.
        /// </summary>
        public RegisterBase Reg { get; private set; }

        /// <summary>
        /// For IBindableField interface
        /// </summary>
        public Type CastType { get; private set; }

        /// <summary>
        /// For IBindableField interface
        /// </summary>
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


        /// <summary>
        /// The value of the TextBox. Binds to the Value dependency property.
        /// </summary> 
        [Obfuscation(Feature = "renaming")]
        public float? Value
        {
            get
            {
                return (float?)GetValue(ValueProperty);
            }
            set
            {
                SetValue(ValueProperty, value);
            }
        }

        /// <summary>
        /// If the binding was succesful, it returns the object
        /// </summary>
        [Obfuscation(Feature = "renaming")]
        public BindingExpressionBase bindExpression { get; set; }

        /// <summary>
        /// For IBindableField interface
        /// </summary>
        /// <returns></returns>
        public string GetTextValue()
        {
            return Text;
        }

        /// <summary>
        /// For IBindableField interface
        /// </summary>
        /// <param name="s"></param>
        public void SetTextValue(string s)
        {
            Text = s;
        }

        protected override void OnTextChanged(TextChangedEventArgs e)
        {
            base.OnTextChanged(e);

            bool endsInSeparator = false;

            // Empty text sets Value to 0. If that changes Value, the callback writes the number
            // into the box, so the text is cleared again right after and the caret moved to the
            // end, leaving an empty box for 0.
            if (string.IsNullOrEmpty(Text))
            {
                Value = 0;
                Text = string.Empty;

                Select(Text.Length, 0);
            }
            else if (Text != "-" && Text != NaNRepresentation)
            {
                float val;
                if (float.TryParse(Text, out val))
                {
                    // Text that parses as NaN in the current culture makes Value null, which the
                    // callback shows as NaNRepresentation.
                    if (float.IsNaN(val))
                    {
                        InvalidateProperty(BindFloatTextBox.ValueProperty);
                        Value = null;
                    }
                    else if (Text.Last() == ',' || Text.Last() == '.')
                    {
                        LastValue = float.Parse(Text.Replace(",", "").Replace(".", ""));

                        endsInSeparator = true;
                    }
                    else
                    {
                        Value = val;
                    }
                }
                else
                {
                    // Text that won't parse rolls back to LastValue. The callback is called by
                    // hand with an old value of null because the property system raises it only on
                    // a real change, and here Value often stays the same. For example, "12x" with
                    // LastValue 12 rewrites the box to "12" with the caret at the end.
                    Value = LastValue;

                    ValueChanged(this, new DependencyPropertyChangedEventArgs(BindFloatTextBox.ValueProperty, null, Value));

                    Select(Text.Length, 0);
                }
            }

            if (endsInSeparator == false)
            {
                LastValue = Value;
            }
        }

        /// <summary>
        /// The handler of the ValueProperty change event.
        /// </summary>
        private static void ValueChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            // Formats with the current culture, the same culture float.TryParse uses when the text
            // is read back.
            var o1 = o as BindFloatTextBox;

            float? val = e.NewValue as float?;

            if (val == null)
            {
                o1.Text = NaNRepresentation;
                return;
            }

            o1.Text = string.Format(CultureInfo.CurrentCulture.NumberFormat, "{0}", val);

        }

        /// <summary>
        /// Binds Value two-way to every register in r at once; the given multi-value converter and
        /// parameter do the mapping between the registers and Value.
        /// </summary>
        public BindFloatTextBox(RegisterBase[] r, UpdateSourceTrigger u, IMultiValueConverter Conv = null, object param = null)
        {
            MultiBinding b = new MultiBinding();
            b.Converter = Conv;
            b.UpdateSourceTrigger = u;
            b.Mode = BindingMode.TwoWay;
            b.ConverterParameter = param;
            b.ConverterCulture = CultureInfo.CurrentCulture;

            foreach (var ri in r)
            {
                b.Bindings.Add(new Binding()
                {
                    Source = ri,
                    Mode = BindingMode.TwoWay,
                    Path = new PropertyPath(Utils.ValuePath),
                    NotifyOnTargetUpdated = true
                });
            }

            bindExpression = this.SetBinding(BindFloatTextBox.ValueProperty, b);

        }


        /// <summary>
        /// Variation of the original constructor. Uses given register and converter for bind.
        /// </summary>        
        public BindFloatTextBox(RegisterBase r, UpdateSourceTrigger u, IValueConverter conv = null, object param = null)
        {

            this.Reg = r;

            // Without a converter the control itself is used, so Convert and ConvertBack below map
            // between the raw register value and the float.
            Binding b = new Binding
            {
                Mode = BindingMode.TwoWay,
                Source = this.Reg,
                UpdateSourceTrigger = u,
                Path = new PropertyPath(Utils.ValuePath),
                ConverterCulture = CultureInfo.CurrentCulture,
                NotifyOnTargetUpdated = true,
                Converter = conv ?? this,
                ConverterParameter = param

            };

            bindExpression = SetBinding(BindFloatTextBox.ValueProperty, b);

            // A failure to fill Value from the register right after binding is raised as a
            // PnPALException during construction.
            if (bindExpression.Status == BindingStatus.UpdateTargetError)
            {
                throw new PnPALException();
            }
        }


        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The raw register value is cast to int? and handed to DataConversionHub.HexToFloat.
            return DataConversionHub.HexToFloat((int?)value);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
            {
                return null;
            }
            // The box text is set from the value's ToString before the value is turned back into
            // its raw register form with FloatToHex; a null value writes null to the register.
            Text = value.ToString();
            return DataConversionHub.FloatToHex((float)value);
        }
    }
}
