/*
 * Frames Modbus RTU traffic over a physical layer. The base class builds each request body; the
 * overrides here add the device address in front and a CRC at the end, split large register reads
 * into several frames, and exchange frames inside a physical-layer transaction. After a read,
 * GetRegistersToUpdate checks the reply's byte count and picks the register objects the request
 * covered. UpdateRegisters then decodes the reply into those objects' cachedValue, applying the
 * instance's SwapMode. Address holds a boxed byte that becomes byte 0 of every frame, and
 * SendBroadcastMessage sets it to 0 for one write.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PnPAL.Register;
using PnPAL.RPC;

namespace PnPAL.Protocol.Modbus
{
    public class ModbusRTU : ModbusBase
    {
        /// <summary>
        /// Per-frame register limits used by ReadMultipleBlocks. 125 and 62 are for standard reads
        /// of 2-byte and 4-byte registers, and 2050 and 1025 are for functions 0x33/0x34. 124 is
        /// used for 2-byte chunks when a Long read runs on a Short-addressed instance.
        /// </summary>
        private const int MaxAmountIntRegistersFloatACKOn = 124;
        private const int MaxAmountIntRegisters = 125;
        private const int MaxAmountFloatRegisters = 62;
        /// <summary>
        /// 2050 is 0x0802 and 1025 is 0x0401, which are the quantity bytes ReadMultipleBlocks
        /// writes literally for full 0x33/0x34 frames.
        /// </summary>
        private const int XMaxAmountIntRegisters = 2050;
        private const int XMaxAmountFloatRegisters = 1025;

        /// <summary>
        /// The write-multiple reply is address, function, two start-address bytes, two quantity
        /// bytes and two CRC bytes.
        /// </summary>
        private const int MULTIPLE_REGISTERS_RESPONSE_LENGTH = 8;

        /// <summary>
        /// Function to get the correct list of  Registers and length of it to update.
        /// </summary>
        /// <param name="msg">The original or modified request sent.</param>
        /// <param name="resp">The response received from a specific device.</param>
        /// <param name="regType">An enum of Addressing mode, may be Short or Long.</param>
        /// <param name="readRegistersFunction">True if the function sent was a type of reading functions, false if it was a writing function.</param>
        protected override List<ModbusRegister> GetRegistersToUpdate(byte[] msg, byte[] resp, AddressingMode regType, bool readRegistersFunction)
        {
            List<ModbusRegister> listResult = new List<ModbusRegister>();

            // Quantity field of the request, big-endian in bytes 4 and 5. The frame already
            // carries the device address in byte 0. A single write (0x05/0x06) carries the value
            // there instead, and covers one register.
            int registerNumber = (msg[1] == 0x05 || msg[1] == 0x06) ? 1 : ((msg[5] | (msg[4] << 8)));

            // A 0x33/0x34 reply carries its byte count big-endian in resp[2] and resp[3]. Storing
            // the bytes reversed lets BitConverter.ToInt16 read that value on a little-endian
            // machine: 0x01, 0x04 gives 260.
            byte[] AmountOfDataBytesReceived = new byte[] { resp[3], resp[2] };

            

            // Byte-count checks run only for reads; writes go straight to register selection.
            if (readRegistersFunction)
            {
                switch (regType)
                {
                    case AddressingMode.Short:

                        // 51 and 52 are 0x33 and 0x34, whose count is two bytes; other reads carry
                        // a one-byte count in resp[2]. Either count must equal two bytes per
                        // requested register, so 10 registers need 20.
                        if (resp[1] == 51 || resp[1] == 52)
                        {
                            if (BitConverter.ToInt16(AmountOfDataBytesReceived, 0) != (2 * registerNumber))
                                throw new ModbusException("Data format error. " + (2 * registerNumber) + " expected but " + BitConverter.ToInt16(AmountOfDataBytesReceived, 0) + " retrieved.");
                        }
                        else
                        {
                            if (resp[2] != (2 * registerNumber))
                                throw new ModbusException("Data format error. " + (2 * registerNumber) + " expected but " + resp[2] + " retrieved.");
                        }

                        break;

                    // For Long requests, the bytes per register follow the instance's
                    // AddressingMode property, not regType. A 5-register request expects 10 bytes
                    // on a Short instance and 20 on a Long one.
                    case AddressingMode.Long:

                        if (resp[1] == 51 || resp[1] == 52)
                        {
                            if ((AddressingMode == AddressingMode.Short) && (BitConverter.ToInt16(AmountOfDataBytesReceived, 0) != (2 * registerNumber)))
                                throw new ModbusException("Data format error. " + (2 * registerNumber) + " expected but " + BitConverter.ToInt16(AmountOfDataBytesReceived, 0) + " retrieved.");

                            if ((AddressingMode == AddressingMode.Long) && (BitConverter.ToInt16(AmountOfDataBytesReceived, 0) != (4 * registerNumber)))
                                throw new ModbusException("Data format error. " + (4 * registerNumber) + " expected but " + BitConverter.ToInt16(AmountOfDataBytesReceived, 0) + " retrieved.");
                        }
                        else
                        {
                            if ((AddressingMode == AddressingMode.Short) && (resp[2] != (2 * registerNumber)))
                                throw new ModbusException("Data format error. " + (2 * registerNumber) + " expected but " + resp[2] + " retrieved.");

                            if ((AddressingMode == AddressingMode.Long) && (resp[2] != (4 * registerNumber)))
                                throw new ModbusException("Data format error. " + (4 * registerNumber) + " expected but " + resp[2] + " retrieved.");
                        }

                        break;
                }
            }

            // Start address comes from request bytes 2 and 3, after the address and function
            // bytes.
            int startAddress = ((msg[2] << 8) + msg[3]);

            // Maps the request function code to a register table: 0x01/0x05/0x0F to coils, 0x02 to
            // discrete inputs, 0x03/0x33/0x06/0x10 to holding registers, and any other code to
            // input registers.
            ModbusRegisterType rt = ((msg[1] == 0x01 || msg[1] == 0x05 || msg[1] == 0x0F) ? ModbusRegisterType.Coil : (msg[1] == 0x02 ? ModbusRegisterType.Discrete : ((msg[1] == 0x03 || msg[1] == 0x33 || msg[1] == 0x06 || msg[1] == 0x10) ? ModbusRegisterType.Holding : ModbusRegisterType.Input)));

            // SkipWhile drops entries up to the first one with this start address and register
            // type. After that, entries are taken in collection order with no type or address
            // check, so the result depends on that order. GroupBy keeps one register per address.
            // On a Short instance, a Long request spans two words per register, so the count is
            // rounded up: a quantity of 5 takes 2 + 1 = 3 registers.
            if(AddressingMode == AddressingMode.Short)
                listResult = ModbusRegisters.SkipWhile(x => x.IntAddr != startAddress || x.RegType != rt).GroupBy(y => y.IntAddr).Select(z => z.First()).Take((regType == AddressingMode.Long ? ((registerNumber / 2) + (registerNumber % 2)) : registerNumber)).ToList();
            else
                listResult = ModbusRegisters.SkipWhile(x => x.FloatAddr != startAddress || x.RegType != rt).GroupBy(y => y.FloatAddr).Select(z => z.First()).Take(registerNumber).ToList();

            return listResult;
        }

        /// <summary>
        /// Create a new ModbusRTU protocol instance.
        /// </summary>
        /// <param name="sm">The swapping mode to use. All devices comunicating with this one must have the same swapping mode.</param>
        /// <param name="am">The addressing mode to use. All devices comunicating with this one must have the same addressing mode.</param>
        /// <param name="address">The modbus equipment address (must be in a range of 1 to 247).</param>
        /// <param name="xmlPath">An string containing the path for the xml file containing the names and addresses of the registers.</param>
        /// <param name="type">Type of the already created physical layer.</param>
        /// <param name="args">Arguments for the physical layer to instantiate itself.</param>
        /// <exception cref="ArgumentNullException">Thrown when an argument is passed wrongly.</exception>
        public ModbusRTU(SwapMode sm, AddressingMode am, object address, string xmlPath, Type type, params Object[] args)
            : base(sm, am, address, xmlPath, type, args)
        {
            // The base constructor has already run with this address by the time these checks
            // happen. The casts below unbox the value as int, so it must be a boxed int.
            if (address == null)
                throw new ArgumentNullException("Protocol address cannot be null");

            // Accepted values are 1 to 254 inclusive, so the stored value fits in a byte.
            if ((((int)address) < 1) || (((int)address) > 254))
            {
                throw new ArgumentException("Address range must be between values 1 and 247");
            }

            // Stored as a boxed byte because AssembleMessage unboxes Address with (byte).
            this.Address = (byte)(int)address;
        }

        /// <summary>
        /// Create a new ModbusRTU protocol instance.
        /// </summary>
        /// <param name="sm">The swapping mode to use. All devices comunicating with this one must have the same swapping mode.</param>
        /// <param name="am">The addressing mode to use. All devices comunicating with this one must have the same addressing mode.</param>
        /// <param name="XModFunc">If true, the Modbus Functions 51 and 52 will be addressed without max value</param>
        /// <param name="address">The modbus equipment address (must be in a range of 1 to 247).</param>
        /// <param name="xmlPath">An string containing the path for the xml file containing the names and addresses of the registers.</param>
        /// <param name="type">Type of the already created physical layer.</param>
        /// <param name="args">Arguments for the physical layer to instantiate itself.</param>
        /// <exception cref="ArgumentNullException">Thrown when an argument is passed wrongly.</exception>
        public ModbusRTU(SwapMode sm, AddressingMode am,Boolean XModFunc, object address, string xmlPath, Type type, params Object[] args)
            : base(sm, am,XModFunc, address, xmlPath, type, args)
        {
            // Same address checks and storage as the first constructor.
            if (address == null)
                throw new ArgumentNullException("Protocol address cannot be null");

            if ((((int)address) < 1) || (((int)address) > 254))
            {
                throw new ArgumentException("Address range must be between values 1 and 247");
            }

            this.Address = (byte)(int)address;
        }

        /// <summary>
        /// Create a new ModbusRTU protocol instance without register update.
        /// </summary>
        /// <param name="sm">The swapping mode to use. All devices comunicating with this one must have the same swapping mode.</param>
        /// <param name="am">The addressing mode to use. All devices comunicating with this one must have the same addressing mode.</param>
        /// <param name="XModFunc">If true, the Modbus Functions 51 and 52 will be addressed without max value</param>
        /// <param name="address">The modbus equipment address (must be in a range of 1 to 247).</param>
        /// <param name="type">Type of the already created physical layer.</param>
        /// <param name="args">Arguments for the physical layer to instantiate itself.</param>
        /// <exception cref="ArgumentNullException">Thrown when an argument is passed wrongly.</exception>
        public ModbusRTU(SwapMode sm, AddressingMode am, bool XModFunc, object address, Type type, params Object[] args)
            : base(sm, am, XModFunc, address, type, args) 
        {
            // Same address checks and storage as the first constructor; this overload takes no xml
            // path.
            if (address == null)
                throw new ArgumentNullException("Protocol address cannot be null");

            if ((((int)address) < 1) || (((int)address) > 254))
            {
                throw new ArgumentException("Address range must be between values 1 and 247");
            }

            this.Address = (byte)(int)address;
        }

        /// <summary>
        /// Function to assemble the message.
        /// This function will add the CRC code to the end of the frame and
        /// add the device address in front of the package.
        /// </summary>
        /// <param name="input">Message to be assembled</param>
        /// <returns>The assembled message received</returns>
        protected byte[] AssembleMessage(byte[] input)
        {
            // Example: address 1 and body 03 00 10 00 02 give 01 03 00 10 00 02 followed by two
            // CRC bytes, eight bytes in all.
            List<byte> temp = new List<byte>();

            // The (byte) cast unboxes Address, so it must hold a boxed byte, as the constructors
            // and SendBroadcastMessage store it.
            temp.Add((byte)this.Address);

            temp = temp.Concat(input).ToList();

            byte[] result = temp.ToArray();

            // The two extra bytes at the end are the slots that CRC.EvaluateCRC fills with the
            // CRC.
            Array.Resize(ref result, result.Length + 2);

            CRC.EvaluateCRC(result);

            return result;
        }

        /// <summary>
        /// Frames each queued body in place: every MessageQueue's message is replaced with its
        /// addressed, CRC-terminated form, and the same list is returned.
        /// </summary>
        private List<MessageQueue> AssembleMessageList(List<MessageQueue> list)
        {
            foreach (MessageQueue mq in list)
            {
                mq.message = AssembleMessage(mq.message);
            }

            return list;
        }

        /// <summary>
        /// Send the message and return the response.
        /// </summary>
        /// <param name="frame">byte array containing the modbus frame or message to send.</param>
        /// <param name="responseLength">Expected length of the whole response frame.</param>
        /// <returns>Byte array containing the response received from the device.</returns>
        public override byte[] SendAndReceiveMessage(byte[] frame, int responseLength)
        {
            // BeginTransaction and the EndTransaction in finally bracket the write and every read.
            // The transaction therefore ends on success, on a CRC failure and on an exception
            // reply alike.
            this.PhysicalLayer.BeginTransaction();

            try
            {
                this.PhysicalLayer.Write(frame);

                // The first three bytes are the address, the function, and either the byte count
                // or, in an exception reply, the exception code.
                byte[] resp1 = new byte[0x03];

                resp1 = this.PhysicalLayer.Read(resp1.Length);

                // A set top bit in the function byte marks an exception reply. Its two trailing
                // CRC bytes are read before throwing so they are not left on the line.
                if ((resp1[1] & 0x80) != 0)
                {
                    this.PhysicalLayer.Read(2);

                    throw new ModbusException("Modbus error. Error code " + resp1[2]);
                }

                // responseLength counts the whole frame, so 3 fewer bytes remain to read. For
                // example, a 255-byte reply to 125 registers needs 252 more.
                byte[] result = (resp1.Concat(this.PhysicalLayer.Read(responseLength - resp1.Length)).ToArray());

                byte[] temp = new byte[2];

                // temp receives the checksum from CRC.VerifyCRC, which must equal the last two
                // bytes received.
                CRC.VerifyCRC(result, ref temp);

                if (temp[0] == result[result.Length - 2] && temp[1] == result[result.Length - 1])
                    return result;

                throw new ModbusException("Invalid CRC Code.");
            }
            catch
            {
                throw;
            }
            finally
            {
                this.PhysicalLayer.EndTransaction();
            }
        }

        /// <summary>
        /// Exchanges a frame whose reply length is known only from a count byte at
        /// byteCountPosition, using the same transaction bracket and CRC check as
        /// SendAndReceiveMessage.
        /// </summary>
        public override byte[] SendMessageAndReceiveUnknownLengthResponse(byte[] frame, int byteCountPosition)
        {
            this.PhysicalLayer.BeginTransaction();

            try
            {
                this.PhysicalLayer.Write(frame);

                // Reads up to and including the count byte; with byteCountPosition 2, this is the
                // address, function and count.
                byte[] resp1 = this.PhysicalLayer.Read(byteCountPosition + 1);

                if ((resp1[1] & 0x80) != 0)
                {
                    // Reads off the two CRC bytes of the exception reply before throwing.
                    this.PhysicalLayer.Read(2);
                    throw new ModbusException("Modbus error. Error code " + resp1[2]);
                }

                // The count covers only the data, so two more bytes are read for the CRC. A count
                // of 4 gives 3 + 6 = 9 bytes in all.
                int dataLength = resp1[byteCountPosition];
                byte[] resp2 = this.PhysicalLayer.Read(dataLength + 2);

                byte[] result = resp1.Concat(resp2).ToArray();
                byte[] temp = new byte[2];

                CRC.VerifyCRC(result, ref temp);

                if (temp[0] == result[result.Length - 2] && temp[1] == result[result.Length - 1])
                {
                    return result;
                }

                throw new ModbusException("Invalid CRC Code.");
            }
            catch
            {
                throw;
            }
            finally
            {
                this.PhysicalLayer.EndTransaction();
            }
        }

        /// <summary>
        /// Splits one read into bodies of at most one block each, and records the full expected
        /// reply length for each. AssembleMessageList adds the address and CRC later. Each body is
        /// five bytes: function, start address high and low, quantity high and low. Every pass
        /// lowers length until it is zero, so a length of 0 yields an empty list.
        /// </summary>
        protected override object ReadMultipleBlocks(int function, int startAddr, AddressingMode regType, ushort length)
        {
            byte[] baseFrame = null;
            List<MessageQueue> msgList = new List<MessageQueue>();

            int respLength;

            switch (regType)
            {
                case AddressingMode.Short:
                    // i counts the frames already built, and frame i starts at startAddr plus i
                    // times the block size. Example: function 3 with 300 registers from 100 gives
                    // frames at 100, 225 and 350 for 125, 125 and 50 registers, expecting replies
                    // of 255, 255 and 105 bytes.
                    for (int i = 0; length > 0; i++)
                    {
                        baseFrame = new byte[5];
                        if (function == 0x33 || function == 0x34)
                        {
                            // A 0x33/0x34 reply has 4 header bytes (address, function and a
                            // two-byte count) before 2 bytes per register, then 2 CRC bytes.
                            if (length > XMaxAmountIntRegisters)
                            {
                                respLength = (4 + XMaxAmountIntRegisters * 2) + 2;
                                // 0x08, 0x02 is 2050, the size of a full block.
                                baseFrame[3] = 0x08;
                                baseFrame[4] = 0x02;
                                length -= (XMaxAmountIntRegisters);
                            }
                            else
                            {
                                // The last frame writes its quantity over two bytes, since it can
                                // be up to 2050.
                                respLength = (4 + length * 2) + 2;
                                baseFrame[3] = (byte)(length >> 8);
                                baseFrame[4] = (byte)(length);
                                length = 0;
                            }

                            baseFrame[0] = (byte)function;
                            baseFrame[1] = (byte)((startAddr + XMaxAmountIntRegisters * i) >> 8);
                            baseFrame[2] = (byte)(startAddr + XMaxAmountIntRegisters * i);
                        }
                        else
                        {
                            // A standard reply has 3 header bytes and 2 CRC bytes around 2 bytes
                            // per register. The quantity high byte stays 0 because a block holds
                            // at most 125.
                            if (length > MaxAmountIntRegisters)
                            {
                                respLength = (2 * MaxAmountIntRegisters) + 3 + 2;
                                baseFrame[3] = 0x00;
                                baseFrame[4] = MaxAmountIntRegisters;

                                length -= (MaxAmountIntRegisters);
                            }
                            else
                            {
                                respLength = (2 * length) + 3 + 2;
                                baseFrame[3] = 0x00;
                                baseFrame[4] = (byte)(length);
                                length = 0;
                            }

                            baseFrame[0] = (byte)function;
                            baseFrame[1] = (byte)((startAddr + MaxAmountIntRegisters * i) >> 8);
                            baseFrame[2] = (byte)(startAddr + MaxAmountIntRegisters * i);
                        }

                        // The expected reply length is stored with its body in the queue entry.
                        msgList.Add(new MessageQueue() { message = baseFrame, respLength = respLength });
                    }
                    break;

                case AddressingMode.Long:
                    for (int i = 0; length > 0; i++)
                    {
                        // Long requests use 4 data bytes per register only when the instance
                        // itself is Long. On a Short instance they are read as 2-byte words in the
                        // else branch.
                        if (AddressingMode == AddressingMode.Long)
                        {
                            baseFrame = new byte[5];

                            if (function == 0x33 || function == 0x34)
                            {
                                if (length > XMaxAmountFloatRegisters)
                                {
                                    // A full block expects 4 + 1025 * 4 + 2 = 4106 bytes.
                                    respLength = (4 + XMaxAmountFloatRegisters * 4) + 2;
                                    baseFrame[3] = 0x04;
                                    baseFrame[4] = 0x01;

                                    length -= (XMaxAmountFloatRegisters);
                                }
                                else
                                {
                                    respLength = (4 + length * 4) + 2;
                                    baseFrame[3] = (byte)(length >> 8);
                                    baseFrame[4] = (byte)(length);
                                    length = 0;
                                }

                                baseFrame[1] = (byte)((startAddr + XMaxAmountFloatRegisters * i) >> 8);
                                baseFrame[2] = (byte)(startAddr + XMaxAmountFloatRegisters * i);
                            }
                            else
                            {
                                if (length > MaxAmountFloatRegisters)
                                {
                                    // 62 * 4 + 5 = 253 bytes: address, function, count, 248 data
                                    // bytes and the CRC.
                                    respLength = MaxAmountFloatRegisters * 4 + 5;
                                    baseFrame[3] = 0x00;
                                    baseFrame[4] = MaxAmountFloatRegisters;

                                    length -= (MaxAmountFloatRegisters);
                                }
                                else
                                {
                                    respLength = (4 * length) + 3 + 2;
                                    baseFrame[3] = 0x00;
                                    baseFrame[4] = (byte)(length);
                                    length = 0;
                                }

                                baseFrame[1] = (byte)((startAddr + MaxAmountFloatRegisters * i) >> 8);
                                baseFrame[2] = (byte)(startAddr + MaxAmountFloatRegisters * i);
                            }

                        }
                        else
                        {
                            baseFrame = new byte[5];
                            // "51" , "52"
                            if (function == 0x33 || function == 0x34)
                            {
                                if (length > XMaxAmountIntRegisters)
                                {
                                    respLength = (4 + XMaxAmountIntRegisters * 2) + 2;
                                    baseFrame[3] = 0x08;
                                    baseFrame[4] = 0x02;

                                    length -= (XMaxAmountIntRegisters);
                                }
                                else
                                {
                                    respLength = (4 + length * 2) + 2;
                                    baseFrame[3] = (byte)(length >> 8);
                                    baseFrame[4] = (byte)(length);
                                    length = 0;
                                }

                                baseFrame[1] = (byte)((startAddr + XMaxAmountIntRegisters * i) >> 8);
                                baseFrame[2] = (byte)(startAddr + XMaxAmountIntRegisters * i);
                            }
                            else
                            {
                                // More than 125 words are split into 124-word frames, and 125 or
                                // fewer go out in one frame. For example, 300 words give frames of
                                // 124, 124 and 52 at startAddr, startAddr + 124 and startAddr +
                                // 248.
                                if (length > MaxAmountIntRegisters)
                                {
                                    // The 2 + 1 + 2 are the address and function, the count byte,
                                    // and the CRC.
                                    respLength = (2 * MaxAmountIntRegistersFloatACKOn) + 2 + 1 + 2;
                                    baseFrame[3] = 0x00;
                                    baseFrame[4] = MaxAmountIntRegistersFloatACKOn;

                                    length -= (MaxAmountIntRegistersFloatACKOn);
                                }
                                else
                                {
                                    respLength = (2 * length) + 2 + 1 + 2;
                                    baseFrame[3] = 0x00;
                                    baseFrame[4] = (byte)(length);
                                    length = 0;
                                }

                                baseFrame[1] = (byte)((startAddr + MaxAmountIntRegistersFloatACKOn * i) >> 8);
                                baseFrame[2] = (byte)(startAddr + MaxAmountIntRegistersFloatACKOn * i);
                            }
                        }

                        // The function byte is set here after either branch, for every Long frame.
                        baseFrame[0] = (byte)function;
                        msgList.Add(new MessageQueue() { message = baseFrame, respLength = respLength });

                    }
                    break;
            }

            // Returned as an object that holds the List<MessageQueue>.
            return msgList;
        }

        protected override object ReadCoil(int startAddr, ushort length)
        {
            // The base builds the unaddressed body, and AssembleMessage turns it into a full RTU
            // frame. The other single-frame reads and writes below follow the same pattern.
            return this.AssembleMessage((byte[])base.ReadCoil(startAddr, length));
        }

        protected override object ReadHolding(int startAddr, AddressingMode regType, ushort length)
        {
            // Holding and input reads come back from the base as a list of blocks, and each block
            // is framed in turn.
            return this.AssembleMessageList((List<MessageQueue>)base.ReadHolding(startAddr, regType, length));
        }

        protected override object ReadInput(int startAddr, AddressingMode regType, ushort length)
        {
            return this.AssembleMessageList((List<MessageQueue>)base.ReadInput(startAddr, regType, length));
        }

        protected override object ReadDiscrete(int startAddr, ushort length)
        {
            return this.AssembleMessage((byte[])base.ReadDiscrete(startAddr, length));
        }

        protected override object WriteCoil(int startAddr, object value)
        {
            return this.AssembleMessage((byte[])base.WriteCoil(startAddr, value));
        }

        protected override object WriteRegister(int startAddr, AddressingMode regType, object value)
        {
            return this.AssembleMessage((byte[])base.WriteRegister(startAddr, regType, value));
        }

        protected override object WriteMultipleRegisters(int startAddr, AddressingMode regType, object[] values)
        {
            return this.AssembleMessage((byte[])base.WriteMultipleRegisters(startAddr, regType, values));
        }

        protected override int GetWriteCoilResponseLength(byte[] frame)
        {
            // Single-coil and single-register writes are answered with an echo of the request, so
            // the reply is as long as the framed request.
            return frame.Length;
        }

        protected override int GetWriteRegisterResponseLength(byte[] frame)
        {
            return frame.Length;
        }

        protected override int GetWriteMultipleRegistersResponseLength(byte[] frame)
        {
            return MULTIPLE_REGISTERS_RESPONSE_LENGTH;
        }

        protected override int ReadingCoilResponseLength(int regAmount, AddressingMode dataType)
        {
            // Five bytes of address, function, count and CRC, plus one data byte per started group
            // of 8 coils. For example, 10 coils give 6 + 9 / 8 = 7, and 8 coils give 6.
            return 6 + (regAmount - 1) / 8;
        }

        protected override RPCBase CreateRPCHandler()
        {
            RPCModbus rpc = new RPCModbus();

            // Routes the RPC object's send events to this instance, so its frames go through the
            // transaction and CRC handling here.
            rpc.SendFrame += this.SendAndReceiveMessage;
            rpc.SendBroadcastMessage += this.SendBroadcastFrame;
            rpc.SendFrameOfUnknownResponseLength += this.SendMessageAndReceiveUnknownLengthResponse;

            return rpc;
        }

        /// <summary>
        /// Writes decoded reply values into keys. keys must be in register order from the request's
        /// start address, one entry per register, as GetRegistersToUpdate returns them. The type of
        /// keys.First() selects the decoding, and an empty keys list makes that call throw.
        /// </summary>
        protected override void UpdateRegisters(byte[] message, byte[] response, AddressingMode DataType, List<ModbusRegister> keys)
        {
            int regAmount, regToUpdateIndex, responseIndex, startAddr, regValue, regValue2, regValue3, regValue4;

            switch(keys.First().RegType)
            {
                case ModbusRegisterType.Coil:
                case ModbusRegisterType.Discrete:

                    // The quantity comes from request bytes 4 and 5; the packed bits start at
                    // reply byte 3.
                    regAmount = ((message[4] << 8)) + message[5];

                    // Bits are packed low bit first: coil 10 is bit 2 of data byte 1, which is
                    // response[4].
                    for (int i = 0; i < regAmount; i++)
                    {
                        // Calculate array index
                        responseIndex = i / 8;

                        // Use array index for answer bytes
                        regValue = response[responseIndex + 3];

                        // Offset to correct value
                        regValue = (byte)((regValue >> (i % 8)) & 1);

                        // Reproduce the coil write values for the bits.
                        keys[i].cachedValue = regValue == 0? 0x00: 0xFF00;
                    }
                    break;

                case ModbusRegisterType.Holding:
                case ModbusRegisterType.Input:

                    // Start address from request bytes 2 and 3; each keys index is the register
                    // address minus this start.
                    startAddr = ((message[2] << 8) + message[3]);

                    // 0x33/0x34 replies have a two-byte count, so their data starts at byte 4
                    // instead of 3.
                    responseIndex = ((response[1] == 0x33) || (response[1] == 0x34)) ? 0x04 : 0x03;

                    switch(DataType)
                    {

                        case AddressingMode.Short:

                            // The register count is the reply length minus 5 overhead bytes,
                            // halved. For 0x33/0x34 there are 6 overhead bytes, but integer
                            // division still gives the right count: 10 registers make a 26-byte
                            // reply, and (26 - 5) / 2 = 10.
                            for (int i = startAddr; i < (startAddr + ((response.Length - 5) / 2)); i++)
                            {
                                regValue = response[responseIndex++];
                                regValue2 = response[responseIndex++];

                                ModbusRegister reg = keys[i - startAddr];

                                // Byte and Both swap the two bytes of a word: bytes 0x12, 0x34
                                // give 0x3412, and the other modes give 0x1234.
                                if (SwapMode == SwapMode.Both || SwapMode == SwapMode.Byte)
                                    reg.cachedValue = ((regValue2 << 8) + regValue);
                                else
                                    reg.cachedValue = ((regValue << 8) + regValue2);

                                    // Registers defined at the same IntAddr as MSB, LSB, BIT or
                                    // BitRange parts all receive the same full 16-bit value. Every
                                    // view of one address thus reflects the same read.
                                    switch (reg.RegBytePos)
                                    {
                                        case ModbusRegBytePosition.MSB:

                                            // Searches the whole ModbusRegisters collection, not
                                            // only keys.
                                            ModbusRegister lsb = ModbusRegisters.Where(x => (x.IntAddr == reg.IntAddr) && (x.RegBytePos == ModbusRegBytePosition.LSB)).FirstOrDefault();

                                            if (lsb != null)
                                                lsb.cachedValue = reg.cachedValue;

                                            break;

                                        case ModbusRegBytePosition.LSB:

                                            ModbusRegister msb = ModbusRegisters.Where(x => (x.IntAddr == reg.IntAddr) && (x.RegBytePos == ModbusRegBytePosition.MSB)).FirstOrDefault();

                                            if (msb != null)
                                                msb.cachedValue = reg.cachedValue;

                                            break;

                                        case ModbusRegBytePosition.BIT:
                                            IEnumerable<ModbusRegister> bitRegs = ModbusRegisters.Where(x => (x.IntAddr == reg.IntAddr) && (x.RegBytePos == ModbusRegBytePosition.BIT));
                                            if (bitRegs != null)
                                            {
                                                foreach (ModbusRegister r in bitRegs)
                                                    r.cachedValue = reg.cachedValue;
                                            }
                                            break;

                                        case ModbusRegBytePosition.BitRange:
                                            IEnumerable<ModbusRegister> bitRangeRegs = ModbusRegisters.Where(x => (x.IntAddr == reg.IntAddr) && (x.RegBytePos == ModbusRegBytePosition.BitRange));
                                            if (bitRangeRegs != null)
                                            {
                                                foreach (ModbusRegister r in bitRangeRegs)
                                                    r.cachedValue = reg.cachedValue;
                                            }
                                            break;
                                    }
                            }
                            break;

                        case AddressingMode.Long:

                            // Same length rule with 4 bytes per register: 10 registers in a
                            // standard reply make 45 bytes, and (45 - 5) / 4 = 10.
                            for (int i = startAddr; i < (startAddr + ((response.Length - 5) / 4)); i++)
                            {
                                regValue = response[responseIndex++];
                                regValue2 = response[responseIndex++];
                                regValue3 = response[responseIndex++];
                                regValue4 = response[responseIndex++];

                                // From bytes 0x11 0x22 0x33 0x44, None gives 0x11223344, Byte
                                // 0x22114433, Word 0x33441122 and Both 0x44332211.
                                switch(SwapMode)
                                {
                                    case SwapMode.None:

                                        keys[i - startAddr].cachedValue = ((regValue << 24) + (regValue2 << 16) + (regValue3 << 8) + regValue4);

                                        break;

                                    case SwapMode.Byte:

                                        keys[i - startAddr].cachedValue = ((regValue2 << 24) + (regValue << 16) + (regValue4 << 8) + regValue3);

                                        break;

                                    case SwapMode.Word:

                                        keys[i - startAddr].cachedValue = ((regValue3 << 24) + (regValue4 << 16) + (regValue << 8) + regValue2);

                                        break;

                                    case SwapMode.Both:

                                        keys[i - startAddr].cachedValue = ((regValue4 << 24) + (regValue3 << 16) + (regValue2 << 8) + regValue);

                                        break;
                                }

                                
                            }
                            break;
                    }
                    break;
            }
        }

        /// <summary>
        /// Address 0 is the Modbus broadcast address; the instance address is restored afterwards.
        /// </summary>
        public override void SendBroadcastMessage(List<RegisterBase> regs, object[] values)
        {
            object curAddress = this.Address;

            // Stored as a boxed byte, as the constructors store it, so AssembleMessage can unbox
            // it. The finally block puts the old address back even if the write throws.
            this.Address = (byte)0;
            try
            {
                WriteRegisters(regs, values, true);
            }
            finally
            {
                this.Address = curAddress;
            }
        }
    }
}
