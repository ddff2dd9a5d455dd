/*
 * Modbus RTU driver that runs only over a PVCommunication physical layer and can hand that layer a
 * meter to use on demand.
 */
using PnPAL.Physical.Layers;
using PnPAL.PVServer;
using System;

namespace PnPAL.Protocol.Modbus
{
    public class ModbusPV : ModbusRTU
    {
        PVMeter _meter;
        private PVCommunicationServerClient Client
        {
            get
            {
                return (PhysicalLayer as PVCommunication).Client;
            }
        }

        private PVCommunication PVComm
        {
            get
            {
                return PhysicalLayer as PVCommunication;
            }
        }

        public ModbusPV(PVMeter meter, SwapMode sm, AddressingMode am, object address, string xmlPath, Type type, params object[] args) : base(sm, am, address, xmlPath, type, args)
        {
            // The base constructor has already built the physical layer, so for any other layer
            // type it is disposed before throwing.
            if (type != typeof(PVCommunication))
            {
                this.PhysicalLayer.Dispose();
                throw new InvalidOperationException("Modbus PowerVIEW does not implement physical layers other than PVCommunication");
            }

            _meter = meter;
            // A null meter leaves the layer's OnDemandMeter as it was.
            if(_meter != null)
            {
                PVComm.OnDemandMeter = _meter;
            }
        }
    }
}
