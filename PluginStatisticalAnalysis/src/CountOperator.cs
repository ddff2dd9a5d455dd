/*
 * Counts a vector's contents into a scalar. For a boolean vector only the true entries are
 * counted, and for a float vector every element is counted. Other inputs raise
 * InvalidExpressionException.
 */
using PluginStatisticalAnalysis.Properties;
using System.Linq;

namespace PluginStatisticalAnalysis
{
    public class CountOperator : OperatorBase, IUnaryOperator
    {
        #region IUnaryOperator Members

        public ValueBase Evaluate(ValueBase v1)
        {
            if (v1 is Vector<bool>)
            {
                // For example {true, false, true} gives 2.0.
                return new Scalar((float)(v1 as Vector<bool>).Values.Count(x => x));
            }
            else if (v1 is Vector<float>)
            {
                // Float values are not inspected, so {0, 0, 5} gives 3.0.
                return new Scalar((float)(v1 as Vector<float>).Values.Count());
            }

            throw new InvalidExpressionException(Type, ParameterExpressionType.Vector | ParameterExpressionType.Boolean, Multiplicity.One);
        }

        #endregion

        #region Public Members

        public override string Label { get; set; }

        public override OperatorType Type
        {
            get { return OperatorType.Count; }
        }

        public override GroupType Group
        {
            get { return GroupType.Count; }
        }

        protected override string GetLabelInternal()
        {
            return Resources.LABEL_Count;
        }

        /// <summary>
        /// Returns true here, unlike the median and standard deviation operators, which return
        /// false.
        /// </summary>
        public bool AcceptExpression
        {
            get { return true; }
        }

        #endregion
    }
}
