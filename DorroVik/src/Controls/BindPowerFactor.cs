using System;
using System.Windows;
using System.Globalization;
using PnPAL.Register;
using System.Windows.Data;
using PnPAL;
using System.Reflection;

namespace DorroVik.Controls
{
    /// <summary>
    /// PowerFactorPicked that supports binding.
    /// </summary>
    [Obfuscation(Feature = "renaming", ApplyToMembers = true)]
    public class BindPowerFactor : PowerFactorPicker, IBindableField, IValueConverter
    {
        /// <summary>
        /// The register where the value is read from and written to
        /// </summary>
        public RegisterBase Reg { get; private set; }

        /// <summary>
        /// For IBindable interface.
        /// </summary>
        public object ValueAsObject
        {
            get
            {
                return Value;
            }
            set
            {
                Value = (PowerFactor)value;
            }
        }

        /// <summary>
        /// If the binding was succesful, it returns the object
        /// </summary>
        public BindingExpressionBase bindExpression { get; set; }

        /// <summary>
        /// For IBindable interface.
        /// </summary>
        public string GetTextValue()
        {
            return string.Empty;
        }

        /// <summary>
        /// For IBindable interface.
        /// </summary>
        public void SetTextValue(string s)
        {

        }


        /// <summary>
        /// Initialize the Control and assigns the RegisterBase to it.
        /// </summary>
        public BindPowerFactor(RegisterBase r, UpdateSourceTrigger u, IValueConverter conv = null)
        {
            // The register holds the power factor as an integer around a midpoint of 1000.
            Reg = r;


            Binding b = new Binding
            {
                Mode = BindingMode.TwoWay,
                Source = Reg,
                UpdateSourceTrigger = u,
                Path = new PropertyPath(Utils.ValuePath),
                ConverterCulture = System.Globalization.CultureInfo.CurrentCulture,
                NotifyOnTargetUpdated = true,
                Converter = conv ?? this
            };

            bindExpression = SetBinding(PowerFactorPicker.ValueProperty, b);

            // Fails construction if the first transfer from the register to the picker fails.
            if (bindExpression.Status == BindingStatus.UpdateTargetError)
            {
                throw new PnPALException();
            }
        }

        /// <summary>
        /// Converts the raw value of the EUT to a PowerFactor object.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Below 1000 is inductive, e.g. 950 gives 0.95 i. Above 1000 is capacitive, e.g. 1050
            // gives (2000 - 1050) / 1000 = 0.95 c. Exactly 1000 is resistive, and Value is left at
            // its default. A register not read yet (null) gives no power factor.
            if (value == null)
                return null;

            PowerFactor p = new PowerFactor();

            if ((int)value < 1000)
            {
                p.Value = (int)value / 1000.0f;
                p.Characteristic = PFType.i;
            }
            else if ((int)value > 1000)
            {
                p.Value = (2000 - (int)value) / 1000.0f;
                p.Characteristic = PFType.c;
            }
            else
            {
                p.Characteristic = PFType.r;
            }
            return p;
        }

        /// <summary>
        /// Converts the PowerFactor object to a number, and returns it.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The branch comes from the control's own Value characteristic, not from the passed
            // value. It inverts Convert, e.g. 0.95 c gives 1050. The result is a float.
            float val = 0;
            switch (Value.Characteristic)
            {
                case PFType.c:
                    val = 2000 - (float)(value as PowerFactor).Value * 1000;
                    break;
                case PFType.i:
                    val = (float)(value as PowerFactor).Value * 1000;
                    break;
                case PFType.r:
                    val = 1000;
                    break;
            }

            return val;
        }
    }
}
