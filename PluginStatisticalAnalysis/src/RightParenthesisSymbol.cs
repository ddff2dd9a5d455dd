namespace PluginStatisticalAnalysis {
    /// <summary>
    /// Closes a group opened by LeftParenthesisSymbol and is grouped as a right bracket.
    /// </summary>
    public class RightParenthesisSymbol : OperatorBase, ISymbol {
        public override OperatorType Type { get => OperatorType.RightParenthesis; }

        public override string Label { get; set; }

        public override GroupType Group { get => GroupType.RightBracket; }

        protected override string GetLabelInternal() {
            return ")";
        }
    }
}
