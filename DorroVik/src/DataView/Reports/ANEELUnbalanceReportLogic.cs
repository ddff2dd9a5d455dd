using DorroVik.Data;
using DorroVik.DataView.Charts;
using DorroVik.Log;
using DorroVik.Log.Quantities; //Quntities of Units
using DorroVik.Properties;
using System;
using System.Collections.Generic;
using System.Linq;
using OxyPlot.Axes;
using System.Reflection;
using System.Windows;
using SysConn = DorroVik.Log.Quantities.Quantities.SysConn;

namespace DorroVik.DataView.Reports
{
    using Header = DorroVik.Log.Header;

    /// <summary>
    /// Local Controller class
    /// <para>
    /// This class provides all logic for ANEEL reports on local unbalance (PRODIST Module 8)
    /// </para>
    /// </summary>
    [Obfuscation(Feature = "renaming")]
    public class ANEELUnbalanceReportLogic
    {
        /// <summary>
        /// Indexed by DisturbancesNominalVoltage: 0 (up to 1 kV) gives 3 and the higher ranges 2.
        /// </summary>
        private double[] UnbLimits = new double[] { 3, 2, 2 };
        private List<double> _unbData = new List<double>();
        private List<DateTime> _timeStamps = new List<DateTime>();
        private ANEELUnbalanceLineChart _unbChart;
        private ANEELUnbalanceDistChart _distributionChart;
        private int _recordCount;
        private float _logInterval;

        /// <summary>
        /// Gets or sets the source <see cref="SuperBlob"/>.
        /// </summary>
        public SuperBlob DataSource { get; set; }
        /// <summary>
        /// Gets a LineChart object to draw unbalance with timestamps
        /// </summary>
        public ANEELUnbalanceLineChart UnbChart
        {
            get { return _unbChart; }
        }
        /// <summary>
        /// Gets a LineChart object to draw unbalance distribution and accumulated distribution (light blue)
        /// </summary>
        public ANEELUnbalanceDistChart DistributionChart
        {
            get { return _distributionChart; }
        }
        /// <summary>
        /// Gets unbalance array
        /// </summary>
        public List<double> UnbData
        {
            get { return _unbData; }
        }
        /// <summary>
        /// Gets time stamps of the records
        /// </summary>
        public List<DateTime> TimeStamps
        {
            get { return _timeStamps; }
        }

        /// <summary>
        /// Defines the reference limit for local unbalance
        /// </summary>
        public double UnbLimit;

        /// <summary>
        /// Gets a boolean variable to check if chart data is valid
        /// </summary>
        public bool IsChartDrawable
        {
            get { return _unbData.Count > 0; }
        }
        private double _unb95;
        /// <summary>
        /// Gets the calculated 95th percentile of voltage unbalance
        /// </summary>
        public double Unb95
        {
            get { return _unb95; }
        }

