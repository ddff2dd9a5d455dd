// Stand-in for GSF's Ticks: a point in time.
using System;

namespace GSF
{
    /// <summary>A point in time, as the COMTRADE writer takes it.</summary>
    public struct Ticks
    {
        public Ticks(DateTime time)
        {
            Value = time;
        }

        public DateTime Value { get; }
    }
}
