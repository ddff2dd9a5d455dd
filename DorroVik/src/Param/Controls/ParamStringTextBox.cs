/*
 * Builds a text box whose string is spread over the registers named in Fields, passing those
 * registers in list order along with the maximum length and whitespace option. Its text changes
 * are passed on as ParameterValueChanged.
 */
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
    public class ParamStringTextBox : ParamControl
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
        /// Passed straight to BindStringTextBox.
        /// </summary>
        public bool IgnoreWhiteSpaces { get; set; }
        public int MaximumLength { get; set; }

        /// <summary>
        /// The list is built only from Fields and does not call the base, so BindingName is not
        /// included unless it also appears in Fields.
        /// </summary>
        public override List<string> EquipmentRegisters(DorroVik.Core.Meter e)
        {            
            return this.Fields.Select(x => x.BindingName).ToList();
        }

        public override void BuildControl(DorroVik.Core.Meter e)
        {
            // Registers are handed over in the order of Fields, and each name must resolve in the
            // meter's register set. The explicit trigger defers writing until the binding source
            // is updated.
            Control = new BindStringTextBox(this.Fields.Select(x => e.Registers[x.BindingName]), this.MaximumLength, UpdateSourceTrigger.Explicit, this.IgnoreWhiteSpaces);
            Control.Width = CONTROL_WIDTH;
            (Control as BindStringTextBox).TextChanged += ParamStringTextBox_TextChanged;
        }

        private void ParamStringTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            // This fires on every text change, with the text box as sender.
            this.ParameterValueChanged?.Invoke(sender, e);
        }
    }
}
