/*
 * Holds one harmonic order's chart entry: a label, the order number, a value per channel A, B and
 * C, and visibility and removal flags, with Parity derived from the order.
 */
using System.Reflection;

namespace DorroVik.DataView.Charts
{
    public abstract class HarmonicLevel
    {
        [Obfuscation(Feature = "renaming")]
        public string Label { get; set; }

        public int IndexHarmonic { get; set; }

        public Parity Parity
        {
            get
            {
                // Order 3 gives Odd, while 4 and 0 give Even; a negative odd order such as -3
                // leaves -1, which is still Odd.
                return IndexHarmonic % 2 != 0 ? Parity.Odd : Parity.Even;
            }
        }

        [Obfuscation(Feature = "renaming")]
        public double ChannelA { get; set; }

        [Obfuscation(Feature = "renaming")]
        public double ChannelB { get; set; }

        [Obfuscation(Feature = "renaming")]
        public double ChannelC { get; set; }

        public bool IsVisible { get; set; }

        public bool IsRemoved { get; set; }
    }
}
