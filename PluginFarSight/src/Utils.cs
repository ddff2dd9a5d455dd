using System.Collections.Generic;
using System.Linq;

namespace PluginFarSight
{
	public static class Utils
	{
		/// <summary>
		/// Swaps rows and columns, so 8 rows of 5 become 5 rows of 8. Width comes from the first
		/// row, so an empty array or a shorter later row throws.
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
		/// Picks a display definition from the family, then the model. Returns null for a null
		/// meter or an unknown family.
		/// </summary>
		internal static FarSightEquipmentBase GetEquipmentDefinition(DorroVik.Core.Meter meter)
		{
			if (meter != null)
			{
				// Family 267 is split by Model; any model other than 3 or 2 gets M300Farsight.
				if (meter.EquipFamily == 267) 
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
						case 0x1D6:
							return new MQ700Farsight();
						case 0x186:
						case 0x1B8:
						case 0x1EA:
							return new PQ600Farsight();
						case 0x1F4:
							return new PQA700Farsight();
						case 0x154:
						case 0x15E:
							return new P600Farsight();
						case 0x0AF:
							return new T500Farsight();
						case 0x010A:
							return new M200Farsight();

					}
				}
			}
			return null;
		}
	}
}
