/*
 * Maps each ObservationType value to and from the text Utils.StringLocalizavel returns for an
 * "OBSERVATION_" key named after that value, and exposes the mapping as a TypeConverter.
 * GetStringFromObsType picks the key with a switch, while GetObsTypeFromString tests the input
 * against the text of each key in turn. Both throw InvalidEnumArgumentException when nothing
 * matches. ConvertTo and ConvertFrom send string conversions through these two methods and pass
 * every other case to the base TypeConverter. Both methods list the same 22 keys, and a value
 * added to only one of them breaks the round trip from value to text and back.
 */
using System.ComponentModel;

namespace DorroVik.Data {
    /// <summary>
    /// Classe para converter os tipos de observação em strings localizáveis.
    /// </summary>
    public class LocalizedObservationConverter : TypeConverter {
        /// <summary>Returns the observation type associated to the given string.</summary>
        /// <remarks>To add more observation types to the converter, see the function: GetStringFromObsType.</remarks>
        public static ObservationType GetObsTypeFromString(string str) {
            // Each check compares the whole input with freshly fetched text using C# string
            // equality, which is ordinal and case-sensitive. If StringLocalizavel returns
            // different text between calls, text produced earlier no longer matches. Checks run
            // top to bottom, so if two keys yield identical text the earlier enum value wins. For
            // example, the value of Utils.StringLocalizavel("OBSERVATION_Flicker") passes the
            // first seven checks and returns Flicker at the eighth.
            if (str == Utils.StringLocalizavel("OBSERVATION_Measures"))
                return ObservationType.Measures;
            if (str == Utils.StringLocalizavel("OBSERVATION_Measures3s"))
                return ObservationType.Measures3s;
            if (str == Utils.StringLocalizavel("OBSERVATION_Measures200ms"))
                return ObservationType.Measures200ms;
            if (str == Utils.StringLocalizavel("OBSERVATION_Harmonics"))
                return ObservationType.Harmonics;
            if (str == Utils.StringLocalizavel("OBSERVATION_Harmonics3s"))
                return ObservationType.Harmonics3s;
            if (str == Utils.StringLocalizavel("OBSERVATION_Harmonics200ms"))
                return ObservationType.Harmonics200ms;
            if (str == Utils.StringLocalizavel("OBSERVATION_Flicker"))
                return ObservationType.Flicker;
            if (str == Utils.StringLocalizavel("OBSERVATION_Disturbances"))
                return ObservationType.Disturbances;
            if (str == Utils.StringLocalizavel("OBSERVATION_Waveform"))
                return ObservationType.Waveform;
            if (str == Utils.StringLocalizavel("OBSERVATION_Cycle"))
                return ObservationType.Cycle;
            if (str == Utils.StringLocalizavel("OBSERVATION_Inrush"))
                return ObservationType.Inrush;
            if (str == Utils.StringLocalizavel("OBSERVATION_Demand"))
                return ObservationType.Demand;
            if (str == Utils.StringLocalizavel("OBSERVATION_Interharmonics"))
                return ObservationType.Interharmonics;
            if (str == Utils.StringLocalizavel("OBSERVATION_Interharmonics3s"))
                return ObservationType.Interharmonics3s;
            if (str == Utils.StringLocalizavel("OBSERVATION_Interharmonics200ms"))
                return ObservationType.Interharmonics200ms;
            if (str == Utils.StringLocalizavel("OBSERVATION_Unbalance"))
                return ObservationType.Unbalance;
            if (str == Utils.StringLocalizavel("OBSERVATION_Unbalance3s"))
                return ObservationType.Unbalance3s;
            if (str == Utils.StringLocalizavel("OBSERVATION_Unbalance200ms"))
                return ObservationType.Unbalance200ms;
            if (str == Utils.StringLocalizavel("OBSERVATION_MainsSignalling3s"))
                return ObservationType.MainsSignalling3s;
            if (str == Utils.StringLocalizavel("OBSERVATION_MainsSignalling200ms"))
                return ObservationType.MainsSignalling200ms;
            if (str == Utils.StringLocalizavel("OBSERVATION_Rvc"))
                return ObservationType.Rvc;
            if (str == Utils.StringLocalizavel("OBSERVATION_Frequency"))
                return ObservationType.Frequency;
            // Any input equal to none of the 22 texts ends here, including a variant with
            // different case or surrounding spaces.
            throw new InvalidEnumArgumentException("Observation type not found.");
        }
        /// <summary>Returns the localized string for a given observation type.</summary>
        /// <remarks>Whenever new observation types are added, this function should be updated.</remarks>
        public static string GetStringFromObsType(ObservationType obsType) {
            // Each case returns the text for the key spelled after the enum member, mirroring the
            // chain of checks in GetObsTypeFromString.
            switch (obsType) {
                case ObservationType.Measures:
                    return Utils.StringLocalizavel("OBSERVATION_Measures");
                case ObservationType.Measures3s:
                    return Utils.StringLocalizavel("OBSERVATION_Measures3s");
                case ObservationType.Measures200ms:
                    return Utils.StringLocalizavel("OBSERVATION_Measures200ms");
                case ObservationType.Harmonics:
                    return Utils.StringLocalizavel("OBSERVATION_Harmonics");
                case ObservationType.Harmonics3s:
                    return Utils.StringLocalizavel("OBSERVATION_Harmonics3s");
                case ObservationType.Harmonics200ms:
                    return Utils.StringLocalizavel("OBSERVATION_Harmonics200ms");
                case ObservationType.Flicker:
                    return Utils.StringLocalizavel("OBSERVATION_Flicker");
                case ObservationType.Disturbances:
                    return Utils.StringLocalizavel("OBSERVATION_Disturbances");
                case ObservationType.Waveform:
                    return Utils.StringLocalizavel("OBSERVATION_Waveform");
                case ObservationType.Cycle:
                    return Utils.StringLocalizavel("OBSERVATION_Cycle");
                case ObservationType.Inrush:
                    return Utils.StringLocalizavel("OBSERVATION_Inrush");
                case ObservationType.Demand:
                    return Utils.StringLocalizavel("OBSERVATION_Demand");
                case ObservationType.Interharmonics:
                    return Utils.StringLocalizavel("OBSERVATION_Interharmonics");
                case ObservationType.Interharmonics3s:
                    return Utils.StringLocalizavel("OBSERVATION_Interharmonics3s");
                case ObservationType.Interharmonics200ms:
                    return Utils.StringLocalizavel("OBSERVATION_Interharmonics200ms");
                case ObservationType.Unbalance:
                    return Utils.StringLocalizavel("OBSERVATION_Unbalance");
                case ObservationType.Unbalance3s:
                    return Utils.StringLocalizavel("OBSERVATION_Unbalance3s");
                case ObservationType.Unbalance200ms:
                    return Utils.StringLocalizavel("OBSERVATION_Unbalance200ms");
                case ObservationType.MainsSignalling3s:
                    return Utils.StringLocalizavel("OBSERVATION_MainsSignalling3s");
                case ObservationType.MainsSignalling200ms:
                    return Utils.StringLocalizavel("OBSERVATION_MainsSignalling200ms");
                case ObservationType.Rvc:
                    return Utils.StringLocalizavel("OBSERVATION_Rvc");
                case ObservationType.Frequency:
                    return Utils.StringLocalizavel("OBSERVATION_Frequency");
                // Reached by any ObservationType value without a case above, such as an integer
                // cast to the enum that names no listed member.
                default:
                    throw new InvalidEnumArgumentException("Observation type not found.");
            }
        }

        /// <summary>
        /// The culture argument is not used here, because the text comes entirely from
        /// Utils.StringLocalizavel.
        /// </summary>
        public override object ConvertTo(System.ComponentModel.ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value, System.Type destinationType) {
            // Only the string destination is handled locally. The value must be a boxed
            // ObservationType: the cast throws InvalidCastException for other types and
            // NullReferenceException for null.
            if (destinationType == typeof(string))
                return GetStringFromObsType((ObservationType)value);
            // Any destination type other than string gets the standard TypeConverter behavior.
            return base.ConvertTo(context, culture, value, destinationType);
        }

        public override object ConvertFrom(System.ComponentModel.ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value) {
            // Only non-empty strings are looked up, so null, the empty string and non-string
            // values skip the lookup and its InvalidEnumArgumentException.
            if (value is string strValue && !string.IsNullOrEmpty(strValue))
                return GetObsTypeFromString(strValue);
            // Values filtered out above are left to the base TypeConverter conversion.
            return base.ConvertFrom(context, culture, value);
        }
    }
}
