// Stand-in for UnityEngine.TextMesh (engine not available here): keeps its text and color, draws nothing.
namespace UnityEngine
{
	public class TextMesh : Component
	{
		public string text { get; set; } = "";
		public Color color { get; set; } = Color.white;
		public int fontSize { get; set; }
		public float characterSize { get; set; } = 1f;
	}
}
