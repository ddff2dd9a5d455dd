using PnPAL.RPC;
using PnPAL.Register;
using System;
using System.Collections.Generic;
using System.Linq;

namespace PnPAL.Protocol.Modbus
{
    /// <summary>
    /// Class representing the modbus tcp.
    /// </summary>
    public class ModbusTCP : ModbusBase
    {
       #region constants

        /// <summary>
        /// Max Amount of Int registers according to the ACK ON parameter
        /// </summary>
        private const int MaxAmountIntRegistersFloatACKOn = 124;

        /// <summary>
        /// Max Amount of Int registers
        /// </summary>
        private const int MaxAmountIntRegisters = 125;

        /// <summary>
        /// Max Amount of Float registers
        /// </summary>
        private const int MaxAmountFloatRegisters = 62;

        /// <summary>
        /// Max Amount of Int registers in extended mode
        /// </summary>
        private const int XMaxAmountIntRegisters = 2050;
        
        /// <summary>
        /// Max Amount of Float registers in extended mode
        /// </summary>
        private const int XMaxAmountFloatRegisters = 1025;

        /// <summary>
        /// Length of multiple registers write response
        /// </summary>
        private const int MULTIPLE_REGISTERS_RESPONSE_LENGTH = 12;
        #endregion

        #region contructors
        /// <summary>
        /// Class constructor
        /// </summary>
        /// <param name="sm">Swap mode of float 32 registers</param>
        /// <param name="am">Addressing mode of modbus protocol</param>
        /// <param name="address">Modbus protocol's adress: IP:Port.</param>
        /// <param name="xmlPath">Path to the xml document with physical layer and modbus register configs</param>
        /// <param name="type">Physical layer type</param>
        /// <param name="args">Physical layer arguments. Null in this case.</param>
        public ModbusTCP(SwapMode sm, AddressingMode am, object address, string xmlPath, Type type, params object[] args) : base(sm, am, address, xmlPath, type, args)
        {
            if (address == null)
            {
                throw new ArgumentNullException("Protocol address cannot be null");
            }

            this.Address = (string)address;
        }
        /// <summary>
        /// Class constructor
        /// </summary>
        /// <param name="sm">Swap mode of float 32 registers</param>
        /// <param name="am">Addressing mode of modbus protocol</param>
        /// <param name="XModFunc">Type of ModbusTCP Addressing: Extended(True) or Regular(False)</param>
        /// <param name="address">Modbus protocol's adress: IP:Port.</param>
        /// <param name="xmlPath">Path to the xml document with physical layer and modbus register configs</param>
        /// <param name="type">Physical layer type</param>
        /// <param name="args">Physical layer arguments. Null in this case.</param>
        public ModbusTCP(SwapMode sm, AddressingMode am, bool XModFunc, string address, string xmlPath, Type type, params object[] args) : base(sm, am, XModFunc, address, xmlPath, type, args)
        {
            if (address == null)
            {
                throw new ArgumentNullException("Protocol address cannot be null");
            }

            this.Address = address;
        }
        #endregion

        #region private methods
        /// <summary>
        /// Assemble a command to be sent on physical layer.
        /// </summary>        
        /// <param name="input">Byte array of data to be sent</param>
        /// <returns>Byte array for being sent on physical layer</returns>
        private byte[] AssembleMessage(byte[] input)
        {
            // The MBAP header is six zero bytes (transaction id, protocol id, length) followed by
            // the unit id, so every frame carries transaction id 0.
            List<byte> header = new List<byte>();
            for (int i = 0; i < 6; i++)
            {
                header.Add(0);
            }
            // network identifier
            header.Add(0x01);

            // The PDU starts at index 7, which is where GetRegistersToUpdate and UpdateRegisters
            // look for the function code, address and quantity.
            header = header.Concat(input).ToList();
            // The length field counts the unit id plus the PDU, so a 5-byte PDU gives a 12-byte
            // frame with header[5] = 6. Only the low length byte is written; byte 4 stays zero.
            header[5] = (byte)(header.Count - 6);

            return header.ToArray();
        }

