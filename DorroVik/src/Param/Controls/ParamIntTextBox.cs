/*
 * Builds an integer text box bound to meter registers, choosing the binding and converter from an
 * optional Converter entry. Without a Converter, the box binds directly to BindingName. With
 * DoubleRegs, a multi-value converter works over all of Converter.Bindings. Other types bind
 * BindingName through a single-value converter, and MultiplesRegsDivision passes its registers
 * plus an optional divisor as the converter parameter. Text edits raise ParameterValueChanged.
 */
using DorroVik.Controls;
using DorroVik.Param;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Data;
using System.Xml.Serialization;

namespace DorroVik.Param.Controls
{
    public class ParamIntTextBox : ParamControl
    {
        [XmlIgnore]
        public override System.Windows.Controls.Control Control { get; set; }

        public override event EventHandler ParameterValueChanged;

        public TextBoxConverterObject Converter { get; set; }

        public string IsPassword { get; set; }

        /// <summary>
        /// With a converter its Bindings are reported, and BindingName is added too unless the
        /// converter is DoubleRegs. The list returned is a new copy.
        /// </summary>
        public override List<string> EquipmentRegisters(Core.Meter e)
        {
            if (this.Converter == null)
            {
                return base.EquipmentRegisters(e);
            }

            var registers = Converter.Bindings.Select(x => x).ToList();
            // The Contains check keeps BindingName from being listed twice when it is also one of
            // the Bindings.
            if (Converter.ConverterType != TextBoxConverterType.DoubleRegs && !registers.Contains(BindingName))
                registers.Add(BindingName);
            return registers;
        }
        public override void BuildControl(Core.Meter e)
        {
            if (this.Converter != null)
            {
                // When DivisionFor is unset, the converter parameter defaults to a boxed float 1.
                object divisionFor = Converter.DivisionFor ?? 1f;
                if (Converter.ConverterType == TextBoxConverterType.DoubleRegs)
                {
                    var parameters = Converter.Bindings.Select(x => e.Registers[x]).ToArray();
                    var convType = Converter.ConverterType.AsMultiValueConverter();
                    this.Control = new BindIntTextBox(parameters, UpdateSourceTrigger.Explicit, convType, divisionFor);
                }
                else
                {
                    if (Converter.ConverterType == TextBoxConverterType.MultiplesRegsDivision)
                    {
                        var registradores = new List<PnPAL.Register.RegisterBase>();
                        var converterParams = new List<Object>();
                        foreach (var binding in Converter.Bindings)
                        {
                            registradores.Add(e.Registers[binding]);
                        }
                        
                        converterParams.AddRange(registradores);
                        
                        if (Converter.DivisionFor != null)
                        {
                            converterParams.Add(Converter.DivisionFor);
                        }

                        // For MultiplesRegsDivision, the parameter becomes a list of the registers
                        // followed by DivisionFor if it is set. DivisionConverter chooses its
                        // formula from the list count, so two bindings plus a divisor give a count
                        // of 3.
                        divisionFor = converterParams;

                    }
                    this.Control = new BindIntTextBox(e.Registers[BindingName], UpdateSourceTrigger.Explicit, Converter.ConverterType.AsConverter(), divisionFor);
                }
            }
            else
            {
                this.Control = new BindIntTextBox(e.Registers[BindingName], UpdateSourceTrigger.Explicit);
            }
            (Control as BindIntTextBox).Height = 23;
            (Control as BindIntTextBox).Width = CONTROL_WIDTH;
            (Control as BindIntTextBox).TextChanged += new System.Windows.Controls.TextChangedEventHandler(ParamIntTextBox_TextChanged);
        }

        void ParamIntTextBox_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {

            ParameterValueChanged?.Invoke(sender, e);

        }
    }

    

}
