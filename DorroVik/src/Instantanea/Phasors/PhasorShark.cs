/*
 * Builds six phase phasors from three register blocks: six angle registers, three voltage
 * magnitudes and three current magnitudes. Angles arrive as signed tenths of a degree and are
 * relative rather than absolute. Va is fixed as the 0° reference, Vb and Vc are chained from it,
 * and each current angle is offset from its own phase voltage's angle.
 */
using System;
using System.Collections.ObjectModel;
using DorroVik.Core;
using PnPAL.Register;

namespace DorroVik.Instantanea.Phasors
{
    public class PhasorShark : Phasors
    {
        /// <summary>
        /// Length of the angle block that is loaded and fetched.
        /// </summary>
        public const int SHARK_PHASORS = 6;
        public const int MAGNITUDE_LENGTH = 3;

        public string Angles { get; set; }
        public string VoltageMag { get; set; }
        public string CurrentMag { get; set; }

        public override void UpdateTargets(Meter equip)
        {
            equip.Protocol.LoadRegisters(this.Angles, null, SHARK_PHASORS);
            equip.Protocol.LoadRegisters(this.VoltageMag, null, MAGNITUDE_LENGTH);
            equip.Protocol.LoadRegisters(this.CurrentMag, null, MAGNITUDE_LENGTH);

            RegisterBase[] readRegisters = equip.Protocol.GetRegisters(this.Angles, SHARK_PHASORS);
            RegisterBase[] voltageRegisters = equip.Protocol.GetRegisters(this.VoltageMag, MAGNITUDE_LENGTH);
            RegisterBase[] currentRegisters = equip.Protocol.GetRegisters(this.CurrentMag, MAGNITUDE_LENGTH);

            this.Values = new ObservableCollection<PhasorRepresentation>();

            double aAngle = 0;
            // Each angle register is narrowed to a signed 16-bit value and divided by 10, so a raw
            // 64336 becomes -1200, i.e. -120.0°. Vc's register is added to Vb's angle, so two
            // registers of -120.0 give Vc = -240.0, which PhasorRepresentation wraps to 120.0.
            double bAngle = (Int16)(int)readRegisters[3] / 10.0f;
            double cAngle = (Int16)(int)readRegisters[4] / 10.0f + bAngle;

            // Currents are offsets from their voltages: Ia uses Va's 0°, Ib adds Vb's angle, and
            // Ic adds Vc's unwrapped angle. With Vc = -240.0 and a register of -300, Ic = -30 +
            // -240 = -270.0, which is shown as 90.0.
            double iaAngle = (Int16)(int)readRegisters[0] / 10.0f;
            double ibAngle = (Int16)(int)readRegisters[1] / 10.0f + bAngle;
            double icAngle = (Int16)(int)readRegisters[2] / 10.0f + cAngle;

            // Magnitudes are taken in phase order A, B, C from the voltage and current blocks.
            this.Values.Add(new PhasorRepresentation((float)voltageRegisters[0], aAngle, "VaN", "V", LocalizationVA, SupportedPhasors.VaN));
            this.Values.Add(new PhasorRepresentation((float)voltageRegisters[1], bAngle, "VbN", "V", LocalizationVB, SupportedPhasors.VbN));
            this.Values.Add(new PhasorRepresentation((float)voltageRegisters[2], cAngle, "VcN", "V", LocalizationVC, SupportedPhasors.VcN));
            this.Values.Add(new PhasorRepresentation((float)currentRegisters[0], iaAngle, "Ia", "A", LocalizationIA, SupportedPhasors.Ia));
            this.Values.Add(new PhasorRepresentation((float)currentRegisters[1], ibAngle, "Ib", "A", LocalizationIB, SupportedPhasors.Ib));
            this.Values.Add(new PhasorRepresentation((float)currentRegisters[2], icAngle, "Ic", "A", LocalizationIC, SupportedPhasors.Ic));
        }
    }
}
