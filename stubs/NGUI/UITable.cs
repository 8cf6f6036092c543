// Stand-in for NGUI's UITable (NGUI not available here): lays its active children out in columns sized by their widgets' bounds.
using System.Collections.Generic;
using UnityEngine;

public class UITable : MonoBehaviour
{
	public delegate void OnReposition();

	/// <summary>
	/// Children per row; 0 puts them all in one column.
	/// </summary>
	public int columns = 0;
	public Vector2 padding = Vector2.zero;
	public OnReposition onReposition;

	/// <summary>
	/// Set it to have the table repositioned at the end of this frame.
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
	/// The active children, in sibling order.
	/// </summary>
	private List<Transform> GetChildList()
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
		return list;
	}

	/// <summary>
	/// Places the children left to right, `columns` to a row, rows going down from (0, 0): each column is as wide and
	/// each row as high as its largest child's widget bounds, with `padding` around every child, whose bounds' top-left
	/// goes to its cell's top-left inside the padding. Then runs onReposition.
	/// </summary>
	public void Reposition()
	{
		repositionNow = false;
		List<Transform> list = GetChildList();
		int count = list.Count;
		int cols = columns > 0 ? columns : 1;
		var bounds = new Bounds[count];
		var colWidth = new float[cols];
		var rowHeight = new float[(count + cols - 1) / cols];
		for (int i = 0; i < count; ++i)
		{
			bounds[i] = NGUIMath.CalculateRelativeWidgetBounds(list[i]);
			Vector3 scale = list[i].localScale;
			bounds[i].min = Vector3.Scale(bounds[i].min, scale);
			bounds[i].max = Vector3.Scale(bounds[i].max, scale);
			colWidth[i % cols] = Mathf.Max(colWidth[i % cols], bounds[i].size.x);
			rowHeight[i / cols] = Mathf.Max(rowHeight[i / cols], bounds[i].size.y);
		}
		float y = 0f;
		for (int row = 0; row < rowHeight.Length; ++row)
		{
			float x = 0f;
			for (int col = 0; col < cols && row * cols + col < count; ++col)
			{
				int i = row * cols + col;
				Transform t = list[i];
				Vector3 pos = t.localPosition;
				pos.x = x + padding.x - bounds[i].min.x;
				pos.y = -(y + padding.y) - bounds[i].max.y;
				t.localPosition = pos;
				x += colWidth[col] + padding.x * 2f;
			}
			y += rowHeight[row] + padding.y * 2f;
		}
		if (onReposition != null)
		{
			onReposition();
		}
	}
}
