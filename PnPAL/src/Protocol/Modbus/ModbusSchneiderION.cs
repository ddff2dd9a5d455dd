using System;
using System.Linq;
using PnPAL.Register;
using PnPAL.RPC;
using DorroVik.DefEquipamentos;
using static PnPAL.Register.ModbusRegister;

namespace PnPAL.Protocol.Modbus
{
    /// <summary>
    /// Classe comunicação Modbus para equipamentos Schneider ION
    /// </summary>
    public class ModbusSchneiderION : ModbusRTU
    {
        /// <summary>
        /// Instancia um protocolo Modbus para comunicação com o equipamento Schneider ION
        /// </summary>
        /// <param name="sm">Modo de Swap do protocolo</param>
        /// <param name="am">Modo de endereçamento do protocolo</param>
        /// <param name="address">Endereço do equipameto</param>
        /// <param name="xmlPath">Arquivo de registradores</param>
        /// <param name="type">Tipo de camada física</param>
        /// <param name="args">Parâmetros da camada física</param>
        public ModbusSchneiderION(SwapMode sm, AddressingMode am, object address, string xmlPath, Type type, params object[] args)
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
            string address = "MeterName[{0}]";
            int length = 12;
            int start = 1901 ;
            for(int item = start; item < start + length; item++) {
                // Twelve 16-bit holding registers are registered. The name index 1901 to 1912 maps
                // to IntAddr 1900 to 1911. Calling this twice adds duplicate keys.
                Registers.Add(string.Format(address, item), new Register.ModbusRegister(string.Format(address, item)) { RegBytePos = ModbusRegBytePosition.None, IntAddr = item-1, RegType = ModbusRegisterType.Holding,  RegLength = 16 });
            }
            LoadRegisters(string.Format(address, start ), null,length);
            RegisterBase[] regsRet = GetRegisters(string.Format(address,start), length);
            string txt = CreateStringFromRegs(regsRet) ;
            string manuf = "Schneider";
            // The first 4 characters must be digits, or int.Parse throws.
            int modl = int.Parse(txt.Substring(0, 4));
            int modelVariation = 1;
            // The serial starts at character 5, and character 4 is skipped as a separator. NUL
            // padding is removed.
            string rsn = txt.Substring(5).Replace("\0", string.Empty);
            string nome = string.Empty;

            return new EquipmentIdentification(new EquipInfoBase(manuf, modl, modelVariation, rsn), nome);

        }

        private string CreateStringFromRegs(RegisterBase[] regs) {
            //2 bytes por registrador
            var bytes = regs.Select(x => x.GetCachedValue());
            string txt = string.Empty;
            foreach (int? item in bytes) {
                // Each register gives two characters, high byte first. A null cached value becomes
                // char 0.
                txt += ((char)((item >> 8) & 0xFF)).ToString() + ((char)(item & 0xFF)).ToString();
            }
            return txt;
        }


    }
}
