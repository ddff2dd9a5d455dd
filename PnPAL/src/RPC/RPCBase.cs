using PnPAL.Protocol;
using System;
using System.Collections.Generic;

namespace PnPAL.RPC
{
    /// <summary>
    /// Runs the named functions of a device (SlaveID, CheckEquip...), each building its own
    /// request; a handler registers the functions its device offers.
    /// </summary>
    public abstract class RPCBase
    {
        private readonly Dictionary<string, Func<object[], object>> _functions = new Dictionary<string, Func<object[], object>>();

        protected void AddFunction(string identifier, Func<object[], object> function)
        {
            _functions[identifier] = function;
        }

        /// <summary>
        /// Throws ProtocolException for a function the device does not offer.
        /// </summary>
        public object CallFunction(string identifier, params object[] args)
        {
            Func<object[], object> function;
            if (!_functions.TryGetValue(identifier, out function))
                throw new ProtocolException("This function is not supported for this equipment: " + identifier);

            return function(args);
        }

        public bool HasFunction(string identifier)
        {
            return _functions.ContainsKey(identifier);
        }
    }
}
