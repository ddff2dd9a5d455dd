/*
 * One plotted sample: the sample number on X and the converted reading on Y. GetDataPoint hands
 * the pair to OxyPlot.
 */
using OxyPlot;
using System;
using System.Reflection;

namespace DorroVik.Oscillography
{
    public class OscillographyValue : IDataPointProvider
    {
        [Obfuscation(Feature = "renaming")]
        public double Index { get; private set; }

        [Obfuscation(Feature = "renaming")]
        public double Value { get; private set; }

        public OscillographyValue(double i, double val)
        {
            Index = i;
            Value = val;
        }
        
        public DataPoint GetDataPoint()
        {
            return new DataPoint(Index, Value);
        }
    }
}
