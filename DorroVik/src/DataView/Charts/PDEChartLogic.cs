/*
 * Builds chart series for a meter log from up to two observations of a SuperBlob, one of measures
 * and one of demand. It also answers date-range and energy-register questions about them. The
 * constructor picks both observations. InitializeLogic then sorts their headers into a static grid
 * of nine rows: energy, demand and power, each split into active, reactive and apparent. It turns
 * every matched header into a SeriesPDEChartData with a color, a log interval, timestamps and
 * values. The lookup helpers hide whether one or both observations exist, preferring measures for
 * headers and data and demand for the log interval.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DorroVik.Data;
using DorroVik.Log;
using DorroVik.TimeOfUse.Serialization;
using OxyPlot;

namespace DorroVik.DataView.Charts
{
    using Header = DorroVik.Log.Header;

    public class PDEChartLogic : IDataSource
    {
        public const int ITEM_HEIGHT = 22;
        public const int ITEM_WIDTH = 70;
        public const int ADITIONAL_WIDTH = 30;
        public const int ITEM_MAX_WIDTH = 12;
        /// <summary>
        /// Name of the header whose values are the timestamps of every series; InitializeLogic
        /// throws ArgumentNullException when neither observation has it.
        /// </summary>
        public const string time = "tsNow";
        /// <summary>
        /// Substring searched for in a power header's QuantityCharacteristic text to class that
        /// header as demand rather than instantaneous power.
        /// </summary>
        public const string Demand = "DEMAND";

        /// <summary>
        /// Measures observation, null when the blob has none; _secondObs holds the demand
        /// observation the same way. After construction at least one of them is set.
        /// </summary>
        private ObservationBase _obs;                              
        private ObservationBase _secondObs;


        /// <summary>
        /// Gets or sets a reference to the data source object for
        /// this logic
        /// </summary>
        public SuperBlob DataSource
        {
            get;
            set;
        }

        /// <summary>
        /// Series built by InitializeLogic, in grid order (row by row, then column by column);
        /// never empty after construction.
        /// </summary>
        internal List<SeriesPDEChartData> Data = new List<SeriesPDEChartData>();
        internal List<SeriesPDEChartData> UsedData = new List<SeriesPDEChartData>();

        /// <summary>
        /// Grid of header names: the row index matches Types and the column is a header within that
        /// row, and cells left unwritten stay null. Being static, the grid is replaced by each
        /// PopulateHeaderNames call.
        /// </summary>
        static string[,] HEADER_NAMES;

        /// <summary>
        /// Rows are active, reactive and apparent; column 0 is the power unit and column 1 the
        /// energy unit, so units[1,1] is var-hours.
        /// </summary>
        static tagquantityunits[,] units = new tagquantityunits[,] { { tagquantityunits.ID_QU_WATTS, tagquantityunits.ID_QU_WATTHOURS }, { tagquantityunits.ID_QU_VARS, tagquantityunits.ID_QU_VARHOURS }, { tagquantityunits.ID_QU_VA, tagquantityunits.ID_QU_VAHOURS } };
        /// <summary>
        /// Series type of each HEADER_NAMES row, indexed by row number and not by enum value.
        /// Demand (rows 3 to 5) therefore comes before Power (rows 6 to 8) here, even though the
        /// enum declares Power first.
        /// </summary>
        static SeriesType[] Types = { SeriesType.Energy_Active, SeriesType.Energy_Reactive, SeriesType.Energy_Apparent, SeriesType.Demand_Active, SeriesType.Demand_Reactive, SeriesType.Demand_Apparent, SeriesType.Power_Active, SeriesType.Power_Reactive, SeriesType.Power_Apparent };

        public delegate void TimeOfUseChangedHandler(object sender, TimeOfUseChangedEventArgs e);

        public event TimeOfUseChangedHandler TimeOfUseConfigurationChanged;

        /// <summary>
        /// Types of series 
        /// </summary>
        public enum SeriesType
        {
            Energy_Active,
            Energy_Reactive,
            Energy_Apparent,

            Power_Active,
            Power_Reactive,
            Power_Apparent,

            Demand_Active,
            Demand_Reactive,
            Demand_Apparent,
        }

        /// <summary>
        /// Gets the localized description of a series type
        /// </summary>
        public static string ConvertUnit(SeriesType Type)
        {
            // Any value outside the nine declared members, such as a cast integer, reaches the
            // default branch and throws.
            switch (Type)
            {
                case SeriesType.Energy_Active:
                    return Utils.StringLocalizavel("INSTANTANEAS_EnergiaAtiva");
                case SeriesType.Energy_Reactive:
                    return Utils.StringLocalizavel("INSTANTANEAS_EnergiaReativa");
                case SeriesType.Energy_Apparent:
                    return Utils.StringLocalizavel("INSTANTANEAS_EnergiaAparente");
                case SeriesType.Power_Active:
                    return Utils.StringLocalizavel("GRANDEZA_PotenciaAtiva");
                case SeriesType.Power_Reactive:
                    return Utils.StringLocalizavel("GRANDEZA_PotenciaReativa");
                case SeriesType.Power_Apparent:
                    return Utils.StringLocalizavel("GRANDEZA_PotenciaAparente");
                case SeriesType.Demand_Active:
                    return Utils.StringLocalizavel("INSTANTANEAS_DemandaAtiva");
                case SeriesType.Demand_Reactive:
                    return Utils.StringLocalizavel("INSTANTANEAS_DemandaReativa");
                case SeriesType.Demand_Apparent:
                    return Utils.StringLocalizavel("INSTANTANEAS_DemandaAparente");
                default:
                    throw new ArgumentOutOfRangeException("Type");
            }
        }


        private TimeOfUseSave _currentTimeOfUseConfiguration;

        /// <summary>
        /// Gets or sets the current time of use method
        /// </summary>
        public TimeOfUseSave CurrentTimeOfUseConfiguration
        {
            get
            {
                return _currentTimeOfUseConfiguration;
            }
            set
            {
                // The field is set before the event fires, so handlers reading the property see
                // the new value; it fires on every assignment, including null or the same
                // configuration again.
                _currentTimeOfUseConfiguration = value;
                if (TimeOfUseConfigurationChanged != null)
                {
                    TimeOfUseConfigurationChanged(this, new TimeOfUseChangedEventArgs(_currentTimeOfUseConfiguration));
                }
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="PDEChartLogic"/> class
        /// </summary>
        /// <param name="blob">SuperBlob to be data provider</param>
        public PDEChartLogic(SuperBlob blob)
        {
            DataSource = blob;

            // Select changes the blob's current observation, so after construction the blob is
            // left on Demand when that type exists, otherwise on Measures.
            if ((DataSource.AvailableObservations & ObservationType.Measures) == ObservationType.Measures)
            {
                DataSource.Select(ObservationType.Measures);
                _obs = DataSource.GetCurrentObservation();
            }

            if ((DataSource.AvailableObservations & ObservationType.Demand) == ObservationType.Demand)
            {
                DataSource.Select(ObservationType.Demand);
                _secondObs = DataSource.GetCurrentObservation();
            }

            // At least one observation must exist and the blob must be in the OK state.
            // Otherwise construction fails with FormatException.
            if ((_obs == null && _secondObs == null) || blob.State != ObservationBase.STATE.OK)
            {
                throw new FormatException("Invalid Observation");
            }

            // Runs only after the check, so every helper can rely on at least one observation
            // being non-null.
            this.InitializeLogic();
        }

        private void InitializeLogic()
        {
            ColorSeries cl = new ColorSeries();
            Header head = null;

            // Must run before the loops below, which read HEADER_NAMES.
            PopulateHeaderNames();

            // The timestamp header is looked up in the measures observation first, then in demand.
            Header timeHeader = this.GetHeaderByName(PDEChartLogic.time);

            if (timeHeader == null)
            {
                throw new ArgumentNullException("Time header not found");
            }

            for (int i = 0; i < HEADER_NAMES.GetLength(0); i++)
            {
                for (int j = 0; j < HEADER_NAMES.GetLength(1); j++)
                {
                    string name = HEADER_NAMES[i, j];

                    if (this.GetHeaders().Exists(x => x.Name == name))
                    {
                        head = this.GetHeaderByName(name);

                        // A color is taken for every name present in the headers, before the null
                        // check, so colors follow grid position.
                        OxyColor c = cl.NextColor();

                        if (head != null)
                        {
                            // Types[i] ties the series to its grid row. The interval comes from
                            // demand whenever demand has this header, while the header itself and
                            // its data are looked up in measures first.
                            SeriesPDEChartData data = new SeriesPDEChartData(name, head.Label, Types[i], this.GetIntervalByHeader(name), this.IsLogBindedEnergy());

                            data.Color = c;

                            // Timestamps come from the observation holding this series' header, so
                            // dates match that observation. The casts unbox, so time values must
                            // be boxed DateTime and series values boxed float, or
                            // InvalidCastException is thrown.
                            List<DateTime> converter = this.GetAllObjects(timeHeader, name).ConvertAll(date => (DateTime)date);
                            List<double> valConverter = this.GetAllObjects(head, name).ConvertAll<double>(val => (float)val);
                            data.SetDatePoints(converter);
                            // The second argument is true only for headers measuring energy, not
                            // for demand or power.
                            data.SetValuePoints(valConverter, head.QuantityMeasured == tagquantitymeasured.ID_QM_ENERGY);

                            Data.Add(data);
                        }
                    }
                }
            }

            // Reached when no header matched any of the nine unit rows, for example a log with
            // only voltage or current headers.
            if (Data.Count == 0)
            {
                throw new FormatException("Invalid headers");
            }
        }

        internal void PopulateHeaderNames()
        {
            List<Header> energies = this.FilterHeaders(tagquantitymeasured.ID_QM_ENERGY);
            List<Header> units = this.FilterHeaders(tagquantitymeasured.ID_QM_POWER);
            // Demand headers are power headers whose characteristic text contains DEMAND; removing
            // them from the power list leaves only instantaneous power.
            List<Header> DemandHeaders = units.Where(x => x.QuantityCharacteristic.ToString().Contains(Demand)).ToList();
            units.RemoveAll(x => DemandHeaders.Contains(x));

            int n1 = energies.Count;

            int n2 = units.Count;

            int n3 = DemandHeaders.Count;

            // The width is the largest of the three groups, which bounds every unit subset written
            // into a row. Example: 2 energy, 3 power and 1 demand headers give a 9 by 3 grid.
            int n = Math.Max(n1, Math.Max(n2, n3));
            HEADER_NAMES = new string[9, n];

            int i = 0;
            // Row order must match the Types array: rows 0 to 2 are energy filtered by hour units,
            // rows 3 to 5 demand and rows 6 to 8 power filtered by power units. Headers with any
            // other unit are never placed.
            this.WriteHeaders(this.GetForUnit(energies, PDEChartLogic.units[0, 1]), i++);
            this.WriteHeaders(this.GetForUnit(energies, PDEChartLogic.units[1, 1]), i++);
            this.WriteHeaders(this.GetForUnit(energies, PDEChartLogic.units[2, 1]), i++);
            this.WriteHeaders(this.GetForUnit(DemandHeaders, PDEChartLogic.units[0, 0]), i++);
            this.WriteHeaders(this.GetForUnit(DemandHeaders, PDEChartLogic.units[1, 0]), i++);
            this.WriteHeaders(this.GetForUnit(DemandHeaders, PDEChartLogic.units[2, 0]), i++);
            this.WriteHeaders(this.GetForUnit(units, PDEChartLogic.units[0, 0]), i++);
            this.WriteHeaders(this.GetForUnit(units, PDEChartLogic.units[1, 0]), i++);
            this.WriteHeaders(this.GetForUnit(units, PDEChartLogic.units[2, 0]), i++);
        }

        internal void WriteHeaders(List<Header> Headers, int idx)
        {
            // An empty list leaves the whole row null, so that series type is simply skipped
            // later.
            if (Headers.Count == 0)
            {
                return;
            }

            // Names fill the row from column 0 in list order; the width computed by
            // PopulateHeaderNames is never smaller than the list.
            for (int i = 0; i < Headers.Count; i++)
            {
                HEADER_NAMES[idx, i] = Headers[i].Name;
            }
        }

        private float GetIntervalByHeader(string name)
        {
            if (_secondObs == null)
            {
                return this._obs.LogInterval;
            }

            if (_obs == null)
            {
                return this._secondObs.LogInterval;
            }

            // With both observations present, the demand interval wins whenever demand contains
            // the header, even if measures has it too.
            if (_secondObs.GetHeaderByName(name) != null)
            {
                return this._secondObs.LogInterval;
            }

            return this._obs.LogInterval;
        }

        private Header GetHeaderByName(string name)
        {
            if (_secondObs == null)
            {
                return this._obs.GetHeaderByName(name);
            }

            if (_obs == null)
            {
                return this._secondObs.GetHeaderByName(name);
            }

            // Measures is searched first, so a name present in both resolves to the measures
            // header.
            Header obs = this._obs.GetHeaderByName(name);

            if(obs != null)
            {
                return obs;
            }

            Header second = this._secondObs.GetHeaderByName(name);

            if(second != null)
            {
                return second;
            }

            return null;
        }

        private List<Header> GetHeaders()
        {
            if (_secondObs == null)
            {
                return this._obs.Headers;
            }

            if (_obs == null)
            {
                return this._secondObs.Headers;
            }

            // Union already removes duplicates by Header equality. This branch builds a new list,
            // while the single-observation branches return the observation's own Headers list.
            return this._obs.Headers.Union(this._secondObs.Headers).Distinct().ToList();
        }

        private List<object> GetAllObjects(Header header, string name)
        {
            if (_secondObs == null)
            {
                return this._obs.GetAllObjects(header);
            }

            if (_obs == null)
            {
                return this._secondObs.GetAllObjects(header);
            }

            // Gives null only when neither observation has the name; InitializeLogic calls it only
            // for names found in GetHeaders.
            if (this._obs.GetHeaderByName(name) != null)
            {
                return this._obs.GetAllObjects(header);
            }

            if (this._secondObs.GetHeaderByName(name) != null)
            {
                return this._secondObs.GetAllObjects(header);
            }

            return null;
        }

        internal SeriesPDEChartData SelectData(string label)
        {
            // First throws InvalidOperationException when no series has the label; with duplicate
            // labels the earliest series in Data is returned.
            return this.Data.Where(x => x.Label == label).First();
        }

        internal List<Header> FilterHeaders(tagquantitymeasured quantity)
        {
            return this.GetHeaders().Where<Header>(x => x.QuantityMeasured == quantity).ToList<Header>();
        }

        internal List<DorroVik.Log.Header> GetForUnit(List<DorroVik.Log.Header> lst, DorroVik.Log.tagquantityunits unit)
        {
            return lst.Where(x => x.QuantityUnit == unit).ToList();
        }

        /// <summary>
        /// Check if the interval is available for this chart
        /// </summary>
        internal bool IsValidInterval(DateTime InitialDate, DateTime EndDate)
        {
            // Bounds are inclusive and span both observations. Example: measures covering days 1
            // to 10 and demand covering days 3 to 12 accept any range within days 1 to 12 whose
            // start is not after its end.
            return InitialDate >= this.GetFirstRegister() && EndDate <= this.GetLastRegister() && InitialDate <= EndDate;
        }

        /// <summary>
        /// Get the latest time on the entire blob.
        /// </summary>
        /// <returns>A datetime</returns>
        internal DateTime GetLastRegister()
        {
            if (this._obs == null)
            {
                return this._secondObs.LastRegister;
            }

            if (this._secondObs == null)
            {
                return this._obs.LastRegister;
            }

            // Returns the later of the two observations' last registers; the earlier branches
            // handle a single observation.
            if (this._secondObs.LastRegister > this._obs.LastRegister)
            {
                return this._secondObs.LastRegister;
            }

            return this._obs.LastRegister;
        }

        /// <summary>
        /// Get the earliest time on the entire blob.
        /// </summary>
        /// <returns>A datetime</returns>
        internal DateTime GetFirstRegister()
        {
            if (this._obs == null)
            {
                return this._secondObs.FirstRegister;
            }

            if (this._secondObs == null)
            {
                return this._obs.FirstRegister;
            }

            // Returns the earlier of the two first registers, mirroring GetLastRegister.
            if (this._secondObs.FirstRegister < this._obs.FirstRegister)
            {
                return this._secondObs.FirstRegister;
            }

            return this._obs.FirstRegister;
        }

        public bool IsLogBindedEnergy()
        {
            List<ProductHeaderData> al = this.DataSource.ProductAreaHeaders;
            ProductHeaderData pl;

            try
            {
                // The product header is chosen through a type table keyed by HexValue. Any
                // exception during the lookup, such as First finding no match, leaves pl null.
                pl = new ProductHeaderData(al.Where(x => DorroVik.Log.Quantities.ProductAreaHeaderHandlers.Types[x.Header.HexValue] == DorroVik.Log.Quantities.ProductHeaderType.IsLogBindedEnergy).First<ProductHeaderData>().Header,
                                            al.Where(x => DorroVik.Log.Quantities.ProductAreaHeaderHandlers.Types[x.Header.HexValue] == DorroVik.Log.Quantities.ProductHeaderType.IsLogBindedEnergy).First<ProductHeaderData>().Data);
            }
            catch
            {
                pl = null;
            }

            if (pl == null)
            {
                // Without the product header, the application's EnergyRegister setting decides.
                return DorroVik.Properties.Aneel.Default.EnergyRegister;
            }

            // True when the stored text equals the localized yes string or the literal Yes; any
            // other text gives false.
            if (((string)pl.Data == Utils.StringLocalizavel("STRING_Sim")) | ((string)pl.Data == "Yes"))
            {
                return true;
            }

            return false;
        }

        public bool HasBindedEnergyInfo
        {
            get
            {
                List<ProductHeaderData> al = this.DataSource.ProductAreaHeaders;
                ProductHeaderData pl;

                try
                {
                    pl = new ProductHeaderData(al.Where(x => DorroVik.Log.Quantities.ProductAreaHeaderHandlers.Types[x.Header.HexValue] == DorroVik.Log.Quantities.ProductHeaderType.IsLogBindedEnergy).First<ProductHeaderData>().Header,
                                                al.Where(x => DorroVik.Log.Quantities.ProductAreaHeaderHandlers.Types[x.Header.HexValue] == DorroVik.Log.Quantities.ProductHeaderType.IsLogBindedEnergy).First<ProductHeaderData>().Data);
                }
                catch
                {
                    pl = null;
                }

                // Same lookup as IsLogBindedEnergy, reporting only whether the product header
                // exists, that is, whether IsLogBindedEnergy reads it instead of falling back to
                // the setting.
                return pl != null;
            }
        }
    }
}
