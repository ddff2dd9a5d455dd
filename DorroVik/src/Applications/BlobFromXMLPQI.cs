/*
 * Builds a PQI export from a SuperBlob. Convert takes the row count from the first measures,
 * harmonics, unbalance or flicker observation, fills one PQIRegistro per row from observations of
 * those kinds, and writes the result through WriteToFile. Each row takes its timestamp from the
 * first qualifying observation in list order, and that same observation is later passed in for the
 * validity field. The field readers such as GetConjuntoFasesNeutro, GetHarmonicsComponents and
 * GetTimestamp come from BlobFromXMLBase. Any exception during conversion or writing makes Convert
 * return false instead of propagating.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using static DorroVik.Utils;
using static DorroVik.Data.SuperBlob;
using QEE761;

namespace DorroVik.Applications
{
    /// <summary>
    /// Classe responsável por converter um SuperBlob em uma instancia de PQI
    /// PQI, do PQI aciona os métodos do BlobFromXMLBase para a conversão da classe em XML.
    /// </summary>
    internal class BlobFromXMLPQI : BlobFromXMLBase
    {
        /// <summary>
        /// Holds the PQI being built; Convert replaces its Parametros and, when there are rows, its
        /// Registros, then hands it to WriteToFile.
        /// </summary>
        public PQI Exportation { get; set; }
        public BlobFromXMLPQI(Data.SuperBlob _blob, XMLFileExportInfo info) : base(info)
        {
            // Convert reads all observations from this field, so it must be assigned before
            // Convert is called.
            blob = _blob;
            Exportation = new PQI();
        }

        public override bool Convert()
        {
            try
            {
                List<Data.ObservationBase> obsList = blob.Observations;
                // If the blob has no observation of these four kinds, FirstOrDefault yields null
                // and reading RowsCount throws, which the catch turns into false. Only the first
                // matching observation sets the row count; the same row index r is then used
                // against every other observation.
                int rowsCount = obsList
                                .FirstOrDefault(x => x.ObservationType == Data.ObservationType.Measures ||
                                                     x.ObservationType == Data.ObservationType.Harmonics ||
                                                     x.ObservationType == Data.ObservationType.Unbalance ||
                                                     x.ObservationType == Data.ObservationType.Flicker)
                                .RowsCount;

                // Parameters are set even when there are no rows, so a blob with zero rows still
                // produces a file with parameters and no Registros.
                Exportation.Parametros = GetDefaultParameters();

                if (rowsCount > 0)
                {
                    PQIRegistro[] registros = new PQIRegistro[rowsCount];
                    // Reset for each row so the timestamp is taken once per row, from the first
                    // qualifying observation met in obsList order.
                    bool timestampAdded = false;
                    for (int r = 0; r < rowsCount; r++)
                    {
                        registros[r] = new PQIRegistro();
                        timestampAdded = false;
                        Data.ObservationBase timestampObs = null;
                        foreach (var obs in obsList)
                        {
                            // Flicker observations take part only here: they can supply the
                            // timestamp, but no measured fields are read from them.
                            if (obs.ObservationType == Data.ObservationType.Measures ||
                                obs.ObservationType == Data.ObservationType.Harmonics ||
                                obs.ObservationType == Data.ObservationType.Unbalance ||
                                obs.ObservationType == Data.ObservationType.Flicker)
                            {
                                if (!timestampAdded) {
                                    registros[r].Intervalo = GetTimestamp(r, obs);
                                    registros[r].IntervaloSpecified = true;
                                    timestampObs = obs;
                                    timestampAdded = true;
                                    
                                }
                            }

                            // If the blob holds several observations of the same kind, each
                            // overwrites the fields set by the previous one, so the last one in
                            // list order wins.
                            if (obs.ObservationType == Data.ObservationType.Measures)
                            {
                                registros[r].CorrenteMaxima = GetConjuntoFasesNeutro(r, new string[] { "MaxIa", "MaxIb", "MaxIc" }, obs);
                                registros[r].CorrenteMinima = GetConjuntoFasesNeutro(r, new string[] { "MinIa", "MinIb", "MinIc" }, obs);
                                registros[r].CorrenteMedia = GetConjuntoFasesNeutro(r, new string[] { "AvgIa", "AvgIb", "AvgIc" }, obs);
                                registros[r].FatorDePotencia = GetConjuntoFasesTotalizador(r, new string[] { "AvgPFa", "AvgPFb", "AvgPFc", "AvgPF" }, obs);
                                registros[r].PotenciaAtiva = GetConjuntoFasesTotalizador(r, new string[] { "PanAvg", "PbnAvg", "PcnAvg", "Pavg" }, obs);
                                registros[r].PotenciaReativa = GetConjuntoFasesTotalizador(r, new string[] { "QanAvg", "QbnAvg", "QcnAvg", "Qavg" }, obs);
                                registros[r].PotenciaAparente = GetConjuntoFasesTotalizador(r, new string[] { "SanAvg", "SbnAvg", "ScnAvg", "Savg" }, obs);
                            }
                            else if (obs.ObservationType == Data.ObservationType.Harmonics)
                            {
                                registros[r].DistorcaoHarmonicaTotal = new DistorcaoHarmonicaTotal()
                                {
                                    Total = GetConjuntoFases(r, new string[] { "THDIaAvg", "THDIbAvg", "THDIcAvg" }, obs),
                                    ComponentesImpares = GetConjuntoFases(r, new string[] { "THDoIaAvg", "THDoIbAvg", "THDoIcAvg" }, obs),
                                    ComponentesPares = GetConjuntoFases(r, new string[] { "THDeIaAvg", "THDeIbAvg", "THDeIcAvg" }, obs),
                                    ComponentesMultiplasDeTres = GetConjuntoFases(r, new string[] { "THD3IaAvg", "THD3IbAvg", "THD3IcAvg" }, obs)
                                };

                                // Each phase reads its individual harmonic components for row r
                                // through GetHarmonicsComponents, using the same group name and a
                                // per-phase suffix.
                                registros[r].DistorcaoHarmonicaIndividual = new DistorcaoHarmonicaIndividual()
                                {
                                    FaseA = GetHarmonicsComponents(obs, "HarmI", "ChAavg", r),
                                    FaseB = GetHarmonicsComponents(obs, "HarmI", "ChBavg", r),
                                    FaseC = GetHarmonicsComponents(obs, "HarmI", "ChCavg", r)
                                };
                            }
                            else if(obs.ObservationType == Data.ObservationType.Unbalance)
                            {
                                // Null when the observation lacks the IUnbAvgNeg header, which
                                // leaves this field unset for the row.
                                registros[r].DesequilibrioDeCorrente = GetDesequilibrioCorrente(r, obs);
                            }
                        }

                        // Validity is written only when the export was asked to include it.
                        // Otherwise RegistroValidoSpecified stays false. _validRegExport is
                        // assigned in GetHarmonicsComponents, which has run for this row by this
                        // point.
                        if(_validRegExport)
                        {
                            // timestampObs is the observation that supplied this row's timestamp.
                            // It could only be null if no observation qualified, which cannot
                            // happen here because rowsCount came from such an observation.
                            registros[r].RegistroValido = GetValidationRegister(r, timestampObs);
                            registros[r].RegistroValidoSpecified = true;
                        }
                    }

                    Exportation.Registros = registros;
                }
                // The file is written whether or not any rows were produced.
                WriteToFile(XMLFileType.PQI, Exportation);
                return true;

            }
            catch
            {

                return false;
            }

        }

        /// <summary>
        /// Builds the current-unbalance element for one row from the IUnbAvgNeg column. It returns
        /// null when the observation has no such header, so the caller leaves the field empty.
        /// </summary>
        public DesequilibrioDeCorrente GetDesequilibrioCorrente(int row, Data.ObservationBase obs)
        {
            Log.Header header = obs.GetHeaderByName("IUnbAvgNeg");
            if (header == null) return null;

            // The value goes through Utils.ToDecimalAvoidNaN. Its Specified flag is set to true,
            // so the element is marked present whenever the header exists, whatever the stored
            // value.
            return new DesequilibrioDeCorrente()
            {
                SequenciaNegativa = Utils.ToDecimalAvoidNaN(obs.GetObject(header, row)),
                SequenciaNegativaSpecified = true
            };
        }
    }
}
