/*
 * Contract for an operator that takes any number of ValueBase arguments through params.
 */
namespace PluginStatisticalAnalysis
{
    public interface IMultipleParametersOperator
    {
        ValueBase Evaluate(params ValueBase[] values);

        int ArgumentCount { get; set; }
    }
}
