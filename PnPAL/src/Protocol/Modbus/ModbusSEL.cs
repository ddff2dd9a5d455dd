using System;
using System.Linq;
using DorroVik.DefEquipamentos;
using PnPAL.RPC;
using PnPAL.Register;
using static PnPAL.Register.ModbusRegister;

namespace PnPAL.Protocol.Modbus
{
    /// <summary>
    /// Classe comunicação Modbus para equipamentos SEL
    /// </summary>
    public class ModbusSEL : ModbusRTU
    {
        /// <summary>
        /// Instancia um protocolo Modbus para comunicação com o equipamento SEL
        /// </summary>
        /// <param name="sm">Modo de Swap do protocolo</param>
        /// <param name="am">Modo de endereçamento do protocolo</param>
        /// <param name="address">Endereço do equipameto</param>
        /// <param name="xmlPath">Arquivo de registradores</param>
        /// <param name="type">Tipo de camada física</param>
        /// <param name="args">Parâmetros da camada física</param>
        public ModbusSEL(SwapMode sm, AddressingMode am, object address, string xmlPath, Type type, params object[] args)
            : base(sm, am, address, xmlPath, type, args) {
        }


        /// <summary>
        /// Identifica o equipamento consultado na porta
        /// </summary>
        /// <returns></returns>
        public override EquipmentIdentification IdentifyEquipment() {
            string[] keys = { "SERIAL_NUMBER_H", "SERIAL_NUMBER_L", "VENDOR_CODE", "PRODUCT_CODE", "FIRMWARE_REVISION", "FIRMWARE_BUILD_NUM" };
            // These addresses line up one-to-one with the keys. Registers.Add throws if the method
            // runs twice on the same map.
            int[] locRegs = { 314, 315, 16384, 16385, 16388, 16397 };
            string manuf; int modl; int modelVariation; string firmware;

            /*Configura os registradores*/
            for (int k = 0; k < keys.Count(); k++) {
                Registers.Add(keys[k], new Register.ModbusRegister(keys[k]) { RegBytePos = ModbusRegBytePosition.None, IntAddr = locRegs[k], RegType = ModbusRegisterType.Holding, RegLength = 16 });
                Registers[keys[k]].Invalidate(); //Invalida o registrador
                LoadRegisters(keys[k]); //carrega os valores
            }
            /*Lẽ os valores em cache e capta as informações necessárias.*/
            manuf = Registers["VENDOR_CODE"].Value == 0x0361 ? "SEL" : string.Empty;
            // Only product code 0x6B is recognised, and anything else becomes 0.
            modl = Registers["PRODUCT_CODE"].Value == 0x6B ? 0x6B : 0;
            modelVariation = 1;
            firmware = ((Registers["FIRMWARE_REVISION"].Value.Value).ToString());
            // The serial is the high word shifted up, ORed with the low word, and shown unsigned.
            // For example, 0x0001 and 0x0002 give 65538.
            int locHi = ((Registers["SERIAL_NUMBER_H"].Value.Value) << 16);
            string serial = ((uint)(locHi | Registers["SERIAL_NUMBER_L"].Value.Value)).ToString();

            return new EquipmentIdentification(new EquipInfoBase(manuf, modl, modelVariation, firmware), serial);
        }

    }
}
