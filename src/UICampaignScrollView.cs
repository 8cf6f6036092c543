/*
 * Extends UIScrollView to report which grid item sits at the clip center. InitView records the
 * clip center and the cell size, and each scrollbar update checks item positions, calling the
 * callback when the centered item changes.
 */
using UnityEngine;
using System.Collections.Generic;

public class UICampaignScrollView : UIScrollView {

	public UIGrid itemGrid;
	public delegate void OnCenterCallback(GameObject centeredObject);
	OnCenterCallback onCenter;


	Vector4 m_clipCenter;
	List<Transform> m_itemList;
	Transform m_center;

	public void InitView(OnCenterCallback callback)
	{
		Vector3 origin = mTrans.TransformPoint(panel.finalClipRegion.x, panel.finalClipRegion.y, 0);
		Vector3 centerOrigin = mTrans.TransformPoint(Vector3.zero);
		Vector3 center = mTrans.TransformPoint(itemGrid.cellWidth, itemGrid.cellHeight, 0);

		// x and y hold the clip center in world space, and z the cell width, so an item counts as
		// centered when it lies within half a cell of x.
		m_clipCenter = new Vector4(origin.x, origin.y, Mathf.Abs(center.x - centerOrigin.x), Mathf.Abs(center.y - centerOrigin.y));

		m_itemList = itemGrid.GetChildList();

		onCenter = callback;
		m_center = null;
	}

	public override void UpdateScrollbars(bool recalculateBounds)
	{
		base.UpdateScrollbars(recalculateBounds);

		// Nothing is reported before InitView has run.
		if (m_itemList == null)
		{
			return;
		}

		// The current center is kept while it stays in range; otherwise the items are searched
		// again from the first.
		if (m_center != null)
		{
			if (Mathf.Abs(m_center.position.x - m_clipCenter.x) < m_clipCenter.z * 0.5f)
			{
				return;
			}
			else
                m_center = null;
		}

		for (int i = 0; i < m_itemList.Count; i++)
		{
			if (Mathf.Abs(m_itemList[i].position.x - m_clipCenter.x) < m_clipCenter.z * 0.5f)
			{
				if (m_center != m_itemList[i])
				{
					m_center = m_itemList[i];
					onCenter(m_itemList[i].gameObject);
				}
				break;
			}
		}

	}
}
