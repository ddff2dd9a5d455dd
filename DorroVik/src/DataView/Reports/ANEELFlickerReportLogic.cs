/*
 * Loads a flicker observation from a SuperBlob, reads each phase's Pst and Plt series and their
 * timestamps from the observation's headers, and can cut every series to a window of at most 1008
 * entries. It then builds a line chart and a distribution chart and a 95% Pst value for each
 * phase. The constructor does all of this, so an instance exists only with its data loaded, and
 * any failure along the way comes out as FormatException. GetInfo summarizes the filtered valid
 * records for a report header.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DorroVik.Data;
using DorroVik.Log;

namespace DorroVik.DataView.Reports
{
    using Header = DorroVik.Log.Header;

    public class ANEELFlickerReportLogic : IDataSource
    {
	    #region Members
		private const string PstVan = "FlickerPstVan";
		private const string PstVbn = "FlickerPstVbn";
		private const string PstVcn = "FlickerPstVcn";
		private const string PltVan = "FlickerPltVan";
		private const string PltVbn = "FlickerPltVbn";
		private const string PltVcn = "FlickerPltVcn";
        private const int StepsTotal = 512;
        private const int MeasureDays = 7;
        private const double MaxPu = 10;
        private const int Phases = 3;
        /// <summary>
        /// Valid records only, cut to the same window as the series; GetInfo takes its count and
        /// first and last dates from here, not from the series.
        /// </summary>
        private List<LogRecord> _validRecords;
        /// <summary>
        /// The series start empty and LoadValues replaces them whole, so a phase with no matching
        /// header keeps an empty list.
        /// </summary>
        private List<double> _pstA = new List<double>();
        private List<double> _pstB = new List<double>();
        private List<double> _pstC = new List<double>();
        private List<double> _pltA = new List<double>();
        private List<double> _pltB = new List<double>();
        private List<double> _pltC = new List<double>();

		/// <summary>
		/// Set in LoadValues through an "as" cast, so it is null if the current observation is not
		/// a FlickerObservation.
		/// </summary>
		private FlickerObservation Observation;
		private List<DateTime> _timestamps = new List<DateTime>();
        public ANEELFlickerLineChart lineChart;
        public ANEELFlickerDistChart distChart;
        public ANEELFlickerHistogramPst PstHistogram { get; private set; }
        public ANEELFlickerHistogramPst PstAccumulatedHistogram { get; private set; }

		public double[,] PstWeekResults { get; private set; }
		public int[] PstWeekSamples { get; private set; }
		public double[] PstValuesMax { get; private set; }
		public double[] PltValues { get; private set; }
		public int[] PstDay { get; private set; }

		public double[] PstReference = new[] { 1, 1.5, 2 };

        #region IDataSource Members

        public SuperBlob DataSource { get; set; }

        #endregion IDataSource Members
        #endregion Members

        /// <summary>
        /// The checks short-circuit, so Validate runs only after Select has picked the flicker
        /// observation; the blob state is checked last, and LoadValues works under that same
        /// selection.
        /// </summary>
        public ANEELFlickerReportLogic(SuperBlob blob)
        {
            DataSource = blob;
            if (!DataSource.Select(ObservationType.Flicker) || !Validate() || blob.State != ObservationBase.STATE.OK)
                throw new FormatException("Invalid Observation.");

            LoadValues();
        }

        #region Private Properties

        private string EquipName
        {
            get
            {
                return DataSource.EquipmentDescription.Equipamento == null ? Utils.StringLocalizavel("REPORT_DadosNaoDisponiveis") : DataSource.EquipmentDescription.Equipamento.Name;
            }
        }

        private string Model
        {
            get
            {
                return DataSource.EquipmentDescription.Modelo == null ? " " : DataSource.EquipmentDescription.Modelo.Name;
            }
        }

        private string Serial
        {
            get
            {
                // ExtendedSerialNumber wins when it is not null; otherwise a SerialNumber of 0
                // shows as "---" and any other number as its text.
                return DataSource.ExtendedSerialNumber ?? (DataSource.SerialNumber == 0 ? "---" : DataSource.SerialNumber.ToString());
            }
        }
        #endregion Private Properties

        internal ReportInfo GetInfo()
        {
            var info = new ReportInfo();
            info.AreaName = DataSource.AreaName;
            info.EquipName = EquipName + " " + Model + " " + Serial;
            // A 600 s interval uses the localized labels. Any other interval prints the number
            // itself, with the long period as 12 times it, as 2 hours is to 10 minutes (60 gives
            // "60" and "720").
            info.TShort = Observation.LogInterval == 600 ? Utils.StringLocalizavel("MAP_10_Minutos") : Observation.LogInterval.ToString("0.##");
            info.TLong = Observation.LogInterval == 600 ? Utils.StringLocalizavel("MAP_2_Horas") : (Observation.LogInterval * 12).ToString("0.##");
            // First and Last throw on an empty list, so this needs at least one valid record left
            // after filtering.
            info.TotalRegisterCount = _validRecords.Count();
            info.StartDate = _validRecords.First().TimeStamp;
            info.EndDate = _validRecords.Last().TimeStamp;
            return info;
        }

        /// <summary>
        /// Each of the six series must be present under its own name or that name with "2"
        /// appended; one missing series fails the whole check.
        /// </summary>
        public bool Validate()
        {
			var observation = DataSource.GetCurrentObservation();
			return ((observation.HasHeader(PstVan, true) || observation.HasHeader(PstVan + "2", true)) &&
                (observation.HasHeader(PstVbn, true) || observation.HasHeader(PstVbn + "2", true)) &&
                (observation.HasHeader(PstVcn, true) || observation.HasHeader(PstVcn + "2", true)) &&
                (observation.HasHeader(PltVan, true) || observation.HasHeader(PltVan + "2", true)) &&
                (observation.HasHeader(PltVbn, true) || observation.HasHeader(PltVbn + "2", true)) &&
                (observation.HasHeader(PltVcn, true) || observation.HasHeader(PltVcn + "2", true)));
        }

        public List<double> PstA
        {
            get { return _pstA; }
        }

        public List<double> PstB
        {
            get { return _pstB; }
        }

        public List<double> PstC
        {
            get { return _pstC; }
        }

        public List<double> PltA
        {
            get { return _pltA; }
        }

        public List<double> PltB
        {
            get { return _pltB; }
        }

        public List<double> PltC
        {
            get { return _pltC; }
        }

        public List<DateTime> Time
        {
            get { return _timestamps; }
        }

        /// <summary>
        /// Stays 0 until LoadValues ends; the three 95% values are set only after the charts are
        /// built.
        /// </summary>
        private double _pst95A;
        public double Pst95A
        {
            get { return _pst95A; }
        }

        private double _pst95B;
        public double Pst95B
        {
            get { return _pst95B; }
        }

        private double _pst95C;
        public double Pst95C
        {
            get { return _pst95C; }
        }

        void LoadValues()
        {
            Observation = DataSource.GetCurrentObservation() as FlickerObservation;
            _validRecords = Observation.Records.Where(x => x.IsValid).ToList();
            // FindIndex gives -1 when no record matches, and Skip treats a negative count as zero,
            // so the date window then starts at the first valid record. Milliseconds are dropped
            // on both sides before comparing.
            var index = _validRecords.FindIndex(x=>Utils.TruncateMillisecond(x.TimeStamp) == Utils.TruncateMillisecond(Properties.Aneel.Default.ANEEL1008Records_StartDate));

            // FlickerRegistros takes precedence over ANEEL1008RecordsDate; with neither set, all
            // valid records are kept.
            if (Properties.Aneel.Default.FlickerRegistros)
            {
                _validRecords = _validRecords.Take(1008).ToList();
            }
            else if (Properties.Aneel.Default.ANEEL1008RecordsDate)
            {
                _validRecords = _validRecords.Skip(index).Take(1008).ToList();
            }

            try
            {
                // If this selection fails nothing is read and the series stay empty, yet no
                // exception is raised.
                if (DataSource.Select(ObservationType.Flicker))
                {
                    var observation = DataSource.GetCurrentObservation();

                    foreach (Header header in observation.Headers)
                    {
                        // Only average or plain-value headers in per-unit feed the series; if two
                        // headers share a phase and characteristic, the later one replaces the
                        // earlier.
                        if (header.ValueType == tagvaluetype.ID_SERIES_VALUE_TYPE_AVG || header.ValueType == tagvaluetype.ID_SERIES_VALUE_TYPE_VAL)
                        {
                            if (header.QuantityUnit == tagquantityunits.ID_QU_PERUNIT)
                            {
                                if (header.QuantityCharacteristic == tagquantitycharacteristic.ID_QC_FLKR_PST)
                                {
                                    switch (header.Phase)
                                    {
                                        case tagphase.ID_PHASE_AN:
                                            _pstA = ConvertObjListToDouble(observation.GetAllObjects(header, true));
                                            break;

                                        case tagphase.ID_PHASE_BN:
                                            _pstB = ConvertObjListToDouble(observation.GetAllObjects(header, true));
                                            break;

                                        case tagphase.ID_PHASE_CN:
                                            _pstC = ConvertObjListToDouble(observation.GetAllObjects(header, true));
                                            break;
                                    }
                                }
                                else if (header.QuantityCharacteristic == tagquantitycharacteristic.ID_QC_FLKR_PLT)
                                {
                                    switch (header.Phase)
                                    {
                                        case tagphase.ID_PHASE_AN:
                                            _pltA = ConvertObjListToDouble(observation.GetAllObjects(header, true));
                                            break;

                                        case tagphase.ID_PHASE_BN:
                                            _pltB = ConvertObjListToDouble(observation.GetAllObjects(header, true));
                                            break;

                                        case tagphase.ID_PHASE_CN:
                                            _pltC = ConvertObjListToDouble(observation.GetAllObjects(header, true));
                                            break;
                                    }
                                }
                            }
                        }
                        else if (header.ValueType == tagvaluetype.ID_SERIES_VALUE_TYPE_TIME)
                        {
                            // Any time-valued header supplies the timestamps, with the last one
                            // read winning.
                            _timestamps = ConvertObjListToDateTime(observation.GetAllObjects(header,true));
                        }
                    }

                    // Only the phase A Pst and Plt lengths are compared with the timestamp count;
                    // the exception is wrapped by the catch below.
                    if (_pstA.Count != _timestamps.Count || _pltA.Count != _timestamps.Count)
                    {
                        throw new ArgumentOutOfRangeException("List counts do not match");
                    }

                    // The series are cut with the same setting and start index as the records,
                    // since they come from headers rather than from _validRecords.
                    if (Properties.Aneel.Default.FlickerRegistros)
                    {
                        List<double> tempA = new List<double>(), tempB = new List<double>(), tempC = new List<double>();
                        List<double> tempD = new List<double>(), tempE = new List<double>(), tempF = new List<double>();
                        List<DateTime> tempT = new List<DateTime>();
                        int total = _pstA.Count;

                        // With 1008 or fewer values nothing changes; with 1500, positions 0 to
                        // 1007 are copied into new lists and replace all seven.
                        if (total > 1008)
                        {
                            total = 1008;
                            for (int i = 0; i < total; i++)
                            {
                                tempA.Add(_pstA.ElementAt(i));
                                tempB.Add(_pstB.ElementAt(i));
                                tempC.Add(_pstC.ElementAt(i)); 
                                tempD.Add(_pltA.ElementAt(i));
                                tempE.Add(_pltB.ElementAt(i));
                                tempF.Add(_pltC.ElementAt(i));
                                tempT.Add(_timestamps.ElementAt(i));
                            }

                            _pstA = tempA; _pstB = tempB; _pstC = tempC; _pltA = tempD; _pltB = tempE; _pltC = tempF;
                            _timestamps = tempT;
                        } 
                    }
                    else if (Properties.Aneel.Default.ANEEL1008RecordsDate)
                    {
                        // Uses the index found in the valid records; with index 200 and 1500
                        // values, positions 200 to 1207 are kept.
                        _pstA = _pstA.Skip(index).Take(1008).ToList();
                        _pstB = _pstB.Skip(index).Take(1008).ToList();
                        _pstC = _pstC.Skip(index).Take(1008).ToList();
                        _pltA = _pltA.Skip(index).Take(1008).ToList();
                        _pltB = _pltB.Skip(index).Take(1008).ToList();
                        _pltC = _pltC.Skip(index).Take(1008).ToList();
                        _timestamps = _timestamps.Skip(index).Take(1008).ToList();
                    }                   

                    // The charts receive this object only after every series has its final length.
                    CreateCharts();

                    _pst95A = Calculate95(_pstA);
                    _pst95B = Calculate95(_pstB);
                    _pst95C = Calculate95(_pstC);
                }
            }
            catch (Exception ex)
            {
                throw new FormatException("Invalid Observation.", ex);
            }
        }

        void CreateCharts()
        {
            lineChart = new ANEELFlickerLineChart(this);
            distChart = new ANEELFlickerDistChart(this);
        }

        /// <summary>
        /// Drops the largest values until 95% of the count, truncated, remain, then returns the
        /// largest that is left. With 1008 values, 957 are kept and 51 removed, so the result is
        /// the 52nd largest.
        /// </summary>
        private double Calculate95(List<double> list)
        {
            double CutOff = 0.95;
            int retain = (int)(list.Count * CutOff);
            int remove = list.Count - retain;        
            List<double> output = new List<double>();

            // Works on a copy so the stored series keeps all its values.
            foreach (var item in list)
            {
                output.Add(item);
            }
            for (int i = 0; i < remove; i++)
            {
                // Remove deletes only the first match, so equal maxima are removed one per pass;
                // each pass scans the whole list again.
                output.Remove(output.Max());
            }
            // An empty list makes Max throw InvalidOperationException.
            return output.Max();
        }

        /// <summary>
        /// Each element goes through Convert.ToDateTime, so a null becomes DateTime.MinValue and a
        /// value that cannot convert throws.
        /// </summary>
        private List<DateTime> ConvertObjListToDateTime(List<object> list)
        {
            List<DateTime> temp = new List<DateTime>();

            foreach (var item in list)
            {
                temp.Add(Convert.ToDateTime(item));
            }
            return temp;
        }
        private List<double> ConvertObjListToDouble(List<object> list)
        {
            List<double> temp = new List<double>();

            foreach (var item in list)
            {
                temp.Add(Convert.ToDouble(item));
            }
            return temp;
        }
    }
}
