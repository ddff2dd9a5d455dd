using System;
using System.Xml.Serialization;
using QEE7CDD;

namespace QEE761
{
    /// <summary>
    /// Parametros Gerais para um Registro de QEE
    /// </summary>
    [Serializable]
    [System.CodeDom.Compiler.GeneratedCode("xsd", "4.6.1055.0")]
    [System.Diagnostics.DebuggerStepThrough]
    [System.ComponentModel.DesignerCategory("code")]
    public class Parametros
    {
        private string fabricanteField;

        private string modeloField;

        private string numeroDeSerieDoFabricanteField;

        private string numeroDeSerieDoAgenteField;

        private TipoDeMedicao tipoDeMedicaoField;

        private bool tipoDeMedicaoFieldSpecified;

        private LimitesVTCD limitesVTCDField;

        public string Fabricante
        {
            get
            {
                return this.fabricanteField;
            }
            set
            {
                this.fabricanteField = value;
            }
        }

        public string Modelo
        {
            get
            {
                return this.modeloField;
            }
            set
            {
                this.modeloField = value;
            }
        }

        public string NumeroDeSerieDoFabricante
        {
            get
            {
                return this.numeroDeSerieDoFabricanteField;
            }
            set
            {
                this.numeroDeSerieDoFabricanteField = value;
            }
        }

        public string NumeroDeSerieDoAgente
        {
            get
            {
                return this.numeroDeSerieDoAgenteField;
            }
            set
            {
                this.numeroDeSerieDoAgenteField = value;
            }
        }

        public TipoDeMedicao TipoDeMedicao
        {
            get
            {
                return this.tipoDeMedicaoField;
            }
            set
            {
                this.tipoDeMedicaoField = value;
            }
        }

        [XmlIgnore()]
        public bool TipoDeMedicaoSpecified
        {
            get
            {
                return this.tipoDeMedicaoFieldSpecified;
            }
            set
            {
                this.tipoDeMedicaoFieldSpecified = value;
            }
        }

        public LimitesVTCD LimitesVTCD
        {
            get
            {
                return this.limitesVTCDField;
            }
            set
            {
                this.limitesVTCDField = value;
            }
        }
    }

    /// <summary>
    /// Distorções Harmônicas de Tensão - Componentes Harmônicas
    /// </summary>
    [Serializable]
    [System.CodeDom.Compiler.GeneratedCode("xsd", "4.6.1055.0")]
    [System.Diagnostics.DebuggerStepThrough]
    [System.ComponentModel.DesignerCategory("code")]
    public class ComponentesHarmonicas
    {
        private decimal componenteHarmonica2Field;

        private bool componenteHarmonica2FieldSpecified;

        private decimal componenteHarmonica3Field;

        private bool componenteHarmonica3FieldSpecified;

        private decimal componenteHarmonica4Field;

        private bool componenteHarmonica4FieldSpecified;

        private decimal componenteHarmonica5Field;

        private bool componenteHarmonica5FieldSpecified;

        private decimal componenteHarmonica6Field;

        private bool componenteHarmonica6FieldSpecified;

        private decimal componenteHarmonica7Field;

        private bool componenteHarmonica7FieldSpecified;

        private decimal componenteHarmonica8Field;

        private bool componenteHarmonica8FieldSpecified;

        private decimal componenteHarmonica9Field;

        private bool componenteHarmonica9FieldSpecified;

        private decimal componenteHarmonica10Field;

        private bool componenteHarmonica10FieldSpecified;

        private decimal componenteHarmonica11Field;

        private bool componenteHarmonica11FieldSpecified;

        private decimal componenteHarmonica12Field;

        private bool componenteHarmonica12FieldSpecified;

        private decimal componenteHarmonica13Field;

        private bool componenteHarmonica13FieldSpecified;

        private decimal componenteHarmonica14Field;

        private bool componenteHarmonica14FieldSpecified;

        private decimal componenteHarmonica15Field;

        private bool componenteHarmonica15FieldSpecified;

        private decimal componenteHarmonica16Field;

