/*
 * A date-and-time quantity exchanged with the device as an int hex code through DataConversionHub.
 * UpdateValue decodes the code, ValueAsHex encodes the stored DateTime again, and ValueAsString
 * shows a placeholder while the date is unset.
 */
using PnPAL;
using System;
using System.Xml.Serialization;

namespace DorroVik.Instantanea
{
    public class DateTimeValue : Grandeza
    {
        public static String INVALID_DATE = "--/--/-- --:--:--";

        [XmlIgnore]
        protected DateTime _value;

        protected override Grandeza DoSpecificClone()
        {
            return new DateTimeValue();
        }

        public override void UpdateValue(object value)
        {
            // The value must be null or a boxed int, because any other type throws
            // InvalidCastException.
            _value = DataConversionHub.HexToDateTime((int?)value);
            OnPropertyChanged("ValueAsString");

        }

        public override string ValueAsString
        {
            get
            {
                // The date counts as unset while it is still MinValue or when it encodes to 0;
                // otherwise it is printed in the current culture's default format.
                if (_value == System.DateTime.MinValue || DataConversionHub.DateTimeToHex(_value) == 0)
                    return INVALID_DATE;
                else
                    return _value.ToString();
            }
        }

        public DateTimeValue()
        {
            _value = System.DateTime.MinValue;
        }



        #region Grandeza

        public override object ValueAsObject
        {
            get
            {
                return _value;
            }
        }

        public override int? ValueAsHex
        {
            get
            {
                return DataConversionHub.DateTimeToHex(_value);
            }
        }

        public override int? DefaultValueAsHex
        {
            get { return DataConversionHub.DateTimeToHex(System.DateTime.MinValue); }
        }

        #endregion

    }
}
