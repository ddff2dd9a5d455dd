using System;
using System.Xml.Serialization;

namespace QEE761
{
    /// <summary>
    /// Documento de tensões (PQV): os parâmetros e um registro por intervalo
    /// </summary>
    [Serializable]
    [XmlRoot(Namespace = "", IsNullable = true)]
    public class PQV : QEEStandard
    {
        public PQV()
        {
            Versao = "0.2";
        }

        public Parametros Parametros { get; set; }

        public PQVRegistro[] Registros { get; set; }

        [XmlAttribute()]
        public string Versao { get; set; }
    }

    /// <summary>
    /// Registro de um intervalo do documento de tensões
    /// </summary>
    [Serializable]
    [XmlType("Registro")]
    public class PQVRegistro
    {
        public DateTime Intervalo { get; set; }

        [XmlIgnore()]
        public bool IntervaloSpecified { get; set; }

        public IsValidRecord? RegistroValido { get; set; }

        [XmlIgnore()]
        public bool RegistroValidoSpecified { get; set; }

        public ConjuntoDeFasesComNeutro TensaoMinima { get; set; }

        public ConjuntoDeFasesComNeutro TensaoMedia { get; set; }

        public ConjuntoDeFasesComNeutro TensaoMaxima { get; set; }

        public Frequencia Frequencia { get; set; }

        public DistorcaoHarmonicaTotal DistorcaoHarmonicaTotal { get; set; }

        public DistorcaoHarmonicaIndividual DistorcaoHarmonicaIndividual { get; set; }

        public DesequilibrioDeTensao DesequilibrioDeTensao { get; set; }

        public FlutuacaoDeTensao FlutuacaoDeTensao { get; set; }

        public QuantidadeDeEventos QuantidadeDeEventos { get; set; }
    }

    [Serializable]
    public class Frequencia
    {
        public decimal Minima { get; set; }

        [XmlIgnore()]
        public bool MinimaSpecified { get; set; }

        public decimal Maxima { get; set; }

        [XmlIgnore()]
        public bool MaximaSpecified { get; set; }
    }

    /// <summary>
    /// Desequilíbrio de tensão (sequência negativa)
    /// </summary>
    [Serializable]
    public class DesequilibrioDeTensao
    {
        public decimal SequenciaNegativa { get; set; }

        [XmlIgnore()]
        public bool SequenciaNegativaSpecified { get; set; }
    }

    /// <summary>
    /// Flutuação de tensão: severidade de curta (Pst) e longa (Plt) duração
    /// </summary>
    [Serializable]
    public class FlutuacaoDeTensao
    {
        public ConjuntoDeFases CurtaDuracao { get; set; }

        public ConjuntoDeFases LongaDuracao { get; set; }
    }

    /// <summary>
    /// Quantidade de variações de tensão de curta duração no intervalo, por duração
    /// </summary>
    [Serializable]
    public class QuantidadeDeEventos
    {
        [XmlElement(DataType = "nonNegativeInteger")]
        public string VariacoesDeTensaoMomentaneas { get; set; }

        [XmlElement(DataType = "nonNegativeInteger")]
        public string VariacoesDeTensaoTemporarias { get; set; }

        [XmlElement(DataType = "nonNegativeInteger")]
        public string VariacoesDeTensaoDeLongaDuracao { get; set; }
    }
}
