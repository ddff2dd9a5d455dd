using System;
using System.Linq;
using System.Reflection;
using OxyPlot;
using DorroVik.DataView.Charts;

namespace DorroVik.Instantanea.Harmonics
{
    public class InterharmonicsValue : IDataPointProvider
    {
        [Obfuscation(Feature = "renaming")]
        public int Index { get; private set; }

        [Obfuscation(Feature = "renaming")]
        public double Value { get; private set; }

        [Obfuscation(Feature = "renaming")]
        public Parity Parity { get; private set; }

        public InterharmonicsValue(int i, double val)
        {
            Index = i;
            Value = val;
            // Parity follows the order: even orders are Even, odd orders Odd. The TID point at
            // index 0 counts as even.
            Parity = (i % 2 == 0) ? Parity.Even : Parity.Odd;
        }

        public DataPoint GetDataPoint()
        {
            // X is the order number itself, not its position among the categories.
            return new DataPoint(this.Index, this.Value);
        }
    }
}
