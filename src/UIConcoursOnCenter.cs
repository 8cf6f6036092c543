using UnityEngine;

public class UIConcoursOnCenter : UICenterOnChild
{
	private UIScrollView m_scrollView;

	public void SetCenter(Transform target)
	{
		if (m_scrollView == null)
		{
			m_scrollView = NGUITools.FindInParents<UIScrollView>(base.gameObject);
		}
		GameObject gameObject = null;
		UIPanel panel = m_scrollView.panel;
		Vector3[] worldCorners = panel.worldCorners;
		Vector3 vector = (worldCorners[2] + worldCorners[0]) * 0.5f;
		if (target != null)
		{
			Transform cachedTransform = panel.cachedTransform;
			gameObject = target.gameObject;
			Vector3 vector2 = cachedTransform.InverseTransformPoint(target.position);
			Vector3 vector3 = cachedTransform.InverseTransformPoint(vector);
			Vector3 vector4 = vector2 - vector3;
			if (!m_scrollView.canMoveHorizontally)
			{
				vector4.x = 0f;
			}
			if (!m_scrollView.canMoveVertically)
			{
				vector4.y = 0f;
			}
			vector4.z = 0f;
			cachedTransform.localPosition -= vector4;
			Vector4 clipOffset = panel.clipOffset;
			clipOffset.x += vector4.x;
			clipOffset.y += vector4.y;
			panel.clipOffset = clipOffset;
		}
		if (onCenter != null)
		{
			onCenter(gameObject);
		}
	}
}
