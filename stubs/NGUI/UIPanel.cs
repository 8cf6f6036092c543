// Stand-in for NGUI's UIPanel (NGUI not available here): alpha, depth, sorting and the clip region that scroll views move.
using UnityEngine;

public class UIPanel : UIRect
{
	[SerializeField] private float mAlpha = 1f;
	[SerializeField] private int mDepth = 0;
	[SerializeField] private UIDrawCall.Clipping mClipping = UIDrawCall.Clipping.None;
	[SerializeField] private Vector4 mClipRange = new Vector4(0f, 0f, 1280f, 720f);
	[SerializeField] private Vector2 mClipSoftness = new Vector2(4f, 4f);
	[SerializeField] private Vector2 mClipOffset = Vector2.zero;

	public int sortingOrder = 0;
	public string sortingLayerName;

	/// <summary>
	/// 0 to 1.
	/// </summary>
	public override float alpha
	{
		get { return mAlpha; }
		set { mAlpha = Mathf.Clamp01(value); }
	}

	public int depth
	{
		get { return mDepth; }
		set { mDepth = value; }
	}

	public UIDrawCall.Clipping clipping
	{
		get { return mClipping; }
		set { mClipping = value; }
	}

	public Vector2 clipSoftness
	{
		get { return mClipSoftness; }
		set { mClipSoftness = value; }
	}

	/// <summary>
	/// Moves the clip region inside the panel; scroll views move the panel one way and this the other.
	/// </summary>
	public Vector2 clipOffset
	{
		get { return mClipOffset; }
		set { mClipOffset = value; }
	}

	/// <summary>
	/// Center x, y and size z, w of the clip region in the panel's space, before the offset.
	/// </summary>
	public Vector4 baseClipRegion
	{
		get { return mClipRange; }
		set { mClipRange = value; }
	}

	/// <summary>
	/// The clip region with the offset applied.
	/// </summary>
	public Vector4 finalClipRegion
	{
		get { return new Vector4(mClipRange.x + mClipOffset.x, mClipRange.y + mClipOffset.y, mClipRange.z, mClipRange.w); }
	}

	public override Vector3[] worldCorners
	{
		get
		{
			Vector4 cr = finalClipRegion;
			float x0 = cr.x - cr.z * 0.5f;
			float y0 = cr.y - cr.w * 0.5f;
			float x1 = x0 + cr.z;
			float y1 = y0 + cr.w;
			Transform t = transform;
			return new Vector3[]
			{
				t.TransformPoint(x0, y0, 0f),
				t.TransformPoint(x0, y1, 0f),
				t.TransformPoint(x1, y1, 0f),
				t.TransformPoint(x1, y0, 0f),
			};
		}
	}

	/// <summary>
	/// The move that brings content spanning min..max (in the panel's space) into the clip region: content smaller
	/// than the region is kept inside it, larger content is kept covering it. Soft clipping narrows the region.
	/// </summary>
	public Vector3 CalculateConstrainOffset(Vector2 min, Vector2 max)
	{
		Vector4 cr = finalClipRegion;
		Vector2 areaMin = new Vector2(cr.x - cr.z * 0.5f, cr.y - cr.w * 0.5f);
		Vector2 areaMax = new Vector2(cr.x + cr.z * 0.5f, cr.y + cr.w * 0.5f);
		if (mClipping == UIDrawCall.Clipping.SoftClip)
		{
			areaMin += mClipSoftness;
			areaMax -= mClipSoftness;
		}
		return new Vector3(NGUIMath.ConstrainAxis(min.x, max.x, areaMin.x, areaMax.x), NGUIMath.ConstrainAxis(min.y, max.y, areaMin.y, areaMax.y), 0f);
	}
}