        /// <summary>
        /// Wraps each block PDU from ReadMultipleBlocks in its own MBAP header, in place, keeping
        /// the queue order and each block's expected response length.
        /// </summary>
        private System.Collections.Generic.List<MessageQueue> AssembleMessageList(System.Collections.Generic.List<MessageQueue> list)
        {
            foreach (MessageQueue message in list)
            {
                message.message = AssembleMessage(message.message);
            }
            return list;
        }
        #endregion
        #region protected methods
        /// <summary>
        /// Read coil.
        /// </summary>
        /// <param name="startAddr">Start address</param>
        /// <param name="length">Number of coils to be read</param>
        /// <returns>Modbus message</returns>
        protected override object ReadCoil(int startAddr, ushort length)
        {
            return AssembleMessage((byte[])base.ReadCoil(startAddr, length));
        }

        /// <summary>
        /// Read holding.
        /// </summary>
        /// <param name="startAddr">Start address</param>
        /// <param name="regType">Address mode: Short or Long</param> 
        /// <param name="length">Number of holdings to be read</param>
        /// <returns>Modbus message</returns>
        protected override object ReadHolding(int startAddr, AddressingMode regType, ushort length)
        {
            return AssembleMessageList((List<MessageQueue>)base.ReadHolding(startAddr, regType, length));
        }

        /// <summary>
        /// Read input.
        /// </summary>
        /// <param name="startAddr">Start address</param>
        /// <param name="regType">Address mode: Short or Long</param> 
        /// <param name="length">Number of inputs to be read</param>
        /// <returns>Modbus message</returns>
        protected override object ReadInput(int startAddr, AddressingMode regType, ushort length)
        {
            return AssembleMessageList((List<MessageQueue>)base.ReadInput(startAddr, regType, length));
        }

        /// <summary>
        /// Read discrete.
        /// </summary>
        /// <param name="startAddr">Start address</param>
        /// <param name="length">Number of discretes to be read</param>
        /// <returns>Modbus message</returns>
        protected override object ReadDiscrete(int startAddr, ushort length)
        {
            return AssembleMessage((byte[])base.ReadDiscrete(startAddr, length));
        }

        /// <summary>
        /// Write coil.
        /// </summary>
        /// <param name="startAddr">Start address</param>
        /// <param name="value">Value to be write</param>
        /// <returns>Modbus message</returns>
        protected override object WriteCoil(int startAddr, object value)
        {
            return AssembleMessage((byte[])base.WriteCoil(startAddr, value));
        }

        /// <summary>
        /// Writing registers.
        /// </summary>
        /// <param name="startAddr">Start address</param>
        ///<param name="regType">Address mode: Short or Long</param>         
        /// <param name="value">Value to be write</param>
        /// <returns>Modbus message</returns>
        protected override object WriteRegister(int startAddr, AddressingMode regType, object value)
        {
            return AssembleMessage((byte[])base.WriteRegister(startAddr, regType, value));
        }

        /// <summary>
        /// Writing multiple registers.
        /// </summary>
        /// <param name="startAddr">Start address</param>
        ///<param name="regType">Address mode: Short or Long</param> 
        /// <param name="values">Values to be write</param>
        /// <returns>Modbus message</returns>
        protected override object WriteMultipleRegisters(int startAddr, AddressingMode regType, object[] values)
        {
            return AssembleMessage((byte[])base.WriteMultipleRegisters(startAddr, regType, values));
        }

        /// <summary>
        /// A coil read reply has 7 MBAP bytes, the function code and a byte count (9 bytes), then
        /// one bit per coil packed into bytes. For 10 coils that is 9 + 1 + (9 / 8) = 11 bytes; for
        /// 8 coils it is 10.
        /// </summary>
        protected override int ReadingCoilResponseLength(int regAmount, AddressingMode dataType)
        {
            return 9 + 1 + ((regAmount - 1) / 8);
        }

