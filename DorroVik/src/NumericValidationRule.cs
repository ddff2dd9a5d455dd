/*
 * WPF validation rule that rejects text containing any character outside an allowed set, with the
 * set chosen by numeric kind in the constructor.
 */
using System.Globalization;
using System.Text.RegularExpressions;
using System.Windows.Controls;

namespace DorroVik
{
    class NumericValidationRule : ValidationRule
    {
        public enum NumericValidation
        {
            Float = 0,
            Int = 1,
            UnsignedInt = 2
        };

        private NumericValidation nvType;
        private Regex rxRegularExpression;

        /// <summary>
        /// Builds a negated character class: UnsignedInt gives [^0-9]+, Int adds the minus sign
        /// ([^0-9-]+), and Float also allows dot and comma. Only the characters are checked, not
        /// their order, so an Int rule accepts 1-2 and a Float rule accepts 1.2.3.
        /// </summary>
        public NumericValidationRule(NumericValidation type = NumericValidation.Int)
        {
            nvType = type;

            // Testa se tem número, mais nenhum caracter diferente
            string regexString = "[^0-9";

            if (type != NumericValidation.UnsignedInt)
                regexString += "-";

            if (type == NumericValidation.Float)
                regexString += "\\.,";

            regexString += "]+";

            rxRegularExpression = new Regex(regexString);
        }

        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            // Null and empty text both pass; a value that is not a string makes the cast below
            // throw InvalidCastException.
            if (value == null)
                return new ValidationResult(true, null);

            if (rxRegularExpression.IsMatch((string) value))
                return new ValidationResult(false, "Only numbers are allowed");
            else
                return new ValidationResult(true, null);
        }
    }
}
