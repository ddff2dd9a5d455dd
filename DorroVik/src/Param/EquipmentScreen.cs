/*
 * Describes one equipment screen that is read from XML by ID, Name and Group. It also carries
 * values that code sets at run time: the equipment name and version, which build the image path,
 * and a fixed-screen flag that raises PropertyChanged. The Description and Group getters do not
 * return stored text; each prefixes the stored name and passes it to Utils.StringLocalizavel.
 */
using System;
using System.ComponentModel;
using System.Xml.Serialization;

namespace DorroVik.Param
{
    public class EquipmentScreen : INotifyPropertyChanged
    {
        private const String DESCRIPTION = "PARAM_SCREEN_";
        private const String GROUP = "PARAM_SCREEN_GROUP_";
        private String _group;

        [XmlAttribute]
        public Int32 ID { get; set; }
        
        [XmlAttribute]
        public String Name { get; set; }

        [XmlIgnore]
        public String Description
        {
            get
            {
                return Utils.StringLocalizavel(String.Format("{0}{1}", DESCRIPTION, Name));
            }
        }

        [XmlAttribute]
        public String Group
        {
            get
            {
                // The setter keeps the raw value, and only the getter adds the GROUP prefix and
                // the lookup.
                return Utils.StringLocalizavel(String.Format("{0}{1}", GROUP, _group));
            }
            set
            {
                _group = value;
            }
        }

        [XmlIgnore]
        public String EquipName { get; set; }

        [XmlIgnore]
        public String ImageSource
        {
            get
            {
                // For EquipName "X", version 2 and Name "Main", this yields X\X_2_Main.png, a
                // relative path under a folder named after the equipment.
                return String.Format(@"{0}\{0}_{1}_{2}.png", EquipName, EquipmentVersion, Name);
            }
        }

        [XmlIgnore]
        public Int32 EquipmentVersion { get; set; }

        [XmlIgnore]
        public Boolean IsSelectedAsFixedScreen
        {
            get { return _isSelectedAsFixedScreen; }
            set
            {
                _isSelectedAsFixedScreen = value;
                if (PropertyChanged != null)
                    PropertyChanged(this, new PropertyChangedEventArgs("IsSelectedAsFixedScreen"));
            }
        }

        [XmlIgnore]
        private Boolean _isSelectedAsFixedScreen;

        public event PropertyChangedEventHandler PropertyChanged;
    }
}
