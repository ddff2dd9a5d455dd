/*
 * Converts the two LineChartView axes to string keys and numeric indices, and keys back to axes,
 * through three static lookup tables. The key-to-axis table is built by inverting the axis-to-key
 * table, so the two directions cannot drift apart.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace DorroVik.DataView.Charts
{
    [System.Reflection.Obfuscation(Feature = "renaming", ApplyToMembers = true)]
    public static class AxisExtensions
    {
        private static readonly Dictionary<LineChartView.Axis, string> axisKeyDictionary = new Dictionary<LineChartView.Axis, string>
        {
            { LineChartView.Axis.Primary, "leftAxis" },
            { LineChartView.Axis.Secondary, "rightAxis" }
        };

        /// <summary>
        /// This must stay declared after axisKeyDictionary, because static initializers run in
        /// textual order. The keys must also stay distinct, or ToDictionary throws and the class
        /// fails to initialize.
        /// </summary>
        private static readonly Dictionary<string, LineChartView.Axis> keyAxisDictionary
            = axisKeyDictionary.ToDictionary(x => x.Value, x => x.Key);

        private static readonly Dictionary<LineChartView.Axis, int> axisIndexDictionary = new Dictionary<LineChartView.Axis, int>
        {
            { LineChartView.Axis.Primary, 1 },
            { LineChartView.Axis.Secondary, 2 }
        };

        public static string ToKey(this LineChartView.Axis input)
        {
            // An axis value without an entry gives null here and -1 from ToIndex, but an exception
            // from GetAxisFromKey.
            if (!axisKeyDictionary.Keys.Contains(input))
            {
                return null;
            }

            return axisKeyDictionary[input];
        }

        public static int ToIndex(this LineChartView.Axis input)
        {
            if (!axisIndexDictionary.Keys.Contains(input))
            {
                return -1;
            }

            return axisIndexDictionary[input];
        }

        public static LineChartView.Axis GetAxisFromKey(this string input)
        {
            // The lookup is case-sensitive, so "LeftAxis" throws.
            if (!keyAxisDictionary.Keys.Contains(input))
            {
                throw new InvalidCastException($"Cannot cast '{input}' to Axis");
            }

            return keyAxisDictionary[input];
        }
    }
}
