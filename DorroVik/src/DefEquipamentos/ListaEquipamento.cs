/*
 * Holds the equipment catalogue read from XML and answers the lookups behind a cascading choice. A
 * caller narrows from manufacturers, to equipment names for one manufacturer, to models, to
 * firmware, and each step returns a sorted, distinct list. The GetBestMatch overloads turn a
 * completed choice back into a catalogue entry, either by names, by equipment ID only, or by IDs
 * plus firmware, the last one returning a per-device copy.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.Windows;
using System.Xml;
using System.Xml.Serialization;
using Fluent;
using System.Reflection;
using DorroVik.DefEquipamentos;

namespace DorroVik.DefEquipamentos
{
    [Obfuscation(Feature = "renaming")]
    public class ListaEquipamentos
    {
        /// <summary>
        /// Each EquipInfo element maps directly to one array item with no wrapper element. Every
        /// query reads this array, so all of them throw if it was never filled.
        /// </summary>
        [XmlElement("EquipInfo")]
        public EquipInfo[] Equipamentos { get; set; }

        public IEnumerable<string> GetAvailFabricantes()
        {
            // Distinct keeps the first occurrences in their order, so the alphabetical order from
            // orderby survives. A manufacturer listed in three entries appears once.
            return (from x in Equipamentos orderby x.Fabricante select x.Fabricante).Distinct();
        }

        public EquipInfo GetEquipmentByID(int ID)
        {
            // Returns the first entry with that ID, or null when no entry has it.
            return (from x in Equipamentos where x.ID == ID select x).FirstOrDefault();
        }

        public IEnumerable<string> GetAvailModel(string fabricante, string equip)
        {
            return (from x in Equipamentos where x.Fabricante == fabricante && x.Equipamento.Name == equip orderby x.Modelo.Name select x.Modelo.Name).Distinct();
        }

        public IEnumerable<string> GetAvailFirmware(string fabricante, string equip, string modelo)
        {
            return (from x in Equipamentos where x.Fabricante == fabricante && x.Modelo.Name == modelo && x.Equipamento.Name == equip orderby x.Firmware select x.Firmware).Distinct();
        }

        public IEnumerable<string> GetAvailEquip(string fabricante)
        {
            return (from x in Equipamentos where x.Fabricante == fabricante orderby x.Equipamento.Name select x.Equipamento.Name).Distinct();
        }

        public EquipInfo GetBestMatch(string fabricante, string equip, string modelo, string firmware)
        {
            return (from x in Equipamentos where (x.Fabricante == fabricante && x.Modelo.Name == modelo && x.Firmware == firmware && x.Equipamento.Name == equip) select x).FirstOrDefault();
        }

        [Obfuscation(Feature = "renaming")]
        public EquipInfo GetBestMatch(string fabricante, int equipID)
        {
            // Matches on manufacturer and equipment ID only and returns the first such entry,
            // whatever its model or firmware.
            return (from x in Equipamentos where (x.Fabricante == fabricante && x.Equipamento.ID == equipID) select x).FirstOrDefault();
        }

        [Obfuscation(Feature = "renaming")]
        public EquipInfo GetBestMatch(string fabricante, int equipID, int modelID, string firmware, bool showMessages = false, string buildNumber = null)
        {
            // The build number goes onto a copy of the catalogue entry, so devices that share the
            // entry each keep their own build.
            IEnumerable<EquipInfo> success = (from x in Equipamentos where (x.Fabricante == fabricante && x.Equipamento.ID == equipID && x.Modelo.ID == modelID && x.Firmware == firmware) select x);
            
            // No matching entry gives null rather than an exception.
            if (!success.Any())
                return null;
            EquipInfo match = (EquipInfo)Utils.CloneObject(success.First());
            // Protocolo is assigned explicitly from the catalogue entry after CloneObject.
            match.Protocolo = success.First().Protocolo;
            match.FirmwareBuild = buildNumber;
            return match;
        }

        internal string GetAvailImagePath(string Fabricante, int EquipID)
        {
            // Throws NullReferenceException when GetBestMatch finds no entry for this manufacturer
            // and equipment ID.
            return GetBestMatch(Fabricante, EquipID).ImagePath;
        }

        private bool alreadyShownEquipmentMismatchMessage = false;
    }
}