        private bool componenteHarmonica16FieldSpecified;

        private decimal componenteHarmonica17Field;

        private bool componenteHarmonica17FieldSpecified;

        private decimal componenteHarmonica18Field;

        private bool componenteHarmonica18FieldSpecified;

        private decimal componenteHarmonica19Field;

        private bool componenteHarmonica19FieldSpecified;

        private decimal componenteHarmonica20Field;

        private bool componenteHarmonica20FieldSpecified;

        private decimal componenteHarmonica21Field;

        private bool componenteHarmonica21FieldSpecified;

        private decimal componenteHarmonica22Field;

        private bool componenteHarmonica22FieldSpecified;

        private decimal componenteHarmonica23Field;

        private bool componenteHarmonica23FieldSpecified;

        private decimal componenteHarmonica24Field;

        private bool componenteHarmonica24FieldSpecified;

        private decimal componenteHarmonica25Field;

        private bool componenteHarmonica25FieldSpecified;

        private decimal componenteHarmonica26Field;

        private bool componenteHarmonica26FieldSpecified;

        private decimal componenteHarmonica27Field;

        private bool componenteHarmonica27FieldSpecified;

        private decimal componenteHarmonica28Field;

        private bool componenteHarmonica28FieldSpecified;

        private decimal componenteHarmonica29Field;

        private bool componenteHarmonica29FieldSpecified;

        private decimal componenteHarmonica30Field;

        private bool componenteHarmonica30FieldSpecified;

        private decimal componenteHarmonica31Field;

        private bool componenteHarmonica31FieldSpecified;

        private decimal componenteHarmonica32Field;

        private bool componenteHarmonica32FieldSpecified;

        private decimal componenteHarmonica33Field;

        private bool componenteHarmonica33FieldSpecified;

        private decimal componenteHarmonica34Field;

        private bool componenteHarmonica34FieldSpecified;

        private decimal componenteHarmonica35Field;

        private bool componenteHarmonica35FieldSpecified;

        private decimal componenteHarmonica36Field;

        private bool componenteHarmonica36FieldSpecified;

        private decimal componenteHarmonica37Field;

        private bool componenteHarmonica37FieldSpecified;

        private decimal componenteHarmonica38Field;

        private bool componenteHarmonica38FieldSpecified;

        private decimal componenteHarmonica39Field;

        private bool componenteHarmonica39FieldSpecified;

        private decimal componenteHarmonica40Field;

        private bool componenteHarmonica40FieldSpecified;

        public decimal ComponenteHarmonica2
        {
            get
            {
                return this.componenteHarmonica2Field;
            }
            set
            {
                this.componenteHarmonica2Field = value;
            }
        }

        [XmlIgnore()]
        public bool ComponenteHarmonica2Specified
        {
            get
            {
                return this.componenteHarmonica2FieldSpecified;
            }
            set
            {
                this.componenteHarmonica2FieldSpecified = value;
            }
        }

        public decimal ComponenteHarmonica3
        {
            get
            {
                return this.componenteHarmonica3Field;
            }
            set
            {
                this.componenteHarmonica3Field = value;
            }
        }

        [XmlIgnore()]
        public bool ComponenteHarmonica3Specified
        {
            get
            {
                return this.componenteHarmonica3FieldSpecified;
            }
            set
            {
                this.componenteHarmonica3FieldSpecified = value;
            }
        }

        public decimal ComponenteHarmonica4
        {
            get
            {
                return this.componenteHarmonica4Field;
            }
            set
            {
                this.componenteHarmonica4Field = value;
            }
        }

        [XmlIgnore()]
        public bool ComponenteHarmonica4Specified
        {
            get
            {
                return this.componenteHarmonica4FieldSpecified;
            }
            set
            {
                this.componenteHarmonica4FieldSpecified = value;
            }
        }

        public decimal ComponenteHarmonica5
        {
            get
            {
                return this.componenteHarmonica5Field;
            }
            set
            {
                this.componenteHarmonica5Field = value;
            }
        }

