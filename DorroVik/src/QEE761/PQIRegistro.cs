using System;
using System.Xml.Serialization;

namespace QEE761
{
    /// <summary>
    /// Registro de um intervalo do documento de correntes e potências (PQI)
    /// </summary>
    [Serializable]
    [XmlType("Registro")]
    public class PQIRegistro
    {
        public DateTime Intervalo { get; set; }

        [XmlIgnore()]
        public bool IntervaloSpecified { get; set; }

        public IsValidRecord? RegistroValido { get; set; }

        [XmlIgnore()]
        public bool RegistroValidoSpecified { get; set; }

        public ConjuntoDeFasesComNeutro CorrenteMinima { get; set; }

        public ConjuntoDeFasesComNeutro CorrenteMedia { get; set; }

        public ConjuntoDeFasesComNeutro CorrenteMaxima { get; set; }

        public ConjuntoDeFasesComTotalizador FatorDePotencia { get; set; }

        public ConjuntoDeFasesComTotalizador PotenciaAtiva { get; set; }

        public ConjuntoDeFasesComTotalizador PotenciaReativa { get; set; }

        public ConjuntoDeFasesComTotalizador PotenciaAparente { get; set; }

        public DistorcaoHarmonicaTotal DistorcaoHarmonicaTotal { get; set; }

        public DistorcaoHarmonicaIndividual DistorcaoHarmonicaIndividual { get; set; }

        public DesequilibrioDeCorrente DesequilibrioDeCorrente { get; set; }
    }

    /// <summary>
    /// Desequilíbrio de corrente (sequência negativa)
    /// </summary>
    [Serializable]
    public class DesequilibrioDeCorrente
    {
        public decimal SequenciaNegativa { get; set; }

        [XmlIgnore()]
        public bool SequenciaNegativaSpecified { get; set; }
    }
}
