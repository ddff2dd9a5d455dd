using System;
using System.Xml.Serialization;

namespace QEE761
{
    /// <summary>
    /// Base dos documentos de qualidade de energia (PQV, PQI e PQE) que a exportação grava.
    /// </summary>
    [Serializable]
    public abstract class QEEStandard
    {
    }

    /// <summary>
    /// Tipo da medição declarada nos parâmetros do documento
    /// </summary>
    [Serializable]
    public enum TipoDeMedicao
    {
        Permanente,
        Amostral
    }

    /// <summary>
    /// Validade de um registro; os valores são os de DorroVik.Data.ValidRecord.
    /// </summary>
    [Serializable]
    public enum IsValidRecord
    {
        Valid = 0,
        Invalid = 1,
        InvalidPhaseA = 2,
        InvalidPhaseB = 3,
        InvalidPhaseC = 4
    }

    [Serializable]
    public class ConjuntoDeFasesComNeutro : ConjuntoDeFases
    {
        public decimal Neutro { get; set; }

        [XmlIgnore()]
        public bool NeutroSpecified { get; set; }
    }
}
