/*
 * The game's application-wide state: the static data tables loaded from the table bundle, the
 * server and content addresses, this install's id and remembered account, the app version, the
 * language, the news, and a place to run coroutines that outlive any scene.
 *
 * Every address comes from one setting: the environment variable GAME_SERVER_URL (default
 * http://127.0.0.1:8650), or serverURL set by the host before the first connection. Under it the
 * server keeps /assets (chart bundles), /music, /replay, /bundle (the table bundle per asset
 * version) and /news.
 */
using System;
using System.Collections;
using UnityEngine;
using PriveRen.Table;

namespace PriveRen
{
	public static class GameApp
	{
		public const string ServerUrlVariable = "GAME_SERVER_URL";
		public const string DefaultServerURL = "http://127.0.0.1:8650";
		public const string DefaultLanguage = "English";

		private const string UuidKey = "app_uuid";
		private const string LanguageKey = "app_language";

		//------------------------------------------------------------------------------
		// Tables: null until LoadTable has read a bundle.
		public static MusicTable musicTable;
		public static StoneTable stoneTable;
		public static CommonTable commonTable;
		public static LevelTable levelTable;
		public static SkillTable skillTable;
		public static GradeTable gradeTable;
		public static CampaignTable campaignTable;
		public static ArenaTable arenaTable;
		public static DailyRewardTable dailyRewardTable;
		public static NationTable nationTable;
		public static ShopTable shopTable;
		public static StampTable stampTable;
		public static MissionTable missionTable;

		/// <summary>
		/// True once LoadTable has read every table of a bundle.
		/// </summary>
		public static bool isInitTable { get; private set; }

		public static readonly GameNews gameNews = new GameNews();

		public static readonly LocalUser localUser = new LocalUser();

		//------------------------------------------------------------------------------
		// Addresses
		private static string s_serverURL;

		/// <summary>
		/// The game server (socket.io and HTTP files), without a trailing slash.
		/// </summary>
		public static string serverURL
		{
			get
			{
				if (s_serverURL == null)
				{
					string url = Environment.GetEnvironmentVariable(ServerUrlVariable);
					serverURL = string.IsNullOrEmpty(url) ? DefaultServerURL : url;
				}
				return s_serverURL;
			}
			set { s_serverURL = value == null ? null : value.TrimEnd('/'); }
		}

		public static string assetURL
		{
			get { return serverURL + "/assets"; }
		}

		public static string musicURL
		{
			get { return serverURL + "/music"; }
		}

		public static string replayURL
		{
			get { return serverURL + "/replay"; }
		}

		/// <summary>
		/// The app's own sound files, as a URL WWW can read.
		/// </summary>
		public static string streamingAssetURL
		{
			get
			{
				string path = Application.streamingAssetsPath;
				return path.Contains("://") ? path : "file://" + path;
			}
		}

		/// <summary>
		/// Where the "update needed" box sends the player.
		/// </summary>
		public static string storeURL = "https://play.google.com/store/apps";

		/// <summary>
		/// The table bundle of an asset version (tables, music covers, posters).
		/// </summary>
		public static string GetUpdateURL(int assetVersion)
		{
			return string.Format("{0}/bundle/tables_{1}.unity3d", serverURL, assetVersion);
		}

		//------------------------------------------------------------------------------
		// This install

		private static Version s_version;

		/// <summary>
		/// The app version (the player's version string), compared with the one the server asks for.
		/// </summary>
		public static Version version
		{
			get
			{
				if (s_version == null)
				{
					Version parsed;
					s_version = Version.TryParse(Application.version, out parsed) ? parsed : new Version(1, 0, 0);
				}
				return s_version;
			}
		}

		/// <summary>
		/// This install's id (also the guest account's id): made once and kept in GamePrefs.
		/// </summary>
		public static string uuid
		{
			get
			{
				string id = GamePrefs.GetString(UuidKey, null);
				if (string.IsNullOrEmpty(id))
				{
					id = Guid.NewGuid().ToString("N");
					GamePrefs.SetString(UuidKey, id);
					GamePrefs.Flush();
				}
				return id;
			}
		}

		/// <summary>
		/// The platform's own sign-in: Google Play on Android, Game Center on iOS, none elsewhere.
		/// </summary>
		public static LinkCode platformLinkCode
		{
			get
			{
				switch (Application.platform)
				{
					case RuntimePlatform.Android: return LinkCode.GP;
					case RuntimePlatform.IPhonePlayer: return LinkCode.GC;
					default: return LinkCode.NO;
				}
			}
		}

		/// <summary>
		/// The account last logged in with on this device, kept in GamePrefs.
		/// </summary>
		public class LocalUser
		{
			private const string LinkCodeKey = "local_linkcode";
			private const string LinkIDKey = "local_linkid";