        [XmlIgnore()]
        public bool ComponenteHarmonica5Specified
        {
            get
            {
                return this.componenteHarmonica5FieldSpecified;
            }
            set
            {
                this.componenteHarmonica5FieldSpecified = value;
            }
        }

        public decimal ComponenteHarmonica6
        {
            get
            {
                return this.componenteHarmonica6Field;
            }
            set
            {
                this.componenteHarmonica6Field = value;
            }
        }

        [XmlIgnore()]
        public bool ComponenteHarmonica6Specified
        {
            get
            {
                return this.componenteHarmonica6FieldSpecified;
            }
            set
            {
                this.componenteHarmonica6FieldSpecified = value;
            }
        }

        public decimal ComponenteHarmonica7
        {
            get
            {
                return this.componenteHarmonica7Field;
            }
            set
            {
                this.componenteHarmonica7Field = value;
            }
        }

        [XmlIgnore()]
        public bool ComponenteHarmonica7Specified
        {
            get
            {
                return this.componenteHarmonica7FieldSpecified;
            }
            set
            {
                this.componenteHarmonica7FieldSpecified = value;
            }
        }

        public decimal ComponenteHarmonica8
        {
            get
            {
                return this.componenteHarmonica8Field;
            }
            set
            {
                this.componenteHarmonica8Field = value;
            }
        }

        [XmlIgnore()]
        public bool ComponenteHarmonica8Specified
        {
            get
            {
                return this.componenteHarmonica8FieldSpecified;
            }
            set
            {
                this.componenteHarmonica8FieldSpecified = value;
            }
        }

        public decimal ComponenteHarmonica9
        {
            get
            {
                return this.componenteHarmonica9Field;
            }
            set
            {
                this.componenteHarmonica9Field = value;
            }
        }

        [XmlIgnore()]
        public bool ComponenteHarmonica9Specified
        {
            get
            {
                return this.componenteHarmonica9FieldSpecified;
            }
            set
            {
                this.componenteHarmonica9FieldSpecified = value;
            }
        }

        public decimal ComponenteHarmonica10
        {
            get
            {
                return this.componenteHarmonica10Field;
            }
            set
            {
                this.componenteHarmonica10Field = value;
            }
        }

        [XmlIgnore()]
        public bool ComponenteHarmonica10Specified
        {
            get
            {
                return this.componenteHarmonica10FieldSpecified;
            }
            set
            {
                this.componenteHarmonica10FieldSpecified = value;
            }
        }

        public decimal ComponenteHarmonica11
        {
            get
            {
                return this.componenteHarmonica11Field;
            }
            set
            {
                this.componenteHarmonica11Field = value;
            }
        }

        [XmlIgnore()]
        public bool ComponenteHarmonica11Specified
        {
            get
            {
                return this.componenteHarmonica11FieldSpecified;
            }
            set
            {
                this.componenteHarmonica11FieldSpecified = value;
            }
        }

        public decimal ComponenteHarmonica12
        {
            get
            {
                return this.componenteHarmonica12Field;
            }
            set
            {
                this.componenteHarmonica12Field = value;
            }
        }

        [XmlIgnore()]
        public bool ComponenteHarmonica12Specified
        {
            get
            {
                return this.componenteHarmonica12FieldSpecified;
            }
            set
            {
                this.componenteHarmonica12FieldSpecified = value;
            }
        }

        public decimal ComponenteHarmonica13
        {
            get
            {
                return this.componenteHarmonica13Field;
            }
            set
            {
                this.componenteHarmonica13Field = value;
            }
        }

        [XmlIgnore()]
        public bool ComponenteHarmonica13Specified
        {
            get
            {
                return this.componenteHarmonica13FieldSpecified;
            }
            set
            {
                this.componenteHarmonica13FieldSpecified = value;
            }
        }

        public decimal ComponenteHarmonica14
        {
            get
            {
                return this.componenteHarmonica14Field;
            }
            set
            {
                this.componenteHarmonica14Field = value;
            }
        }

