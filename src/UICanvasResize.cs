/*
 * Sizes this RectTransform to the parent UIRoot's active height, with the width scaled to the
 * screen aspect; for example, height 720 on a 1920x1080 screen gives width 1280.
 */
using UnityEngine;

[RequireComponent (typeof(RectTransform))]
public class UICanvasResize : MonoBehaviour
{
	// Use this for initialization
	void Awake()
	{
		UIRoot root = NGUITools.FindInParents<UIRoot>(this.gameObject);
		RectTransform rt = GetComponent<RectTransform>();
		float height = root.activeHeight;
		rt.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, height);
		rt.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, (float)Screen.width * height / Screen.height);
	}
}
