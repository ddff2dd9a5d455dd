/*
 * Combines two boolean vectors element by element with logical OR into a new boolean vector whose
 * label names both inputs. Any other pair of value types raises InvalidExpressionException.
 */
using PluginStatisticalAnalysis.Properties;
using System.Linq;

namespace PluginStatisticalAnalysis
{
    public class OrOperator : OperatorBase, IBinaryOperator
    {
        #region IBinaryOperator Members

        public ValueBase Evaluate(ValueBase v1, ValueBase v2)
        {
            if (v1 is Vector<bool> && v2 is Vector<bool>)
            {
                // Labels A and B give "{ A OR B }" because doubled braces are literal in
                // string.Format. Zip stops at the shorter input, so unequal lengths give a result
                // as long as the shorter one.
                return new Vector<bool>(string.Format("{{ {0} OR {1} }}", v1.Label, v2.Label),
                (v1 as Vector<bool>).Values.Zip((v2 as Vector<bool>).Values, (a, b) => a || b));
            }

            throw new InvalidExpressionException(Type, ParameterExpressionType.Boolean, Multiplicity.Two);
        }

        #endregion

        #region Public Members

        public override string Label { get; set; }

        public override OperatorType Type
        {
            get { return OperatorType.Or; }
        }

        public override GroupType Group
        {
            get { return GroupType.Logic; }
        }

        protected override string GetLabelInternal()
        {
            return Resources.LABEL_OrOp;
        }

        #endregion
    }
}
