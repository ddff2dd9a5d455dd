/*
 * Analysis enums for connection type, voltage drop mode and wire material, and header search
 * modes.
 */
using DorroVik.Data;
using DorroVik.Core;

namespace DorroVik.DataView.Reports
{
    public enum ConnectionType {
        Delta,
        Wye,
        /// <summary>
        /// None is set to -1 explicitly, so an unset ConnectionType reads as Delta, which is 0, and
        /// not as None.
        /// </summary>
        None = -1  // to be used when equipment is not instantiated!        
    }
    public enum DeliveryPointVoltageDropMode {
        None,
        Percentage,
        ConductorParameters
    }
    public enum DeliveryPointVoltageDropWireMaterial {
        Copper,
        Aluminum
    }

    public enum FindStatisticsHeadersMode {
        Prefix, Infix, PQ700_PF, Suffix, None
    }
}
