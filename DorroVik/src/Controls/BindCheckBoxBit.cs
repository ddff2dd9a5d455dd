/*
 * Check box bound two-way to one bit of a register's value, acting as its own converter. Convert
 * reads the bit at Position. ConvertBack reads the register's current value again and adds or
 * subtracts only that bit's weight, so the other bits are kept.
 */
using System;

using System.Globalization;
using System.Windows.Controls;
using System.Windows.Data;
using PnPAL;
using PnPAL.Register;
using DorroVik.Core;

namespace DorroVik.Controls
{
    public class BindCheckBoxBit : CheckBox, IValueConverter, IBindableField
    {
        /// <summary>
        /// Zero-based bit index; 0 is the least significant bit.
        /// </summary>
        public int Position;
        public RegisterBase Reg { get; private set; }

        #region IBindableField Members

        public BindingExpressionBase bindExpression { get; set; }

       public object ValueAsObject { get; set; }

       /// <summary>
       /// The text form is always empty; SetTextValue ignores its argument and only turns an
       /// indeterminate (null) state into false.
       /// </summary>
       public string GetTextValue()
       {
		   return String.Empty;
	   }

       public void SetTextValue(string s)
       {
           if (IsChecked == true)
               IsChecked = true;
           else
               IsChecked = false;
       }

        #endregion

        public BindCheckBoxBit(RegisterBase r, UpdateSourceTrigger u, int pos)
        {
            Reg = r;
            Position = pos;

            Binding b = new Binding
            {
                Mode = BindingMode.TwoWay,
                Source = Reg,
                UpdateSourceTrigger = u,
                Converter = this,
                Path = new System.Windows.PropertyPath(Utils.ValuePath)
            };

            bindExpression = SetBinding(IsCheckedProperty, b);
            // Throws PnPALException when the first transfer from the register to the check box
            // fails.
            if (bindExpression.Status == BindingStatus.UpdateTargetError)
                throw new PnPALException();
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // For example, if HexToInt yields 10 (binary 1010) and Position is 1, shifting gives
            // 101 and masking gives 1, so the box is checked.
            int BitValue = (DataConversionHub.HexToInt((int?)value) >> Position) & 1;
            if (BitValue == 1) {
                return true;
            }

            return false;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            bool originalValue;
            // Weight of the bit; Position 3 gives 8.
            int BoolValue = 1 << Position;
            if (((DataConversionHub.HexToInt(Reg.Value) >> Position) & 1) == 1)
            {
                originalValue = true;
            }
            else
            {
                originalValue = false;
            }

            // The weight is added or subtracted only when the bit actually flips, so there is no
            // carry or borrow into other bits; for example, 10 with bit 0 checked becomes 11. An
            // unchanged state returns Binding.DoNothing and leaves the register alone.
            if ((bool)value != originalValue) {
                if ((bool)value == true) {
                    return (DataConversionHub.HexToInt(Reg.Value) + BoolValue);
                }

                return (DataConversionHub.HexToInt(Reg.Value) - BoolValue);
            }

            return Binding.DoNothing;
        }

    }
}
