/*
 * Reads the phasor registers of one kind of meter and turns them into the list of phasors shown on
 * screen. UpdateTargets loads and fetches up to four register blocks, one for each binding name
 * that is set. It then builds a fresh Values collection, adding a phasor for each localization key
 * that is set. Each phasor takes two consecutive registers, magnitude first and then angle. The
 * fundamental blocks hold 8 registers when the protocol map has the neutral entry and 6 otherwise;
 * the other two blocks always hold 6.
 */
using DorroVik.Core;
using PnPAL.Register;
using System.Collections.ObjectModel;

namespace DorroVik.Instantanea.Phasors
{
    public class PhasorIMS : Phasors
    {
        public const int PHASORS = 3;
        public const int MAGNITUDE_LENGTH = 3;

        /// <summary>
        /// Register binding name for the fundamental voltage block; when null, the block is not
        /// read.
        /// </summary>
        public string FundVoltagePhasor { get; set; }
        public string FundCurrentPhasor { get; set; }
        /// <summary>
        /// Binding for the block that feeds U0, U1 and U2 as register pairs 0-1, 2-3 and 4-5.
        /// </summary>
        public string UnbVoltagePhasor { get; set; }
        public string UnbCurrentPhasor { get; set; }

        public override void UpdateTargets(Meter equip)
        {
            RegisterBase[] phasorFundData = null;
            RegisterBase[] phasorFundDataCR = null;
            RegisterBase[] phasorUnbData = null;
            RegisterBase[] phasorUnbDataCR = null;

            if (this.FundVoltagePhasor != null)
            {
                // Whether the neutral entry exists in the register map decides the block length.
                // With it, the block holds four pairs for Va, Vb, Vc and Vn (8 registers); without
                // it, only three pairs (6 registers). Indices 6 and 7 therefore exist only in the
                // first case.
                if (equip.Protocol.Registers.ContainsKey("fpTensaoFund[IDX_PHASE_N][0]"))
                {
                    equip.Protocol.LoadRegisters(this.FundVoltagePhasor, null, 8);
                    phasorFundData = equip.Protocol.GetRegisters(this.FundVoltagePhasor, 8);
                }
                else
                {
                    equip.Protocol.LoadRegisters(this.FundVoltagePhasor, null, 6);
                    phasorFundData = equip.Protocol.GetRegisters(this.FundVoltagePhasor, 6);
                }
            }

            if (this.FundCurrentPhasor != null)
            {
                if (equip.Protocol.Registers.ContainsKey("fpCorrenteFund[IDX_PHASE_N][0]"))
                {
                    equip.Protocol.LoadRegisters(this.FundCurrentPhasor, null, 8);
                    phasorFundDataCR = equip.Protocol.GetRegisters(this.FundCurrentPhasor, 8);
                }
                else
                {
                    equip.Protocol.LoadRegisters(this.FundCurrentPhasor, null, 6);
                    phasorFundDataCR = equip.Protocol.GetRegisters(this.FundCurrentPhasor, 6);
                }
            }

            if (this.UnbVoltagePhasor != null)
            {
                equip.Protocol.LoadRegisters(this.UnbVoltagePhasor, null, 6);
                phasorUnbData = equip.Protocol.GetRegisters(this.UnbVoltagePhasor, 6);
            }
            if (this.UnbCurrentPhasor != null)
            {
                equip.Protocol.LoadRegisters(this.UnbCurrentPhasor, null, 6);
                phasorUnbDataCR = equip.Protocol.GetRegisters(this.UnbCurrentPhasor, 6);
            }
            // Values is replaced by a new collection on every call rather than cleared.
            this.Values = new ObservableCollection<PhasorRepresentation>();


            // Each localization key works as a switch: when it is set, its phasor is added and the
            // key becomes that phasor's long-title key. A key that is set needs its binding set
            // too, because the arrays are indexed with no null check. LocalizationVN and
            // LocalizationIN also need the 8-register layout.
            if (LocalizationVA != null)
                this.Values.Add(new PhasorRepresentation((float)phasorFundData[0], (float)phasorFundData[1], "Va", "V", LocalizationVA, SupportedPhasors.VaN));

            if (LocalizationVB != null)
                this.Values.Add(new PhasorRepresentation((float)phasorFundData[2], (float)phasorFundData[3], "Vb", "V", LocalizationVB, SupportedPhasors.VbN));

            if (LocalizationVC != null)
                this.Values.Add(new PhasorRepresentation((float)phasorFundData[4], (float)phasorFundData[5], "Vc", "V", LocalizationVC, SupportedPhasors.VcN));

            if (LocalizationVN != null)
                this.Values.Add(new PhasorRepresentation((float)phasorFundData[6], (float)phasorFundData[7], "Vn", "V", LocalizationVN, SupportedPhasors.VNG));



            // Current phasors come from the same pair layout as the voltages: Ia uses 0-1, Ib 2-3,
            // Ic 4-5 and In 6-7.
            if (LocalizationIA != null)
                this.Values.Add(new PhasorRepresentation((float)phasorFundDataCR[0], (float)phasorFundDataCR[1], "Ia", "A", LocalizationIA, SupportedPhasors.Ia));

            if (LocalizationIB != null)
                this.Values.Add(new PhasorRepresentation((float)phasorFundDataCR[2], (float)phasorFundDataCR[3], "Ib", "A", LocalizationIB, SupportedPhasors.Ib));

            if (LocalizationIC != null)
                this.Values.Add(new PhasorRepresentation((float)phasorFundDataCR[4], (float)phasorFundDataCR[5], "Ic", "A", LocalizationIC, SupportedPhasors.Ic));

            if (LocalizationIN != null)
                this.Values.Add(new PhasorRepresentation((float)phasorFundDataCR[6], (float)phasorFundDataCR[7], "In", "A", LocalizationIN, SupportedPhasors.IN));

            // Sequence phasors are added only as a full triple; if any of the three keys is null,
            // none of them appears.
            if (LocalizationU0 != null && LocalizationU1 != null && LocalizationU2 != null)
            {
                this.Values.Add(new PhasorRepresentation((float)phasorUnbData[0], (float)phasorUnbData[1], "U0", "V", this.LocalizationU0, SupportedPhasors.U0));
                this.Values.Add(new PhasorRepresentation((float)phasorUnbData[2], (float)phasorUnbData[3], "U1", "V", this.LocalizationU1, SupportedPhasors.U1));
                this.Values.Add(new PhasorRepresentation((float)phasorUnbData[4], (float)phasorUnbData[5], "U2", "V", this.LocalizationU2, SupportedPhasors.U2));
            }

            if (LocalizationI0 != null && LocalizationI1 != null && LocalizationI2 != null)
            {
                this.Values.Add(new PhasorRepresentation((float)phasorUnbDataCR[0], (float)phasorUnbDataCR[1], "I0", "A", this.LocalizationI0, SupportedPhasors.I0));
                this.Values.Add(new PhasorRepresentation((float)phasorUnbDataCR[2], (float)phasorUnbDataCR[3], "I1", "A", this.LocalizationI1, SupportedPhasors.I1));
                this.Values.Add(new PhasorRepresentation((float)phasorUnbDataCR[4], (float)phasorUnbDataCR[5], "I2", "A", this.LocalizationI2, SupportedPhasors.I2));
            }

        }



    }
}
