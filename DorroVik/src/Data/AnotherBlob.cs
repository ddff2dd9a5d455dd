/*
 * Marks a serializable data type whose only member is a deserialization constructor that hands its
 * data to SuperBlob.
 */
using System.Security.Cryptography;
using System.ServiceModel;
using System.Runtime.Serialization;

namespace DorroVik.Data {
    public class AnotherBlob : SuperBlob {
        public AnotherBlob(SerializationInfo info, StreamingContext ctxt) : base(info, ctxt) { }
    }
}
