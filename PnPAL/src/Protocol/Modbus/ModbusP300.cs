/*
 * Modbus RTU driver that adds a set of legacy registers, served by function-30 and function-31
 * calls, on top of the registers loaded from XML. Loading or committing a register checks its
 * RegType. UNKNOWN registers go to RunFunction "Function30" for reads or "Function31" for writes,
 * with the reply size from GetResponseSize; all others go to the base class. The area, register
 * and block size set through SetArea, SetRegister and SetBlockSize are kept on the instance and
 * passed to every function-30 read, so they must be set before such a read. The RPCP300 handler
 * reaches SendReceiveLegacyFunction through its SendLegacyFunction event to carry these frames.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PnPAL.Register;
using PnPAL.Physical;
using PnPAL.PVServer;
using System.ServiceModel.Channels;
using System.ServiceModel;
using System.Globalization;
using PnPAL.RPC;

namespace PnPAL.Protocol.Modbus
{
    public class ModbusP300 : ModbusRTU
    {
        /// <summary>
        /// Block size, area and register index persist between calls and are passed unchanged to
        /// each Function30 read; they start at 0.
        /// </summary>
        protected int _blockSize;
        protected int _selectedArea;
        protected int _selectedRegister;

        //Aditional properties for PowerView and PowerVision
        /// <summary>
        /// Retorna a quantidade de gravações feitas no arquivo de medição
        /// </summary>
        public Int32 InfoGrandezasGravadas
        {
            get;
            set;
        }

        /// <summary>
        /// Reply sizes for the legacy registers at addresses 400 and 600. GetResponseSize returns
        /// these values, so they must be set before those registers are read; they start at 0.
        /// </summary>
        public Int32 TamanhoRespostaEnd400
        {
            get;
            set;
        }

        public Int32 TamanhoRespostaEnd600
        {
            get;
            set;
        }

        public ModbusP300(SwapMode sm, AddressingMode am, object address, string xmlPath, Type type, params object[] args) : base(sm, am, address, xmlPath, type, args) {}

        /// <summary>
        /// Determines if a message will have a response from the register.
        /// </summary>
        /// <param name="function"></param>
        /// <param name="address"></param>
        /// <returns></returns>
        protected virtual bool IsNoResponseRegister(byte function, int address)
        {
            // By default every request waits for a reply; ModbusSMCM overrides this.
            return false;
        }

        public void SetArea(int area)
        {
            _selectedArea = area;
        }

        public void SetBlockSize(int size)
        {
            this._blockSize = size;
        }

        public void SetRegister(int reg)
        {
            this._selectedRegister = reg;
        }

        /// <summary>
        /// Besides the standard send events, SendLegacyFunction is bound so the handler can send
        /// legacy function frames through SendReceiveLegacyFunction.
        /// </summary>
        protected override RPCBase CreateRPCHandler()
        {
            RPCP300 handler = new RPCP300();
            handler.SendFrame += SendAndReceiveMessage;
            handler.SendBroadcastMessage += SendBroadcastFrame;
            handler.SendFrameOfUnknownResponseLength += SendMessageAndReceiveUnknownLengthResponse;
            handler.SendLegacyFunction += SendReceiveLegacyFunction;
            return handler;
        }

        public override bool CreateRegisterDictionary(string path)
        {
            // The XML registers are loaded first, and the legacy registers below are then added
            // under their names.
            base.CreateRegisterDictionary(path);

            //Custom Modbus Components (not in a custom modbus xml)
            List<RegVELLENOLegacy> customRegisters = new List<RegVELLENOLegacy>();

            // The first two entries set no RLegacyType and use Holding, so they are read and
            // written through the base Modbus path, not the legacy functions.
            customRegisters.Add(
                new RegVELLENOLegacy("triggerPorData")
                {
                    FloatAddr = 12345,
                    IntAddr = 24690,
                    RegType = ModbusRegisterType.Holding,
                    RegLength = 16,
                });

            customRegisters.Add(
                new RegVELLENOLegacy("triggerPorTensao")
                {
                    FloatAddr = 12346,
                    IntAddr = 24692,
                    RegType = ModbusRegisterType.Holding,
                    RegLength = 16,
                });

            // Legacy registers use RegType UNKNOWN, so LoadRegister and WriteRegisterOnCommit send
            // them to the legacy functions. IntAddr also selects the reply size in
            // GetResponseSize; e.g. address 2 expects 7 bytes.
            customRegisters.Add(
                new RegVELLENOLegacy("LOG_STATUS") //Name of register								
                {
                    RLegacyType = RegisterLegacyType.Func30, //constant from RegisterLegacyType
                    FloatAddr = 2, //Click address (+ 1)
                    IntAddr = 2, //Click address (+ 1)
                    RegLength = 16, //Size of response (in bits, and I mean the number you will send to the comm port)
                    RegType = ModbusRegisterType.UNKNOWN, //Look at ModbusRegisterType (use unknown to legacy registers)
                    RegBytePos = ModbusRegBytePosition.None //Don't use
                });

            customRegisters.Add(
                new RegVELLENOLegacy("QuantAreas")
                {
                    RLegacyType = RegisterLegacyType.Func30,
                    FloatAddr = 3,
                    IntAddr = 3,
                    RegLength = 16,
                    RegType = ModbusRegisterType.UNKNOWN,
                    RegBytePos = ModbusRegBytePosition.None
                });
            customRegisters.Add(
                new RegVELLENOLegacy("Mem_Livre")
                {
                    RLegacyType = RegisterLegacyType.Func30,
                    FloatAddr = 150,
                    IntAddr = 150,
                    RegLength = 16,
                    RegType = ModbusRegisterType.UNKNOWN,
                    RegBytePos = ModbusRegBytePosition.None
                });
            customRegisters.Add(
                new RegVELLENOLegacy("InfoArea")
                {
                    RLegacyType = RegisterLegacyType.Func30,
                    FloatAddr = 200,
                    IntAddr = 200,
                    RegLength = 16,
                    RegType = ModbusRegisterType.UNKNOWN,
                    RegBytePos = ModbusRegBytePosition.None
                });
            customRegisters.Add(
                new RegVELLENOLegacy("Descarrega_Um_Registro")
                {
                    RLegacyType = RegisterLegacyType.Func30,
                    FloatAddr = 400,
                    IntAddr = 400,
                    RegLength = 16,
                    RegType = ModbusRegisterType.UNKNOWN,
                    RegBytePos = ModbusRegBytePosition.None
                });
            customRegisters.Add(
                new RegVELLENOLegacy("DescarregaBloco")
                {
                    RLegacyType = RegisterLegacyType.Func30,
                    FloatAddr = 600,
                    IntAddr = 600,
                    RegLength = 16,
                    RegType = ModbusRegisterType.UNKNOWN,
                    RegBytePos = ModbusRegBytePosition.None
                });
            customRegisters.Add(
                new RegVELLENOLegacy("FaltasDeEnergia")
                {
                    RLegacyType = RegisterLegacyType.Func30,
                    FloatAddr = 800,
                    IntAddr = 800,
                    RegLength = 16,
                    RegType = ModbusRegisterType.UNKNOWN,
                    RegBytePos = ModbusRegBytePosition.None
                });
            // Func31 registers are commands sent on commit rather than values loaded. Their
            // addresses 0, 1 and 6 each expect an 8-byte reply.
            customRegisters.Add(
                new RegVELLENOLegacy("PararLog")
                {
                    RLegacyType = RegisterLegacyType.Func31,
                    FloatAddr = 0,
                    IntAddr = 0,
                    RegLength = 16,
                    RegType = ModbusRegisterType.UNKNOWN,
                    RegBytePos = ModbusRegBytePosition.None
                });
            customRegisters.Add(
                new RegVELLENOLegacy("IniciarLog")
                {
                    RLegacyType = RegisterLegacyType.Func31,
                    FloatAddr = 1,
                    IntAddr = 1,
                    RegLength = 16,
                    RegType = ModbusRegisterType.UNKNOWN,
                    RegBytePos = ModbusRegBytePosition.None
                });
            customRegisters.Add(
                new RegVELLENOLegacy("LimpaMemoria")
                {
                    RLegacyType = RegisterLegacyType.Func31,
                    FloatAddr = 6,
                    IntAddr = 6,
                    RegLength = 16,
                    RegType = ModbusRegisterType.UNKNOWN,
                    RegBytePos = ModbusRegBytePosition.None
                });

            // Each handler is removed before it is added, so it is attached exactly once.
            foreach (RegVELLENOLegacy reg in customRegisters)
            {
                reg.Fetch -= LoadRegisters;
                reg.Fetch += LoadRegisters;
                reg.Commit -= WriteRegisterOnCommit;
                reg.Commit += WriteRegisterOnCommit;
                this.Registers.Add(reg.Key, reg);
            }


            return true;
        }

        public override void LoadRegister(RegisterBase reg)
        {

            // The cast assumes a ModbusRegister, and an UNKNOWN register is further assumed to be
            // a RegVELLENOLegacy.
            ModbusRegister mreg = reg as ModbusRegister;

            ModbusRegisterType regType = mreg.RegType;
            switch (regType)
            {
                case ModbusRegisterType.UNKNOWN:
                    // Registradores do diaglog (modbus legado)
                    if ((mreg as RegVELLENOLegacy).RLegacyType == RegisterLegacyType.Func30)
                    {
                        // Arguments are the register, the slave address as a byte, the register
                        // address, the expected reply size, then the stored area, register and
                        // block size.
                        RunFunction("Function30", new object[] { mreg, (byte)Address, mreg.IntAddr, GetResponseSize(mreg), 
                                                                 this._selectedArea, this._selectedRegister, this._blockSize});
                    }
                    break;
                default:
                    base.LoadRegister(mreg);
                    break;
            }
        }

        public override bool WriteRegisterOnCommit(RegisterBase reg)
        {
            ModbusRegister mreg = reg as ModbusRegister;

            // Registers with a regular type are written by the base class.
            if (mreg.RegType != ModbusRegisterType.UNKNOWN) return base.WriteRegisterOnCommit(mreg);

            // Only Func31 registers send anything; other legacy registers return true without
            // writing.
            if ((mreg as RegVELLENOLegacy).RLegacyType == RegisterLegacyType.Func31)
            {
                RunFunction("Function31", new object[] { mreg, GetResponseSize(mreg), (byte)Address});
            }
            
            return true;
        }

        /// <summary>
        /// Maps a legacy register address to the exact reply length in bytes that
        /// SendReceiveLegacyFunction reads; e.g. InfoArea at 200 expects 35 bytes here. Subclasses
        /// replace single entries, and an unlisted address throws ProtocolException.
        /// </summary>
        protected virtual int GetResponseSize(ModbusRegister register)
        {
            int address = register.IntAddr;
            switch (address)
            {
                case 0:
                case 1:
                    return 8;
                case 2:
                case 3:
                    return 7;
                case 6:
                    return 8;
                case 150:
                    return 9;
                case 200:
                    return 35;
                case 400:
                    return TamanhoRespostaEnd400;
                case 600:
                    return TamanhoRespostaEnd600;
                case 800:
                    return 205;
                default:
                    throw new ProtocolException("This function is not supported for this equipment: " + address);
            }
        }

        public byte[] SendReceiveLegacyFunction(byte[] message, int responseLength)
        {
            // Unlike the legacy send, the whole reply is read at once with the given length, so
            // that length must be exact.
            PhysicalLayer.BeginTransaction();
            bool transactionEnded = false;
            try
            {
                PhysicalLayer.Write(message);

                // For a no-response register the frame is sent and returned, and nothing is read.
                if (IsNoResponseRegister(message[1], (message[2] << 8) + message[3])) return message;

                byte[] responseMsg = new byte[responseLength];

                responseMsg = PhysicalLayer.Read(responseLength);

                // A set high bit in byte 1 marks an exception reply, and byte 2 carries its code.
                if ((responseMsg[1] & 0x80) != 0)
                {
                    throw new ModbusException("Modbus error. Error code " + responseMsg[2].ToString());
                }

                int startAddr = (message[2] << 8) + message[3];

                // Replies from 400 and 600 skip the CRC comparison here; every other reply must
                // end in the CRC that VerifyCRC fills in.
                if (startAddr == 400 || startAddr == 600)
                {
                    //Postpone raw data confirmation
                    return responseMsg;
                }

                byte[] crc = new byte[2];
                CRC.VerifyCRC(responseMsg, ref crc);

                if (crc[0] != responseMsg[responseMsg.Length - 2] || crc[1] != responseMsg[responseMsg.Length - 1])
                {
                    throw new ModbusException("Invalid CRC Code.");
                }

                return responseMsg;
            }
            catch
            {
                // On failure the transaction is ended here, and finally does not end it again.
                transactionEnded = true;
                this.PhysicalLayer.EndTransaction();
                throw;
            }
            finally
            {
                if (!transactionEnded) this.PhysicalLayer.EndTransaction();
            }
        }

        public override EquipmentIdentification IdentifyEquipment()
        {
            // A reply is accepted only if it is exactly 15 bytes long; null or any other length
            // makes identification return null.
            byte[] respostaMsg = (byte[])RunFunction("SlaveID", new object[] { Address});

            // verifica se retornou a quantidade certa, sem erro e se o CRC está certo
            // apesar de ter sido testado extensivamente, um número aleatório pode retornar
            // OK, improvável, mas possível.
            if (respostaMsg == null || respostaMsg.Length != 15) return null;

            // Bytes 7-10 form the 32-bit ID, big-endian, e.g. 00 00 01 02 gives 258, and bytes
            // 11-12 form the model number.
            Int32 ID = (respostaMsg[7] << 24) + (respostaMsg[8] << 16) + (respostaMsg[9] << 8) + respostaMsg[10];
            Int32 Modelo = (respostaMsg[11] << 8) + respostaMsg[12];
            Int32 Versao = 0x0 ; //Independent version token
            // Bytes 3-6 are read as a 32-bit value, converted by HexToFloat and printed with three
            // decimals under en-US culture, so the decimal separator is always a dot.
            Int32 Version = (respostaMsg[3] << 24) + (respostaMsg[4] << 16) + (respostaMsg[5] << 8) + respostaMsg[6];
            String strVersaoFuncoes = String.Format(CultureInfo.GetCultureInfo("en-US"), "{0:f3}", DataConversionHub.HexToFloat(Version));

            // The ID becomes the serial-number string, and the version field is fixed at 0.
            return new EquipmentIdentification(new DorroVik.DefEquipamentos.EquipInfoBase("VELLENO", Modelo, Versao ,strVersaoFuncoes), ID.ToString(), null);
        }
    }
}