        /// <summary>
        /// Every frame the RPC handler sends goes through this class, so it gets the same
        /// transaction locking and exception checks as the register reads.
        /// </summary>
        protected override RPCBase CreateRPCHandler()
        {
            RPCModbus_TCP handler = new RPCModbus_TCP();
            handler.SendFrame += SendAndReceiveMessage;
            handler.SendBroadcastMessage += SendBroadcastFrame;
            handler.SendFrameOfUnknownResponseLength += SendMessageAndReceiveUnknownLengthResponse;
            return handler;
        }

        public override byte[] SendAndReceiveMessage(byte[] frame, int responseLength)
        {
            // The transaction lock has to be held before Write and Read, which throw
            // UnauthorizedAccessException otherwise. The finally block always releases it.
            PhysicalLayer.BeginTransaction();
            try
            {
                PhysicalLayer.Write(frame);
                //Retorna header completo, com valores do req, exceto o tamanho nos bytes 4 e 5, sendo o byte 6 o UnitId
                //Header Base: 6 + UnitId
                byte[] header = new byte[6 + 3];
                // Reads the 7 MBAP bytes, the function code and one more byte. That last byte is
                // the byte count in a normal reply and the exception code in an exception reply.
                header = PhysicalLayer.Read(header.Length);

                // A device sets the top bit of the function code to report a Modbus exception. The
                // reply then ends after the exception code, so nothing more is read.
                if ((header[7] & 0x80) != 0)
                {
                    throw new ModbusException("Modbus error. Error code " + header[8].ToString());
                }

                // responseLength is the full frame length, header included, so only the rest of it
                // is requested here.
                byte[] result = header.Concat(PhysicalLayer.Read(responseLength - header.Length)).ToArray();
                
                return result;
            }
            catch
            {
                throw;
            }
            finally
            {
                PhysicalLayer.EndTransaction();
            }
        }

