using System.Runtime.Serialization;

namespace PnPAL.PVServer
{
    /// <summary>
    /// A meter that the PV communication server reaches, named by its serial number.
    /// </summary>
    [DataContract]
    public class PVMeter
    {
        [DataMember]
        public int SerialNumber { get; set; }
    }
}
