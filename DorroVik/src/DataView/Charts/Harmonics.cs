/*
 * Pairs a channel frequency with one harmonic value.
 */
using DorroVik.Log;

namespace DorroVik.DataView.Charts
{
    class Harmonics
    {

        public int ChannelFrequency { get; set; }
        
        public double Value { get; set; }

    }
}
