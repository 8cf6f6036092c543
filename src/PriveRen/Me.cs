/*
 * Holds the logged-in player's state in static members: profile, currencies, stones, coupons,
 * liked music, a temporary block list and game options. Login copies a LoginData profile into
 * these members, mostly through property setters so change events fire, then starts the community
 * and music-record loads. OnLoadComplete runs the caller's callback only after Login has finished
 * and both of those objects report being initialized. Stone slots and the recently played list are
 * kept in GamePrefs. MessageOption packs message display flags, two speeds and an RGB colour into
 * one long.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Security;
using PriveRen.Security;
using PriveRen.Network;

namespace PriveRen
{
	public static class Me
	{
		public static UserStatus status { set; get; }

		public static bool IsLoggedIn { private set; get; }
		public static int uid { private set; get; }
		public static string image { private set; get; }
		public static int assetVersion { private set; get; }

		/// <summary>
		/// Raised only by Relogin, after Login returns.
		/// </summary>
		public static event Action onRelogin;

		private static string m_name;
		private static string m_nation;
		private static int m_sp;
		private static int m_bp;
		/// <summary>
		/// Starts at 1 and changes only through the singlePoint setter, which derives it from the
		/// level table.
		/// </summary>
		private static int m_level = 1;
		private static int m_star;

		/// <summary>
		/// SetUserStone replaces this list with a new one, so a list taken from stones before a
		/// login is no longer the live list afterwards.
		/// </summary>
		private static List<Stone> m_stones = new List<Stone>();
		/// <summary>
		/// Indexed by (int)MusicMode; its length is whatever the server array had, and the
		/// single-mode setter never grows it.
		/// </summary>
		private static List<int> m_coupons = new List<int>();

		/// <summary>
		/// These values are converted implicitly to and from int by the properties below.
		/// </summary>
		private static SecurityInt m_crystal;
		private static SecurityInt m_gold;
		private static SecurityInt m_diamond;
		private static SecurityInt m_refine;
		private static int m_stamp;
		private static int m_friendstone;
		private static int m_arena;

		private static bool m_bNameChanged = false;
		private static bool m_bCountryChanged = false;

		private static UserCommunity m_community = new UserCommunity();
		private static UserMusicRecord m_record = new UserMusicRecord();
		private static UserCampaign m_campaign = new UserCampaign();
		private static UserLink m_links = new UserLink();
		private static GameOption m_option = GameOption.Default;
		private static UserDailyReward m_dailyReward = new UserDailyReward();
		private static UserBattleRecord m_battleRecord = new UserBattleRecord();
		private static UserPayload m_payload = new UserPayload();

		private static HashSet<int> m_likeMusic = new HashSet<int>();
		/// <summary>
		/// Maps a blocked user's uid to the local time of the block; isBlockUser drops entries
		/// older than 30 minutes.
		/// </summary>
		private static Dictionary<int, DateTime> m_blockUser = new Dictionary<int, DateTime>();
		/// <summary>
		/// The callback passed to the latest Login; it is never cleared, so each call to
		/// OnLoadComplete that passes its checks runs it again.
		/// </summary>
		private static Action m_onLoadComplete;

		public static string name { get { return m_name; } }
		public static string nation { get { return m_nation; } }

		/// <summary>
		/// Each of these setters stores the value and raises its event only when the value differs;
		/// onChangeDiamond also receives the new amount.
		/// </summary>
		public static int crystal { get { return m_crystal; } set { if (m_crystal != value) { m_crystal = value; if (onChangeCrystal != null) onChangeCrystal(); } } }
		public static int gold { get { return m_gold; } set { if (m_gold != value) { m_gold = value; if (onChangeGold != null) onChangeGold(); } } }
		public static int diamond { get { return m_diamond; } set { if (m_diamond != value) { m_diamond = value; if (onChangeDiamond != null) onChangeDiamond(value); } } }
		public static int stamp { get { return m_stamp; } set { if (m_stamp != value) { m_stamp = value; if (onChangeStamp != null) onChangeStamp(); } } }
		/// <summary>
		/// Unlike its neighbours, this setter always stores the value and raises no event.
		/// </summary>
		public static int stampstone { get { return m_friendstone; } set { m_friendstone = value; } }
		public static int refine { get { return m_refine; } set { if (m_refine != value) { m_refine = value; if (onChangeRefine != null) onChangeRefine(); } } }

		/// <summary>
		/// Always stores the points, then recomputes the level. For example, if the table gives
		/// level 3 for the new points and m_level was 2, m_level becomes 3 and onChangeLevel fires.
		/// If the level is unchanged, no event fires, even when the points changed.
		/// </summary>
		public static int singlePoint { get { return m_sp; } set { m_sp = value; int level = GameApp.levelTable.GetLevel(value); if (m_level != level) { m_level = level; if (onChangeLevel != null) onChangeLevel(); } } }
		public static int battlePoint { get { return m_bp; } set { if (m_bp != value) { m_bp = value; if (onChangeGrade != null) onChangeGrade(); } } }
        public static int level { get { return m_level; } }
		public static int arena { get { return m_arena; } set { if (m_arena != value) { m_arena = value; if (onChangeArena != null) onChangeArena(); } } }
		public static int star { get { return m_star; } set { if (m_star != value) { m_star = value; if (onChangeStar != null) onChangeStar(); } } }

		public static bool isNameChanged { get { return m_bNameChanged; } }
		public static bool isCountryChanged { get { return m_bCountryChanged; } }
		public static List<Stone> stones { get { return m_stones; } }

		public static event Action onChangeName;
		public static event Action onChangeNation;
		public static event Action onChangeCrystal;
		public static event Action onChangeGold;
		public static event Action<int> onChangeDiamond;
		public static event Action onChangeStamp;
		public static event Action onChangeRefine;
		public static event Action onChangePhoto;
        public static event Action onChangeArena;
		public static event Action onChangeGrade;
        public static event Action onChangeLevel;
        public static event Action onChangeStar;

        /// <summary>
        /// Reads the raw arena number as a MusicMode without any range check.
        /// </summary>
        public static MusicMode arenaMode { get { return (MusicMode)m_arena; } }

		public static event Action<MusicMode, int> onChangeCoupons;

		public static UserCommunity community { get { return m_community; } }
		public static UserMusicRecord musicRecord { get { return m_record; } }
		public static UserCampaign campaign { get { return m_campaign; } }
		public static UserLink links { get { return m_links; } }
		public static UserDailyReward dailyReward { get { return m_dailyReward; } }
		public static UserBattleRecord battleRecord { get { return m_battleRecord; } }
		/// <summary>
		/// Assigning here goes through SaveOption, which contacts the server only when the option
		/// differs.
		/// </summary>
		public static GameOption gameOption { get { return m_option; } set { SaveOption(value); } }
		public static DateTime redeemResetTime { get { return m_redeemTime; } set { m_redeemTime = value; } }

		/// <summary>
		/// These events forward add and remove to static events on other classes, so a handler
		/// removed here is removed there too.
		/// </summary>
		public static event Action<int, int> onMusicUnlock { add { UserMusicRecord.onUnlock += value; } remove { UserMusicRecord.onUnlock -= value; } }
		public static event Action<int> onChangeFollowing { add { UserCommunity.onChangeFollowing += value; } remove { UserCommunity.onChangeFollowing -= value; } }
		public static event Action<int> onChangeFollower { add { UserCommunity.onChangeFollower += value; } remove { UserCommunity.onChangeFollower -= value; } }
		public static event Action<int> onReceiveGift { add { UserCommunity.onChangeGift += value; } remove { UserCommunity.onChangeGift -= value; } }

		public static UserPayload payload { get { return m_payload; } }

		/// <summary>
		/// Passes bCreate false and no completion callback, then raises onRelogin as soon as Login
		/// returns.
		/// </summary>
		public static void Relogin(LoginData data)
		{
			Login(data, false, null);

			if (onRelogin != null) onRelogin();
		}

		public static void Login(LoginData data, bool bCreate, Action onComplete)
		{
			// While this is true, any OnLoadComplete call made during Login returns early. The
			// final call at the end of Login does the real check.
			m_loading = true;
			m_onLoadComplete = onComplete;

			assetVersion = data.version.asset;

			ServerTime.Reset(data.servertime);
			// With no profile, identity, currency, stone and option fields keep their previous
			// values. Daily reward, community, record and festival data are still processed.
			if (data.profile != null)
			{
				// The old photo URL is unbound before image is replaced, so only the new URL is
				// bound afterwards.
				if (!string.IsNullOrEmpty(image))
				{
					PhotoManager.RemoveBindURL(image);
				}

				uid = data.profile.uid;
				m_name = data.profile.name;
				m_nation = data.profile.nation;
				image = data.profile.image;
				// These go through the properties, so change events fire for every value that
				// differs from the previous session.
				singlePoint = data.profile.sp;
				battlePoint = data.profile.bp;
				crystal = data.profile.crystal;
				gold = data.profile.gold;
				diamond = data.profile.diamond;
				stamp = data.profile.stamp;
				stampstone = data.profile.stampstone;
				refine = data.profile.refine;
				arena = data.profile.arena;
				star = data.profile.star;
				m_coupons = new List<int>(data.profile.coupons);

				SetUserStone(data.profile.stones);
				// The block list is reset on each login that carries a profile.
				m_blockUser.Clear();

				m_likeMusic = new HashSet<int>(data.profile.likemusic);
				m_option = GameOption.FromBase64(data.profile.option);
				m_links.Load(data);

				m_bNameChanged = data.profile.changename;
				m_bCountryChanged = data.profile.changenation;
				m_redeemTime = ServerTime.ToDateTime(data.profile.redeemremain);

				m_payload = new UserPayload(data.profile.payloads);

				if (!string.IsNullOrEmpty(image))
				{
					PhotoManager.AddBindURL(image);
				}
			}

			m_dailyReward.Login(data);

			// On the create path no callback is handed over, so the caller's onComplete depends on
			// the final OnLoadComplete below finding both objects initialized.
			if (bCreate)
			{
				m_community.Create(data);
				m_record.Create(data);
			}
			else
			{
				m_community.Load(data, OnLoadComplete);
				m_record.Load(data, OnLoadComplete);
			}
			FestivalManager.Init(data.festival);

			IsLoggedIn = true;

			// Cleared before the final OnLoadComplete, so that call can reach the callback.
			m_loading = false;

			//analytics
			UnityEngine.Analytics.Analytics.SetUserId(uid.ToString());

			UnityEngine.Analytics.Analytics.CustomEvent("login", new Dictionary<string, object>()
			{
				{ "uid", uid },
				{ "name", name },
				{ "nation", nation },
				{ "crystal", crystal },
				{ "gold", gold },
				{ "diamond", diamond },
				{ "stones", m_stones.Count },
			});

			// If both loads have already finished, the callback runs here; otherwise a later Load
			// callback triggers it once both are initialized.
			OnLoadComplete();
		}

		/// <summary>
		/// All three conditions must hold: Login has finished, the music record is initialized and
		/// the community is initialized.
		/// </summary>
		private static void OnLoadComplete()
		{
			if (m_loading) return;
			if (!m_record.isInitialized) return;
			if (!m_community.isInitialized) return;
			if (m_onLoadComplete != null) m_onLoadComplete();
		}

		/// <summary>
		/// Unlike Login, this changes no PhotoManager binding. onChangePhoto fires only when the
		/// URL differs.
		/// </summary>
		public static void SetImage(string imageURL)
		{
			if (image != imageURL)
			{
				image = imageURL;
				if (onChangePhoto != null) onChangePhoto();
			}
		}

		/// <summary>
		/// Both change flags are overwritten from the arguments, and onChangeName fires even if the
		/// name is the same.
		/// </summary>
		public static void SetChangeName(string username, bool bChangeName, bool bChangeCountry)
		{
			m_bNameChanged = bChangeName;
			m_bCountryChanged = bChangeCountry;
			m_name = username;
			if (onChangeName != null) onChangeName();
		}

		/// <summary>
		/// Same pattern as SetChangeName, but it sets the nation and raises onChangeNation.
		/// </summary>
		public static void SetChangeCountry(string code, bool bChangeName, bool bChangeCountry)
		{
			m_bNameChanged = bChangeName;
			m_bCountryChanged = bChangeCountry;
			m_nation = code;
			if (onChangeNation != null) onChangeNation();
		}

		/// <summary>
		/// A mode at or beyond the list's length reads as 0 coupons.
		/// </summary>
		public static int GetCoupons(MusicMode musicMode)
		{
			if ((int)musicMode < m_coupons.Count)
			{
				return m_coupons[(int)musicMode];
			}
			return 0;
		}

		/// <summary>
		/// A mode without an entry is ignored: the list is not extended and no event fires.
		/// </summary>
		public static void SetCoupons(MusicMode musicMode, int count)
		{
			if ((int)musicMode < m_coupons.Count)
			{
				m_coupons[(int)musicMode] = count;
				if (onChangeCoupons != null) onChangeCoupons(musicMode, count);
			}
		}

		/// <summary>
		/// Fires onChangeCoupons for every index that is new or changed. For example, old [3,5] and
		/// new [3,4,1] give events for mode 1 with 4 and mode 2 with 1. Indexes dropped by a
		/// shorter array raise nothing.
		/// </summary>
		public static void SetCoupons(int[] coupons)
		{
			List<int> oldCoupons = m_coupons;
			m_coupons = new List<int>(coupons);

			for (int i = 0; i < coupons.Length; i++)
			{
				if (i >= oldCoupons.Count || oldCoupons[i] != coupons[i])
				{
					if (onChangeCoupons != null) onChangeCoupons((MusicMode)i, coupons[i]);
				}
			}
		}

		/// <summary>
		/// Counts locked notes of this mode across musicTable, multiplies by the unlock cost,
		/// subtracts owned coupons and clamps at 0. With 4 locked, cost 10 and 15 coupons, the
		/// result is 25. Unlike GetCoupons, this indexes m_coupons without a bounds check.
		/// </summary>
		public static int GetTotalOpenCoupons(MusicMode musicMode)
		{
			int sum = 0;
			int coupon = m_coupons[(int)musicMode];
			foreach (var item in GameApp.musicTable)
			{
				var note = item.Value.GetNote(musicMode);
				if (note != null && note.isLock)
				{
					sum++;
				}

			}

			int total = sum * GameApp.commonTable.MusicUnlockCost - coupon;
			return total > 0 ? total : 0;
		}

		// 최근 플레이한 음악 파일 기록. 최대 20개..
		public static void AddPlayedMusic(int musicID)
		{
			// The list is stored per player uid. An existing entry is moved to the front, not
			// duplicated, and one insert per call means one trim at index 20 keeps the list at 20
			// at most.
			string strKey = string.Format("{0}_played_music", uid);
			List<int> iList = GamePrefs.GetObject<List<int>>(strKey);
			iList.Remove(musicID);
			iList.Insert(0, musicID);
			if (iList.Count > 20)
			{
				iList.RemoveAt(20);
			}

			GamePrefs.SetObject(strKey, iList);
		}

		public static List<int> GetPlayedMusic()
		{
			// Uses the same per-uid key as AddPlayedMusic.
			string strKey = string.Format("{0}_played_music", uid);
			return GamePrefs.GetObject<List<int>>(strKey);
		}


		/// <summary>
		/// Builds a fresh list, one Stone per int array, in the given order.
		/// </summary>
		public static void SetUserStone(List<int[]> stones)
		{
			m_stones = new List<Stone>(stones.Count);
			for (int i = 0; i < stones.Count; i++)
			{
				m_stones.Add(new Stone(stones[i]));
			}
		}

		/// <summary>
		/// A stone whose uid is already owned replaces the old entry in place; otherwise it is
		/// appended. Null is ignored.
		/// </summary>
		public static void AddUserStone(Stone newStone)
		{
			if (newStone == null)
			{
				return;
			}

			for (int i = 0; i < m_stones.Count; i++)
			{
				if (m_stones[i].uid == newStone.uid)
				{
					m_stones[i] = newStone;
					return;
				}
			}

			m_stones.Add(newStone);
		}

		public static void AddUserStone(int[] stone)
		{
			if (stone == null || stone.Length == 0)
			{
				return;
			}

			AddUserStone(new Stone(stone));
		}


		/// <summary>
		/// Removes only the first stone with this uid; an unknown uid does nothing.
		/// </summary>
		public static void RemoveUserStone(int stone_uid)
		{
			for (int i = 0; i < m_stones.Count; i++)
			{
				if (m_stones[i].uid == stone_uid)
				{
					m_stones.Remove(m_stones[i]);
					return;
				}
			}
		}


		/// <summary>
		/// Only Item stones take the count, and a count of 0 or less removes the stone. Other types
		/// and unknown uids are left unchanged.
		/// </summary>
		public static void SetUserStoneCount(int stone_uid, int count)
		{
			for (int i = 0; i < m_stones.Count; i++)
			{
				if (m_stones[i].uid == stone_uid)
				{
					if (m_stones[i].type == StoneType.Item)
					{
						m_stones[i].amount = count;
						if (m_stones[i].amount <= 0)
						{
							m_stones.Remove(m_stones[i]);
						}
					}

					return;
				}
			}

		}

		/// <summary>
		/// Saves the slot as a stone uid, with 0 meaning empty. The key uses the given name and
		/// index, not the player uid.
		/// </summary>
		public static void SetStoneSlot(string name, int index, Stone stone)
		{
			string strKey = string.Format("stone_set_{0}_{1}", name, index);

			if (stone != null)
			{
				GamePrefs.SetInt(strKey, stone.uid);
			}
			else
			{
				GamePrefs.SetInt(strKey, 0);
			}
		}

		/// <summary>
		/// Returns null when the slot is empty or the saved uid no longer matches an owned stone.
		/// </summary>
		public static Stone GetStoneSlot(string name, int index)
		{
			string strKey = string.Format("stone_set_{0}_{1}", name, index);
			int stone_uid = GamePrefs.GetInt(strKey, 0);

			if (stone_uid != 0)
			{
				for (int i = 0; i < m_stones.Count; i++)
				{
					if (m_stones[i].uid == stone_uid)
					{
						return m_stones[i];
					}
				}
			}

			return null;
		}

		/// <summary>
		/// Blocking an already blocked user restarts its 30-minute window from now.
		/// </summary>
		public static void AddBlockUser(int uid)
		{
			if (m_blockUser.ContainsKey(uid))
			{
				m_blockUser[uid] = DateTime.Now;
			}
			else
			{
				m_blockUser.Add(uid, DateTime.Now);
			}
		}

		/// <summary>
		/// Expiry happens lazily here: an entry older than 30 minutes is removed on query and
		/// reported as not blocked.
		/// </summary>
		public static bool isBlockUser(int uid)
		{
			if (m_blockUser.ContainsKey(uid))
			{
				if ((DateTime.Now - m_blockUser[uid]).TotalMinutes > 30)
				{
					m_blockUser.Remove(uid);
					return false;
				}
				return true;
			}
			return false;
		}

		public static bool IsLikeMusic(int musicid)
		{
			return m_likeMusic.Contains(musicid);
		}

		/// <summary>
		/// If the local set already matches the request, the callback gets true and no request is
		/// sent. Otherwise the set changes only when the server answers with error 0, and the
		/// music's like count is then taken from the response.
		/// </summary>
		public static void SetLikeMusic(int musicid, bool isLike, Action<bool> callback = null)
		{
			bool contain = m_likeMusic.Contains(musicid);
			if (isLike && contain)
			{
				if (callback != null) callback(true);
				return;
			}
			else if (!isLike && !contain)
			{
				if (callback != null) callback(true);
				return;
			}

			var param = new NetSetLinkMusic.Param();
			param.musicid = musicid;
			param.like = isLike;

			GameNet.Request<NetSetLinkMusic>("setLikeMusic", param, (error, data) =>
			{
				if (error == 0)
				{
					if (isLike)
					{
						m_likeMusic.Add(musicid);
					}
					else
					{
						m_likeMusic.Remove(musicid);
					}

					// update server's count 
					Music music = Music.Find(musicid);
					if (music != null)
					{
						music.likeCount = data.count;
					}
					if (callback != null) callback(true);
				}
				else
				{
					if (callback != null) callback(false);
				}

			}, callback != null);
		}

		/// <summary>
		/// Returns a copy, so changing the result does not touch the liked set.
		/// </summary>
		public static List<int> GetLinkMusic()
		{
			return new List<int>(m_likeMusic);
		}

		/// <summary>
		/// The local option is replaced before the request, and no response handler is given, so
		/// the local value stays even if the server call fails.
		/// </summary>
		private static void SaveOption(GameOption option)
		{
			if (!m_option.Equals(option))
			{
				m_option = option;

				var param = new NetSetOption.Param();
				param.option = GameOption.ToBase64(m_option);
				GameNet.Request<NetSetOption>("setOption", param, null, true);
			}
		}

		private static DateTime m_redeemTime;

		private static bool m_loading = false;
	}

	/// <summary>
	/// Bit layout: 0-7 blue, 8-15 green, 16-23 red, 24-31 blink, 32-39 scroll, 40 random colour, 41
	/// blink on and 42 scroll on.
	/// </summary>
	public struct MessageOption
	{
		private const byte OFF = 0;
		private const byte ON = 1;
		/// <summary>
		/// All flags are off, both speeds are 127 (about 0.5) and the colour is white, so isColor
		/// is false.
		/// </summary>
		public static readonly MessageOption Default = new MessageOption()
			{
				m_eScroll = 0,
				m_eBlink = 0,
				m_eRandom = 0,
				m_scroll = 127,
				m_blink = 127,
				m_r = 255,
				m_g = 255,
				m_b = 255,
			};

		/// <summary>
		/// Mirrors ToData64; bits above 42 are ignored.
		/// </summary>
		public MessageOption(long data64)
		{
			m_eScroll = (byte)((data64 >> 42) & 0x1L);
			m_eBlink = (byte)((data64 >> 41) & 0x1L);
			m_eRandom = (byte)((data64 >> 40) & 0x1L);
			m_scroll = (byte)((data64 >> 32) & 0xFFL);
			m_blink = (byte)((data64 >> 24) & 0xFFL);
			m_r = (byte)((data64 >> 16) & 0xFFL);
			m_g = (byte)((data64 >> 8) & 0xFFL);
			m_b = (byte)((data64 >> 0) & 0xFFL);
		}

		public bool isScroll { get { return m_eScroll == ON; } set { m_eScroll = (value) ? ON : OFF; } }
		public bool isBlink { get { return m_eBlink == ON; } set { m_eBlink = (value) ? ON : OFF; } }
		public bool isRandomColor { get { return m_eRandom == ON; } set { m_eRandom = (value) ? ON : OFF; } }
		public bool isColor { get { return (m_r != 255 || m_g != 255 || m_b != 255); } }

		/// <summary>
		/// Float setters scale by 255 and truncate to a byte. For example, 0.5 becomes 127, which
		/// reads back as about 0.498.
		/// </summary>
		public float scroll { get { return (float)m_scroll / 255f; } set { m_scroll = (byte)(value * 255.0f); } }
		public float blink { get { return (float)m_blink / 255f; } set { m_blink = (byte)(value * 255.0f); } }

		/// <summary>
		/// Only red, green and blue are stored; alpha is dropped on set, and the getter builds the
		/// colour from the three channels alone.
		/// </summary>
		public Color color { get { return new Color(R, G, B); } set { R = value.r; G = value.g; B = value.b; } }
		public float R { get { return (float)m_r / 255f; } set { m_r = (byte)(value * 255.0f); } }
		public float G { get { return (float)m_g / 255f; } set { m_g = (byte)(value * 255.0f); } }
		public float B { get { return (float)m_b / 255f; } set { m_b = (byte)(value * 255.0f); } }

		public long ToData64()
		{
			long data = m_b;
			data |= (long)m_g << 8;
			data |= (long)m_r << 16;
			data |= (long)m_blink << 24;
			data |= (long)m_scroll << 32;
			data |= (long)(m_eRandom & 0x01) << 40;
			data |= (long)(m_eBlink & 0x01) << 41;
			data |= (long)(m_eScroll & 0x01) << 42;
			return data;
		}

		/// <summary>
		/// Equality compares packed values, and ToData64 keeps only the low bit of each flag byte.
		/// </summary>
		public override bool Equals(object other)
		{
			if (other is MessageOption)
			{
				return ToData64() == ((MessageOption)other).ToData64();
			}
			return false;
		}

		public override int GetHashCode()
		{
			// Derived from the same packed value used by Equals, so equal options give equal
			// hashes.
			return (int)(ToData64() / 2);
		}

		public static bool operator ==(MessageOption lhs, MessageOption rhs)
		{
			return lhs.ToData64() == rhs.ToData64();
		}

		public static bool operator !=(MessageOption lhs, MessageOption rhs)
		{
			return lhs.ToData64() != rhs.ToData64();
		}


		private byte m_eScroll;
		private byte m_eBlink;
		private byte m_eRandom;
		private byte m_scroll;
		private byte m_blink;
		private byte m_r;
		private byte m_g;
		private byte m_b;
	}
}
