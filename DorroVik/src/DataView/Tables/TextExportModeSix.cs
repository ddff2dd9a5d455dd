/*
 * Exports the device's observations as text sections, each opened by a quoted label: "IDENTIF",
 * "PARAMET", "RESERVAD", "FALTAS", "ALTERAC", "GRANDEZ", and finally "FIM". ExportToTxt builds the
 * record rows first, because that pass fills the outage timestamp list and the count of recorded
 * quantities, which the outage and parameter sections print. Each record line has one cell per key
 * of _measuresHeadersFormat. A cell is read from the first observation of the column's type, using
 * the first header name, then the second, then zero. Event columns are formatted through
 * EnumObjectToString, which shares _currentFileHeader and _currentHasEvent with the row loop to
 * choose S or N and to collect outage times.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using DorroVik.Data;
using static DorroVik.MemoriaMassa.MemoriaMassaM500;
using DorroVik.Log.Quantities;

namespace DorroVik.DataView.Tables
{
    /// <summary>
    /// Relies on base members Rows, HeaderRow, Logic, SeparatorTXT, CurrentObservation,
    /// AppendWithSeparator and DataToString; it overrides the date and enum formatting used for
    /// cells.
    /// </summary>
    public class TextExportModeSix : TextExportModeAny
    {
        /// <summary>
        /// Maps each event column header to the flag mask that EnumObjectToString tests. A combined
        /// mask such as TemporarySag | TemporarySwell marks the column S when either flag is set.
        /// "Valido" has no entry here and is handled before the lookup.
        /// </summary>
        private readonly Dictionary<string, RecordVoltageEvents> _headerEvent = new Dictionary<string, RecordVoltageEvents>()
        {
                { "Falta", RecordVoltageEvents.Outage },
                { "ITT A", RecordVoltageEvents.TemporaryInterruption },
                { "VTT A", RecordVoltageEvents.TemporarySag | RecordVoltageEvents.TemporarySwell },
                { "ILT A", RecordVoltageEvents.LongDurationInterruption },
                { "IMT A", RecordVoltageEvents.MomentaryInterruption },
                { "VMT A", RecordVoltageEvents.MomentarySag | RecordVoltageEvents.MomentarySwell },
                { "ITT B", RecordVoltageEvents.TemporaryInterruption },
                { "VTT B", RecordVoltageEvents.TemporarySag | RecordVoltageEvents.TemporarySwell },
                { "ILT B", RecordVoltageEvents.LongDurationInterruption },
                { "IMT B", RecordVoltageEvents.MomentaryInterruption },
                { "VMT B", RecordVoltageEvents.MomentarySag | RecordVoltageEvents.MomentarySwell },
                { "ITT C", RecordVoltageEvents.TemporaryInterruption },
                { "VTT C", RecordVoltageEvents.TemporarySag | RecordVoltageEvents.TemporarySwell },
                { "ILT C", RecordVoltageEvents.LongDurationInterruption },
                { "IMT C", RecordVoltageEvents.MomentaryInterruption },
                { "VMT C", RecordVoltageEvents.MomentarySag | RecordVoltageEvents.MomentarySwell },
                { "FALTA A", RecordVoltageEvents.Outage },
                { "FALTA B", RecordVoltageEvents.Outage },
                { "FALTA C", RecordVoltageEvents.Outage }
        };

        /// <summary>
        /// Column definitions in output order: the header text maps to the first header name to
        /// read, a second header name, and the observation type that holds them.
        /// </summary>
        private Dictionary<string, (string, string, ObservationType)> _measuresHeadersFormat;
        /// <summary>
        /// Filled by GetRecordTable with the row time of every FALTA-type cell that had an event,
        /// deduplicated in ExportToTxt, then printed by UpdateOutageTable.
        /// </summary>
        private List<DateTime> _outageTimestamps;
        /// <summary>
        /// The header of the cell being formatted, written by GetRecordTable and read by
        /// EnumObjectToString to pick the event mask.
        /// </summary>
        private string _currentFileHeader;
        /// <summary>
        /// Result of the last event test in EnumObjectToString, read by GetRecordTable right after
        /// formatting a FALTA column.
        /// </summary>
        private bool _currentHasEvent;
        /// <summary>
        /// Number of columns whose header exists in their observation, counted on row 0 and printed
        /// in the second PARAMET line.
        /// </summary>
        private int _quantitiesRecorded;

        public TextExportModeSix(TableLogic logic, char separator) : base(logic, separator)
        {
            _measuresHeadersFormat = new Dictionary<string, (string avg, string pot, ObservationType type)>()
            {
                { "HORA\tDATA\tDIA", ("tsNow", string.Empty, ObservationType.Measures) },
                { "Va(V)",       ("AvgVaN", string.Empty, ObservationType.Measures) },
                { "Vb(V)",       ("AvgVbN", string.Empty, ObservationType.Measures) },
                { "Vc(V)",       ("AvgVcN", string.Empty, ObservationType.Measures) },
                { "Ia(A)",       ("AvgIa", string.Empty, ObservationType.Measures) },
                { "Ib(A)",       ("AvgIb", string.Empty, ObservationType.Measures) },
                { "Ic(A)",       ("AvgIc", string.Empty, ObservationType.Measures) },
                { "Is(A)",       ("NONE", string.Empty, ObservationType.Measures) },
                { "Wa(kw)",      ("PanAvg",  "Pan",   ObservationType.Measures) },
                { "Wb(kw)",      ("PbnAvg",  "Pbn",   ObservationType.Measures) },
                { "Wc(kw)",      ("PcnAvg",  "Pcn",   ObservationType.Measures) },
                { "Wt(kw)",      ("Pavg",    "P",     ObservationType.Measures) },
                { "Qa(kvar)",    ("QanAvg",  "Qan",   ObservationType.Measures) },
                { "Qb(kvar)",    ("QbnAvg",  "Qbn",   ObservationType.Measures) },
                { "Qc(kvar)",    ("QcnAvg",  "Qcn",   ObservationType.Measures) },
                { "Q(kvar)",     ("Qavg",    "Q",     ObservationType.Measures) },
                { "Qia(kvar)",   ("NONE", string.Empty, ObservationType.Measures) },
                { "Qib(kvar)",   ("NONE", string.Empty, ObservationType.Measures) },
                { "Qic(kvar)",   ("NONE", string.Empty, ObservationType.Measures) },
                { "Qit(kvar)",   ("NONE", string.Empty, ObservationType.Measures) },
                { "Qca(kvar)",   ("NONE", string.Empty, ObservationType.Measures) },
                { "Qcb(kvar)",   ("NONE", string.Empty, ObservationType.Measures) },
                { "Qcc(kvar)",   ("NONE", string.Empty, ObservationType.Measures) },
                { "Qct(kvar)",   ("NONE", string.Empty, ObservationType.Measures) },
                { "Sa(kVA)",     ("SanAvg",  "San",   ObservationType.Measures) },
                { "Sb(kVA)",     ("SbnAvg",  "Sbn",   ObservationType.Measures) },
                { "Sc(kVA)",     ("ScnAvg",  "Scn",   ObservationType.Measures) },
                { "St(kVA)",     ("Savg",    "S",     ObservationType.Measures) },
                { "FP/FD",       ("NONE", string.Empty, ObservationType.Measures) },
                { "FPa",         ("AvgPFa", string.Empty, ObservationType.Measures) },
                { "FPb",         ("AvgPFb", string.Empty, ObservationType.Measures) },
                { "FPc",         ("AvgPFc", string.Empty, ObservationType.Measures) },
                { "FPt",         ("AvgPF",  "PF",     ObservationType.Measures) },
                { "hVa(%)",      ("THDVaAvg", string.Empty, ObservationType.Harmonics) },
                { "hVb(%)",      ("THDVbAvg", string.Empty, ObservationType.Harmonics) },
                { "hVc(%)",      ("THDVcAvg", string.Empty, ObservationType.Harmonics) },
                { "hIa(%)",      ("THDIaAvg", string.Empty, ObservationType.Harmonics) },
                { "hIb(%)",      ("THDIbAvg", string.Empty, ObservationType.Harmonics) },
                { "hIc(%)",      ("THDIcAvg", string.Empty, ObservationType.Harmonics) },
                { "PstA",        ("FlickerPstVan", string.Empty, ObservationType.Flicker) },
                { "PstB",        ("FlickerPstVbn", string.Empty, ObservationType.Flicker) },
                { "PstC",        ("FlickerPstVcn", string.Empty, ObservationType.Flicker) },
                { "Vmax(V)",     ("NONE", string.Empty, ObservationType.Measures) },
                { "Vmin(V)",     ("NONE", string.Empty, ObservationType.Measures) },
                { "Imax(A)",     ("NONE", string.Empty, ObservationType.Measures) },
                { "tVmax(%)",    ("NONE", string.Empty, ObservationType.Measures) },
                { "tVmin(%)",    ("NONE", string.Empty, ObservationType.Measures) },
                { "tImax(%)",    ("NONE", string.Empty, ObservationType.Measures) },
                { "PltA",        ("FlickerPltVan", string.Empty, ObservationType.Flicker) },
                { "PltB",        ("FlickerPltVbn", string.Empty, ObservationType.Flicker) },
                { "PltC",        ("FlickerPltVcn", string.Empty, ObservationType.Flicker) },
                { "kvar-p/",     ("NONE", string.Empty, ObservationType.Measures) },
                { "Vab(V)",      ("AvgUab", string.Empty, ObservationType.Measures) },
                { "Vbc(V)",      ("AvgUbc", string.Empty, ObservationType.Measures) },
                { "Vca(V)",      ("AvgUca", string.Empty, ObservationType.Measures) },
                { "GtS(%)",      ("UnbAvgNeg", string.Empty, ObservationType.Unbalance) },
                { "Freq(Hz)",    ("FreqAvg", string.Empty, ObservationType.Measures) },
                { "Valido",      ("RecordValidation", string.Empty, ObservationType.Measures) },
                { "Falta",       ("RecordEventsVa", string.Empty, ObservationType.Measures) },
                { "VLT 3F",      ("NONE", string.Empty, ObservationType.Measures) },
                { "VMTs em VLT", ("NONE", string.Empty, ObservationType.Measures) },
                { "ITT 3F",      ("NONE", string.Empty, ObservationType.Measures) },
                { "VTT 3F",      ("NONE", string.Empty, ObservationType.Measures) },
                { "ILT 3F",      ("NONE", string.Empty, ObservationType.Measures) },
                { "ITT A",       ("RecordEventsVa", string.Empty, ObservationType.Measures) },
                { "VTT A",       ("RecordEventsVa", string.Empty, ObservationType.Measures) },
                { "ILT A",       ("RecordEventsVa", string.Empty, ObservationType.Measures) },
                { "IMT A",       ("RecordEventsVa", string.Empty, ObservationType.Measures) },
                { "VMT A",       ("RecordEventsVa", string.Empty, ObservationType.Measures) },
                { "ITT B",       ("RecordEventsVb", string.Empty, ObservationType.Measures) },
                { "VTT B",       ("RecordEventsVb", string.Empty, ObservationType.Measures) },
                { "ILT B",       ("RecordEventsVb", string.Empty, ObservationType.Measures) },
                { "IMT B",       ("RecordEventsVb", string.Empty, ObservationType.Measures) },
                { "VMT B",       ("RecordEventsVb", string.Empty, ObservationType.Measures) },
                { "ITT C",       ("RecordEventsVc", string.Empty, ObservationType.Measures) },
                { "VTT C",       ("RecordEventsVc", string.Empty, ObservationType.Measures) },
                { "ILT C",       ("RecordEventsVc", string.Empty, ObservationType.Measures) },
                { "IMT C",       ("RecordEventsVc", string.Empty, ObservationType.Measures) },
                { "VMT C",       ("RecordEventsVc", string.Empty, ObservationType.Measures) },
                { "FALTA A",     ("RecordEventsVa", string.Empty, ObservationType.Measures) },
                { "FALTA B",     ("RecordEventsVb", string.Empty, ObservationType.Measures) },
                { "FALTA C",     ("RecordEventsVc", string.Empty, ObservationType.Measures) },
            };
        }

        /// <summary>
        /// Resets the accumulated outage list and quantity counter, then writes every section in a
        /// fixed order and returns the lines as an array.
        /// </summary>
        public override string[] ExportToTxt()
        {
            _outageTimestamps = new List<DateTime>();
            _quantitiesRecorded = 0;

            // The header row always uses a tab, whatever SeparatorTXT is. The first key already
            // contains two tabs, so it yields three header cells, matching the three fields
            // DateTimeToString writes.
            foreach (string str in _measuresHeadersFormat.Keys)
            {
                AppendWithSeparator(HeaderRow, str, '\t');
            }

            // Must run before any section is written, since it fills _outageTimestamps and
            // _quantitiesRecorded. Its lines are kept aside and appended after the GRANDEZ header
            // row.
            List<string> recordRows = GetRecordTable();

            Rows.Add("\"IDENTIF \"");
            Rows.Add(SerialNumber);

            // The blank-line counts fix where each later label falls. Changing one shifts every
            // section that follows.
            RepeatAction(10, () => Rows.Add(""));

            Rows.Add("\"PARAMET \"");
            UpdateParametersTable();

            RepeatAction(8, () => Rows.Add(""));

            Rows.Add("\"RESERVAD \"");

            RepeatAction(11, () => Rows.Add(""));

            // One row can add the same time once for each of "Falta", "FALTA A", "FALTA B" and
            // "FALTA C", so Distinct keeps a single entry per timestamp.
            _outageTimestamps = _outageTimestamps.Distinct().ToList();
            UpdateOutageTable(_outageTimestamps);

            RepeatAction(1, () => Rows.Add(""));

            Rows.Add("\"ALTERAC  \"");

            RepeatAction(11, () => Rows.Add(""));

            Rows.Add("\"GRANDEZ  \"");
            Rows.Add(HeaderRow.ToString());
            Rows.AddRange(recordRows);

            Rows.Add("\"FIM      \"");

            return Rows.ToArray();
        }

        /// <summary>
        /// Produces time, date and the upper-cased abbreviated day name of the current culture,
        /// joined by tabs to match the three-part header key. The index argument is ignored.
        /// </summary>
        protected override string DateTimeToString(DateTime timestamp, int? index = null)
        {
            return string.Format("{0:HH:mm:ss}\t{1:dd/MM/yyyy}\t{2}", timestamp, timestamp, timestamp.ToString("ddd").ToUpper());
        }

        protected override string EnumObjectToString(Utils.EnumObject enumObj)
        {
            // Validation columns give S unless the enum's text contains "invalid" in any letter
            // case. This returns before the _headerEvent lookup and leaves _currentHasEvent
            // unchanged.
            if (enumObj.Tipo.Name.Contains("ValidRecord"))
            {
                return HasDisturbanceToString(!enumObj.Valor.ToString().ToLower().Contains("invalid"));
            }

            // Any other enum value is read as event flags. The column mask is looked up with the
            // header GetRecordTable set just before formatting; a header missing from _headerEvent
            // makes the indexer throw KeyNotFoundException.
            RecordVoltageEvents recordEvents = (RecordVoltageEvents)(int)enumObj.Valor;
            RecordVoltageEvents columnEvents = _headerEvent[_currentFileHeader];

            bool hasValue = false;
            // True when any single flag of the mask is fully present. For "VTT A", a record with
            // only TemporarySwell gives S, and one with neither sag nor swell gives N.
            foreach (Enum flag in Utils.GetIndividualFlags(columnEvents))
            {
                hasValue |= (recordEvents & (RecordVoltageEvents)flag) == (RecordVoltageEvents)flag;
            }

            // Kept so GetRecordTable, right after this cell is formatted, knows whether to store
            // the row's timestamp as an outage.
            _currentHasEvent = hasValue;

            return HasDisturbanceToString(hasValue);
        }

        /// <summary>
        /// Calls the action repeatCount times; zero or a negative count does nothing.
        /// </summary>
        private void RepeatAction(int repeatCount, Action action)
        {
            for (int i = 0; i < repeatCount; i++)
            {
                action();
            }
        }

        /// <summary>
        /// Returns the position of the first header with exactly this name. First throws
        /// InvalidOperationException when none matches, which is why callers test HasHeader before
        /// calling.
        /// </summary>
        private int GetHeaderPosition(string headerName, ObservationBase obs)
        {
            return obs.Headers.First(x => x.Name == headerName).Position;
        }

        private string HasDisturbanceToString(bool value)
        {
            return value ? "S" : "N";
        }

        /// <summary>
        /// Writes the FALTAS label, then a fixed grid of 10 lines with 4 time/date pairs each, so
        /// at most 40 outages appear and any beyond that are dropped.
        /// </summary>
        private void UpdateOutageTable(List<DateTime> outageTimestamps)
        {
            Rows.Add("\"FALTAS  \"");

            for (int row = 0; row < 10; row++)
            {
                StringBuilder rowBuilder = new StringBuilder();

                for (int col = 0; col < 4; col++)
                {
                    DateTime timestamp = outageTimestamps.ElementAtOrDefault(col + (4 * row));

                    string outTime = timestamp == default(DateTime) ? "00:00:00" : timestamp.ToString("HH:mm:ss");
                    string outDate = timestamp == default(DateTime) ? "00/00/00" : timestamp.ToString("dd/MM/yyyy");

                    AppendWithSeparator(rowBuilder, outTime, SeparatorTXT);
                    AppendWithSeparator(rowBuilder, outDate, SeparatorTXT);
                }

                Rows.Add(rowBuilder.ToString());
            }
        }

        /// <summary>
        /// Builds one text line per record index across the observations. Each cell is a value or
        /// "0", and the pass collects outage times and the recorded-quantity count along the way.
        /// </summary>
        private List<string> GetRecordTable()
        {
            // The first observation of each type, or null when the data source has none of that
            // type.
            Dictionary<ObservationType, ObservationBase> observationBaseDic = new Dictionary<ObservationType, ObservationBase>()
            {
                { ObservationType.Measures,  Logic.DataSource.Observations.FirstOrDefault(x => x.ObservationType == ObservationType.Measures) },
                { ObservationType.Harmonics, Logic.DataSource.Observations.FirstOrDefault(x => x.ObservationType == ObservationType.Harmonics) },
                { ObservationType.Flicker,   Logic.DataSource.Observations.FirstOrDefault(x => x.ObservationType == ObservationType.Flicker) },
                { ObservationType.Unbalance, Logic.DataSource.Observations.FirstOrDefault(x => x.ObservationType == ObservationType.Unbalance) },
            };

            // Se for nula significa que não há o tipo de obsevation, por isso recebe 0 como rows.count
            List<string> rows = new List<string>();
            // The line count is the largest RowsCount among Measures, Harmonics and Flicker;
            // Unbalance rows do not extend it. Example: 96 Measures rows and 8 Flicker rows give
            // 96 lines, with Flicker cells written as "0" from row 8 on.
            for (int row = 0; row < Math.Max(observationBaseDic[ObservationType.Measures]?.RowsCount ?? 0, Math.Max(observationBaseDic[ObservationType.Harmonics]?.RowsCount ?? 0, observationBaseDic[ObservationType.Flicker]?.RowsCount ?? 0)); row++)
            {
                StringBuilder rowBuilder = new StringBuilder();

                DateTime timestamp = default(DateTime);

                // Walks the same keys as the header row, so each cell lines up under its header.
                foreach (string headerName in _measuresHeadersFormat.Keys)
                {
                    (string avg, string pot, ObservationType type) = _measuresHeadersFormat[headerName];

                    // Switched per column to the observation of that column's type. Cells of one
                    // line can therefore come from different observations at the same row index.
                    CurrentObservation = observationBaseDic[type];

                    if (CurrentObservation != null && row < CurrentObservation.RowsCount)
                    {
                        // Starts as the integer 0, so a column where neither header name is found
                        // is written as the formatted zero.
                        object data = 0;
                        if (CurrentObservation.HasHeader(avg, true))
                        {
                            data = CurrentObservation.Records[row].Data[GetHeaderPosition(avg, CurrentObservation)];
                        }
                        else if (CurrentObservation.HasHeader(pot, true))
                        {
                            data = CurrentObservation.Records[row].Data[GetHeaderPosition(pot, CurrentObservation)];
                        }

                        // Counting only on row 0 counts each column once. Columns whose
                        // observation is null or empty are never counted. A column found through
                        // its second name, such as "FPt" via "PF", still counts.
                        if (row == 0)
                        {
                            if (CurrentObservation.HasHeader(avg, true) || CurrentObservation.HasHeader(pot, true))
                            {
                                _quantitiesRecorded++;
                            }
                        }

                        // Must be set before DataToString, because EnumObjectToString reads it
                        // while formatting this cell.
                        _currentFileHeader = headerName;
                        AppendWithSeparator(rowBuilder, DataToString(data), SeparatorTXT);

                        // The time column's key is listed first, so the timestamp is known before
                        // any FALTA cell of the same line. The cast needs the cell to hold a
                        // DateTime; the integer default would throw InvalidCastException.
                        if (headerName.Equals("HORA\tDATA\tDIA"))
                        {
                            timestamp = (DateTime)data;
                        }
                        else if (headerName.ToUpper().Contains("FALTA") && _currentHasEvent)
                        {
                            _outageTimestamps.Add(timestamp);
                        }
                    }
                    else
                    {
                        // A missing observation, or a row past its count, writes a literal "0" and
                        // is not counted as a recorded quantity.
                        AppendWithSeparator(rowBuilder, "0", SeparatorTXT);
                    }
                }

                rows.Add(rowBuilder.ToString());
            }

            return rows;
        }

        /// <summary>
        /// Writes three PARAMET lines. It must run after GetRecordTable, because it prints
        /// _quantitiesRecorded.
        /// </summary>
        private void UpdateParametersTable()
        {
            string GetTime(DateTime timestamp) => string.Format("{0:HH:mm:ss}", timestamp);
            string GetDate(DateTime timestamp) => string.Format("{0:dd/MM/yy}", timestamp);
            // DayOfWeek numbers Sunday as 0, so Sunday prints "01" and Saturday prints "07".
            string GetDayOfWeek(DateTime timestamp) => string.Format("{0:D2}", (int)timestamp.DayOfWeek + 1);
            // Treats the value as whole minutes: 90 gives "01:30:0" and 15 gives "00:15:0".
            // Anything below 1, such as 0.5, gives "00:00:2". D1 leaves a single seconds digit.
            string IntervalToString(float value)
            {
                int hours = (int)value / 60;
                int minutes = (int)value % 60;
                int seconds = value < 1 ? 2 : 0;

                return string.Format("{0:D2}:{1:D2}:{2:D1}", hours, minutes, seconds);
            }

            DateTime currentDateTime = DateTime.Now;
            // GetFirstObservation takes the first of the four types in Observations order, not
            // necessarily Measures, and throws if none exists. The first and last times, interval
            // and record count all come from it.
            DateTime firstObservation = GetFirstObservation().FirstRegister;
            DateTime lastObservation = GetFirstObservation().LastRegister;
            // Unboxing to int? only works if the header data is a boxed int or null. Null later
            // prints as 000000.
            int? PTp = (int?)GetProductHeaderData(ProductHeaderType.PTPrimary);
            int? PTs = (int?)GetProductHeaderData(ProductHeaderType.PTSecondary);
            int? CTp = (int?)GetProductHeaderData(ProductHeaderType.CTPrimary);
            int? CTs = (int?)GetProductHeaderData(ProductHeaderType.CTSecondary);
            float logInterval = GetFirstObservation().LogInterval;
            // Unlike the PT and CT values this has no null fallback, so it requires a daylight
            // saving header to be present.
            string dst = GetProductHeaderData(ProductHeaderType.DaylightSavingTime).ToString();

            StringBuilder rowBuilder = new StringBuilder();

            AppendWithSeparator(rowBuilder, GetTime(currentDateTime), SeparatorTXT);             //hora atual
            AppendWithSeparator(rowBuilder, GetDate(currentDateTime), SeparatorTXT);             //data atual
            AppendWithSeparator(rowBuilder, GetDayOfWeek(currentDateTime), SeparatorTXT);        //dia da semana atual
            AppendWithSeparator(rowBuilder, GetTime(firstObservation), SeparatorTXT);            //hora primeira observação
            AppendWithSeparator(rowBuilder, GetDate(firstObservation), SeparatorTXT);            //data primeira observação
            AppendWithSeparator(rowBuilder, GetDayOfWeek(firstObservation), SeparatorTXT);       //dia da semana primeira observação
            AppendWithSeparator(rowBuilder, GetTime(lastObservation), SeparatorTXT);             //hora da última observação
            AppendWithSeparator(rowBuilder, GetDate(lastObservation), SeparatorTXT);             //data da última observação
            AppendWithSeparator(rowBuilder, string.Format("{0:D6}", PTp ?? 0), SeparatorTXT);   //Primário TP
            AppendWithSeparator(rowBuilder, string.Format("{0:D6}", PTs ?? 0), SeparatorTXT);   //Secundário TP
            AppendWithSeparator(rowBuilder, string.Format("{0:D6}", CTp ?? 0), SeparatorTXT);   //Primário TC
            AppendWithSeparator(rowBuilder, string.Format("{0:D6}", CTs ?? 0), SeparatorTXT);   //Secundário TC

            Rows.Add(rowBuilder.ToString());

            rowBuilder = new StringBuilder();

            AppendWithSeparator(rowBuilder, IntervalToString(logInterval), SeparatorTXT);       //intervalo de integração
            // This is the count of that one observation, which can differ from the number of
            // exported lines, since those follow the largest of three observations.
            AppendWithSeparator(rowBuilder, string.Format("{0:D6}", GetFirstObservation().RowsCount), SeparatorTXT);//número de registros registrados
            // Compared case-insensitively; any other text, including an empty string, prints "01".
            AppendWithSeparator(rowBuilder, dst.ToLower() == "no" || dst.ToLower() == "não" ? "00" : "01", SeparatorTXT);                 //horário de verão(00 - NÃO | 01 - SIM)
            AppendWithSeparator(rowBuilder, "00/00", SeparatorTXT);                             //início do horário de verão
            AppendWithSeparator(rowBuilder, "00/00", SeparatorTXT);                             //fim do horário de verão
            AppendWithSeparator(rowBuilder, "00", SeparatorTXT);                                //tensão de operação(pula uma coluna)
            AppendWithSeparator(rowBuilder, "00 00", SeparatorTXT);                             //código de ação(pula duas colunas)
            AppendWithSeparator(rowBuilder, "00", SeparatorTXT);                                //Registro de rede(pula uma coluna)
            AppendWithSeparator(rowBuilder, string.Format("{0:D2}", _quantitiesRecorded), SeparatorTXT);                        //Configuração do número de grandezas registradas
            AppendWithSeparator(rowBuilder, "00", SeparatorTXT);                                //Tipo de ligação1
            AppendWithSeparator(rowBuilder, "00", SeparatorTXT);                                //Tipo de ligação2
            AppendWithSeparator(rowBuilder, "00", SeparatorTXT);                                //Tipo de ligação3

            Rows.Add(rowBuilder.ToString());

            rowBuilder = new StringBuilder();

            // The third line repeats the first observation's time and date, in the same short-year
            // date format as the first line.
            AppendWithSeparator(rowBuilder, GetTime(firstObservation), SeparatorTXT);           //hora da primeira integração de cálculos
            AppendWithSeparator(rowBuilder, GetDate(firstObservation), SeparatorTXT);           //data da primeira integração de cálculos

            Rows.Add(rowBuilder.ToString());
        }

        /// <summary>
        /// Re-runs the query on each call. First throws InvalidOperationException when there is no
        /// Measures, Flicker, Harmonics or Unbalance observation.
        /// </summary>
        private ObservationBase GetFirstObservation()
        {
            return Logic.DataSource.Observations.First(x => { return x.ObservationType == ObservationType.Measures || x.ObservationType == ObservationType.Flicker || x.ObservationType == ObservationType.Harmonics || x.ObservationType == ObservationType.Unbalance; });
        }

        /// <summary>
        /// The null-conditional gives null when the data source has no header area of this type,
        /// which the callers above turn into 0 or must not receive.
        /// </summary>
        private object GetProductHeaderData(ProductHeaderType type)
        {
            return Logic.DataSource.GetProductAreaHeader(type)?.Data;
        }
    }
}
