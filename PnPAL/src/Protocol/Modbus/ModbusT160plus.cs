/*
 * Modbus RTU driver for a second device model, built on the same pattern: a setup time of 500, an
 * RPC handler whose send events route to this driver, and identification by probing.
 * WriteRegisterOnCommit takes a register's cached value, encodes two special keys, applies the
 * configured byte and word swaps, and sends a write-coil, write-register or
 * write-multiple-registers frame. ReadModbusAddress reads one holding register, which
 * IdentifyEquipment compares with the configured address after reading the BCD serial.
 */
using EquipmentCore;
using PnPAL.RPC;
using System;
using System.Linq;

namespace PnPAL.Protocol.Modbus
{
    public class ModbusT160plus : ModbusRTU
    {
        public ModbusT160plus(SwapMode sm, AddressingMode am, object address, string xmlPath, Type type, params object[] args) : base(sm, am, address, xmlPath, type, args) =>
            this.PhysicalLayer.SetupTime = 500;

        protected override RPCBase CreateRPCHandler()
        {
            RPCT160plus rpc = new RPCT160plus();
            rpc.SendFrame += SendAndReceiveMessage;
            rpc.SendBroadcastMessage += this.SendBroadcastFrame;
            rpc.SendFrameOfUnknownResponseLength += SendMessageAndReceiveUnknownLengthResponse;
            return rpc;
        }

        public override bool WriteRegisterOnCommit(Register.RegisterBase reg)
        {
            // A register that is not a ModbusRegister becomes null here, and the next line then
            // throws.
            var rb = reg as Register.ModbusRegister;

            // A 16-bit register is encoded as one word and any other length as two.
            AddressingMode addrMode = rb.RegLength == 16 ? AddressingMode.Short : AddressingMode.Long;
            uint val = (uint)rb.cachedValue;

            // u16CycleTime is sent as BCD and u32CTRate as float bits; the byte-swap branches
            // below work on the encoded val.
            if (reg.Key == "u16CycleTime")
                val = (uint)DataConversionHub.ConvertToBCD((int)val);
            if (reg.Key == "u32CTRate")
                val = (uint)DataConversionHub.FloatToHex((float)val);

            switch (addrMode)
            {
                case AddressingMode.Short:
                    // Swapping the bytes of one word turns 0x1234 into 0x3412, and any bits above
                    // 16 are dropped.
                    if (this.SwapMode == SwapMode.Byte || this.SwapMode == SwapMode.Both)
                        val = (uint)(((val << 8) & 0xFF00) | ((val >> 8) & 0xFF));

                    break;
                case AddressingMode.Long:
                    // The byte swap works inside each word, turning 0x11223344 into 0x22114433.
                    // The word swap then exchanges the halves, so both together give 0x44332211,
                    // and the word swap alone gives 0x33441122.
                    if (this.SwapMode == SwapMode.Byte || this.SwapMode == SwapMode.Both)
                        val = (uint)(((val << 8) & 0xFF00_FF00) | (((val >> 8) & 0xFF_00FF)));
                    if (this.SwapMode == SwapMode.Word || this.SwapMode == SwapMode.Both)
                        val = ((val << 16) & 0xFFFF_0000) | ((val >> 16) & 0xFFFF);

                    break;
            }

            int respLen;
            byte[] packet;
            // One frame is enough when the link uses long addressing or the register is 16-bit.
            // The address is IntAddr on a short-addressed link and FloatAddr otherwise.
            if (this.AddressingMode == AddressingMode.Long || addrMode == AddressingMode.Short)
            {
                int address;
                if (this.AddressingMode == AddressingMode.Short)
                {
                    address = rb.IntAddr;
                }
                else
                {
                    address = rb.FloatAddr;
                }
                if (rb.RegType == Register.ModbusRegisterType.Coil)
                {
                    // A coil takes 0xFF00 for any nonzero value. A swapped value such as 1
                    // becoming 0x0100 is still nonzero.
                    if (val != 0)
                    {
                        val = 0xFF00;
                    }
                    packet = (byte[])WriteCoil(address, (int)val);
                    respLen = this.GetWriteCoilResponseLength(packet);
                }
                else
                {
                    packet = (byte[])WriteRegister(address, addrMode, (int)val);
                    respLen = this.GetWriteRegisterResponseLength(packet);
                }
            }
            else
            {
                if (rb.RegType == Register.ModbusRegisterType.Coil)
                {
                    if (val != 0)
                    {
                        val = 0xFF00;
                    }
                    int address;
                    if (this.AddressingMode == AddressingMode.Short)
                    {
                        address = rb.IntAddr;
                    }
                    else
                    {
                        address = rb.FloatAddr;
                    }
                    packet = (byte[])WriteCoil(address, (int)val);
                    respLen = this.GetWriteCoilResponseLength(packet);
                }
                else
                {
                    // A 32-bit register on a 16-bit-addressed link is sent as two registers, upper
                    // word first. For example, 0x00012345 becomes 0x0001, 0x2345.
                    int register_l = (int)(val & 0xFFFF);
                    int register_u = (int)((val >> 16) & 0xFFFF);
                    int address;
                    if (this.AddressingMode == AddressingMode.Short)
                    {
                        address = rb.IntAddr;
                    }
                    else
                    {
                        address = rb.FloatAddr;
                    }
                    packet = (byte[])WriteMultipleRegisters(address, addrMode, register_u, register_l);
                    respLen = this.GetWriteMultipleRegistersResponseLength(packet);
                }
            }
            // The reply length comes from the helper that matches the frame kind. The method
            // returns true unless a step throws.
            this.SendAndReceiveMessage(packet, respLen);
            return true;

        }

