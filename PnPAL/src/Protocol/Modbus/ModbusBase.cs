/*
 * Implements the shared Modbus client logic on top of ProtocolBase: it builds request frames,
 * reads and writes registers described by an XML map, and identifies the device from a slave-ID
 * reply. Registers from the map are wired so that their Fetch event calls LoadRegisters and their
 * Commit event calls WriteRegisterOnCommit. Reads group registers into contiguous runs, build
 * frames through ReadCoil, ReadDiscrete or the abstract ReadMultipleBlocks, and pass each frame to
 * the abstract SendAndReceiveMessage; subclasses then decode the reply through
 * GetRegistersToUpdate and UpdateRegisters. Writes merge byte halves, apply SwapMode and split
 * 32-bit values into two 16-bit words when the device uses Short addressing. SwapMode,
 * AddressingMode and XModFunctions are read on each call, so changing them affects the next frame
 * built.
 */
using EquipmentCore;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Management;
using PnPAL.Register;
using PnPAL.Serialization.Modbus;
using Crypto.XmlUtils;
using DorroVik.DefEquipamentos;

namespace PnPAL.Protocol.Modbus
{
    /// <summary>
    ///     Describes a clients that uses the Modbus protocol.
    /// </summary>
    public abstract class ModbusBase : ProtocolBase
    {
        #region Properties
        /// <summary>
        ///     A list of modbus blocks.
        /// </summary>
        protected Dictionary<string, ModbusBlock> Blocks { get; private set; }


        /// <summary>
        /// Casts every entry of Registers, so any entry that is not a ModbusRegister makes
        /// enumeration throw InvalidCastException.
        /// </summary>
        protected IEnumerable<ModbusRegister> ModbusRegisters => Registers.Values.Cast<ModbusRegister>();

        /// <summary>
        ///     Describes how the device reads data that position exceeds 255.
        /// </summary>
        public SwapMode SwapMode { get; set; }

        /// <summary>
        ///     Describes which is the current data type of addressing, If I/O (4-bytes) or Modbus (2-bytes).
        /// </summary>
        public AddressingMode AddressingMode { get; set; }

        /// <summary>
        ///     Property that indicates if the class uses Modbus functions or X-Mod functions
        /// </summary>
        public bool XModFunctions { get; set; }

        #endregion
        #region Base
        /// <summary>
        ///     Constructs a Modbus client and loads a XML register file.
        /// </summary>
        /// <param name="sm">Swap mode.</param>
        /// <param name="am">Addressing mode.</param>
        /// <param name="address">The client address.</param>
        /// <param name="xmlPath">The XML path.</param>
        /// <param name="type">The protocol type. Must at least implement IProtocol.</param>
        /// <param name="args">Extra arguments to feed the protocol class.</param>
        public ModbusBase(SwapMode sm, AddressingMode am, object address, string xmlPath, Type type, params object[] args)
            : base(address, xmlPath, type, args)
        {
            // Swap and addressing settings are stored before the handler wiring, though only later
            // reads and writes use them.
            SwapMode = sm;
            AddressingMode = am;
            XModFunctions = false;

            // Removing each handler before adding it leaves one subscription per register, even if
            // the base constructor's loading already attached the same handlers.
            foreach (var kv in Registers)
            {
                kv.Value.Fetch -= new FetchHandler(LoadRegisters);
                kv.Value.Fetch += new FetchHandler(LoadRegisters);
                kv.Value.Commit -= new CommitHandler(WriteRegisterOnCommit);
                kv.Value.Commit += new CommitHandler(WriteRegisterOnCommit);
            }
        }

        /// <summary>
        ///     Constructs a Modbus client and loads a XML register file.
        /// </summary>
        /// <param name="sm">Swap mode.</param>
        /// <param name="am">Addressing mode.</param>
        /// <param name="useXModFunctions">Should use XMod functions</param>
        /// <param name="address">The client address.</param>
        /// <param name="xmlPath">The XML path.</param>
        /// <param name="type">The protocol type. Must at least implement IProtocol.</param>
        /// <param name="args">Extra arguments to feed the protocol class.</param>
        public ModbusBase(SwapMode sm, AddressingMode am, bool useXModFunctions, object address, string xmlPath, Type type, params object[] args)
            : base(address, xmlPath, type, args)
        {
            // Same as the first constructor, except the caller chooses between standard and X-Mod
            // read function codes.
            SwapMode = sm;
            AddressingMode = am;
            XModFunctions = useXModFunctions;

            foreach (var kv in Registers)
            {
                kv.Value.Fetch -= new FetchHandler(LoadRegisters);
                kv.Value.Fetch += new FetchHandler(LoadRegisters);
                kv.Value.Commit -= new CommitHandler(WriteRegisterOnCommit);
                kv.Value.Commit += new CommitHandler(WriteRegisterOnCommit);
            }
        }

        /// <summary>
        ///     Constructs a Modbus client without a XML register file.
        /// </summary>
        /// <param name="sm">Swap mode.</param>
        /// <param name="am">Addressing mode.</param>
        /// <param name="useXModFunctions">Should use XMod functions</param>
        /// <param name="address">The client address.</param>
        /// <param name="type">The protocol type. Must at least implement IProtocol.</param>
        /// <param name="args">Extra arguments to feed the protocol class.</param>
        public ModbusBase(SwapMode sm, AddressingMode am, bool useXModFunctions, object address, Type type, params object[] args)
            : base(address, type, args)
        {
            // No register file is loaded here, so no Fetch or Commit handlers are attached by this
            // constructor.
            SwapMode = sm;
            AddressingMode = am;
            XModFunctions = useXModFunctions;
        }

        #endregion

        #region Auxiliary

