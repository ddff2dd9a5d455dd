/*
 * Builds the PQV export with one register per row of the first Measures, Harmonics, Unbalance or
 * Flicker observation. For each row index, Convert selects each observation type in turn on the
 * blob and fills the matching part of the register from that observation's row. Measures gives the
 * time, voltages and frequency; Harmonics the distortion totals and individual orders; Unbalance
 * the negative sequence; Flicker the Pst and Plt values; Disturbances the event counts for the
 * row's interval. Rows are matched across observations by position only. Any exception makes
 * Convert return false.
 */
using System;
using System.Linq;
using DorroVik.Data;
using System.Xml.Serialization;
using DorroVik.Log;
using QEE761;

namespace DorroVik.Applications{
    using Header = DorroVik.Log.Header;

    class BlobFromXMLPQV : BlobFromXMLBase{
        public PQV Exportation { get; set; }

        public BlobFromXMLPQV(SuperBlob _blob, XMLFileExportInfo info)
                : base(info){
            blob = _blob;
            Exportation = new PQV();
        }

        /// <summary>
        /// Parameters are built before the rows, so the file is written with parameters even when
        /// there are no rows. The same row index i is used for every observation type, so each
        /// observation must have at least registersCount rows.
        /// </summary>
        public override bool Convert(){
            try{
                // The row count comes from whichever listed observation appears first. If none
                // exists, FirstOrDefault returns null and reading RowsCount throws, which the
                // catch turns into false.
                int registersCount = blob.Observations.FirstOrDefault(x => x.ObservationType == ObservationType.Measures ||
                                                                           x.ObservationType ==
                                                                           ObservationType.Harmonics ||
                                                                           x.ObservationType ==
                                                                           ObservationType.Unbalance ||
                                                                           x.ObservationType ==
                                                                           ObservationType.Flicker).RowsCount;

                Exportation.Parametros = SetVTCDInfo(GetDefaultParameters());
                if (registersCount > 0){
                    PQVRegistro[] registers = new PQVRegistro[registersCount];
                    for (int i = 0; i < registersCount; i++){
                        registers[i] = new PQVRegistro();
                        // Each blob.Select is followed by GetCurrentObservation, so Select decides
                        // which observation is current. A type that the blob lacks leaves its part
                        // of the register unset.
                        if (blob.Select(ObservationType.Measures)){
                            ObservationBase observation = blob.GetCurrentObservation();
                            (registers[i].Intervalo, registers[i].IntervaloSpecified) = GetTimestampObjects(i, observation);
                            // Voltages are per phase to neutral, and the neutral value of each
                            // group is 0, as GetConjuntoFasesNeutro sets it.
                            registers[i].TensaoMaxima = GetConjuntoFasesNeutro(i, new[]{"MaxVaN", "MaxVbN", "MaxVcN"},
                                                                               observation);
                            registers[i].TensaoMinima = GetConjuntoFasesNeutro(i,
                                                                               new[] {"MinVaN", "MinVbN", "MinVcN"},
                                                                               observation);
                            registers[i].TensaoMedia = GetConjuntoFasesNeutro(i, new[] {"AvgVaN", "AvgVbN", "AvgVcN"},
                                                                              observation);
                            registers[i].Frequencia = GetFrequencia(i, observation);
                        }

                        if (blob.Select(ObservationType.Harmonics)){
                            ObservationBase observation = blob.GetCurrentObservation();
                            registers[i].DistorcaoHarmonicaTotal = new DistorcaoHarmonicaTotal();
                            registers[i].DistorcaoHarmonicaTotal.Total =
                                    GetConjuntoFases(i, new[] {"THDVaAvg", "THDVbAvg", "THDVcAvg"}, observation);
                            registers[i].DistorcaoHarmonicaTotal.ComponentesImpares =
                                    GetConjuntoFases(i, new[] {"THDoVaAvg", "THDoVbAvg", "THDoVcAvg"}, observation);
                            registers[i].DistorcaoHarmonicaTotal.ComponentesPares =
                                    GetConjuntoFases(i, new[] {"THDeVaAvg", "THDeVbAvg", "THDeVcAvg"}, observation);
                            registers[i].DistorcaoHarmonicaTotal.ComponentesMultiplasDeTres =
                                    GetConjuntoFases(i, new[] {"THD3VaAvg", "THD3VbAvg", "THD3VcAvg"}, observation);
                            // Reads orders 2 to 40 per phase from columns such as "HarmV02ChAavg".
                            // A phase whose columns are all absent gets null.
                            registers[i].DistorcaoHarmonicaIndividual = new DistorcaoHarmonicaIndividual{
                                                                                                                FaseA =
                                                                                                                        GetHarmonicsComponents
                                                                                                                                (observation,
                                                                                                                                 "HarmV",
                                                                                                                                 "ChAavg",
                                                                                                                                 i),
                                                                                                                FaseB =
                                                                                                                        GetHarmonicsComponents
                                                                                                                                (observation,
                                                                                                                                 "HarmV",
                                                                                                                                 "ChBavg",
                                                                                                                                 i),
                                                                                                                FaseC =
                                                                                                                        GetHarmonicsComponents
                                                                                                                                (observation,
                                                                                                                                 "HarmV",
                                                                                                                                 "ChCavg",
                                                                                                                                 i)
                                                                                                        };
                        }

                        // _validRegExport is assigned in GetHarmonicsComponents, which has run
                        // for this row by this point.
                        if (_validRegExport && blob.Select(ObservationType.Measures)){
                            // Validity is read from the Measures observation, not the Harmonics
                            // one, even though the flag was refreshed during the harmonics step.
                            // Without a Harmonics observation, the flag keeps its default false.
                            ObservationBase observation = blob.GetCurrentObservation();
                            registers[i].RegistroValido = GetValidationRegister(i, observation);
                            registers[i].RegistroValidoSpecified = true;
                        }

                        if (blob.Select(ObservationType.Unbalance)){
                            ObservationBase observation = blob.GetCurrentObservation();
                            registers[i].DesequilibrioDeTensao = GetDesequilibrioDeTensao(i, observation);
                        }

                        if (blob.Select(ObservationType.Flicker)){
                            ObservationBase observation = blob.GetCurrentObservation();
                            // Pst columns fill CurtaDuracao and Plt columns fill LongaDuracao.
                            registers[i].FlutuacaoDeTensao = new FlutuacaoDeTensao{
                                                                                          CurtaDuracao =
                                                                                                  GetConjuntoFases(i,
                                                                                                                   new
                                                                                                                                   []
                                                                                                                                   {
                                                                                                                                       "FlickerPstVan",
                                                                                                                                       "FlickerPstVbn",
                                                                                                                                       "FlickerPstVcn"
                                                                                                                                   },
                                                                                                                   observation),
                                                                                        
                                                                                                  LongaDuracao =
                                                                                                  GetConjuntoFases(i,
                                                                                                                   new
                                                                                                                                   []
                                                                                                                                   {
                                                                                                                                       "FlickerPltVan",
                                                                                                                                       "FlickerPltVbn",
                                                                                                                                       "FlickerPltVcn"
                                                                                                                                   },
                                                                                                                   observation)
                                                                                          };
                        }

                        if (blob.Select(ObservationType.Disturbances)){
                            ObservationBase observation = blob.GetCurrentObservation();
                            // GetEventsAmount makes its own selections, so after this call the
                            // blob's current observation is the one selected there.
                            registers[i].QuantidadeDeEventos = GetEventsAmount(i);
                        }
                    }

                    // Registros is assigned only when there is at least one row.
                    Exportation.Registros = registers;
                }

                WriteToFile(XMLFileType.PQV, Exportation);
                return true;
            }
            catch (Exception ex){
                return false;
            }
        }

