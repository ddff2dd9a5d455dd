/*
 * Contract for an operator that combines two ValueBase operands into one result.
 */
namespace PluginStatisticalAnalysis
{
    public interface IBinaryOperator
    {
        ValueBase Evaluate(ValueBase v1, ValueBase v2);
    }
}
