/*
 * Holds one configured equipment's identity, address and protocol settings in a form XmlSerializer
 * can write and read back. The XmlInclude attributes let a value typed as EquipmentData carry
 * either subclass. equipDef and Network are XmlIgnored, so after loading from XML they stay null
 * until assigned.
 */
using System;
using System.Xml.Serialization;

using System.Reflection;
using System.ComponentModel;
using DorroVik.Core;
using DorroVik.DefEquipamentos;
using EquipmentCore;

namespace DorroVik.Core
{
    [XmlInclude(typeof(ModbusEquipmentData))]
    [XmlInclude(typeof(OptisenseEquipmentData))]
    [System.Reflection.Obfuscation(Feature = "renaming")]
    public class EquipmentData
    {
        public int EquipID { get; set; }

        public int DefID { get; set; }

        public int NetworkID { get; set; }

        [XmlIgnore]
        public EquipInfo equipDef { get; set; }

        /// <summary>
        /// The XML element names differ from the property names; changing an element string makes
        /// existing files load with this property left null.
        /// </summary>
        [XmlElement("Localizacao")]
        public String Description { get; set; }

        [XmlElement("Endereco")]
        public String Address { get; set; }

        [XmlElement("Serial")]
        public String SerialNumber { get; set; }

        [XmlIgnore]
        public object Network { get; set; }

        [XmlIgnore]
        public string PrettyName
        {
            get
            {
                // Needs equipDef with non-null Equipamento and Modelo. Example: empty Description,
                // Address "7", SerialNumber "123" gives "(7) " then the manufacturer, family and
                // model names, then "123"; Description "Room" turns the prefix into "(Room:7) ".
                if (string.IsNullOrEmpty(Description))
                    return string.Format("({0}) {1} {2} {3} {4}", Address, equipDef.Fabricante, equipDef.Equipamento.Name, equipDef.Modelo.Name, SerialNumber);
                else
                    return string.Format("({0}:{1}) {2} {3} {4} {5}", Description, Address, equipDef.Fabricante, equipDef.Equipamento.Name, equipDef.Modelo.Name, SerialNumber);
            }
        }
    }

    [System.Reflection.Obfuscation(Feature = "renaming")]
    public class OptisenseEquipmentData : EquipmentData
    {        
        public string IP { get; set; }

        public string UserName { get; set; }

        public string Password { get; set; }
    }

    [System.Reflection.Obfuscation(Feature = "renaming")]
    public class ModbusEquipmentData : EquipmentData
    {
        public string Formato { get; set; }

        public String Swap { get; set; }

        public bool XModFunc { get; set; }

        /// <summary>
        /// Uses the same spellings that ModbusRTU.SwapList produces, which can end up in Swap.
        /// </summary>
        public static readonly string[] SwapModeDict = { "None", "Byte", "Word", "Both" };
        public static readonly string[] AddressingModeDict = { "Long", "Short" };
    }
}
