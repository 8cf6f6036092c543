// Stand-in for UnityEngine.SceneManagement.SceneManager (engine not available here): loads are queued and built at the
// start of the next frame by EngineLoop from the scenes the host registered.
namespace UnityEngine.SceneManagement
{
	public static class SceneManager
	{
		public static Scene GetActiveScene()
		{
			Scene scene = new Scene();
			scene.m_Name = EngineLoop.activeScene;
			scene.m_BuildIndex = EngineLoop.activeScene == null ? -1 : EngineLoop.SceneIndex(EngineLoop.activeScene);
			return scene;
		}

		public static void LoadScene(string sceneName)
		{
			EngineLoop.QueueSceneLoad(sceneName, LoadSceneMode.Single);
		}

		public static void LoadScene(string sceneName, LoadSceneMode mode)
		{
			EngineLoop.QueueSceneLoad(sceneName, mode);
		}

		public static void LoadScene(int sceneBuildIndex)
		{
			EngineLoop.QueueSceneLoad(EngineLoop.SceneName(sceneBuildIndex), LoadSceneMode.Single);
		}

		public static AsyncOperation LoadSceneAsync(string sceneName)
		{
			return EngineLoop.QueueSceneLoad(sceneName, LoadSceneMode.Single);
		}

		public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode)
		{
			return EngineLoop.QueueSceneLoad(sceneName, mode);
		}
	}
}
