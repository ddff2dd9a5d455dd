/*
 * Pairs a product header with its data value; both are fixed by the constructor and are read-only
 * afterwards.
 */
using System;

namespace DorroVik.Log
{
    [Serializable]
    public class ProductHeaderData
    {
        public ProductHeaderData(ProductHeader header, object data)
        {
            Header = header;
            Data = data;
        }
        public ProductHeader Header { get; private set; }
        public object Data { get; private set; }
    }

}
