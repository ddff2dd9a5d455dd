/*
 * A protocol with no device behind it: loads and commits report success without I/O, RunFunction
 * returns null and there is no RPC handler. The register dictionary is built from an XML file.
 * Each Value entry in each table entry with a non-null Value list becomes a VirtualRegister keyed
 * by its name.
 */
using PnPAL.Serialization.Modbus;
using System;
using PnPAL.Register;
using System.Linq;
using System.Collections.Generic;

namespace PnPAL.Protocol
{
    public class VirtualProtocol : ProtocolBase
    {
        public override bool LoadRegisters(IEnumerable<RegisterBase> regs)
        {
            return true;
        }

        public override bool LoadRegisters(string regStart, string regEnd = null, int? amount = null)
        {
            return true;
        }

        public override RegisterBase[] GetRegisters(string regStart, int amount)
        {
            // Returns up to amount registers, starting at regStart, in the dictionary's
            // enumeration order; for keys A, B, C, GetRegisters("B", 5) returns B and C, and an
            // unknown regStart returns an empty array.
            return this.Registers.SkipWhile((x) => x.Key != regStart).Take(amount).Select((y) => y.Value).ToArray();
        }

        public override bool WriteRegisters(IEnumerable<RegisterBase> regs, IEnumerable<object> values, bool broadcast)
        {
            throw new NotImplementedException();
        }

        public override bool WriteRegisters(string[] names, int[] values, bool broadcast)
        {
            throw new NotImplementedException();
        }

        public override bool WriteRegisterOnCommit(RegisterBase reg)
        {
            return true;
        }

        public override object RunFunction(string identifier, params object[] args)
        {
            return null;
        }

        public override bool CreateRegisterDictionary(string path)
        {
            // Clearing first means a repeated call replaces the registers rather than adding to
            // them; a null path leaves the dictionary empty and returns false.
            this.Registers.Clear();

            if (path != null)
            {
                // The file is read through EncryptionTool into the Modbus serialization type.
                PnPAL.Serialization.Modbus.Modbus xml = Crypto.XmlUtils.EncryptionTool.GetDeserializedXML(path, typeof(PnPAL.Serialization.Modbus.Modbus)) as PnPAL.Serialization.Modbus.Modbus;

                var blocks = xml.Table.Where(o => o.Value != null).ToList();

                foreach (var block in blocks)
                {
                    foreach (Value value in block.Value)
                    {
                        // Dictionary.Add throws on a name that appears twice across blocks.
                        this.Registers.Add(value.Name, new VirtualRegister(value.Name));
                    }
                }

                return true;
            }
            else
                return false;

        }

        protected override PnPAL.RPC.RPCBase CreateRPCHandler()
        {
            // Returning null leaves RPCHandler null on every access.
            return null;
        }

        public override void SendBroadcastMessage(System.Collections.Generic.List<RegisterBase> list, object[] p)
        {
            throw new NotImplementedException();
        }

        public override EquipmentIdentification IdentifyEquipment()
        {
            throw new NotImplementedException();
        }
    }
}