        [XmlIgnore()]
        public bool ComponenteHarmonica14Specified
        {
            get
            {
                return this.componenteHarmonica14FieldSpecified;
            }
            set
            {
                this.componenteHarmonica14FieldSpecified = value;
            }
        }

        public decimal ComponenteHarmonica15
        {
            get
            {
                return this.componenteHarmonica15Field;
            }
            set
            {
                this.componenteHarmonica15Field = value;
            }
        }

        [XmlIgnore()]
        public bool ComponenteHarmonica15Specified
        {
            get
            {
                return this.componenteHarmonica15FieldSpecified;
            }
            set
            {
                this.componenteHarmonica15FieldSpecified = value;
            }
        }

        public decimal ComponenteHarmonica16
        {
            get
            {
                return this.componenteHarmonica16Field;
            }
            set
            {
                this.componenteHarmonica16Field = value;
            }
        }

        [XmlIgnore()]
        public bool ComponenteHarmonica16Specified
        {
            get
            {
                return this.componenteHarmonica16FieldSpecified;
            }
            set
            {
                this.componenteHarmonica16FieldSpecified = value;
            }
        }

        public decimal ComponenteHarmonica17
        {
            get
            {
                return this.componenteHarmonica17Field;
            }
            set
            {
                this.componenteHarmonica17Field = value;
            }
        }

        [XmlIgnore()]
        public bool ComponenteHarmonica17Specified
        {
            get
            {
                return this.componenteHarmonica17FieldSpecified;
            }
            set
            {
                this.componenteHarmonica17FieldSpecified = value;
            }
        }

        public decimal ComponenteHarmonica18
        {
            get
            {
                return this.componenteHarmonica18Field;
            }
            set
            {
                this.componenteHarmonica18Field = value;
            }
        }

        [XmlIgnore()]
        public bool ComponenteHarmonica18Specified
        {
            get
            {
                return this.componenteHarmonica18FieldSpecified;
            }
            set
            {
                this.componenteHarmonica18FieldSpecified = value;
            }
        }

        public decimal ComponenteHarmonica19
        {
            get
            {
                return this.componenteHarmonica19Field;
            }
            set
            {
                this.componenteHarmonica19Field = value;
            }
        }

        [XmlIgnore()]
        public bool ComponenteHarmonica19Specified
        {
            get
            {
                return this.componenteHarmonica19FieldSpecified;
            }
            set
            {
                this.componenteHarmonica19FieldSpecified = value;
            }
        }

        public decimal ComponenteHarmonica20
        {
            get
            {
                return this.componenteHarmonica20Field;
            }
            set
            {
                this.componenteHarmonica20Field = value;
            }
        }

        [XmlIgnore()]
        public bool ComponenteHarmonica20Specified
        {
            get
            {
                return this.componenteHarmonica20FieldSpecified;
            }
            set
            {
                this.componenteHarmonica20FieldSpecified = value;
            }
        }

        public decimal ComponenteHarmonica21
        {
            get
            {
                return this.componenteHarmonica21Field;
            }
            set
            {
                this.componenteHarmonica21Field = value;
            }
        }

        [XmlIgnore()]
        public bool ComponenteHarmonica21Specified
        {
            get
            {
                return this.componenteHarmonica21FieldSpecified;
            }
            set
            {
                this.componenteHarmonica21FieldSpecified = value;
            }
        }

        public decimal ComponenteHarmonica22
        {
            get
            {
                return this.componenteHarmonica22Field;
            }
            set
            {
                this.componenteHarmonica22Field = value;
            }
        }

        [XmlIgnore()]
        public bool ComponenteHarmonica22Specified
        {
            get
            {
                return this.componenteHarmonica22FieldSpecified;
            }
            set
            {
                this.componenteHarmonica22FieldSpecified = value;
            }
        }

        public decimal ComponenteHarmonica23
        {
            get
            {
                return this.componenteHarmonica23Field;
            }
            set
            {
                this.componenteHarmonica23Field = value;
            }
        }

        [XmlIgnore()]
        public bool ComponenteHarmonica23Specified
        {
            get
            {
                return this.componenteHarmonica23FieldSpecified;
            }
            set
            {
                this.componenteHarmonica23FieldSpecified = value;
            }
        }

