using EquipmentCore;
using System;
using System.Collections.Generic;
using System.Linq;
using DorroVik.DefEquipamentos;
using PnPAL.RPC;
using PnPAL.Protocol.Modbus;


namespace PnPAL.Protocol.Modbus
{
    /// <summary>
    /// Classe comunicação Modbus para equipamentos M150
    /// </summary>
    public class ModbusM150 : ModbusRTU
    {
        /// <summary>
        /// Instancia um protocolo Modbus para comunicação com o equipamento M150
        /// </summary>
        /// <param name="sm">Modo de Swap do protocolo</param>
        /// <param name="am">Modo de endereçamento do protocolo</param>
        /// <param name="address">Endereço do equipameto</param>
        /// <param name="xmlPath">Arquivo de registradores</param>
        /// <param name="type">Tipo de camada física</param>
        /// <param name="args">Parâmetros da camada física</param>
        public ModbusM150(SwapMode sm, AddressingMode am, object address, string xmlPath, Type type, params object[] args)
            : base(sm, am, address, xmlPath, type, args) {

            // The M150 gets a 500 ms setup time and keeps the base timeout.
            this.PhysicalLayer.SetupTime = 500;
        }
        protected override RPCBase CreateRPCHandler() {
            var rpc = new RPCM150();
            rpc.SendFrame += this.SendAndReceiveMessage;
            rpc.SendBroadcastMessage += this.SendBroadcastFrame;
            rpc.SendFrameOfUnknownResponseLength += this.SendMessageAndReceiveUnknownLengthResponse;
            return rpc;

        }

