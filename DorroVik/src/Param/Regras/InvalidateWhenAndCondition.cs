/*
 * Evaluates a boolean expression over referenced integer fields. Expression alternates
 * single-digit field indexes with the operators '*' for AND and '+' for OR. It is evaluated left
 * to right with no precedence. First, any index in IgnoreWhenRefDifferent whose field differs from
 * its ReferenceValue makes the rule pass at once. RegisterDependencies resolves Reference into
 * ReferenceFields and must run first.
 */
using System;
using System.Xml.Serialization;
using DorroVik.Param.Controls;

namespace DorroVik.Param.Regras
{
    public class InvalidateWhenAndCondition : ParamRule
    {
        [XmlIgnore]
        public IBindableField[] ReferenceFields;
        [XmlElement]
        public string[] Reference { get; set; }
        [XmlElement]
        public int[] ReferenceValue { get; set; }
        [XmlElement]
        public string Expression { get; set; }
        [XmlElement]
        public int[] IgnoreWhenRefDifferent { get; set; }
        [XmlElement]
        public bool[] NotEqual { get; set; }

        public override bool? Validate(object comparer)
        {
            int qtd = ReferenceFields.GetLength(0);

            // The entries are indexes into ReferenceFields and ReferenceValue, and a null field
            // value fails the rule.
            foreach (var i in IgnoreWhenRefDifferent)
            {
                int? valRef = (int?)ReferenceFields[i].ValueAsObject;

                if (valRef == null) return false;

                if (valRef != ReferenceValue[i])
                {
                    return true;
                }                
            }

            // An even length cannot alternate operand, operator and operand, so it throws.
            if (Expression.Length % 2 == 0)
            {
                throw new Exception();
            }

            // Only even positions are filled; odd positions stay false and are never read.
            bool[] valores = new bool[Expression.Length];

            for (int x = 0; x < Expression.Length; x += 2)
            {
                char ExpressionChar = Expression[x];

                int i = int.Parse(ExpressionChar.ToString());

                if (ReferenceFields[i] == null) throw new System.InvalidCastException("No register found.");

                int? val = (int?)ReferenceFields[i].ValueAsObject;

                if (val == null) return false;

                // With NotEqual false the term is true when the field differs from its
                // ReferenceValue; with NotEqual true it is true when they match.
                if (NotEqual[i])
                    valores[x] = (val.Value == ReferenceValue[i]);
                else
                    valores[x] = !(val.Value == ReferenceValue[i]);
            }

            // Example: "0*1+2" with terms true, false and true gives true AND false as false, then
            // false OR true as true. A one-character expression skips the loop and returns false.
            bool resultado = false;

            for (int y = 1; y < Expression.Length; y += 2)
            {
                char c;

                if (y == 1)
                {
                    c = Expression[y];

                    // Any operator other than '*' or '+' leaves the result unchanged.
                    if (c == '*')
                        resultado = valores[y - 1] && valores[y + 1];
                    else if (c == '+')
                        resultado = (valores[y - 1] || valores[y + 1]);
                }
                else
                {
                    c = Expression[y];

                    if (c == '*')
                        resultado &= valores[y + 1];
                    else if (c == '+')
                        resultado |= valores[y + 1];
                }
            }

            return resultado;
        }
        public override void RegisterDependencies(IDependencySolver solver)
        {
            int qtd = Reference.GetLength(0);
            ReferenceFields = new IBindableField[qtd];

            for (int i = 0; i < qtd; i++)
            {
                ReferenceFields[i] = solver.RetrieveField(Reference[i]);
            }
        }
    }
}
