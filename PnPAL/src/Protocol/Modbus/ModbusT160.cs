/*
 * Modbus RTU driver for one device model. The constructor sets the physical layer's setup time to
 * 500, and CreateRPCHandler binds the RPC handler's three send events to this driver's send
 * methods. WriteRegisters validates a batch of holding registers, merges MSB/LSB byte halves and
 * bit-range fields into whole words, and sends them as one frame or as a broadcast.
 * IdentifyEquipment first probes with function 0x11, then runs the "CheckEquip" function and
 * matches its reply against the configured address.
 */
using EquipmentCore;
using PnPAL.RPC;
using System;
using System.Collections.Generic;
using System.Linq;

namespace PnPAL.Protocol.Modbus
{
    public class ModbusT160 : ModbusRTU
    {
        public ModbusT160(SwapMode sm, AddressingMode am, object address, string xmlPath, Type type, params object[] args) : base(sm, am, address, xmlPath, type, args) =>
            this.PhysicalLayer.SetupTime = 500;

        /// <summary>
        /// The handler is returned with its three events already bound, so every frame it builds
        /// goes out through this driver's send methods.
        /// </summary>
        protected override RPCBase CreateRPCHandler()
        {
            RPCT160 rpc = new RPCT160();
            rpc.SendFrame += SendAndReceiveMessage;
            rpc.SendBroadcastMessage += this.SendBroadcastFrame;
            rpc.SendFrameOfUnknownResponseLength += SendMessageAndReceiveUnknownLengthResponse;
            return rpc;
        }

