/*
 * Compares float values with '>' and returns a boolean vector. Two float vectors are compared
 * position by position, and a scalar paired with a vector is compared against each element,
 * keeping the scalar on the side it was given. Two scalars or any non-float input fall through to
 * InvalidExpressionException.
 */
using PluginStatisticalAnalysis.Properties;
using System.Linq;
using OxyPlot;

namespace PluginStatisticalAnalysis
{
    public class GreaterThanOperator : OperatorBase, IBinaryOperator
    {
        #region IBinaryOperator Members

        public ValueBase Evaluate(ValueBase v1, ValueBase v2)
        {
            if (v1 is Vector<float> && v2 is Vector<float>)
            {
                // Zip stops at the shorter vector, so inputs of unequal length give a result as
                // long as the shorter one.
                return new Vector<bool>(string.Format("{{ {0} > {1} }}", v1.Label, v2.Label),
                    (v1 as Vector<float>).Values.Zip((v2 as Vector<float>).Values, (a, b) => a > b));
            }
            else if(v1 is Scalar && v2 is Vector<float>)
            {
                // With the scalar on the left, 3 > {1, 5} gives {true, false}.
                return new Vector<bool>(string.Format("{{ {0} > {1} }}", v1.Label, v2.Label),
                    (v2 as Vector<float>).Values.Select(a => (v1 as Scalar).Value > a));
            }
            else if(v2 is Scalar && v1 is Vector<float>)
            {
                // With the scalar on the right, {1, 5} > 3 gives {false, true}.
                return new Vector<bool>(string.Format("{{ {0} > {1} }}", v1.Label, v2.Label),
                    (v1 as Vector<float>).Values.Select(a => a > (v2 as Scalar).Value));
            }

            throw new InvalidExpressionException(Type, ParameterExpressionType.Vector, Multiplicity.Two);
        }

        #endregion

        #region Public Members

        public override string Label { get; set; }

        public override OperatorType Type
        {
            get { return OperatorType.GreaterThan; }
        }

        public override GroupType Group
        {
            get { return GroupType.Logic; }
        }

        protected override string GetLabelInternal()
        {
            return ">";
        }

        #endregion
    }
}
