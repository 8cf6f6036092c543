// Stand-in for UnityEngine.PlayerPrefs (engine not available here): keys kept in PlayerPrefs.json under persistentDataPath,
// read on first use and written on every change.
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;

namespace UnityEngine
{
	public static class PlayerPrefs
	{
		private static readonly object s_lock = new object();
		private static Store s_store;

		private class Store
		{
			public Dictionary<string, int> ints = new Dictionary<string, int>();
			public Dictionary<string, float> floats = new Dictionary<string, float>();
			public Dictionary<string, string> strings = new Dictionary<string, string>();
		}

		private static string FilePath
		{
			get { return Path.Combine(Application.persistentDataPath, "PlayerPrefs.json"); }
		}

		public static int GetInt(string key)
		{
			return GetInt(key, 0);
		}

		public static int GetInt(string key, int defaultValue)
		{
			lock (s_lock)
			{
				int value;
				return Load().ints.TryGetValue(key, out value) ? value : defaultValue;
			}
		}

		public static float GetFloat(string key)
		{
			return GetFloat(key, 0f);
		}

		public static float GetFloat(string key, float defaultValue)
		{
			lock (s_lock)
			{
				float value;
				return Load().floats.TryGetValue(key, out value) ? value : defaultValue;
			}
		}

		public static string GetString(string key)
		{
			return GetString(key, "");
		}

		public static string GetString(string key, string defaultValue)
		{
			lock (s_lock)
			{
				string value;
				return Load().strings.TryGetValue(key, out value) ? value : defaultValue;
			}
		}

		public static void SetInt(string key, int value)
		{
			lock (s_lock)
			{
				Remove(key);
				s_store.ints[key] = value;
				Write();
			}
		}

		public static void SetFloat(string key, float value)
		{
			lock (s_lock)
			{
				Remove(key);
				s_store.floats[key] = value;
				Write();
			}
		}

		public static void SetString(string key, string value)
		{
			lock (s_lock)
			{
				Remove(key);
				s_store.strings[key] = value ?? "";
				Write();
			}
		}

		public static bool HasKey(string key)
		{
			lock (s_lock)
			{
				Store store = Load();
				return store.ints.ContainsKey(key) || store.floats.ContainsKey(key) || store.strings.ContainsKey(key);
			}
		}

		public static void DeleteKey(string key)
		{
			lock (s_lock)
			{
				Remove(key);
				Write();
			}
		}

		public static void DeleteAll()
		{
			lock (s_lock)
			{
				s_store = new Store();
				Write();
			}
		}

		public static void Save()
		{
			lock (s_lock)
			{
				// Each Set and Delete has already written the file, so Save here only rewrites the
				// loaded values, and nothing at all if no key has been read or set yet; Unity
				// instead writes pending changes to disk at Save or when the application quits.
				if (s_store != null)
				{
					Write();
				}
			}
		}

		// Forgets what was read, so the next use reads the file under the (new) persistentDataPath.
		internal static void Reload()
		{
			lock (s_lock)
			{
				s_store = null;
			}
		}

		private static Store Load()
		{
			if (s_store == null)
			{
				string path = FilePath;
				s_store = File.Exists(path) ? JsonConvert.DeserializeObject<Store>(File.ReadAllText(path)) : null;
				if (s_store == null)
				{
					s_store = new Store();
				}
			}
			return s_store;
		}

		private static void Remove(string key)
		{
			Store store = Load();
			store.ints.Remove(key);
			store.floats.Remove(key);
			store.strings.Remove(key);
		}

		private static void Write()
		{
			string path = FilePath;
			Directory.CreateDirectory(Path.GetDirectoryName(path));
			string temp = path + ".tmp";
			File.WriteAllText(temp, JsonConvert.SerializeObject(s_store, Formatting.Indented));
			File.Move(temp, path, true);
		}
	}
}
