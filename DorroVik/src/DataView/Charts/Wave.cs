/*
 * Stores a waveform as a list of boxed double samples, tagged with a phase and a measured
 * quantity. Points can be appended from double or object lists. AddHarmonic adds another series to
 * the stored samples element by element.
 */
using DorroVik.Log;
using System.Collections.Generic;

namespace DorroVik.DataView.Charts
{
    public class Wave
    {
        /// <summary>
        /// Holds boxed doubles, which AddHarmonic casts back to double.
        /// </summary>
        public List<object> Items { get; set; }

        public tagphase Phase { get; set; }

        public tagquantitymeasured QuantityMeasured { get; set; }

        public Wave()
        {
            Items = new List<object>();
        }

        public Wave(List<double> points)
        {
            Items = new List<object>();

            foreach (double y in points)
            {
                Items.Add(y);
            }
        }

        public void InsertPoints(List<double> points)
        {
            foreach (double y in points)
            {
                Items.Add(y);
            }
        }

        public void InsertPoints(List<object> points)
        {
            // Each element must be a boxed double, or the cast throws InvalidCastException.
            foreach (double y in points)
            {
                Items.Add(y);
            }
        }

        public void AddHarmonic(List<double> points)
        {
            // Length comes from Items, so points needs at least that many entries; any extras are
            // ignored. E.g. [1, 2] plus [0.5, 0.5, 9] gives [1.5, 2.5].
            int pointsCount = this.Items.Count;
            object[] pointsArray = Items.ToArray();
            double[] harmonics = points.ToArray();
            Items.Clear();
            for (int i = 0; i < pointsCount; i++)
                Items.Add((double)pointsArray[i] + harmonics[i]);
        }

    }
}
