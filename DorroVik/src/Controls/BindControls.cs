/*
 * Defines WPF controls that bind one property to the Value of a PnPAL RegisterBase. Each control
 * is its own IValueConverter between the register's int? raw value and the text, list index or
 * check state it shows. The text boxes pick a conversion by CastType (float, int or DateTime), the
 * combo box maps list positions to register values through dictComboBox, and the toggle button
 * turns the value into a bool. Each constructor, or SetComboBoxBinding for the combo box, builds
 * the Binding and throws PnPALException if the first target update ends in UpdateTargetError. All
 * four expose IBindableField accessors so callers can read or write the shown value as a string.
 */
using PnPAL;
using PnPAL.Register;
using System;
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Data;
using System.Windows.Controls.Primitives;
using System.Globalization;
using System.Threading;

namespace DorroVik.Controls
{
    #region BindTextBox
    /// <summary>
    /// Editable text box whose TwoWay binding sends typed text back to the register according to
    /// CastType; a converter passed to the constructor replaces the built-in Convert and
    /// ConvertBack.
    /// </summary>
    public class BindTextBox : TextBox, IValueConverter , IBindableField
    {
        public RegisterBase Reg { get; private set; }
        public Type CastType { get; private set; }
        public BindingExpressionBase bindExpression { get; set; }

        public string GetTextValue()
        {
          return Text;
        }

        public object ValueAsObject { get; set; }

        public void SetTextValue(string s)
        {
            Text = s;
        }

        /// <summary>
        /// ConvParameter becomes the ConverterParameter, which the built-in float conversion uses
        /// as a composite format string; u decides when edits reach the register, for example on
        /// each keystroke or only on focus loss.
        /// </summary>
        public BindTextBox(RegisterBase r, Type cType, object ConvParameter, UpdateSourceTrigger u, IValueConverter converter = null)
            :base()
        {
            Reg = r;
            CastType = cType;

            Binding b = new Binding();

            b.Mode = BindingMode.TwoWay;
            b.Source = Reg;
            b.UpdateSourceTrigger = u;

            // If no converter are passed the class instance will be used
            b.Converter = converter ?? this;
            b.ConverterParameter = ConvParameter;
            b.Path = new PropertyPath(Utils.ValuePath);
            b.ConverterCulture = Thread.CurrentThread.CurrentCulture;

            // Range checking
            b.NotifyOnTargetUpdated = true;

            // Only int and float targets get a NumericValidationRule; DateTime and other types get
            // none here.
            if (this.CastType == typeof(int))
                b.ValidationRules.Add(new NumericValidationRule(NumericValidationRule.NumericValidation.Int));
            else if (this.CastType == typeof(float))
                b.ValidationRules.Add(new NumericValidationRule(NumericValidationRule.NumericValidation.Float));

            bindExpression = SetBinding(TextProperty, b);

            // SetBinding transfers the source value at once, so an initial transfer that ends in
            // UpdateTargetError stops construction here.
            if (bindExpression.Status == BindingStatus.UpdateTargetError)
                throw new PnPALException();
        }

        /// <summary>
        /// Float values are formatted with parameter as a composite format, or "{0:F2}" when it is
        /// null, so 3.14159 shows as "3.14" in a culture with a point separator and "3,14" in one
        /// with a comma; int and DateTime come straight from DataConversionHub, and any other
        /// CastType throws InvalidOperationException.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (CastType == typeof(float))
                return string.Format(culture.NumberFormat, (string)parameter ?? "{0:F2}", DataConversionHub.HexToFloat((int?)value));
            else if (CastType == typeof(int))
                return DataConversionHub.HexToInt((int?)value);
            else if (CastType == typeof(DateTime))
                return DataConversionHub.HexToDateTime((int?)value);
            else throw new InvalidOperationException(
                "Invalid conversion from int? to " + CastType.ToString() + ".");
        }

