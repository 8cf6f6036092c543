// Stand-in for NGUI's UICenterOnChild (NGUI not available here): springs the parent scroll view so that a child of this object sits at the panel's center.
using UnityEngine;

public class UICenterOnChild : MonoBehaviour
{
	public delegate void OnCenterCallback(GameObject centeredObject);

	public SpringPanel.OnFinished onFinished;
	public OnCenterCallback onCenter;

	private UIScrollView m_scrollView;
	private GameObject m_centeredObject;

	public GameObject centeredObject
	{
		get { return m_centeredObject; }
	}

	private void OnEnable()
	{
		if (FindScrollView())
		{
			m_scrollView.centerOnChild = this;
		}
	}

	private void Start()
	{
		Recenter();
	}

	private bool FindScrollView()
	{
		if (m_scrollView == null)
		{
			m_scrollView = NGUITools.FindInParents<UIScrollView>(gameObject);
			if (m_scrollView != null)
			{
				m_scrollView.centerOnChild = this;	// as NGUI's Recenter does when it first finds the scroll view
			}
		}
		return m_scrollView != null && m_scrollView.panel != null;
	}

	private Vector3 PanelCenter()
	{
		Vector3[] corners = m_scrollView.panel.worldCorners;
		return (corners[2] + corners[0]) * 0.5f;
	}

	/// <summary>
	/// Centers on the active child nearest to the panel's center.
	/// </summary>
	public void Recenter()
	{
		if (!FindScrollView())
		{
			return;
		}
		Vector3 center = PanelCenter();
		Transform closest = null;
		float best = float.MaxValue;
		Transform t = transform;
		for (int i = 0; i < t.childCount; ++i)
		{
			Transform child = t.GetChild(i);
			if (!child.gameObject.activeInHierarchy)
			{
				continue;
			}
			float dist = (child.position - center).sqrMagnitude;
			if (dist < best)
			{
				best = dist;
				closest = child;
			}
		}
		CenterOn(closest, center);
	}

	public void CenterOn(Transform target)
	{
		if (FindScrollView())
		{
			CenterOn(target, PanelCenter());
		}
	}

	/// <summary>
	/// Springs the panel (only along the axes the scroll view moves) to bring the target to the center, then runs
	/// onCenter with the target's object (null for no target).
	/// </summary>
	protected void CenterOn(Transform target, Vector3 panelCenter)
	{
		if (target != null && m_scrollView != null && m_scrollView.panel != null)
		{
			Transform panelTrans = m_scrollView.panel.cachedTransform;
			m_centeredObject = target.gameObject;
			Vector3 offset = panelTrans.InverseTransformPoint(target.position) - panelTrans.InverseTransformPoint(panelCenter);
			if (!m_scrollView.canMoveHorizontally)
			{
				offset.x = 0f;
			}
			if (!m_scrollView.canMoveVertically)
			{
				offset.y = 0f;
			}
			offset.z = 0f;
			SpringPanel.Begin(m_scrollView.panel.gameObject, panelTrans.localPosition - offset, 8f).onFinished = onFinished;
		}
		else
		{
			m_centeredObject = null;
		}
		if (onCenter != null)
		{
			onCenter(m_centeredObject);
		}
	}
}
