using PluginStatisticalAnalysis.Properties;

namespace PluginStatisticalAnalysis
{
    //Classe de exceção quando há operande demais
    public class TooManyOperandsInStackException : StatisticalAnalysisPluginException
    {
        /// <summary>
        /// Message comes from resources; the operand count is not included.
        /// </summary>
        public TooManyOperandsInStackException() : base(Resources.EXCEPTION_TooManyOperands)
        {
        }
    }
}
