using System;
using System.Linq;
using PnPAL.Protocol;
using PnPAL.Protocol.Modbus;
using PnPAL.Register;

namespace DorroVik.Projects.Networks
{
    /// <summary>
    /// Gives a meter on a network a new Modbus address by its serial number.
    /// </summary>
    public static class EquipmentIdentification
    {
        /// <summary>
        /// Set-new-address registers of the meters (serial number, then the new address, 32 bits
        /// each), as 16-bit (0xCB20) and as 32-bit (0x6590) register addresses.
        /// </summary>
        private const int INT_ADD_SETNEWADDRESS_BROADCAST = 52000;
        private const int FLOAT_ADD_SETNEWADDRESS_BROADCAST = 26000;

        /// <summary>
        /// Broadcasts the serial number and the new address with the given swap and addressing; only
        /// the meter with that serial number takes it. The broadcast gets no answer, so with
        /// tryReconnect the meter is identified at its new address and a TimeoutException tells that
        /// it did not answer.
        /// </summary>
        public static void SetNewAddressFromSerialNumber(NetworkData network, int serialNumber, int newAddress, NEW_ADDRESS_TYPE type, bool tryReconnect, SwapMode swap, AddressingMode addressing)
        {
            // The protocol needs a valid address of its own (1 to 247); the broadcast frame goes to 0.
            using (ProtocolBase protocol = ConnectionUtils.CreateGenericProtocol(network, newAddress.ToString()).First())
            {
                ModbusBase modbus = (ModbusBase)protocol;
                modbus.SwapMode = swap;
                modbus.AddressingMode = addressing;
                modbus.WriteRegisters(new RegisterBase[]
                {
                    new ModbusRegister("SerialNumber") { IntAddr = INT_ADD_SETNEWADDRESS_BROADCAST, FloatAddr = FLOAT_ADD_SETNEWADDRESS_BROADCAST, RegType = ModbusRegisterType.Holding, RegLength = 32, RegBytePos = ModbusRegBytePosition.None },
                    new ModbusRegister("NewAddress") { IntAddr = INT_ADD_SETNEWADDRESS_BROADCAST + 2, FloatAddr = FLOAT_ADD_SETNEWADDRESS_BROADCAST + 1, RegType = ModbusRegisterType.Holding, RegLength = 32, RegBytePos = ModbusRegBytePosition.None }
                }, new object[] { serialNumber, newAddress }, true);
            }

            if (tryReconnect && ConnectionUtils.IdentifyEquipment(network, newAddress, false) == null)
                throw new TimeoutException();
        }
    }
}