        /// <summary>
        /// Gets the amount of records in the list.
        /// </summary>
        public int RecordCount
        {
            get { return _recordCount; }
        }
        /// <summary>
        /// Gets the Log Interval recorded in this file
        /// </summary>
        public float LogInterval
        {
            get { return _logInterval; }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ANEELUnbalanceReportLogic"/>.
        /// </summary>
        public ANEELUnbalanceReportLogic() { }

        /// <summary>
        /// Initializes a new instance of the <see cref="ANEELUnbalanceReportLogic"/>.
        /// </summary>
        /// <param name="blob">Source <see cref="SuperBlob"/></param>
        public ANEELUnbalanceReportLogic(SuperBlob blob)
        {
            // Order matters. Validation throws before any data is read, and the charts copy lists
            // and the limit from this instance, so they are built only after LoadData and UnbLimit.
            this.DataSource = blob;
            IsValidSuperBlob();
            ClearData();
            if (!LoadData())
                return;
            this.UnbLimit = UnbLimits[Aneel.Default.DisturbancesNominalVoltage];
            this._unbChart = new ANEELUnbalanceLineChart(this);
            this._distributionChart = new ANEELUnbalanceDistChart(this);
        }

        /// <summary>
        /// Method to validate the observation type, observation state, records and system connection of the data source
        /// </summary>
        public void IsValidSuperBlob()
        {
            // Prefers the Unbalance observation and falls back to Trend. Throws if the chosen type
            // is absent or the observation is not in the checked state.
            ObservationType type = DataSource.AvailableObservations.HasFlag(ObservationType.Unbalance) ? ObservationType.Unbalance : ObservationType.Measures;
            if ((DataSource.AvailableObservations & type) != type || DataSource.State != ObservationBase.STATE.OK)
                throw new FormatException("Invalid Observation.");
            // ValidateDataSource leaves the blob's records as they are. The warning is
            // shown before throwing, so the user sees it and the caller still gets the exception.
            if (!ValidateDataSource(type))
            {
                MessageBox.Show(Utils.StringLocalizavel("WARNING_NoValidRegisters"), Utils.StringLocalizavel("WARNING_Aviso"),MessageBoxButton.OK, MessageBoxImage.Warning);
                throw new InvalidOperationException("Invalid Records.");
            }
            // A missing SysConn header yields null and is accepted. Otherwise only Delta, WYE and
            // Delta4W pass.
            SysConn? sysConnExists = GetSysConn();
            if (sysConnExists.HasValue && sysConnExists.Value != SysConn.Delta && sysConnExists.Value != SysConn.Estrela && sysConnExists.Value != SysConn.Delta4W)
            {
                MessageBox.Show(Utils.StringLocalizavel("WARNING_UnbalanceReportInvalidSysConn"), Utils.StringLocalizavel("WARNING_Aviso"), MessageBoxButton.OK, MessageBoxImage.Warning);
                throw new InvalidOperationException("Invalid SysConn.");
            }
        }

        public SysConn? GetSysConn()
        {
            // Data must be null or a boxed SysConn, or the cast throws.
            object sysConn = DataSource.GetProductAreaHeader(ProductHeaderType.SysConn)?.Data;
            return (SysConn?)sysConn;
        }

        /// <summary>
        /// This method checks the presence of valid records on unbalance observation
        /// </summary>
        /// <param name="type">Observation type of unbalance</param>
        /// <returns>True if has valid records</returns>
        private bool ValidateDataSource(ObservationType type)
        {
            // First throws when no observation of that type exists. Invalid records stay in the
            // observation; LoadData reads only the valid ones.
            ObservationBase observation = DataSource.Observations.Where(x => x.ObservationType == type).First();
            if (!observation.Records.Any(x => x.IsValid))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// This method clears all stored data
        /// </summary>
        private void ClearData()
        {
            _unbData.Clear();
            _timeStamps.Clear();
            _unbChart = new ANEELUnbalanceLineChart();
        }

        /// <summary>
        /// This method loads the data from SuperBlob and calculates necessary settings for charting.
        /// </summary>
        private bool LoadData()
        {
            // Uses the same selection rule as IsValidSuperBlob, so data comes from the observation
            // that was validated.
            DataSource.Select((DataSource.AvailableObservations.HasFlag(ObservationType.Unbalance)) ? ObservationType.Unbalance : ObservationType.Measures);
            try
            {
                // Takes the first header of average S2/S1 voltage. A missing header throws inside
                // the try and becomes a FormatException.
                _unbData = ConvertObjListToDouble(DataSource.GetCurrentObservation().GetAllObjects(GetFirstHeader(x => (x.QuantityCharacteristic == tagquantitycharacteristic.ID_QC_S2S1 && x.QuantityMeasured == tagquantitymeasured.ID_QM_VOLTAGE && x.ValueType == tagvaluetype.ID_SERIES_VALUE_TYPE_AVG)), true));
                _timeStamps = DataSource.GetCurrentObservation().GetAllObjects(GetFirstHeader(x => (x.QuantityUnit == tagquantityunits.ID_QU_TIMESTAMP && x.ValueType == tagvaluetype.ID_SERIES_VALUE_TYPE_TIME)), true).ConvertAll<DateTime>(date => (DateTime)date);
                // The fixed first-1008 window wins over the start-date window when both are set.
                if (Aneel.Default.ANEEL1008Records)
                    TakeFirst1008();
                else if (Aneel.Default.ANEEL1008RecordsDate)
                    Take1008FromDate(Aneel.Default.ANEEL1008Records_StartDate);
                // Computed after trimming, so the percentile covers only the kept window.
                _unb95 = CalculateUnb95();
                _recordCount = _unbData.Count;
                _logInterval = DataSource.GetCurrentObservation().LogInterval;
            }
            catch
            {
                // Any load failure is reported as a FormatException, and the original exception is
                // dropped.
                throw new FormatException("Invalid data");
            }
            // These checks sit outside the try, so their exceptions are not rewrapped.
            if (_unbData.Count != _timeStamps.Count)
            {
                throw new ArgumentOutOfRangeException("List counts do not match");
            }
            // List.Contains uses double.Equals, under which NaN equals NaN, so NaN values are
            // found here.
            if(_unbData.Contains(Double.NaN))
            {
                throw new FormatException("Invalid data");
            }
            return true;
        }

        private void Take1008FromDate(DateTime aNEEL1008Records_StartDate)
        {
            if (Aneel.Default.ANEEL1008RecordsDate)
            {
                // Timestamps are matched to the second. When none matches, FindIndex gives -1 and
                // Skip(-1) skips nothing, so the window starts at the first record. Fewer than
                // 1008 records remain if the data runs out.
                var target = _timeStamps.FindIndex(x => Utils.TruncateMillisecond(x) == Utils.TruncateMillisecond(Aneel.Default.ANEEL1008Records_StartDate));
                _timeStamps = _timeStamps.Skip(target).Take(1008).ToList();
                _unbData = _unbData.Skip(target).Take(1008).ToList();
            }
        }

        private Header GetFirstHeader(Func<Header,bool> predicate)
        {
            return DataSource.GetCurrentObservation().Headers.First(predicate);
        }

        private void TakeFirst1008()
        {
            // Data of 1008 records or fewer is left as is.
            if (Aneel.Default.ANEEL1008Records && _unbData.Count > 1008)
            {
                List<double> _refinedUnb = new List<double>();
                List<DateTime> _refinedTStamps = new List<DateTime>();
                for (int i = 0; i < 1008; i++)
                {
                    _refinedUnb.Add(_unbData.ElementAt(i));
                    _refinedTStamps.Add(_timeStamps.ElementAt(i));
                }
                _unbData = _refinedUnb;
                _timeStamps = _refinedTStamps;
            }
        }

        /// <summary>
        /// This method transforms Object list into double list
        /// </summary>
        /// <param name="list">Object list of Unbalance values</param>
        /// <returns>Double list of Unbalance values</returns>
        private List<double> ConvertObjListToDouble(List<Object> list)
        {
            List<double> result = new List<double>();
            foreach (var item in list)
            {
                // A null item becomes 0, and a non-numeric item throws.
                double d = Convert.ToDouble(item);
                result.Add(d);
            }
            return result;
        }

        /// <summary>
        /// Calculates the 95th Percentile of the unbalance curve
        /// </summary>
        /// <returns>95th Percentile of unbalance</returns>
        private double CalculateUnb95()
        {
            // Drops the largest values one per pass, one occurrence at a time, and returns the
            // largest value left. With 1008 records, percIndex is (int)957.6 = 957 and nTop is 51,
            // so the 957th smallest value is returned. With 20 records it is the second largest.
            // With a single record nTop is 1, nothing is left, and Max throws.
            double perc = 0.95;
            int percIndex = (int)( _unbData.Count * perc);
            int nTop = _unbData.Count - percIndex; //Because the higher the tension the worse the unbalance, we assume nTop must be the amount of records above threshold of 5%

            List<double> withoutTop = new List<double>();
            foreach (var item in _unbData)
                withoutTop.Add(item);

            for (int i = 0; i < nTop; i++)
            {
                double max = withoutTop.Max();
                withoutTop.Remove(max);
            }
            return withoutTop.Max();
        }

        /// <summary>
        /// This method verifies user preference of decimal threshold for numbers to be shown
        /// </summary>
        /// <param name="IsChart">True if methods is being called by the chart</param>
        /// <returns>Number of decimals in string{0:0.00} format</returns>
        public string CheckDecimalPreference(bool IsChart)
        {
            // Values above 6 are clamped and written back to the settings, while negative values
            // hit the default branches. This initial value is always replaced by one of the
            // switches.
            string result = "{0.00}";
            if (Aneel.Default.FDDecimal > 6)
                Aneel.Default.FDDecimal = 6;
            // Report text gets composite formats for String.Format, and charts get numeric formats
            // for StringFormat.
            if (!IsChart)
            {
                switch (Aneel.Default.FDDecimal)
                {
                    case 0:
                        result = "{0:0}";
                        break;
                    case 1:
                        result = "{0:0.0}";
                        break;
                    case 2:
                        result = "{0:0.00}";
                        break;
                    case 3:
                        result = "{0:0.000}";
                        break;
                    case 4:
                        result = "{0:0.0000}";
                        break;
                    case 5:
                        result = "{0:0.00000}";
                        break;
                    case 6:
                        result = "{0:0.000000}";
                        break;
                    default:
                        result = "{0:0.00}";
                        break;
                }
            }
            else
            {
                switch (Aneel.Default.FDDecimal)
                {
                    case 0:
                        result = "F0";
                        break;
                    case 1:
                        result = "F1";
                        break;
                    case 2:
                        result = "F2";
                        break;
                    case 3:
                        result = "F3";
                        break;
                    case 4:
                        result = "F4";
                        break;
                    case 5:
                        result = "F5";
                        break;
                    case 6:
                        result = "F6";
                        break;
                    default:
                        result = "F2";
                        break;
                }
            }
            return result;
        }
    }
}
