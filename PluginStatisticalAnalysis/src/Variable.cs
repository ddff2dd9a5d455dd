namespace PluginStatisticalAnalysis
{
    //Classe que classifica a variável dentro do Graidview de Variáveis
    public class Variable : IMember, IGrouping
    {
        //o nome da variável
        public string Label { get; set; }


        /*   obtém o valor armazenado dentro da variável */
        public ValueBase Value { get; set; }

        //identifica a variável como sendo do grupo constante
        public GroupType Group => GroupType.Constant;

        /// <summary>
        /// Value is stored as given; nothing here checks it against null.
        /// </summary>
        public Variable(string label, ValueBase value)
        {
            this.Label = label;
            this.Value = value;
        }
    }
}