        public override bool WriteRegisters(IEnumerable<Register.RegisterBase> regs, IEnumerable<object> values, bool broadcast) {
            /* A referência para identificação de como deve ser implementado:
             * 
             * Situação:
             * Registradores 16 bits = Modo EL
             * Registradores Long = Modo normal 
             * 
             * Como sua situação é bem peculiar (Encontrar o registrador MSB e/ou LSB na lista de valores desejados, o código dela é funciona para OutOnTime, 
             * o qual possui 2 32bits) Mudei apenas ela
             */

            /* Validated params */
            if (regs.Count() != values.Count())
                throw new ArgumentException();
            // Values are paired with registers by position and then sorted by float address. Each
            // value must be unboxable as int.
            RegisterValuePair[] kv = regs.Zip(values, (o, e) => new RegisterValuePair { Register = o as Register.ModbusRegister, Value = (int)e }).OrderBy(o => o.Register.FloatAddr).ToArray();
            IEnumerable<RegisterValuePair> query = kv;

            /* Validate if all registers are of the same type (mixing different types is not allowed) */
            IEnumerable<Register.ModbusRegister> queryRegs = query.Select(x => x.Register);
            Register.ModbusRegister reg1 = queryRegs.First();
            Register.ModbusRegisterType functionType = reg1.RegType;
            int size = reg1.RegLength;
            // Only Holding registers of one type and one bit length are accepted. The only
            // exception is a single Coil sent as broadcast.
            if (queryRegs.Count(o => o.RegType != functionType || o.RegLength != size) != 0 || functionType != Register.ModbusRegisterType.Holding) {
                if (!(queryRegs.Count() == 1 && functionType == Register.ModbusRegisterType.Coil && broadcast))
                    throw new InvalidOperationException();
            }
            // 16-bit registers use Short addressing, and any other length uses Long.
            AddressingMode regMode = reg1.RegLength == 16 ? AddressingMode.Short : AddressingMode.Long;

            /* Os registradores devem ser contíguos */
            int lastAddr = reg1.FloatAddr;
            foreach (var locReg in queryRegs) {
                if (!ReferenceEquals(locReg, reg1)) {
                    // A gap larger than one float address is rejected. Equal addresses are
                    // allowed, because MSB/LSB and bit-range parts share an address.
                    if (locReg.FloatAddr - lastAddr > 1)
                        throw new InvalidOperationException();
                    lastAddr = locReg.FloatAddr;
                }
            }

            using (var locEnum = query.Where(o => o.Register.RegBytePos == Register.ModbusRegBytePosition.MSB).GetEnumerator()) {
                while (locEnum.MoveNext()) {
                    var kvMSB = locEnum.Current;
                    var locValues = query.Where(o => (o.Register.FloatAddr == kvMSB.Register.FloatAddr) && (o.Register.RegBytePos == Register.ModbusRegBytePosition.LSB)); //Seleciona apenas o LSB correspondente ao MSB
                    if (locValues.Count() == 0)
                        throw new ArgumentException("If MSB is in list, LSB should be there too");

                    var kvLSB = locValues.First(); //Relação LSB com MSB segundo serie ELO92

                    // MSB and LSB each carry one byte, and they are joined into one word. For
                    // example, MSB 0x12 and LSB 0x34 give 0x1234. The join happens on the pair
                    // objects, so the query must be enumerated from the same array.
                    kvMSB.Value = (((kvMSB.Value & 0xFF) << 8) | (kvLSB.Value & 0xFF)); //Faz o join do valor do MSB com LSB segundo serie ELO92
                }
            }
            /*Remove LSB of querry, as all of its data are into MSB (as realized into if cycle before) */

            if (query.Any(l => l.Register.RegBytePos == Register.ModbusRegBytePosition.LSB && !query.Any(m => m.Register.FloatAddr == l.Register.FloatAddr && m.Register.RegBytePos == Register.ModbusRegBytePosition.MSB)))
                throw new ArgumentException("If LSB is in list, MSB should be there too");
            query = query.Where(o => !(o.Register.RegBytePos == Register.ModbusRegBytePosition.LSB));
            int firstAddr = query.First().Register.FloatAddr;
            // If every remaining entry is a bit range of the same register, the entries are merged
            // into one register write.
            if (query.All(x => x.Register.FloatAddr == firstAddr && x.Register.RegBytePos == Register.ModbusRegBytePosition.BitRange)) {
                int value = 0;
                foreach (var loc_Reg in query) { /*Realiza o join dos dados para serem escritos num único registrador. */
                    // The bit range is written "high:low". For example, "7:4" gives end 7 and init
                    // 4.
                    int end = int.Parse(loc_Reg.Register.RegBitRange.Split(':')[0]); //Obtém o endereço final
                    int init = int.Parse(loc_Reg.Register.RegBitRange.Split(':')[1]); //Obtém o endereço de início

                    //Inicializa o array da máscara
                    int locAnd = 0;
                    /*Monta a máscara fazendo a soma de todos os bits que devem ser zeros*/
                    for (int i = init; i <= end; ++i) {
                        // For bits 4 to 7 the mask is 0xF0, so locAndNotMask is 0xFF0F.
                        locAnd += 1 << i;
                    }

                    /*Passa o valor para "1" em todos os registradores, zerando os bits que NÃO serãomodificados*/
                    int locAndNotMask = locAnd ^ 0xFFFF;
                    /*Zera os bits e realiza o or para adicionar o novo bit*/
                    value &= locAndNotMask;
                    // The value is masked to the width of its range, so bits that are too wide
                    // are dropped.
                    value |= (loc_Reg.Value << (init)) & locAnd;

                }

                // The merged value starts from 0, so any bits not listed in the query are written
                // as zero.
                var frame = (byte[])this.WriteRegister(this.AddressingMode == AddressingMode.Short ? query.First().Register.IntAddr : firstAddr, regMode, value);
                if (broadcast) {
                    if (queryRegs.Count() == 1 && functionType == Register.ModbusRegisterType.Coil) //CASO ÚNICO É TIPO COIL
                        SendBroadcastFrame((byte[])this.WriteCoil(firstAddr, (int)values.First() != 0 ? 0xFF00 : 0x0000));
                    else
                        SendBroadcastFrame(frame);
                }
                else {
                    int rxFrameLength = this.GetWriteMultipleRegistersResponseLength(frame);
                    SendAndReceiveMessage(frame, rxFrameLength);
                }
            }
            else {

                foreach (var X in query) {
                    // The cache keeps the unswapped value, and the frame carries the swapped one.
                    X.Register.cachedValue = X.Value;
                    X.Value = this.ApplySwaps(regMode, X.Value);
                }
                // The start address comes from the lowest-addressed register after sorting.
                int addr = this.AddressingMode == AddressingMode.Short ? reg1.IntAddr : reg1.FloatAddr;
                int[] convertedValues;
                // A Long register on a Short-addressed link is split into two words, high word
                // first. For example, 0x00010002 becomes 1 and 2.
                if (regMode == AddressingMode.Long && this.AddressingMode == AddressingMode.Short) { 
                    //mode on. Split by words.
                    convertedValues =
                        query
                        .SelectMany(o => new int[] { (o.Value >> 16) & 0xFFFF, o.Value & 0xFFFF })
                        .ToArray(); 
                }
                else {
                    convertedValues = query.Select(o => o.Value).ToArray();
                }
                var frame = (byte[])this.WriteMultipleRegisters(addr, regMode, convertedValues.Cast<object>().ToArray());
                if (broadcast) {
                    if (queryRegs.Count() == 1 && functionType == Register.ModbusRegisterType.Coil) {//CASO ÚNICO É TIPO COIL
                        this.SendBroadcastFrame((byte[])this.WriteCoil(addr, (int)values.First() != 0 ? 0xFF00 : 0x0000)); //Envia o quadro em tudoo domínio.
                    }
                    else {
                        SendBroadcastFrame(frame);
                    }
                }
                else {
                    int rxFrameLength = this.GetWriteMultipleRegistersResponseLength(frame);
                    SendAndReceiveMessage(frame, rxFrameLength);
                }
            }
            return true;
        }

        public override EquipmentIdentification IdentifyEquipment() {
            var readed = (byte[])RunFunction("CheckEquip", Address); //readed
            // The high byte of the returned word has to equal the slave address. No serial or
            // firmware is read.
            int modbusAddr = (readed[3] << 8) | (readed[4]);//readed
            if((modbusAddr >> 8) == Convert.ToInt32(Address))
                return new EquipmentIdentification(new EquipInfoBase("VELLENO", EquipmentUtils.M150, 0, "1.0.0i"),"-");
            return null;
        }
    }
}
