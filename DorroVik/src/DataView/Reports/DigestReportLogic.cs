/*
 * Builds the digest report's tables from a recording: min/max/average rows for measured and
 * harmonic quantities, energy totals with a total power factor, and average consumption rates.
 * InitializeLogic drives the loading. Each loader first calls blob.Select, which sets the
 * observation that GetCurrentObservation later returns, so a loader's helpers must run after its
 * Select. Header names are built from base names, grouped into Avg/Min/Max sets, and each set's
 * records are sorted to pick the three lowest and three highest values with their timestamps.
 * IsLogBindedEnergy decides whether energy is summed or taken as a last-minus-first difference.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using DorroVik.Data;
using DorroVik.DataView.Tables;
using DorroVik.Log;
using static DorroVik.MemoriaMassa.MemoriaMassaM500;
using DorroVik.Properties;

namespace DorroVik.DataView.Reports
{
    using Header = DorroVik.Log.Header;

    public class DigestReportLogic : PowerReportLogic
    {
        /// <summary>
        /// How many extreme rows each quantity shows on each side. CreateMinMaxItems passes it to
        /// DigestReportQuantity and fills MinimumValue and MaximumValue at indexes 0 to 2. Totals
        /// and averages rows pass 0 instead.
        /// </summary>
        private const int NUMBER_OF_MINMAX_VALUES = 3;
        /// <summary>
        /// Text shown in place of any value that is NaN or has no record behind it.
        /// </summary>
        private const string NO_VALUE = "---";

        public List<DigestReportQuantity> Quantities { get; set; }
        public List<DigestReportQuantity> Totals { get; set; }
        public List<DigestReportQuantity> Averages { get; set; }
        /// <summary>
        /// Set when at least one row came from a single-header group, whose title gets a leading
        /// "*". It is only ever OR-ed to true, so it stays true across Refresh calls.
        /// </summary>
        public bool ShowAsteriskNote { get; private set; }
        public PowerReport.Data.Table AreaInfo { get; set; }

        /// <summary>
        /// Base names for Prefix mode, where each becomes Avg/Min/Max plus the name. For example,
        /// "Van" gives AvgVan, MinVan and MaxVan.
        /// </summary>
        private String[] _minMaxFields = new String[]
                                             {"Van",   "Vbn",   "Vcn",    "Uab",   "Ubc",    "Uca",    "Ia",     "Ib",     "Ic",    "PFa",   "PFb",   "PFc",   
                                              "Pan",   "PanAvg","Pbn",    "PbnAvg","Pcn",    "PcnAvg", "Qan",    "QanAvg", "Qbn",   "QbnAvg","Qcn",   "QcnAvg",
                                              "San",   "SanAvg","Sbn",    "SbnAvg","Scn",    "ScnAvg"};

        /// <summary>
        /// Templates for Infix mode, where {0} takes "avg", "min" or "max". With an empty string,
        /// {0} gives the plain name, so "THD{0}Va" falls back to "THDVa".
        /// </summary>
        private String[] _thds = new String[]
                                     {"THD{0}Va",  "THD{0}Vb",   "THD{0}Vc",   "THD{0}Van",  "THD{0}Vbn",  "THD{0}Vcn",  "THD{0}Ia",   "THD{0}Ib",    "THD{0}Ic",
                                      "THDVa{0}",  "THDVb{0}",   "THDVc{0}",   "THDoVa{0}",  "THDoVb{0}",  "THDoVc{0}",  "THDeVa{0}",  "THDeVb{0}",   "THDeVc{0}",
                                      "THD3Va{0}", "THD3Vb{0}",  "THD3Vc{0}",  "THDIa{0}",   "THDIb{0}",   "THDIc{0}",   "THDoIa{0}",  "THDoIb{0}",   "THDoIc{0}",
                                      "THDeIa{0}", "THDeIb{0}",  "THDeIc{0}",  "THD3Ia{0}",  "THD3Ib{0}",  "THD3Ic{0}"
                                     };

        private String[] _totals = new String[] {"P", "Q", "S", "Pavg", "Qavg", "Savg"};

        /// <summary>
        /// The order matters to CreateTotalsItems. "Ph" and "Qh" come before the names that contain
        /// them, so a direct total is recorded before any partial sums are added.
        /// </summary>
        private String[] _energies = new String[] {"Ph", "Phfwd", "Phrev", "Qh", "Qhfwdi", "Qhrevi", "Qhfwdc", "Qhrevc", "Sh"};

        /// <summary>
        /// Suffixes of the per-phase columns that hold the inductive/capacitive tag of the PF
        /// minimum and maximum. They are read as "Min" plus the suffix and "Max" plus the suffix.
        /// </summary>
        private String[] _PFType = new String[] { "LCa", "LCb", "LCc" };
             
        /// <summary>
        /// Scratch storage shared between CreateTotalsItems and CalculateTotalPowerFactor. Index 0
        /// collects the "Ph" energy and index 1 the "Qh" energy. It is cleared at the start of
        /// every totals pass.
        /// </summary>
        private float[] _directEnergies = new float[2];

        public DigestReportLogic(SuperBlob blob)
            :base(blob)
        {

        }

        /// <summary>
        /// Fills all report lists. It needs the recording to carry measures or harmonics, and it
        /// throws FormatException when neither is present. It also throws when both Quantities and
        /// Totals come out empty. Averages is not part of that check.
        /// </summary>
        protected override void InitializeLogic()
        {
            if((blob.AvailableObservations & ObservationType.Measures) == ObservationType.Measures ||
                (blob.AvailableObservations & ObservationType.Harmonics) == ObservationType.Harmonics)
            {
                Quantities = LoadQuantities();
                Totals = LoadTotals();
                Averages = LoadAverages();
                // The -1 and false are passed to PowerReportUtils.CreateAreaInfo as they stand.
                AreaInfo = PowerReportUtils.CreateAreaInfo(blob, -1, false);

                if (Totals.Count == 0 && Quantities.Count == 0)
                {
                    throw new FormatException();
                }
            }
            else
            {
                throw new FormatException();
            }
        }

        /// <summary>
        /// Derives average consumption rates from the "Ph" column over the span between the first
        /// and last register. For example, 48 over 172800 s (two days) gives 1/3600 per second,
        /// which becomes 24 per day, 1 per hour and about 0.0167 per minute.
        /// </summary>
        private List<DigestReportQuantity> LoadAverages()
        {
            List<DigestReportQuantity> item = new List<DigestReportQuantity>();
            // The return value of Select is not checked here, so the "Ph" lookup runs against
            // whatever observation is current afterwards.
            blob.Select(ObservationType.Measures);
            ObservationBase obs = blob.GetCurrentObservation();
            
            FloatConverter converter = new FloatConverter();
                   
            if (obs.HasHeader("Ph", true))
            {
                TimeSpan deltaTime = obs.LastRegister.Subtract(obs.FirstRegister); 
                Header h = obs.GetHeaderByName("Ph");

                float value;

                try
                {
                    // Per-interval energy is summed. An accumulating register instead uses its
                    // last reading minus its first, so 100, 150, 175 gives 75.
                    if (IsLogBindedEnergy())
                    {
                        value = obs.GetAllObjects(h).Cast<float>().Sum();
                    }
                    else
                    {
                        value = obs.GetAllObjects(h).Cast<float>().Last() - obs.GetAllObjects(h).Cast<float>().First();    
                    }
                }
                catch
                {
                    // Any failure, such as First or Last on an empty series or a failed float
                    // cast, makes every rate below show NO_VALUE.
                    value = Single.NaN;
                }
                    
                // The rates are added only when the "Ph" header is visible. Otherwise the list
                // stays empty.
                if(h.IsVisible)
                {
                    //Energia em kWh -> consumo em kW
                    float consumosecond = (value) / (float)deltaTime.TotalSeconds;
                    
                    item.Add(new DigestReportQuantity(0)
                    {
                        QuantityTitle = Utils.StringLocalizavel("REPORT_ConsumoMedioDia"),
                        AverageValue = float.IsNaN(consumosecond) ? NO_VALUE : (String)converter.Convert(consumosecond * 60 * 60 * 24, null, null, CultureInfo.CurrentCulture)
                    });

                    item.Add(new DigestReportQuantity(0)
                    {
                        QuantityTitle = Utils.StringLocalizavel("REPORT_ConsumoMedioHora"),
                        AverageValue = float.IsNaN(consumosecond) ? NO_VALUE : (String)converter.Convert(consumosecond * 60 * 60, null, null, CultureInfo.CurrentCulture)
                    });
                    
                    item.Add(new DigestReportQuantity(0)
                    {
                        QuantityTitle = Utils.StringLocalizavel("REPORT_ConsumoMedioMinuto"),
                        AverageValue = float.IsNaN(consumosecond) ? NO_VALUE : (String)converter.Convert(consumosecond * 60, null, null, CultureInfo.CurrentCulture)
                    });
                }
            }
            
            return item;
        }

        /// <summary>
        /// Collects min/max rows for measured quantities and for harmonics. Each block runs only
        /// when Select succeeds and the matching Aneel setting is on. Harmonics selection comes
        /// second, so the THD lookups read the harmonics observation.
        /// </summary>
        private List<DigestReportQuantity> LoadQuantities()
        {
            List<DigestReportQuantity> quantities = new List<DigestReportQuantity>();
                   
            if (blob.Select(ObservationType.Measures) && Aneel.Default.ShowMeasures)
            {
                quantities.AddRange(CreateMinMaxItems(FindMinMaxAvgFields(_minMaxFields, FindStatisticsHeadersMode.Prefix)));
            }
                    
            if(blob.Select(ObservationType.Harmonics) && Aneel.Default.ShowHarmonics)
            {
                quantities.AddRange(CreateMinMaxItems(FindMinMaxAvgFields(_thds, FindStatisticsHeadersMode.Infix)));

                // Picks every visible-or-not real-valued RMS harmonic series by its characteristic
                // rather than by name. These are later shown as single-header rows.
                String[] existentTHDs = blob.GetCurrentObservation().Headers.Where(x => x.QuantityCharacteristic == tagquantitycharacteristic.ID_QC_HRMS && x.PhysicalType == tagphysicaltype.ID_PHYS_TYPE_REAL4 && x.ValueType == tagvaluetype.ID_SERIES_VALUE_TYPE_VAL)
                        .Select(x => x.Name).ToArray();
                
                // When no plain-value series exists, series typed as averages are used instead.
                if (existentTHDs.Count() == 0)
                {
                    existentTHDs = blob.GetCurrentObservation().Headers.Where(x => x.QuantityCharacteristic == tagquantitycharacteristic.ID_QC_HRMS && x.PhysicalType == tagphysicaltype.ID_PHYS_TYPE_REAL4 && x.ValueType == tagvaluetype.ID_SERIES_VALUE_TYPE_AVG)
                        .Select(x => x.Name).ToArray();
                }

                //Quando é lido do PQM700 tensões medidas aparecem como harmônicos
                quantities.AddRange(CreateMinMaxItems(FindMinMaxAvgFields(existentTHDs, FindStatisticsHeadersMode.None)));
            }
                    
            return quantities;
        }

        /// <summary>
        /// Builds single-header min/max rows for the total powers, then energy rows, and ends with
        /// the total power factor. It runs only with measures selected and ShowTotals on.
        /// </summary>
        private List<DigestReportQuantity> LoadTotals()
        {
            List<DigestReportQuantity> totals = new List<DigestReportQuantity>();

            if (blob.Select(ObservationType.Measures) && Aneel.Default.ShowTotals)
            {
                totals.AddRange(CreateMinMaxItems(FindTotalsFields(_totals)));
                totals.AddRange(CreateTotalsItems(FindTotalsFields(_energies)));
            }

            return totals;
        }

        /// <summary>
        /// Expands a field into the header names looked up for it, ordered Avg, Min, Max. For
        /// example, "PFa" in PQ700_PF mode gives AvgPFa, MinPFaInd, MaxPFaInd, MinPFaCap and
        /// MaxPFaCap. Mode None returns the name itself.
        /// </summary>
        private String[] GetStatisticHeaders(String field, FindStatisticsHeadersMode mode)
        {
            switch(mode) 
	        {
                case FindStatisticsHeadersMode.Prefix:
                    return new String[] {"Avg" + field, "Min" + field, "Max" + field};
                case FindStatisticsHeadersMode.Infix:
                    return new String[] { String.Format(field, "avg"), String.Format(field, "min"), String.Format(field, "max") };
                case FindStatisticsHeadersMode.PQ700_PF:
                    return new String[] { "Avg" + field, "Min" + field + "Ind", "Max" + field + "Ind", "Min" + field + "Cap", "Max" + field + "Cap" };
                default:
                    return new String[] {field};
	        }
        }

        /// <summary>
        /// Returns the visible headers among the given names, keeping the input order. Names with
        /// no header are skipped.
        /// </summary>
        private Header[] FindTotalsFields(String[] fields)
        {
            List<Header> _headers = new List<Header>();
            ObservationBase observation = blob.GetCurrentObservation();

            for(int i = 0; i < fields.Length; i++)
            {
                if(observation.HasHeader(fields[i], true)) 
                {
                    Header h = observation.GetHeaderByName(fields[i]);

                    if(h.IsVisible)
                    {
                        _headers.Add(h);
                    }
                }
            }

            return _headers.ToArray();
        }

        /// <summary>
        /// Resolves each field to a header group. A group keeps the visible Avg/Min/Max headers
        /// found, as long as there are at least two. Otherwise it falls back to the plain name as
        /// one header, then to a five-header PF group. A field that matches none of these adds
        /// nothing.
        /// </summary>
        private Header[][] FindMinMaxAvgFields(String[] fields, FindStatisticsHeadersMode mode)
        {
            List<Header[]> _headers = new List<Header[]>();

            ObservationBase current = blob.GetCurrentObservation();

            for(int i = 0; i < fields.Length; i++)
            {
                // Missing and hidden headers are dropped, so a group may hold two entries such as
                // Avg and Max. The Avg, Min, Max order is kept.
                Header[] superHeader = GetStatisticHeaders(fields[i], mode).Select(x => current.GetHeaderByName(x, false)).Where(x => x != null && x.IsVisible).ToArray();

                if (superHeader.Length > 1)
                {
                    _headers.Add(superHeader);
                }
                else
                {
                    // In Infix mode, the template with an empty slot gives the plain name. In
                    // other modes, the field is used directly.
                    Header h = current.GetHeaderByName(mode == FindStatisticsHeadersMode.Infix ?
                        String.Format(fields[i], string.Empty) : fields[i]);

                    if(h != null && h.IsVisible)
                    {
                        _headers.Add(new Header[] {h});
                    }
                    else
                    {
                        Header[] h_LC = GetStatisticHeaders(fields[i], FindStatisticsHeadersMode.PQ700_PF)
                            .Select(x => current.GetHeaderByName(x, false)).ToArray();

                        // The PF group is taken only when all five headers exist and are visible.
                        // That makes length 5 a reliable sign of a PF group later.
                        if(h_LC.All(x => x != null && x.IsVisible))
                        {
                            _headers.Add(h_LC);
                        }
                    }
                }
            }

            return _headers.ToArray();
        }
        
        /// <summary>
        /// Wraps each header in its own one-element group, so every row built from this overload
        /// gets the "*" mark.
        /// </summary>
        private IEnumerable<DigestReportQuantity> CreateMinMaxItems(Header[] headers)
        {
            return CreateMinMaxItems(headers.Select(x => new Header[] {x}).ToArray());
        }

        /// <summary>
        /// Turns each header group into report rows. The group length sets the roles: 1 means one
        /// header plays every role, 2 means average plus a min or a max, 3 means Avg/Min/Max, and 5
        /// means a PF group that yields an inductive row and a capacitive row.
        /// </summary>
        private IEnumerable<DigestReportQuantity> CreateMinMaxItems(Header[][] _headers)
        {
            List<DigestReportQuantity> items = new List<DigestReportQuantity>();
            ObservationBase observation = blob.GetCurrentObservation();
            FloatConverter converter = new FloatConverter();

            // Harmonic orders selected in the settings, used to drop single harmonic series that
            // fall outside the range.
            List<Int32> harmonicOrders = Utils.SelectRange(Aneel.Default.HarmonicsRange);

            foreach (Header[] h in _headers)
            {
                //Tratamento para harmônicas
                if (h.Count() == 1)
                {
                    if (Aneel.Default.ShowHarmonics && h[0].QuantityCharacteristic == tagquantitycharacteristic.ID_QC_HRMS)
                    {
                        // A channel frequency whose text splits into three parts on '_' has its
                        // third part read as the order. For example, "A_B_5" is order 5, and the
                        // series is skipped if 5 is not in harmonicOrders. Any other shape is
                        // kept.
                        String[] hNameSplit = h[0].ChannelFrequency.ToString().Split('_');
                        Int32 cleanHarmonicOrder = 0;
                        if (hNameSplit.Count() == 3 && Int32.TryParse(hNameSplit[2], out cleanHarmonicOrder)
                            && !harmonicOrders.Contains(cleanHarmonicOrder))
                            continue;
                    }
                }


                Header hAvg;
                Header hMin;
                Header hMax;
                Header hMinCap;
                Header hMaxCap;

                bool isPF = h.Length == 5;

                if (h.Count() == 1)
                {
                    hAvg = h[0];
                    hMin = h[0];
                    hMax = h[0];
                    hMinCap = h[0];
                    hMaxCap = h[0];
                }
                else if (h.Length == 2)
                {
                    hAvg = h[0];
                    // The second header is classified by its name. A "Min" prefix or "min" inside
                    // makes it the minimum; otherwise it is the maximum, and the missing side gets
                    // no records.
                    hMin = h[1].Name.StartsWith("Min") || h[1].Name.Contains("min") ? h[1] : null;
                    hMax = hMin == null ? h[1] : null;
                    hMinCap = null;
                    hMaxCap = null;
                }
                else
                {
                    if (isPF)
                    {
                        hAvg = h[0];
                        hMin = h[1];
                        hMax = h[2];
                        hMinCap = h[3];
                        hMaxCap = h[4];
                    }
                    else
                    {
                        hAvg = h[0];
                        hMin = h[1];
                        hMax = h[2];
                        // For non-PF groups, the capacitive slots only get a placeholder. They are
                        // read only when isPF is true.
                        hMinCap = h[0];
                        hMaxCap = h[0];
                    }
                }

                List<Object> avgQuantities = observation.GetAllObjects(hAvg);

                // When DigestShowHarmAbove is on, a harmonic row appears only if at least one
                // average value exceeds DigestHarmAbove.
                if (h[0].QuantityCharacteristic == tagquantitycharacteristic.ID_QC_HRMS && Aneel.Default.DigestShowHarmAbove)
                {
                    Int32 count = 0;
                    foreach (Object d in avgQuantities)
                    {
                        if (Convert.ToDouble(d) > Aneel.Default.DigestHarmAbove)
                            count++;
                    }

                    if (count == 0)
                        continue;
                }

                // Records are sorted ascending by the column, with NaN values removed. The first
                // entries are the minima and the last are the maxima. A list is reused when it is
                // the same header object as the average column.
                List<LogRecord> avgOrderRecords = observation.Records.OrderBy(x => x.Data[hAvg.PositionInRawData]).Where(x => !float.IsNaN((Single)x.Data[hAvg.PositionInRawData])).ToList();
                List<LogRecord> minOrderRecords = hMin == null ? new List<LogRecord>() : ((Object)hMin == (Object)hAvg) ? avgOrderRecords :
                                        observation.Records.OrderBy(x => x.Data[hMin.PositionInRawData]).Where(x => !float.IsNaN((Single)x.Data[hMin.PositionInRawData])).ToList();
                List<LogRecord> maxOrderRecords = hMax == null ? new List<LogRecord>() : ((Object)hMax == (Object)hAvg) ? avgOrderRecords :
                                        observation.Records.OrderBy(x => x.Data[hMax.PositionInRawData]).Where(x => !float.IsNaN((Single)x.Data[hMax.PositionInRawData])).ToList();


                List<LogRecord> minCapRecords = new List<LogRecord>();
                List<LogRecord> maxCapRecords = new List<LogRecord>();
                
                if (isPF)
                {
                    minCapRecords = ((Object)hMinCap == (Object)hAvg) ? avgOrderRecords :
                                                        observation.Records.OrderBy(x => x.Data[hMinCap.PositionInRawData]).Where(x => !float.IsNaN((Single)x.Data[hMinCap.PositionInRawData])).ToList();
                    maxCapRecords = ((Object)hMaxCap == (Object)hAvg) ? avgOrderRecords :
                                                        observation.Records.OrderBy(x => x.Data[hMaxCap.PositionInRawData]).Where(x => !float.IsNaN((Single)x.Data[hMaxCap.PositionInRawData])).ToList();
                }

                // PF[0], PF[1] and PF[2] are the LCa, LCb and LCc groups in that order, holding the
                // Min and Max headers at indexes 1 and 2, or null where a header is missing.
                Header[][] PF = !isPF ? _PFType.Select(x => new Header[] { null, observation.GetHeaderByName("Min" + x, false), observation.GetHeaderByName("Max" + x, false) }).ToArray() : null;
                // These stay placeholders unless the average column is AvgPFa, AvgPFb or AvgPFc.
                Header hMinPFType = new Header();
                Header hMaxPFType = new Header();
                bool PFCatHarmonic = false;
                if (!isPF)
                {
                    switch (hAvg.Name)
                    {
                        case "AvgPFa":
                            hMinPFType = PF[0][1];
                            hMaxPFType = PF[0][2];
                            PFCatHarmonic = true;
                            break;
                        case "AvgPFb":
                            hMinPFType = PF[1][1];
                            hMaxPFType = PF[1][2];
                            PFCatHarmonic = true;
                            break;
                        case "AvgPFc":
                            hMinPFType = PF[2][1];
                            hMaxPFType = PF[2][2];
                            PFCatHarmonic = true;
                            break;
                        default:
                            break;
                    }
                    // The L/C tag is appended only when both tag columns for that phase exist and
                    // are visible.
                    PFCatHarmonic = PFCatHarmonic && hMinPFType != null && hMaxPFType != null && hMinPFType.IsVisible && hMaxPFType.IsVisible;
                }
                
                DigestReportQuantity quantitiesResultMinMax = new DigestReportQuantity(NUMBER_OF_MINMAX_VALUES);
                DigestReportQuantity quantitiesResultMinMaxCap = new DigestReportQuantity(NUMBER_OF_MINMAX_VALUES);

                String unit = hAvg.Unit;
                quantitiesResultMinMax.QuantityTitle = String.IsNullOrEmpty(unit) ? hAvg.Description : String.Format("{0} [{1}]", hAvg.Description, unit);


                // Fills the three lowest values in ascending order. Missing records show NO_VALUE
                // for both value and time.
                for (Int32 i = 0; i < NUMBER_OF_MINMAX_VALUES; i++)
                {
                    LogRecord currentMin = minOrderRecords.ElementAtOrDefault(i);
                    Single minValue = currentMin != null ? (Single)currentMin.Data[hMin.PositionInRawData] : Single.NaN;
                    quantitiesResultMinMax.MinimumValue[i] = float.IsNaN(minValue) ? NO_VALUE : (String)converter.Convert(minValue, null, null, CultureInfo.CurrentCulture);

                    if (!float.IsNaN(minValue))
                    {
                        // The tag is read from the same record as the minimum, so it matches that
                        // timestamp. Rows from a PF group's inductive columns get " i" instead.
                        quantitiesResultMinMax.MinimumValue[i] = PFCatHarmonic ? quantitiesResultMinMax.MinimumValue[i] + PFType(currentMin.Data[hMinPFType.PositionInRawData]) : (isPF ? quantitiesResultMinMax.MinimumValue[i] + " i" : quantitiesResultMinMax.MinimumValue[i]);
                    }
                    quantitiesResultMinMax.MinimumTime[i] = currentMin != null ? currentMin.TimeStamp.ToString() : NO_VALUE;
                }

                Int32 j = NUMBER_OF_MINMAX_VALUES;

                // Walks the last three sorted records and writes them backwards, so index 0 holds
                // the largest value. With 10 records, i runs 7, 8, 9 into j 2, 1, 0. With 2
                // records, i starts at -1, and ElementAtOrDefault yields null there, so slot 2
                // shows NO_VALUE.
                for (Int32 i = maxOrderRecords.Count - NUMBER_OF_MINMAX_VALUES; i < maxOrderRecords.Count; i++)
                {
                    j--;
                    LogRecord currentMax = maxOrderRecords.ElementAtOrDefault(i);
                    Single maxValue = currentMax != null ? (Single)currentMax.Data[hMax.PositionInRawData] : Single.NaN;
                    quantitiesResultMinMax.MaximumValue[j] = float.IsNaN(maxValue) ? NO_VALUE : (String)converter.Convert(maxValue, null, null, CultureInfo.CurrentCulture);
                    if (!float.IsNaN(maxValue))
                    {
                        quantitiesResultMinMax.MaximumValue[j] = PFCatHarmonic ? quantitiesResultMinMax.MaximumValue[j] + PFType(currentMax.Data[hMaxPFType.PositionInRawData]) : (isPF ? quantitiesResultMinMax.MaximumValue[j] + " i" : quantitiesResultMinMax.MaximumValue[j]);
                    }
                    quantitiesResultMinMax.MaximumTime[j] = currentMax != null ? currentMax.TimeStamp.ToString() : NO_VALUE;
                }

                if (isPF)
                {
                    // The capacitive row's title puts the unit after a space, not in brackets.
                    quantitiesResultMinMaxCap.QuantityTitle = string.IsNullOrEmpty(unit)
                                                                  ? hAvg.Description
                                                                  : String.Format("{0} {1}", hAvg.Description, unit);

                    for (Int32 i = 0; i < NUMBER_OF_MINMAX_VALUES; i++)
                    {
                        LogRecord currentMin = minCapRecords.ElementAtOrDefault(i);
                        Single minValue = currentMin != null ? (Single)currentMin.Data[hMinCap.PositionInRawData] : Single.NaN;
                        quantitiesResultMinMaxCap.MinimumValue[i] = float.IsNaN(minValue) ? NO_VALUE : (String)converter.Convert(minValue, null, null, CultureInfo.CurrentCulture) + " c";
                        quantitiesResultMinMaxCap.MinimumTime[i] = currentMin != null ? currentMin.TimeStamp.ToString() : NO_VALUE;
                    }

                    Int32 jCap = maxCapRecords.Count;
                    Int32 KCap = NUMBER_OF_MINMAX_VALUES;

                    // Same reverse fill as the main maxima, so a list shorter than three leaves
                    // the last slots as NO_VALUE.
                    for (Int32 i = jCap - NUMBER_OF_MINMAX_VALUES; i < jCap; i++)
                    {
                        KCap--;
                        LogRecord currentMax = maxCapRecords.ElementAtOrDefault(i);
                        Single maxValue = currentMax != null ? (Single)currentMax.Data[hMaxCap.PositionInRawData] : Single.NaN;
                        quantitiesResultMinMaxCap.MaximumValue[KCap] = float.IsNaN(maxValue) ? NO_VALUE : (String)converter.Convert(maxValue, null, null, CultureInfo.CurrentCulture) + " c";
                        quantitiesResultMinMaxCap.MaximumTime[KCap] = currentMax != null ? currentMax.TimeStamp.ToString() : NO_VALUE;
                    }
                }

                var avgData = avgQuantities.Where(x => !Single.IsNaN((Single)x));

                List<float> valoresAbsolutosPF = new List<float>(); 
                float valorMedioPF = 0;

                if (avgData.Count() > 0)
                {
                    // Power factor averages use absolute values so that signs do not cancel. For
                    // example, -0.9 and 0.8 average to 0.85 instead of -0.05.
                    if (hAvg.Name == "AvgPFa"|| hAvg.Name == "AvgPFb"|| hAvg.Name == "AvgPFc")
                    {
                        foreach (var data in avgData)
                        {
                            float valorPF = (Single)data > 0 ? (Single)data: -(Single)data;
                            valoresAbsolutosPF.Add(valorPF);
                        }
                        valorMedioPF = valoresAbsolutosPF.Average();
                        quantitiesResultMinMax.AverageValue = (String)converter.Convert(valorMedioPF, null, null, CultureInfo.CurrentCulture);
                    }
                    else
                    {
                        quantitiesResultMinMax.AverageValue = (String)converter.Convert(avgData.Average(x => (Single)x), null, null, CultureInfo.CurrentCulture);
                    }
                    
                }
                else
                {
                    quantitiesResultMinMax.AverageValue = NO_VALUE;
                }

                // Both rows of a PF pair show the same average.
                quantitiesResultMinMaxCap.AverageValue = quantitiesResultMinMax.AverageValue;

                // Single-header rows get a "* " prefix. Other rows get a leading space, so titles
                // line up.
                quantitiesResultMinMax.QuantityTitle = String.Format("{0} {1}", h.Count() == 1 ? "*" : String.Empty, quantitiesResultMinMax.QuantityTitle);

                ShowAsteriskNote |= h.Count() == 1;

                items.Add(quantitiesResultMinMax);

                if (isPF)
                {
                    items.Add(quantitiesResultMinMaxCap);
                }
            }

            return items;
        }

        /// <summary>
        /// Reads the object's "Valor" property through reflection and parses its text as a
        /// CaracteristicaFPM500 name. IND, CAP and RES map to " i", " c" and " r", and other
        /// members map to an empty string. Text that names no member makes Enum.Parse throw.
        /// </summary>
        private string PFType(object data)
        {
            string valorData = data.GetType().GetProperty("Valor").GetValue(data, null).ToString();
            CaracteristicaFPM500 LorC = (CaracteristicaFPM500)Enum.Parse(typeof(CaracteristicaFPM500), valorData);
            switch(LorC)
            {
                case CaracteristicaFPM500.IND:
                    return " i";
                case CaracteristicaFPM500.CAP:
                    return " c";
                case CaracteristicaFPM500.RES:
                    return " r";
                default:
                    return "";
            }

        }


        /// <summary>
        /// Returns the population standard deviation as a percentage of the mean. For example,
        /// values 9 and 11 have mean 10 and deviation 1, giving 10.
        /// </summary>
        private double StandardDeviation(IEnumerable<float> values)
        {
            float avg = values.Average();
            return (100 * (Math.Sqrt(values.Average(v => Math.Pow(v - avg, 2)))) / avg);
        }

        /// <summary>
        /// Makes one row per energy header with its delta, then appends the total power factor
        /// computed from the deltas. The deltas are also collected into _directEnergies.
        /// </summary>
        private IEnumerable<DigestReportQuantity> CreateTotalsItems(Header[] list)
        {
            FloatConverter converter = new FloatConverter();

            List<DigestReportQuantity> items = new List<DigestReportQuantity>();
            ObservationBase observation = blob.GetCurrentObservation();

            bool foundFwdEnergy = false;
            bool foundInductiveReactiveEnergy = false;
            // The field is shared across Refresh calls, so old sums must be cleared first.
            Array.Clear(_directEnergies, 0, _directEnergies.Length);

            foreach (Header h in list)
            {
                List<object> quantity = observation.GetAllObjects(h);
                float last;
                float first;
                
                if(!IsLogBindedEnergy())
                {
                    // For an accumulating register, the delta is the last reading minus the first.
                    // An empty series makes First and Last throw here.
                    last = (float) quantity.Last();
                    first = (float) quantity.First();    
                }
                else
                {
                    // For log-bound energy, first stays 0 and last becomes the sum, so the delta
                    // below equals the sum.
                    first = 0;
                    last = 0;
                    for (int i = 0; i < quantity.Count; i++)
                    {
                        last += (float)quantity[i];
                    }
                }
                
                DigestReportQuantity itemToAdd = new DigestReportQuantity(0);

                string unit = h.Unit;

                itemToAdd.QuantityTitle = string.IsNullOrEmpty(unit) ? h.Description : String.Format("{0} [{1}]", h.Description, h.Unit);
                float data = (last - first);
                itemToAdd.AverageValue = !float.IsNaN(data) ? (String)converter.Convert(data, null, null, CultureInfo.CurrentCulture) : NO_VALUE;
                
                items.Add(itemToAdd);

                // A direct "Ph" or "Qh" total replaces its slot and sets a flag. Once the flag is
                // set, later names containing "Ph" or "Qh", such as "Phfwd" or "Qhfwdi", are no
                // longer added to that slot. Without a direct total, those partial values are
                // summed instead.
                if (h.Name == "Ph")
                {
                    _directEnergies[0] = data;
                    foundFwdEnergy = true;
                }
                else if (h.Name == "Qh")
                {
                    _directEnergies[1] = data;
                    foundInductiveReactiveEnergy = true;
                }
                else
                {
                    if(!foundFwdEnergy && h.Name.Contains("Ph"))
                    {
                        _directEnergies[0] += data;
                    }
                    else if (!foundInductiveReactiveEnergy && h.Name.Contains("Qh"))
                    {
                        _directEnergies[1] += data;
                    }
                }
            }

            DigestReportQuantity totalPowerFactor = CalculateTotalPowerFactor();
            items.Add(totalPowerFactor);

            return items;
        }

        /// <summary>
        /// Computes P / sqrt(P² + Q²) from the collected energies. For example, P = 3 and Q = 4
        /// give 0.6. With both at 0, the result is NaN and shows "---".
        /// </summary>
        private DigestReportQuantity CalculateTotalPowerFactor()
        {
            FloatConverter converter = new FloatConverter();

            DigestReportQuantity itemToAdd = new DigestReportQuantity(0)
                                                 {QuantityTitle = Utils.StringLocalizavel("REPORT_TotalPowerFactor")};

            double data = _directEnergies[0] / Math.Sqrt( Math.Pow(_directEnergies[0], 2) + Math.Pow( _directEnergies[1], 2));
            
            itemToAdd.AverageValue = !double.IsNaN(data) ? (String)converter.Convert((float)data, null, null, CultureInfo.CurrentCulture) : "---";

            return itemToAdd;
        }

        /// <summary>
        /// Rebuilds every list from the current blob. It throws FormatException in the same cases
        /// as the first load.
        /// </summary>
        internal override void Refresh()
        {
            InitializeLogic();
        }
        
        /// <summary>
        /// True when energy columns are register readings, so deltas are last minus first rather
        /// than sums.
        /// </summary>
        public Boolean AreEnergiesAccumulated 
        {
            get 
            {
                return !IsLogBindedEnergy();
            }
        }

        /// <summary>
        /// Looks for the first product area header typed as IsLogBindedEnergy and treats its data
        /// as a yes/no flag. A match is either the localized yes string or "Yes".
        /// </summary>
        public Boolean IsLogBindedEnergy()
        {
            List<ProductHeaderData> headers = blob.ProductAreaHeaders;

            ProductHeaderData productAreaHeader;
            try
            {
                productAreaHeader = new ProductHeaderData(headers.Where(x => DorroVik.Log.Quantities.ProductAreaHeaderHandlers.Types[x.Header.HexValue] == DorroVik.Log.Quantities.ProductHeaderType.IsLogBindedEnergy).First().Header,
                headers.Where(x => DorroVik.Log.Quantities.ProductAreaHeaderHandlers.Types[x.Header.HexValue] == DorroVik.Log.Quantities.ProductHeaderType.IsLogBindedEnergy).First().Data);
            }
            catch
            {
                // Any exception, including First finding no matching header, means no such header.
                // The Aneel EnergyRegister setting then decides.
                productAreaHeader = null;
            }

            if (productAreaHeader != null)
            {
                if ((String)productAreaHeader.Data == Utils.StringLocalizavel("STRING_Sim") || (String)productAreaHeader.Data == "Yes")
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            else
            {
                return Aneel.Default.EnergyRegister;
            }   
        }
    }
}
