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
    /// Multi-line text box over the registers in Fields, written only on explicit commit. It can
    /// drop text before or after the configured markers.
    /// </summary>
    public class ParamStringTextBoxMultiLine : ParamControl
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
        /// Passed through to BindStringTextBox with MaximumLength.
        /// </summary>
        public bool IgnoreWhiteSpaces { get; set; }

        /// <summary>
        /// Registers will ignore everything before and including this character.
        /// </summary>
        public string IgnoreAnythingBefore { get; set; }

        /// <summary>
        /// Registers will ignore everything after and including this character.
        /// </summary>
        public string IgnoreAnythingAfter { get; set; }

        public int MaximumLength { get; set; }

        override public void BuildControl(DorroVik.Core.Meter e)
        {                       
            // The true argument is positional and precedes the two marker strings. Keep the
            // argument order if the constructor changes.
            Control = new BindStringTextBox(this.Fields.Select(x => e.Registers[x.BindingName]), this.MaximumLength, UpdateSourceTrigger.Explicit, this.IgnoreWhiteSpaces, true, this.IgnoreAnythingBefore, this.IgnoreAnythingAfter);
            // Wider than the single-line box's 160.
            Control.Width = 245;
            (Control as BindStringTextBox).TextChanged += ParamStringTextBox_TextChanged;
        }

        /// <summary>
        /// Lists only the Fields names; BindingName is not included.
        /// </summary>
        override public List<string> EquipmentRegisters(DorroVik.Core.Meter e)
        {
            return this.Fields.Select(x => x.BindingName).ToList();
        }

        private void ParamStringTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            this.ParameterValueChanged?.Invoke(sender, e);
        }
    }
}
