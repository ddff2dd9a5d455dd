/*
 * Declares an equipment type that adds nothing to EquipmentBase's protocol-backed behavior.
 */
using PnPAL.Protocol;

namespace DorroVik.Core
{
    public class Bootloader : EquipmentBase
    {
        public Bootloader()
        {
        }
    }
}