        /// <summary>
        /// For float the parsed number's IEEE 754 bit pattern is returned as an int, so "1" becomes
        /// 0x3F800000 (1065353216), and text that fails to parse leaves number at 0 and yields 0.
        /// The parse calls use the thread's current culture; int.Parse throws FormatException or
        /// OverflowException on bad text.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (CastType == typeof(float))
            {

                float number;
                float.TryParse((string)value, out number);
                return BitConverter.ToInt32(BitConverter.GetBytes((number)), 0);
            }

            else if (CastType == typeof(int))
                return int.Parse((string)value);
            else if (CastType == typeof(DateTime))
                return DataConversionHub.DateTimeToHex(DateTime.Parse((string)value));

            else throw new InvalidOperationException(
                "Invalid conversion from string to " + CastType.ToString() + ".");
        }
    }
    #endregion

    #region BindComboBox
    /// <summary>
    /// Drop-down whose SelectedIndex is bound to the register; binding is deferred to
    /// SetComboBoxBinding so dictComboBox and Parameter can be filled first.
    /// </summary>
    public class BindComboBox : ComboBox, IValueConverter, IBindableField
    {
        public static readonly int DefaultValue = 0;

        public RegisterBase Reg { get; private set; }
        public string RegName { get; set; }
        /// <summary>
        /// Maps list position (key) to raw register value; keys must run from 0 to Count-1, because
        /// Convert walks that range with the indexer and a gap throws KeyNotFoundException.
        /// </summary>
        public Dictionary<int, int> dictComboBox { get; set; }
        public object Parameter { get; set; }
        public BindingExpressionBase bindExpression { get; set; }

        public string GetTextValue()
        {
            return ValueAsObject?.ToString();
        }

        /// <summary>
        /// Derived from the selection: the mapped register value, or null when nothing is selected;
        /// assignments are ignored.
        /// </summary>
        public object ValueAsObject
        {
            get
            {
                if (SelectedIndex != -1)
                    return dictComboBox[SelectedIndex];
                else
                    return null;
            }
            set
            {
            }
        }

        /// <summary>
        /// Treats s as a list index; non-integer text throws FormatException.
        /// </summary>
        public void SetTextValue(string s)
        {
            SelectedIndex = int.Parse(s);
        }

        public BindComboBox(RegisterBase r, string Name = null)
            :base()
        {
            Reg = r;
            _ = r.Value;

            // RegName only labels the console message written when Convert finds no match.
            RegName = Name ?? string.Empty;

            dictComboBox = new Dictionary<int, int>();
        }

        // Deve ser chamado DEPOIS de construtor em classes derivadas
        public void SetComboBoxBinding(UpdateSourceTrigger u)
        {
            // Parameter is copied into the binding here, so later changes to it have no effect on
            // this binding.
            Binding b = new Binding();

            b.Mode = BindingMode.TwoWay;
            b.Source = Reg;
            b.UpdateSourceTrigger = u;

            b.Converter = this;

            b.Path = new PropertyPath(Utils.ValuePath);
            b.ConverterCulture = Thread.CurrentThread.CurrentCulture;
            b.ConverterParameter = Parameter;

            bindExpression = SetBinding(SelectedIndexProperty, b);

            if (bindExpression.Status == BindingStatus.UpdateTargetError)
                throw new PnPALException(); ;
        }

        /// <summary>
        /// Linear search for the index whose mapped value equals the register value: with map
        /// {0:10, 1:20, 2:40} a value of 20 selects index 1, while 30 or null matches nothing, logs
        /// the miss if the control is enabled and falls back to DefaultValue, index 0.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            for (int i = 0; i < dictComboBox.Count; i++)
            {
                if (dictComboBox[i] == ((int?)value))
                    return i;
            }

            if (IsEnabled)
                Console.WriteLine("Valor ({0}) Não Encontrado para o Registro: {1}",
               (int?)value, RegName);

            return DefaultValue;
        }

        /// <summary>
        /// SelectedIndex -1 means no selection and sends null to the register; any other index is
        /// looked up, so index 2 in the map above writes 40.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if ((int)value != -1)
                return dictComboBox[(int)value];
            else
                return null;
        }
    }
    #endregion

    #region BindReadOnlyTextBox
    /// <summary>
    /// Display-only text box; its OneWay binding never writes to the register, and Format is the
    /// composite format for float values.
    /// </summary>
    class BindReadOnlyTextBox : TextBox, IValueConverter, IBindableField
    {
        public RegisterBase Reg { get; private set; }
        public Type CastType { get; private set; }
        public BindingExpressionBase bindExpression { get; set; }

        public string GetTextValue()
        {
            return Text;
        }

        public object ValueAsObject { get; set; }

        public void SetTextValue(string s)
        {
            Text = s;
        }

        public BindReadOnlyTextBox(RegisterBase r, Type cType, string Format)
            : base()
        {
            Reg = r;
            CastType = cType;

            Binding b = new Binding();

            b.Mode = BindingMode.OneWay;
            b.Source = Reg;

            b.Converter = this;
            b.ConverterParameter = Format;
            b.Path = new PropertyPath(Utils.ValuePath);
            b.ConverterCulture = Thread.CurrentThread.CurrentCulture;

            // Range checking
            b.NotifyOnTargetUpdated = true;

            if (this.CastType == typeof(int))
                b.ValidationRules.Add(new NumericValidationRule(NumericValidationRule.NumericValidation.Int));
            else if (this.CastType == typeof(float))
                b.ValidationRules.Add(new NumericValidationRule(NumericValidationRule.NumericValidation.Float));

            bindExpression = SetBinding(TextProperty, b);

            if (bindExpression.Status == BindingStatus.UpdateTargetError)
                throw new PnPALException();
        }

        /// <summary>
        /// Differs from BindTextBox in two ways: a NaN float shows "---", and DateTime values pass
        /// through Utils.CorrigirComFuso with false before display.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (CastType == typeof(float))
            {
                float x = DataConversionHub.HexToFloat((int?)value);
                if (Single.IsNaN(x)) return "---";
                else
                    return string.Format(culture.NumberFormat, (string)parameter ?? "{0:F2}", x);
            }
            
            else if (CastType == typeof(int))
                return DataConversionHub.HexToInt((int?)value);
            else if (CastType == typeof(DateTime))
                return Utils.CorrigirComFuso(DataConversionHub.HexToDateTime((int?)value), false);
            
            else
                throw new InvalidOperationException(
                "Invalid conversion from int? to " + CastType.ToString() + ".");
        }

        /// <summary>
        /// WPF calls ConvertBack only when updating the source, which a OneWay binding does not do.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return null;
        }
    }
    #endregion

    #region BindReadOnlyToggleButton

    /// <summary>
    /// Shows the register as a checked or unchecked toggle through a OneWay binding, so its state
    /// never reaches the register.
    /// </summary>
    class BindReadOnlyToggleButton : ToggleButton, IValueConverter, IBindableField
    {
        public RegisterBase Reg { get; private set; }
        public BindingExpressionBase bindExpression { get; set; }

        /// <summary>
        /// An indeterminate (null) IsChecked reports "OFF".
        /// </summary>
        public string GetTextValue()
        {
            if (IsChecked ?? false)
                return "ON";
            else
                return "OFF";
        }

        public object ValueAsObject { get; set; }

        /// <summary>
        /// Only the exact, case-sensitive "ON" checks the button; "on", null or anything else
        /// unchecks it.
        /// </summary>
        public void SetTextValue(string s)
        {
            if (s == "ON")
                IsChecked = true;
            else
                IsChecked = false;
        }

        public BindReadOnlyToggleButton(RegisterBase r)
            : base()
        {
            Reg = r;

            Binding b = new Binding();
            b.Mode = BindingMode.OneWay;
            b.Source = Reg;
            b.Converter = this;
            b.Path = new PropertyPath(Utils.ValuePath);

            bindExpression = SetBinding(IsCheckedProperty, b);

            if (bindExpression.Status == BindingStatus.UpdateTargetError)
                throw new PnPALException();
        }

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return DataConversionHub.HexToBool((int?)value);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return null;
        }
    }
    #endregion
}
