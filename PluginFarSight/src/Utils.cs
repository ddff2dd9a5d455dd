/*
 * Helpers for glyph data and for picking the display layout of a connected meter.
 */
using System.Collections.Generic;
using System.Linq;
using EquipmentCore;

namespace PluginFarSight
{
	public static class Utils
	{
		/// <summary>
		/// Turns R rows of C bytes into C arrays of R, taking C from the first row. For example, 8
		/// rows of 5 become 5 arrays of 8. An empty outer array throws on array[0], and rows
		/// shorter than the first throw too.
		/// </summary>
		public static byte[][] Transpose(this byte[][] array)
		{
			int height = array.GetLength(0);
			int width = array[0].Length;
			List<byte[]> newArray = new List<byte[]>();

			for (int i = 0; i < width; i++)
			{
				byte[] temp = new byte[height];
				for (int j = 0; j < height; j++)
				{
					temp[j] = array[j][i];
				}
				newArray.Add(temp);
			}

			return newArray.ToArray();
		}

		/// <summary>
		/// Chooses the layout by equipment family. Within M300, models 3 and 2 get their own
		/// layouts and any other model gets the M300 one. A null meter or an unlisted family
		/// returns null.
		/// </summary>
		internal static FarSightEquipmentBase GetEquipmentDefinition(DorroVik.Core.Meter meter)
		{
			if (meter != null)
			{
				if (meter.EquipFamily == EquipmentUtils.M300) 
				{
					if(meter.Model == 3)
						return new MMW04Farsight();
					if (meter.Model == 2)
						return new PH3500Farsight(); 

					return new M300Farsight();
				}
				else
				{
					switch (meter.EquipFamily)
					{
						case EquipmentUtils.MQ700:
							return new MQ700Farsight();
						case EquipmentUtils.PQ600:
						case EquipmentUtils.PQ300:
						case EquipmentUtils.PQ700:
							return new PQ600Farsight();
						case EquipmentUtils.PQA700:
							return new PQA700Farsight();
						case EquipmentUtils.P300_2:
						case EquipmentUtils.P600_2:
							return new P600Farsight();
						case EquipmentUtils.T500_2:
							return new T500Farsight();
						case EquipmentUtils.M200:
							return new M200Farsight();

					}
				}
			}
			return null;
		}
	}
}
