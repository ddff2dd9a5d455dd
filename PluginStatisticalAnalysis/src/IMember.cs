/*
 * Contract for anything that carries a readable and writable string label.
 */
namespace PluginStatisticalAnalysis
{
    public interface IMember
    {
        string Label { get; set; }
    }
}
