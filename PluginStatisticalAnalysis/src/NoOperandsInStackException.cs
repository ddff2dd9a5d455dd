using PluginStatisticalAnalysis.Properties;

namespace PluginStatisticalAnalysis
{
    //Classe de exceção quando não há operandos suficientes
    public class NoOperandsInStackException : StatisticalAnalysisPluginException
    {
        /// <summary>
        /// Message comes from resources; the operator that failed is not named.
        /// </summary>
        public NoOperandsInStackException() : base(Resources.EXCEPTION_NoOperands)
        {
        }
    }
}
