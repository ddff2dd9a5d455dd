/*
 * Turns converter-type enum values from configuration into WPF converter instances. Controls call
 * AsConverter or AsMultiValueConverter on the enum value, and each call is a lookup in a static
 * dictionary built once with the class. Every lookup of a given type returns the same instance, so
 * all controls using that type share one converter object. A type missing from the dictionary
 * being read throws KeyNotFoundException.
 */
using System.Collections.Generic;
using System.Windows.Data;
using Converters = DorroVik.Param.Converters;
namespace DorroVik.Param.Controls
{
    public static class ConverterTypeExtension
    {
        /// <summary>
        /// These fields are declared before the dictionaries because static initializers run in
        /// text order. If a dictionary were declared first, it would capture null entries.
        /// </summary>
        internal static readonly Converters.StandardTextBoxConverter cvtStandardTextBox = new Converters.StandardTextBoxConverter();
        internal static readonly Converters.DivisionTextBoxConverter cvtDivisionTextBox = new Converters.DivisionTextBoxConverter();
        internal static readonly Converters.BravazoDateTimeConverter cvtBravazoDateTimePicker = new Converters.BravazoDateTimeConverter();
        internal static readonly Converters.LegacyDateTimeConverter cvtLegacyDateTimePicker = new Converters.LegacyDateTimeConverter();
        internal static readonly Converters.LegacyTempoTensaoValida cvtLegacyTempoTensaoInvalida = new Converters.LegacyTempoTensaoValida();
        internal static readonly Converters.DivisionConverter cvtDivision = new Converters.DivisionConverter();
        public static readonly Converters.DoubleRegsConverter cvtDoubleRegsConverter = new Converters.DoubleRegsConverter();

        /// <summary>
        /// Only single-value text box converters are listed here. DoubleRegs is in the multi-value
        /// table, so calling AsConverter on it throws.
        /// </summary>
        private static readonly Dictionary<TextBoxConverterType, IValueConverter> ConversionDictionary =
            new Dictionary<TextBoxConverterType, IValueConverter>
            {
                {TextBoxConverterType.standard, cvtStandardTextBox},
                {TextBoxConverterType.division, cvtDivisionTextBox },
                {TextBoxConverterType.MultiplesRegsDivision, cvtDivision}
            };

        /// <summary>
        /// DoubleRegs is the only entry, and ParamIntTextBox calls AsMultiValueConverter only for
        /// that type.
        /// </summary>
        private static readonly Dictionary<TextBoxConverterType, IMultiValueConverter> TextBoxMultiValueConversionDictionary =
            new Dictionary<TextBoxConverterType, IMultiValueConverter>
            {
                {TextBoxConverterType.DoubleRegs, cvtDoubleRegsConverter}
            };

        private static readonly Dictionary<DateTimePickerConverterType, IMultiValueConverter>
            DateTimeConversionDictionary = new Dictionary<DateTimePickerConverterType, IMultiValueConverter>
            {
                {DateTimePickerConverterType.BravazoDateTime, cvtBravazoDateTimePicker},
                {DateTimePickerConverterType.LegacyDateTime, cvtLegacyDateTimePicker}
            };

        /// <summary>
        /// Only LegacyTempoTensaoInvalida is registered for up-down controls.
        /// </summary>
        private static readonly Dictionary<DoubleUpDownConverterType, IValueConverter> DoubleUpDownConversionDictionary =
            new Dictionary<DoubleUpDownConverterType, IValueConverter>
            {
                {DoubleUpDownConverterType.LegacyTempoTensaoInvalida, cvtLegacyTempoTensaoInvalida}
            };

        public static IMultiValueConverter AsConverter(this DateTimePickerConverterType t)
        {
            return DateTimeConversionDictionary[t];
        }

        public static IValueConverter AsConverter(this TextBoxConverterType t)
        {
            return ConversionDictionary[t];
        }
        public static IMultiValueConverter AsMultiValueConverter(this TextBoxConverterType t)
        {
            return TextBoxMultiValueConversionDictionary[t];
        }

        public static IValueConverter AsConverter(this DoubleUpDownConverterType t)
        {
            return DoubleUpDownConversionDictionary[t];
        }
    }
}
