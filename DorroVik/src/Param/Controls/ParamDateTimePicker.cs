/*
 * Shows a date-time picker bound to meter registers and forwards its value changes as
 * ParameterValueChanged. BuildControl chooses between a single register, which also receives the
 * TimeZones definitions, and a multi-register binding with a converter. Commit and refresh go
 * through the base class, with one exception: under the BravazoDateTime converter, CommitRegister
 * packs the picked date and time into four words and writes them straight through the meter's
 * protocol.
 */
using System;
using System.Linq;
using PnPAL.Register;
using DorroVik.Controls;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Input;
using DorroVik.Core;
using System.Windows.Data;
using System.Xml.Serialization;

namespace DorroVik.Param.Controls
{
    public class ParamDateTimePicker : ParamControl
    {
        protected Meter _equip;

        public override event EventHandler ParameterValueChanged;

        public DateTimeConverterObject Converter
        {
            get;
            set;
        }

        public TimeZoneDefinitions TimeZones
        {
            get;
            set;
        }

        public string Name { get; set; }

        [XmlIgnore]
        public override Control Control
        {
            get;
            set;
        }

        public override void BuildControl(Meter e)
        {
            _equip = e;
            // TimeZones reaches the picker only in the single-register form; the converter form
            // does not receive it.
            var dp = Converter == null ?
                new BindDateTimePicker(e, e.Registers[BindingName], System.Windows.Data.UpdateSourceTrigger.Explicit, TimeZones) { Name = Name } :
                new BindDateTimePicker(e, Converter.Bindings.Select(x => e.Registers[x]).ToArray(), System.Windows.Data.UpdateSourceTrigger.Explicit, Converter.ConverterType.AsConverter()) { Name = Name };
            dp.Width = CONTROL_WIDTH;
            Control = dp;
            (Control as BindDateTimePicker).Revalidate();
            (Control as BindDateTimePicker).ValueChanged += ParamDateTimePicker_ValueChanged;
        }

        private void ParamDateTimePicker_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            ParameterValueChanged?.Invoke(sender, e);
        }

        public override void CommitRegister()
        {
            Control.MoveFocus(new TraversalRequest(FocusNavigationDirection.First));

            // Only the BravazoDateTime converter takes the direct write, and the return keeps
            // base.CommitRegister from also running for it.
            if (Converter != null && Converter.ConverterType == DateTimePickerConverterType.BravazoDateTime)
            {
                ConverterAndCommit();
                return;
            }

            base.CommitRegister();
        }

        private void ConverterAndCommit()
        {
            // val.Value throws InvalidOperationException when the control holds no date, so this
            // path needs a picked value.
            DateTime? val = (DateTime?)(Control as IBindableField).ValueAsObject;

            string[] regs = Converter.Bindings.ToArray();
            int[] values = new int[4];

            var baseRef = ((Control as IBindableField).bindExpression.ParentBindingBase as MultiBinding).Bindings.ElementAt(0) as Binding;
            RegisterBase parentRegister = baseRef.Source as RegisterBase;

            // Each word puts one converted field in the high byte and another in the low byte;
            // word 0 carries seconds with a fixed low byte of 0x80, word 1 hour and minute, word 2
            // day and weekday, word 3 the two-digit year and month.
            values[0] = (PnPAL.DataConversionHub.ConvertToBCD(val.Value.Second) << 8) + 0x80;
            values[1] = (PnPAL.DataConversionHub.ConvertToBCD(val.Value.Hour) << 8) + PnPAL.DataConversionHub.ConvertToBCD(val.Value.Minute);
            // DayOfWeek counts Sunday as 0, so the weekday byte runs from 1 for Sunday to 7 for
            // Saturday.
            values[2] = (PnPAL.DataConversionHub.ConvertToBCD(val.Value.Day) << 8) + (int)val.Value.DayOfWeek + 1;
            values[3] = (PnPAL.DataConversionHub.ConvertToBCD(val.Value.Year % 100) << 8) + PnPAL.DataConversionHub.ConvertToBCD(val.Value.Month);

            // The register names from Converter.Bindings are passed together with the four words,
            // so the converter is expected to list four bindings.
            _equip.Protocol.WriteRegisters(regs, values, false);
        }

        public override void UpdateTarget()
        {
            base.UpdateTarget();
            if (Control is BindDateTimePicker)
                (Control as BindDateTimePicker).Revalidate();
        }
    }
}
