using System;
using System.Windows;

namespace DorroVik.DataView
{
    /// <summary>
    /// Events arguments for the range selection changes
    /// </summary>
    public class RangeSelectionChangedEventArgs : RoutedEventArgs
    {
        private long newRangeStart;
        /// <summary>
        /// Rage start position in file
        /// </summary>
        public long NewRangeStart
        {
            get { return newRangeStart; }
            // The setter is public, so a handler can change the range after the event is raised.
            // Later handlers then see the changed value.
            set { newRangeStart = value; }
        }
        private long newRangeStop;
        /// <summary>
        /// Range stop position in file
        /// </summary>
        public long NewRangeStop
        {
            get { return newRangeStop; }
            set { newRangeStop = value; }
        }

        /// <summary>
        /// Create a new instance of the class
        /// </summary>
        /// <param name="newRangeStart">Range start in file</param>
        /// <param name="newRangeStop">Range stop in file</param>
        internal RangeSelectionChangedEventArgs(long newRangeStart, long newRangeStop)
        {
            // Values are stored as given. Nothing here checks that start is not after stop, or
            // that either position lies within the file.
            NewRangeStart = newRangeStart;
            NewRangeStop = newRangeStop;
        }

        /// <summary>
        /// Create a new instance of the class
        /// </summary>
        /// <param name="slider">WindowSlider referencia</param>
        internal RangeSelectionChangedEventArgs(WindowSlider slider) : this(slider.RangeStartSelected, slider.RangeStopSelected)
        {
        }
    }
}
