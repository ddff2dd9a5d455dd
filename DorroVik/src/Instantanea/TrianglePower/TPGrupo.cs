/*
 * A Grupo tagged with a power type and phase fixed at construction; ReorderGroups sorts these by
 * Type.
 */
namespace DorroVik.Instantanea.TrianglePower
{
    public class TPGrupo : Grupo
    {
        public TPGrupo(PowerType type, PowerPhase phase)
        {
            this.Type = type;
            this.Phase = phase;
        }

        public PowerType Type { get; private set; }
        public PowerPhase Phase { get; private set; }
    }
}
