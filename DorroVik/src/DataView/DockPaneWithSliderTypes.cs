/*
 * A dock pane contract for time-range sliders: a fixed outer date range, a selected range that can
 * be set, and a drag mode that either lets the window move freely or keeps its size fixed.
 */
using System;
using System.Reflection;

namespace DorroVik.DataView
{
    [Obfuscation(Feature = "renaming")]
    public interface IDockPaneWithSlider
    {
        DateTime RangeStartDate { get; }
        DateTime RangeEndDate { get; }

        DateTime RangeStartSelectedDate { get; set; }
        DateTime RangeEndSelectedDate { get; set; }

        /// <summary>
        /// The zoom bounds come as long tick counts, while the range properties are DateTime
        /// values.
        /// </summary>
        void ZoomAt(long startTicks, long endTicks);

        bool UpdateDisabled { get; set; }

        bool ImplementsDockSlider { get; }

        /// <summary>
        /// Sets the window from a register count and a float interval; RegisterInterval reports the
        /// interval back as a TimeSpan.
        /// </summary>
        void SetRegisterWindow(int registers, float interval);

        WindowSliderDragMode DragMode { get; }

        TimeSpan RegisterInterval { get; }
    }

    [Obfuscation(Feature = "renaming")]
    public enum WindowSliderDragMode
    {
        Draggable,
        FixedSize
    }

    public delegate void RangeSelectionChangedEventHandler(object sender, RangeSelectionChangedEventArgs e);
}
