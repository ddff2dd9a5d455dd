/*
 * Takes the maximum of float vectors. A single vector reduces to a scalar holding its largest
 * element, while several vectors of equal length produce a vector of the largest value at each
 * position. Unequal lengths, non-float inputs or an empty argument list raise
 * InvalidExpressionException.
 */
using PluginStatisticalAnalysis.Properties;
using System.Linq;

namespace PluginStatisticalAnalysis
{
    public class MaximumOperator : OperatorBase, IMultipleParametersOperator
    {
        #region IMultipleParametersOperator Members

        public ValueBase Evaluate(params ValueBase[] values)
        {
            if (values.Count() == 1 && values.First() is Vector<float>)
            {
                // If this single vector is empty, Max throws InvalidOperationException rather than
                // InvalidExpressionException.
                return new Scalar((values.First() as Vector<float>).Values.Max());
            }
            else if(values.All(x=>x is Vector<float>) && values.Select(x => (x as Vector<float>).Values.Count()).Distinct().Count() == 1)
            {
                // The length check above ensures every input has as many elements as this first
                // one, so indexing over its range stays in bounds.
                var f = values.First() as Vector<float>;

                // For {1, 7} and {4, 2}, position 0 gives max(1, 4) = 4 and position 1 gives
                // max(7, 2) = 7, so the result is {4, 7}.
                return new Vector<float>("todo", Enumerable.Range(0, f.Values.Count()).Select(x => values.Select(y => (y as Vector<float>).Values.ElementAt(x)).Max()));
            }

            throw new InvalidExpressionException(Type, ParameterExpressionType.Vector | ParameterExpressionType.VectorVector, Multiplicity.OneOrMore);
        }

        #endregion

        #region Public Members

        public override string Label { get; set; }

        public override OperatorType Type
        {
            get
            {
                return OperatorType.Maximum;
            }
        }

        public override GroupType Group
        {
            get { return GroupType.Statistic; }
        }

        public int ArgumentCount { get; set; }

        protected override string GetLabelInternal()
        {
            return Resources.LABEL_Maximum;
        }

        #endregion Members
    }
}
