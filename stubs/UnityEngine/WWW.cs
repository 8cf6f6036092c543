// Stand-in for UnityEngine.WWW (engine not available here): fetches http(s) with HttpClient, or reads file:// and plain
// paths, on a background task; `yield return www` waits until isDone. LoadFromCacheOrDownload keeps a disk cache
// under persistentDataPath/Cache that Caching reads.
using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine
{
	public class WWW : CustomYieldInstruction, IDisposable
	{
		private static readonly HttpClient s_http = new HttpClient();

		private readonly CancellationTokenSource m_cancel = new CancellationTokenSource();
		private volatile bool m_isDone;
		private volatile float m_progress;
		private string m_error;
		private byte[] m_bytes;
		private Texture2D m_texture;
		private AssetBundle m_assetBundle;
		private bool m_assetBundleRead;

		public WWW(string url)
			: this(url, null)
		{
		}

		private WWW(string url, string cacheFile)
		{
			this.url = url;
			Task.Run(() => Fetch(cacheFile));
		}

		public string url { get; private set; }

		public bool isDone
		{
			get { return m_isDone; }
		}

		public override bool keepWaiting
		{
			get { return !m_isDone; }
		}

		public float progress
		{
			get { return m_isDone ? 1f : m_progress; }
		}

		// Null on success, else a message such as "404 Not Found" or "Couldn't open file ...".
		public string error
		{
			get { return m_isDone ? m_error : null; }
		}

		public byte[] bytes
		{
			get { return m_isDone && m_bytes != null ? m_bytes : new byte[0]; }
		}

		public string text
		{
			get { return new TextAsset(bytes).text; }
		}

		// Like Unity, data that is not an image gives an 8x8 placeholder texture.
		public Texture2D texture
		{
			get
			{
				if (!m_isDone)
				{
					return null;
				}
				if (m_texture == null)
				{
					m_texture = new Texture2D(2, 2);
					m_texture.name = "";
					m_texture.LoadImage(m_bytes);
				}
				return m_texture;
			}
		}

		public AssetBundle assetBundle
		{
			get
			{
				if (m_isDone && m_error == null && !m_assetBundleRead)
				{
					m_assetBundleRead = true;
					m_assetBundle = AssetBundle.LoadFromMemory(m_bytes);
					if (m_assetBundle != null)
					{
						m_assetBundle.name = Path.GetFileName(UrlPath);
					}
				}
				return m_assetBundle;
			}
		}

		public AudioClip GetAudioClip(bool threeD)
		{
			return GetAudioClip(threeD, false, AudioType.UNKNOWN);
		}

		public AudioClip GetAudioClip(bool threeD, bool stream)
		{
			return GetAudioClip(threeD, stream, AudioType.UNKNOWN);
		}

		// The clip is read as WAV whatever the type named (the stand-in's sounds are WAV files).
		public AudioClip GetAudioClip(bool threeD, bool stream, AudioType audioType)
		{
			if (!m_isDone || m_bytes == null)
			{
				return null;
			}
			return AudioClip.FromWav(Path.GetFileNameWithoutExtension(UrlPath), m_bytes);
		}

		public void Dispose()
		{
			// Cancelling stops only an http download in flight, whose error then reads "Aborted";
			// a file or cache read runs on. Unity's Dispose aborts any load.
			m_cancel.Cancel();
		}

		public static string EscapeURL(string s)
		{
			return WebUtility.UrlEncode(s);
		}

		public static WWW LoadFromCacheOrDownload(string url, int version)
		{
			// Unity keeps only asset bundles in its cache. This stub stores the bytes of any load
			// that ends without error, whatever the data.
			return new WWW(url, CacheFile(url, version));
		}

		// The cache file of a url and version: persistentDataPath/Cache/<sha1 of url>_<version>.
		internal static string CacheFile(string url, int version)
		{
			byte[] hash = SHA1.HashData(Encoding.UTF8.GetBytes(url ?? ""));
			return Path.Combine(CacheFolder, Convert.ToHexString(hash).ToLowerInvariant() + "_" + version);
		}

		internal static string CacheFolder
		{
			get { return Path.Combine(Application.persistentDataPath, "Cache"); }
		}

		private string UrlPath
		{
			get
			{
				Uri uri;
				return Uri.TryCreate(url, UriKind.Absolute, out uri) ? Uri.UnescapeDataString(uri.AbsolutePath) : url;
			}
		}

		private async Task Fetch(string cacheFile)
		{
			try
			{
				if (cacheFile != null && File.Exists(cacheFile))
				{
					m_bytes = File.ReadAllBytes(cacheFile);
				}
				else if (url.StartsWith("http://", StringComparison.OrdinalIgnoreCase) || url.StartsWith("https://", StringComparison.OrdinalIgnoreCase))
				{
					await Download();
				}
				else
				{
					string path = url.StartsWith("file:", StringComparison.OrdinalIgnoreCase) ? new Uri(url).LocalPath : url;
					if (File.Exists(path))
					{
						m_bytes = File.ReadAllBytes(path);
					}
					else
					{
						m_error = "Couldn't open file " + path;
					}
				}
				if (cacheFile != null && m_error == null && !File.Exists(cacheFile))
				{
					Directory.CreateDirectory(Path.GetDirectoryName(cacheFile));
					string temp = cacheFile + "." + Guid.NewGuid().ToString("N") + ".tmp";
					File.WriteAllBytes(temp, m_bytes);
					File.Move(temp, cacheFile, true);
				}
			}
			catch (OperationCanceledException)
			{
				m_error = "Aborted";
			}
			catch (Exception e)
			{
				m_error = e.Message;
			}
			finally
			{
				m_progress = 1f;
				m_isDone = true;
			}
		}

		private async Task Download()
		{
			CancellationToken token = m_cancel.Token;
			using (HttpResponseMessage response = await s_http.GetAsync(url, HttpCompletionOption.ResponseHeadersRead, token))
			{
				long? total = response.Content.Headers.ContentLength;
				MemoryStream data = new MemoryStream();
				using (Stream stream = await response.Content.ReadAsStreamAsync(token))
				{
					byte[] buffer = new byte[81920];
					int read;
					while ((read = await stream.ReadAsync(buffer, 0, buffer.Length, token)) > 0)
					{
						data.Write(buffer, 0, read);
						if (total.HasValue && total.Value > 0)
						{
							m_progress = Math.Min(0.99f, (float)data.Length / total.Value);
						}
					}
				}
				m_bytes = data.ToArray();
				if (!response.IsSuccessStatusCode)
				{
					m_error = (int)response.StatusCode + " " + response.ReasonPhrase;
				}
			}
		}
	}
}
