// Stand-in for UnityEngine.MeshRenderer (engine not available here): draws nothing.
namespace UnityEngine
{
	public class MeshRenderer : Renderer
	{
	}
}
