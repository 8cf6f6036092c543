// Stand-in for UnityEngine.Application (engine not available here): an Android player whose folders the host chooses.
using System;
using System.IO;

namespace UnityEngine
{
	public static class Application
	{
		private static string s_persistentDataPath;
		private static string s_assetsPath;

		public static RuntimePlatform platform
		{
			get { return RuntimePlatform.Android; }
		}

		public static bool isPlaying
		{
			get { return true; }
		}

		public static string version { get; set; } = "1.0.0";
		public static SystemLanguage systemLanguage { get; set; } = SystemLanguage.English;
		public static int targetFrameRate { get; set; } = -1;

		// The last address given to OpenURL (nothing is opened here).
		public static string lastOpenedURL { get; private set; }

		// Set by Quit; the host watches it to end the program (EngineLoop.Reset, a new start, clears it).
		public static bool quitRequested { get; internal set; }

		public static event Action quitting;

		// The folder the game keeps its files in; the host chooses it (see Configure).
		public static string persistentDataPath
		{
			get
			{
				if (s_persistentDataPath == null)
				{
					Configure(null, null);
				}
				return s_persistentDataPath;
			}
		}

		// The repository's assets/ folder: Resources/ and StreamingAssets/ live under it.
		public static string dataPath
		{
			get
			{
				if (s_assetsPath == null)
				{
					Configure(null, null);
				}
				return s_assetsPath;
			}
		}

		public static string streamingAssetsPath
		{
			get { return Path.Combine(dataPath, "StreamingAssets"); }
		}

		public static string temporaryCachePath
		{
			get { return Path.Combine(persistentDataPath, "TempCache"); }
		}

		// Chooses the data folders. Null takes the default: a folder in the system's temp folder for persistent
		// data, and the nearest assets/ folder above the working directory (or beside the program) for assets.
		public static void Configure(string persistentDataPath, string assetsPath)
		{
			if (string.IsNullOrEmpty(persistentDataPath))
			{
				persistentDataPath = s_persistentDataPath ?? Path.Combine(Path.GetTempPath(), "unity-standin", "persistent");
			}
			if (string.IsNullOrEmpty(assetsPath))
			{
				assetsPath = s_assetsPath ?? FindAssetsFolder();
			}
			s_persistentDataPath = Path.GetFullPath(persistentDataPath);
			s_assetsPath = Path.GetFullPath(assetsPath);
			Directory.CreateDirectory(s_persistentDataPath);
			PlayerPrefs.Reload();
			Resources.Reset();
		}

		public static void OpenURL(string url)
		{
			lastOpenedURL = url;
			Debug.Log("Application.OpenURL: " + url);
		}

		public static void Quit()
		{
			if (quitRequested)
			{
				return;
			}
			quitRequested = true;
			Debug.Log("Application.Quit");
			PlayerPrefs.Save();
			if (quitting != null)
			{
				quitting();
			}
		}

		private static string FindAssetsFolder()
		{
			foreach (string start in new string[] { Directory.GetCurrentDirectory(), AppContext.BaseDirectory })
			{
				for (DirectoryInfo dir = new DirectoryInfo(start); dir != null; dir = dir.Parent)
				{
					string candidate = Path.Combine(dir.FullName, "assets");
					if (Directory.Exists(candidate))
					{
						return candidate;
					}
				}
			}
			return Path.Combine(Directory.GetCurrentDirectory(), "assets");
		}
	}
}
