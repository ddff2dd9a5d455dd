/*
 * List box with one check box per MemoryValuePair, each bound to that pair's register in the given
 * Meter. This control is the converter for every binding: a nonzero value shows as checked, and a
 * checked box writes 1 (otherwise 0). The text form joins each box's IsChecked in item order with
 * semicolons, for example "True;False;True", and SetTextValue parses it back in the same order.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using PnPAL;
using PnPAL.Register;
using DorroVik.Core;
using DorroVik.Param.Controls;

namespace DorroVik.Controls
{
    public class BindCheckListBox : ListBox, IBindableField, IValueConverter
    {
        #region IBindableField Members

        public BindingExpressionBase bindExpression { get; set; }

        /// <summary>
        /// Reading returns the semicolon text form; assigning has no effect.
        /// </summary>
        public object ValueAsObject
        {
            get
            {
                return GetTextValue();
            }
            set
            {
            }
        }

        public string GetTextValue()
        {
            // A box in the indeterminate state adds an empty segment, because a null bool? prints
            // as an empty string.
            return String.Join(";", Items.Cast<CheckBox>().Select(x => x.IsChecked.ToString()));
        }
        public void SetTextValue(string value)
        {
            // Needs at least one entry per item, each parseable by Boolean.Parse; fewer entries or
            // an empty segment throws.
            string[] ar = value.Split(';');
            for (int i = 0; i < Items.Count; i++)
            {
                (Items[i] as CheckBox).IsChecked = Boolean.Parse(ar[i]);
            }
        }

        #endregion

        public BindCheckListBox(Meter e, List<ParamCheckListBox.MemoryValuePair> regList, 
            UpdateSourceTrigger u)
        {
            foreach (ParamCheckListBox.MemoryValuePair m in regList)
            {
                var cb = new CheckBox { Content = m.LocalizedName, Margin = new Thickness(2) };
                // Mode is not set, so the binding uses the IsChecked property's default mode.
                cb.SetBinding(CheckBox.IsCheckedProperty,
                    new Binding()
                    {
                        Source = e.Registers[m.BindingRegister],
                        Path = new System.Windows.PropertyPath(Utils.ValuePath),
                        UpdateSourceTrigger = u,
                        Converter = this
                    });

                Items.Add(cb);
            }
        }

        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // A null value shows as unchecked; any nonzero integer shows as checked.
            return (value != null && ((int)value) != 0);
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Both unchecked and indeterminate write 0.
            return (((bool?)value)  == true ? 1 : 0);
        }
        #endregion
    }
}
