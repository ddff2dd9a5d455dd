using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;
using DorroVik.TimeOfUse;

namespace DorroVik.DataView.Reports
{
    /// <summary>
    /// One energy reading of the log: its (running total) value and its time.
    /// </summary>
    public class EnergyRegister
    {
        public EnergyRegister(float value, DateTime date)
        {
            Value = value;
            Date = date;
        }

        public float Value { get; private set; }

        public DateTime Date { get; private set; }
    }

    /// <summary>
    /// The readings of one uninterrupted stretch of the log inside one time-of-use range (Range),
    /// or outside every range (Range null), and the energy used in it.
    /// </summary>
    public class MyEnergyCounter
    {
        public MyEnergyCounter(DayRange range, int id)
        {
            Range = range;
            ID = id;
            EnergyActive = new List<EnergyRegister>();
            DemandActive = new List<float>();
        }

        public DayRange Range { get; private set; }

        public int ID { get; private set; }

        public List<EnergyRegister> EnergyActive { get; private set; }

        public List<float> DemandActive { get; private set; }

        public float AccumulatedEnergy { get; set; }
    }

    /// <summary>
    /// One line of the time-of-use report: the energy used and the highest demand in the ranges
    /// of one rate. Without a day definition it is the whole log's total. The energy and demand
    /// are texts in the current culture; EnergyValue and DemandValue are the simulated bill.
    /// </summary>
    public class MyFare
    {
        public DayRange range;
        public SolidColorBrush color;
        public string name;
        public string energy;
        public string demand;

        public MyFare(DayDefinition dayDefinition, List<DayRange> ranges, bool hasDemand, List<MyEnergyCounter> energies, bool isLogBindedEnergy)
        {
            IEnumerable<MyEnergyCounter> counters;
            float used;
            if (dayDefinition == null || ranges == null || ranges.Count == 0)
            {
                name = Utils.StringLocalizavel("REPORT_Total");
                color = new SolidColorBrush(Colors.Transparent);
                counters = energies;
                var readings = energies.SelectMany(x => x.EnergyActive).ToList();
                // The readings are running totals; a linked-energy log starts its total at zero.
                used = readings.Count == 0 ? 0 : isLogBindedEnergy ? readings.Last().Value : readings.Last().Value - readings.First().Value;
            }
            else
            {
                range = ranges[0];
                name = range.Rate.Name;
                color = new SolidColorBrush(range.Rate.Color);
                counters = energies.Where(x => x.Range != null && ranges.Contains(x.Range)).ToList();
                used = counters.Sum(x => x.AccumulatedEnergy);
            }
            energy = used.ToString("F2");
            var demands = counters.SelectMany(x => x.DemandActive).ToList();
            demand = hasDemand && demands.Count > 0 ? demands.Max().ToString("F2") : (0f).ToString("F2");
        }

        public float EnergyValue { get; set; }

        public float DemandValue { get; set; }
    }
}
