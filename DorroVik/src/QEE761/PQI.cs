using System;
using System.Xml.Serialization;
using System.Xml;
using PowerReport;

namespace QEE761
{
    [Serializable]
    [System.CodeDom.Compiler.GeneratedCode("xsd", "4.6.1055.0")]
    [System.Diagnostics.DebuggerStepThrough]
    [System.ComponentModel.DesignerCategory("code")]
    [XmlRoot(Namespace = "", IsNullable = true)]
    public class PQI : QEEStandard
    {
        private Parametros parametrosField;

        private PQIRegistro[] registrosField;

        private string versaoField;

        public PQI()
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

        public PQIRegistro[] Registros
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
}
