/*
 * Keeps the state of the current play session in static fields: the mode, the current music and
 * note, the local and opposing players, record or replay data, ranker replays, the mission music
 * list and contest info. Each Init method sets the mode, overwrites most of these fields, calls
 * GameNet.EnterPlay and, except InitTool, sends a "play_enter" analytics event. Fields that an
 * Init method does not assign keep their values from the previous session unless Clear ran in
 * between. Mission mode steps through its music list with NextMusic and FirstMusic. Clear copies
 * the mode and ids into lastInfo, leaves the network play when a playkey is set, and resets
 * everything else.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Analytics;

namespace PriveRen
{
	public static class PlayInfo
	{
		/// <summary>
		/// NONE marks that no session is active; Clear copies the session into lastInfo only when
		/// the mode is something other than NONE.
		/// </summary>
		private static GameMode m_gameMode = GameMode.NONE;
		private static string m_notePath = null;
		private static string m_playkey = null;
		/// <summary>
		/// Only InitSingle creates this, and only when the play is not a preview and the hash key
		/// is non-empty; every other Init method sets it to null.
		/// </summary>
		private static Replay.RecordData m_recordData = null;
		private static Replay.ReplayData m_replayData = null;
		private static PlayUser m_playUser = null;
		private static PlayUser m_matchUser = null;
		/// <summary>
		/// Filled by ResetRanker from the server's ranker rows; SetRankerData later replaces or
		/// removes single entries by uid.
		/// </summary>
		private static List<PlayRanker> m_replayRanker = null;
		private static bool m_bEnterGame = false;
		private static bool m_bChallenge = false;

		private static int m_campaignLevel = 0;

		/// <summary>
		/// Created once and never replaced, so it survives Clear; Clear overwrites its fields with
		/// the session that is ending.
		/// </summary>
		private static PlayLastInfo m_lastInfo = new PlayLastInfo();

		public const float previewTime = 30f;

		private static Mission m_mission = null;
		private static bool m_bMissionCleared = false;

		/// <summary>
		/// Set only by InitMission; every other mode leaves it null, which turns NextMusic and
		/// FirstMusic into no-ops.
		/// </summary>
		private static List<PlayMusic> m_musicList = null;
		private static PlayMusic m_curMusic = null;
		/// <summary>
		/// Index into m_musicList of the music in m_curMusic; kept in step with it by NextMusic and
		/// FirstMusic.
		/// </summary>
		private static int m_iCurMusic = 0;

		private static bool m_preview = false;
		/// <summary>
		/// InitCampaign sets this to true, InitTool takes it from its argument, and Clear sets it
		/// to false; the other Init methods leave it as it was.
		/// </summary>
		private static bool m_halfMode = false;

		public class ContestInfo
		{
			// 어떤 종류의 콘테스트 인가? (페스티벌, 곡배틀, ...)
			public ContestType type;

			// 현재 경기중인 스테지
			public Festival.Stage stage;

			// 다음 경기중인 스테이지 (음악 리스트에 있음)
			public List<int> nextStage;
		}
		/// <summary>
		/// Set only by InitContest; Clear reads its stage id for lastInfo before setting it back to
		/// null.
		/// </summary>
		private static ContestInfo m_contest = null;

		private const string tutorialFilePath = "Tutorial.unity3d";
		private const string tutorialAssetName = "Tutorial";

		public static PlayLastInfo lastInfo
		{
			get
			{
				return m_lastInfo;
			}
		}

		public static GameMode gameMode
		{
			get
			{
				return m_gameMode;
			}
		}

		public static PlayMusic curMusic
		{
			get
			{
				return m_curMusic;
			}
		}

		public static List<PlayMusic> musicList
		{
			get
			{
				return m_musicList;
			}
		}

		public static int curMusicStep
		{
			get
			{
				return m_iCurMusic;
			}
		}

		public static int lastMusicStep
		{
			get
			{
				// Index of the last music in the list: three musics give 2, no list gives 0, and
				// an empty list gives -1.
				return m_musicList != null ? m_musicList.Count - 1 : 0;
			}
		}

		public static bool isChallenge
		{
			get
			{
				return m_bChallenge;
			}
		}

		public static string notePath
		{
			get
			{
				return m_notePath;
			}
		}

		public static string playkey
		{
			get
			{
				return m_playkey;
			}
			set
			{
				m_playkey = value;
			}
		}

		public static Replay.RecordData recordData
		{
			get
			{
				return m_recordData;
			}
		}

		public static Replay.ReplayData replayData
		{
			get
			{
				return m_replayData;
			}
		}

		public static PlayUser playUser
		{
			get
			{
				return m_playUser;
			}
		}

		public static PlayUser matchUser
		{
			get
			{
				return m_matchUser;
			}
		}

		public static Mission mission
		{
			get
			{
				return m_mission;
			}
		}

		public static bool bMissionCleared
		{
			get
			{
				return m_bMissionCleared;
			}
			set
			{
				m_bMissionCleared = value;
			}
		}

		public static bool bEnterGame
		{
			get
			{
				return m_bEnterGame;
			}
			set
			{
				m_bEnterGame = value;
			}
		}

		public static int campaignLevel
		{
			get
			{
				return m_campaignLevel;
			}
		}

		public static bool isPreview
		{
			get
			{
				return m_preview;
			}
		}

		public static bool isHalfMode
		{
			get
			{
				return m_halfMode;
			}
		}

		public static ContestInfo contest
		{
			get
			{
				return m_contest;
			}
		}

		public static void InitCampaign(string _hashKey, Music _musicData, Note _noteData)
		{
			// Campaign always plays in half mode; m_preview is not touched here.
			m_gameMode = GameMode.CAMPAIGN;
			
			m_curMusic = new PlayMusic(_musicData, _noteData);

			m_notePath = null;
			m_playkey = _hashKey;
			m_recordData = null;
			m_replayData = null;
			// The player is built from the current values in Me with no stones, unlike the battle,
			// contest and mission players.
			m_playUser = new PlayUser(Me.uid, Me.name, Me.nation, Me.singlePoint, Me.battlePoint, Me.image);
			m_matchUser = null;
			m_replayRanker = null;

			m_bEnterGame = true;
			m_bChallenge = false;

			m_campaignLevel = _noteData.level;

			m_mission = null;
			m_iCurMusic = 0;
			m_halfMode = true;
			m_musicList = null;
			
			Me.AddPlayedMusic(_musicData.id);

			// Enters network play under the campaign hash key; Clear later calls LeavePlay because
			// the playkey is non-empty.
			PriveRen.Network.GameNet.EnterPlay(_hashKey);

			Analytics.CustomEvent("play_enter", new Dictionary<string, object>
			{
			{ "gamemode", m_gameMode.ToString() },
			{ "musicid", m_curMusic.musicid },
			{ "noteid", m_curMusic.noteid }
			});
		}

		public static void InitSingle(string _hashKey, string[][] ranker, Music _musicData, Note _noteData, bool preview)
		{
			m_gameMode = GameMode.SINGLE;
			
			m_curMusic = new PlayMusic(_musicData, _noteData);

			m_notePath = null;
			m_playkey = _hashKey;
			// A record is kept only for a real ranked play: with preview true, or a null or empty
			// hash key, nothing is recorded.
			m_recordData = !preview && !string.IsNullOrEmpty(_hashKey) ? new Replay.RecordData(GameMode.SINGLE, _musicData, _noteData) : null;
			m_replayData = null;
			m_playUser = new PlayUser(Me.uid, Me.name, Me.nation, Me.singlePoint, Me.battlePoint, Me.image);
			m_matchUser = null;

			m_bEnterGame = true;
			m_bChallenge = false;

			m_campaignLevel = 0;

			m_mission = null;
			m_iCurMusic = 0;
			m_musicList = null;

			m_preview = preview;

			// Rebuilds the ranker list from the server rows; when ranker display is off or the
			// rows are empty, the list ends up empty but not null.
			ResetRanker(ranker);

			Me.AddPlayedMusic(_musicData.id);

			PriveRen.Network.GameNet.EnterPlay(_hashKey);

			Analytics.CustomEvent("play_enter", new Dictionary<string, object>
			{
			{ "gamemode", m_gameMode.ToString() },
			{ "musicid", m_curMusic.musicid },
			{ "noteid", m_curMusic.noteid }
			});
		}

		public static void InitBattle(bool bChallenge, PriveRen.Network.NetEventMatch matchData, List<Stone> stones)
		{
			m_gameMode = GameMode.BATTLE;

			// Built from the match ids rather than from Music and Note objects.
			m_curMusic = new PlayMusic(matchData.musicid, matchData.noteid);

			m_notePath = null;
			m_playkey = matchData.playkey;
			m_recordData = null;
			m_replayData = null;
			m_replayRanker = null;

			m_playUser = new PlayUser(Me.uid, Me.name, Me.nation, Me.singlePoint, Me.battlePoint, Me.image, stones);
			// The opponent gets the stones from its own stone slot in the match data.
			m_matchUser = new PlayUser(matchData.user.uid, matchData.user.name, matchData.user.nation, matchData.user.sp, matchData.user.bp, matchData.user.image, matchData.user.stoneslot);

			m_bEnterGame = true;
			m_bChallenge = bChallenge;

			m_campaignLevel = 0;

			m_mission = null;
			m_iCurMusic = 0;
			m_musicList = null;

			Me.AddPlayedMusic(matchData.musicid);
			// Registers the opponent's image URL; Clear removes it again through RemoveBindURL
			// when a match user is set.
			PhotoManager.AddBindURL(matchData.user.image);

			// Only battle mode also enters BattleNet, and it does so before GameNet.
			PriveRen.Network.BattleNet.EnterPlay();
			PriveRen.Network.GameNet.EnterPlay(matchData.playkey);

			Analytics.CustomEvent("play_enter", new Dictionary<string, object>
			{
			{ "gamemode", m_gameMode.ToString() },
			{ "musicid", m_curMusic.musicid },
			{ "noteid", m_curMusic.noteid }
			});
		}

		public static void InitAI(PriveRen.Network.NetEventMatch matchData, List<Stone> stones1P)
		{
			m_gameMode = GameMode.AI;

			m_curMusic = new PlayMusic(matchData.musicid, matchData.noteid);

			m_notePath = null;
			m_playkey = matchData.playkey;
			m_recordData = null;
			m_replayData = null;
			m_replayRanker = null;

			m_playUser = new PlayUser(Me.uid, Me.name, Me.nation, Me.singlePoint, Me.battlePoint, Me.image, stones1P);
			m_matchUser = new PlayUser(matchData.user.uid, matchData.user.name, matchData.user.nation, matchData.user.sp, matchData.user.bp, matchData.user.image, matchData.user.stoneslot);

			m_bEnterGame = true;
			m_bChallenge = false;

			m_campaignLevel = 0;

			m_mission = null;
			m_iCurMusic = 0;
			m_musicList = null;

			Me.AddPlayedMusic(matchData.musicid);
			PhotoManager.AddBindURL(matchData.user.image);

			PriveRen.Network.GameNet.EnterPlay(matchData.playkey);

			Analytics.CustomEvent("play_enter", new Dictionary<string, object>
			{
			{ "gamemode", m_gameMode.ToString() },
			{ "musicid", m_curMusic.musicid },
			{ "noteid", m_curMusic.noteid }
			});
		}

		public static void InitContest(string _hashKey, ContestType type, Festival.Stage curStage, List<int> nextStageList, Music _musicData, Note _noteData, List<Stone> _stones)
		{
			// The mode is FESTIVAL for every contest type; the type itself is kept in m_contest.
			m_gameMode = GameMode.FESTIVAL;
			
			m_curMusic = new PlayMusic(_musicData, _noteData);

			m_notePath = null;
			m_playkey = _hashKey;
			m_recordData = null;
			m_replayData = null;
			m_playUser = new PlayUser(Me.uid, Me.name, Me.nation, Me.singlePoint, Me.battlePoint, Me.image, _stones);
			m_matchUser = null;
			m_replayRanker = null;

			m_bEnterGame = true;
			m_bChallenge = false;

			m_campaignLevel = 0;

			m_mission = null;
			m_iCurMusic = 0;
			m_musicList = null;

			m_preview = false;

			m_contest = new ContestInfo();
			m_contest.type = type;
			m_contest.stage = curStage;
			// A null next-stage list becomes an empty list, so readers of contest.nextStage never
			// meet null.
			m_contest.nextStage = nextStageList != null ? nextStageList : new List<int>();

			PriveRen.Network.GameNet.EnterPlay(_hashKey);

			Analytics.CustomEvent("play_enter", new Dictionary<string, object>
			{
			{ "gamemode", m_gameMode.ToString() },
			{ "musicid", m_curMusic.musicid },
			{ "noteid", m_curMusic.noteid }
			});
		}

		public static void InitMission(string _hashKey, Mission _mission, bool _bClear, List<Stone> _stones)
		{
			m_gameMode = GameMode.MISSION;

			m_notePath = null;
			m_playkey = _hashKey;
			m_recordData = null;
			m_replayData = null;
			m_playUser = new PlayUser(Me.uid, Me.name, Me.nation, Me.singlePoint, Me.battlePoint, Me.image, _stones);
			m_matchUser = null;
			m_replayRanker = null;

			m_bEnterGame = true;
			m_bChallenge = false;

			m_campaignLevel = 0;

			m_mission = _mission;
			m_bMissionCleared = _bClear;
			m_iCurMusic = 0;

			// Copies the mission's music and note pairs into PlayMusic entries in the same order,
			// so index 0 is the first song played.
			List<Mission.MusicNote> musicNoteList = _mission.GetMusicNote();
			m_musicList = new List<PlayMusic>(musicNoteList.Count);

			for (int i = 0; i < musicNoteList.Count; i++)
			{
				m_musicList.Add(new PlayMusic(musicNoteList[i].music, musicNoteList[i].note));
			}

			// With an empty mission list, m_curMusic keeps whatever value it already had, and the
			// analytics event below reads from it.
			if (m_musicList.Count > 0)
			{
				m_curMusic = m_musicList[0];
			}

			PriveRen.Network.GameNet.EnterPlay(_hashKey);

			Analytics.CustomEvent("play_enter", new Dictionary<string, object>
			{
			{ "gamemode", m_gameMode.ToString() },
			{ "musicid", m_curMusic.musicid },
			{ "noteid", m_curMusic.noteid }
			});
		}

		/// <summary>
		/// This overload builds the replay data from a recording but leaves m_curMusic and
		/// m_playUser as they were; the analytics ids come from the recording instead.
		/// </summary>
		public static void InitReplay(Replay.RecordData recordData)
		{
			m_gameMode = GameMode.REPLAY;

			m_notePath = null;
			m_playkey = null;
			m_recordData = null;
			m_replayData = new Replay.ReplayData(recordData);
			m_matchUser = null;
			m_replayRanker = null;

			// Replay, tutorial and tool sessions set this to false, while live plays set it to
			// true.
			m_bEnterGame = false;

			m_bChallenge = false;

			m_campaignLevel = 0;

			m_mission = null;
			m_iCurMusic = 0;
			m_musicList = null;

			// No playkey is passed, and m_playkey stays null, so Clear does not call LeavePlay for
			// a replay.
			PriveRen.Network.GameNet.EnterPlay(null);

			Analytics.CustomEvent("play_enter", new Dictionary<string, object>
			{
			{ "gamemode", m_gameMode.ToString() },
			{ "musicid", recordData.musicID },
			{ "noteid", recordData.noteID }
			});
		}

		public static void InitReplay(PlayUser user, Replay.ReplayData replayData)
		{
			m_gameMode = GameMode.REPLAY;

			// The music is rebuilt from the replay's ids, and the given user becomes the player
			// whose run is shown.
			m_curMusic = new PlayMusic(replayData.musicID, replayData.noteID);

			m_notePath = null;
			m_playkey = null;
			m_recordData = null;
			m_replayData = replayData;
			m_playUser = user;
			m_matchUser = null;
			m_replayRanker = null;

			m_bEnterGame = false;

			m_bChallenge = false;

			m_campaignLevel = 0;

			m_mission = null;
			m_iCurMusic = 0;
			m_musicList = null;

			PriveRen.Network.GameNet.EnterPlay(null);

			Analytics.CustomEvent("play_enter", new Dictionary<string, object>
			{
			{ "gamemode", m_gameMode.ToString() },
			{ "musicid", replayData.musicID },
			{ "noteid", replayData.noteID }
			});
		}

		public static void InitTutorial()
		{
			m_gameMode = GameMode.TUTORIAL;

			// The tutorial uses an empty PlayMusic, so the analytics event reports 0 for both ids.
			m_curMusic = new PlayMusic();

			m_notePath = null;
			m_playkey = null;
			m_recordData = null;
			m_replayData = null;
			m_playUser = new PlayUser(Me.uid, Me.name, Me.nation, Me.singlePoint, Me.battlePoint, Me.image);
			m_matchUser = null;
			m_replayRanker = null;

			m_bEnterGame = false;
			m_bChallenge = false;

			m_campaignLevel = 0;

			m_mission = null;
			m_iCurMusic = 0;
			m_musicList = null;

			PriveRen.Network.GameNet.EnterPlay(null);

			Analytics.CustomEvent("play_enter", new Dictionary<string, object>
			{
			{ "gamemode", m_gameMode.ToString() },
			{ "musicid", 0 },
			{ "noteid", 0 }
			});
		}

		/// <summary>
		/// Editor-style play of a note file at a given path, with a fixed test user and the given
		/// stones; it sends no analytics event.
		/// </summary>
		public static void InitTool(string _notePath, List<Stone> _stones, bool halfMode)
		{
			m_gameMode = GameMode.TOOL;

			m_curMusic = new PlayMusic();

			m_notePath = _notePath;
			m_playkey = null;
			m_recordData = null;
			m_replayData = null;
			m_playUser = new PlayUser(0, "Tester", "KR", 0, 0, string.Empty, _stones);
			m_matchUser = null;
			m_replayRanker = null;

			m_bEnterGame = false;
			m_bChallenge = false;

			m_campaignLevel = 0;

			m_mission = null;
			m_iCurMusic = 0;
			m_musicList = null;
			m_halfMode = halfMode;

			PriveRen.Network.GameNet.EnterPlay(null);
		}

		/// <summary>
		/// 랭커가 시도한 플레이데이터로 교체한다. null을 넘기면 제거한다.
		/// </summary>
		public static void SetRankerData(int uid, Replay.ReplayData replayData)
		{
			// Only the first entry with a matching uid is changed. Removal is followed by break,
			// so the shifted list is not indexed again, and an unknown uid leaves the list as it
			// is.
			if (m_replayRanker != null)
			{
				for (int i = 0; i < m_replayRanker.Count; i++)
				{
					if (m_replayRanker[i].uid == uid)
					{
						if (replayData != null)
						{
							m_replayRanker[i].replayData = replayData;
						}
						else
						{
							m_replayRanker.RemoveAt(i);
						}
						break;
					}
				}
			}
		}

		public static void ClearReplayRanker()
		{
			if (m_replayRanker != null)
			{
				m_replayRanker.Clear();
			}
		}

		public static bool hasRanker
		{
			get
			{
				// True only with two or more rankers; a list holding a single entry counts as
				// having no rankers.
				return (m_replayRanker != null && m_replayRanker.Count > 1);
			}
		}

		public static List<PlayRanker> replayRanker
		{
			get
			{
				return m_replayRanker;
			}
		}

		private static void ResetRanker(string[][] ranker)
		{
			// 랭커 표시 옵션이 꺼져있거나 데이터가 없으면 리스트는 제거하고
			if (!Me.gameOption.singleRanker || ranker == null || ranker.Length == 0)
			{
				// An existing list is emptied and reused rather than replaced.
				if (m_replayRanker != null)
				{
					m_replayRanker.Clear();
				}
				else
				{
					m_replayRanker = new List<PlayRanker>(0);
				}
			}
			else
			{
				if (m_replayRanker != null)
				{
					m_replayRanker.Clear();
				}
				else
				{
					m_replayRanker = new List<PlayRanker>(5);
				}

				for (int i = 0; i < ranker.Length; i++)
				{
					PlayRanker info = new PlayRanker();

					// Each row must hold at least four strings, with numeric text in the first
					// two. For example, row "0" becomes ranking 1; text that is not a number makes
					// int.Parse throw.
					info.ranking = int.Parse(ranker[i][0]) + 1;	// 배열은 0부터 시작하므로 1을 더해준다.
					info.uid = int.Parse(ranker[i][1]);
					info.nickname = ranker[i][2];
					info.image = ranker[i][3];
					// Replays start empty and are filled in later through SetRankerData.
					info.replayData = null;
					info.isMe = false;

					m_replayRanker.Add(info);
				}
			}
		}

		/// <summary>
		/// A retry keeps the current music, user and record state and only swaps in a new playkey
		/// and ranker list; EnterPlay is not called again here.
		/// </summary>
		public static void RetrySingle(string playkey, string[][] ranker)
		{
			m_playkey = playkey;
			ResetRanker(ranker);
		}

		public static bool NextMusic()
		{
			// With three musics and the index at 2, the check 3 < 3 fails, so the method returns
			// false and leaves the current music unchanged.
			if (m_musicList != null && m_iCurMusic + 1 < m_musicList.Count)
			{
				++m_iCurMusic;
				m_curMusic = m_musicList[m_iCurMusic];
				return true;
			}
			return false;
		}

		public static void FirstMusic()
		{
			// Only the null check is made here, so an empty list would make the index 0 read
			// throw.
			if (m_musicList != null)
			{
				m_iCurMusic = 0;
				m_curMusic = m_musicList[m_iCurMusic];
			}
		}

		public static void Clear()
		{
			// Nothing is saved to lastInfo when no session was active.
			if (m_gameMode != GameMode.NONE)
			{
                if (m_matchUser != null)
                {
                    PhotoManager.RemoveBindURL(m_matchUser.image);
                }

                if (m_curMusic != null)
                {
                    m_lastInfo.gameMode = m_gameMode;
                    // Mission sessions always save ids of 0, because a mission spans several
                    // songs; a missing music or note also gives 0.
                    m_lastInfo.musicID = (m_curMusic.music != null && m_gameMode != GameMode.MISSION) ? m_curMusic.music.id : 0;
                    m_lastInfo.noteID = (m_curMusic.note != null && m_gameMode != GameMode.MISSION) ? m_curMusic.note.noteid : 0;
					m_lastInfo.campaignLevel = m_campaignLevel;
					m_lastInfo.isChallenge = m_bChallenge;
					// A stage id is saved only for festival mode with contest info present; every
					// other case saves 0.
					m_lastInfo.festivalStageID = (m_gameMode == GameMode.FESTIVAL && m_contest != null) ? m_contest.stage.id : 0;
					m_lastInfo.mission = m_mission;
				}
			}

			// LeavePlay runs only when a playkey was set, which leaves out replay, tutorial and
			// tool sessions.
			if (!string.IsNullOrEmpty(m_playkey))
			{
				PriveRen.Network.GameNet.LeavePlay();
			}

			// Every session field is reset here, including those that some Init methods skip,
			// while m_lastInfo keeps the values saved above.
			m_gameMode = GameMode.NONE;
			m_curMusic = null;
			m_notePath = null;
			m_recordData = null;
			m_replayData = null;
			m_playkey = null;
			m_playUser = null;
			m_matchUser = null;
			m_replayRanker = null;

			m_bEnterGame = false;
			m_bChallenge = false;

			m_campaignLevel = 0;

			m_mission = null;
			m_bMissionCleared = false;
			m_iCurMusic = 0;
			m_musicList = null;

			m_preview = false;
			m_halfMode = false;

			m_contest = null;
		}
	}
}
