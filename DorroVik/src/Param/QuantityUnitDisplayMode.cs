namespace DorroVik.Param
{
    /// <summary>What a quantity selector shows for each quantity: its description or its label.</summary>
    public enum QuantityUnitDisplayMode
    {
        None,
        Label,
        Description
    }
}
