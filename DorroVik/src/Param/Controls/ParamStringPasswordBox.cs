using PnPAL.Register;
using DorroVik;
using DorroVik.Controls;
using DorroVik.Core;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Xml.Serialization;

namespace DorroVik.Param.Controls
{
    /// <summary>
    /// Password box over the registers in Fields, with input capped at MaximumLength and written
    /// only on explicit commit.
    /// </summary>
    public class ParamStringPasswordBox : ParamControl
    {
        /// <summary>
        /// Control property of the
        /// <see cref="ParamControl"/> abstract class.
        /// </summary>
        [XmlIgnore]
        override public Control Control { get; set; }

        /// <summary>
        /// Fields that link the control to the equipment.
        /// </summary>        
        [XmlArrayItem]
        public List<Field> Fields { get; set; }

        /// <summary>
        /// Maximum string lenght accepted.
        /// </summary>
        public Int32 MaximumLength { get; set; }

        /// <summary>
        /// Event that is triggered whenever the ParameterValue changes.
        /// </summary>
        public override event EventHandler ParameterValueChanged;

        /// <summary>
        /// Unlike the text boxes, keeps the base list and appends the Fields names.
        /// </summary>
        override public List<string> EquipmentRegisters(DorroVik.Core.Meter e)
        {
            var registers = base.EquipmentRegisters(e);
            registers.AddRange(this.Fields.Select(x => x.BindingName).ToList());
            return registers;
        }

        override public void BuildControl(DorroVik.Core.Meter e)
        {
            // Registers follow Fields order.
            Control = new BindStringPasswordBox(this.Fields.Select(x => e.Registers[x.BindingName]), this.MaximumLength, UpdateSourceTrigger.Explicit);
            Control.Width = CONTROL_WIDTH;
            (Control as UnsafePasswordBox).PasswordChanged += ParamStringPasswordBox_PasswordChanged;
        }

        private void ParamStringPasswordBox_PasswordChanged(object sender, EventArgs e)
        {
            this.ParameterValueChanged?.Invoke(sender, e);
        }
    }
}
