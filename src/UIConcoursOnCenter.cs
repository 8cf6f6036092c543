/*
 * Snaps the enclosing scroll view so that a given transform sits at the panel's center, with no
 * animation, and then reports the centered object.
 */
using UnityEngine;

public class UIConcoursOnCenter : UICenterOnChild
{
	private UIScrollView m_scrollView;

	/// <summary>
	/// Target and panel center are compared in panel space, and the difference is zeroed on locked
	/// axes and on z. The panel moves back by that difference while its clip offset moves forward
	/// by it, which keeps the clip region in place. onCenter receives the target, or null.
	/// </summary>
	public void SetCenter(Transform target)
	{
		if (m_scrollView == null)
		{
			m_scrollView = NGUITools.FindInParents<UIScrollView>(base.gameObject);
		}
		GameObject centered = null;
		UIPanel panel = m_scrollView.panel;
		Vector3[] worldCorners = panel.worldCorners;
		Vector3 panelCenter = (worldCorners[2] + worldCorners[0]) * 0.5f;
		if (target != null)
		{
			Transform cachedTransform = panel.cachedTransform;
			centered = target.gameObject;
			Vector3 targetPos = cachedTransform.InverseTransformPoint(target.position);
			Vector3 centerPos = cachedTransform.InverseTransformPoint(panelCenter);
			Vector3 offset = targetPos - centerPos;
			if (!m_scrollView.canMoveHorizontally)
			{
				offset.x = 0f;
			}
			if (!m_scrollView.canMoveVertically)
			{
				offset.y = 0f;
			}
			offset.z = 0f;
			cachedTransform.localPosition -= offset;
			Vector4 clipOffset = panel.clipOffset;
			clipOffset.x += offset.x;
			clipOffset.y += offset.y;
			panel.clipOffset = clipOffset;
		}
		if (onCenter != null)
		{
			onCenter(centered);
		}
	}
}
