/*
 * Arity choices: exactly one, exactly two, or one or more.
 */
namespace PluginStatisticalAnalysis
{
    public enum Multiplicity
    {
        One,
        Two,
        OneOrMore
    }
}
