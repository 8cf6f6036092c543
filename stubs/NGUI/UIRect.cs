// Stand-in for NGUI's UIRect (NGUI not available here): the base of widgets and panels, with alpha, corners and anchor settings.
using UnityEngine;

public abstract class UIRect : MonoBehaviour
{
	/// <summary>
	/// One side's anchor: a point at `relative` (0 = left/bottom, 1 = right/top) of the target plus `absolute` pixels.
	/// Kept as set; nothing is laid out from it, since nothing is drawn.
	/// </summary>
	[System.Serializable]
	public class AnchorPoint
	{
		public Transform target;
		public float relative = 0f;
		public int absolute = 0;

		public AnchorPoint()
		{
		}

		public AnchorPoint(float relative)
		{
			this.relative = relative;
		}
	}

	public AnchorPoint leftAnchor = new AnchorPoint();
	public AnchorPoint rightAnchor = new AnchorPoint(1f);
	public AnchorPoint bottomAnchor = new AnchorPoint();
	public AnchorPoint topAnchor = new AnchorPoint(1f);

	public abstract float alpha { get; set; }

	/// <summary>
	/// Bottom-left, top-left, top-right, bottom-right, in world space.
	/// </summary>
	public abstract Vector3[] worldCorners { get; }

	public Transform cachedTransform
	{
		get { return transform; }
	}

	public void SetAnchor(GameObject go, int left, int bottom, int right, int top)
	{
		Transform target = go != null ? go.transform : null;
		leftAnchor.target = target;
		leftAnchor.relative = 0f;
		leftAnchor.absolute = left;
		bottomAnchor.target = target;
		bottomAnchor.relative = 0f;
		bottomAnchor.absolute = bottom;
		rightAnchor.target = target;
		rightAnchor.relative = 1f;
		rightAnchor.absolute = right;
		topAnchor.target = target;
		topAnchor.relative = 1f;
		topAnchor.absolute = top;
	}

	public void ResetAnchors()
	{
	}

	public void UpdateAnchors()
	{
	}
}
