/*
 * Multiplies two scalars, or scales every element of a float vector by a scalar on either side,
 * and returns a new value. Two vectors, or any other pairing, throw InvalidExpressionException.
 */
using System.Linq;

namespace PluginStatisticalAnalysis {
    public class MultiplyOperator : OperatorBase, IBinaryOperator {
        /// <summary>
        /// Implements <see cref="IOperator"/>
        /// </summary>
        public override string Label { get; set; }

        public override OperatorType Type { get => OperatorType.Times; }

        public override GroupType Group { get => GroupType.Arithmetic; }

        protected override string GetLabelInternal() {
            return "x";
        }

        /// <exception cref="InvalidExpressionException"></exception>
        public ValueBase Evaluate(ValueBase v1, ValueBase v2) {
            if (v1 is Scalar && v2 is Scalar) {
                return new Scalar((v1 as Scalar).Value * (v2 as Scalar).Value);
            }
            else if (v1 is Scalar && v2 is Vector<float>) {
                return new Vector<float>("todo",
                        (v2 as Vector<float>).Values.Select(x => {
                            // Multiplication commutes, so this branch and the next give the same
                            // values, for example 3 × {1, 2} = {3, 6}.
                            return x * (v1 as Scalar).Value;
                        }));
            }
            else if (v2 is Scalar && v1 is Vector<float>) {
                return new Vector<float>("todo",
                        (v1 as Vector<float>).Values.Select(x => {
                            return x * (v2 as Scalar).Value;
                        }));
            }

            // The flags name the scalar-scalar, scalar-vector and vector-scalar pairings that the
            // branches above accept. A vector-vector pair also ends here.
            throw new InvalidExpressionException(Type,
                    ParameterExpressionType.ScalarScalar |
                    ParameterExpressionType.ScalarVector |
                    ParameterExpressionType.VectorScalar, Multiplicity.Two);
        }
    }
}