        public decimal ComponenteHarmonica24
        {
            get
            {
                return this.componenteHarmonica24Field;
            }
            set
            {
                this.componenteHarmonica24Field = value;
            }
        }

        [XmlIgnore()]
        public bool ComponenteHarmonica24Specified
        {
            get
            {
                return this.componenteHarmonica24FieldSpecified;
            }
            set
            {
                this.componenteHarmonica24FieldSpecified = value;
            }
        }

        public decimal ComponenteHarmonica25
        {
            get
            {
                return this.componenteHarmonica25Field;
            }
            set
            {
                this.componenteHarmonica25Field = value;
            }
        }

        [XmlIgnore()]
        public bool ComponenteHarmonica25Specified
        {
            get
            {
                return this.componenteHarmonica25FieldSpecified;
            }
            set
            {
                this.componenteHarmonica25FieldSpecified = value;
            }
        }

        public decimal ComponenteHarmonica26
        {
            get
            {
                return this.componenteHarmonica26Field;
            }
            set
            {
                this.componenteHarmonica26Field = value;
            }
        }

        [XmlIgnore()]
        public bool ComponenteHarmonica26Specified
        {
            get
            {
                return this.componenteHarmonica26FieldSpecified;
            }
            set
            {
                this.componenteHarmonica26FieldSpecified = value;
            }
        }

        public decimal ComponenteHarmonica27
        {
            get
            {
                return this.componenteHarmonica27Field;
            }
            set
            {
                this.componenteHarmonica27Field = value;
            }
        }

        [XmlIgnore()]
        public bool ComponenteHarmonica27Specified
        {
            get
            {
                return this.componenteHarmonica27FieldSpecified;
            }
            set
            {
                this.componenteHarmonica27FieldSpecified = value;
            }
        }

        public decimal ComponenteHarmonica28
        {
            get
            {
                return this.componenteHarmonica28Field;
            }
            set
            {
                this.componenteHarmonica28Field = value;
            }
        }

        [XmlIgnore()]
        public bool ComponenteHarmonica28Specified
        {
            get
            {
                return this.componenteHarmonica28FieldSpecified;
            }
            set
            {
                this.componenteHarmonica28FieldSpecified = value;
            }
        }

        public decimal ComponenteHarmonica29
        {
            get
            {
                return this.componenteHarmonica29Field;
            }
            set
            {
                this.componenteHarmonica29Field = value;
            }
        }

        [XmlIgnore()]
        public bool ComponenteHarmonica29Specified
        {
            get
            {
                return this.componenteHarmonica29FieldSpecified;
            }
            set
            {
                this.componenteHarmonica29FieldSpecified = value;
            }
        }

        public decimal ComponenteHarmonica30
        {
            get
            {
                return this.componenteHarmonica30Field;
            }
            set
            {
                this.componenteHarmonica30Field = value;
            }
        }

        [XmlIgnore()]
        public bool ComponenteHarmonica30Specified
        {
            get
            {
                return this.componenteHarmonica30FieldSpecified;
            }
            set
            {
                this.componenteHarmonica30FieldSpecified = value;
            }
        }

        public decimal ComponenteHarmonica31
        {
            get
            {
                return this.componenteHarmonica31Field;
            }
            set
            {
                this.componenteHarmonica31Field = value;
            }
        }

        [XmlIgnore()]
        public bool ComponenteHarmonica31Specified
        {
            get
            {
                return this.componenteHarmonica31FieldSpecified;
            }
            set
            {
                this.componenteHarmonica31FieldSpecified = value;
            }
        }

        public decimal ComponenteHarmonica32
        {
            get
            {
                return this.componenteHarmonica32Field;
            }
            set
            {
                this.componenteHarmonica32Field = value;
            }
        }

        [XmlIgnore()]
        public bool ComponenteHarmonica32Specified
        {
            get
            {
                return this.componenteHarmonica32FieldSpecified;
            }
            set
            {
                this.componenteHarmonica32FieldSpecified = value;
            }
        }

