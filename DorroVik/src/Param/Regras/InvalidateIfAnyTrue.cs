/*
 * Reads the referenced field as a semicolon-separated list of booleans and ReferenceValue as
 * semicolon-separated indexes into it. If any listed index is true, the Reflect field must hold at
 * least ReflectValue. If none is true, the rule passes. RegisterDependencies resolves both fields
 * and must run before Validate.
 */
using System;
using System.Xml.Serialization;
using DorroVik.Param.Controls;

namespace DorroVik.Param.Regras
{
    public class InvalidateIfAnyTrue : ParamRule
    {
        [XmlIgnore]
        private IBindableField ReferenceField;
        [XmlIgnore]
        private IBindableField ReflectField;

        [XmlIgnore]
        bool?[] input;
        [XmlIgnore]
        int?[] iReferenceValue;

        public string Reference { get; set; }
        public string ReferenceValue { get; set; }

        public string Reflect { get; set; }
        public int ReflectValue { get; set; }

        public string InvalidMessage { get; set; }

        public override bool? Validate(object comparer)
        {
            if (ReferenceField == null) throw new System.InvalidCastException("Register not found.");

            // Prepara o array binário que o campo ReferenceField realmente contém
            // (isso permite que o ReferenceField seja uma variável de varios bits)
            var value = ReferenceField.ValueAsObject as string;
            // A null or non-string field value makes Split throw NullReferenceException.
            var strbinary = value.Split(';');

            var strReferenceValue = ReferenceValue.Split(';');

            // Usa o campo ReflectField para verificar se temos que aplicar essa regra
            var state = (int?)ReflectField.ValueAsObject;

            // input is rebuilt on every call and kept in a field so BitVerify can read it.
            input = new bool?[strbinary.Length];
            for (int i = 0; i < strbinary.Length; i++)
            {
                // bool.Parse accepts only true or false text, ignoring case and surrounding
                // whitespace; anything else throws FormatException.
                input[i] = bool.Parse(strbinary[i]);
            }

            iReferenceValue = new int?[strReferenceValue.Length];
            for (int i = 0; i < strReferenceValue.Length; i++)
            {
                // Non-numeric pieces throw FormatException, including the empty piece a trailing
                // semicolon produces.
                iReferenceValue[i] = int.Parse(strReferenceValue[i]);
            }

            if (BitVerify(iReferenceValue)==true)
            {
                // A null state compares false, so the rule fails.
                if (state >= ReflectValue)
                    return true;
                else
                    return false;
            }
            else
                return true;

        }

        /// <summary>
        /// Returns true at the first listed index whose entry is true. Example: list
        /// "False;True;False" with indexes "0;1" stops at index 1. An index past the list end
        /// throws IndexOutOfRangeException.
        /// </summary>
        private bool BitVerify(int?[] iReferenceValue)
        {
            bool isBitOn = false;
            foreach (int j in iReferenceValue)
                if (input[j] == true)
                {
                    isBitOn = true;
                    break;
                }

            return isBitOn;
        }

        public override void RegisterDependencies(IDependencySolver solver)
        {
            ReflectField = solver.RetrieveField(Reflect);
            ReferenceField = solver.RetrieveField(Reference);
        }
    }
}
