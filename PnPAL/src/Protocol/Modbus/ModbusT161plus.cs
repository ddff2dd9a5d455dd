/*
 * Modbus RTU driver for a device model recognised by its firmware version and checksum. Named RPC
 * functions ("ReadFirmwareVersion", "ReadFirmwareChecksum", "ReadSerialNumber" and the two serial
 * writes) run through a handler whose send events are bound to this driver. WriteRegisterOnCommit
 * swaps the register's cached value and sends it as a coil, single-register or two-register frame.
 * StringNumToBCDArray packs a digit string for the BCD serial write, and IdentifyEquipment accepts
 * the device only when both firmware readings match fixed values.
 */
using EquipmentCore;
using PnPAL.RPC;
using System;
using System.Linq;

namespace PnPAL.Protocol.Modbus
{
    public class ModbusT161plus : ModbusRTU
    {
        public ModbusT161plus(SwapMode sm, AddressingMode am, object address, string xmlPath, Type type, params object[] args) : base(sm, am, address, xmlPath, type, args) =>
            this.PhysicalLayer.SetupTime = 500;

        protected override RPCBase CreateRPCHandler()
        {
            RPCT161plus rpc = new RPCT161plus();
            rpc.SendFrame += SendAndReceiveMessage;
            rpc.SendBroadcastMessage += this.SendBroadcastFrame;
            rpc.SendFrameOfUnknownResponseLength += SendMessageAndReceiveUnknownLengthResponse;
            return rpc;
        }

        public override bool WriteRegisterOnCommit(Register.RegisterBase reg)
        {
            var rb = reg as Register.ModbusRegister;

            AddressingMode addrMode = rb.RegLength == 16 ? AddressingMode.Short : AddressingMode.Long;
            // Nullable .Value throws when no value is cached, so a commit needs a prior cached
            // value.
            uint val = (uint)rb.cachedValue.Value;
      
            switch (addrMode)
            {
                case AddressingMode.Short:
                    // Both swap branches recompute from cachedValue and not from val, so the
                    // result equals swapping val. For example, 0x1234 becomes 0x3412.
                    if (this.SwapMode == SwapMode.Byte || this.SwapMode == SwapMode.Both)
                        val = (uint)((rb.cachedValue.Value << 8) & 0xFF00 | ((rb.cachedValue.Value >> 8) & 0xFF));

                    break;
                case AddressingMode.Long:
                    // The mask 0xFF00_ff equals 0x00FF00FF, so 0x11223344 becomes 0x22114433 and,
                    // after the word swap as well, 0x44332211.
                    if (this.SwapMode == SwapMode.Byte || this.SwapMode == SwapMode.Both)
                        val = (uint)(((rb.cachedValue.Value << 8) & 0xFF00_FF00) | (((rb.cachedValue.Value >> 8) & 0xFF00_ff)));
                    if (this.SwapMode == SwapMode.Word || this.SwapMode == SwapMode.Both)
                        val = ((val << 16) & 0xFFFF_0000) | ((val >> 16) & 0xFFFF);

                    break;
            }

            int respLen;
            byte[] packet;
            // On a long-addressed link or for a 16-bit register, one frame carries the value at
            // IntAddr (short link) or FloatAddr (long link).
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
                    // A coil takes 0xFF00 for any nonzero value and 0 otherwise.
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
                    // A 32-bit register on a 16-bit-addressed link goes out as two registers,
                    // upper word first. For example, 0x00012345 becomes 0x0001, 0x2345.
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
            // The method returns true unless sending or building the frame throws.
            this.SendAndReceiveMessage(packet, respLen);
            return true;
        }
        public string ReadSerialNumber()
        {
            var resp = (byte[])this.RunFunction("ReadSerialNumber", Address);
            // Reply bytes 3 to 8 each give two uppercase hex digits, making a 12-character string.
            // For example, 0x00,0x12,0x34,0x56,0x78,0x9A gives "00123456789A". The reply needs at
            // least 9 bytes.
            return resp[3].ToString("X2") +
                            resp[4].ToString("X2") +
                            resp[5].ToString("X2") +
                            resp[6].ToString("X2") +
                            resp[7].ToString("X2") +
                            resp[8].ToString("X2");
        }

        public int ReadFirmwareVersion()
        {
            var resp = (byte[])this.RunFunction("ReadFirmwareVersion", Address);
            // Bytes 3 and 4 are read as a big-endian signed 16-bit value, so 0x01,0x2D gives 301
            // (0x12D) and values from 0x8000 upward come out negative.
            return BitConverter.IsLittleEndian ? BitConverter.ToInt16((resp.Skip(3).Take(2).Reverse().ToArray()), 0) : BitConverter.ToInt16((resp.Skip(3).Take(2).ToArray()), 0);
        }

        public int ReadFirmwareCheckSum()
        {
            var resp = (byte[])this.RunFunction("ReadFirmwareChecksum", Address);
            return BitConverter.IsLittleEndian ? BitConverter.ToInt16((resp.Skip(3).Take(2).Reverse().ToArray()), 0) : BitConverter.ToInt16((resp.Skip(3).Take(2).ToArray()), 0);
        }

        public bool WriteSerialNumber(int serial)
        {
            try
            {
                // The reply is not inspected, and any exception turns into false.
                var resp = (byte[])this.RunFunction("WriteSerialNumber", Address, serial);
                return true;
            }
            catch { return false; }
        }

        /// <summary>
        /// An odd-length string gets a leading '0', and each pair is parsed as hex so every decimal
        /// digit lands in one nibble. For example, "12345" becomes "012345" and then
        /// {0x01,0x23,0x45}. Non-hex characters throw, which the caller turns into false.
        /// </summary>
        private byte[] StringNumToBCDArray(string num)
        {
            if(num.Length % 2 != 0)
            {
                num = "0" + num;
            }
            int cntBytes = num.Length / 2;
            byte[] ret = new byte[cntBytes];
            for(int i = 0; i < cntBytes; i++)
            {
                var substr = num.Substring(i * 2, 2);
                ret[i] = Convert.ToByte(substr, 16);
            }
            return ret;
        }

        public bool WriteSerialNumber(string serial)
        {
            try
            {
                var bcdValue = StringNumToBCDArray(serial);
                var resp = (byte[])this.RunFunction("WriteSerialNumberBCD", Address, bcdValue);
                return true;
            }
            catch { return false; }
        }

        public override EquipmentIdentification IdentifyEquipment()
        {
            try
            {                
                // Only version 0x12D with checksum 0x5B61 is accepted. The version text is
                // decimal, so it becomes "V301".
                int fw_version = this.ReadFirmwareVersion();
                int fw_checksum = this.ReadFirmwareCheckSum();
                if (fw_version == 0x12d &&
                    fw_checksum == 0x5B61)
                {
                    var sernum = this.ReadSerialNumber();
                    return new EquipmentIdentification(new DorroVik.DefEquipamentos.EquipInfoBase("IMS", EquipmentUtils.T161p, 0, $"V{fw_version}"), sernum, null);
                }
                else
                    return null;
            }
            catch
            {
                // Any failure in the three reads yields null.
                return null;
            }
        }
    }
}
