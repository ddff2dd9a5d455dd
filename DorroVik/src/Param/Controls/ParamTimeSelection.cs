using DorroVik.Controls;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace DorroVik.Param.Controls
{
    /// <summary>
    /// Edits a time setting held in two registers: a value in BindingName and a unit index in
    /// ScaleRegister. The editor is a BindTimeSelectionControl built from TimeMap. BuildControl
    /// stores the meter for later calls. BuildControl, UpdateTarget and CommitRegister each
    /// invalidate both registers before using them.
    /// </summary>
    public class ParamTimeSelection : ParamControl
    {
        [XmlIgnore]
        public override System.Windows.Controls.Control Control { get; set; }

        [XmlIgnore]
        private Core.Meter _equip;

        public System.Collections.Generic.List<TimeSelectorItem> TimeMap { get; set; }

        public int Minimum { get; set; }

        public int Maximum { get; set; }

        public override event System.EventHandler ParameterValueChanged;

        public string ScaleRegister { get; set; }

        /// <summary>
        /// Intentionally empty, because the other methods do the invalidation themselves.
        /// </summary>
        public override void InvalidateTarget()
        {
            
        }

        /// <summary>
        /// Adds ScaleRegister to the base list so the unit index is read along with the value.
        /// </summary>
        public override List<string> EquipmentRegisters(Core.Meter e)
        {
            var ret = base.EquipmentRegisters(e);
            ret.Add(ScaleRegister);
            return ret;
        }

        public override void BuildControl(Core.Meter e)
        {
            this._equip = e;
            _equip.Registers[this.BindingName].Invalidate();
            _equip.Registers[this.ScaleRegister].Invalidate();
            this.Control = new BindTimeSelectionControl(e.Registers[this.BindingName], e.Registers[this.ScaleRegister], this.TimeMap);

        }


        public override void UpdateTarget()
        {
            _equip.Registers[this.BindingName].Invalidate();
            this._equip.Registers[this.ScaleRegister].Invalidate();
            (Control as BindTimeSelectionControl).UpdateValues();
        }
        public override void CommitRegister()
        {
            this._equip.Registers[this.BindingName].Invalidate();
            this._equip.Registers[this.ScaleRegister].Invalidate();

            // The value is written before the unit index.
            _equip.Registers[this.BindingName].Value = (Control as BindTimeSelectionControl).Value;
            _equip.Registers[this.ScaleRegister].Value = (Control as BindTimeSelectionControl).UnitIndex;
        }
    }
}
