/*
 * Builds an integer text box bound to one register with an explicit update trigger, and raises
 * ParameterValueChanged each time its text changes.
 */
using PnPAL.Register;
using DorroVik;
using DorroVik.Controls;
using DorroVik.Core;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Xml.Serialization;
using Xceed.Wpf.Toolkit;

namespace DorroVik.Param.Controls
{
    public class ParamIntUpDown : ParamControl
    {        
        public Int32? Increment { get; set; }

        [XmlIgnore]
        override public Control Control { get; set; }

        /// <summary>
        /// Event that is triggered whenever the ParameterValue changes.
        /// </summary>
        override public event EventHandler ParameterValueChanged;

        override public void BuildControl(DorroVik.Core.Meter e)
        {
            // The register is written only when the binding source is updated explicitly.
            Control = new BindIntTextBox(e.Registers[this.BindingName], UpdateSourceTrigger.Explicit);
            (Control as BindIntTextBox).Width = CONTROL_WIDTH;
            (Control as BindIntTextBox).TextChanged += ParamIntUpDown_TextChanged;
        }

        private void ParamIntUpDown_TextChanged(object sender, TextChangedEventArgs e)
        {
            // This fires on every text change, including each keystroke, and passes the text box
            // along as sender.
            this.ParameterValueChanged?.Invoke(sender, e);
        }
    }
}
