/*
 * Exports power-quality data from a SuperBlob to XML through an abstract base class that PQV and
 * PQE exporters extend. Subclasses implement Convert, fill an exported object by reading rows
 * through the helpers here, and finish by calling WriteToFile. The helpers look up columns by
 * header name on an ObservationBase and read one row each. A missing column becomes a zero value,
 * a null group or a default DateTime rather than an error. The export settings passed to the
 * constructor are kept privately and supply the file name parts, the output folder and the default
 * parameters. The blob property is not set by this base class, so a subclass must assign it before
 * any helper that reads blob runs.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Serialization;
using DorroVik.Data;
using DorroVik.Log;
using DorroVik.Log.Quantities;
using QEE761;
using QEE7CDD;

namespace DorroVik.Applications{
    using Header = DorroVik.Log.Header;

    /// <summary>
    /// Holds the export settings and the helpers that all exporters share. Subclass constructors
    /// assign blob, and Convert reports success as a bool.
    /// </summary>
    public abstract class BlobFromXMLBase{
        /// <summary>
        /// Set once in the constructor. It supplies the file name parts, the output folder, the
        /// company code, the measure type and the flag that controls validity export.
        /// </summary>
        private XMLFileExportInfo _fileNameInfo;
        public abstract bool Convert();
        /// <summary>
        /// Read by GetDefaultParameters and SetVTCDInfo, so it must be assigned before either one
        /// is called.
        /// </summary>
        public SuperBlob blob{ get; set; }
        /// <summary>
        /// Stays at its default false until GetHarmonicsComponents copies the flag from the export
        /// settings.
        /// </summary>
        protected bool _validRegExport { get; set; }

        /// <summary>
        /// Returns the harmonic orders 2 to 40 for one row and one phase, or null when no column
        /// for any order exists. Column names are init plus a two-digit order plus finish, so init
        /// "HarmV", finish "ChAavg" and i = 5 give "HarmV05ChAavg".
        /// </summary>
        public ComponentesHarmonicas GetHarmonicsComponents(ObservationBase observation, string init, string finish, int regIndex){
            ComponentesHarmonicas ComponentesHarmonicas = new ComponentesHarmonicas();
            _validRegExport = _fileNameInfo.ValidRegExport;
            List<Header> headersExists = new List<Header>();
            // The first pass only collects lookups to decide between returning null and building
            // an object. The second pass repeats the same name building for the orders that exist.
            for (int i = 2; i <= 40; i++){
                string str = init + ((i < 10) ? "0" + i : i.ToString()) + finish;
                headersExists.Add(observation.GetHeaderByName(str));
            }

            if (headersExists.Any(x => x != null)){
                for (int i = 2; i <= 40; i++){
                    string str = init + ((i < 10) ? "0" + i : i.ToString()) + finish;
                    Header header = observation.GetHeaderByName(str);
                    if (header != null){
                        string harmonicValue = observation.GetObject(header, regIndex).ToString();
                        // The property name uses the order without padding, so order 5 targets
                        // ComponenteHarmonica5 even though its column is "HarmV05...".
                        PropertyInfo prop = ComponentesHarmonicas.GetType().GetProperty("ComponenteHarmonica" + i.ToString());
                        // The cell value is turned into a string and then converted to the
                        // property's type, so the cell's text form must be parseable as that type.
                        prop.SetValue(ComponentesHarmonicas, System.Convert.ChangeType(harmonicValue, prop.PropertyType), null);
                        PropertyInfo prop2 = ComponentesHarmonicas.GetType().GetProperty("ComponenteHarmonica" + i.ToString() + "Specified");
                        // Sets the matching Specified flag so that XmlSerializer writes the value.
                        // Orders with no column keep their defaults and are not flagged.
                        prop2.SetValue(ComponentesHarmonicas, System.Convert.ChangeType("true", prop2.PropertyType), null);
                    }
                }

                return ComponentesHarmonicas;
            }

            return null;
        }

        /// <summary>
        /// Reads three phase columns for one row. It returns null unless exactly three names are
        /// given. A missing column gives 0 for that phase, but all three Specified flags are still
        /// set to true.
        /// </summary>
        public ConjuntoDeFases GetConjuntoFases(int row, string[] headers, ObservationBase obs){
            if (headers.Count() == 3){
                Header faseA = obs.GetHeaderByName(headers[0]);
                Header faseB = obs.GetHeaderByName(headers[1]);
                Header faseC = obs.GetHeaderByName(headers[2]);
                return new ConjuntoDeFases{
                                                  FaseA = faseA != null ? Utils.ToDecimalAvoidNaN(obs.GetObject(faseA, row)) : 0,
                                                  FaseB = faseB != null ? Utils.ToDecimalAvoidNaN(obs.GetObject(faseB, row)) : 0,
                                                  FaseC = faseC != null ? Utils.ToDecimalAvoidNaN(obs.GetObject(faseC, row)) : 0,
                                                  FaseASpecified = true,
                                                  FaseBSpecified = true,
                                                  FaseCSpecified = true
                                          };
            }
            return null;
        }

        /// <summary>
        /// Same lookup as GetConjuntoFases, but for the type with a neutral. Neutro is always 0 and
        /// has no Specified flag set here.
        /// </summary>
        public ConjuntoDeFasesComNeutro GetConjuntoFasesNeutro(int row, string[] headers, ObservationBase obs){
            if (headers.Count() == 3){
                Header faseA = obs.GetHeaderByName(headers[0]);
                Header faseB = obs.GetHeaderByName(headers[1]);
                Header faseC = obs.GetHeaderByName(headers[2]);
                return new ConjuntoDeFasesComNeutro{
                                                           FaseA = faseA != null ? Utils.ToDecimalAvoidNaN(obs.GetObject(faseA, row)) : 0,
                                                           FaseB = faseB != null ? Utils.ToDecimalAvoidNaN(obs.GetObject(faseB, row)) : 0,
                                                           FaseC = faseC != null ? Utils.ToDecimalAvoidNaN(obs.GetObject(faseC, row)) : 0,
                                                           Neutro = 0,
                                                           FaseASpecified = true,
                                                           FaseBSpecified = true,
                                                           FaseCSpecified = true
                                                   };
            }
            return null;
        }

        /// <summary>
        /// Needs exactly four names: phases A, B and C, then the total. Total is read like a phase,
        /// and only the three phase Specified flags are set.
        /// </summary>
        public ConjuntoDeFasesComTotalizador GetConjuntoFasesTotalizador(int row, string[] headers, ObservationBase obs){
            if (headers.Count() == 4){
                Header faseA = obs.GetHeaderByName(headers[0]);
                Header faseB = obs.GetHeaderByName(headers[1]);
                Header faseC = obs.GetHeaderByName(headers[2]);
                Header faseTotal = obs.GetHeaderByName(headers[3]);
                return new ConjuntoDeFasesComTotalizador{
                                                                FaseA = faseA != null ? Utils.ToDecimalAvoidNaN(obs.GetObject(faseA, row)) : 0,
                                                                FaseB = faseB != null ? Utils.ToDecimalAvoidNaN(obs.GetObject(faseB, row)) : 0,
                                                                FaseC = faseC != null ? Utils.ToDecimalAvoidNaN(obs.GetObject(faseC, row)) : 0,
                                                                Total = faseTotal != null ? Utils.ToDecimalAvoidNaN(obs.GetObject(faseTotal, row)) : 0,
                                                                FaseASpecified = true,
                                                                FaseBSpecified = true,
                                                                FaseCSpecified = true
                                                        };
            }
            return null;
        }

        /// <summary>
        /// Returns the row's "tsNow" value as a DateTime. It returns default(DateTime), the minimum
        /// value, when the observation type has no such timestamp or the column is absent.
        /// </summary>
        public DateTime GetTimestamp(int row, ObservationBase obs){
            if (obs.ObservationType == ObservationType.Cycle || obs.ObservationType == ObservationType.Waveform ||
                obs.ObservationType == ObservationType.Inrush)
                return new DateTime();

            Header header = obs.GetHeaderByName("tsNow");
            if (header == null)
                return new DateTime();

            return System.Convert.ToDateTime(obs.GetObject(header, row));
        }

        public IsValidRecord? GetValidationRegister(int row, ObservationBase obs){
            Header header = obs.GetHeaderByName("RecordValidation");
            // The cell holds a Utils.EnumObject. Its Valor is cast to int and then to ValidRecord
            // before mapping. With no "RecordValidation" column, the record counts as Valid.
            if (header != null)
                return GetValidationRegister((ValidRecord) (int) ((Utils.EnumObject)obs.GetObject(header, row)).Valor);
            return IsValidRecord.Valid;
        }

        /// <summary>
        /// Maps ValidRecord to IsValidRecord one to one. Any value outside the five listed cases
        /// becomes Valid.
        /// </summary>
        IsValidRecord? GetValidationRegister(ValidRecord record){
            switch (record){
                case ValidRecord.Valid:
                    return IsValidRecord.Valid;
                case ValidRecord.Invalid:
                    return IsValidRecord.Invalid;
                case ValidRecord.InvalidPhaseA:
                    return IsValidRecord.InvalidPhaseA;
                case ValidRecord.InvalidPhaseB:
                    return IsValidRecord.InvalidPhaseB;
                case ValidRecord.InvalidPhaseC:
                    return IsValidRecord.InvalidPhaseC;
                default:
                    return IsValidRecord.Valid;
            }
        }


        /// <summary>
        /// Serializes the exported object to
        /// Path/&lt;type&gt;&lt;company&gt;&lt;installation&gt;&lt;set&gt;_&lt;ddMMyyyy&gt;.xml,
        /// with each code left-padded to 12 characters. For example, PQV with company "ABC" starts
        /// "PQV000000000ABC". StreamWriter replaces an existing file of the same name, so a second
        /// export on the same day with the same codes overwrites the first.
        /// </summary>
        protected void WriteToFile(XMLFileType type, QEEStandard objectToBeExported){
            string filename = string.Format("{0}{1}{2}{3}_{4}.xml", type, AppendZeros(_fileNameInfo.CompanyName),
                                             AppendZeros(_fileNameInfo.InstallationCode),
                                             AppendZeros(_fileNameInfo.SetCode), DateTime.Now.ToString("ddMMyyyy"));
            // The serializer type comes from the file type rather than from the object. PQV and
            // PQI map to their own types, and every other value maps to PQE.
            Type objtype = (type == XMLFileType.PQV)
                    ? typeof (PQV)
                    : type == XMLFileType.PQI
                            ? typeof (PQI)
                            : typeof (PQE);
            using (StreamWriter write = new StreamWriter(Path.Combine(_fileNameInfo.Path, filename))){
                XmlSerializer serializer = new XmlSerializer(objtype);
                serializer.Serialize(write, objectToBeExported);
                write.Flush();
            }
        }


        /// <summary>
        /// Fills the manufacturer, model and serial from blob, and the agent serial and measure
        /// type from the export settings. blob.EquipmentDescription must therefore be present.
        /// </summary>
        protected Parametros GetDefaultParameters(){
            return new Parametros{
                                         Fabricante = blob.EquipmentDescription.Fabricante,
                                         Modelo = blob.EquipmentDescription.Equipamento.Name,
                                         NumeroDeSerieDoFabricante = blob.ExtendedSerialNumber,
                                         NumeroDeSerieDoAgente = _fileNameInfo.CompanyCode,
                                         TipoDeMedicao = _fileNameInfo.MeasureType,
                                         TipoDeMedicaoSpecified = true
                                 };
        }

        /// <summary>
        /// Adds sag and swell limits to the given parameters and returns the same instance.
        /// LimitesVTCD is created only when at least one of the two product headers exists.
        /// </summary>
        protected Parametros SetVTCDInfo(Parametros input){
            ProductHeaderData prodHeaderSagLevel = blob.GetProductAreaHeader(ProductHeaderType.PQSagLevel);
            ProductHeaderData prodHeaderSwellLevel = blob.GetProductAreaHeader(ProductHeaderType.PQSwellLevel);
            if (prodHeaderSwellLevel != null || prodHeaderSagLevel != null){
                input.LimitesVTCD = new LimitesVTCD();
                input.LimitesVTCD.Inferior = 0;
                input.LimitesVTCD.Superior = 0;
                // Each bound starts at 0 and unflagged, and only a bound whose header exists is
                // filled and flagged. With only a swell header, Superior is set and Inferior stays
                // 0 and unspecified.
                input.LimitesVTCD.InferiorSpecified = false;
                input.LimitesVTCD.SuperiorSpecified = false;
                if (prodHeaderSwellLevel != null){
                    // The header Data is converted with Convert.ToInt32, so it must hold a value
                    // convertible to an integer.
                    input.LimitesVTCD.Superior = System.Convert.ToInt32(prodHeaderSwellLevel.Data);
                    input.LimitesVTCD.SuperiorSpecified = true;
                }

                if (prodHeaderSagLevel != null){
                    input.LimitesVTCD.Inferior = System.Convert.ToInt32(prodHeaderSagLevel.Data);
                    input.LimitesVTCD.InferiorSpecified = true;
                }
            }

            return input;
        }

        public BlobFromXMLBase(XMLFileExportInfo info){
            _fileNameInfo = info;
        }


        /// <summary>
        /// Left-pads a string with '0' to 12 characters, so "123" becomes "000000000123". A null or
        /// whitespace string, or one of 12 or more characters, is returned unchanged.
        /// </summary>
        string AppendZeros(string str){
            if (!string.IsNullOrWhiteSpace(str))
                if (str.Length < 12)
                    for (int i = str.Length; i < 12; i = str.Length)
                        str = "0" + str;
            return str;
        }
    }


}
