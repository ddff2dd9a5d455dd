using PnPAL.Register;
using DorroVik;
using DorroVik.Controls;
using DorroVik.Core;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Xml.Serialization;

namespace DorroVik.Param.Controls
{
    /// <summary>
    /// Password-style input for a single integer register named by BindingName, written only on
    /// explicit commit.
    /// </summary>
    public class ParamIntPasswordBox : ParamControl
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
        /// Event that is triggered whenever the ParameterValue changes.
        /// </summary>
        public override event EventHandler ParameterValueChanged;

        /// <summary>
        /// Maximum length accepted.
        /// </summary>
        public Int32 MaximumLength { get; set; }

        override public void BuildControl(DorroVik.Core.Meter e)
        {
            // Only BindingName's register is bound; MaximumLength limits the input length.
            Control = new BindIntPasswordBox(e.Registers[BindingName], this.MaximumLength, UpdateSourceTrigger.Explicit);
            Control.Width = CONTROL_WIDTH;
            (Control as UnsafePasswordBox).PasswordChanged += ParamIntPasswordBox_PasswordChanged;
        }

        /// <summary>
        /// Forwards the password box as sender.
        /// </summary>
        private void ParamIntPasswordBox_PasswordChanged(object sender, EventArgs e)
        {
            this.ParameterValueChanged?.Invoke(sender, e);
        }
    }
}
