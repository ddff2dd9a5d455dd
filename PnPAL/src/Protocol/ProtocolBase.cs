/*
 * Base for every protocol: the state it shares and the order in which it is set up. The
 * constructors store the address and arguments and obtain a physical layer from
 * PhysicalLayerManager by layer type and arguments; the xmlPath overload also creates an empty
 * Registers dictionary and then calls the subclass's CreateRegisterDictionary. The RPC handler is
 * built lazily through CreateRPCHandler on first access. Dispose releases the physical layer
 * unless it is already terminated.
 */
using System;
using System.Collections.Generic;
using PnPAL.Block;
using PnPAL.Physical;
using PnPAL.Register;
using PnPAL.RPC;

namespace PnPAL.Protocol
{
    public abstract class ProtocolBase : IDisposable
    {
        private RPCBase _rpcHandler;

        public object[] Arguments { get; private set; }

        public abstract bool LoadRegisters(IEnumerable<RegisterBase> regs);
        
        public abstract bool LoadRegisters(string regStart, string regEnd = null, int? amount = null);
        
        public abstract RegisterBase[] GetRegisters(string regStart, int amount);
        
        public abstract bool WriteRegisters(IEnumerable<RegisterBase> regs, IEnumerable<object> values, bool broadcast);

        /// <summary>
        /// Wraps a single register and value into one-element lists for the sequence overload.
        /// </summary>
        public bool WriteRegisters(RegisterBase reg, object value, bool broadcast)
        {
            return WriteRegisters(new List<RegisterBase>() { reg }, new List<object>() { value }, broadcast);
        }
        public abstract bool WriteRegisters(string[] names, int[] values, bool broadcast);
        
        public abstract bool WriteRegisterOnCommit(RegisterBase reg);
        
        public abstract object RunFunction(string identifier, params object[] args);
        
        public abstract bool CreateRegisterDictionary(string path);
        
        public Dictionary<string, RegisterBase> Registers { get; set; }

        protected Dictionary<string, BlockBase> Blocks { get; private set; }

        internal ProtocolBase() { }

        public ProtocolBase(object address, string xmlPath, Type type, params object[] args)
        {
            this.Address = address;
            this.Arguments = args;
            this.PhysicalLayer = PhysicalLayerManager.Instance.GetPhysicalLayer(type, args);
            this.Registers = new Dictionary<string, RegisterBase>();
            // This virtual call runs before the derived class's constructor body, so an override
            // cannot rely on fields that the derived constructor sets.
            CreateRegisterDictionary(xmlPath);
        }

        /// <summary>
        /// This overload does not create Registers, so it stays null unless a caller assigns it.
        /// </summary>
        public ProtocolBase(object address, Type type, params object[] args)
        {
            this.Address = address;
            this.Arguments = args;
            this.PhysicalLayer = PhysicalLayerManager.Instance.GetPhysicalLayer(type, args);
        }

        public abstract EquipmentIdentification IdentifyEquipment();

        protected abstract RPCBase CreateRPCHandler();

        public RPCBase RPCHandler
        {
            get
            {
                // If CreateRPCHandler returns null, nothing is cached and it is called again on
                // each read.
                if (this._rpcHandler == null)
                    this._rpcHandler = this.CreateRPCHandler();

                return this._rpcHandler;
            }
        }

        public PhysicalLayerBase PhysicalLayer { get; set; }

        public object Address { get; set; }

        public void Dispose()
        {
            // Disposal is skipped when there is no layer or it is already terminated.
            if (PhysicalLayer != null && !PhysicalLayer.Terminated)
            {
                PhysicalLayer.Dispose();
            }
        }

        public abstract void SendBroadcastMessage(List<RegisterBase> list, params object[] p);

        public virtual void LoadRegister(RegisterBase registerBase)
        {
            // Routes a single register through the sequence-based LoadRegisters.
            this.LoadRegisters(registerBase.AsEnumerable());
        }
    }
}
