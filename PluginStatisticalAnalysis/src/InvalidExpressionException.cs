using System.Collections.Generic;

using Fluent;

using PluginStatisticalAnalysis.Properties;

namespace PluginStatisticalAnalysis
{
    //classe que extende as Exceptions do plugin, utilizando a classe base "StatisticalAnalysisPluginException" para a expressão inválida
    public class InvalidExpressionException : StatisticalAnalysisPluginException
    {
        //contrutor
        public InvalidExpressionException(OperatorType opType, ParameterExpressionType expected, Multiplicity mult) : base(CreateInvalidExpressionMsg(opType, expected, mult))
        {
        }

        //método para criar a mensagem de exceção nos padrões dos dizeres da classe de exceção (expected)
        private static string CreateInvalidExpressionMsg(OperatorType opType, ParameterExpressionType expected, Multiplicity mult)
        {
            //obtém a expressão que gerou o erro
            string expression = "undef";
            //para tudo da PluginTab
            foreach (RibbonGroupBox group in PluginStatisticalAnalysisMain.tab.Groups)
            {
                //para tudo nos objetos da PluginTab
                foreach (var item in group.Items)
                {
                    //procura em item os botões
                    if (item == null || !(item is Button button))
                        continue;
                    //filtra pelo tag e pelo tipo da operação
                    if (button.Tag == null || (OperatorType) button.Tag != opType)
                        continue;
                    //joga a expressão na variável para exibição da Exception
                    expression = button.Header as string;
                    // The break only leaves the inner loop, so a later group holding a button with
                    // the same tag overwrites the header; if none matches, the message keeps
                    // "undef".
                    break;
                }
            }
            // The resource format must accept three arguments: the operation header, the expected
            // types and the multiplicity.
            return string.Format(Resources.EXCEPTION_InvalidExpression, expression, GetString(expected), GetString(mult));
        }
        //obtém a string de multiplicidade para exibição
        private static string GetString(Multiplicity mult)
        {
            // Any multiplicity outside these three cases is shown as "Undefined".
            switch (mult)
            {
                case Multiplicity.One:
                    return "1";
                case Multiplicity.OneOrMore:
                    return "1+";
                case Multiplicity.Two:
                    return "2";
            }
            return "Undefined";
        }

        //obtém a string da expressão para presença na exibição da Exception
        private static string GetString(ParameterExpressionType expected)
        {
            // The expected value is a flag set, so every label whose bits are all present is
            // listed, in the fixed order Scalar, Vector, Boolean, then the pairs.
            List<string> strList = new List<string>();
            if ((expected & ParameterExpressionType.Scalar) == ParameterExpressionType.Scalar)
            {
                strList.Add(Resources.LABEL_Scalar);
            }

            if ((expected & ParameterExpressionType.Vector) == ParameterExpressionType.Vector)
            {
                strList.Add(Resources.LABEL_Vector);
            }

            if ((expected & ParameterExpressionType.Boolean) == ParameterExpressionType.Boolean)
            {
                strList.Add(Resources.LABEL_Boolean);
            }

            // A combined flag that contains the bits of single flags also adds their labels, since
            // each check only tests that all of its bits are set.
            if ((expected & ParameterExpressionType.ScalarScalar) == ParameterExpressionType.ScalarScalar)
            {
                strList.Add(Resources.LABEL_ScalarScalar);
            }

            if ((expected & ParameterExpressionType.VectorScalar) == ParameterExpressionType.VectorScalar)
            {
                strList.Add(Resources.LABEL_VectorScalar);
            }

            if ((expected & ParameterExpressionType.ScalarVector) == ParameterExpressionType.ScalarVector)
            {
                strList.Add(Resources.LABEL_ScalarVector);
            }

            if ((expected & ParameterExpressionType.VectorVector) == ParameterExpressionType.VectorVector)
            {
                strList.Add(Resources.LABEL_VectorVector);
            }

            // If no flag matches, the result is an empty string.
            return string.Join(", ", strList);
        }
    }
}
