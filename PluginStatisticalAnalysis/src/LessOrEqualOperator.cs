/*
 * Compares float vectors element by element with <= and returns a bool vector labelled from both
 * operand labels. A scalar on either side is compared against every element. Two scalars, or any
 * other pairing, throw InvalidExpressionException.
 */
using System.Linq;

namespace PluginStatisticalAnalysis {
    public class LessOrEqualOperator : OperatorBase, IBinaryOperator {
        /// <summary>
        /// Implementa a interface <see cref="IOperator"/>
        /// </summary>
        public override string Label { get; set; }

        public override OperatorType Type { get => OperatorType.LessOrEqual; }

        public override GroupType Group { get => GroupType.Logic; }

        protected override string GetLabelInternal() {
            return "<=";
        }

        public ValueBase Evaluate(ValueBase v1, ValueBase v2) {
            if (v1 is Vector<float> && v2 is Vector<float>) {
                // Doubled braces print literal braces, so operands labelled A and B give "{ A <= B
                // }". Zip pairs elements by position and stops at the shorter vector.
                return new Vector<bool>(string.Format("{{ {0} <= {1} }}", v1.Label, v2.Label),
                        (v1 as Vector<float>).Values.Zip((v2 as Vector<float>).Values, (a, b) => {
                            return a <= b;
                        }));
            }
            else if (v1 is Scalar && v2 is Vector<float>) {
                return new Vector<bool>(string.Format("{{ {0} <= {1} }}", v1.Label, v2.Label),
                        (v2 as Vector<float>).Values.Select(a => {
                            // The scalar stays on the left, so 2 <= {1, 3} gives {false, true}.
                            return (v1 as Scalar).Value <= a;
                        }));
            }
            else if (v2 is Scalar && v1 is Vector<float>) {
                return new Vector<bool>(string.Format("{{ {0} <= {1} }}", v1.Label, v2.Label),
                        (v1 as Vector<float>).Values.Select(a => {
                            // Here the vector is on the left, so {1, 3} <= 2 gives {true, false}.
                            return a <= (v2 as Scalar).Value;
                        }));
            }

            throw new InvalidExpressionException(Type, ParameterExpressionType.Vector, Multiplicity.Two);
        }
    }

}
