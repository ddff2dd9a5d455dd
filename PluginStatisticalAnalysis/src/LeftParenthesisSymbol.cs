/*
 * Operator entry of type LeftParenthesis in the LeftBracket group, whose internal label is an
 * opening parenthesis; it has no Evaluate method.
 */
namespace PluginStatisticalAnalysis {
    public class LeftParenthesisSymbol : OperatorBase, ISymbol {
        public override OperatorType Type { get => OperatorType.LeftParenthesis; }

        public override string Label { get; set; }

        public override GroupType Group { get => GroupType.LeftBracket; }

        protected override string GetLabelInternal() {
            return "(";
        }
    }
}
