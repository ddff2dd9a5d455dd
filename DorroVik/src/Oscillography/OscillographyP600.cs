/*
 * Reads an oscillography capture from a meter and scales each raw register word into a sample, and
 * drives a capture through a flag register. isReady is called repeatedly: the first call writes
 * 255 to the flag, and later calls re-read it until it reads 0.
 */
using System;
using DorroVik.Core;
using DorroVik.Param.Controls;

namespace DorroVik.Oscillography
{
    public class OscillographyP600 : Oscillography
    {

		private const string mbEnableOscillography = "HabilitaAmostras";

		/// <summary>
		/// Kept between isReady calls so the next call knows whether to start a capture or poll for
		/// its end.
		/// </summary>
		public bool oscillographyInProgress;

		public Int32? Denominator {get; set;}

		public override void UpdateTargets(Meter equip)
		{
			var registerArray = equip.Protocol.GetRegisters(StartingAddress, RequestLength);
			foreach (var reg in registerArray)
				reg.Invalidate();

			equip.Protocol.LoadRegisters(StartingAddress, null, RequestLength);

			Values = new System.Collections.ObjectModel.ObservableCollection<OscillographyValue>();

			for (int i = 0; i < RequestLength; i++)
			{
				// Each word is taken as a signed 16-bit value and divided by Denominator, or by 10
				// when unset; raw 0xFFF6 gives -10 / 10 = -1.0.
				Values.Add(new OscillographyValue(i, ((short)registerArray[i].Value.Value / (Double)(Denominator ?? 10))));
			}
		}

		public bool isReady(Meter equip)
		{
			if (!oscillographyInProgress)
			{
				equip.Registers[mbEnableOscillography].Invalidate();
				equip.Registers[mbEnableOscillography].Value = 255;
				oscillographyInProgress = true;
			}
			else
			{
				equip.Registers[mbEnableOscillography].Invalidate();
				if (equip.Registers[mbEnableOscillography].Value == 0)
				{
					oscillographyInProgress = false;
					return true;
				}
			}

			return false;
		}
	}
}
