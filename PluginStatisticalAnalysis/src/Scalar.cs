namespace PluginStatisticalAnalysis
{
    //classe para armazenar os escalares
    public class Scalar : ValueBase
    {
        //construtor
        public Scalar(string label, float p)
        {
            this.Label = label;
            // The one-argument constructor uses p.ToString() as the label, which follows the
            // current culture, so 1.5 may show as "1,5".
            this.Value = p;
        }
        //construtor simplificado usado em adição de escalares
        public Scalar(float p) : this(p.ToString(), p)
        {
        }

        //Valor do escalar
        public float Value { get; private set; }
        /// <summary>
        /// Any type other than float, such as bool, reports Boolean.
        /// </summary>
        public override string Label { get; set; }

        // obtém o tipo. usado no ValueBase
        public override ExpressionType Type => ExpressionType.Scalar;

        //Usado para retorno de variável no parser
        public override string ToString() => Label;
    }
}