        public decimal ComponenteHarmonica33
        {
            get
            {
                return this.componenteHarmonica33Field;
            }
            set
            {
                this.componenteHarmonica33Field = value;
            }
        }

        [XmlIgnore()]
        public bool ComponenteHarmonica33Specified
        {
            get
            {
                return this.componenteHarmonica33FieldSpecified;
            }
            set
            {
                this.componenteHarmonica33FieldSpecified = value;
            }
        }

        public decimal ComponenteHarmonica34
        {
            get
            {
                return this.componenteHarmonica34Field;
            }
            set
            {
                this.componenteHarmonica34Field = value;
            }
        }

        [XmlIgnore()]
        public bool ComponenteHarmonica34Specified
        {
            get
            {
                return this.componenteHarmonica34FieldSpecified;
            }
            set
            {
                this.componenteHarmonica34FieldSpecified = value;
            }
        }

        public decimal ComponenteHarmonica35
        {
            get
            {
                return this.componenteHarmonica35Field;
            }
            set
            {
                this.componenteHarmonica35Field = value;
            }
        }

        [XmlIgnore()]
        public bool ComponenteHarmonica35Specified
        {
            get
            {
                return this.componenteHarmonica35FieldSpecified;
            }
            set
            {
                this.componenteHarmonica35FieldSpecified = value;
            }
        }

        public decimal ComponenteHarmonica36
        {
            get
            {
                return this.componenteHarmonica36Field;
            }
            set
            {
                this.componenteHarmonica36Field = value;
            }
        }

        [XmlIgnore()]
        public bool ComponenteHarmonica36Specified
        {
            get
            {
                return this.componenteHarmonica36FieldSpecified;
            }
            set
            {
                this.componenteHarmonica36FieldSpecified = value;
            }
        }

        public decimal ComponenteHarmonica37
        {
            get
            {
                return this.componenteHarmonica37Field;
            }
            set
            {
                this.componenteHarmonica37Field = value;
            }
        }

        [XmlIgnore()]
        public bool ComponenteHarmonica37Specified
        {
            get
            {
                return this.componenteHarmonica37FieldSpecified;
            }
            set
            {
                this.componenteHarmonica37FieldSpecified = value;
            }
        }

        public decimal ComponenteHarmonica38
        {
            get
            {
                return this.componenteHarmonica38Field;
            }
            set
            {
                this.componenteHarmonica38Field = value;
            }
        }

        [XmlIgnore()]
        public bool ComponenteHarmonica38Specified
        {
            get
            {
                return this.componenteHarmonica38FieldSpecified;
            }
            set
            {
                this.componenteHarmonica38FieldSpecified = value;
            }
        }

        public decimal ComponenteHarmonica39
        {
            get
            {
                return this.componenteHarmonica39Field;
            }
            set
            {
                this.componenteHarmonica39Field = value;
            }
        }

        [XmlIgnore()]
        public bool ComponenteHarmonica39Specified
        {
            get
            {
                return this.componenteHarmonica39FieldSpecified;
            }
            set
            {
                this.componenteHarmonica39FieldSpecified = value;
            }
        }

        public decimal ComponenteHarmonica40
        {
            get
            {
                return this.componenteHarmonica40Field;
            }
            set
            {
                this.componenteHarmonica40Field = value;
            }
        }

        [XmlIgnore()]
        public bool ComponenteHarmonica40Specified
        {
            get
            {
                return this.componenteHarmonica40FieldSpecified;
            }
            set
            {
                this.componenteHarmonica40FieldSpecified = value;
            }
        }
    }

    /// <summary>
    /// Distorções Harmônicas de Tensão - Individual
    /// </summary>
    [Serializable]
    [System.CodeDom.Compiler.GeneratedCode("xsd", "4.6.1055.0")]
    [System.Diagnostics.DebuggerStepThrough]
    [System.ComponentModel.DesignerCategory("code")]
    public class DistorcaoHarmonicaIndividual
    {
        private ComponentesHarmonicas faseAField;

        private ComponentesHarmonicas faseBField;

