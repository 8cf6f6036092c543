// Stand-in for UnityEngine.RenderSettings (engine not available here): a scene's default skybox material, kept, not drawn.
namespace UnityEngine
{
	public static class RenderSettings
	{
		private static Material s_skybox = new Material { name = "Default-Skybox" };

		public static Material skybox
		{
			get { return s_skybox; }
			set { s_skybox = value; }
		}
	}
}