        private byte[] ReadModbusAddress()
        {
            // Function 0x03 reads 1 register starting at 0x0002, and EvaluateCRC fills bytes 6 and
            // 7. The expected 7-byte reply is address, function, byte count, two data bytes and
            // two CRC bytes.
            byte[] frame = new byte[8];

            frame[0] = (byte)this.Address;
            frame[1] = 0x03;
            frame[2] = 0x00;
            frame[3] = 0x02;
            frame[4] = 0x00;
            frame[5] = 0x01;

            CRC.EvaluateCRC(frame);
            return this.SendAndReceiveMessage(frame, 7);
        }

        public override EquipmentIdentification IdentifyEquipment()
        {
            try
            {
                // A non-null reply to function 0x11 ends identification with null. Exceptions from
                // this probe are ignored.
                try
                {
                    byte[] frame = new byte[4];
                    frame[0] = (byte)this.Address;
                    frame[1] = 0x11;
                    CRC.EvaluateCRC(frame);
                    var resp = this.SendMessageAndReceiveUnknownLengthResponse(frame, 2);
                    if(resp != null)
                        return null;
                }
                catch 
                { 
                    // DO NOTHING
                }

                var barr = (byte[])this.RunFunction("ReadSerialNumber", Address);
                // Reply bytes 3 to 6, which follow the address, function and byte count, are
                // decoded from BCD.
                var serial = DataConversionHub.ConvertFromBCD(barr.Skip(3).Take(4).ToArray());

                var modbusAddrMsg = this.ReadModbusAddress();

                // Bytes 3 and 4 are reversed so that BitConverter on a little-endian host reads
                // them big-endian. The result is then compared with the address byte.
                if(BitConverter.ToInt16((modbusAddrMsg.Skip(3).Take(2).Reverse().ToArray()),0) == (byte)this.Address)
                    return new EquipmentIdentification(new DorroVik.DefEquipamentos.EquipInfoBase("IMS", EquipmentUtils.T160p, 0, "1.0.0"), serial.ToString(), null);
                else 
                    return null;
            }
            catch 
            { 
                // Any failure, including a short reply, yields null.
                return null;
            }

        }
    }
}
