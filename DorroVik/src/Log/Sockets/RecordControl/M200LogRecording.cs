/*
 * Reads and writes the meter's memory status register. Reads that fail are retried, and on one
 * equipment family a write gets a wider link timeout; everything else comes from the base
 * recording classes.
 */
using System;
using System.Threading;
using PnPAL.Physical.Layers;
using DorroVik.Core;

namespace DorroVik.Log.Sockets.RecordControl
{
    class M200LogRecording : PQ600LogRecording
    {
        public M200LogRecording(Meter CurrentEquipment) : base(CurrentEquipment) { }

        public override int Status
        {
            get
            {
                Equipment.Registers[StatusRegName].Invalidate();
                // Up to six reads are tried, and any exception counts as a failed try. Success
                // sets retries to -2, which ends the loop and lets the check below tell success
                // apart from running out of tries.
                int retries = 5;
                while (retries >= 0)
                {
                    try
                    {
                        _status = (int)Equipment.Registers[StatusRegName];
                        retries = -2;
                    }
                    catch
                    {
                        retries--;
                    }
                }
                if (retries != -2)
                    throw new TimeoutException();
                Console.WriteLine(" estado memoria {0}", _status);
                return _status;
            }
            set
            {
                Equipment.Registers[StatusRegName].Invalidate();
            
                // For the M300 family a write gets a link timeout of at least 10000, and the
                // previous timeout is put back after the write.
                if (Equipment.EquipFamily == DefEquipamentos.EquipmentFamily.M300 && Equipment.Protocol.PhysicalLayer.Timeout < 10000)
                {
                    var ts = Equipment.Protocol.PhysicalLayer.Timeout;
                    Equipment.Protocol.PhysicalLayer.Timeout = 10000;
            
                    Equipment.Registers[StatusRegName].Value = value;
            
                    Equipment.Protocol.PhysicalLayer.Timeout = ts;
                }
                else
                {
                    Equipment.Registers[StatusRegName].Value = value;
                }
            
                // The cached value and change notice follow only a write that did not throw.
                _status = value;
                OnPropertyChanged("Status");
            }
        }
    }
}
