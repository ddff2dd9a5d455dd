/*
 * Before the normal reading runs, makes this block the Parent of each of its values. A value named
 * INSTANTANEAS_TipoLigacao is cast to LigacaoValue; every other value must be a VoltageLegacy, or
 * the cast throws.
 */
using DorroVik.Core;
using DorroVik.StatusServices;
using System.Linq;
using System.Xml.Serialization;

namespace DorroVik.Instantanea
{
    public class BlocoLegacy : Bloco
    {
        [XmlIgnore]
        public GrupoLegacy Parent { get; set; }

        public override void UpdateTargets(Meter equip)
        {
            int count = Grandeza.Count();

            for (int i = 0; i < count; i++)
            {
                if (Grandeza[i]._name == "INSTANTANEAS_TipoLigacao")
                {
                    ((LigacaoValue)Grandeza[i]).Parent = this;
                }
                else
                {
                    ((VoltageLegacy)Grandeza[i]).Parent = this;
                }
            }

            base.UpdateTargets(equip);
        }
    }
}