        /// <summary>
        /// Reorders the bytes of a value to match the device's SwapMode. For a Short field, Byte or
        /// Both swaps the two bytes (0x1234 becomes 0x3412) and Word leaves it unchanged. For a
        /// Long field, Byte swaps inside each 16-bit half (0x11223344 becomes 0x22114433), Word
        /// swaps the halves (0x33441122), and Both does both (0x44332211).
        /// </summary>
        protected int ApplySwaps(AddressingMode fieldType, int val)
        {
            SwapMode sm = SwapMode;
            if (sm == SwapMode.None)
            {
                return val;
            }
            else if (fieldType == AddressingMode.Short)
            {
                if (sm == SwapMode.Word)
                {
                    return val;
                }
                else
                {
                    // Only the low 16 bits matter here; the masks drop anything above them.
                    return (((val << 8) & 0xFF00) + ((val >> 8) & 0xFF));
                }
            }
            else
            {
                if (sm == SwapMode.Byte)
                {
                    // The shift is done in long so the bytes moved left are not lost before
                    // masking, and the result is cast back to int.
                    return (int)((((long)val << 8) & 0xFF00FF00) | (((long)val >> 8) & 0xFF00FF));
                }
                else if (sm == SwapMode.Word)
                {
                    return (int)(((val << 16) & 0xFFFF0000) + ((val >> 16) & 0xFFFF));
                }
                else
                {
                    // Byte swap first, then the word swap of the next line, so Both reverses all
                    // four bytes.
                    val = (int)((((long)val << 8) & 0xFF00FF00) | (((long)val >> 8) & 0xFF00FF));
                    return (int)(((val << 16) & 0xFFFF0000) + ((val >> 16) & 0xFFFF));
                }
            }
        }
        
        /// <summary>
        /// Supplies the brand string whose first three characters IdentifyEquipment compares with
        /// bytes 3 to 5 of the slave-ID reply; subclasses override it to accept another brand.
        /// </summary>
        protected virtual string GetFactoryString()
        {
            return "VELLENO";
        }

        /// <summary>
        /// Requests the "SlaveID" function and decodes the reply into brand, serial, model,
        /// variation, firmware and a flag byte block. It returns null when the address is not a
        /// string or byte, when the reply is missing or shorter than 27 bytes, or when the brand
        /// bytes do not match.
        /// </summary>
        public override EquipmentIdentification IdentifyEquipment()
        {
            int address;
            byte[] resp;
            if (Address is string)
            {
                // A numeric string is passed on as an int; any other string is passed on
                // unchanged.
                if(int.TryParse((string)Address, out address))
                    resp = (byte[])RunFunction("SlaveID", address);
                else
                    resp = (byte[])RunFunction("SlaveID", Address);
            }
            else if (Address is byte)
            {
                resp = (byte[])RunFunction("SlaveID", (int)(byte)Address);
            }
            else
            {
                resp = null;
            }
            string brand = GetFactoryString();

            if (resp == null ||
                resp.Length < 27 ||
                resp[3] != brand[0] ||
                resp[4] != brand[1] ||
                resp[5] != brand[2])
                return null;

            // The serial is stored little-endian in bytes 6 to 9; bytes 9, 8, 7, 6 = 0x00, 0x01,
            // 0x02, 0x03 give 0x00010203 = 66051.
            int serial = (resp[9] << 24) +
                         (resp[8] << 16) +
                         (resp[7] << 8) +
                          resp[6];
            // The model is little-endian in bytes 10 and 11.
            int model =  (resp[11] << 8) +
                          resp[10];
            int modelVariation = resp[12];
            // Major is little-endian from bytes 15 and 16, then minor from byte 14, patch from
            // byte 13 and a letter from byte 17: bytes 16, 15, 14, 13, 17 = 0, 2, 1, 5, 'a' give
            // "2.1.5a".
            string firmware = $"{(resp[16] << 8) + (resp[15])}.{resp[14]}.{resp[13]}{(char)resp[17]}";
            // Copies the eight flag bytes 18 to 25 of the reply.
            byte[] bArray = new byte[8];
            for (uint i = 0; i < bArray.Count(); i++)
                bArray[i] = resp[i+18];

            // After reversal bArray[k] holds reply byte 25 - k, so BitArray bit 0 is the lowest
            // bit of reply byte 25.
            bArray = bArray.Reverse().ToArray();
            BitArray bits = new BitArray(bArray);
            // The build number comes from reversed bytes 4 and 3, which are reply bytes 21 and 22;
            // a zero build leaves FirmwareBuild null.
            int buildN = (bArray[4] << 8) + (bArray[3]);
            // Flag bit 0 selects Long addressing, bits 1 and 2 the swap mode, and bit 7 marks a
            // TCP gateway.
            AddressingMode AM = GetFACK(bits.Get(0));
            SwapMode SM = GetSwap(bits.Get(1), bits.Get(2));
            bool tcpGateway = bits.Get(7);
            // Callers read these extra values by position: swap mode, addressing mode, then the
            // gateway flag.
            object[] extraValues = new object[] { SM, AM, tcpGateway };
            return new EquipmentIdentification(
                new EquipInfoBase(
                    brand,
                    model,
                    modelVariation,
                    firmware)
                {
                    FirmwareBuild = buildN > 0 ? buildN.ToString() : null
                },
                serial.ToString(),
                extraValues);
        }
        private AddressingMode GetFACK(bool p)
        {
            return p ? AddressingMode.Long : AddressingMode.Short;
        }

        /// <summary>
        /// Maps two flag bits to a swap mode: neither set gives None, only bit0 gives Byte, only
        /// bit1 gives Word, both give Both.
        /// </summary>
        private SwapMode GetSwap(bool bit0, bool bit1)
        {
            if (!bit1 && !bit0)
                return SwapMode.None;
            else if (!bit1)
                return SwapMode.Byte;
            else if (!bit0)
                return SwapMode.Word;
            else
                return SwapMode.Both;
        }
        #endregion

