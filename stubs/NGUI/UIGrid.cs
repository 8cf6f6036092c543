// Stand-in for NGUI's UIGrid (NGUI not available here): lays its active children out in fixed-size cells, in rows or columns.
using System;
using System.Collections.Generic;
using UnityEngine;

public class UIGrid : MonoBehaviour
{
	public delegate void OnReposition();

	public enum Arrangement
	{
		Horizontal,
		Vertical,
	}

	public Arrangement arrangement = Arrangement.Horizontal;
	/// <summary>
	/// Cells per row (Horizontal) or per column (Vertical); 0 for no limit.
	/// </summary>
	public int maxPerLine = 0;
	public float cellWidth = 200f;
	public float cellHeight = 200f;
	public OnReposition onReposition;
	/// <summary>
	/// When set, the children are laid out in this order (ties keep their sibling order).
	/// </summary>
	public Comparison<Transform> onCustomSort;

	/// <summary>
	/// Set it to have the grid repositioned at the end of this frame.
	/// </summary>
	public bool repositionNow = false;

	private void Start()
	{
		Reposition();
	}

	private void LateUpdate()
	{
		if (repositionNow)
		{
			Reposition();
		}
	}

	/// <summary>
	/// The active children in layout order.
	/// </summary>
	public List<Transform> GetChildList()
	{
		Transform t = transform;
		var list = new List<Transform>();
		for (int i = 0; i < t.childCount; ++i)
		{
			Transform child = t.GetChild(i);
			if (child.gameObject.activeSelf)
			{
				list.Add(child);
			}
		}
		if (onCustomSort != null)
		{
			var sorted = new List<Transform>(list);
			sorted.Sort((a, b) =>
			{
				int c = onCustomSort(a, b);
				return c != 0 ? c : list.IndexOf(a).CompareTo(list.IndexOf(b));
			});
			return sorted;
		}
		return list;
	}

	/// <summary>
	/// Places the children from (0, 0) rightward and downward: cell (x, y) is at (x × cellWidth, -y × cellHeight),
	/// filling rows first for Horizontal and columns first for Vertical, maxPerLine to a line. Then runs onReposition.
	/// </summary>
	public void Reposition()
	{
		repositionNow = false;
		List<Transform> list = GetChildList();
		for (int i = 0; i < list.Count; ++i)
		{
			int along = maxPerLine > 0 ? i % maxPerLine : i;
			int across = maxPerLine > 0 ? i / maxPerLine : 0;
			Transform t = list[i];
			Vector3 pos = t.localPosition;
			pos.x = cellWidth * (arrangement == Arrangement.Horizontal ? along : across);
			pos.y = -cellHeight * (arrangement == Arrangement.Horizontal ? across : along);
			t.localPosition = pos;
		}
		if (onReposition != null)
		{
			onReposition();
		}
	}
}
