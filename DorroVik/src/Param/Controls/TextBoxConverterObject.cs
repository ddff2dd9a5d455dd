/*
 * Converter settings read from XML for text box, date-time picker and up-down controls. Each holds
 * a converter type plus register names listed as Binding elements.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace DorroVik.Param.Controls
{
    public class TextBoxConverterObject
    {
        public TextBoxConverterType ConverterType { get; set; }

        [XmlArrayItem(ElementName = "Binding")]
        public List<string> Bindings { get; set; }

        /// <summary>
        /// When this is null, ParamIntTextBox uses 1 as the divisor parameter, or leaves the
        /// divisor out of the MultiplesRegsDivision list.
        /// </summary>
        public float? DivisionFor { get; set; }

    }
    public class DateTimeConverterObject
    {
        public DateTimePickerConverterType ConverterType { get; set; }

        [XmlArrayItem(ElementName = "Binding")]
        public List<string> Bindings { get; set; }
    }

    public class DoubleUpDownConverterObject
    {
        public DoubleUpDownConverterType ConverterType { get; set; }

        [XmlArrayItem(ElementName = "Binding")]
        public List<string> Bindings { get; set; }
    }
}