        #region Message Functions

        /// <summary>
        /// Generate a Read Coil Request
        /// </summary>
        /// <param name="startAddr">Start of coils</param>
        /// <param name="length">Number of coils to read</param>
        /// <returns>Message frame</returns>
        protected virtual object ReadCoil(int startAddr, ushort length)
        {
            // The frame holds the function code followed by big-endian start address and coil
            // count; no device address or checksum is included here.
            byte[] bFrame = new byte[5];

            // Function
            bFrame[0] = 0x01;

            // Only the low 16 bits of startAddr fit; higher bits are dropped by the byte casts.
            bFrame[1] = (byte)(startAddr >> 8);
            bFrame[2] = (byte)(startAddr);

            bFrame[3] = (byte)(length >> 8);
            bFrame[4] = (byte)(length);

            return bFrame;
        }


        /// <summary>
        /// Generate a Read Discrete Request
        /// </summary>
        /// <param name="startAddr">Start of inputs</param>
        /// <param name="length">Number of inputs to read</param>
        /// <returns>Message frame</returns>
        protected virtual object ReadDiscrete(int startAddr, ushort length)
        {
            // Same layout as ReadCoil with function code 2: start 0x0010 and 8 inputs give 02 00
            // 10 00 08.
            byte[] bFrame = new byte[5];

            // Function
            bFrame[0] = 0x02;

            bFrame[1] = (byte)(startAddr >> 8);
            bFrame[2] = (byte)(startAddr);

            bFrame[3] = (byte)(length >> 8);
            bFrame[4] = (byte)(length);

            return bFrame;
        }

        /// <summary>
        /// Generate a Read Holding Request
        /// </summary>
        /// <param name="startAddr">Start address</param>
        /// <param name="regType">Short or Float addresses</param>
        /// <param name="length">Number of multiple registers</param>
        /// <returns>Message frame</returns>
        protected virtual object ReadHolding(int startAddr, AddressingMode regType, ushort length)
        {
            // With XModFunctions set, the read uses code 0x33 instead of 0x03; the frame layout is
            // left to the subclass's ReadMultipleBlocks.
            return ReadMultipleBlocks(XModFunctions ? 0x33 : 0x03, startAddr, regType, length);
        }

        /// <summary>
        /// LoadRegisters casts what the read methods return to List&lt;MessageQueue&gt;, so
        /// implementations must return that type, possibly split into several request messages.
        /// </summary>
        protected abstract object ReadMultipleBlocks(int function, int startAddr, AddressingMode regType, ushort length);

        /// <summary>
        /// Generate a Read Input Registers Request
        /// </summary>
        /// <param name="startAddr">Start address</param>
        /// <param name="regType">Short or Float addresses</param>
        /// <param name="length">Number of multiple registers</param>
        /// <returns>Message frame</returns>
        protected virtual object ReadInput(int startAddr, AddressingMode regType, ushort length)
        {
            // Input registers use 0x34 under X-Mod and 0x04 otherwise.
            return ReadMultipleBlocks(XModFunctions ? 0x34 : 0x04, startAddr, regType, length);
        }

        /// <summary>
        /// Write Coil
        /// </summary>
        /// <param name="startAddr">Coil Address</param>
        /// <param name="value">Integer value</param>
        /// <returns>Frame</returns>
        protected virtual object WriteCoil(int startAddr, object value)
        {
            // The value is unboxed as an int and written big-endian; callers pass 0xFF00 to set a
            // coil and 0 to clear it.
            byte[] bFrame = new byte[5];

            // Function
            bFrame[0] = 0x05;

            bFrame[1] = (byte)(startAddr >> 8);
            bFrame[2] = (byte)(startAddr);

            bFrame[3] = (byte)((int)value >> 8);
            bFrame[4] = (byte)(int)value;

            return bFrame;
        }

        /// <summary>
        /// Write Register
        /// </summary>
        /// <param name="startAddr">Register Address</param>
        /// <param name="regType">Short or Float addresses</param>
        /// <param name="value">Integer value</param>
        /// <returns>Frame</returns>
        protected virtual object WriteRegister(int startAddr, AddressingMode regType, object value)
        {
            // A Short register needs two value bytes and a Long register four, giving frames of 5
            // and 7 bytes; any other mode falls back to 5 bytes.
            byte[] bFrame;

            switch (regType)
            {
                case AddressingMode.Short:
                    bFrame = new byte[5];
                    break;
                case AddressingMode.Long:
                    bFrame = new byte[7];
                    break;
                default:
                    bFrame = new byte[5];
                    break;
            }

            // Function
            bFrame[0] = 0x06;

            bFrame[1] = (byte)(startAddr >> 8);
            bFrame[2] = (byte)(startAddr);

            switch (regType)
            {
                case AddressingMode.Short:
                    bFrame[3] = (byte)((int)value >> 8);
                    bFrame[4] = (byte)(int)value;
                    break;
                case AddressingMode.Long:
                    // Long values are written big-endian: 0x01020304 at address 0x0010 gives 06 00
                    // 10 01 02 03 04.
                    bFrame[3] = (byte)((int)value >> 24);
                    bFrame[4] = (byte)((int)value >> 16);
                    bFrame[5] = (byte)((int)value >> 8);
                    bFrame[6] = (byte)(int)value;
                    break;
                // An unknown mode leaves the value bytes as zero.
                default:
                    break;
            }

            return bFrame;
        }

