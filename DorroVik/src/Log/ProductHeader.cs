using System;

using ProtoBuf;

namespace DorroVik.Log
{
    /// <summary>
    /// Define a product header class. Can be modified to suit your needs.
    /// </summary>
    [Serializable]
    [ProtoContract(SkipConstructor = true)]
    public class ProductHeader
    {
        /// <summary>
        /// Holder to the full hex code representation of the header
        /// </summary>
        [ProtoMember(1)]
        public ulong HexValue { get; set; }

        /// <summary>
        /// Get or Set data position
        /// </summary>
        [ProtoMember(2)]
        public int StartPosition { get; set; }

        /// <summary>
        /// Get or Set the length of the header inside the Product Areas
        /// </summary>
        [ProtoMember(3)]
        public int Length { get; set; }

        /// <summary>
        /// Get or Set a value in the header that indicates the Data Type.
        /// </summary>
        [ProtoMember(4)]
        public tagphysicaltype tagPhysicalType { get { return (tagphysicaltype)(HexValue & 63UL); } set { } }
        /// <summary>
        /// Get or Set a value in the header that indicates the Element Type.
        /// </summary>
        [ProtoMember(5)]
        public tagelementtype tagElementType { get { return (tagelementtype)((HexValue >> 6) & 7UL); } set { } }
        /// <summary>
        /// Get or Set a value in the header that indicates the element is an array and its size.
        /// </summary>
        [ProtoMember(6)]
        public int Size { get { return (int)((HexValue >> 9) & 255UL); } set { } }
        /// <summary>
        /// Get or Set a value in the header that indicates the Header Type for storage.
        /// </summary>
        [ProtoMember(7)]
        public tagscope tagScope { get { return (tagscope)((HexValue >> 17) & 7UL); } set { } }
        /// <summary>
        /// Get or Set a value in the header that indicates the Header Sub Type for storage.
        /// </summary>
        [ProtoMember(8)]
        public tagsubtype tagSubType { get { return (tagsubtype)((HexValue >> 20) & 15UL); } set { } }
        /// <summary>
        /// Get or Set a value in the header that indicates the Header Render Type.
        /// </summary>
        [ProtoMember(9)]
        public tagrendertype tagRenderType { get { return (tagrendertype)((HexValue >> 24) & 31UL); } set { } }
        /// <summary>
        /// Get or Set a value in the header that indicates the Header ID.
        /// </summary>
        [ProtoMember(10)]
        public int ID { get { return (int)((HexValue >> 29) & 65535UL); } set { } }

    }
}
