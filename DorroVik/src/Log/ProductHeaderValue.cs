using ProtoBuf;

namespace DorroVik.Log
{
    /// <summary>
    /// Holder for reference-type header values such as string; a null Value is returned as null.
    /// </summary>
    [ProtoContract]
    public class ProductHeaderValue<T> : IProductHeaderValue
        where T : class
    {
        [ProtoMember(1)]
        ///<summary>
        /// Valor class para Surrogate
        ///</summary>
        public T Value { get; set; }

        ///<summary>
        /// Retorna o Object do tipo do valor
        ///</summary>
        public object GetObject()
        {
            return Value;
        }
    }
}
