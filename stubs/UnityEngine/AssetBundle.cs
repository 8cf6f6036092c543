// Stand-in for UnityEngine.AssetBundle (engine not available here): a zip of asset files. An asset is found by its
// file name without extension, case-insensitive (or by its full path in the zip), as Unity finds assets by name.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;

namespace UnityEngine
{
	public class AssetBundle : Object
	{
		private readonly List<Entry> m_entries = new List<Entry>();

		private class Entry
		{
			public string path;
			public byte[] data;
			public Object asset;
		}

		private AssetBundle()
		{
		}

		public static AssetBundle LoadFromFile(string path)
		{
			if (!File.Exists(path))
			{
				Debug.LogError("Unable to open archive file: " + path);
				return null;
			}
			AssetBundle bundle = LoadFromMemory(File.ReadAllBytes(path));
			if (bundle != null)
			{
				bundle.name = Path.GetFileName(path);
			}
			return bundle;
		}

		public static AssetBundle LoadFromMemory(byte[] binary)
		{
			if (binary == null)
			{
				return null;
			}
			try
			{
				AssetBundle bundle = new AssetBundle();
				bundle.name = "";
				using (ZipArchive zip = new ZipArchive(new MemoryStream(binary), ZipArchiveMode.Read))
				{
					foreach (ZipArchiveEntry zipEntry in zip.Entries)
					{
						if (zipEntry.FullName.EndsWith("/"))
						{
							continue;
						}
						MemoryStream data = new MemoryStream();
						using (Stream stream = zipEntry.Open())
						{
							stream.CopyTo(data);
						}
						bundle.m_entries.Add(new Entry { path = zipEntry.FullName, data = data.ToArray() });
					}
				}
				return bundle;
			}
			catch (InvalidDataException)
			{
				Debug.LogError("Failed to decompress data for the AssetBundle 'Memory'.");
				return null;
			}
		}

		public bool Contains(string name)
		{
			return Find(name, typeof(Object)) != null;
		}

		public string[] GetAllAssetNames()
		{
			string[] names = new string[m_entries.Count];
			for (int i = 0; i < names.Length; i++)
			{
				names[i] = m_entries[i].path.ToLowerInvariant();
			}
			return names;
		}

		public Object LoadAsset(string name)
		{
			return LoadAsset(name, typeof(Object));
		}

		public T LoadAsset<T>(string name) where T : Object
		{
			return LoadAsset(name, typeof(T)) as T;
		}

		public Object LoadAsset(string name, Type type)
		{
			Entry entry = Find(name, type);
			return entry != null ? Asset(entry) : null;
		}

		public Object[] LoadAllAssets()
		{
			return LoadAllAssets(typeof(Object));
		}

		public T[] LoadAllAssets<T>() where T : Object
		{
			List<T> assets = new List<T>();
			foreach (Object asset in LoadAllAssets(typeof(T)))
			{
				assets.Add((T)asset);
			}
			return assets.ToArray();
		}

		public Object[] LoadAllAssets(Type type)
		{
			List<Object> assets = new List<Object>();
			foreach (Entry entry in m_entries)
			{
				if (type.IsAssignableFrom(AssetFile.TypeOf(entry.path)))
				{
					assets.Add(Asset(entry));
				}
			}
			return assets.ToArray();
		}

		// Afterwards nothing more can be loaded from the bundle; objects already loaded stay usable.
		public void Unload(bool unloadAllLoadedObjects)
		{
			// The unloadAllLoadedObjects argument is ignored here, whereas Unity destroys the
			// already loaded assets when it is true.
			m_entries.Clear();
		}

		private Entry Find(string name, Type type)
		{
			// A null or empty name gives null here, where Unity's LoadAsset throws.
			if (string.IsNullOrEmpty(name))
			{
				return null;
			}
			foreach (Entry entry in m_entries)
			{
				if (!type.IsAssignableFrom(AssetFile.TypeOf(entry.path)))
				{
					continue;
				}
				if (string.Equals(entry.path, name, StringComparison.OrdinalIgnoreCase)
					|| string.Equals(Path.GetFileName(entry.path), name, StringComparison.OrdinalIgnoreCase)
					|| string.Equals(Path.GetFileNameWithoutExtension(entry.path), name, StringComparison.OrdinalIgnoreCase))
				{
					return entry;
				}
			}
			return null;
		}

		private static Object Asset(Entry entry)
		{
			if (entry.asset == null)
			{
				entry.asset = AssetFile.Create(entry.path, entry.data);
			}
			return entry.asset;
		}
	}
}
