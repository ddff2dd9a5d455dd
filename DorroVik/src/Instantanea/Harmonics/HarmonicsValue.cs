/*
 * One harmonic reading, which OxyPlot can plot as a point at (Index, Value).
 */
using System.Reflection;
using DorroVik.DataView.Charts;
using System;

namespace DorroVik.Instantanea.Harmonics
{
    public class HarmonicsValue : OxyPlot.IDataPointProvider
    {
        [Obfuscation(Feature = "renaming")]
        public int Index { get; private set; }

        [Obfuscation(Feature = "renaming")]
        public double Value { get; private set; }

        [Obfuscation(Feature = "renaming")]
        public Parity Parity { get; private set; }

        public HarmonicsValue(int i, double val)
        {
            Index = i;
            Value = val;
            // Index 4 and THD's index 0 are Even, and 3 is Odd. In C#, -3 % 2 is -1, so negative
            // indices count as Odd.
            Parity = (i % 2 == 0 ? Parity.Even : Parity.Odd);
        }

        public OxyPlot.DataPoint GetDataPoint()
        {
            return new OxyPlot.DataPoint(Index, Value);
        }
    }
}
