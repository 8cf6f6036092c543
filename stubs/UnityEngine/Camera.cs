// Stand-in for UnityEngine.Camera (engine not available here): keeps its settings; screen and world points map one to one.
namespace UnityEngine
{
	public class Camera : Behaviour
	{
		public static Camera main
		{
			get { return FindObjectOfType<Camera>(); }
		}

		public CameraClearFlags clearFlags { get; set; } = CameraClearFlags.Skybox;
		public Color backgroundColor { get; set; } = new Color(0.192f, 0.302f, 0.475f, 0f);
		public int cullingMask { get; set; } = -1;
		public int eventMask { get; set; } = -1;
		public float depth { get; set; }
		public bool orthographic { get; set; }
		public float orthographicSize { get; set; } = 5f;
		public float nearClipPlane { get; set; } = 0.3f;
		public float farClipPlane { get; set; } = 1000f;

		public Vector3 ScreenToWorldPoint(Vector3 position)
		{
			return position;
		}

		public Vector3 WorldToScreenPoint(Vector3 position)
		{
			return position;
		}

		// A ray from the screen point straight into the scene (+z).
		public Ray ScreenPointToRay(Vector3 position)
		{
			return new Ray(new Vector3(position.x, position.y, transform != null ? transform.position.z : 0f), Vector3.forward);
		}
	}
}
