// Stand-in for UnityEngine.Collider (engine not available here): a box of the transform's world scale at its position.
namespace UnityEngine
{
	public class Collider : Component
	{
		private bool m_enabled = true;

		public bool enabled
		{
			get { return m_enabled; }
			set { m_enabled = value; }
		}

		public bool isTrigger { get; set; }

		public Bounds bounds
		{
			get
			{
				Transform t = transform;
				return t != null ? new Bounds(t.position, t.lossyScale) : new Bounds(Vector3.zero, Vector3.zero);
			}
		}

		public bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance)
		{
			hitInfo = new RaycastHit();
			float distance;
			if (!m_enabled || !bounds.IntersectRay(ray, out distance) || distance > maxDistance)
			{
				return false;
			}
			hitInfo.point = ray.GetPoint(distance);
			hitInfo.distance = distance;
			hitInfo.normal = -ray.direction;
			hitInfo.collider = this;
			return true;
		}
	}
}
