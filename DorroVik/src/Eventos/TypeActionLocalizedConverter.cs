/*
 * Three TypeConverters turn TypeAction, DiasDaSemana and ReleType values into localized display
 * text. Each builds a key from a fixed prefix plus the enum member name and looks it up with
 * Utils.StringLocalizavel. For any other target type, each defers to the base TypeConverter.
 */
using System;
using System.ComponentModel;

namespace DorroVik.Eventos
{
    public class TypeActionLocalizedConverter : TypeConverter
    {
        public override object ConvertTo(ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value, Type destinationType)
        {
            if (destinationType == typeof(string))
                return Utils.StringLocalizavel("EVENTOS_" + ((TypeAction)value).ToString());

            return base.ConvertTo(context, culture, value, destinationType);
             
 
        }
    }

    public class DayOfWeekLocalizedConverter : TypeConverter
    {
        public override object ConvertTo(ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value, Type destinationType)
        {
            if (destinationType == typeof(string))
                return Utils.StringLocalizavel("MAP_RTC_"+((DiasDaSemana)value).ToString());

            return base.ConvertTo(context, culture, value, destinationType);
             
 
        }
    }

    public class ReleLocalizedConverter : TypeConverter
    {
        public override object ConvertTo(ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value, Type destinationType)
        {
             if(destinationType == typeof(string))
                return Utils.StringLocalizavel("ACIONAMENTOS_" + ((ReleType)value).ToString()); 

            return base.ConvertTo(context, culture, value, destinationType);
 
        }
    }
}
