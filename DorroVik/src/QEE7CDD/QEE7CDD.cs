using System;
using System.Xml.Serialization;
using System.Xml;
using PowerReport;
using QEE761;

namespace QEE7CDD
{
    [Serializable]
    [System.CodeDom.Compiler.GeneratedCode("xsd", "4.6.1055.0")]
    [System.Diagnostics.DebuggerStepThrough]
    [System.ComponentModel.DesignerCategory("code")]
    [XmlRoot(Namespace = "", IsNullable = true)]
    public class PQE : QEEStandard
    {
        private Parametros parametrosField;

        private PQERegistro[] registrosField;

        private string versaoField;

        public PQE()
        {
            this.versaoField = "0.2";
        }

        public Parametros Parametros
        {
            get
            {
                return this.parametrosField;
            }
            set
            {
                this.parametrosField = value;
            }
        }

        public PQERegistro[] Registros
        {
            get
            {
                return this.registrosField;
            }
            set
            {
                this.registrosField = value;
            }
        }

        [XmlAttribute()]
        public string Versao
        {
            get
            {
                return this.versaoField;
            }
            set
            {
                this.versaoField = value;
            }
        }
    }

    [Serializable]
    [System.CodeDom.Compiler.GeneratedCode("xsd", "4.6.1055.0")]
    [System.Diagnostics.DebuggerStepThrough]
    [System.ComponentModel.DesignerCategory("code")]
    public class LimitesVTCD
    {
        private decimal superiorField;

        private bool superiorFieldSpecified;

        private decimal inferiorField;

        private bool inferiorFieldSpecified;

        public decimal Superior
        {
            get
            {
                return this.superiorField;
            }
            set
            {
                this.superiorField = value;
            }
        }

        [XmlIgnore()]
        public bool SuperiorSpecified
        {
            get
            {
                return this.superiorFieldSpecified;
            }
            set
            {
                this.superiorFieldSpecified = value;
            }
        }

        public decimal Inferior
        {
            get
            {
                return this.inferiorField;
            }
            set
            {
                this.inferiorField = value;
            }
        }

        [XmlIgnore()]
        public bool InferiorSpecified
        {
            get
            {
                return this.inferiorFieldSpecified;
            }
            set
            {
                this.inferiorFieldSpecified = value;
            }
        }
    }

    /// <summary>
    /// Registro de Evento Eletromagnético
    /// </summary>
    [Serializable()]
    [System.CodeDom.Compiler.GeneratedCode("xsd", "4.6.1055.0")]
    [System.Diagnostics.DebuggerStepThrough]
    [System.ComponentModel.DesignerCategory("code")]
    [XmlType("Registro")]
    public class PQERegistro
    {
        private string numeroDoEventoField;

        private System.DateTime intervaloiField;

        private bool intervaloiFieldSpecified;

        private System.DateTime intervalofField;

        private bool intervalofFieldSpecified;

        private string duracaoMSDoEventoField;

        private decimal amplitudeDoEventoField;

        private bool amplitudeDoEventoFieldSpecified;

        private TipoDoEvento tipoDoEventoField;

        private bool tipoDoEventoFieldSpecified;

        private Fases faseDoEventoField;

        private bool faseDoEventoFieldSpecified;

        [XmlElement(DataType = "nonNegativeInteger")]
        public string NumeroDoEvento
        {
            get
            {
                return this.numeroDoEventoField;
            }
            set
            {
                this.numeroDoEventoField = value;
            }
        }

        public System.DateTime Intervaloi
        {
            get
            {
                return this.intervaloiField;
            }
            set
            {
                this.intervaloiField = value;
            }
        }

        [XmlIgnore()]
        public bool IntervaloiSpecified
        {
            get
            {
                return this.intervaloiFieldSpecified;
            }
            set
            {
                this.intervaloiFieldSpecified = value;
            }
        }

        public System.DateTime Intervalof
        {
            get
            {
                return this.intervalofField;
            }
            set
            {
                this.intervalofField = value;
            }
        }

        [XmlIgnore()]
        public bool IntervalofSpecified
        {
            get
            {
                return this.intervalofFieldSpecified;
            }
            set
            {
                this.intervalofFieldSpecified = value;
            }
        }

        [XmlElement(DataType = "nonNegativeInteger")]
        public string DuracaoMSDoEvento
        {
            get
            {
                return this.duracaoMSDoEventoField;
            }
            set
            {
                this.duracaoMSDoEventoField = value;
            }
        }

        public decimal AmplitudeDoEvento
        {
            get
            {
                return this.amplitudeDoEventoField;
            }
            set
            {
                this.amplitudeDoEventoField = value;
            }
        }

        [XmlIgnore()]
        public bool AmplitudeDoEventoSpecified
        {
            get
            {
                return this.amplitudeDoEventoFieldSpecified;
            }
            set
            {
                this.amplitudeDoEventoFieldSpecified = value;
            }
        }

        public TipoDoEvento TipoDoEvento
        {
            get
            {
                return this.tipoDoEventoField;
            }
            set
            {
                this.tipoDoEventoField = value;
            }
        }

        [XmlIgnore()]
        public bool TipoDoEventoSpecified
        {
            get
            {
                return this.tipoDoEventoFieldSpecified;
            }
            set
            {
                this.tipoDoEventoFieldSpecified = value;
            }
        }

        public Fases FaseDoEvento
        {
            get
            {
                return this.faseDoEventoField;
            }
            set
            {
                this.faseDoEventoField = value;
            }
        }

        [XmlIgnore()]
        public bool FaseDoEventoSpecified
        {
            get
            {
                return this.faseDoEventoFieldSpecified;
            }
            set
            {
                this.faseDoEventoFieldSpecified = value;
            }
        }
    }
}
