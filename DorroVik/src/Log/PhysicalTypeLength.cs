/*
 * Extension method that gives the byte width of one value of each tagphysicaltype. For example,
 * INTEGER2 gives 2, TIMESTAMPPQDIF gives 12, and COMPLEX16 and GUID give 16.
 */
using ProtoBuf;

namespace DorroVik.Log
{
    public static class PhysicalTypeLength
    {
        /// <summary>
        /// Except for TIMESTAMPPQDIF, each listed type's result equals the digit at the end of its
        /// name; BOOLEAN4 and REAL4, for example, both give 4.
        /// </summary>
        public static int Length(this tagphysicaltype t)
        {
            switch (t)
            {
                case tagphysicaltype.ID_PHYS_TYPE_NO_TYPE:
                    return 0;

                case tagphysicaltype.ID_PHYS_TYPE_BOOLEAN1:
                case tagphysicaltype.ID_PHYS_TYPE_CHAR1:
                case tagphysicaltype.ID_PHYS_TYPE_INTEGER1:
                case tagphysicaltype.ID_PHYS_TYPE_UNS_INTEGER1:
                    return 1;

                case tagphysicaltype.ID_PHYS_TYPE_BOOLEAN2:
                case tagphysicaltype.ID_PHYS_TYPE_CHAR2:
                case tagphysicaltype.ID_PHYS_TYPE_INTEGER2:
                case tagphysicaltype.ID_PHYS_TYPE_UNS_INTEGER2:
                    return 2;

                case tagphysicaltype.ID_PHYS_TYPE_BOOLEAN4:
                case tagphysicaltype.ID_PHYS_TYPE_INTEGER4:
                case tagphysicaltype.ID_PHYS_TYPE_UNS_INTEGER4:
                case tagphysicaltype.ID_PHYS_TYPE_REAL4:
                    return 4;

                case tagphysicaltype.ID_PHYS_TYPE_UNS_INTEGER8:
                case tagphysicaltype.ID_PHYS_TYPE_REAL8:
                case tagphysicaltype.ID_PHYS_TYPE_COMPLEX8:
                    return 8;

                case tagphysicaltype.ID_PHYS_TYPE_TIMESTAMPPQDIF:
                    return 12;

                case tagphysicaltype.ID_PHYS_TYPE_COMPLEX16:
                case tagphysicaltype.ID_PHYS_TYPE_GUID:
                    return 16;
            }

            // Any value not listed above, including an integer cast to the enum, gives 0 like
            // NO_TYPE, so a result of 0 cannot tell an unknown type from NO_TYPE.
            return 0;
        }
    }
}
