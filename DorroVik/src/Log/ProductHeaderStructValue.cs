using System;

using ProtoBuf;

namespace DorroVik.Log
{
    /// <summary>
    /// Surrogete para struct
    /// </summary>
    [ProtoContract]
    public class ProductHeaderStructValue<T> : IProductHeaderValue
        where T : struct
    {
        [ProtoMember(1)]
        ///<summary>
        /// Valor struct para Surrogate
        ///</summary>
        public T Value { get; set; }

        ///<summary>
        /// Retorna o Object do tipo do valor
        ///</summary>
        public object GetObject()
        {
            // Boxes on every call, so the caller receives an object whose runtime type is exactly
            // T.
            return Value;
        }
    }
}
