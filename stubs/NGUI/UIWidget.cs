// Stand-in for NGUI's UIWidget (NGUI not available here): a rectangle around its position with color, alpha, size and depth; nothing is drawn.
using UnityEngine;

public class UIWidget : UIRect
{
	[SerializeField] protected Color mColor = Color.white;
	[SerializeField] protected int mWidth = 100;
	[SerializeField] protected int mHeight = 100;
	[SerializeField] protected int mDepth = 0;

	public Color color
	{
		get { return mColor; }
		set { mColor = value; }
	}

	public override float alpha
	{
		get { return mColor.a; }
		set
		{
			Color c = mColor;
			c.a = value;
			color = c;
		}
	}

	public int depth
	{
		get { return mDepth; }
		set { mDepth = value; }
	}

	public int width
	{
		get { return mWidth; }
		set { SetDimensions(value, mHeight); }
	}

	public int height
	{
		get { return mHeight; }
		set { SetDimensions(mWidth, value); }
	}

	/// <summary>
	/// Bottom-left, top-left, top-right, bottom-right, in the widget's own space, around its position (the pivot is
	/// always the center here).
	/// </summary>
	private Vector3[] localCorners
	{
		get
		{
			float x0 = -0.5f * mWidth;
			float y0 = -0.5f * mHeight;
			float x1 = x0 + mWidth;
			float y1 = y0 + mHeight;
			return new Vector3[] { new Vector3(x0, y0, 0f), new Vector3(x0, y1, 0f), new Vector3(x1, y1, 0f), new Vector3(x1, y0, 0f) };
		}
	}

	public override Vector3[] worldCorners
	{
		get
		{
			Vector3[] corners = localCorners;
			Transform t = transform;
			for (int i = 0; i < 4; ++i)
			{
				corners[i] = t.TransformPoint(corners[i]);
			}
			return corners;
		}
	}

	/// <summary>
	/// Sizes below 2 become 2, as NGUI keeps them.
	/// </summary>
	public void SetDimensions(int w, int h)
	{
		mWidth = Mathf.Max(w, 2);
		mHeight = Mathf.Max(h, 2);
	}

	/// <summary>
	/// Places and sizes the widget so that its bottom-left corner is at (x, y) in the parent's space.
	/// </summary>
	public void SetRect(float x, float y, float w, float h)
	{
		Vector3 pos = transform.localPosition;
		pos.x = Mathf.Round(x + 0.5f * w);
		pos.y = Mathf.Round(y + 0.5f * h);
		transform.localPosition = pos;
		SetDimensions(Mathf.RoundToInt(w), Mathf.RoundToInt(h));
	}

	public virtual void MakePixelPerfect()
	{
		Vector3 pos = transform.localPosition;
		pos.x = Mathf.Round(pos.x);
		pos.y = Mathf.Round(pos.y);
		transform.localPosition = pos;
	}
}