        /// <summary>
        /// Write Register
        /// </summary>
        /// <param name="startAddr">Register Address</param>
        /// <param name="regType">Short or Float addresses</param>
        /// <param name="values">Integers values</param>
        /// <returns>Frame</returns>
        protected virtual object WriteMultipleRegisters(int startAddr, AddressingMode regType, params object[] values)
        {
            // The header is six bytes: function, two address bytes, two quantity bytes and a byte
            // count; the values follow.
            byte[] bFrame;
            int length = values.Length;

            switch (regType)
            {
                case AddressingMode.Short:
                    bFrame = new byte[6 + 2 * length];
                    break;
                case AddressingMode.Long:
                    // For Long registers on a Short-addressing device, callers have already split
                    // each 32-bit value into two 16-bit words, so each entry takes two bytes.
                    if (AddressingMode == AddressingMode.Long)
                        bFrame = new byte[6 + 4 * length];
                    else
                        bFrame = new byte[6 + 2 * length];
                    break;
                default:
                    // An unknown mode gets a fixed 10-byte frame with only the header filled in.
                    bFrame = new byte[10];
                    break;
            }

            // Function
            bFrame[0] = 0x10;

            bFrame[1] = (byte)(startAddr >> 8);
            bFrame[2] = (byte)(startAddr);

            // The quantity field comes from an overridable hook that by default equals the number
            // of values, so a subclass can count Long entries differently.
            var writeMultipleRegistersQueryLength = GetWriteMultipleRegistersQueryLength(length);
            bFrame[3] = (byte)(writeMultipleRegistersQueryLength >> 8);
            bFrame[4] = (byte)writeMultipleRegistersQueryLength;

            switch (regType)
            {
                case AddressingMode.Short:
                    // Example for Short: start 0x0100 and values 0x1234 and 0x0005 give 10 01 00
                    // 00 02 04 12 34 00 05.
                    bFrame[5] = (byte)(2 * length);

                    for (int i = 0; i < length; i++)
                    {
                        bFrame[6 + 2 * i] = (byte)((int)values[i] >> 8);
                        bFrame[7 + 2 * i] = (byte)(int)values[i];
                    }

                    break;

                case AddressingMode.Long:
                    if (AddressingMode == AddressingMode.Long)
                    {
                        // Each Long value takes four big-endian bytes, so the byte count is four
                        // per value.
                        bFrame[5] = (byte)(4 * length);

                        for (int i = 0; i < length; i++)
                        {
                            bFrame[6 + 4 * i] = (byte)((int)values[i] >> 24);
                            bFrame[7 + 4 * i] = (byte)((int)values[i] >> 16);
                            bFrame[8 + 4 * i] = (byte)((int)values[i] >> 8);
                            bFrame[9 + 4 * i] = (byte)((int)values[i]);
                        }
                    }
                    else
                    {
                        bFrame[5] = (byte)(2 * length);

                        for (int i = 0; i < length; i++)
                        {
                            bFrame[6 + 2 * i] = (byte)((int)values[i] >> 8);
                            bFrame[7 + 2 * i] = (byte)(int)values[i];
                        }
                    }
                    break;
                default:
                    break;
            }

            return bFrame;
        }

        /// <summary>
        /// Returns the number of values as the quantity field; the cast to short keeps only the low
        /// 16 bits.
        /// </summary>
        protected virtual short GetWriteMultipleRegistersQueryLength(int length)
        {
            return (short)length;
        }
        #endregion    

        #region Methods

        /// <summary>
        /// Overwrites the first byte with 0, passes the frame to CRC.EvaluateCRC and writes it
        /// inside a physical-layer transaction without reading a reply. The caller's array is
        /// changed in place.
        /// </summary>
        protected virtual void SendBroadcastFrame(byte[] frame)
        {
            frame[0] = 0;
            CRC.EvaluateCRC(frame);
            PhysicalLayer.BeginTransaction();
            try
            {
                PhysicalLayer.Write(frame);
            }
            finally
            {
                // The transaction is closed even when the write throws.
                PhysicalLayer.EndTransaction();
            }
        }

