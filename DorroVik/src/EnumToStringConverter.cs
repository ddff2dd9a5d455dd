/*
 * Extension methods that read attributes on enum fields, giving a localized string from
 * StringValueAttribute or a unit from HeaderUnitAttribute. They also convert between TableType and
 * ObservationType through two lookup dictionaries in Utils.
 */
using System;
using System.Reflection;
using System.Xml.Serialization;
using DorroVik.Data;
using DorroVik.DataView.Tables;

namespace DorroVik
{
    public static class StringEnum
    {
        public static string GetStringValue(this Enum value)
        {
            // GetField returns null when the value has no matching field, such as an undefined or
            // combined value; the exception this causes below is caught and yields an empty
            // string.
            FieldInfo fi = value.GetType().GetField(value.ToString());
            StringValueAttribute[] attributes = null;
            try
            {
                attributes = fi.GetCustomAttributes(typeof(StringValueAttribute), false) as StringValueAttribute[];

            }
            catch
            {
                return string.Empty;
            }
            // The first attribute's key is passed through Utils.StringLocalizavel; a field without
            // the attribute gives an empty string.
            if (attributes.Length > 0)
                return Utils.StringLocalizavel(attributes[0].Value);
            else
                return string.Empty;
        }
        public static string GetEnumDescription(this Enum value)
        {
            Type type = typeof(Log.Quantities.HeaderUnitAttribute);
            // This method has no catch, so a value without a matching field throws here.
            var attributes = (Log.Quantities.HeaderUnitAttribute[])value.GetType().GetField(value.ToString()).GetCustomAttributes(type, false);
            if (attributes != null && attributes.Length > 0)
                return attributes[0].Unit;
            return string.Empty;
        }

        public static ObservationType ToObservationType(this TableType type)
        {
            // The dictionary indexer throws KeyNotFoundException for a type that has no entry, and
            // the reverse method below behaves the same way.
            return Utils.dicReverseTableType[type];
        }

        public static TableType ToTableViewType(this ObservationType type)
        {
            return Utils.dicTableType[type];
        }
    }
       

    public class StringValueAttribute : Attribute
    {
        private string _value;

        public StringValueAttribute(string value)
        {
            _value = value;
        }

        public string Value
        {
            get { return _value; }
        }
    }
}
