/*
 * Chart enums and contracts: series combining logic, chart kinds, harmonic parity and type,
 * histogram axis and scale choices, and a composite chart that converts to a ChartView.
 */
using OxyPlot;
using OxyPlot.Axes;
using OxyPlot.Series;
using System.Reflection;

namespace DorroVik.DataView.Charts
{
    [Obfuscation(Feature = "renaming")]
    public enum ChartOperation
    {
        /// <summary>
        /// Or is 0, so an unset ChartOperation combines with Or.
        /// </summary>
        Or,
        And
    }

    [Obfuscation(Feature = "renaming")]
    public enum ChartType
    {
        /// <summary>
        /// CycleChart is 0 and UnknownChart is last, at 15; a member inserted before UnknownChart
        /// shifts its number and the numbers of the members after it.
        /// </summary>
        CycleChart, Disturbances, PowerFactorChart, PowerFactorPhasorChart, HarmonicsChart, HistogramChart,
        InterharmonicsChart, WaveForm, PowerDemandEnergyChart, WaveReplayChart, LineChart, UnbalanceChart, FlickerLineChart,
        FrequencyChart, HarmonicsLineChart, UnknownChart
    }

    public interface IComposedChartView
    {
        ChartView AsChartView();
    }

    public enum Parity
    {
        Even,
        Odd,
        /// <summary>
        /// Both is 2 and follows Even and Odd; it is a third value and not a flag combination.
        /// </summary>
        Both
    }

    public enum HarmonicType
    {
        Current,
        Voltage
    }

    [Obfuscation(Exclude = true)]
    public enum HistogramHorizontalAxis
    {
        PerUnit,
        Percentage,
        QuantityUnit
    }

    public enum HistogramType
    {
        Samples,
        Occurrences,
        Percentage
    }

    public enum Direction {
        Positive,
        Negative,
        Neutral
    }
}
