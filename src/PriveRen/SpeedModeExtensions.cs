/*
 * Converts SpeedMode values to a float, using a table built on first use, and to display text.
 */
using System;
using UnityEngine;

namespace PriveRen
{
	/// <summary>
	/// Speed mode extensions.
	/// </summary>
	public static class SpeedModeExtensions
	{
		private const float MaxLimit = 2.0f;
		private const float MinLimit = 0.2f;

		/// <summary>
		/// To the float.
		/// </summary>
		/// <returns>The float.</returns>
		/// <param name="speed">Speed.</param>
		public static float ToFloat(this SpeedMode speed) {
			// Built on first use. sum is log10(61) + 0.75, about 2.535. Each step from SPEED_05 to
			// SPEED_85 subtracts log10 of 1, 11, 21 and so on, and the result is clamped to
			// 0.2..2.0. So SPEED_05 gives 2.0 and SPEED_10 about 1.494; when the values run
			// consecutively, SPEED_85 is reached at 161 and gives about 0.328. The value falls as
			// speed rises.
			if (speedValue == null) {
				int length = Enum.GetNames(typeof(SpeedMode)).Length;
				speedValue = new float[length+1];
				float num = 1;
				float stride = 10;
				float sum = Mathf.Log10(num + stride * 6) + 0.75f;
				for (SpeedMode i=SpeedMode.SPEED_05; i<=SpeedMode.SPEED_85; i++) {
					float showTime = sum - Mathf.Log10(num);
					speedValue[(int)i] = Mathf.Clamp(showTime, MinLimit, MaxLimit);
					num += stride;
				}
				// Every slot at or below SPEED_05 gets the 2.0 maximum.
				for (int i=0; i<=(int)SpeedMode.SPEED_05; i++) {
					speedValue[i] = MaxLimit;
				}
			}
			return speedValue[(int)speed];
		}

		/// <summary>
		/// To the text.
		/// </summary>
		/// <returns>The text.</returns>
		/// <param name="speed">Speed.</param>
		public static string ToText(this SpeedMode speed) {
			switch (speed) {
			case SpeedMode.SPEED_05:
				return "0.5";

			case SpeedMode.SPEED_10:
				return "1.0";

			case SpeedMode.SPEED_15:
				return "1.5";

			case SpeedMode.SPEED_20:
				return "2.0";

			case SpeedMode.SPEED_25:
				return "2.5";

			case SpeedMode.SPEED_30:
				return "3.0";

			case SpeedMode.SPEED_35:
				return "3.5";

			case SpeedMode.SPEED_40:
				return "4.0";

			case SpeedMode.SPEED_45:
				return "4.5";

			case SpeedMode.SPEED_50:
				return "5.0";

			case SpeedMode.SPEED_55:
				return "5.5";

			case SpeedMode.SPEED_60:
				return "6.0";

			case SpeedMode.SPEED_65:
				return "6.5";

			case SpeedMode.SPEED_70:
				return "7.0";

			case SpeedMode.SPEED_75:
				return "7.5";

			case SpeedMode.SPEED_80:
				return "8.0";

			case SpeedMode.SPEED_85:
				return "8.5";
			}
			// Any value without a label gives an empty string.
			return string.Empty;
		}

		private static float[] speedValue = null;
	}
}
