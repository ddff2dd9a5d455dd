using PluginStatisticalAnalysis.Properties;
using System.Linq;

namespace PluginStatisticalAnalysis
{
    public class AverageOperator : OperatorBase, IMultipleParametersOperator
    {
        #region IMultipleParametersOperator Members

        public ValueBase Evaluate(params ValueBase[] values)
        {
            // One vector reduces to its mean as a scalar; several vectors of one length give the
            // mean of each position, like Maximum and Minimum.
            if (values.Count() == 1 && values.First() is Vector<float>)
            {
                return new Scalar((values.First() as Vector<float>).Values.Average());
            }
            else if (values.All(x => x is Vector<float>) && values.Select(x => (x as Vector<float>).Values.Count()).Distinct().Count() == 1)
            {
                var f = values.First() as Vector<float>;

                return new Vector<float>("todo", Enumerable.Range(0, f.Values.Count()).Select(x => values.Select(y => (y as Vector<float>).Values[x]).Average()));
            }

            throw new InvalidExpressionException(Type, ParameterExpressionType.Vector | ParameterExpressionType.VectorVector, Multiplicity.OneOrMore);
        }

        #endregion

        #region Public Members

        public override string Label { get; set; }

        public override OperatorType Type
        {
            get { return OperatorType.Average; }
        }

        public override GroupType Group
        {
            get { return GroupType.Statistic; }
        }

        public int ArgumentCount { get; set; }

        protected override string GetLabelInternal()
        {
            return Resources.LABEL_Average;
        }

        #endregion
    }
}
