/*
 * Checks a semicolon-separated address list. When there are at least two items and the last two
 * are "1" then "0", it passes at once; otherwise those last two items are dropped and every
 * remaining one must satisfy PnPAL.IPAddress.IsValidAddress. Example: with exactly two other
 * items, nothing is left to check and All passes. Empty strings, null values and non-strings fail.
 */
using DorroVik.tools.param;
using PnPAL;
using System;
using System.Linq;
using System.Net;
using System.Xml.Serialization;

namespace DorroVik.Param.Regras
{
	public class ValidateIPAddressesRule : ParamRule
	{
		public override bool? Validate(object comparer)
		{
			if (comparer is String)
			{
				String ipResult = (comparer as string);
				if (!String.IsNullOrEmpty(ipResult))
				{
					var ips = ipResult.Split(';');
					if (ips.Length >= 2)
					{
						if (ips[ips.Length - 1] == "0" && ips[ips.Length - 2] == "1")
							return true;
						else
							ips = ips.Take(ips.Length - 2).ToArray();
					}
					return ips.All(x => PnPAL.IPAddress.IsValidAddress(x));
				}
				else
					return false;
			}
			return false;
		}
	}
}
