// Stand-in for NGUI's UIRoot (NGUI not available here): the UI's virtual screen height and the pixel scale it gives.
using UnityEngine;

public class UIRoot : MonoBehaviour
{
	public int manualHeight = 720;

	public int activeHeight
	{
		get { return manualHeight; }
	}

	/// <summary>
	/// UI units per screen pixel for a screen that many pixels high.
	/// </summary>
	public float GetPixelSizeAdjustment(int height)
	{
		return height > 0 ? (float)activeHeight / height : 1f;
	}
}
