/*
 * Builds a numeric text box bound to meter registers, with the binding chosen by the optional
 * converter. With no converter it binds BindingName plainly. DoubleRegs binds all of the
 * converter's Bindings through a multi-value converter. Any other type binds BindingName through a
 * single converter with an extra parameter. Every text change is forwarded as
 * ParameterValueChanged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using PnPAL;
using PnPAL.Register;
using System.Xml.Serialization;
using DorroVik.Controls;
using System.Windows.Data;
using DorroVik.Core;

namespace DorroVik.Param.Controls
{
    public class ParamFloatTextBox : ParamControl
    {
        public TextBoxConverterObject Converter
        {
            get;
            set;
        }
        [XmlIgnore]
        public override System.Windows.Controls.Control Control { get; set; }

        public override List<string> EquipmentRegisters(Meter e)
        {
            // When a converter is set, its Bindings are listed, and BindingName too unless the
            // converter is DoubleRegs, whose box is bound to the Bindings alone.
            if (this.Converter == null)
                return base.EquipmentRegisters(e);
            // ToList makes a new list, so adding BindingName leaves the converter's own Bindings
            // unchanged.
            var registers = this.Converter.Bindings.Select(x => x).ToList();
            if (this.Converter.ConverterType != TextBoxConverterType.DoubleRegs && !registers.Contains(this.BindingName))
                registers.Add(this.BindingName);
            return registers;
        }
        public override void BuildControl(Meter e)
        {
            if(this.Converter!=null)
            {
                // The parameter given to the converter defaults to 1 when DivisionFor is unset.
                object division = (this.Converter.DivisionFor??1);
                if (this.Converter.ConverterType == TextBoxConverterType.DoubleRegs)
                {
                    var registers=this.Converter.Bindings.Select((x) => e.Registers[x]).ToArray();
                    var converter=this.Converter.ConverterType.AsMultiValueConverter();

                    Control = new DorroVik.Controls.BindFloatTextBox(registers,UpdateSourceTrigger.Explicit,converter,division);
                }
                else
                {
                    // For MultiplesRegsDivision the parameter becomes the Bindings registers
                    // followed by DivisionFor when it is set. For example, registers A and B with
                    // DivisionFor 10 give [A, B, 10]; without DivisionFor no 1 is appended.
                    if (this.Converter.ConverterType == TextBoxConverterType.MultiplesRegsDivision)
                    {
                        List<RegisterBase> registers = new List<RegisterBase>();
                        List<object> paramConverter = new List<object>();
                        foreach (string item in this.Converter.Bindings)
                        {
                            registers.Add(e.Registers[item]);
                        }
                        paramConverter.AddRange(registers);
                        if (this.Converter.DivisionFor!=null)
                        {
                            paramConverter.Add(this.Converter.DivisionFor);
                        }
                        division = paramConverter;
                    }
                    // On this path BindingName is bound through the converter, with the division
                    // value or register list as the parameter.
                    Control = new DorroVik.Controls.BindFloatTextBox(e.Registers[this.BindingName], UpdateSourceTrigger.Explicit,this.Converter.ConverterType.AsConverter(),division);
                }
            }else
                Control = new DorroVik.Controls.BindFloatTextBox(e.Registers[this.BindingName], UpdateSourceTrigger.Explicit);
            (Control as DorroVik.Controls.BindFloatTextBox).Width = CONTROL_WIDTH;

            (this.Control as DorroVik.Controls.BindFloatTextBox).TextChanged += new System.Windows.Controls.TextChangedEventHandler(ParamFloatTextBox_TextChanged);
        }

        /// <summary>
        /// Passes the text box and its event args through unchanged, so listeners receive the box
        /// as sender rather than this parameter.
        /// </summary>
        private void ParamFloatTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            ParameterValueChanged?.Invoke(sender, e);
        }

        public override event EventHandler ParameterValueChanged;
    }
}
