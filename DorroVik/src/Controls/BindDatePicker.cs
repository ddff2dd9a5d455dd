/*
 * A date picker bound to device registers, either to one register through this class's own
 * integer-to-date conversion or to several registers through a multi-value converter passed in by
 * the caller. In the single-register form, Convert turns the register's integer into a DateTime on
 * the way in, and ConvertBack turns the picked date back into an integer on the way out. In the
 * multi-register form, the first change of the selected date invalidates every register. A flag
 * then suppresses further invalidations until Revalidate clears it.
 */
using PnPAL;
using PnPAL.Register;
using DorroVik.Core;
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace DorroVik.Controls
{
    public class BindDatePicker : DatePicker, IValueConverter, IBindableField
    {
        private Meter _equip;
        /// <summary>
        /// Set after the first SelectedDateChanged invalidates the registers in the multi-register
        /// form. Revalidate resets it, so the next change invalidates them again.
        /// </summary>
        private bool _invalidated;

        public RegisterBase Reg { get; private set; }
        public Type CastType { get; private set; }

        public object ValueAsObject
        {
            get
            {
                return this.SelectedDate;
            }
            set
            {
                // Casts to DateTime?, so an object of any other type throws InvalidCastException.
                this.SelectedDate = (DateTime?)(value);
            }
        }

        public BindingExpressionBase bindExpression { get; set; }

        public RegisterBase[] Regs { get; private set; }

        public string GetTextValue()
        {
            return Text;
        }

        public void SetTextValue(string s)
        {
            Text = s;
        }

        /// <summary>
        /// Multi-register form: Reg stays null here. The converter passed in, not this class, maps
        /// the register values to and from the date.
        /// </summary>
        public BindDatePicker(Meter e, RegisterBase[] r, UpdateSourceTrigger u, System.Windows.Data.IMultiValueConverter dtpConverter)
        {
            SelectedDateFormat = DatePickerFormat.Short;
            _equip = e;
            _invalidated = false;

            //Associa todos os registros com o DatePicker (e usa um conversor generalizado).
            MultiBinding multiBinding = new MultiBinding();
            multiBinding.Converter = dtpConverter;
            multiBinding.UpdateSourceTrigger = u;

            // Each register gets its own two-way child binding on the value path, in the order of
            // r, which is the order in which the converter receives the values.
            foreach (var reg in r)
            {
                Binding bind = new Binding
                {
                    Mode = BindingMode.TwoWay,
                    Source = reg,
                    Path = new PropertyPath(Utils.ValuePath),
                    ConverterCulture = CultureInfo.CurrentCulture,
                    NotifyOnTargetUpdated = true
                };
                multiBinding.Bindings.Add(bind);
            }
            bindExpression = SetBinding(SelectedDateProperty, multiBinding);

            // The handler checks and sets the flag on the sender. After one invalidation of all
            // registers in r, later date changes do nothing until Revalidate is called.
            this.SelectedDateChanged += (src, ev) =>
            {

                if ((!(src as BindDatePicker)._invalidated))
                {
                    foreach (var reg in r)
                    {
                        reg.Invalidate();
                    }
                    (src as BindDatePicker)._invalidated = true;
                }

            };
        }

        /// <summary>
        /// Single-register form: this instance is the converter, so Convert and ConvertBack below
        /// translate between the register integer and the date.
        /// </summary>
        public BindDatePicker(Meter e, RegisterBase r, UpdateSourceTrigger u)
        {
            SelectedDateFormat = DatePickerFormat.Short;
            _equip = e;
            Reg = r;

            Binding bind = new Binding
            {
                Mode = BindingMode.TwoWay,
                Source = Reg,
                UpdateSourceTrigger = u,
                Converter = this,
                Path = new PropertyPath(Utils.ValuePath),
                ConverterCulture = CultureInfo.CurrentCulture,
                NotifyOnTargetUpdated = true
            };
            this.bindExpression = this.SetBinding(SelectedDateProperty, bind);
            // A target error right after binding means the initial register value could not be
            // moved into SelectedDate, and construction fails with PnPALException.
            if (bindExpression.Status == BindingStatus.UpdateTargetError)
            {
                throw new PnPALException();
            }
        }

        private DateTime DateTimeCorrection(DateTime inputDate, bool add = false)
        {
            return inputDate;
        }
        
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Reads the register value as a nullable int. Reading .Value on the converted result
            // throws if the conversion yields no date.
            var res = (int?)value;
            DateTime? datetime = DataConversionHub.HexToDateTime(res);
            return DateTimeCorrection(datetime.Value, true);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // If DataGrid field is empty, register value must be null.
            if (value == null)
            {
                return null;
            }
            else
            {
                // A non-null date is encoded back to the register integer by DateTimeToHex.
                DateTime? datetime = (DateTime?)value;
                return DataConversionHub.DateTimeToHex(DateTimeCorrection(datetime.Value, false));
            }
        }

        /// <summary>
        /// Lets code in the same assembly re-enable register invalidation for the next date change.
        /// </summary>
        internal void Revalidate()
        {
            _invalidated = false;
        }
    }
}
