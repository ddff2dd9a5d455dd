/*
 * Categories a token can fall into, reported through IGrouping's Group property.
 */
namespace PluginStatisticalAnalysis
{
    public enum GroupType
    {
        Empty,
        Arithmetic,
        LeftBracket,
        RightBracket,
        Semicolon,
        Logic,
        Statistic,
        Count,
        Constant
    }
}
