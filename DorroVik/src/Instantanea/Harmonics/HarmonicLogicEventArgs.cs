/*
 * Event data that hands a HarmonicsLogic instance to its handlers.
 */
using System;

namespace DorroVik.Instantanea.Harmonics
{
    public class HarmonicLogicEventArgs : EventArgs
    {
        public HarmonicsLogic Logic { get; private set; }
        public HarmonicLogicEventArgs(HarmonicsLogic logic)
        {
            this.Logic = logic;
        }
    }
}
