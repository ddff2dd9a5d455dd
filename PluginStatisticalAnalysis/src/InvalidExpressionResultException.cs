/*
 * Exception for an invalid expression result, with a fixed message taken from the plugin
 * resources.
 */
using PluginStatisticalAnalysis.Properties;

namespace PluginStatisticalAnalysis
{
    //Classe da exceção de resultado inválido
    public class InvalidExpressionResultException : StatisticalAnalysisPluginException
    {
        /// <summary>
        /// Takes no arguments, so every instance carries the same resource message.
        /// </summary>
        public InvalidExpressionResultException() : base(Resources.EXCEPTION_InvalidResult)
        {
        }
    }
}
