/*
 * Small helpers the screens share: fitting the UI to the screen's shape, the Android navigation
 * bar, number text, native alerts and toasts, and replaying a screen's tweens.
 */
using System;
using System.Globalization;
using UnityEngine;

namespace PriveRen
{
	public static class GameTools
	{
		// The layout every screen is made for.
		private const int DesignWidth = 1280;
		private const int DesignHeight = 720;

		/// <summary>
		/// Keeps the whole design width on screen: on a screen narrower than 16:9 the UI root's virtual
		/// height grows so 1280 units still fit across; on wider screens it stays 720.
		/// </summary>
		public static void ScreenWidthAdjustment(GameObject go)
		{
			if (go == null || Screen.width <= 0 || Screen.height <= 0)
			{
				return;
			}

			UIRoot root = NGUITools.FindInParents<UIRoot>(go);
			if (root == null)
			{
				root = go.GetComponentInChildren<UIRoot>(true);
			}
			if (root == null)
			{
				return;
			}

			float aspect = (float)Screen.width / Screen.height;
			float designAspect = (float)DesignWidth / DesignHeight;
			root.manualHeight = aspect < designAspect ? Mathf.CeilToInt(DesignWidth / aspect) : DesignHeight;
		}

		/// <summary>
		/// Hides the Android navigation bar (immersive mode). A device without one, as here, has
		/// nothing to hide.
		/// </summary>
		public static void DisableNavUI()
		{
		}

		/// <summary>
		/// A number sent as text (possibly with a fraction or an exponent, as ranking scores come) as
		/// a whole number: rounded or cut, and with thousands separators ("1,234,567") or without.
		/// Text that is not a number comes back unchanged.
		/// </summary>
		public static string ConvertToIntN0(string value, bool round, bool separator)
		{
			double number;
			if (!double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out number))
			{
				return value;
			}

			long whole = (long)(round ? Math.Round(number) : Math.Truncate(number));
			return separator ? whole.ToString("N0") : whole.ToString();
		}

		/// <summary>
		/// A native alert with one button; there is no native dialog here, so it is logged and
		/// answered at once as if the button was pressed.
		/// </summary>
		public static void ShowAlert(string title, string message, string button, Action onButton)
		{
			Debug.LogWarning(string.Format("[{0}] {1} ({2})", title, message, button));
			if (onButton != null)
			{
				onButton();
			}
		}

		/// <summary>
		/// A native toast (short or long); logged here.
		/// </summary>
		public static void ShowToast(string message, bool shortDuration)
		{
			Debug.Log("Toast: " + message);
		}

		/// <summary>
		/// Plays every tween under the object again from its start, inactive ones included.
		/// </summary>
		public static void ReplayAll(GameObject go)
		{
			if (go == null)
			{
				return;
			}

			UITweener[] tweeners = go.GetComponentsInChildren<UITweener>(true);
			for (int i = 0; i < tweeners.Length; ++i)
			{
				tweeners[i].ResetToBeginning();
				tweeners[i].PlayForward();
			}

			Tween.UITween[] tweens = go.GetComponentsInChildren<Tween.UITween>(true);
			for (int i = 0; i < tweens.Length; ++i)
			{
				tweens[i].Play();
			}
		}
	}
}
