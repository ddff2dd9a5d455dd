/*
 * Contract for a one-operand operator that also exposes an AcceptExpression flag.
 */
namespace PluginStatisticalAnalysis
{
    public interface IUnaryOperator
    {
        bool AcceptExpression { get; }
        ValueBase Evaluate(ValueBase v1);
    }
}
