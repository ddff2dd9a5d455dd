/*
 * Adds any mix of scalars and float vectors. Two scalars give a scalar, two vectors add element by
 * element, and a scalar is added to every element of a vector on either side. Vector results are
 * labelled "temp".
 */
using System.Linq;

namespace PluginStatisticalAnalysis {
    public class SumOperator : OperatorBase, IBinaryOperator {
        /// <summary>
        /// Implementa a interface <see cref="IOperator"/>
        /// </summary>
        public override string Label { get; set; }

        public override OperatorType Type { get => OperatorType.Plus; }

        public override GroupType Group { get => GroupType.Arithmetic; }

        protected override string GetLabelInternal() {
            return "+";
        }

        /// <exception cref="InvalidExpressionException"></exception>
        public ValueBase Evaluate(ValueBase v1, ValueBase v2) {
            if (v1 is Scalar && v2 is Scalar) {
                return new Scalar((v1 as Scalar).Value + (v2 as Scalar).Value);
            }
            else if (v1 is Vector<float> && v2 is Vector<float>) {
                return new Vector<float>("temp",
                        (v1 as Vector<float>).Values.Zip((v2 as Vector<float>).Values, (a, b) => {
                            return a + b;
                        }));
            }
            else if (v1 is Scalar && v2 is Vector<float>) {
                return new Vector<float>("temp",
                        (v2 as Vector<float>).Values.Select(x => {
                            // Addition commutes, so this branch and the next produce the same
                            // values, for example 1 + {2, 3} = {3, 4}.
                            return x + (v1 as Scalar).Value;
                        }));
            }
            else if (v2 is Scalar && v1 is Vector<float>) {
                return new Vector<float>("temp",
                        (v1 as Vector<float>).Values.Select(x => {
                            return x + (v2 as Scalar).Value;
                        }));
            }

            // This throw is reached only when an operand is neither a Scalar nor a Vector<float>,
            // such as a bool vector from a comparison or null. The flags list all four accepted
            // pairings.
            throw new InvalidExpressionException(Type,
                    ParameterExpressionType.ScalarScalar |
                    ParameterExpressionType.ScalarVector |
                    ParameterExpressionType.VectorScalar |
                    ParameterExpressionType.VectorVector, Multiplicity.Two);
        }
    }
}
