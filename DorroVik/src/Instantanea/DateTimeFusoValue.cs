/*
 * A DateTimeValue variant that passes the decoded hex date through Utils.CorrectTimezone before
 * storing it.
 */
using PnPAL;
using System;

namespace DorroVik.Instantanea
{
    public class DateTimeFusoValue : DateTimeValue
    {
        public override void UpdateValue(object value)
        {
            _value = Utils.CorrectTimezone(DataConversionHub.HexToDateTime((int?)value), false);

            OnPropertyChanged("ValueAsString");
        }


        public override string ValueAsString
        {
            get
            {
                // Only MinValue counts as unset here, so unlike the base, a date that encodes to 0
                // is still printed.
                if (_value == System.DateTime.MinValue)
                    return INVALID_DATE;
                else
                    return _value.ToString();
            }
        }

        public DateTimeFusoValue()
        {
            _value = System.DateTime.MinValue;
        }
    }
}
