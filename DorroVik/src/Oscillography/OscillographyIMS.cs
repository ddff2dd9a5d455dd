/*
 * Reads one IMS quantity from the meter. The leading block first writes 0xFF to a snapshot
 * register. Each block then invalidates its register range, reloads RequestLength registers from
 * StartingAddress, and turns each raw hex value into a float sample indexed from 0.
 */
using PnPAL;
using DorroVik.Core;
using System.Collections.ObjectModel;

namespace DorroVik.Oscillography
{
    public class OscillographyIMS : Oscillography
    {
        private const string mbEnableOscillography = "adSnapshot";

        public override void UpdateTargets(Meter equip)
        {
            if (Leading)
            {
                // aciona gravação do evento
                equip.Registers[mbEnableOscillography].Invalidate();
                equip.Registers[mbEnableOscillography].Value = 0xFF;
            }
            // The register objects are fetched before the load, so the loop at 220 reads the
            // values that LoadRegisters stored into them. The loop expects at least RequestLength
            // of them.
            var valores = equip.Protocol.GetRegisters(StartingAddress, RequestLength);
            foreach (var v in valores)
            {
                v.Invalidate();
            }
            equip.Protocol.LoadRegisters(StartingAddress, null, RequestLength);

            Values = new ObservableCollection<OscillographyValue>();
            for (int i = 0; i < RequestLength; i++)
            {
                Values.Add(new OscillographyValue(i, DataConversionHub.HexToFloat(valores[i].Value)));
            }
        }
    }

}
