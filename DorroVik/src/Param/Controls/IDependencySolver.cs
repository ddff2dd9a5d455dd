namespace DorroVik.Param.Controls
{
    /// <summary>
    /// Finds the field that a rule names, so that the rule can read that field's value
    /// (Parametrizacao implements it over its ControlList).
    /// </summary>
    public interface IDependencySolver
    {
        IBindableField RetrieveField(string fieldName);
    }
}