        /// <summary>
        ///     Writes the value of multiple registers.
        /// </summary>
        /// <param name="regs">Registers to write.</param>
        /// <param name="values">Values to set.</param>
        /// <returns>Returns true if sucessfull, false if not.</returns>
        public override bool WriteRegisters(IEnumerable<RegisterBase> regs, IEnumerable<object> values, bool broadcast)
        {
            // Counting both sequences enumerates them; unequal counts throw before anything is
            // sent.
            if (regs.Count() != values.Count())
                throw new ArgumentException();

            // Each register is paired with its value unboxed as an int.
            var zip = regs.Zip(values, (o, e) => { var z = new RegisterValuePair { Register = o as ModbusRegister, Value = (int)e }; return z; } );

            // Sorting by FloatAddr puts the pairs in address order; the later mutations go into
            // these array elements, so they stay visible through fill.
            RegisterValuePair[] kvMultiplesRegister = zip.OrderBy(o => o.Register.FloatAddr).ToArray();

            IEnumerable<RegisterValuePair> fill = kvMultiplesRegister;

            IEnumerable<ModbusRegister> nxt = fill.Select(o => o.Register);
            // First throws on an empty list, so at least one register is required.
            ModbusRegister fst = nxt.First();
            ModbusRegisterType FunctionType = fst.RegType;
            int size = fst.RegLength;

            // All registers must share type and length and be Holding registers; the only
            // exception allowed is one Coil register in broadcast mode.
            if (nxt.Where(o => o.RegType != FunctionType || o.RegLength != size).Count() != 0 ||
                FunctionType != ModbusRegisterType.Holding)
            {
                if (!(nxt.Count() == 1 && FunctionType == ModbusRegisterType.Coil && broadcast))
                    throw new InvalidOperationException();
            }

            var SizeBase = fst.RegLength == 16 ? PnPAL.Protocol.Modbus.AddressingMode.Short : PnPAL.Protocol.Modbus.AddressingMode.Long;
            int before = fst.FloatAddr;

            // Addresses must be contiguous: each step may be 0 or 1, so 10, 11, 11, 12 passes
            // while 10, 12 throws. A step of 0 occurs where MSB and LSB halves share an address.
            foreach (var o in nxt)
            {
                if(o != fst)
                {
                    if (o.FloatAddr - before > 1)
                        throw new InvalidOperationException();
                    else
                        before = o.FloatAddr;
                }
            }
            

            // Merges each MSB entry with the LSB entry at the same address into one 16-bit value:
            // MSB 0x12 and LSB 0x34 give 0x1234. Only the low byte of each is used.
            foreach (var kvMSB in fill.Where(o => o.Register.RegBytePos == ModbusRegBytePosition.MSB))
            {
                var kv = fill.Where(o => o.Register.FloatAddr == kvMSB.Register.FloatAddr && o.Register.RegBytePos == ModbusRegBytePosition.LSB);
                if (kv.Count() == 0)
                    throw new ArgumentException("If MSB is in list, LSB should be there too");
                var kvLSB = kv.First();
                kvMSB.Value = ((kvMSB.Value & 0xFF) << 8) | (kvLSB.Value & 0xFF);
            }

            // An LSB without a matching MSB is rejected as well, so halves always come in pairs.
            if (fill.Any(l => l.Register.RegBytePos == ModbusRegBytePosition.LSB && !fill.Any(m => m.Register.FloatAddr == l.Register.FloatAddr && m.Register.RegBytePos == ModbusRegBytePosition.MSB)))
                throw new ArgumentException("If LSB is in list, MSB should be there too");

            // LSB entries are dropped after merging, leaving one value per address.
            fill = fill.Where(o => o.Register.RegBytePos != ModbusRegBytePosition.LSB);

            foreach (var aux in fill)
            {
                // The cache keeps the value before swapping, while the frame gets the swapped
                // value.
                aux.Register.cachedValue = aux.Value;
                aux.Value = ApplySwaps(SizeBase, aux.Value);
            }

            // Short-addressing devices are addressed by IntAddr and Long ones by FloatAddr, using
            // the lowest register of the run.
            int RegAddress = AddressingMode == AddressingMode.Short ? fst.IntAddr : fst.FloatAddr;

            // Convert to short if necessary
            int[] Regs;
            if (SizeBase == PnPAL.Protocol.Modbus.AddressingMode.Long && AddressingMode == PnPAL.Protocol.Modbus.AddressingMode.Short)
            {
                // Long values on a Short-addressing device are sent as high word then low word:
                // 0x11223344 becomes 0x1122, 0x3344.
                Regs = fill.SelectMany(o => new[] { (o.Value >> 16) & 0xFFFF, o.Value & 0xFFFF }).ToArray();
            }
            else
            {
                Regs = fill.Select(o => o.Value).ToArray();
            }

            // The multiple-register frame is built even in the single-coil broadcast case, where
            // it is not sent.
            byte[] query = (byte[])WriteMultipleRegisters(RegAddress, SizeBase, Regs.Cast<object>().ToArray());
            if (broadcast)
            {
                if (nxt.Count() == 1 && FunctionType == ModbusRegisterType.Coil)
                {
                    // The coil state comes from the first value as passed in, before any merge or
                    // swap; any nonzero value sets the coil.
                    SendBroadcastFrame((byte[])WriteCoil(RegAddress, (int)values.First() != 0 ? 0xFF00 : 0x0000));
                }
                else
                {
                    SendBroadcastFrame(query);
                }
            }
            else
            {
                // The expected reply length comes from the subclass; the reply itself is not
                // checked here, and the method returns true whenever no exception was thrown.
                int RespLength = GetWriteMultipleRegistersResponseLength(query);

                SendAndReceiveMessage(query, RespLength);
            }

            return true;
        }

