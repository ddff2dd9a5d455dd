namespace PluginStatisticalAnalysis
{
    /// <summary>
    /// Marks the symbols that structure an expression (parentheses, separator, empty) and are not
    /// evaluated themselves.
    /// </summary>
    public interface ISymbol
    {
    }
}
