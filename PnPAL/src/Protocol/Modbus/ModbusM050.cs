using EquipmentCore;
using System;
using System.Collections.Generic;
using System.Linq;
using PnPAL.Register;
using PnPAL.RPC;
using DorroVik.DefEquipamentos;
using static PnPAL.Register.ModbusRegister;

namespace PnPAL.Protocol.Modbus {
    /// <summary>
    /// Classe comunicação Modbus para equipamentos M050
    /// </summary>
    public class ModbusM050 : ModbusRTU {
        /// <summary>
        /// Instancia um protocolo Modbus para comunicação com o equipamento M050
        /// </summary>
        /// <param name="sm">Modo de Swap do protocolo</param>
        /// <param name="am">Modo de endereçamento do protocolo</param>
        /// <param name="address">Endereço do equipameto</param>
        /// <param name="xmlPath">Arquivo de registradores</param>
        /// <param name="type">Tipo de camada física</param>
        /// <param name="args">Parâmetros da camada física</param>
        public ModbusM050(SwapMode sm, AddressingMode am, object address, string xmlPath, Type type, params object[] args)
            : base(sm, am, address, xmlPath, type, args) {
            // The M050 gets a 1000 ms setup time and a 5000 ms timeout, both set after the base
            // constructor has built the physical layer.
            PhysicalLayer.SetupTime = 1000;
            PhysicalLayer.Timeout = 5000;

        }

        protected override RPCBase CreateRPCHandler() {
            var rpc = new RPCM050();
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
            // The CheckEquip response is indexed by fixed byte positions, so it must hold at least
            // 11 bytes or the indexing throws.
            var readed = (byte[])RunFunction("CheckEquip", Address) ; //readed

            // The serial number is the big-endian word in bytes 3 and 4. For example, 0x03 0xE8
            // gives 1000.
            int rsn = (readed[3] << 8) | readed[4];
            // The firmware word order is swapped: bytes 9 and 10 form the high word and bytes 7
            // and 8 the low word.
            int frmW = (readed[9] << 24) | (readed[10] << 16) | (readed[7] << 8) | (readed[8]);
    
            // A serial below 1000 is taken to mean the device is not an M050, so identification
            // returns null.
            if(rsn >= 1000)
                return new EquipmentIdentification(new EquipInfoBase("VELLENO", EquipmentUtils.M050, 0,rsn.ToString()), frmW.ToString());
            return null;
        }


        public override bool LoadRegisters(string RegStart, string RegEnd = null, int? RegAmount = null) {
            //Comando distinto de 0x03 e 0x04 - cuidado ao requisitar endereços adjacentes!
            try {
                bool ret = true; //Variavel de retorno

                ModbusRegister m1 = Registers[RegStart] as ModbusRegister; //Pega o primeiro registrador da lista pelo índice
                ModbusRegister m2 = RegEnd != null ? Registers[RegEnd] as ModbusRegister : null; //Pega o último da lista também, caso não seja nulo.

                // Length is twice the span between the float addresses. For example, float
                // addresses 10 to 12 give (12 - 10 + 1) * 2 = 6. With no end register it is 0.
                int length = m2 != null ? ((m2.FloatAddr - m1.FloatAddr) + 1) * 2 : 0; //multiplica por 2 pois faz a requisição de word em word


                // The custom block read runs only for two distinct registers. A single register,
                // or the same register given twice, goes to the base read.
                if ((m2 != null) && (m1 != m2)) {

                    // If the registers are in different blocks, or the end comes before the start,
                    // nothing is read and the method still returns true.
                    if (m1.Block.Name == m2.Block.Name && m1.FloatAddr < m2.FloatAddr) {
                        /*Monta o frame da requisição*/
                        byte[] frame = new byte[] { (byte)Address, 0x00, (byte)(m1.IntAddr >> 8), (byte)m1.IntAddr, (byte)(length >> 8), (byte)length, 0x00, 0x00 };
                        switch (m1.RegType) {
                            case ModbusRegisterType.Holding:
                                frame[1] = 0x03;
                                break;
                            case ModbusRegisterType.Input:
                                frame[1] = 0x04;
                                break;
                            case ModbusRegisterType.UNKNOWN:
                                // UNKNOWN registers use function code 0x20, and its request frame
                                // has the same layout as a normal read.
                                frame[1] = 0x20;
                                break;
                        }

                        /*Calcula o CRC*/
                        CRC.EvaluateCRC(frame);

                        // The expected reply size is address, function, byte count, length*2 data
                        // bytes and 2 CRC bytes.
                        byte[] receivedFrame = SendAndReceiveMessage(frame, (2 + 1 + length * 2 + 2));

                        if (receivedFrame != null) {
                            List<ModbusRegister> regs = GetRegistersToUpdate(frame, receivedFrame, AddressingMode.Long, true);
                            UpdateRegisters(frame, receivedFrame, AddressingMode.Long, regs);
                        }
                    }
                } else
                    return base.LoadRegisters(RegStart, RegEnd, RegAmount); //Carrega normalmente da forma tràdicional
                return ret; //retorn o valor de sucesso na leitura
            }
            catch {
                // Any failure, such as a missing key or a bad reply, reports false instead of
                // throwing.
                return false;
            }

        }

