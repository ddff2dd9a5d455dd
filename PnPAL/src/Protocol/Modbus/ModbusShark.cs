/*
 * Adapts the RTU protocol to one meter family. It sets the physical layer's SetupTime to 50 and
 * hands RPC traffic to an RPCShark handler. IdentifyEquipment reads a 30-register name block,
 * MeterName[0] to MeterName[29], and defines those registers first if they are missing. It turns
 * the cached values into a 60-character string and takes the serial, firmware version and model
 * text from fixed positions.
 */
using EquipmentCore;
using System.Collections.Generic;
using System.Linq;
using static System.String;
using PnPAL.Register;
using PnPAL.RPC;

namespace PnPAL.Protocol.Modbus
{
    public class ModbusShark : ModbusRTU
    {

        public ModbusShark(SwapMode sm, AddressingMode am, object address, string xmlPath, System.Type type, params object[] args) : base(sm, am, address, xmlPath, type, args)
        {
            // Set after the base constructor has built the physical layer.
            PhysicalLayer.SetupTime = 50;
        }


        protected override RPCBase CreateRPCHandler()
        {
            RPCShark rpc = new RPCShark();

            rpc.SendFrame += this.SendAndReceiveMessage;
            rpc.SendBroadcastMessage += this.SendBroadcastFrame;
            rpc.SendFrameOfUnknownResponseLength += this.SendMessageAndReceiveUnknownLengthResponse;

            return rpc;
        }


        /// <summary>
        /// Returns null when the text is not 60 characters long, when the model text at positions
        /// 50 to 57 differs, or when characters 14 to 23 do not parse as an int.
        /// </summary>
        public override EquipmentIdentification IdentifyEquipment()
        {

            string metaName = "MeterName[{0}]";
            int nroRegistrosMeterName = 30;
            string marca = "EIG";


            try
            {
                // KeyNotFoundException means the name registers are not defined yet. They are then
                // added as holding registers at IntAddr and FloatAddr 1 to 30.
                LoadRegisters(Format(metaName, 0), null, nroRegistrosMeterName);
            }
            catch (KeyNotFoundException)
            {
                for (int i = 1; i <= nroRegistrosMeterName; i++)
                    Registers.Add(Format(metaName, (i - 1)), new ModbusRegister(metaName) { RegBytePos = ModbusRegBytePosition.None, FloatAddr = i, IntAddr = i, RegType = ModbusRegisterType.Holding, RegLength = 0x10 });
            }

            // Runs on both paths, so newly added registers are read as well.
            LoadRegisters(Format(metaName, 0), null, nroRegistrosMeterName);
            RegisterBase[] regs = GetRegisters(Format(metaName, 0), nroRegistrosMeterName);
            string id = CreateStringFromRegs(regs);

            // Each register yields two characters, so 30 registers give 60.
            if (id.Length == 60)
                if (id.Substring(50, 8).Equals("Shark200"))
                {
                    int deviceSerial;
                    if (!(int.TryParse((id.Substring(14, 10)), out deviceSerial))) return null;
                    int family = EquipmentUtils.Shark200;
                    int model = 0;
                    string firmwareVersion = id.Substring(32, 4);
                    // The model stays 0, and the serial is rebuilt from the parsed int, so leading
                    // zeros are dropped.
                    return new EquipmentIdentification(new DorroVik.DefEquipamentos.EquipInfoBase(marca, family, model, firmwareVersion), deviceSerial.ToString(), null);
                }

            return null;
        }

        private string CreateStringFromRegs(RegisterBase[] regs)
        {


            IEnumerable<int?> regValues = regs.Select(x => x.GetCachedValue());

            string result = Empty;

            foreach (int? value in regValues)
            {
                // High byte first: a cached value of 0x4142 gives "AB".
                result += ((char)((value >> 8) & 0xff)).ToString() + ((char)(value & 0xff)).ToString();
            }

            return result;
        }

    }
}
