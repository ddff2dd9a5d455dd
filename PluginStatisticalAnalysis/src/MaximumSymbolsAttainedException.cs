using PluginStatisticalAnalysis.Properties;

namespace PluginStatisticalAnalysis
{
    //Classe de exceção quando atingir o número máximo de símbolos
    public class MaximumSymbolsAttainedException : StatisticalAnalysisPluginException
    {
        /// <summary>
        /// Carries only the fixed resource message; the symbol limit is not part of it.
        /// </summary>
        public MaximumSymbolsAttainedException() : base(Resources.EXCEPTION_MaximumSymbolsAttained)
        {
        }
    }
}
