using PnPAL;
using System.Xml.Serialization;

namespace DorroVik.Instantanea
{
    /// <summary>
    /// Wiring type. A value of 0 shows as star and any other value as delta.
    /// </summary>
    public class LigacaoValue : Grandeza
    {
        [XmlIgnore]
        public int _value;
        [XmlIgnore]
        internal BlocoLegacy Parent { get; set; }

        protected override Grandeza DoSpecificClone()
        {
            return new LigacaoValue();
        }

        /// <summary>
        /// Any nonzero reading is a delta wiring; the group learns it, so the voltages read after
        /// this value in the same pass take their delta names.
        /// </summary>
        public override void UpdateValue( object value )
        {
            _value = (int?)value ?? 0;
            Parent.Parent.IsDelta = _value != 0;
            OnPropertyChanged("ValueAsString");
        }

        public override string ValueAsString
        {
            get { return _value == 0 ? Utils.StringLocalizavel("MAP_Estrela") : Utils.StringLocalizavel("MAP_Delta"); }
        }

        public override object ValueAsObject
        {
            get { return _value; }
        }

        public override int? ValueAsHex
        {
            // This value has no hex form, so null is returned.
            get { return default(int?); }
        }

        public override int? DefaultValueAsHex
        {
            get { return 0; }
        }
    }
}
