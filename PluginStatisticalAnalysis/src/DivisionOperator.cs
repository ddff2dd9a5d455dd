/*
 * Divides a scalar by a scalar, or each element of a float vector by a scalar, and returns a new
 * value. Any other pairing, including a scalar divided by a vector, throws
 * InvalidExpressionException.
 */
using System.Linq;

namespace PluginStatisticalAnalysis {
    public class DivisionOperator : OperatorBase, IBinaryOperator {
        /// <summary>
        /// Implements <see cref="IOperator"/>
        /// </summary>
        public override string Label { get; set; }

        public override OperatorType Type { get => OperatorType.Divide; }

        public override GroupType Group { get => GroupType.Arithmetic; }

        protected override string GetLabelInternal() {
            return "/";
        }

        /// <exception cref="InvalidExpressionException"></exception>
        public ValueBase Evaluate(ValueBase v1, ValueBase v2) {
            if (v1 is Scalar && v2 is Scalar) {
                return new Scalar((v1 as Scalar).Value / (v2 as Scalar).Value);
            }
            else if (v2 is Scalar && v1 is Vector<float>) {
                return new Vector<float>("todo",
                        (v1 as Vector<float>).Values.Select(x => {
                            // Float division by a zero scalar gives infinity or NaN for that
                            // element instead of throwing, so {4, 0} / 0 gives {+∞, NaN}.
                            return x / (v2 as Scalar).Value;
                        }));
            }

            throw new InvalidExpressionException(Type,
                    ParameterExpressionType.ScalarScalar |
                    ParameterExpressionType.VectorScalar, Multiplicity.Two);
        }
    }
}
