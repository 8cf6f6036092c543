// Stand-in for UnityEngine.Texture (engine not available here): an image's size, no pixels drawn.
namespace UnityEngine
{
	public class Texture : Object
	{
		public virtual int width { get; set; }
		public virtual int height { get; set; }
	}
}
