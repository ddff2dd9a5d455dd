namespace DorroVik.Helpers
{
    /// <summary>
    /// Índice do canal de medição (fase A, B ou C), na ordem das colunas de cada grandeza.
    /// </summary>
    public enum ChannelIndex
    {
        A,
        B,
        C
    }
}
