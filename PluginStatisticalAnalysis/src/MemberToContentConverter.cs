using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

using PluginStatisticalAnalysis.Properties;
using ImageResourceConverter = DorroVik.Utils.ImageResourceConverter;

namespace PluginStatisticalAnalysis
{
    //classe que converte a variável para o formato agradável na
    //DataGrid de exibição de variáveis
    public class MemberToContentConverter : IValueConverter
    {
        //usado para conversão de valores(IValueConverter)
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // obtém o membro passado pelo binding no datagrid
            IMember member = (IMember)value;
            //caso o valor passado for uma variável de valor vetorial, escalar, booleano...
            if (member is ValueBase)
            {
                //obtém o tipo do valor
                ExpressionType type = ((ValueBase)member).Type;

                //Caso for vetorial a variável aparace em negrito. Caso for Escalar, aparece em regular
                return new TextBlock
                {
                    Text = member.Label,
                    FontWeight = type == ExpressionType.Scalar ? FontWeights.Normal : FontWeights.Bold
                };
            }
            else if (member is EmptySymbol)
            {
                // An empty symbol is drawn as a 16x16 icon instead of text.
                return new Image
                {
                    Source = ImageResourceConverter.FromBitmapToImgSource(Resources.emptysymbol),
                    Height = 16, Width = 16
                };
            }
            else
                return new TextBlock {Text = member.Label};
        }

        /// <summary>
        /// The grid binding is one-way; converting back is not supported.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
