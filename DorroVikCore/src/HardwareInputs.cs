/*
 * Describes a device's voltage and current input channels and maps them to XML through
 * XmlSerializer. Serialize writes a whole HardwareInputs object to a file path, and Deserialize
 * reads one back. The element and attribute names set here fix the file layout, so renaming them
 * breaks files already written.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;

namespace DorroVik.Core
{
    public class HardwareInputs
    {
        [XmlElement("EquipmentCode")]
        public int EquipmentCode { get; set; }

        [XmlElement("VoltageInputs")]
        public ListOfHWInput VoltageInputs { get; set; }

        [XmlElement("CurrentInputs")]
        public ListOfHWInput CurrentInputs { get; set; }

        /// <summary>
        /// XmlSerializer runs this constructor before reading, so both lists exist even when the
        /// XML lacks their elements.
        /// </summary>
        public HardwareInputs()
        {
            VoltageInputs = new ListOfHWInput();
            CurrentInputs = new ListOfHWInput();
        }

        public static void Serialize(HardwareInputs config, string file)
        {
            XmlSerializer serializer = new XmlSerializer(typeof(HardwareInputs));
            // StreamWriter on a path creates the file or overwrites an existing one.
            TextWriter textWriter = new StreamWriter(file);
            serializer.Serialize(textWriter, config);
            textWriter.Close();
        }

        public static HardwareInputs Deserialize(string file)
        {
            HardwareInputs config = new HardwareInputs();

            XmlSerializer serializer = new XmlSerializer(typeof(HardwareInputs));
            TextReader textReader = new StreamReader(file);
            config = (HardwareInputs)serializer.Deserialize(textReader);
            textReader.Close();

            return config;
        }
    }

    public class ListOfHWInput
    {
        [XmlElement("Input")]
        public List<HWInput> Input { get; set; }

        public ListOfHWInput()
        {
            Input = new List<HWInput>();
        }
    }

    public class HWInput
    {
        /// <summary>
        /// Idx is written as an attribute of each Input element rather than as a child element.
        /// </summary>
        [XmlAttribute]
        public int Idx;

        [XmlElement("Type")]
        public FunctionType Type { get; set; }

        /// <summary>
        /// Each nullable value stays null after Deserialize when its element is absent from the
        /// file.
        /// </summary>
        [XmlElement("MaxValue")]
        public float? MaxValue { get; set; }

        [XmlElement("MinValue")]
        public float? MinValue { get; set; }

        [XmlElement("Error")]
        public float? Error { get; set; }

        [XmlElement("Adjusted")]
        public float? Adjusted { get; set; }

        [XmlElement("Flags")]
        public int? Flags { get; set; }

        [XmlElement("GainIndex")]
        public int? GainIndex { get; set; }

        [XmlElement("ShowMax")]
        public float? ShowMax { get; set; }

        [XmlElement("ShowMin")]
        public float? ShowMin { get; set; }

        [XmlElement("Name")]
        public string Name { get; set; }
    }

}
