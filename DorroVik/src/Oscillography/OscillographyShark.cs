/*
 * Reads an oscillography capture from a meter and scales each raw register word by a factor read
 * from the register named by ScaleFactorBinding.
 */
using DorroVik.Core;
using System.Windows.Controls;
using DorroVik.Param.Controls;

namespace DorroVik.Oscillography
{
    public class OscillographyShark : Oscillography
    {
		public string ScaleFactorBinding { get; set; }

		public override void UpdateTargets(Meter equip)
		{
			var registerArray = equip.Protocol.GetRegisters(StartingAddress, RequestLength);

			equip.Registers[ScaleFactorBinding].Invalidate();
			int sF = (int)equip.Registers[ScaleFactorBinding];

			foreach (var reg in registerArray)
				reg.Invalidate();

			equip.Protocol.LoadRegisters(StartingAddress, null, RequestLength);

			Values = new System.Collections.ObjectModel.ObservableCollection<OscillographyValue>();

			for (int i = 0; i < RequestLength; i++)
			{
				// The signed raw value times the factor, over one million: raw 500 with factor
				// 2000 gives 1.0.
				Values.Add(new OscillographyValue(i, (short)registerArray[i].Value.Value * sF / 1000000.0F));
			}
		}
	}
}
