/*
 * Common base for the phasor readers. Each subclass reads a meter in UpdateTargets and rebuilds
 * Values, while the Localization keys, which are serialized with the subclass, choose and title
 * the phasors. XmlInclude lets XmlSerializer handle the three subclasses wherever this abstract
 * type is declared.
 */
using System.Collections.ObjectModel;
using DorroVik.Core;
using PnPAL.Register;
using DorroVik.Properties;
using System.Xml.Serialization;

namespace DorroVik.Instantanea.Phasors
{
    [XmlInclude(typeof(PhasorShark))]
    [XmlInclude(typeof(PhasorIMS))]
    [XmlInclude(typeof(PhasorOptisense))]
    public abstract class Phasors
    {
        public abstract void UpdateTargets(Meter equip);

        /// <summary>
        /// Holds runtime readings only; it is excluded from XML, so a saved configuration holds
        /// bindings and keys but no readings.
        /// </summary>
        [XmlIgnore]
        public ObservableCollection<PhasorRepresentation> Values { get; set; }

        public string LocalizationVA { get; set; }
        public string LocalizationVB { get; set; }
        public string LocalizationVC { get; set; }
        public string LocalizationVN { get; set; }

        public string LocalizationIA { get; set; }
        public string LocalizationIB { get; set; }
        public string LocalizationIC { get; set; }
        public string LocalizationIN { get; set; }

        /// <summary>
        /// Sequence-component keys; the readers that use them add these phasors only as complete
        /// triples.
        /// </summary>
        public string LocalizationU0 { get; set; }
        public string LocalizationU1 { get; set; }
        public string LocalizationU2 { get; set; }

        public string LocalizationI0 { get; set; }
        public string LocalizationI1 { get; set; }
        public string LocalizationI2 { get; set; }
    }
}
