namespace PluginStatisticalAnalysis
{
    //classe abstrata do elemento base que é usado como membro de expressões.
    public abstract class ValueBase : IMember, IGrouping
    {
        //obtém o tipo da expressão
        public abstract ExpressionType Type { get; }

        //Obtém o Label do membro
        public abstract string Label { get; set; }

        //Obtém o Grouptype. Essa propriedade
        //pertence a interface IGrouping
        public GroupType Group => GroupType.Constant;
    }
}
