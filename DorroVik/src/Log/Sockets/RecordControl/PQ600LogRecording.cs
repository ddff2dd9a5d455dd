/*
 * Checks whether the recording areas were cleared after a format by polling the area count until
 * it reads zero.
 */
using System;
using System.Threading;
using PnPAL.Physical.Layers;
using DorroVik.Core;

namespace DorroVik.Log.Sockets.RecordControl
{
    class PQ600LogRecording : M500LogRecording
    {
        public PQ600LogRecording(Meter CurrentEquipment) : base(CurrentEquipment) { }

        public override bool FormatSuccessful()
        {
            var result = false;
            int retries;
            // Up to ten polls, each after a one-second wait. Timeouts and Ethernet errors count as
            // a failed poll and other exceptions propagate; false means the count never read zero.
            for (retries = 10; retries > 0 && result == false; retries--)
            {
                try
                {
                    Thread.Sleep(1000);
                    Equipment.Registers[AreaCountRegister].Invalidate();
                    result = (int)Equipment.Registers[AreaCountRegister] == 0;
                }
                catch (TimeoutException) { }
                catch (EthernetException) { }
            }
            return result;
        }
    }
}
