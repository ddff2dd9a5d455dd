/*
 * An abstract base for one displayed measured quantity. Subclasses store the value through
 * UpdateValue and expose it as text, object and hex code. The base holds the XML-configured name,
 * unit and layout, builds the labelled name, computes the display width and notifies bindings. The
 * XmlInclude list lets XmlSerializer read and write these subclasses wherever the declared type is
 * Grandeza.
 */
namespace DorroVik.Instantanea
{
    using System.ComponentModel;
    using System.Xml.Serialization;

    [XmlInclude(typeof(FloatValue))]
    [XmlInclude(typeof(THDValue))]
    [XmlInclude(typeof(BoolValue))]
    [XmlInclude(typeof(IntValue))]
    [XmlInclude(typeof(DateTimeValue))]
    [XmlInclude(typeof(DateTimeFusoValue))]
    [XmlInclude(typeof(LigacaoValue))]
    [XmlInclude(typeof(PFValue))]
    [XmlInclude(typeof(DateTimeSharkValue))]
    [XmlInclude(typeof(DateTimeBravazoValue))]
    [XmlInclude(typeof(DateTimeP600Value))]
    [XmlInclude(typeof(VoltageLegacy))]
    [XmlInclude(typeof(TimezoneValue))]
    [XmlInclude(typeof(DaylightSavingValue))]
    [XmlInclude(typeof(FloatMultValue))]
    [XmlInclude(typeof(TriStateValue))]
    [XmlInclude(typeof(AutoScaledInt))]
    [XmlInclude(typeof(PFValueT160plus))]
    [XmlInclude(typeof(ScaledInt))]
    [XmlInclude(typeof(T161pFloatValue))]
    [XmlInclude(typeof(PFValueT161plus))]
    [XmlInclude(typeof(T161pSerialValue))]
    public abstract class Grandeza : INotifyPropertyChanged
    {
        private const int DefaultWidth = 165;

        protected abstract Grandeza DoSpecificClone();

        public abstract void UpdateValue(object value);

        /// <summary>
        /// Holds the localization key read from the LocalizedName attribute, while the
        /// LocalizedName property returns the translated text with the unit appended.
        /// </summary>
        [XmlAttribute("LocalizedName")]
        public string _name
        {
            get;
            set;
        }

        [XmlAttribute("Unit")]
        public string Unit
        {
            get;
            set;
        }

        [XmlAttribute]
        public bool HideUnit
        {
            get;
            set;
        }

        [XmlIgnore]
        public virtual string LocalizedName
        {
            get
            {
                // For example, Unit "V" gives the translated name plus " [V]". An empty or null
                // Unit appends nothing, because concatenating null adds no text.
                return Utils.StringLocalizavel(_name) + (Unit != "" && Unit != null ? string.Format(" [{0}]", Unit) : Unit);
            }
        }

        [XmlIgnore]
        public abstract string ValueAsString
        {
            get;
        }

        [XmlIgnore]
        public abstract object ValueAsObject
        {
            get;
        }

        [XmlAttribute("ColSpan")]
        public int Colspan
        {
            get;
            set;
        }

        /// <summary>
        /// Clone the Grandeza
        /// </summary>
        public Grandeza Clone()
        {
            // The subclass creates the instance, and only Colspan, IsHidden, _name and Unit are
            // copied here; any other state is whatever DoSpecificClone sets.
            var q = DoSpecificClone();
            q.Colspan = Colspan;
            q.IsHidden = IsHidden;
            q._name = _name;
            q.Unit = Unit;
            return q;
        }

        [XmlIgnore]
        public abstract int? ValueAsHex
        {
            get;

        }

        [XmlIgnore]
        public abstract int? DefaultValueAsHex
        {
            get;
        }


        [XmlIgnore]
        public virtual string GreekModifier
        {
            get
            {
                return string.Empty;
            }
        }

        [XmlIgnore]
        public virtual int ValueWidth
        {
            get
            {
                // For example, Colspan 2 gives 2 × 165 = 330.
                return Colspan * DefaultWidth;
            }
        }



        public Grandeza()
        {
            // XmlSerializer runs this constructor before it applies attributes, so a missing
            // ColSpan attribute leaves the value at 1.
            Colspan = 1;
        }

        protected void OnPropertyChanged(string name)
        {
            // Having no subscribers is allowed; subclasses raise "ValueAsString" after UpdateValue
            // so that bound text refreshes.
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
        public event PropertyChangedEventHandler PropertyChanged;
        public bool? IsHidden { get; set; }
    }
}
