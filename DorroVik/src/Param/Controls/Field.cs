using System.Xml.Serialization;

namespace DorroVik.Param.Controls
{
    /// <summary>
    /// A Hardware control that is connected to a 
    /// pnpal equipment.
    /// </summary>
    public class Field
    {
        /// <summary>
        /// A binding string that identifies the pnpal 
        /// expedient that is linkedto this control.
        /// </summary>
        [XmlAttribute]
        public string BindingName { get; set; }
    }
}
