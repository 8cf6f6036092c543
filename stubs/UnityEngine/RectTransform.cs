// Stand-in for UnityEngine.RectTransform (engine not available here): a Transform that keeps its rect size.
namespace UnityEngine
{
	public sealed class RectTransform : Transform
	{
		public enum Axis
		{
			Horizontal = 0,
			Vertical = 1
		}

		public Vector2 sizeDelta { get; set; }

		public void SetSizeWithCurrentAnchors(Axis axis, float size)
		{
			Vector2 s = sizeDelta;
			if (axis == Axis.Horizontal)
			{
				s.x = size;
			}
			else
			{
				s.y = size;
			}
			sizeDelta = s;
		}
	}
}
