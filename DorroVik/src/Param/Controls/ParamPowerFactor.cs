/*
 * Builds a power-factor editor bound to one register with an explicit update trigger, and passes
 * its ValueChanged events on as ParameterValueChanged.
 */
using DorroVik;
using DorroVik.Controls;
using DorroVik.Core;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Xml.Serialization;

namespace DorroVik.Param.Controls
{
    public class ParamPowerFactor : ParamControl
    {
        /// <summary>
        /// Control property of the
        /// <see cref="ParamControl"/> abstract class.
        /// </summary>
        [XmlIgnore]
        override public Control Control { get; set; }
        override public event EventHandler ParameterValueChanged;

        override public void BuildControl(Meter e)
        {
            // The third argument is passed as null.
            Control = new BindPowerFactor(e.Registers[this.BindingName], UpdateSourceTrigger.Explicit, null);
            (Control as BindPowerFactor).ValueChanged += ParamPowerFactor_ValueChanged;
        }

        private void ParamPowerFactor_ValueChanged(object sender, RoutedEventArgs e)
        {
            this.ParameterValueChanged?.Invoke(sender, e);
        }
    }
}
