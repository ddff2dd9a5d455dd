/*
 * Shows a date picker bound to meter registers and otherwise relies on the base class for refresh
 * and commit. BuildControl keeps the meter, builds the picker, fixes its width to CONTROL_WIDTH
 * and revalidates it once so it matches the register contents from the start. UpdateTarget and
 * CommitRegister add one step around the base behaviour: a revalidation after the refresh, and a
 * focus move before the commit.
 */
using System;
using System.Linq;
using DorroVik.Controls;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Input;
using DorroVik.Core;
using System.Xml.Serialization;
using System.Windows.Data;

namespace DorroVik.Param.Controls
{
    public class ParamDatePicker : ParamControl
    {
        protected Meter _equip;

        public string Name { get; set; }

        public DateTimeConverterObject Converter
        {
            get;
            set;
        }

        [XmlIgnore]
        public override Control Control
        {
            get;
            set;
        }

        public override event EventHandler ParameterValueChanged;

        public override void BuildControl(Meter e)
        {
            _equip = e;
            // With no Converter, the picker binds the single register named by BindingName;
            // otherwise every name in Converter.Bindings is looked up in e.Registers and the
            // converter type supplies the converter. The Explicit trigger keeps edits in the
            // control until the binding source is pushed.
            var dp = Converter == null ?
                new BindDatePicker(e, e.Registers[BindingName], System.Windows.Data.UpdateSourceTrigger.Explicit) { Name = Name } :
                new BindDatePicker(e, Converter.Bindings.Select(x => e.Registers[x]).ToArray(), System.Windows.Data.UpdateSourceTrigger.Explicit, Converter.ConverterType.AsConverter()) { Name = Name };
            dp.Width = CONTROL_WIDTH;
            Control = dp;
            (Control as BindDatePicker).Revalidate();
            (Control as BindDatePicker).SelectedDateChanged += ParamDatePicker_SelectedDateChanged;
        }

        private void ParamDatePicker_SelectedDateChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
        }

        public override void UpdateTarget()
        {
            base.UpdateTarget();
            // The type check skips Revalidate if Control has been replaced by something other than
            // a BindDatePicker.
            if (Control is DorroVik.Controls.BindDatePicker)
                (Control as BindDatePicker).Revalidate();
        }

        public override void CommitRegister()
        {
            Control.MoveFocus(new TraversalRequest(FocusNavigationDirection.First));

            base.CommitRegister();
        }
    }
}