        /// <summary>
        /// Checks the type and size of the registers and call the appropriate Modbus function
        ///  to fetch the data from the device.
        /// </summary>
        /// <param name="RegStart">Start of register group</param>
        /// <param name="RegEnd">End of register group</param>
        /// <param name="RegAmount">Size of register group</param>
        /// <returns>True if the values were read. False otherwise</returns>
        public override bool LoadRegisters(string RegStart, string RegEnd = null, int? RegAmount = null)
        {

            // The dictionary lookup throws if RegStart, or a given RegEnd, is not a known register
            // name.
            ModbusRegister regStartObj = Registers[RegStart] as ModbusRegister, regEndObj = null;
            if (RegEnd != null)
                regEndObj = Registers[RegEnd] as ModbusRegister;

            // A 16-bit register length means Short data; any other length is treated as Long.
            AddressingMode dataType = regStartObj.RegLength == 16 ? PnPAL.Protocol.Modbus.AddressingMode.Short : PnPAL.Protocol.Modbus.AddressingMode.Long;

            #region calculate register quantity
            // No size was defined and end is null
            if (!RegAmount.HasValue && RegEnd == null)
                RegAmount = 1;
            // No size defined but there is an end
            else if (!RegAmount.HasValue && RegEnd != null)
            {
                // With only an end given, the count includes both ends: IntAddr 100 to 104 gives 5
                // registers. Long data counts by FloatAddr instead.
                if (dataType == PnPAL.Protocol.Modbus.AddressingMode.Short)
                    RegAmount = regEndObj.IntAddr - regStartObj.IntAddr + 1;
                else // if short and long, we use the float address
                    RegAmount = regEndObj.FloatAddr - regStartObj.FloatAddr + 1;
                    
            }
            // Size defined and there is an end
            else if (RegAmount.HasValue && RegEnd != null)
            {
                // With both an end and an amount, the amount must equal the plain address
                // difference, without the +1 used above, or ModbusException is thrown.
                if (dataType == PnPAL.Protocol.Modbus.AddressingMode.Short)
                {
                    if (RegAmount != regEndObj.IntAddr - regStartObj.IntAddr)
                        throw new ModbusException("Function registers interval is invalid.");
                }
                else if (RegAmount != regEndObj.FloatAddr - regStartObj.FloatAddr)
                    throw new ModbusException("Function registers interval is invalid.");
            }

            // An amount given without an end is used as is, so only this check guards it.
            if (RegAmount <= 0)
                throw new ModbusException("Function registers amount is not valid.");

            // On a Short-addressing device each Long register takes two words, so 5 Long registers
            // become a count of 10.
            if (this.AddressingMode == AddressingMode.Short && dataType == PnPAL.Protocol.Modbus.AddressingMode.Long)
                RegAmount *= 2;

            #endregion

            int regAddr;

            if (this.AddressingMode == AddressingMode.Short)
                regAddr = regStartObj.IntAddr;
            else
                regAddr = regStartObj.FloatAddr;

            #region Read Registers
            List<MessageQueue> messages = new List<MessageQueue>();
            // Coil and Discrete reads build a single request here; Holding and Input reads
            // delegate to ReadMultipleBlocks, which may split the read into several requests.
            switch (regStartObj.RegType)
            {
                case ModbusRegisterType.Coil:
                    // Only the low 16 bits of the amount fit in the frame's count field.
                    messages.Add(new MessageQueue { message = (byte[])ReadCoil(regAddr, (ushort)RegAmount.Value), respLength = ReadingCoilResponseLength(RegAmount.Value, dataType) });
                    break;

                case ModbusRegisterType.Discrete:
                    messages.Add(new MessageQueue { message = (byte[])ReadDiscrete(regAddr, (ushort)RegAmount.Value), respLength = ReadingCoilResponseLength(RegAmount.Value, dataType) });
                    break;

                case ModbusRegisterType.Holding:
                    messages = (List<MessageQueue>)ReadHolding(regAddr, dataType, (ushort)RegAmount.Value) ;
                    break;

                case ModbusRegisterType.Input:
                    messages = (List<MessageQueue>)ReadInput(regAddr, dataType, (ushort)RegAmount.Value);
                    break;

                default:
                    throw new ModbusException("Invalid Register Type");
            }

            foreach (var msg in messages)
            {
                // Each request is sent in turn; a null reply skips the update for that request but
                // does not change the return value.
                byte[] resp = SendAndReceiveMessage(msg.message, msg.respLength);

                if (resp != null)
                {
                    #region Filter registers to be updated

                    // The last argument tells the subclass whether the reply came from a register
                    // read (Holding or Input) rather than a bit read.
                    List<ModbusRegister> keys = GetRegistersToUpdate(msg.message, resp, dataType, (regStartObj.RegType == ModbusRegisterType.Holding || regStartObj.RegType == ModbusRegisterType.Input));

                    #endregion
                    UpdateRegisters(msg.message, resp, dataType, keys);
                }
            }
            

            #endregion
            return true;
        }

        /// <summary>
        /// Loads the values for all registers in the list using the borders.
        /// For example, if you give the list that contains the registers A, B, C, D and E,
        /// the values will be loaded from A to B, C to D, and E individually.
        /// </summary>
        /// <param name="registers">List of registers to be loaded.</param>
        /// <returns>True if everything was loaded.</returns>
        public override bool LoadRegisters(IEnumerable<RegisterBase> registers)
        {
            // Maps the first register key of each run to the last key of that run.
            Dictionary<string, string> regsToLoad = new Dictionary<string, string>();

            // Registers of UNKNOWN type are skipped and never read.
            var mregisters = registers
                .Cast<ModbusRegister>().Where(x => x.RegType != ModbusRegisterType.UNKNOWN);

            var regsToSort = mregisters
                .OrderBy(o => o.FloatAddr);

            // Ordering by block name and then address puts registers that can share one request
            // next to each other.
            var sortedRegisters = regsToSort
                .OrderBy(o => o.Block.Name)
                .ThenBy(o => o.FloatAddr);

            string start = string.Empty;
            string end = string.Empty;
            string previousBlock = string.Empty;
            int previousAddress = 0;
            int previousSize = 0;
            ModbusRegisterType previousModbusRegisterType = ModbusRegisterType.UNKNOWN;

            foreach (var reg in sortedRegisters)
            {
                // A new run starts when the block, length or type changes, or the address jumps by
                // more than 1. For A(10), B(11), C(13), D(14) and E in another block this gives
                // A–B, C–D and E–E.
                if (previousBlock != reg.Block.Name || (previousSize != reg.RegLength || previousModbusRegisterType != reg.RegType) || reg.FloatAddr - previousAddress > 1)
                {
                    // The first register finds end still empty, so no run is stored before one has
                    // begun.
                    if (!string.IsNullOrEmpty(end))
                        regsToLoad.Add(start, end);
                    start = reg.Key;
                }

                end = reg.Key;

                previousBlock = reg.Block.Name;
                previousAddress = reg.FloatAddr;
                previousSize = reg.RegLength;
                previousModbusRegisterType = reg.RegType;
            }

            // Stores the last run; with no usable registers start stays empty and nothing is read.
            if (!string.IsNullOrEmpty(start))
                regsToLoad.Add(start, end);

            bool retval = true;

            foreach (var reg in regsToLoad)
            {
                // Each run is read through the start/end overload, and the loop stops at the first
                // run that reports failure.
                retval &= LoadRegisters(reg.Key, reg.Value);
                if (!retval)
                    break;
            }

            return retval;
        }

        /// <summary>
        /// Hooks that subclasses fill in for their framing: expected reply lengths for each request
        /// kind, the send and receive itself, and decoding of replies into register values.
        /// </summary>
        protected abstract int ReadingCoilResponseLength(int regAmount, AddressingMode dataType);

        /// <summary>
        ///     Sends a frame and returns the response.
        /// </summary>
        /// <param name="frame">The frame.</param>
        public abstract byte[] SendAndReceiveMessage(byte[] frame, int responseLength);