			public bool hasAccount
			{
				get { return !string.IsNullOrEmpty(linkID); }
			}

			public LinkCode linkCode
			{
				get { return (LinkCode)GamePrefs.GetInt(LinkCodeKey, (int)LinkCode.NO); }
			}

			public string linkID
			{
				get { return GamePrefs.GetString(LinkIDKey, string.Empty); }
			}

			public void Save(LinkCode code, string id)
			{
				GamePrefs.SetInt(LinkCodeKey, (int)code);
				GamePrefs.SetString(LinkIDKey, id ?? string.Empty);
				GamePrefs.Flush();
			}

			public void Clear()
			{
				GamePrefs.DeleteKey(LinkCodeKey);
				GamePrefs.DeleteKey(LinkIDKey);
				GamePrefs.Flush();
			}
		}

		//------------------------------------------------------------------------------
		// Language

		/// <summary>
		/// Switches the game's text to a language (an NGUI Localization name such as "English") and
		/// remembers it. Null takes the remembered one, else the device's language; a language
		/// without text falls back to English.
		/// </summary>
		public static void ChangeLanguage(string language)
		{
			if (string.IsNullOrEmpty(language))
			{
				language = GamePrefs.GetString(LanguageKey, null);
				if (string.IsNullOrEmpty(language))
				{
					language = Application.systemLanguage.ToString();
				}
			}

			if (!HasLanguage(language))
			{
				language = DefaultLanguage;
			}

			Localization.language = language;
			GamePrefs.SetString(LanguageKey, language);
			GamePrefs.Flush();
		}

		private static bool HasLanguage(string language)
		{
			return Array.IndexOf(Localization.knownLanguages, language) >= 0
				|| Resources.Load<TextAsset>(language) != null
				|| Resources.Load<TextAsset>("Localization/" + language) != null;
		}

		//------------------------------------------------------------------------------
		// Tables

		/// <summary>
		/// Reads every table from the table bundle, a few per frame. The charts of each song come from
		/// the note table, which is dropped after. isInitTable tells whether all were read.
		/// </summary>
		public static IEnumerator LoadTable(AssetBundle assetBundle)
		{
			isInitTable = false;
			if (assetBundle == null)
			{
				Debug.LogError("GameApp.LoadTable : no bundle");
				yield break;
			}

			bool ok = TryLoad("music", () =>
			{
				NoteTable noteTable = new NoteTable(assetBundle);
				MusicTable music = new MusicTable(assetBundle);
				music.InitNoteTable(noteTable);
				noteTable.Clear();
				musicTable = music;
			});
			yield return null;

			ok = ok && TryLoad("level", () =>
			{
				stoneTable = new StoneTable(assetBundle);
				commonTable = new CommonTable(assetBundle);
				levelTable = new LevelTable(assetBundle);
				gradeTable = new GradeTable(assetBundle);
			});
			yield return null;

			ok = ok && TryLoad("skill", () =>
			{
				skillTable = new SkillTable(assetBundle);
				shopTable = new ShopTable(assetBundle, skillTable);
				stampTable = new StampTable(assetBundle);
			});
			yield return null;

			ok = ok && TryLoad("mode", () =>
			{
				campaignTable = new CampaignTable(assetBundle, musicTable);
				arenaTable = new ArenaTable(assetBundle);
				missionTable = new MissionTable(assetBundle);
				dailyRewardTable = new DailyRewardTable(assetBundle);
				nationTable = new NationTable(assetBundle);
			});
			yield return null;

			isInitTable = ok;
		}

		private static bool TryLoad(string group, Action load)
		{
			try
			{
				load();
				return true;
			}
			catch (Exception e)
			{
				Debug.LogError("GameApp.LoadTable : " + group + " tables failed");
				Debug.LogException(e);
				return false;
			}
		}

		//------------------------------------------------------------------------------
		// Coroutines that outlive scenes

		private static CoroutineHost s_host;

		public static Coroutine StartCoroutine(IEnumerator routine)
		{
			return Host.StartCoroutine(routine);
		}

		public static void StopCoroutine(IEnumerator routine)
		{
			if (s_host != null)
			{
				s_host.StopCoroutine(routine);
			}
		}

		private static CoroutineHost Host
		{
			get
			{
				if (s_host == null)
				{
					GameObject go = new GameObject("GameApp");
					go.hideFlags = HideFlags.HideInHierarchy;
					UnityEngine.Object.DontDestroyOnLoad(go);
					s_host = go.AddComponent<CoroutineHost>();
				}
				return s_host;
			}
		}

		/// <summary>
		/// The hidden object GameApp's coroutines run on.
		/// </summary>
		private class CoroutineHost : MonoBehaviour
		{
		}
	}
}
