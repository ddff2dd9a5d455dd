/*
 * Builds six phase phasors from one 12-register block, loaded and fetched under BindingName. The
 * block is read as magnitude/angle pairs in the order Va, Vb, Vc, Ia, Ib, Ic, and every phasor is
 * added whether or not its localization key is set.
 */
using DorroVik.Core;
using PnPAL.Register;
using System.Collections.ObjectModel;

namespace DorroVik.Instantanea.Phasors
{
    public class PhasorOptisense : Phasors
    {
        public string BindingName { get; set; }

        public override void UpdateTargets(Meter equip)
        {
            equip.Protocol.LoadRegisters(this.BindingName, null, 12);
            RegisterBase[] read = equip.Protocol.GetRegisters(this.BindingName, 12);

            // A new collection replaces Values on each update. Indices 0 to 11 are read
            // unconditionally, so the block must return 12 registers.
            this.Values = new ObservableCollection<PhasorRepresentation>();
            this.Values.Add(new PhasorRepresentation((float)read[0], (float)read[1], "VaN", "V", LocalizationVA, SupportedPhasors.VaN));
            this.Values.Add(new PhasorRepresentation((float)read[2], (float)read[3], "VbN", "V", LocalizationVB, SupportedPhasors.VbN));
            this.Values.Add(new PhasorRepresentation((float)read[4], (float)read[5], "VcN", "V", LocalizationVC, SupportedPhasors.VcN));

            this.Values.Add(new PhasorRepresentation((float)read[6], (float)read[7], "Ia", "A", LocalizationIA, SupportedPhasors.Ia));
            this.Values.Add(new PhasorRepresentation((float)read[8], (float)read[9], "Ib", "A", LocalizationIB, SupportedPhasors.Ib));
            this.Values.Add(new PhasorRepresentation((float)read[10], (float)read[11], "Ic", "A", LocalizationIC, SupportedPhasors.Ic));
        }
    }
}
