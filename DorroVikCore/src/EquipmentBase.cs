/*
 * Base for equipment objects that pass register, function-call and disposal work to an attached
 * ProtocolBase, and that keep a capability-to-file-path map. Protocol must be assigned before
 * Registers, CreateRegisterDictionary, RunFunction or HasFunction are used, or a
 * NullReferenceException follows; only Dispose tolerates a null Protocol.
 */
using PnPAL.Protocol;
using PnPAL.Register;
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Xml.Serialization;

namespace DorroVik.Core
{
    public abstract class EquipmentBase : IDisposable
    {

        [XmlIgnore]
        public ProtocolBase Protocol { get; set; }


        [XmlIgnore]
        public Dictionary<string, RegisterBase> Registers => Protocol.Registers;

        public virtual void CreateRegisterDictionary()
        {
            // If no ModbusRegisters capability was set, the path passed on is null.
            Protocol.CreateRegisterDictionary(GetCapabilityFullPath(DefEquipamentos.EquipmentCapability.ModbusRegisters));
        }

        public object RunFunction(string identifier, params object[] args)
        {
            return Protocol.RunFunction(identifier, args);
        }

        public bool HasFunction(string identifier)
        {
            return Protocol.RPCHandler.HasFunction(identifier);
        }

        public void Dispose()
        {
            Protocol?.Dispose();
        }

        public string GetCapabilityFullPath(DefEquipamentos.EquipmentCapability cap)
        {

            // Returns null for an absent capability instead of throwing KeyNotFoundException.
            if (!HasCapability(cap)) return null;

            return Capabilities[cap];
        }

        public bool HasCapability(DefEquipamentos.EquipmentCapability cap)
        {
            return Capabilities.ContainsKey(cap);
        }

        [XmlIgnore]
        public Dictionary<DefEquipamentos.EquipmentCapability, string> Capabilities = new Dictionary<DefEquipamentos.EquipmentCapability, string>();
    }
}
