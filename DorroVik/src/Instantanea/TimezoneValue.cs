/*
 * Shows a UTC offset stored in minutes by formatting the localized MAP_UTC_VAR text with hours and
 * two-digit minutes.
 */
using System.Xml.Serialization;

namespace DorroVik.Instantanea
{
    public class TimezoneValue : Grandeza
    {
        [XmlIgnore]
        public int _value;

        protected override Grandeza DoSpecificClone()
        {
            return new TimezoneValue();
        }

        public override void UpdateValue( object value )
        {
            // Null is stored as 0.
            _value = (int?)value ?? 0;
            OnPropertyChanged("ValueAsString");
        }

        public override string ValueAsString
        {
            get
            {
                // Hours truncate toward zero and minutes drop the sign: -210 gives -3 and 30,
                // while -30 gives 0 and 30.
                return string.Format(Utils.StringLocalizavel("MAP_UTC_VAR"), (int)(_value / 60.0), System.Math.Abs(_value % 60).ToString("00"));
            }
        }

        public override object ValueAsObject
        {
            get { return _value; }
        }

        public override int? ValueAsHex
        {
            get
            {
                return _value;
            }
        }

        public override int? DefaultValueAsHex
        {
            get
            {
                return 0;
            }
        }
    }
}
