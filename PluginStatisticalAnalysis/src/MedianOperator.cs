/*
 * Computes the median of a float vector as a scalar by sorting the values and taking the middle
 * element. When the count is even, it takes the mean of the two middle elements instead. Any other
 * input raises InvalidExpressionException.
 */
using PluginStatisticalAnalysis.Properties;
using System.Linq;

namespace PluginStatisticalAnalysis
{
    public class MedianOperator : OperatorBase, IUnaryOperator
    {
        #region IUnaryOperator Members

        public ValueBase Evaluate(ValueBase v1)
        {
            if (v1 is Vector<float>)
            {
                var v = (v1 as Vector<float>).Values.OrderBy(x => x);

                // With an even count, {4, 1, 3, 2} sorts to {1, 2, 3, 4} and gives (3 + 2) / 2 =
                // 2.5. An empty vector also counts as even, and ElementAt then throws.
                if (v.Count() % 2 == 0)
                    return new Scalar((v.ElementAt(v.Count() / 2) + v.ElementAt(v.Count() / 2 - 1)) / 2);
                else
                    return new Scalar(v.ElementAt(v.Count() / 2));

            }

            throw new InvalidExpressionException(Type, ParameterExpressionType.Vector, Multiplicity.One);
        }

        #endregion

        #region Public Members

        public override string Label { get; set; }

        public override OperatorType Type
        {
            get { return OperatorType.Median; }
        }

        public override GroupType Group
        {
            get { return GroupType.Count; }
        }

        protected override string GetLabelInternal()
        {
            return Resources.LABEL_Median;
        }

        public bool AcceptExpression
        {
            get { return false; }
        }

        #endregion
    }

}
