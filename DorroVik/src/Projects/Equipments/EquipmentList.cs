/*
 * Holds the project's equipment entries in an XML-serialized observable collection, shared through
 * a lazily created Default instance. After loading, AddDefinitionReferences and
 * AddNetworkReferences turn each entry's stored IDs into object references.
 */
using DorroVik.Core;
using DorroVik.DefEquipamentos;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Xml.Serialization;

namespace DorroVik.Projects.Equipments {
    public class EquipmentList {
        private static EquipmentList _default = null;

        [XmlElement("EquipmentData")]
        public ObservableCollection<EquipmentData> Equipments { get; set; }

        
        public EquipmentList() {
            Equipments = new ObservableCollection<EquipmentData>();
        }

        public int getNextFreeID() {
            // The next ID is one past the maximum, not the first gap: with IDs 0, 1 and 5 it
            // returns 6, and on an empty list it returns 0.
            return Equipments.Count == 0 ? 0 : Equipments.Max(o => o.EquipID) + 1;
        }

        public void AddDefinitionReferences(ListaEquipamentos list) {
            // Iterates over a copy so that entries whose DefID has no definition can be removed
            // mid-loop without breaking the enumerator.
            foreach (EquipmentData q in new List<EquipmentData>(Equipments)) {
                q.equipDef = list.GetEquipmentByID(q.DefID);
                if (q.equipDef == null) {
                    Equipments.Remove(q);
                }
            }
        }

        public void AddNetworkReferences(NetworkList list) {
            foreach (EquipmentData q in Equipments) {
                q.Network = list.GetNetworkByID(q.NetworkID);
                // Entries whose NetworkID is not found keep a null Network and are not registered.
                if (q.Network != null) {
                    (q.Network as Projects.Networks.NetworkData).RegisterEquip(q);
                }
            }
        }

        public static EquipmentList Default {
            get {
                // Creates an empty list on first read; the setter can replace it.
                if (_default == null) {
                    _default = new EquipmentList();
                    return _default;
                }
                else return _default;
            }
            set {
                _default = value;
            }
        }

        [XmlIgnore]
        public Project ProjectPointer { get; set; }
    }

}