        public override bool WriteRegisters(IEnumerable<Register.RegisterBase> regs, IEnumerable<object> values, bool broadcast)
        {
            // Zip stops at the shorter sequence, so without this check extra registers or values
            // would be silently dropped.
            if (regs.Count() != values.Count())
                throw new ArgumentException();

            // Each value must be a boxed int, or the cast throws. A register that is not a
            // ModbusRegister becomes null, and the sort then fails. Sorting by FloatAddr is what
            // lets the contiguity loop below compare neighbours.
            RegisterValuePair[] kvs = regs.Zip(values, (o, e) => new RegisterValuePair()
            {
                Register = o as Register.ModbusRegister,
                Value = (int)e
            }).OrderBy(o => o.Register.FloatAddr).ToArray();

            // kvs holds the pair objects, so the Value changes made through writeValues below stay
            // visible in every later query over it.
            IEnumerable<RegisterValuePair> writeValues = kvs;
            var modbusRegs = writeValues.Select(o => o.Register);
            var firstModbusReg = modbusRegs.First();
            var FunctionType = firstModbusReg.RegType;
            var size = firstModbusReg.RegLength;
            // A batch passes only if all registers share one type and length and that type is
            // Holding. The single exception is one coil sent as broadcast. For example, two 16-bit
            // Holding registers pass, while one Coil with broadcast false throws.
            if ((modbusRegs.Where(o => o.RegType != FunctionType || o.RegLength != size).Count() != 0 || FunctionType != Register.ModbusRegisterType.Holding)
                && !(modbusRegs.Count() == 1 && FunctionType == Register.ModbusRegisterType.Coil && broadcast))
            {
                throw new InvalidOperationException();
            }
            var addrMode = firstModbusReg.RegLength == 16 ? AddressingMode.Short : AddressingMode.Long;
            // Sorted addresses may repeat, since MSB/LSB halves and bit ranges share a FloatAddr,
            // but a gap throws. For example, 10,10,11 passes while 10,12 fails.
            int iter = firstModbusReg.FloatAddr;
            foreach (var regi in modbusRegs)
            {
                if (regi == firstModbusReg)
                    continue;
                if (regi.FloatAddr - iter > 1)
                    throw new InvalidOperationException();
                iter = regi.FloatAddr;
            }

            foreach (var kvMSB in writeValues.Where(o => o.Register.RegBytePos == Register.ModbusRegBytePosition.MSB))
            {
                var kvLSB = writeValues.Where(o => o.Register.FloatAddr == kvMSB.Register.FloatAddr && o.Register.RegBytePos == Register.ModbusRegBytePosition.LSB);
                if (kvLSB.Count() == 0)
                    throw new ArgumentException("If MSB is in list, LSB should be there too");
                var kvLSBf = kvLSB.First();

                kvMSB.Value = ((kvMSB.Value & 0xff) << 8) | (kvLSBf.Value & 0xff);
            }
            if (writeValues.Any(l => l.Register.RegBytePos == Register.ModbusRegBytePosition.LSB && !writeValues.Any(m => m.Register.FloatAddr == l.Register.FloatAddr && m.Register.RegBytePos == Register.ModbusRegBytePosition.MSB)))
                throw new ArgumentException("If LSB is in list, MSB should be there too");
            writeValues = writeValues.Where(o => o.Register.RegBytePos != Register.ModbusRegBytePosition.LSB);

            var firstAddr = writeValues.First().Register.FloatAddr;
            // This branch runs when every remaining entry is a bit range of the same register, so
            // all the fields are packed into one word.
            if (writeValues.All(x => x.Register.FloatAddr == firstAddr && x.Register.RegBytePos == Register.ModbusRegBytePosition.BitRange))
            {
                // res starts at zero, so any bits not covered by a listed range are written as 0.
                int res = 0;
                foreach (var w_pair in writeValues)
                {
                    // RegBitRange has the form "high:low". For "7:4", start=7 and end=4, so
                    // complement=0xF0 and its inverse is 0xFF0F. A value of 5 then becomes 0x50.
                    var start = int.Parse(w_pair.Register.RegBitRange.Split(':')[0]);
                    var end = int.Parse(w_pair.Register.RegBitRange.Split(':')[1]);
                    int complement = 0;
                    for (int i = end; i <= start; i++)
                    {
                        complement += 1 << i;
                    }
                    int complemnetInv = (complement ^ 0xffff);
                    // Clears the field then ORs the value shifted to its low bit; the value is
                    // masked to the field, so extra high bits are dropped.
                    res = (res & complemnetInv) | ((w_pair.Value << end) & complement);
                }
                var pckt = (byte[])this.WriteRegister(this.AddressingMode == AddressingMode.Short ? writeValues.First().Register.IntAddr : firstAddr, addrMode, res);
                if (broadcast)
                {
                    // A lone broadcast coil is sent as a write-coil frame holding 0xFF00 for a
                    // nonzero first value and 0 otherwise, in place of the register frame. No
                    // broadcast waits for a reply.
                    if (modbusRegs.Count() == 1 && FunctionType == Register.ModbusRegisterType.Coil)
                        this.SendBroadcastFrame((byte[])this.WriteCoil(firstAddr, (int)values.First() != 0 ? 0xFF00 : 0));
                    else
                        this.SendBroadcastFrame(pckt);
                }
                else
                {
                    int respLen = this.GetWriteMultipleRegistersResponseLength(pckt);
                    this.SendAndReceiveMessage(pckt, respLen);
                }
            }
            else
            {
                foreach (var kvPair in writeValues)
                {
                    // cachedValue takes the value before ApplySwaps, so the cache keeps the
                    // unswapped number.
                    kvPair.Register.cachedValue = kvPair.Value;
                    kvPair.Value = this.ApplySwaps(addrMode, kvPair.Value);
                }
                var address = this.AddressingMode == AddressingMode.Short ? firstModbusReg.IntAddr : firstModbusReg.FloatAddr;
                int[] valuesToWrite;
                // When the registers are 32-bit but the link addresses 16-bit words, each value is
                // split high word first. For example, 0x00012345 becomes 0x0001, 0x2345.
                if (addrMode == AddressingMode.Long && this.AddressingMode == AddressingMode.Short)
                {
                    valuesToWrite = writeValues.SelectMany(o => new int[] { (o.Value >> 16) & 0xFFFF, (o.Value & 0xFFFF) }).ToArray();
                }
                else
                {
                    valuesToWrite = writeValues.Select(o => o.Value).ToArray();
                }

                var bytes = (byte[])WriteMultipleRegisters(address, addrMode, valuesToWrite.Cast<object>().ToArray());
                if (broadcast)
                {
                    if (modbusRegs.Count() == 1 && FunctionType == Register.ModbusRegisterType.Coil)
                        this.SendBroadcastFrame((byte[])this.WriteCoil(address, (int)values.First() != 0 ? 0xFF00 : 0));
                    else
                        this.SendBroadcastFrame(bytes);
                }
                else
                {
                    int respLen = this.GetWriteMultipleRegistersResponseLength(bytes);
                    this.SendAndReceiveMessage(bytes, respLen);
                }
            }
            // Every path that does not throw returns true, so failures reach the caller only as
            // exceptions.
            return true;
        }

        public override EquipmentIdentification IdentifyEquipment()
        {
            try
            {
                // The frame is address, function 0x11 and CRC. Any non-null reply ends
                // identification with null, while an exception from this probe is swallowed and
                // the check below runs.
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
                }
                var res = (byte[])this.RunFunction("CheckEquip", Address);
                // Reply bytes 3 and 4 form a big-endian word whose high byte must equal the
                // address. For example, with address 5, res[3]=0x05 matches whatever res[4] holds.
                int modbusAddr = (res[3] << 8 | res[4]);
                if (modbusAddr >>8 == Convert.ToInt32(this.Address))
                    return new EquipmentIdentification(new DorroVik.DefEquipamentos.EquipInfoBase("IMS", EquipmentUtils.T160, 0, "1.0.0i"),"-", null);
                else
                    return null;
            }
            catch 
            { 
                // Any failure, including a reply too short to index, yields null instead of an
                // exception.
                return null;
            }
        }
    }
}
