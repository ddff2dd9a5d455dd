/*
 * An output driven through a named relay status register.
 */
using DorroVik.Core;
using System.Xml.Serialization;

namespace DorroVik.Automation
{
    public class RelayOutput : Output
    {
        public string RelayStatusRegister { get; set; }
        /// <summary>
        /// Builds a RelayElement that shares this output's MonitorableQuantities list reference
        /// rather than a copy.
        /// </summary>
        public override Element GetElement()
        {
            return new RelayElement() { ImagePath = ImagePath, IsMonitorable = IsMonitorable, MonitorableQuantities = MonitorableQuantities }; 
        }
    }
}