        public override bool WriteRegisterOnCommit(Register.RegisterBase reg) {

            /* Trata casos excessão */
            Register.ModbusRegister loc_reg = reg as Register.ModbusRegister; //realiza o cast do registrador para ser tratado
            
            /*Verifica se está escrevendo nos registradores de calibração. Caso esteja tem que ser diferente.*/
            if (loc_reg.Key.Contains("u32ganho_V") || loc_reg.Key.Contains("u32ganho_I") || loc_reg.Key.Contains("u16phsi")) {
                // Calibration registers are always written as one 32-bit big-endian value using
                // function 0x10 with a quantity of 2, whatever size the register declares.
                byte[] frame = new byte[] { (byte)Address, 0x10, (byte)(loc_reg.IntAddr >> 8), (byte)(loc_reg.IntAddr), 0x00, 0x02, 0x04,
                                (byte)((loc_reg.cachedValue.Value >> 24) & 0xFF),(byte)((loc_reg.cachedValue.Value >> 16) & 0xFF),
                                (byte)((loc_reg.cachedValue.Value >> 8) & 0xFF),(byte)((loc_reg.cachedValue.Value) & 0xFF), 0x00, 0x00};
                CRC.EvaluateCRC(frame);
                byte[] locTemp = SendAndReceiveMessage(frame, 8);
                // A Modbus exception reply sets the high bit of the function code, so a matching
                // function code means the write succeeded.
                return locTemp[1] == frame[1];
            }
            else if(loc_reg.RegType == Register.ModbusRegisterType.UNKNOWN) {
                // UNKNOWN registers are written with function 0x21. A 16-bit register sends 2 data
                // bytes; any other length sends 3 data bytes with byte count 0x03.
                byte[] frame = loc_reg.RegLength == 16 ? new byte[] { (byte)Address, 0x21, (byte)(loc_reg.IntAddr >> 8), (byte)(loc_reg.IntAddr), 0x00, 0x01, 0x02,
                                         (byte)(loc_reg.cachedValue.Value >> 8),(byte)(loc_reg.cachedValue.Value),0x00,0x00}
                                                       : new byte[] { (byte)Address, 0x21, (byte)(loc_reg.IntAddr >> 8), (byte)(loc_reg.IntAddr), 0x00, 0x01,0x03,
                                         (byte)(loc_reg.cachedValue.Value >> 16), (byte)(loc_reg.cachedValue.Value >> 8),(byte)(loc_reg.cachedValue.Value),0x00,0x00};
                CRC.EvaluateCRC(frame);
                SendAndReceiveMessage(frame, 8); //Realiza apenas o envio pois o equipamento não tem nada pra falar :)
                // The reply is not checked, so this branch always reports success.
                return true;
            }
            else {
                // Ordinary writes are sent without swapping. Afterwards the mode is forced back to
                // Word, not to the value it had before.
                this.SwapMode = SwapMode.None; //Por se tratar de registradores diferentes, realiza swap pra valor negativo.
                try {
                    return base.WriteRegisterOnCommit(reg);
                }
                finally {
                    this.SwapMode = SwapMode.Word; //Apenas para garantir que vai retornar ao normal.
                }
                
            }
        }

        public override bool WriteRegisters(IEnumerable<Register.RegisterBase> regs, IEnumerable<object> values, bool broadcast) {
            // The same rule applies to batch writes: no swap during the write, then Word is
            // restored even if the base write throws.
            this.SwapMode = SwapMode.None; //Por se tratar de registradores diferentes, realiza swap pra valor negativo.
            try {
                return base.WriteRegisters(regs, values, broadcast);
            }
            finally {
                this.SwapMode = SwapMode.Word; //Apenas para garantir que vai retornar ao normal.
            }
        }

    }
}
