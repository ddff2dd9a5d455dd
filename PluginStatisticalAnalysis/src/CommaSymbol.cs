/*
 * Comma operator entry in the Semicolon group, whose internal label is a semicolon; it has no
 * Evaluate method.
 */
namespace PluginStatisticalAnalysis {
    public class CommaSymbol : OperatorBase, ISymbol {
        public override OperatorType Type { get => OperatorType.Comma; }

        public override string Label { get; set; }

        public override GroupType Group { get => GroupType.Semicolon; }

        protected override string GetLabelInternal() {
            return ";";
        }
    }
}
