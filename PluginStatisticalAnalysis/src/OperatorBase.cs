namespace PluginStatisticalAnalysis
{
    /// <summary>
    /// Base of every operator and symbol of an expression: its Label starts as the text that
    /// GetLabelInternal gives, and its Group tells the editor which symbols may follow it.
    /// </summary>
    public abstract class OperatorBase : IMember, IGrouping
    {
        protected OperatorBase()
        {
            Label = GetLabelInternal();
        }

        public abstract string Label { get; set; }

        public abstract OperatorType Type { get; }

        public abstract GroupType Group { get; }

        protected abstract string GetLabelInternal();
    }
}
