namespace DorroVik.Param
{
    /// <summary>How a quantity selector groups the quantities it lists.</summary>
    public enum Criterion
    {
        None,
        Unit,
        Phase,
        Demand,
        IO,
        VariavelSimples,
        VariavelSimplesEspecial
    }
}
