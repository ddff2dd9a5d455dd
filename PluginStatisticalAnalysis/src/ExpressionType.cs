/*
 * Three kinds a value or expression can be: vector, scalar or boolean.
 */
namespace PluginStatisticalAnalysis
{
    public enum ExpressionType
    {
        Vector,
        Scalar,
        Boolean
    }
}
