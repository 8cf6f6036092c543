// Stand-in for UnityEngine.LineRenderer (engine not available here): keeps its points, widths and colors, draws nothing.
namespace UnityEngine
{
	public class LineRenderer : Renderer
	{
		private Vector3[] m_positions = { Vector3.zero, new Vector3(0f, 0f, 1f) };	// Unity's new line: two points

		public bool useWorldSpace { get; set; } = true;
		public Color startColor { get; set; } = Color.white;
		public Color endColor { get; set; } = Color.white;
		public float startWidth { get; set; } = 1f;
		public float endWidth { get; set; } = 1f;

		public int positionCount
		{
			get { return m_positions.Length; }
			set { System.Array.Resize(ref m_positions, value < 0 ? 0 : value); }
		}

		public void SetVertexCount(int count)
		{
			positionCount = count;
		}

		public void SetPosition(int index, Vector3 position)
		{
			m_positions[index] = position;
		}

		public Vector3 GetPosition(int index)
		{
			return m_positions[index];
		}

		public void SetWidth(float start, float end)
		{
			startWidth = start;
			endWidth = end;
		}

		public void SetColors(Color start, Color end)
		{
			startColor = start;
			endColor = end;
		}
	}
}
