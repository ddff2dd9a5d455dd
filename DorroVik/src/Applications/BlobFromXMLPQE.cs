/*
 * Builds the PQE export from the blob's first Disturbances observation: one register per selected
 * disturbance record. Convert counts the selected records first to size the array. It then fills
 * each register with its start time, duration, end time, phase, event type and amplitude, and
 * writes the file. Records whose "DistCatID" value is 0 or 4 are left out. Any exception,
 * including a missing Disturbances observation or "DistCatID" column, makes Convert return false.
 */
using System;
using System.Linq;
using DorroVik.Data;
using System.Xml.Serialization;
using DorroVik.Log;
using QEE761;
using QEE7CDD;

namespace DorroVik.Applications{
    using Header = DorroVik.Log.Header;

    class BlobFromXMLPQE : BlobFromXMLBase{
        public PQE Exportation { get; set; }

        public BlobFromXMLPQE(SuperBlob _blob, XMLFileExportInfo info)
                : base(info){
            blob = _blob;
            Exportation = new PQE();
        }

        /// <summary>
        /// Builds Parametros from the defaults plus the VTCD limits before any event is read. It
        /// writes the file even when no record qualifies, in which case Registros is left unset.
        /// </summary>
        public override bool Convert(){
            try{
                // FirstOrDefault yields null when there is no Disturbances observation. The
                // dereference just below then throws, and the catch turns that into a false
                // result.
                ObservationBase distObs =
                        blob.Observations.FirstOrDefault(x => x.ObservationType == ObservationType.Disturbances);


                Header eventCategoryHeader = distObs.GetHeaderByName("DistCatID");
                int eventCatIndex = eventCategoryHeader.Position;

                // Compares EnumObject.Valor against 0 and 4. The same selector is used for
                // counting and for iterating, so the array size and the loop stay in step.
                Func<LogRecord, bool> recordSelector =
                    x => ((Utils.EnumObject) x.Data[eventCatIndex]).Valor != 4 &&
                         ((Utils.EnumObject) x.Data[eventCatIndex]).Valor != 0;
                int eventsCount = distObs.Records.Count(recordSelector);

                Exportation.Parametros = GetDefaultParameters();

                Exportation.Parametros = SetVTCDInfo(Exportation.Parametros);
                if (eventsCount > 0){
                    PQERegistro[] registers = new PQERegistro[eventsCount];
                    int counter = 0;
                    foreach (LogRecord eventObj in distObs.Records.Where(recordSelector)){
                        registers[counter] = new PQERegistro();
                        // Event numbers are 1-based and count only the selected records, so they
                        // skip over any record that was filtered out.
                        registers[counter].NumeroDoEvento = (counter + 1).ToString();
                        // IndexOf recovers the record's row position in the full record list,
                        // because GetTimestamp reads by row index rather than by record.
                        registers[counter].Intervaloi = GetTimestamp(distObs.Records.IndexOf(eventObj), distObs);
                        registers[counter].IntervaloiSpecified = true;
                        Header distDurationHeader = distObs.GetHeaderByName("DistDuration");
                        if (distDurationHeader != null){
                            // The duration column is in seconds and is stored as whole
                            // milliseconds, so 0.25 becomes "250".
                            registers[counter].DuracaoMSDoEvento =
                                    (Utils.ToDecimalAvoidNaN(eventObj.Data[distDurationHeader.Position])*1000m).ToString(
                                            "F0");
                            // The end time is the start plus the same duration in seconds, read
                            // again as a float.
                            registers[counter].Intervalof =
                                    registers[counter].Intervaloi.AddSeconds(
                                            System.Convert.ToSingle(eventObj.Data[distDurationHeader.Position]));
                            registers[counter].IntervalofSpecified = true;
                        }

                        Header phaseTypeHeader = distObs.GetHeaderByName("DistPhaseID");
                        if (phaseTypeHeader != null){
                            Fases? phase =
                                    GetPhase((Utils.EnumObject) eventObj.Data[phaseTypeHeader.Position]);
                            if (phase.HasValue){
                                registers[counter].FaseDoEvento = phase.Value;
                            }

                            // The flag mirrors the mapping, so an unrecognised phase name leaves
                            // FaseDoEvento unset and unflagged.
                            registers[counter].FaseDoEventoSpecified = phase.HasValue;
                        }

                        Header eventCatHeader = distObs.GetHeaderByName("DistCatID");
                        if (eventCatHeader != null){
                            TipoDoEvento? typeOfEvent =
                                    GetEventType((Utils.EnumObject) eventObj.Data[eventCatHeader.Position]);
                            if (typeOfEvent.HasValue){
                                registers[counter].TipoDoEvento = typeOfEvent.Value;
                            }

                            registers[counter].TipoDoEventoSpecified = typeOfEvent.HasValue;
                        }

                        Header distLevelHeader = distObs.GetHeaderByName("DistLevel");
                        if (distLevelHeader != null){
                            registers[counter].AmplitudeDoEvento =
                                    Utils.ToDecimalAvoidNaN(eventObj.Data[distLevelHeader.Position]);
                            registers[counter].AmplitudeDoEventoSpecified = true;
                        }

                        counter++;
                    }

                    Exportation.Registros = registers;
                }

                WriteToFile(XMLFileType.PQE, Exportation);
                return true;
            }
            catch (Exception ex){
                // The exception is discarded, and the caller sees only false.
                return false;
            }
        }

        /// <summary>
        /// Maps the enum name text to Fases. Any name other than the seven listed returns null.
        /// </summary>
        Fases? GetPhase(Utils.EnumObject obj){
            switch (obj.NomeEnumeracao){
                case "A":
                    return Fases.A;
                case "B":
                    return Fases.B;
                case "C":
                    return Fases.C;
                case "AB":
                    return Fases.AB;
                case "BC":
                    return Fases.BC;
                case "CA":
                    return Fases.CA;
                case "ABC":
                    return Fases.ABC;
                default:
                    return null;
            }
        }

        /// <summary>
        /// Sag maps to AMT, Swell to EMT and Interruption to IMT. Any other category name returns
        /// null, so the event type is left unspecified.
        /// </summary>
        TipoDoEvento? GetEventType(Utils.EnumObject obj){
            switch (obj.NomeEnumeracao){
                case "Sag":
                    return TipoDoEvento.AMT;
                case "Swell":
                    return TipoDoEvento.EMT;
                case "Interruption":
                    return TipoDoEvento.IMT;
                default:
                    return null;
            }
        }
    }
}