        /// <summary>
        /// Same mapping as the base class's private overload: each of the five named values maps to
        /// its counterpart, and anything else maps to Valid.
        /// </summary>
        public IsValidRecord? GetValidationRegister(ValidRecord record){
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
        /// Counts disturbances that both start and end inside the interval of one row. The interval
        /// ends at this row's timestamp and starts at the previous row's timestamp. For row 0 it
        /// starts LogInterval seconds earlier. Timestamps come from the first of Measures,
        /// Harmonics, Flicker or Unbalance that Select accepts, checked in that order. The method
        /// returns null if none of these exists or there is no Disturbances observation.
        /// </summary>
        public QuantidadeDeEventos GetEventsAmount(int row){
            if (blob.Select(ObservationType.Measures) || blob.Select(ObservationType.Harmonics) ||
                blob.Select(ObservationType.Flicker) || blob.Select(ObservationType.Unbalance)){
                DateTime endDate = GetTimestamp(row, blob.GetCurrentObservation());
                DateTime startDate;
                if (row > 0)
                    startDate = GetTimestamp(row - 1, blob.GetCurrentObservation());
                else
                    startDate = endDate - TimeSpan.FromSeconds(blob.GetCurrentObservation().LogInterval);
                if (blob.Select(ObservationType.Disturbances)){
                    // The cast assumes that the current observation after selecting Disturbances
                    // is a DisturbancesObservation. Both "tsNow" and "DistDuration" must exist, or
                    // the query throws when it is enumerated.
                    DisturbancesObservation distObs = (DisturbancesObservation) blob.GetCurrentObservation();
                    Header distDateHeader = distObs.GetHeaderByName("tsNow");
                    Header distHeader = distObs.GetHeaderByName("DistDuration");

                    // The query is deferred and runs once for each Count below. An event that
                    // spans the interval boundary on either side is not counted.
                    var data =
                            from LogRecord x in distObs.Records
                            let dateEvent = System.Convert.ToDateTime(x.Data[distDateHeader.Position])
                            let finishEvent =
                                    dateEvent + TimeSpan.FromSeconds(System.Convert.ToSingle(x.Data[distHeader.Position]))
                            where (dateEvent >= startDate) && (finishEvent <= endDate)
                            select System.Convert.ToSingle(x.Data[distHeader.Position]);

                    // Durations are in seconds: 3 or less is momentary, 180 or more is long, and
                    // anything in between is temporary. Durations of 2.5, 10 and 200 give one
                    // event in each class.
                    return new QuantidadeDeEventos{
                                                          VariacoesDeTensaoDeLongaDuracao = data.Count(x => x >= 180).ToString(),
                                                          VariacoesDeTensaoMomentaneas = data.Count(x => x <= 3).ToString(),
                                                          VariacoesDeTensaoTemporarias =
                                                                  data.Count(x => x > 3 && x < 180).ToString()
                                                  };
                }
            }

            return null;
        }

        /// <summary>
        /// Reads "FreqMin" and "FreqMax" for the row and returns null only when both are absent. An
        /// absent column gives 0 with its Specified flag false.
        /// </summary>
        public Frequencia GetFrequencia(int row, ObservationBase obs){
            Header freqMinHeader = obs.Headers.FirstOrDefault(x => x.Name == "FreqMin");
            Header freqMaxHeader = obs.Headers.FirstOrDefault(x => x.Name == "FreqMax");
            if ((freqMinHeader == null) && (freqMaxHeader == null)){
                return null;
            }

            return new Frequencia{
                                         Minima = freqMinHeader != null? System.Convert.ToDecimal(obs.Records[row].Data[freqMinHeader.Position]): 0m,
                                         Maxima =freqMaxHeader != null ?System.Convert.ToDecimal(obs.Records[row].Data[freqMaxHeader.Position]) : 0m,
                                         MaximaSpecified = freqMaxHeader != null,
                                         MinimaSpecified = freqMinHeader != null
                                 };
        }

        /// <summary>
        /// Returns null when there is no "UnbAvgNeg" column. Otherwise it returns the row's
        /// negative-sequence unbalance with NaN avoided and flagged as specified.
        /// </summary>
        public DesequilibrioDeTensao GetDesequilibrioDeTensao(int row, ObservationBase obs){
            Header unbSeqNegaHeader = obs.Headers.FirstOrDefault(x => x.Name == "UnbAvgNeg");
            if (unbSeqNegaHeader == null){
                return null;
            }

            return new DesequilibrioDeTensao{
                                                    SequenciaNegativa = unbSeqNegaHeader != null? Utils.ToDecimalAvoidNaN(obs.Records[row].Data[unbSeqNegaHeader.Position]): 0m,
                                                    SequenciaNegativaSpecified = true
                                            };
        }

        /// <summary>
        /// Pairs the row's timestamp with a flag that is always true. Convert deconstructs the pair
        /// into Intervalo and IntervaloSpecified, so even a default DateTime is flagged as
        /// specified.
        /// </summary>
        public (DateTime Data, bool TimestampSpecified) GetTimestampObjects(int row, ObservationBase obs)
        {
            return (GetTimestamp(row, obs), true);
        }
    }
}
