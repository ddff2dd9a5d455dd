using System;
using DorroVik.DefEquipamentos;
using PnPAL.RPC;
using PnPAL.Register;
using static PnPAL.Register.ModbusRegister;
using static PnPAL.RPC.RPCSchneiderPM210;

namespace PnPAL.Protocol.Modbus {
    /// <summary>
    /// Classe comunicação Modbus para equipamentos Schneider Generic
    /// </summary>
    public class ModbusSchneider : ModbusRTU {
        /// <summary>
        /// Instancia um protocolo Modbus para comunicação com o equipamento Schneider Generic
        /// </summary>
        /// <param name="sm">Modo de Swap do protocolo</param>
        /// <param name="am">Modo de endereçamento do protocolo</param>
        /// <param name="address">Endereço do equipameto</param>
        /// <param name="xmlPath">Arquivo de registradores</param>
        /// <param name="type">Tipo de camada física</param>
        /// <param name="args">Parâmetros da camada física</param>
        public ModbusSchneider(SwapMode sm, AddressingMode am, object address, string xmlPath, Type type, params object[] args)
            : base(sm, am, address, xmlPath, type, args) {
        }

        protected override RPCBase CreateRPCHandler() {
            var rpc = new RPCSchneiderPM210();
            rpc.SendFrame += this.SendAndReceiveMessage;
            rpc.SendBroadcastMessage += this.SendBroadcastFrame;
            rpc.SendFrameOfUnknownResponseLength += this.SendMessageAndReceiveUnknownLengthResponse;
            return rpc;

        }

        /// <summary>
        /// Identifica o equipamento consultado na porta
        /// </summary>
        /// <returns></returns>
        public override EquipmentIdentification IdentifyEquipment() {
            string deviceIdKey = "deviceID";
            string firmwareKey = "firmwareVersionOS";
            string rsnKey = "serialNumber";

            string manuf = "Schneider";

            // The identification registers are defined only when the map is empty. With a loaded
            // map, those keys must already exist.
            if (Registers.Count == 0 ) {
                Registers.Add(deviceIdKey, new Register.ModbusRegister(deviceIdKey) { RegBytePos = ModbusRegBytePosition.None, FloatAddr = 7003, IntAddr = 7003, RegType = ModbusRegisterType.Holding, RegLength = 16 });
                Registers.Add(firmwareKey, new Register.ModbusRegister(firmwareKey) { RegBytePos = ModbusRegBytePosition.None, FloatAddr = 7000, IntAddr = 7000, RegType = ModbusRegisterType.Holding, RegLength = 16 });
                // The serial number is 32-bit and its FloatAddr differs from its IntAddr, so the
                // two addressing modes point at different locations.
                Registers.Add(rsnKey, new Register.ModbusRegister(rsnKey) { RegBytePos = ModbusRegBytePosition.None, FloatAddr = 3501, IntAddr = 7001, RegType = ModbusRegisterType.Holding, RegLength = 32 });
            }
            // Invalidating the registers forces a fresh device read instead of reusing cached
            // values.
            Registers[deviceIdKey].Invalidate();
            Registers[firmwareKey].Invalidate();
            Registers[rsnKey].Invalidate();

            LoadRegisters(deviceIdKey);
            LoadRegisters(firmwareKey);
            LoadRegisters(rsnKey);

            int modl = (int)Registers[deviceIdKey].Value;
            int modelVariation = 1;
            int typeInt = (int)Registers[firmwareKey].Value;
            // The firmware value is shown as major.minor with three minor digits. For example,
            // 1234 becomes "1.234".
            string firmware = string.Format("{0}.{1:D3}" ,typeInt / 1000 , typeInt % 1000); //Converte o inteiro para este formato no indentation PM210
            int rsnInt = (int)Registers[rsnKey].Value;
            // The serial is shown as 8 uppercase hex digits. For example, 1000 becomes "000003E8".
            string rsn = rsnInt.ToString("X8"); //Converte para HEX

            // The firmware text goes into the info object, and the hex serial is passed as the
            // second argument.
            return new EquipmentIdentification(new EquipInfoBase(manuf, modl, modelVariation, firmware), rsn);
        }

    }
}
