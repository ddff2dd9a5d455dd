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

        /// <summary>
        /// The code that the meter's owner shares to let a remote user reach it (0 for none).
        /// </summary>
        [DataMember]
        public long ConnectionCode { get; set; }
    }
}
