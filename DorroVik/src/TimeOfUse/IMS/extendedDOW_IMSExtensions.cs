/*
 * Converts between the extendedDOW_IMS and ExtendedDayOfWeek day enums in both directions. Both
 * directions use lookup tables, and the reverse table is built from the forward one, so the two
 * always stay in step.
 */
using DorroVik.Core;
using DorroVik.StatusServices;
using static DorroVik.StatusServices.ErrorCodes;
using DorroVik.TimeOfUse.Serialization;
using PnPAL;
using PnPAL.Protocol.Modbus;
using PnPAL.Register;
using System.Collections.Generic;
using System.Linq;

namespace DorroVik.TimeOfUse.IMS
{
    public static class extendedDOW_IMSExtensions
    {
        internal static ExtendedDayOfWeek ToExtendedDayOfWeek(this extendedDOW_IMS input)
        {
            // The Dictionary indexer throws KeyNotFoundException for any value outside the eight
            // mapped days, such as an undefined integer cast to the enum.
            return MapDict[input];
        }

        internal static extendedDOW_IMS ToExtendedDayOfWeek_IMS(this ExtendedDayOfWeek input)
        {
            return ReverseMapDict[input];
        }
        
        private static readonly Dictionary<extendedDOW_IMS, ExtendedDayOfWeek> MapDict = new Dictionary<extendedDOW_IMS, ExtendedDayOfWeek>()
        {
            { extendedDOW_IMS.Sunday, ExtendedDayOfWeek.Sunday },
            { extendedDOW_IMS.Monday, ExtendedDayOfWeek.Monday },
            { extendedDOW_IMS.Tuesday, ExtendedDayOfWeek.Tuesday },
            { extendedDOW_IMS.Wednesday, ExtendedDayOfWeek.Wednesday },
            { extendedDOW_IMS.Thursday, ExtendedDayOfWeek.Thursday },
            { extendedDOW_IMS.Friday, ExtendedDayOfWeek.Friday },
            { extendedDOW_IMS.Saturday, ExtendedDayOfWeek.Saturday },
            { extendedDOW_IMS.Holiday, ExtendedDayOfWeek.Holiday }
        };
        /// <summary>
        /// This table is built by swapping each key and value of MapDict. Static initializers run
        /// in textual order, so MapDict must stay declared above this field or it would still be
        /// null here.
        /// </summary>
        public static readonly Dictionary<ExtendedDayOfWeek, extendedDOW_IMS> ReverseMapDict = MapDict.ToDictionary(x => x.Value, x => x.Key);
    }
}