        public override byte[] SendMessageAndReceiveUnknownLengthResponse(byte[] frame, int byteCountPosition)
        {
            PhysicalLayer.BeginTransaction();
            try
            {
                PhysicalLayer.Write(frame);
                // Reads up to and including the byte count field so the remaining length is known
                // before the second read.
                byte[] resp = PhysicalLayer.Read(byteCountPosition + 1);     

                if ((resp[7] & 0x80) != 0)
                {
                    throw new ModbusException("Modbus error. Error code " + resp[8].ToString());
                }

                // The count is a single byte, so this path handles at most 255 data bytes.
                int size = resp[byteCountPosition];
                byte[] resp2 = PhysicalLayer.Read(size);
                byte[] result = resp.Concat(resp2).ToArray();
                
                return result;
            }
            catch
            {
                throw;
            }
            finally
            {
                PhysicalLayer.EndTransaction();
            }
        }
        /// <summary>
        /// Read multiple registers. 
        /// In modbus it is limited to 125 registers per transaction so a couple messages are sent by this method in case the registers amount is higher than the maximum.
        /// </summary>
        /// <param name="function">Function to be used</param>
        /// <param name="startAddr">Start address</param>
        /// <param name="regType">Address mode: Short or Long</param> 
        /// <param name="length">Number of registers to be read</param>
        /// <returns>Message queue with a list of modbus messages</returns>
        protected override object ReadMultipleBlocks(int function, int startAddr, AddressingMode regType, ushort length)
        {
            // Splits one read request into block PDUs of at most the per-frame limit. Each PDU is
            // function, start address (2 bytes) and quantity (2 bytes), with no header yet. Each
            // block's start address goes up by the same step as its size, so blocks are
            // contiguous. For example, 300 short registers give blocks of 125, 125 and 50 at
            // start, start+125 and start+250.
            byte[] msg = null;
            List<MessageQueue> queue = new List<MessageQueue>();
            int respLength;

            switch (regType)
            {
                case AddressingMode.Short:
                    for (int i = 0; length > 0; i++)
                    {
                        msg = new byte[5];
                        // For the extended functions 0x33 and 0x34 the quantity may exceed 255, so
                        // both quantity bytes are written.
                        if(function == 0x33 || function == 0x34)
                        {
                            if (length > XMaxAmountIntRegisters)
                            {
                                //response length each int register(2) + Byte count(2)
                                respLength = 2 * XMaxAmountIntRegisters + 6;
                                // 0x0802 is XMaxAmountIntRegisters (2050), written big-endian.
                                msg[3] = 0x08;
                                msg[4] = 0x02;
                                length -= (ushort)XMaxAmountIntRegisters;
                            }
                            else
                            {
                                // Extended replies carry a two-byte byte count, which is why the
                                // overhead is 6 here and 5 in the standard branch. With the 4
                                // added on the queue entry, n registers give 2n + 10 bytes.
                                respLength = 2 * length + 6;
                                msg[3] = (byte)(length >> 8);
                                msg[4] = (byte)(length);
                                length -= length;
                            }
                            msg[1] = (byte)((startAddr + XMaxAmountIntRegisters * i) >> 8);
                            msg[2] = (byte)(startAddr + XMaxAmountIntRegisters * i);
                        }
                        else
                        {
                            // Standard reads are limited to 125 registers, so the quantity always
                            // fits in the low byte.
                            if (length > MaxAmountIntRegisters)
                            {
                                //response length each int register(2) + address(2) + function(1) + unitId(1) +  Byte count(1) 
                                respLength = 2 * MaxAmountIntRegisters + 5;
                                msg[3] = 0;
                                msg[4] = MaxAmountIntRegisters;
                                length -= MaxAmountIntRegisters;
                            }
                            else
                            {
                                respLength = 2 * length + 5;
                                msg[3] = 0;
                                msg[4] = (byte)(length);
                                length -= length;
                            }
                            msg[1] = (byte)((startAddr + MaxAmountIntRegisters * i) >> 8);
                            msg[2] = (byte)(startAddr + MaxAmountIntRegisters * i);
                        }
                        msg[0] = (byte)function;

                        // The extra 4 bytes account for the MBAP bytes that respLength leaves out.
                        // For 125 registers: 2 * 125 + 5 + 4 = 259 = 7 header + function + count +
                        // 250 data.
                        queue.Add(new MessageQueue() { message = msg, respLength = respLength + 4 });
                    }
                    break;
                case AddressingMode.Long:                    
                    for (int i = 0; length > 0; i++)
                    {
                        // This checks the instance's addressing mode, not regType. Float-addressed
                        // devices count quantity in 4-byte registers; otherwise a Long read is
                        // made of pairs of int registers.
                        if (AddressingMode == AddressingMode.Long)
                        {
                            msg = new byte[5];
                            if (function == 0x33 || function == 0x34)
                            {
                                if (length > XMaxAmountFloatRegisters)
                                {
                                    respLength = 4 * XMaxAmountFloatRegisters + 6;
                                    // 0x0401 is XMaxAmountFloatRegisters (1025), written
                                    // big-endian.
                                    msg[3] = 0x04;
                                    msg[4] = 0x01;
                                    length -= (ushort)XMaxAmountFloatRegisters;
                                }
                                else
                                {
                                    respLength = 4 * length + 6;
                                    msg[3] = (byte)(length >> 8);
                                    msg[4] = (byte)(length);
                                    length -= length;
                                }
                                msg[1] = (byte)((startAddr + XMaxAmountFloatRegisters * i) >> 8);
                                msg[2] = (byte)(startAddr + XMaxAmountFloatRegisters * i);
                            }
                            else
                            {
                                // 62 floats is 248 data bytes, which keeps the reply within a
                                // one-byte count.
                                if (length > MaxAmountFloatRegisters)
                                {
                                    respLength = 4 * MaxAmountFloatRegisters + 5;
                                    msg[3] = 0;
                                    msg[4] = MaxAmountFloatRegisters;
                                    length -= MaxAmountFloatRegisters;
                                }
                                else
                                {
                                    respLength = 4 * length + 5;
                                    msg[3] = 0;
                                    msg[4] = (byte)(length);
                                    length -= length;
                                }
                                msg[1] = (byte)((startAddr + MaxAmountFloatRegisters * i) >> 8);
                                msg[2] = (byte)(startAddr + MaxAmountFloatRegisters * i);
                            }
                        }
                        else
                        {
                            msg = new byte[5];
                            if (function == 0x33 || function == 0x34)
                            {
                                if (length > XMaxAmountIntRegisters)
                                {
                                    //response length each int register(2) + Byte count(2)
                                    respLength = 2 * XMaxAmountIntRegisters + 6;
                                    msg[3] = 0x08;
                                    msg[4] = 0x02;
                                    length -= (ushort)XMaxAmountIntRegisters;
                                }
                                else
                                {
                                    respLength = 2 * length + 6;
                                    msg[3] = (byte)(length >> 8);
                                    msg[4] = (byte)(length);
                                    length -= length;
                                }
                                msg[1] = (byte)((startAddr + XMaxAmountIntRegisters * i) >> 8);
                                msg[2] = (byte)(startAddr + XMaxAmountIntRegisters * i);
                            }
                            else
                            {
                                // Uses 124 instead of 125 so a block holds a whole number of
                                // 32-bit values (62) and never splits a float's two words across
                                // frames.
                                if (length > MaxAmountIntRegisters)
                                {
                                    //ACK ON VALUE
                                    //MaxAmountIntRegisters registers + 3 barramento + 1 function  + 1 address + 4 ack on length = 253
                                    //If register 46657 is Float32 Big-Endian, this writing will set ACK ON to MaxAmountIntRegistersFloatACKOn and the output will be resized accord
                                    //**Don't forget that this change on ACK ON will also change WriteMultipleRegistersAndReadMultipleRegisters function
                                    //**Don't forget that this change on ACK ON will also change ReadHolding/ReadInput functions
                                    respLength = 2 * MaxAmountIntRegistersFloatACKOn + 5;
                                    msg[3] = 0;
                                    msg[4] = MaxAmountIntRegistersFloatACKOn;
                                    length -= MaxAmountIntRegistersFloatACKOn;
                                }
                                else
                                {
                                    respLength = 2 * length + 5;
                                    msg[3] = 0;
                                    msg[4] = (byte)(length);
                                    length -= length;
                                }
                                // The block step must match the 124-register block size; a step of
                                // 125 would skip one register per block.
                                msg[1] = (byte)((startAddr + MaxAmountIntRegistersFloatACKOn * i) >> 8);
                                msg[2] = (byte)(startAddr + MaxAmountIntRegistersFloatACKOn * i);
                            }
                        }
                        msg[0] = (byte)function;

                        queue.Add(new MessageQueue() { message = msg, respLength = respLength + 4 });
                    }
                    break;
            }

            return queue;
        }


