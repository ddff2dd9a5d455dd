using PnPAL.Protocol.Modbus;
using PnPAL.Register;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace PnPAL.RPC
{
    /// <summary>
    /// Functions of the Modbus RTU meters. Requests go out through SendFrame or
    /// SendFrameOfUnknownResponseLength, which the protocol sets; replies are returned whole,
    /// as [address][function][data...][CRC].
    /// </summary>
    public class RPCModbus : RPCBase
    {
        public event ModbusFrameSendingHandler SendFrame;

        public event ModbusBroadcastMessageHandler SendBroadcastMessage;

        public event ModbusFrameSendingHandler SendFrameOfUnknownResponseLength;

        public RPCModbus()
        {
            // Report Slave ID: the reply's byte count says how long it is.
            AddFunction("SlaveID", args => Normalize(SendFrameOfUnknownResponseLength(BuildFrame(args[0], 0x11), ByteCountPosition)));
            // The first four holding registers, which start with the device's address or serial.
            AddFunction("CheckEquip", args => ReadHoldingRegisters(args[0], 0, 4));
            // Read Exception Status: the eight flags of the status byte, bit 0 first.
            AddFunction("GetExceptionFlags", args =>
            {
                byte[] resp = Request(BuildFrame(args[0], 0x07), ResponseLength(2));
                bool[] flags = new bool[8];
                new BitArray(new byte[] { resp[2] }).CopyTo(flags, 0);
                return flags;
            });
        }

        /// <summary>
        /// Frames a PDU for the device at address: [address][PDU][CRC].
        /// </summary>
        protected virtual byte[] BuildFrame(object address, params byte[] pdu)
        {
            byte[] frame = new byte[pdu.Length + 3];
            frame[0] = Convert.ToByte(address);
            pdu.CopyTo(frame, 1);
            CRC.EvaluateCRC(frame);
            return frame;
        }

        /// <summary>
        /// Full length of the reply that carries a PDU of pduLength bytes.
        /// </summary>
        protected virtual int ResponseLength(int pduLength)
        {
            return pduLength + 3;
        }

        /// <summary>
        /// Index of the byte count in a reply.
        /// </summary>
        protected virtual int ByteCountPosition
        {
            get { return 2; }
        }

        /// <summary>
        /// Brings a reply to the RTU layout, so the device address stands at index 0.
        /// </summary>
        protected virtual byte[] Normalize(byte[] response)
        {
            return response;
        }

        protected byte[] Request(byte[] frame, int responseLength)
        {
            return Normalize(SendFrame(frame, responseLength));
        }

        protected byte[] ReadHoldingRegisters(object address, int start, int amount)
        {
            byte[] frame = BuildFrame(address, 0x03, (byte)(start >> 8), (byte)start, (byte)(amount >> 8), (byte)amount);
            return Request(frame, ResponseLength(2 + 2 * amount));
        }

        /// <summary>
        /// Write Multiple Registers of data, a whole number of words.
        /// </summary>
        protected byte[] WriteHoldingRegisters(object address, int start, byte[] data)
        {
            byte[] pdu = new byte[] { 0x10, (byte)(start >> 8), (byte)start, 0, (byte)(data.Length / 2), (byte)data.Length }.Concat(data).ToArray();
            return Request(BuildFrame(address, pdu), ResponseLength(5));
        }

    }

    /// <summary>
    /// The same functions over Modbus TCP: the frame carries the MBAP header and unit id 1, as
    /// ModbusTCP's own frames do, and replies are returned from the unit id on.
    /// </summary>
    public class RPCModbus_TCP : RPCModbus
    {
        protected override byte[] BuildFrame(object address, params byte[] pdu)
        {
            byte[] frame = new byte[pdu.Length + 7];
            frame[5] = (byte)(pdu.Length + 1);
            frame[6] = 0x01;
            pdu.CopyTo(frame, 7);
            return frame;
        }

        protected override int ResponseLength(int pduLength)
        {
            return pduLength + 7;
        }

        protected override int ByteCountPosition
        {
            get { return 8; }
        }

        protected override byte[] Normalize(byte[] response)
        {
            return response.Skip(6).ToArray();
        }
    }

    /// <summary>
    /// Adds the legacy memory commands: function 30 reads an area command (the reply is kept in
    /// the register's Response) and function 31 runs a command with the register's value.
    /// </summary>
    public class RPCP300 : RPCModbus
    {
        public event ModbusFrameSendingHandler SendLegacyFunction;

        public RPCP300()
        {
            // Register, address, command, reply size, area, record and block size:
            // [address][30][command][area][record][block size][CRC].
            AddFunction("Function30", args =>
            {
                int command = (int)args[2], record = (int)args[5];
                byte[] frame = BuildFrame(args[1], 30, (byte)(command >> 8), (byte)command, (byte)(int)args[4], (byte)(record >> 8), (byte)record, (byte)(int)args[6]);
                return ((RegVELLENOLegacy)args[0]).Response = SendLegacyFunction(frame, (int)args[3]);
            });
            // Register, reply size and address: [address][31][command][value][CRC].
            AddFunction("Function31", args =>
            {
                var reg = (RegVELLENOLegacy)args[0];
                int value = reg.cachedValue.GetValueOrDefault();
                byte[] frame = BuildFrame(args[2], 31, (byte)(reg.IntAddr >> 8), (byte)reg.IntAddr, (byte)(value >> 8), (byte)value);
                return reg.Response = SendLegacyFunction(frame, (int)args[1]);
            });
        }
    }

    /// <summary>
    /// The legacy meters (T500, CAP485): the common Modbus functions.
    /// </summary>
    public class RPCIMSLegacy : RPCModbus
    {
    }

    public class RPCSchneiderPM210 : RPCModbus
    {
    }

    public class RPCM050 : RPCModbus
    {
    }

    public class RPCM150 : RPCModbus
    {
    }

    public class RPCT160 : RPCModbus
    {
    }

    public class RPCShark : RPCModbus
    {
    }

    /// <summary>
    /// The serial number is held in BCD in the first holding registers.
    /// </summary>
    public class RPCT160plus : RPCModbus
    {
        public RPCT160plus()
        {
            AddFunction("ReadSerialNumber", args => ReadHoldingRegisters(args[0], 0, 2));
        }
    }

    /// <summary>
    /// Serial number (six BCD bytes from register 0), firmware version (register 3) and firmware
    /// checksum (register 4).
    /// </summary>
    public class RPCT161plus : RPCModbus
    {
        public RPCT161plus()
        {
            AddFunction("ReadSerialNumber", args => ReadHoldingRegisters(args[0], 0, 3));
            AddFunction("ReadFirmwareVersion", args => ReadHoldingRegisters(args[0], 3, 1));
            AddFunction("ReadFirmwareChecksum", args => ReadHoldingRegisters(args[0], 4, 1));
            // The serial number as a binary 32-bit value, high word first.
            AddFunction("WriteSerialNumber", args => WriteHoldingRegisters(args[0], 0, BitConverter.GetBytes((int)args[1]).Reverse().ToArray()));
            // BCD bytes, right-aligned in the six bytes of the serial number.
            AddFunction("WriteSerialNumberBCD", args => WriteHoldingRegisters(args[0], 0, new byte[6].Concat((byte[])args[1]).Skip(((byte[])args[1]).Length).ToArray()));
        }
    }

    /// <summary>
    /// Adds the log blocks (Read File Record: sector as file, block as record) and the control
    /// block read.
    /// </summary>
    public class RPCBravazo : RPCModbus
    {
        public RPCBravazo()
        {
            // Returns columnCount 32-bit values of the block.
            AddFunction("BlockRequest", args =>
            {
                int sector = (int)args[1], block = (int)args[2], words = 2 * (int)args[3];
                byte[] frame = BuildFrame(args[0], 0x14, 7, 6, (byte)(sector >> 8), (byte)sector, (byte)(block >> 8), (byte)block, (byte)(words >> 8), (byte)words);
                byte[] resp = Request(frame, ResponseLength(4 + 2 * words));
                return Enumerable.Range(0, (int)args[3]).Select(i => (resp[5 + 4 * i] << 24) | (resp[6 + 4 * i] << 16) | (resp[7 + 4 * i] << 8) | resp[8 + 4 * i]).ToArray();
            });
            // The registers are loaded through their protocol, which reads contiguous ones together.
            AddFunction("LoadControlBlock", args =>
            {
                var regs = ((IEnumerable<RegisterBase>)args[1]).ToList();
                return regs[0].Fetch(regs);
            });
        }
    }
}
