/*
 * Abstract base for the outputs an automation element can target, carrying display data,
 * categories and the meter whose registers elements modify.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using DorroVik.Core;
using System.Xml.Serialization;
using DorroVik.Instantanea;
using System.Reflection;

namespace DorroVik.Automation
{
    /// <summary>
    /// XmlInclude lets XmlSerializer write and read RelayOutput and BeepOutput wherever an Output
    /// is declared.
    /// </summary>
    [XmlInclude(typeof(RelayOutput))]
    [XmlInclude(typeof(BeepOutput))]
    public abstract class Output
    {
        /// <summary>
        /// Not serialized; must be set before elements call SetTargetToElement or
        /// RemoveElementFromTarget, which reach registers through it.
        /// </summary>
        [XmlIgnore]
        internal Meter _equipment;
        public abstract Element GetElement();
        public string ImagePath { get; set; }
        public string LocalizedName { get; set; }

        /// <summary>
        /// Bit position this output occupies in element target registers; bit 2 adds or removes
        /// mask 4.
        /// </summary>
        public int OutputBitAsTarget { get; set; }
        public int Index { get; set; }

        [XmlIgnore]
        [Obfuscation(Feature = "renaming")]
        public string Name
        {
            get { return Utils.StringLocalizavel(LocalizedName); }
        }

        public string CategoryBindingName { get; set; }
        public List<Category> Categories { get; set; }

        [XmlIgnore]
        [Obfuscation(Feature = "renaming")]
        public ObservableCollection<Element> Elements { get; set; }

        [XmlIgnore]
        [Obfuscation(Feature = "renaming")]
        public Category SelectedCategory { get; set; }

        public Boolean FixFirstCategory { get; set; }

        public Boolean IsMonitorable { get; set; }
        public List<Bloco> MonitorableQuantities { get; set; }
    }
}