        /// <summary>
        /// msg is the full request frame: msg[7] is the function, msg[8..9] the start address and
        /// msg[10..11] the quantity. The quantity is in int or float units depending on the
        /// instance addressing mode.
        /// </summary>
        protected override List<ModbusRegister> GetRegistersToUpdate(byte[] msg, byte[] resp, AddressingMode regType, bool readRegistersFunction)
        {
            List<ModbusRegister> registers = new List<ModbusRegister>();

            //Expected length; a single write (0x05/0x06) carries the value there and covers one register
            int expectedLen = (msg[7] == 0x05 || msg[7] == 0x06) ? 1 : (msg[11] | (msg[10] << 8));

            //Returned length
            byte[] respLen = new byte[] { resp[9], resp[8] };

            // The byte count in the reply must equal the requested quantity times the register
            // width; a mismatch throws before any cached value is touched.
            if (readRegistersFunction)
            {
                //Check data format
                switch (regType)
                {
                    case AddressingMode.Short:
                        // The extended replies carry a big-endian two-byte count. Reversing it
                        // into respLen lets BitConverter.ToInt16 read it on a little-endian host.
                        if (resp[7] == 0x33 || resp[7] == 0x34)
                        {
                            if (BitConverter.ToInt16(respLen, 0) != (2 * expectedLen))
                            {
                                throw new ModbusException("Data format error. " + 2 * expectedLen + " expected but " + BitConverter.ToInt16(respLen, 0) + " retrieved.");
                            }                         
                        }
                        else
                        {
                            if (resp[8] != (2 * msg[11]))
                            {
                                throw new ModbusException("Data format error. " + 2 * expectedLen + " expected but " + resp[8] + " retrieved.");
                            }
                        }
                        break;
                    case AddressingMode.Long:
                        if ((resp[7] == 0x33 || resp[7] == 0x34))
                        {
                            if (this.AddressingMode == AddressingMode.Short)
                            {
                                if (BitConverter.ToInt16(respLen, 0) != (2 * expectedLen))
                                {
                                    throw new ModbusException("Data format error. " + 2 * expectedLen + " expected but " + BitConverter.ToInt16(respLen, 0) + " retrieved.");
                                }
                            }
                            if (this.AddressingMode == AddressingMode.Long)
                            {
                                if (BitConverter.ToInt16(respLen, 0) != (4 * expectedLen))
                                {
                                    throw new ModbusException("Data format error. " + 4 * expectedLen + " expected but " + BitConverter.ToInt16(respLen, 0) + " retrieved.");
                                }
                            }                          
                        }
                        else
                        {
                            if (this.AddressingMode == AddressingMode.Short)
                            {
                                if (resp[8] != (2 * expectedLen))
                                {
                                    throw new ModbusException("Data format error. " + 2 * expectedLen + " expected but " + resp[8] + " retrieved.");
                                }
                            }
                            if (this.AddressingMode == AddressingMode.Long) 
                            {
                                if (resp[8] != (4 * expectedLen))
                                {
                                    throw new ModbusException("Data format error. " + 4 * expectedLen + " expected but " + resp[8] + " retrieved.");
                                }
                            }
                        }
                        break;
                }

            }

            //Initial address of the register to get frequency
            int startAddress = (msg[8] << 8) + msg[9];

            // 0x01, 0x05 and 0x0F map to coils; 0x03, 0x33, 0x06 and 0x10 map to holding
            // registers; every other function that is not 0x02 is treated as input.
            var rt = ((msg[7] == 0x01 || msg[7] == 0x05 || msg[7] == 0x0F) ? ModbusRegisterType.Coil :
                  (msg[7] == 0x02 ? ModbusRegisterType.Discrete :
                  (((msg[7] == 0x03 || msg[7] == 0x33 || msg[7] == 0x06 || msg[7] == 0x10) ? ModbusRegisterType.Holding : ModbusRegisterType.Input))));

            if (AddressingMode == AddressingMode.Short)
            {
                //Add each register responsible for variable updates
                for (int i = 0; i < expectedLen; i++)
                {
                    // First() throws if no configured register matches an address in the reply, so
                    // every address in the range must exist in the register configuration.
                    registers.Add(ModbusRegisters.Where(x => x.IntAddr == startAddress + i && x.RegType == rt).First());

                    // With int addressing, a 32-bit value uses two consecutive int addresses and
                    // is keyed by the first. For a quantity of 4 this adds registers at start and
                    // start+2.
                    if (regType == AddressingMode.Long)
                    {
                        //Each float register have two int registers for being updated. Since we wont get the float ones, it will be needed to jump two registers which are int.                    
                        i++;
                    }
                }
            }
            else
            {
                for (int i = 0; i < expectedLen; i++)
                    registers.Add(ModbusRegisters.Where(x => x.FloatAddr == startAddress + i && x.RegType == rt).First());
            }
            return registers;
        }

