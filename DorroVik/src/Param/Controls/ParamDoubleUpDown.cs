/*
 * Builds a numeric up-down editor for one meter register and turns the editor's value changes into
 * ParameterValueChanged. Limits, step and an optional converter come from the serialized
 * properties, so they must be set before BuildControl runs, and Control only exists after that
 * call.
 */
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
    public class ParamDoubleUpDown : ParamControl
    {
        /// <summary>
        /// Event that is triggered whenever the value changes.
        /// </summary>
        override public event EventHandler ParameterValueChanged;

        public DoubleUpDownConverterObject Converter { get; set; }

        public double? Increment { get; set; }
        public double? Minimum { get; set; }
        public double? Maximum { get; set; }

        [XmlIgnore]
        override public Control Control { get; set; }

        override public void BuildControl(DorroVik.Core.Meter e)
        {
            // Minimum, Maximum and Increment must all have values here, because reading Value on
            // an empty nullable throws InvalidOperationException.
            double minimum = this.Minimum.Value;
            double maximum = this.Maximum.Value;
            double increment = this.Increment.Value;
            // The "as" cast gives null when Converter is null or does not implement
            // IValueConverter, and in that case the editor gets no converter.
            IValueConverter customConverter = this.Converter as IValueConverter;

            // Explicit trigger: edits stay in the editor until the binding's source is updated on
            // purpose, not on each change.
            Control = new BindDoubleUpDown(e.Registers[BindingName], UpdateSourceTrigger.Explicit, minimum, maximum, increment, customConverter);
            (Control as BindDoubleUpDown).Width = CONTROL_WIDTH;
            (Control as BindDoubleUpDown).Height = CONTROL_HEIGHT;
            (Control as BindDoubleUpDown).ValueChanged += ParamDoubleUpDown_ValueChanged;
        }

        private void ParamDoubleUpDown_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            // The editor is passed on as sender, not this object.
            this.ParameterValueChanged?.Invoke(sender, e);
        }
    }
}
