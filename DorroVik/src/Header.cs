/*
 * Describes one raw-table column: name, label, position, type, visibility, and a code word from
 * which its physical quantity is read.
 */
using System;

namespace DorroVik
{
	[Serializable]
	public class Header
	{
		// auxiliar names
		public string Name { get; set; }
		public string Label { get; set; }
		public int Position { get; set; }
		public int PositionInRawData { get; set; }

		// header value
		public UInt64 HexValue { get; set; }

		//header type int flt dt
		public Type Type { get; set; }

		// visibility
		public Boolean IsVisible { get; set; }

		public Boolean IsRemoved { get; set; }

		public enum Grandezas { None, NoUnit, Seconds, Cycles, Volts, Amperes, Watts, Hertz, PerCent, WattHour, PerUnit }
		public Grandezas Quantity { get; set; }

		public Header()
		{

		}

		public void VerificarGrandeza()
		{
			// Bits 19 to 24 pick the Utils.DefGrandezas entry, e.g. HexValue 0xA00000 gives index
			// 20; the index ranges from 0 to 63.
			Int32 retIndex = (Int32)((HexValue >> 19) & 0x3F);
			this.Quantity = Utils.DefGrandezas[retIndex];
		}

		public override string ToString()
		{
			return string.Format("{0}", Label);
		}
	}
}
