namespace DorroVik.Log.Sockets
{
    /// <summary>
    /// What the logger's reading-type register (u16TipoLeitura) selects for the reading block:
    /// the records of the open area (15, as OpenArea writes), the observation's headers (0xf0),
    /// closing the area (255, as CloseArea writes), the bit-mask headers of all observations, and
    /// the product and area headers and their values.
    /// </summary>
    public enum M500ReadingType
    {
        Data = 15,
        Headers = 0xf0,
        Headers_bitmask = 0xf1,
        LMM_LEITURA_PROD_HEADER = 0xf2,
        LMM_LEITURA_PROD_DADOS = 0xf3,
        LMM_LEITURA_AREA_HEADER = 0xf4,
        LMM_LEITURA_AREA_DADOS = 0xf5,
        Close = 255
    }
}
