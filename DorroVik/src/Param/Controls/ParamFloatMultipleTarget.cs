/*
 * Edits one float value in a text box and fans it out to several registers. The text box is bound
 * to BindingName, while the Bindings list names the registers that share the value. The first name
 * in Bindings acts as the source: commit copies its value to every later name, and invalidation
 * touches only those later names. EquipmentRegisters reports the base list plus every binding.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DorroVik.Controls;
using System.Windows.Controls;
using System.Windows;
using DorroVik.Core;
using System.Windows.Data;
using System.Xml.Serialization;

namespace DorroVik.Param.Controls
{
    public class ParamFloatMultipleTarget : ParamControl
    {
        [XmlIgnore]
        public override Control Control
        {
            get;
            set;
        }

        [System.Xml.Serialization.XmlIgnore]
        private Meter _meter;


        public override event EventHandler ParameterValueChanged;

        [XmlElement("Binding")]
        public List<string> Bindings
        {
            get;
            set;
        }


        public override List<string> EquipmentRegisters(Meter e)
        {
            List<string> r = base.EquipmentRegisters(e);
            r.AddRange(Bindings);
            return r;
        }

        public override void BuildControl(Meter e)
        {
            _meter = e;
            Control = new BindFloatTextBox(e.Registers[BindingName], System.Windows.Data.UpdateSourceTrigger.Explicit, null, null);
            (Control as BindFloatTextBox).Width = CONTROL_WIDTH;
        }

        public override void InvalidateTarget()
        {
            base.InvalidateTarget();
            // Skip(1) leaves the first binding to the base handling, so the order of Binding
            // elements in the XML decides which register is the source.
            foreach (string l in Bindings.Skip(1))
                _meter.Registers[l].Invalidate();
        }

        public override void CommitRegister()
        {
            base.CommitRegister();
            // The copy runs after base.CommitRegister and copies the raw int? value, including
            // null; First throws if Bindings is empty.
            int? v = _meter.Registers[Bindings.First()].Value;
            foreach (string l in Bindings.Skip(1))
                _meter.Registers[l].Value = v;
        }
    }
}
