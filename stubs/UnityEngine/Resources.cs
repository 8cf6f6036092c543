// Stand-in for UnityEngine.Resources (engine not available here): loads from Application.dataPath/Resources,
// by path without extension (as Unity does), one object per file.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
	public static class Resources
	{
		private static readonly object s_lock = new object();
		private static readonly Dictionary<string, Object> s_loaded = new Dictionary<string, Object>(StringComparer.OrdinalIgnoreCase);

		public static Object Load(string path)
		{
			return Load(path, typeof(Object));
		}

		public static T Load<T>(string path) where T : Object
		{
			return Load(path, typeof(T)) as T;
		}

		public static Object Load(string path, Type systemTypeInstance)
		{
			if (string.IsNullOrEmpty(path))
			{
				return null;
			}
			string root = Path.Combine(Application.dataPath, "Resources");
			string wanted = path.Replace('\\', '/').Trim('/');
			string folder = Path.GetDirectoryName(Path.Combine(root, wanted));
			if (!Directory.Exists(folder))
			{
				return null;
			}
			string wantedName = Path.GetFileName(wanted);
			foreach (string file in Directory.GetFiles(folder))
			{
				if (!string.Equals(Path.GetFileNameWithoutExtension(file), wantedName, StringComparison.OrdinalIgnoreCase)
					|| !systemTypeInstance.IsAssignableFrom(AssetFile.TypeOf(file)))
				{
					continue;
				}
				lock (s_lock)
				{
					Object asset;
					if (!s_loaded.TryGetValue(file, out asset))
					{
						asset = AssetFile.Create(file, File.ReadAllBytes(file));
						s_loaded[file] = asset;
					}
					return asset;
				}
			}
			return null;
		}

		public static AsyncOperation UnloadUnusedAssets()
		{
			// The operation is already done when returned and no asset is freed, unlike Unity,
			// which unloads unreferenced assets over later frames.
			AsyncOperation operation = new AsyncOperation();
			operation.Complete();
			return operation;
		}

		// Forgets the loaded objects (Application.Configure calls it when the folders change).
		internal static void Reset()
		{
			lock (s_lock)
			{
				s_loaded.Clear();
			}
		}
	}
}
