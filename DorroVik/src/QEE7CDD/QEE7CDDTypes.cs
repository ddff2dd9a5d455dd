using System;

namespace QEE7CDD
{
    /// <summary>
    /// Tipo do evento: afundamento, elevação ou interrupção, momentâneo ou temporário
    /// </summary>
    [Serializable]
    public enum TipoDoEvento
    {
        AMT,
        ATT,
        EMT,
        ETT,
        IMT,
        ITT
    }

    /// <summary>
    /// Fase ou fases em que o evento ocorreu
    /// </summary>
    [Serializable]
    public enum Fases
    {
        A,
        B,
        C,
        AB,
        BC,
        CA,
        ABC
    }
}