        private ComponentesHarmonicas faseCField;

        public ComponentesHarmonicas FaseA
        {
            get
            {
                return this.faseAField;
            }
            set
            {
                this.faseAField = value;
            }
        }

        public ComponentesHarmonicas FaseB
        {
            get
            {
                return this.faseBField;
            }
            set
            {
                this.faseBField = value;
            }
        }

        public ComponentesHarmonicas FaseC
        {
            get
            {
                return this.faseCField;
            }
            set
            {
                this.faseCField = value;
            }
        }
    }

    /// <summary>
    /// Distorções Harmônicas de Tensão Total
    /// </summary>
    [Serializable]
    [System.CodeDom.Compiler.GeneratedCode("xsd", "4.6.1055.0")]
    [System.Diagnostics.DebuggerStepThrough]
    [System.ComponentModel.DesignerCategory("code")]
    public class DistorcaoHarmonicaTotal
    {
        private ConjuntoDeFases totalField;

        private ConjuntoDeFases componentesParesField;

        private ConjuntoDeFases componentesImparesField;

        private ConjuntoDeFases componentesMultiplasDeTresField;

        public ConjuntoDeFases Total
        {
            get
            {
                return this.totalField;
            }
            set
            {
                this.totalField = value;
            }
        }

        public ConjuntoDeFases ComponentesPares
        {
            get
            {
                return this.componentesParesField;
            }
            set
            {
                this.componentesParesField = value;
            }
        }

        public ConjuntoDeFases ComponentesImpares
        {
            get
            {
                return this.componentesImparesField;
            }
            set
            {
                this.componentesImparesField = value;
            }
        }

        public ConjuntoDeFases ComponentesMultiplasDeTres
        {
            get
            {
                return this.componentesMultiplasDeTresField;
            }
            set
            {
                this.componentesMultiplasDeTresField = value;
            }
        }
    }

    [Serializable]
    [XmlInclude(typeof(ConjuntoDeFasesComTotalizador))]
    [XmlInclude(typeof(ConjuntoDeFasesComNeutro))]
    [System.CodeDom.Compiler.GeneratedCode("xsd", "4.6.1055.0")]
    [System.Diagnostics.DebuggerStepThrough]
    [System.ComponentModel.DesignerCategory("code")]
    public class ConjuntoDeFases
    {
        private decimal faseAField;

        private bool faseAFieldSpecified;

        private decimal faseBField;

        private bool faseBFieldSpecified;

        private decimal faseCField;

        private bool faseCFieldSpecified;

        public decimal FaseA
        {
            get
            {
                return this.faseAField;
            }
            set
            {
                this.faseAField = value;
            }
        }

        [XmlIgnore()]
        public bool FaseASpecified
        {
            get
            {
                return this.faseAFieldSpecified;
            }
            set
            {
                this.faseAFieldSpecified = value;
            }
        }

        public decimal FaseB
        {
            get
            {
                return this.faseBField;
            }
            set
            {
                this.faseBField = value;
            }
        }

        [XmlIgnore()]
        public bool FaseBSpecified
        {
            get
            {
                return this.faseBFieldSpecified;
            }
            set
            {
                this.faseBFieldSpecified = value;
            }
        }

        public decimal FaseC
        {
            get
            {
                return this.faseCField;
            }
            set
            {
                this.faseCField = value;
            }
        }

        [XmlIgnore()]
        public bool FaseCSpecified
        {
            get
            {
                return this.faseCFieldSpecified;
            }
            set
            {
                this.faseCFieldSpecified = value;
            }
        }
    }

    [Serializable]
    [System.CodeDom.Compiler.GeneratedCode("xsd", "4.6.1055.0")]
    [System.Diagnostics.DebuggerStepThrough]
    [System.ComponentModel.DesignerCategory("code")]
    public class ConjuntoDeFasesComTotalizador : ConjuntoDeFases
    {
        private decimal totalField;

        public decimal Total
        {
            get
            {
                return this.totalField;
            }
            set
            {
                this.totalField = value;
            }
        }
    }

}
