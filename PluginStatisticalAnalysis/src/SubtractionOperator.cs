/*
 * Subtracts two scalars, two float vectors element by element, or a scalar from each element of a
 * vector, and returns a new value. Vector results are labelled "temp". A scalar minus a vector, or
 * any other pairing, throws InvalidExpressionException.
 */
using System.Linq;

namespace PluginStatisticalAnalysis {
    public class SubtractionOperator : OperatorBase, IBinaryOperator {
        /// <summary>
        /// Implenta a interface <see cref="IOperator"/>
        /// </summary>
        public override string Label { get; set; }

        public override OperatorType Type { get => OperatorType.Minus; }

        public override GroupType Group { get => GroupType.Arithmetic; }

        protected override string GetLabelInternal() {
            return "-";
        }

        /// <exception cref="InvalidExpressionException"></exception>
        public ValueBase Evaluate(ValueBase v1, ValueBase v2) {
            if (v1 is Scalar && v2 is Scalar) {
                return new Scalar((v1 as Scalar).Value - (v2 as Scalar).Value);
            }
            else if (v1 is Vector<float> && v2 is Vector<float>) {
                return new Vector<float>("temp",
                        (v1 as Vector<float>).Values.Zip((v2 as Vector<float>).Values, (a, b) => {
                            return a - b;
                        }));
            }
            else if (v2 is Scalar && v1 is Vector<float>) {
                return new Vector<float>("temp",
                        (v1 as Vector<float>).Values.Select(x => {
                            // Only a scalar on the right is accepted, so {5, 7} - 2 gives {3, 5}.
                            return x - (v2 as Scalar).Value;
                        }));
            }

            // The flags list the three pairings handled above. A scalar-vector pair reaches this
            // throw.
            throw new InvalidExpressionException(Type,
                    ParameterExpressionType.ScalarScalar |
                    ParameterExpressionType.VectorScalar |
                    ParameterExpressionType.VectorVector, Multiplicity.Two);
        }
    }
}
