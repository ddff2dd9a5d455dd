using System;

namespace PluginStatisticalAnalysis
{
    //classe padrão a ser tratada como exceção do software, especificamente na criação de fórmulas
    public class StatisticalAnalysisPluginException : Exception
    {
        //Construtor, que usa a classe Exception() do System
        public StatisticalAnalysisPluginException(string msg) : base(msg)
        {
        }
    }
}
