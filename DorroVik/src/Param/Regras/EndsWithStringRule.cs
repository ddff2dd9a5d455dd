/*
 * Passes when the string value ends with Reference; an empty or null Reference always fails.
 */
using System;
using System.Xml.Serialization;

namespace DorroVik.Param.Regras
{
    public class EndsWithStringRule : ParamRule
    {
        public string Reference { get; set; }

        public override bool? Validate(object comparer)
        {
            // A non-string value throws InvalidCastException; a null value with a non-empty
            // Reference throws in EndsWith.
            string compare = (string)comparer;

            if (!String.IsNullOrEmpty(Reference))
                return compare.EndsWith(Reference);
            else
                return false;
        }
    }
}
