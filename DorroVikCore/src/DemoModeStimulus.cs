/*
 * Holds per-channel voltage and current magnitudes and phases plus an optional frequency; struct
 * copies share the same lists.
 */
using System.Collections.Generic;

namespace DorroVik.Core
{
    public struct DemoModeStimulus
    {
        public List<float> Voltages { get; set; }
        public List<float> Currents { get; set; }
        public List<float> VoltagePhases { get; set; }
        public List<float> CurrentPhases { get; set; }
        public float? Frequency { get; set; }
    }


}
