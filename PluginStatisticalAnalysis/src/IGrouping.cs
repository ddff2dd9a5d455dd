/*
 * Lets an item report which GroupType category it belongs to.
 */
namespace PluginStatisticalAnalysis
{
    public interface IGrouping
    {
        GroupType Group { get; }
    }
}