        public abstract byte[] SendMessageAndReceiveUnknownLengthResponse(byte[] frame, int byteCountPosition);

        protected abstract List<ModbusRegister> GetRegistersToUpdate(byte[] msg, byte[] resp, AddressingMode regType, bool readRegistersFunction);

        protected abstract void UpdateRegisters(byte[] message, byte[] response, AddressingMode DataType, List<ModbusRegister> keys);
        protected abstract int GetWriteCoilResponseLength(byte[] frame);
        protected abstract int GetWriteRegisterResponseLength(byte[] frame);
        protected abstract int GetWriteMultipleRegistersResponseLength(byte[] frame);

        /// <summary>
        /// Write the value of a register, using the AddressingMode dictated in the XML.
        /// </summary>
        /// <param name="names">Names of registers to write.</param>
        /// <param name="values">Values to set.</param>
        /// <returns>Returns true if the command was sucessfully executed.</returns>
        public override bool WriteRegisters(string[] names, int[] values, bool broadcast)
        {         
            // Looks up each name in Registers and boxes the values, then applies every rule of the
            // other WriteRegisters overload.
            return WriteRegisters(names.Select(x => Registers[x]), values.Cast<object>(), broadcast);
        }

        /// <summary>
        /// Call the proper function to write the value of a single register.
        /// </summary>
        /// <param name="reg">Register to be set.</param>
        /// <returns></returns>
        public override bool WriteRegisterOnCommit(RegisterBase reg)
        {
            // Writes the register's cached value to the device with one request, swapping bytes
            // the same way as ApplySwaps.
            ModbusRegister regMod = reg as ModbusRegister;

            var SizeBase = regMod.RegLength == 16 ? PnPAL.Protocol.Modbus.AddressingMode.Short : PnPAL.Protocol.Modbus.AddressingMode.Long;

            #region Swap
            // The value is handled as uint so the word swap below shifts without sign extension.
            uint value = (uint)regMod.cachedValue;
            switch (SizeBase)
            {
                // For 16-bit registers only Byte and Both swap the two bytes; Word leaves the
                // value unchanged.
                case PnPAL.Protocol.Modbus.AddressingMode.Short:
                    if (SwapMode == SwapMode.Byte || SwapMode == SwapMode.Both)
                        value = (uint)(((regMod.cachedValue << 8) & 0xFF00) + ((regMod.cachedValue >> 8) & 0xFF));
                    break;
                case PnPAL.Protocol.Modbus.AddressingMode.Long:
                    // For Long registers the byte swap runs first and the word swap then works on
                    // its result, so Both reverses all four bytes.
                    if (SwapMode == SwapMode.Byte || SwapMode == SwapMode.Both)
                    {
                        uint H = (uint)((regMod.cachedValue << 8) & 0xFF00FF00);
                        value = H | (uint)((regMod.cachedValue >> 8) & 0xFF00FF);
                    }
                    if (SwapMode == SwapMode.Word || SwapMode == SwapMode.Both)
                        value = ((value << 16) & 0xFFFF0000) | ((value >> 16) & 0xFFFF);
                    break;
                default:
                    break;
            }
            #endregion

            byte[] query;
            int RespLength;

            // A single-register write is used when the device addresses Long values directly or
            // the register is only 16 bits.
            if (AddressingMode == PnPAL.Protocol.Modbus.AddressingMode.Long ||
                    SizeBase == PnPAL.Protocol.Modbus.AddressingMode.Short)
            {
                int RegAddress;
                if (AddressingMode == AddressingMode.Short)
                    RegAddress = regMod.IntAddr;
                else
                    RegAddress = regMod.FloatAddr;

                if (regMod.RegType == ModbusRegisterType.Coil)
                {
                    // Any nonzero value becomes 0xFF00, the coil "on" value.
                    if (value != 0)
                        value = 0xFF00;
                    query = (byte[])WriteCoil(RegAddress, (int)value);
                    RespLength = GetWriteCoilResponseLength(query);
                }
                else
                {
                    // A Long register on a Long-addressing device gets the 7-byte function 6 frame
                    // with four value bytes.
                    query = (byte[])WriteRegister(RegAddress, SizeBase, (int)value);
                    RespLength = GetWriteRegisterResponseLength(query);
                }
            }
            else
            {
                if (regMod.RegType == ModbusRegisterType.Coil)
                {
                    if (value != 0)
                        value = 0xFF00;
                    int RegAddress;
                    if (AddressingMode == AddressingMode.Short)
                        RegAddress = regMod.IntAddr;
                    else
                        RegAddress = regMod.FloatAddr;
                    query = (byte[])WriteCoil(RegAddress, (int)value);
                    RespLength = GetWriteCoilResponseLength(query);
                }
                else
                {
                    // A 32-bit register on a Short-addressing device is split into high and low
                    // words, 0x11223344 giving 0x1122 and 0x3344, and sent with a
                    // multiple-register write.
                    int Least = (int)value & 0xFFFF;
                    int Most = ((int)value >> 16) & 0xFFFF;

                    int RegAddress;
                    if (AddressingMode == AddressingMode.Short)
                        RegAddress = regMod.IntAddr;
                    else
                        RegAddress = regMod.FloatAddr;

                    query = (byte[])WriteMultipleRegisters(RegAddress, SizeBase, new object[] { Most, Least });

                    RespLength = GetWriteMultipleRegistersResponseLength(query);
                }
            }

            // The reply is not inspected; the method returns true unless a call throws.
            SendAndReceiveMessage(query, RespLength);

            return true;
        }

