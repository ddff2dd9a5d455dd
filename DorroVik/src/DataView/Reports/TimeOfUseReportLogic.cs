/*
 * Builds a time-of-use report from a measurement log. It sorts the logged active energy and demand
 * samples into counters by the time-of-use range each sample falls in, works out the energy used
 * in each counter, and groups ranges into fares by rate colour. The constructor checks the log,
 * loads the configuration through InitializeLogic and only then runs CalculateFares, because the
 * fare calculation reads that configuration. Inside CalculateFares, CalculateEnergys fills
 * Energies and sets HasDemand. HasEnergy is then derived, and CalculateAccumulatedEnergy depends
 * on both. Refresh rebuilds counters and fares against the configuration already held.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DorroVik.Log;
using DorroVik.Data;
using DorroVik.DataView.Charts;
using System.Xml.Serialization;
using System.Windows.Media;
using DorroVik.TimeOfUse;
using DorroVik.TimeOfUse.Serialization;
using DorroVik.Log.Quantities;

namespace DorroVik.DataView.Reports
{
    public class TimeOfUseReportLogic : PowerReportLogic
    {
        public const int MAX_ANEEL = 1008;
        /// <summary>
        /// Channel names looked up in the measurement data; when both energy channels exist, Phfwd
        /// is used instead of Ph.
        /// </summary>
        public const string ACTIVE_ENERGY = "Ph";
        public const string ACTIVE_ENERGY_DIR = "Phfwd";
        public const string ACTIVE_DEMAND = "Pdl";
        public const int MIN_INTERVAL = 600;

        /// <summary>
        /// Contains all the energy counters for the selected time interval.
        /// </summary>
        public List<MyEnergyCounter> Energies;
        public List<MyFare> Fares;
        /// <summary>
        /// Hides the base DataSource; the constructor points it at the same blob passed to the base
        /// class.
        /// </summary>
        public new SuperBlob DataSource { get; set; }
        public PowerReport.Data.Table AreaInfo { get; set; }
        private TimeOfUse.Serialization.TimeOfUseSave _current = null;
        internal TimeOfUse.Serialization.TimeOfUseSave CurrentTimeOfUseConfiguration { get { return _current; } set { _current = value; } }
        /// <summary>
        /// Both flags are set only by CalculateFares and read by the accumulation and bill steps
        /// that follow it.
        /// </summary>
        internal bool HasDemand { get; private set; }
        internal bool HasEnergy { get; private set; }

        public TimeOfUseReportLogic( SuperBlob blob ) : base( blob )
        {
            Energies = new List<MyEnergyCounter>();
            Fares = new List<MyFare>();
            DataSource = blob;
            // DataSource must be assigned first because Validate reads it; the log is rejected if
            // measures cannot be selected, none of the three channels exists, or the blob state is
            // not OK.
            if ( !DataSource.Select( ObservationType.Measures ) || !this.Validate() || blob.State != ObservationBase.STATE.OK )
                throw new FormatException( "Invalid Observation." );
            this.InitializeLogic();
            this.CalculateFares();
        }

        protected override void InitializeLogic()
        {
            AreaInfo = PowerReportUtils.CreateAreaInfo( blob, -1, true );
            // Only an InvalidOperationException from loading is caught: it sets an error status
            // and falls back to an empty configuration, while other exceptions reach the
            // constructor's caller.
            if ( Properties.Aneel.Default.UseDefaultTimeOfUse )
                try
                {
                    TimeOfUse.Serialization.TimeOfUseSave tmp = TimeOfUse.Serialization.TimeOfUseSave.LoadFromFile( Properties.Aneel.Default.DefaultTimeOfUse );
                    CurrentTimeOfUseConfiguration = tmp;
                }
                catch (InvalidOperationException e)
                {
                    StatusServices.StatusHandler.Default.Status = new StatusServices.ErrorStatus
                    {
                        Title = "MENSAGEM_ErrorLoad",
                        Description = "ERROR_Load",
                        Severity = StatusServices.ErrorStatus.ErrorSeverity.Expected,
                        InnerException = null,
                        ErrorCode = StatusServices.ErrorStatus.GetErrorCode( StatusServices.ErrorCodes.Modules.Reports, StatusServices.ErrorCodes.Operations.ImportFile, StatusServices.ErrorCodes.Error.FormatError, StatusServices.ErrorStatus.ErrorSeverity.Expected )
                    };
                    CurrentTimeOfUseConfiguration = new TimeOfUse.Serialization.TimeOfUseSave();
                    Console.WriteLine(e);
                }
                
            else
                CurrentTimeOfUseConfiguration = new TimeOfUse.Serialization.TimeOfUseSave();
        }

        public bool Validate()
        {
            PDEChartLogic pdelogic = new PDEChartLogic( DataSource );
            // True when at least one of the forward energy, energy or demand channels is present.
            return pdelogic.Data.Exists( x => x.Name == ACTIVE_ENERGY_DIR || x.Name == ACTIVE_DEMAND || x.Name == ACTIVE_ENERGY);
        }
/// <summary>
/// Calcula a simulação da fatura.
/// </summary>
        private void CalculateBillSimulation()
        {
            if ( Fares.Any() )
            {
                foreach (MyFare fare in Fares)
                {
                    // Only a ForaPonta range uses the FP prices; Normal ranges, other day types
                    // and the whole-log fare with no range all use the P prices. Demand is divided
                    // by 1000 before pricing, so a demand string of "2500" gives 2.5 times
                    // EnergyDemandFareP. float.Parse throws on a string that is not a number.
                    if (fare.range != null)
                    {
                        if ( fare.range.DayDefinitionType == TimeOfUse.DayDefinitionType.Normal )
                        {
                            fare.DemandValue = this.HasDemand ? ( float.Parse( fare.demand ) / 1000 ) * Properties.Settings.Default.EnergyDemandFareP : 0;
                            fare.EnergyValue = this.HasEnergy ? float.Parse( fare.energy ) * Properties.Settings.Default.EnergyConsuptionFareP : 0;
                        }
                        else if (fare.range.DayDefinitionType == TimeOfUse.DayDefinitionType.ForaPonta)
                        {
                            fare.DemandValue = this.HasDemand ? (float.Parse(fare.demand) / 1000) * Properties.Settings.Default.EnergyDemandFareFP : 0;
                            fare.EnergyValue = this.HasEnergy ? float.Parse(fare.energy) * Properties.Settings.Default.EnergyConsuptionFareFP : 0;
                        }
                        else
                        {
                            fare.DemandValue = this.HasDemand ? (float.Parse(fare.demand) / 1000) * Properties.Settings.Default.EnergyDemandFareP : 0;
                            fare.EnergyValue = this.HasEnergy ? float.Parse(fare.energy) * Properties.Settings.Default.EnergyConsuptionFareP : 0;
                        }
                    }
                    else
                    {
                        fare.DemandValue = this.HasDemand ? (float.Parse(fare.demand) / 1000) * Properties.Settings.Default.EnergyDemandFareP : 0;
                        fare.EnergyValue = this.HasEnergy ? float.Parse(fare.energy) * Properties.Settings.Default.EnergyConsuptionFareP : 0;
                    }
                }
            }
        }

        public void CalculateFares()
        {
            // Rebuilt from scratch on every call, so repeated refreshes do not stack fares.
            Fares = new List<MyFare>();
            HasDemand = CalculateEnergys(); // Checa se log contem demanda.
            // With no counters, which happens when the log has no timestamps, there is no energy.
            HasEnergy = Energies.Count != 0 && Energies[0].EnergyActive.Count != 0;
            CalculateAccumulatedEnergy();
            List<Color> colored = new List<Color>();
            // The first fare has no day definition and no ranges and is built over all counters.
            Fares.Add(new MyFare(null, null, HasDemand, Energies, this.IsLogBindedEnergy()));
            // Without a configuration only that first fare is kept, and the bill simulation is
            // skipped.
            if (CurrentTimeOfUseConfiguration == null)
                return;
            foreach (DayDefinition iter in CurrentTimeOfUseConfiguration.DayDefinitions)
                foreach (DayRange range in iter.Ranges)
                {
                    // A colour is added once across all day definitions, so ranges with that
                    // colour are grouped only from the first definition where it appears; the same
                    // colour in a later definition adds no fare.
                    if (!colored.Contains(range.Rate.Color))
                    {
                        colored.Add( range.Rate.Color );
                        Fares.Add(new MyFare(iter, iter.Ranges.Where(x => x.Rate.Color == range.Rate.Color).ToList(), HasDemand, Energies, this.IsLogBindedEnergy()));
                    }
                }
            // Chama o método que incrementa a fare com informações da fatura.
            if ( Properties.Settings.Default.EnableEnergyFareValues )
            {
                CalculateBillSimulation();
            }
        }

        /// <summary>
        /// Agrupa as energias por margens (ranges)
        /// </summary>
        private bool CalculateEnergys()
        {
            ObservationBase curent = DataSource.GetCurrentObservation();
            // Falls back to Ph when the log has no Phfwd channel.
            string energyName = new PDEChartLogic( DataSource ).Data.Exists( x => x.Name == ACTIVE_ENERGY_DIR ) ? ACTIVE_ENERGY_DIR : ACTIVE_ENERGY;
            List<float> activeEnergy = curent.GetAllObjects(curent.GetHeaderByName(energyName)).Select(x => (float)x).ToList();
            List<float> activeDemand = curent.GetAllObjects(curent.GetHeaderByName(ACTIVE_DEMAND)).Select(x => (float)x).ToList();
            // The timestamps drive the loop, and an energy or demand value is added only when its
            // column is long enough to have an entry at that index.
            List<DateTime> dates = curent.GetAllObjects(curent.GetHeaderByName("tsNow")).Select(x => (DateTime)x).ToList();

            // Turns per-interval values into running totals, e.g. [2, 3, 5] becomes [2, 5, 10].
            if ( this.IsLogBindedEnergy() )
                for ( int i = 1; i < activeEnergy.Count; i++ )
                    activeEnergy[i] += activeEnergy[i - 1];

            this.Energies.Clear();
            // The id changes whenever consecutive samples move to a different range or into or out
            // of uncovered time. Samples in range A, A, none, A get ids 0, 0, 1, 2, so a range
            // revisited later gets a new counter.
            int id = -1;
            DayRange prev = null;
            for ( int i = 0; i < dates.Count; i++ )
            {
                DateTime d = dates[i];
                bool hasFare = true;
                // A sample that matches several ranges is added to each of them, and the id moves
                // on between different matches.
                if ( CurrentTimeOfUseConfiguration != null )
                    foreach ( DorroVik.TimeOfUse.DayDefinition dd in CurrentTimeOfUseConfiguration.DayDefinitions )
                        foreach ( DorroVik.TimeOfUse.DayRange dr in dd.Ranges )
                        {
                            // Start and Stop are TimeSpans turned into DateTimes on day one, so
                            // only their time of day is compared.
                            DateTime dInit = new DateTime( dr.Start.Ticks );
                            DateTime dFinal = new DateTime( dr.Stop.Ticks );
                            if ( IsValidDate( dd.DaysOfWeek, dInit, dFinal, d ) )
                            {
                                if ( prev != dr )
                                    id++;
                                prev = dr;
                                hasFare = false;
                                MyEnergyCounter energy = this.Energies.FirstOrDefault( x => x.Range != null && x.ID == id );
                                if ( energy == null )
                                {
                                    energy = new MyEnergyCounter( dr, id );
                                    this.Energies.Add( energy );
                                }
                                if ( activeEnergy.Count > i )
                                    energy.EnergyActive.Add( new EnergyRegister( activeEnergy[ i ], d ) );
                                if( activeDemand.Count > i )
                                    energy.DemandActive.Add( activeDemand[ i ] );
                            }
                        }
                // Samples outside every range go to counters with a null Range, which get no
                // accumulated energy of their own.
                if ( hasFare )
                {
                    if ( prev != null )
                        id++;
                    prev = null;
                    MyEnergyCounter energy = this.Energies.FirstOrDefault( x => x.Range == null && x.ID == id );
                    if ( energy == null )
                    {
                        energy = new MyEnergyCounter( null, id );
                        this.Energies.Add( energy );
                    }
                    if ( activeEnergy.Count > i )
                        energy.EnergyActive.Add( new EnergyRegister( activeEnergy[ i ], d ) );
                    if ( activeDemand.Count > i )
                        energy.DemandActive.Add( activeDemand[ i ] );
                }
            }
            // Demand counts as present when the demand column has any values.
            return activeDemand.Count != 0;
        }

        /// <summary>
        /// Calcula a energia utilizada por range.
        /// </summary>
        private void CalculateAccumulatedEnergy()
        {
            // For each ranged counter, the energy is the last reading minus the first, plus its
            // share of the gap to the next counter.
            for ( int i = 0; i < Energies.Count; i++ )
            {
                MyEnergyCounter energy = Energies[ i ];
                if ( energy.Range != null && this.HasEnergy )
                {
                    // For running totals in the first counter, the last value alone is used, so
                    // [2, 5, 10] gives 10 rather than 8 and the first sample's own increment is
                    // counted.
                    if ( IsLogBindedEnergy() && i == 0 )
                        energy.AccumulatedEnergy += energy.EnergyActive.Last().Value;
                    else
                        energy.AccumulatedEnergy += energy.EnergyActive.Last().Value - energy.EnergyActive.First().Value;
                    if ( i + 1 < Energies.Count )
                        CalculateEnergyInBetweenRanges( energy, Energies[ i + 1 ] );
                }
            }
        }

        /// <summary>
        /// Calcula a energia consumida entre o ranges.
        /// </summary>
        private void CalculateEnergyInBetweenRanges( MyEnergyCounter actual, MyEnergyCounter next )
        {
            // Splits the energy between the last sample of one counter and the first sample of the
            // next. The split follows how far each sample lies from the range boundary, measured
            // in log intervals.
            float interval = DataSource.GetCurrentObservation().LogInterval;
            if ( actual.Range == null && next.Range == null )
                return;
            // The boundary is the end of the current range or, when that counter has no range, the
            // start of the next one.
            TimeSpan dInit = actual.Range != null ? actual.Range.Stop : ( next.Range != null ? next.Range.Start : new TimeSpan() );
            TimeSpan dFinal = next.Range != null ? next.Range.Start : ( actual.Range != null ? actual.Range.Stop : new TimeSpan() );
            // With a 600 s interval, a stop at 18:00 and a last sample at 17:55 give pA = 300 /
            // 600 = 0.5; a first next sample at 18:05 gives pB = 0.5, so a difference of 4 adds 2
            // to each.
            float pA = ( float )( dInit.TotalSeconds - actual.EnergyActive.Last().Date.TimeOfDay.TotalSeconds ) / interval;
            float pB = ( float )( next.EnergyActive.First().Date.TimeOfDay.TotalSeconds - dFinal.TotalSeconds ) / interval;
            float value = next.EnergyActive.First().Value - actual.EnergyActive.Last().Value;
            // When each sample lies a full interval from the boundary, pA is zeroed so the whole
            // difference goes to the next counter and nothing is counted twice.
            if ( pA == 1 && pB == 1 )
                pA = 0;
            actual.AccumulatedEnergy += pA * value;
            next.AccumulatedEnergy += pB * value;
        }

        private bool IsValidDate( List<ExtendedDayOfWeek> days, DateTime dInit, DateTime dFinal, DateTime t )
        {
            // Both ends are inclusive, so a sample exactly on the boundary of two adjacent ranges
            // matches both.
            bool greaterThanInit = t.TimeOfDay >= dInit.TimeOfDay;
            // A stop time of midnight is treated as the end of the day.
            bool lessThanFinal = dFinal.TimeOfDay == new TimeSpan( 0, 0, 0 ) || t.TimeOfDay <= dFinal.TimeOfDay;
            // The day is converted from DayOfWeek to ExtendedDayOfWeek by its numeric value.
            return days.Contains( ( ExtendedDayOfWeek )t.DayOfWeek ) && greaterThanInit && lessThanFinal;
        }

        private void Update()
        {
            // InitializeLogic is not called again, so the configuration file is not reloaded; a
            // configuration assigned through the property takes effect here.
            this.AreaInfo = PowerReportUtils.CreateAreaInfo( blob, -1, true );
            this.Energies = new List<MyEnergyCounter>();
            this.Fares = new List<MyFare>();
            this.CalculateFares();
        }

        internal override void Refresh()
        {
            this.Update();
        }

        /// <summary>
        /// Indica se o Log contém energia linkada.
        /// </summary>
        /// <returns>(bool) Retorna true se existe log de energia linkada.</returns>
        public bool IsLogBindedEnergy()
        {
            // The first product-area header whose mapped type is IsLogBindedEnergy is used. Any
            // exception during the lookup, including no such header, leaves logBinded null.
            List<ProductHeaderData> header = blob.ProductAreaHeaders;
            ProductHeaderData logBinded = null;

            try
            {
                logBinded = new ProductHeaderData( header.Where( (x => ProductAreaHeaderHandlers.Types[ x.Header.HexValue ] == ProductHeaderType.IsLogBindedEnergy ) ).First().Header,
                                                    header.Where( ( x => ProductAreaHeaderHandlers.Types[ x.Header.HexValue ] == ProductHeaderType.IsLogBindedEnergy ) ).First().Data );
            }
            catch
            {
                logBinded = null;
            }

            if ( logBinded != null )
            {
                // Only "Yes" or the localized yes string counts as true; any other stored value
                // gives false.
                if ( ( string ) logBinded.Data == Utils.StringLocalizavel( "STRING_Sim" ) || ( string ) logBinded.Data == "Yes" )
                    return true;
                return false;
            }
            // Logs with no such header use the EnergyRegister setting instead.
            return Properties.Aneel.Default.EnergyRegister;
        }
    }
}
