/*
 * Extension helpers on SuperBlob that read typed values from its ProductAreaHeaders list or
 * replace one entry. GetLogInterval instead reads the first observation of type Measures.
 */
using DorroVik.Log;
using DorroVik.Log.Quantities;
using static DorroVik.Log.Quantities.Quantities;
using DorroVik.Data;
using System;
using System.Linq;

namespace DorroVik.tools.applications
{
	/// <summary>
	/// Extensões de helpers de Blobs
	/// </summary>
	public static class BlobExtensions
	{
		/// <summary>
		/// Atualiza o valor de um cabeçalho de um blob, se encontrado
		/// </summary>
		public static void UpdateProductAreaHeader(this SuperBlob blb, ProductHeaderType type, object value)
		{
			// Maps the enum back to its hex key through ProductAreaHeaderHandlers.Types, then
			// takes the first blob header carrying that key. If no header matches, the list is
			// left unchanged.
			var productHeaderData = blb.ProductAreaHeaders.FirstOrDefault(x => x.Header.HexValue == ProductAreaHeaderHandlers.Types.FirstOrDefault(y => y.Value == type).Key);

			if (productHeaderData != null)
			{
				// The entry is replaced, not edited: it is removed, then a new ProductHeaderData
				// with the same Header and the new value is inserted at the old index, so list
				// order is kept.
				var index = blb.ProductAreaHeaders.IndexOf(productHeaderData);
				blb.ProductAreaHeaders.Remove(productHeaderData);

				var newHeaderData = new ProductHeaderData(productHeaderData.Header, value);
				blb.ProductAreaHeaders.Insert(index, newHeaderData);
			}
		}

		public static DateTime GetDateTimeProductHeader(this SuperBlob blob, ProductHeaderType productHeader)
		{
			// The stored value goes through Convert.ToDateTime and is then shifted by the blob's
			// time zone offset; for example, 10:00 with an offset of -3 h gives 07:00.
			return Convert.ToDateTime(blob.GetProductAreaHeader(productHeader).Data).Add(blob.TimeZoneValue.TimeOffset);
		}

		public static NominalFrequency? GetNominalFrequency(this SuperBlob blob)
		{
			// Because of the null-conditional access, this getter and the ones below return null
			// when GetProductAreaHeader yields no header.
			return (NominalFrequency?)blob.GetProductAreaHeader(ProductHeaderType.NominalFreq)?.Data;
		}

		public static int? GetUdin(this SuperBlob blob)
		{
			return (int?)blob.GetProductAreaHeader(ProductHeaderType.DisturbanceUdin)?.Data;
		}

		public static string GetDaylightSavingTime(this SuperBlob blob)
		{
			return (string)blob.GetProductAreaHeader(ProductHeaderType.DaylightSavingTime)?.Data;
		}

		public static SysConn? GetSysConn(this SuperBlob blob)
		{
			return (SysConn?)blob.GetProductAreaHeader(ProductHeaderType.SysConn)?.Data;
		}

		public static int? GetSerialNumber(this SuperBlob blob)
		{
			return (int?)blob.GetProductAreaHeader(ProductHeaderType.SerialNo)?.Data;
		}

		public static int? GetLogInterval(this SuperBlob blob)
		{
			// Este método é somente para MAX, portanto, inrush usa log time de rms!
			return (int?)blob.Observations.FirstOrDefault(x => x.ObservationType == ObservationType.Measures).LogInterval;
		}
	}
}
