using System.Collections.Generic;
using System.Linq;

namespace PluginStatisticalAnalysis
{
    // Classe utilizada para os resultados vetoriais
    public class Vector<T> : ValueBase
    {
        //Array de valores do vetor
        public T[] Values { get; private set; }

        //Contrutor da classe utilizado
        public Vector(string vectorName, IEnumerable<T> values)
        {
            this.Label = vectorName;
            // ToArray copies the sequence once, so later changes to the source do not reach
            // Values; a null sequence throws here.
            Values = values.ToArray();
        }
        //Label do vetor
        public override string Label { get; set; }

        //Obtém o tipo da expressão. Se o tipo usado pelo vetor for float, é retornado "Vector"
        public override ExpressionType Type => typeof(T) == typeof(float) ? ExpressionType.Vector : ExpressionType.Boolean;

        public override string ToString()
        {
            // First throws on an empty vector, so ToString needs at least one element.
            return $"{{ {Values.First()} ...";
        }

    }
}
