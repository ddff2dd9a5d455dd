/*
 * Plain data holders for a disturbance record and for a labelled, timestamped value. Only the
 * disturbance computes anything: it classes each event as momentary or temporary by its duration.
 * A new disturbance starts with SensitivityRegion set to None.
 */
using OxyPlot;
using OxyPlot.Annotations;
using OxyPlot.Axes;
using static DorroVik.MemoriaMassa.MemoriaMassaM500;
using System;
using System.Printing;
using System.Windows;
using System.Windows.Controls;

namespace DorroVik.DataView.Reports
{
    public class EventField
    {
        public string FieldName { get; set; }
        public string Label { get; set; }
        public double Value { get; set; }
        public DateTime DateTime { get; set; }
    }

    public class ANEELDisturbance
    {
        public DisturbiosPQ600? Type { get; set; }
        public DateTime? Start { get; set; }
        public TimeSpan? Duration { get; set; }
        public float? QuantityLevel { get; set; }
        public float? QuantityLevelPU { get; set; }
        public ANEELDisturbancePhase Phase { get; set; }
        public ANEELDisturbanceEventType EventType
        {
            get
            {
                // Duration must be set before this is read, because Value on a null Duration
                // throws InvalidOperationException. At 3.0 s the result is Temporary and at 2.9 s
                // it is Momentary.
                if (this.Duration.Value.TotalSeconds >= 3d)
                {
                    return ANEELDisturbanceEventType.Temporary;
                }

                return ANEELDisturbanceEventType.Momentary;
            }
        }
        public ANEELSensitivityRegion SensitivityRegion { get; set; }

        public ANEELDisturbance()
        {
            this.SensitivityRegion = ANEELSensitivityRegion.None;
        }
    }
}
