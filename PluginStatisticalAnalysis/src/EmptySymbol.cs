/*
 * Operator entry of type Empty in the Empty group, whose internal label is a single space; it has
 * no Evaluate method.
 */
namespace PluginStatisticalAnalysis {
    public class EmptySymbol : OperatorBase, ISymbol {
        public override OperatorType Type { get => OperatorType.Empty; }

        public override string Label { get; set; }

        public override GroupType Group { get => GroupType.Empty; }

        protected override string GetLabelInternal() {
            return " ";
        }
    }
}
