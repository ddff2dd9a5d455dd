namespace DorroVik
{
    /// <summary>The three documents of a power-quality XML export (the UFU XML): PQV, PQI and PQE.</summary>
    public enum XMLFileType
    {
        PQV,
        PQI,
        PQE
    }
}
