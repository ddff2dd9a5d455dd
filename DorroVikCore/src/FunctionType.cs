namespace DorroVik.Core
{
    /// <summary>
    /// What a hardware input measures.
    /// </summary>
    public enum FunctionType
    {
        Voltage,
        Current,
    }
}