        /// <summary>
        /// keys must be in the order built by GetRegistersToUpdate, because each value is stored by
        /// its index from the start address.
        /// </summary>
        protected override void UpdateRegisters(byte[] message, byte[] response, AddressingMode DataType, List<ModbusRegister> keys)
        {
            switch (keys.First().RegType)
            {
                case ModbusRegisterType.Coil:
                case ModbusRegisterType.Discrete:
                    //Compute amount of coils
                    int amountBit = (message[10] << 8) + message[11];

                    for (int counterBits = 0; counterBits < amountBit; counterBits++)
                    {
                        //Compute byte of value "counterBits"
                        //For range (8 0 - 15) it will be 1
                        //For range (0 - 7) it will be 0
                        int byteResponse = counterBits / 8;

                        //Get the byte value
                        byte multResponse = response[byteResponse + 9];

                        //Get the value of bit relative to position of register on the list
                        multResponse = (byte)((multResponse >> (counterBits % 8)) & 0x01);

                        //If value is 0, write Low otherwise write High
                        keys[counterBits].cachedValue = (multResponse == 0) ? 0x00 : 0xFF00;
                    };
                    break;
                case ModbusRegisterType.Holding:
                case ModbusRegisterType.Input:
                    int start = (message[8] << 8) + message[9];
                    switch (DataType)
                    {
                        case AddressingMode.Short:
                            // The loop count comes from the reply length: (response.Length - 9) /
                            // 2 words. For extended replies the extra count byte rounds away in
                            // the division.
                            for (int i = start; i < start + (response.Length - 9) / 2; i++)
                            {
                                byte byte1, byte2;

                                //Write Multiple aswers are different from read holdings and inputs
                                if (response[7] == 0x33 || response[7] == 0x34)
                                {
                                    byte1 = response[2 * (i - start) + 10];
                                    byte2 = response[2 * (i - start) + 11];
                                }
                                else
                                {
                                    byte1 = response[2 * (i - start) + 9];
                                    byte2 = response[2 * (i - start) + 10];
                                }

                                ModbusRegister msr = keys[i - start];


                                // For 16-bit values only the byte order matters; SwapMode.Word
                                // alone leaves the word unchanged.
                                if (SwapMode == SwapMode.Both || SwapMode == SwapMode.Byte)
                                {
                                    msr.cachedValue = (byte2 << 8) + byte1;
                                }
                                else
                                {
                                    msr.cachedValue = (byte1 << 8) + byte2;
                                }


                                // Registers that describe parts of the same int address (MSB/LSB
                                // bytes, bits, bit ranges) all get the same raw word. Each one
                                // then extracts its own part from it.
                                switch (msr.RegBytePos)
                                {
                                    case ModbusRegBytePosition.MSB:
                                        //If this register represents the MSB byte, search for the LSB byte and update its value
                                        ModbusRegister lsb = ModbusRegisters.Where(x => x.IntAddr == msr.IntAddr && x.RegBytePos == ModbusRegBytePosition.LSB).FirstOrDefault();
                                        if (lsb != null)
                                        {
                                            lsb.cachedValue = msr.cachedValue;
                                        }
                                        break;
                                    case ModbusRegBytePosition.LSB:
                                        // If this register represents the LSB byte, search for the MSB byte and update its value
                                        ModbusRegister msb = ModbusRegisters.Where(x => x.IntAddr == msr.IntAddr && x.RegBytePos == ModbusRegBytePosition.MSB).FirstOrDefault();
                                        if (msb != null)
                                        {
                                            msb.cachedValue = msr.cachedValue;
                                        }
                                        break;
                                    case ModbusRegBytePosition.BIT:
                                        // If the register is a single bit one, search for all other bit registers in the register and update its value
                                        IEnumerable<ModbusRegister> bits = ModbusRegisters.Where(x => x.IntAddr == msr.IntAddr && x.RegBytePos == ModbusRegBytePosition.BIT);
                                        if (bits != null)
                                        {
                                            foreach( ModbusRegister bit in bits)
                                            {
                                                bit.cachedValue = msr.cachedValue;
                                            }
                                        }
                                        break;
                                    case ModbusRegBytePosition.BitRange:
                                        // If the register is a bit range one, search for all other bit registers in the register and update its value
                                        IEnumerable<ModbusRegister> bitRanges = ModbusRegisters.Where(x => x.IntAddr == msr.IntAddr && x.RegBytePos == ModbusRegBytePosition.BitRange);
                                        if (bitRanges != null)
                                        {
                                            foreach (ModbusRegister bitRange in bitRanges)
                                            {
                                                bitRange.cachedValue = msr.cachedValue;
                                            }
                                        }
                                        break;
                                    default:
                                        break;
                                }




                            }

                            break;
                        case AddressingMode.Long:
                            // Each 32-bit value takes 4 bytes, starting at 10 for extended replies
                            // and at 9 otherwise.
                            for (int i = start; i < start + (response.Length - 9) / 4; i++)
                            {
                                byte byte1, byte2, byte3, byte4;
                                if (response[7] == 0x33 || response[7] == 0x34)
                                {
                                    byte1 = response[4 * (i - start) + 10];
                                    byte2 = response[4 * (i - start) + 11];
                                    byte3 = response[4 * (i - start) + 12];
                                    byte4 = response[4 * (i - start) + 13];
                                }
                                else
                                {
                                    byte1 = response[4 * (i - start) + 9];
                                    byte2 = response[4 * (i - start) + 10];
                                    byte3 = response[4 * (i - start) + 11];
                                    byte4 = response[4 * (i - start) + 12];
                                }

                                // Byte swaps the bytes within each word, Word swaps the two words,
                                // and Both reverses all four. For bytes 11 22 33 44 these give
                                // 0x22114433, 0x33441122 and 0x44332211.
                                if (SwapMode == SwapMode.None)
                                {
                                    keys[i - start].cachedValue = (byte1 << 24) + (byte2 << 16) + (byte3 << 8) + byte4;
                                }
                                if (SwapMode == SwapMode.Byte)
                                {
                                    keys[i - start].cachedValue = (byte2 << 24) + (byte1 << 16) + (byte4 << 8) + byte3;
                                }
                                if (SwapMode == SwapMode.Word)
                                {
                                    keys[i - start].cachedValue = (byte3 << 24) + (byte4 << 16) + (byte1 << 8) + byte2;
                                }
                                if (SwapMode == SwapMode.Both)
                                {
                                    keys[i - start].cachedValue = (byte4 << 24) + (byte3 << 16) + (byte2 << 8) + byte1;
                                }
                            }
                            break;
                        default:
                            break;
                    }
                    break;
                default:
                    break;

            }
        }

        protected override int GetWriteCoilResponseLength(byte[] frame)
        {
            // A single coil or register write is answered with an echo of the request, so the
            // reply has the same length.
            return frame.Length;
        }

        protected override int GetWriteRegisterResponseLength(byte[] frame)
        {
            return frame.Length;
        }

        /// <summary>
        /// A broadcast goes to unit id 0 and gets no reply.
        /// </summary>
        public override void SendBroadcastMessage(List<RegisterBase> regs, params object[] values)
        {
            WriteRegisters(regs, values, true);
        }

        protected override void SendBroadcastFrame(byte[] frame)
        {
            frame[6] = 0;
            PhysicalLayer.BeginTransaction();
            try
            {
                PhysicalLayer.Write(frame);
            }
            finally
            {
                PhysicalLayer.EndTransaction();
            }
        }

        protected override int GetWriteMultipleRegistersResponseLength(byte[] frame)
        {
            // The reply is the 7 MBAP bytes, the function code, the start address (2 bytes) and
            // the quantity (2 bytes).
            return MULTIPLE_REGISTERS_RESPONSE_LENGTH;
        }
        #endregion
    }
}
