using PluginStatisticalAnalysis.Properties;
using System.Linq;

namespace PluginStatisticalAnalysis
{
    public class QuartileOperator : OperatorBase, IMultipleParametersOperator
    {
        #region IMultipleParametersOperator Members

        /// <summary>
        /// Quartile(V; k), k being 1, 2 or 3. The second quartile is the median; the first and
        /// third take the sorted value at (int)(k * 0.25 * (n + 1)) - 1, as VectorWindow shows
        /// them, the first value standing in when that index is below it.
        /// </summary>
        public ValueBase Evaluate(params ValueBase[] values)
        {
            if (values.Count() == 2 && values[0] is Vector<float> && values[1] is Scalar)
            {
                var v = values[0] as Vector<float>;
                float k = (values[1] as Scalar).Value;

                if (k == 2)
                    return new MedianOperator().Evaluate(v);

                if (k == 1 || k == 3)
                {
                    var ordered = v.Values.OrderBy(x => x).ToArray();
                    int index = (int)(k * 0.25 * (ordered.Length + 1)) - 1;

                    return new Scalar(ordered[index < 0 ? 0 : index]);
                }
            }

            throw new InvalidExpressionException(Type, ParameterExpressionType.VectorScalar, Multiplicity.Two);
        }

        #endregion

        #region Public Members

        public override string Label { get; set; }

        public override OperatorType Type
        {
            get { return OperatorType.Quartile; }
        }

        public override GroupType Group
        {
            get { return GroupType.Statistic; }
        }

        public int ArgumentCount { get; set; }

        protected override string GetLabelInternal()
        {
            return Resources.LABEL_Quartile;
        }

        #endregion
    }
}
