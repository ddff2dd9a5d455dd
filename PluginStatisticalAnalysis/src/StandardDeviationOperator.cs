/*
 * Computes the population standard deviation of a float vector as a scalar. It divides the summed
 * squared deviations from the mean by the element count rather than the count minus one. Other
 * inputs raise InvalidExpressionException.
 */
using PluginStatisticalAnalysis.Properties;
using System;
using System.Linq;

namespace PluginStatisticalAnalysis
{
    public class StandardDeviationOperator : OperatorBase, IUnaryOperator
    {
        #region IUnaryOperator Members

        public ValueBase Evaluate(ValueBase v1)
        {
            if (v1 is Vector<float>)
            {
                // On an empty vector, Average throws InvalidOperationException, so the division by
                // a zero count below is never reached.
                var avg = (v1 as Vector<float>).Values.Average();

                // For {2, 4, 4, 4, 5, 5, 7, 9} the mean is 5, the squared deviations sum to 32,
                // and sqrt(32 / 8) = 2.
                return new Scalar((float)Math.Sqrt((v1 as Vector<float>).Values.Sum(d => Math.Pow(d - avg, 2)) / (v1 as Vector<float>).Values.Count()));
            }

            throw new InvalidExpressionException(Type, ParameterExpressionType.Vector, Multiplicity.One);
        }

        #endregion

        #region Public Members

        public override string Label { get; set; }

        public override OperatorType Type
        {
            get { return OperatorType.StdDeviation; }
        }

        public override GroupType Group
        {
            get { return GroupType.Count; }
        }

        protected override string GetLabelInternal()
        {
            return Resources.LABEL_StandardDeviationOp;
        }

        public bool AcceptExpression
        {
            get { return false; }
        }

        #endregion
    }
}
