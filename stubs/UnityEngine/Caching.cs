// Stand-in for UnityEngine.Caching (engine not available here): reads the disk cache that WWW.LoadFromCacheOrDownload fills.
using System.IO;

namespace UnityEngine
{
	public static class Caching
	{
		public static bool ready
		{
			get { return true; }
		}

		public static bool IsVersionCached(string url, int version)
		{
			return File.Exists(WWW.CacheFile(url, version));
		}

		public static bool CleanCache()
		{
			string folder = WWW.CacheFolder;
			if (Directory.Exists(folder))
			{
				Directory.Delete(folder, true);
			}
			return true;
		}
	}
}
