/*
 * A time selector whose value and unit index are copied from two registers. It exposes the value
 * scaled by the selected unit's multiplier and a "value;unit" text form for saving and restoring.
 */
using PnPAL;
using PnPAL.Register;
using DorroVik.Param.Controls;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Data;

namespace DorroVik.Controls
{
    public class BindTimeSelectionControl : TimeSelectionControl, IBindableField
    {
        public RegisterBase Reg { get; private set; }
        public RegisterBase RegScale { get; private set; }

        public BindingExpressionBase bindExpression { get; set; }

        public string GetTextValue()
        {
            return String.Format("{0};{1}", Value, UnitIndex);
        }

        public object ValueAsObject
        {
            get
            {
                // Scales by the multiplier of the first unit whose MapsTo equals UnitIndex; for
                // example, Value 5 with a multiplier of 60 gives 300. First throws if no unit
                // matches.
                return (Value * Units.First(x => x.MapsTo == UnitIndex).Multiplier);
            }
            set { /*Leave blank to avoid modifications into values within TimeSelectionControl*/ }
        }

        public void SetTextValue(string s)
        {
            // Expects the form written by GetTextValue, such as "5;2". int.Parse throws on
            // anything else, and a string without ';' fails on parts[1].
            var parts = s.Split(';');
            Value = int.Parse(parts[0]);
            UnitIndex = int.Parse(parts[1]);
        }

        private Dictionary<int, int> IndexToMappingValue = new Dictionary<int, int>();

        public BindTimeSelectionControl(RegisterBase regValue, RegisterBase regUnit, List<TimeSelectorItem> units)
        {
            this.Reg = regValue;
            this.RegScale = regUnit;
            this.Units = units;

            Value = (int)regValue;
            UnitIndex = (int)regUnit;
        }

        /// <summary>
        /// Re-reads both registers, as the constructor does, so the control shows their current
        /// values.
        /// </summary>
        internal void UpdateValues()
        {
            Value = (int)Reg;
            UnitIndex = (int)RegScale;
        }
    }
}