        /// <summary>
        /// Collects the registers of the same type as regStart whose FloatAddr lies within the
        /// first amount distinct addresses starting at regStart.
        /// </summary>
        public override RegisterBase[] GetRegisters(string regStart, int amount)
        {
            var first = Registers[regStart] as ModbusRegister;

            string StartAddress = regStart;

            // A register inside a block is searched only within that block, unless the block's
            // name contains "Extension Block", in which case all registers are searched.
            ModbusBlock b = Blocks.Values.FirstOrDefault(x => x.Registers.ContainsKey(regStart));

            IOrderedEnumerable<ModbusRegister> sorted;

            if (b != null && !b.Name.Contains("Extension Block"))
            {
                sorted = b.Registers
                    .Values.Cast<ModbusRegister>().Where(x => x.FloatAddr >= first.FloatAddr && x.RegType == first.RegType)
                    .OrderBy(x => x.FloatAddr);
            }
            else
            {
                sorted = Registers
                    .Values.Cast<ModbusRegister>().Where(x => x.FloatAddr >= first.FloatAddr && x.RegType == first.RegType)
                    .OrderBy(x => x.FloatAddr);
            }


            IEnumerator<ModbusRegister> it = sorted.GetEnumerator();

            ModbusRegister last = null;
            ModbusRegister now;
            int count = 0;
            // Counts distinct FloatAddr values and stops on the first register at the amount-th
            // address. An amount of zero or below never matches, so every candidate is kept.
            while(it.MoveNext())
            {
                now = it.Current;
                if (last == null)
                    count++;
                else if (now.FloatAddr != last.FloatAddr)
                    count++;

                last = now;

                if (count == amount)
                    break;
            }

            // Filtering by address brings back registers that share the last address, such as MSB
            // and LSB halves: addresses 5, 6, 6, 7 with amount 2 return 5, 6, 6.
            var find = sorted.Where(x => x.FloatAddr <= last.FloatAddr).ToArray();

            return find;
        }

        #endregion

        #region RPC Functions
        /// <summary>
        /// Executes a function from the XML file with the provided arguments 
        /// (if any).
        /// </summary>
        /// <param name="identifier">Function identifier</param>
        /// <param name="args">Arguments</param>
        public override object RunFunction(string identifier, params object[] args)
        {
            // Passes the call to RPCHandler, so the result type depends on the function defined in
            // the register file.
            return RPCHandler.CallFunction(identifier, args);
        }

        /// <summary>
        /// Chek if the class has a PnP function
        /// </summary>
        /// <param name="function">Name of function</param>
        /// <returns>true if exists</returns>
        public bool HasFunction(string function)
        {
            return RPCHandler.HasFunction(function);
        }
        #endregion

        #region Modbus Specific Methods

        /// <summary>
        /// Load the Modbus XML object with the desired mapping.
        /// </summary>
        /// <param name="path">XML filename with complete path.</param>
        /// <returns>True if the operation was sucessfully completed.</returns>
        public override bool CreateRegisterDictionary(string path)
        {
            // Clears the register table and replaces the block table before loading; a null path
            // returns false and leaves both empty.
            Registers.Clear();
            Blocks = new Dictionary<string, ModbusBlock>();

            if (path != null)
            {
                // The register map is read through EncryptionTool.GetDeserializedXML and cast to
                // the serialized Modbus type.
                Serialization.Modbus.Modbus mod = EncryptionTool.GetDeserializedXML(path, typeof(Serialization.Modbus.Modbus)) as Serialization.Modbus.Modbus;

                // A block can be empty, so we remove it to avoid exceptions with . Ex.: a = blocks['block'].Registers.Count()
                List<Serialization.Modbus.Block> blocks = mod.Table.Where(o => o.Value != null).ToList();

                foreach (var block in blocks)
                {
                    // The block's ByteSize becomes RegLength for the block and all its registers;
                    // other methods treat 16 as Short and any other value as Long.
                    int rl = (int)block.ByteSize;

                    ModbusBlock newBlock = new ModbusBlock()
                    {
                        Name = block.Name,
                        RegLength = rl,
                        RegType = block.Type
                    };

                    foreach (var reg in block.Value)
                    {
                        ModbusRegister newReg;
                        // Registers flagged BlockOnly are created as ModbusBlockRegister instances
                        // bound to their block.
                        if (reg.BlockOnly == true)
                        {
                            newReg = new ModbusBlockRegister(reg.Name, newBlock);
                        }
                        else
                        {
                            newReg = new ModbusRegister(reg.Name);
                        }
                        newReg.FloatAddr = reg.Address.Long;
                        newReg.IntAddr = reg.Address.Short;
                        newReg.RegType = block.Type;
                        newReg.RegLength = rl;
                        // A missing byte position becomes None, which the MSB and LSB merge logic
                        // in WriteRegisters ignores.
                        newReg.RegBytePos = reg.Address.Byte.GetValueOrDefault(ModbusRegBytePosition.None);
                        newReg.RegBitIndex = reg.Address.BitIndex;
                        newReg.RegBitRange = reg.Address.BitRange;
                        newReg.Block = newBlock;
                        // Removing before adding keeps one Fetch and one Commit handler per
                        // register, even if the map is loaded again.
                        newReg.Fetch -= new FetchHandler(LoadRegisters);
                        newReg.Fetch += new FetchHandler(LoadRegisters);
                        newReg.Commit -= new CommitHandler(WriteRegisterOnCommit);
                        newReg.Commit += new CommitHandler(WriteRegisterOnCommit);
                        // Each register is stored both in the client-wide table and in its own
                        // block, so GetRegisters can search either one.
                        Registers.Add(reg.Name, newReg);
                        newBlock.Registers.Add(reg.Name, newReg);
                    }

                    // Blocks is keyed by name, so a duplicate block name makes Add throw.
                    Blocks.Add(newBlock.Name, newBlock);
                }

                return true;
            }
            else
            {
                return false;
            }
        }

        #endregion
    }

}
