/*
 * Finds the player's country for a new account: the two-letter ISO code of the device's region,
 * or "UN" (unknown, which the account screen asks the player to choose) when the device has none.
 */
using System;
using System.Collections;
using System.Globalization;

namespace PriveRen
{
	public class Geography
	{
		public const string Unknown = "UN";

		/// <summary>
		/// Answers on the next frame, as a coroutine, so callers treat it like a web look-up.
		/// </summary>
		public static IEnumerator GetCountry(Action<string> onCountryCode)
		{
			yield return null;

			string code = Unknown;
			try
			{
				string region = RegionInfo.CurrentRegion.TwoLetterISORegionName;
				if (!string.IsNullOrEmpty(region) && region.Length == 2 && region != "IV")
				{
					code = region.ToUpperInvariant();
				}
			}
			catch (ArgumentException)
			{
			}

			if (onCountryCode != null)
			{
				onCountryCode(code);
			}
		}
	}
}
