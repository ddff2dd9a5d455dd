namespace PnPAL.Register
{
    /// <summary>
    /// Handler of the commit operation.
    /// </summary>
    /// <param name="reg">The register that was committed.</param>
    /// <returns>True if the commit was successful</returns>
    public delegate bool CommitHandler(RegisterBase reg);

    /// <summary>
    /// Handler of the fetch operation (Hardware/cifs).
    /// </summary>
    /// <param name="reg">The registers that were fetched.</param>
    /// <returns>True if the fetch was successful</returns>
    public delegate bool FetchHandler(System.Collections.Generic.IEnumerable<RegisterBase> reg);
}
