using System;
using System.Collections.Generic;
using System.Linq;
using BestHTTP.SocketIO;
using PlatformSupport.Collections.ObjectModel;
using PriveRen;
using PriveRen.Network;
using UnityEngine;
using Xunit;

[Collection("engine")]
public class BattleTests
{
	// The other player: a second account on the game endpoint and, once matched, on the battle endpoint, spoken to as
	// the game's BattleNet speaks (sync method numbers of BattleNet.SyncMethod). Its callbacks run in the engine's frames.
	sealed class Rival
	{
		public const int ReqConnect = 0, AckConnect = 1, LoadComplete = 4, Ready = 6, Score = 7, PlayComplete = 14, PlayLeave = 16, Result = 17, AckResult = 18;

		public int uid;
		public Dictionary<string, object> match;
		public Dictionary<string, object> challenge;
		public int refused = -1;
		public readonly List<int> syncs = new List<int>();
		SocketManager m_game, m_battle;

		public Rival(string name)
		{
			string id = Guid.NewGuid().ToString("N");
			m_game = Open(TestServer.url, new ObservableDictionary<string, string> { { "linkcode", "NO" }, { "linkid", id }, { "uuid", id } });
			m_game.Socket.On("login", (s, p, a) =>
			{
				if (Convert.ToInt32(a[0]) == 1)
					Request("createUser", new Dictionary<string, object> { { "name", name }, { "nation", "US" }, { "image", "color1" }, { "uuid", id },
						{ "link", new Dictionary<string, object> { { "linkcode", "NO" }, { "linkid", id }, { "linkdata", "" } } } });
				else
					uid = Convert.ToInt32(((Dictionary<string, object>)((Dictionary<string, object>)a[1])["profile"])["uid"]);
			});
			m_game.Socket.On("event_match", (s, p, a) => match = (Dictionary<string, object>)a[0]);
			m_game.Socket.On("event_requestChallenge", (s, p, a) => challenge = (Dictionary<string, object>)a[0]);
			m_game.Socket.On("event_refuseChallenge", (s, p, a) => refused = Convert.ToInt32(((Dictionary<string, object>)a[0])["status"]));
			m_game.Open();
			Assert.True(TestGame.StepUntil(() => uid != 0), "the rival logs in");
		}

		static SocketManager Open(string url, ObservableDictionary<string, string> query)
		{
			var options = new SocketOptions { AutoConnect = false, AdditionalQueryParams = query, ConnectWith = BestHTTP.SocketIO.Transports.TransportTypes.WebSocket };
			return new SocketManager(new Uri(url + "/socket.io/"), options);
		}

		public int Request(string method, object param)
		{
			int result = -1;
			m_game.Socket.Emit(method, (s, p, a) => result = Convert.ToInt32(a[0]), param ?? new Dictionary<string, object>());
			TestGame.StepUntil(() => result != -1, 5f);
			return result;
		}

		// Joins the battle room of its event_match and answers the game's connection requests.
		public void EnterBattle()
		{
			m_battle = Open((string)match["addr"], new ObservableDictionary<string, string> { { "roomid", (string)match["roomid"] }, { "uid", uid.ToString() } });
			m_battle.Socket.On("event_sync", (s, p, a) =>
			{
				int method = Convert.ToInt32(a[0]);
				syncs.Add(method);
				if (method == ReqConnect) Sync(AckConnect);
				if (method == Result) Sync(AckResult);
			});
			m_battle.Open();
		}

		public void Sync(params object[] args)
		{
			m_battle.Socket.Emit("sync", args);
		}

		public void Close()
		{
			m_battle?.Close();
			m_game.Close();
		}
	}

	static T Active<T>() where T : Behaviour
	{
		return UnityEngine.Object.FindObjectsOfType<T>().FirstOrDefault(b => b.isActiveAndEnabled);
	}

	// OK on the message box that this panel opened (the "no stones" question, a refusal, ...).
	static void PressOK(Component panel)
	{
		var box = UnityEngine.Object.FindObjectsOfType<UIMessageBox>().Last(b => b.isActiveAndEnabled && b.transform.parent == panel.transform);
		box.OnButtonOK();
		TestGame.StepUntil(() => false, 0.2f);
	}

	// The player leaves the play scene (its exit button), so that the next test finds it free.
	static void LeavePlay()
	{
		if (Active<UIPlaySceneManager>() == null) return;
		TestGame.Do("call UIPlaySceneManager.OnButtonExit");
		TestGame.StepUntil(() => Active<UIMainSceneManager>() != null);
	}

	static string Unique(string name)
	{
		return name + Guid.NewGuid().ToString("N").Substring(0, 6);
	}

	// A player in the main menu's battle screen (enterMatch fills its record): a new account past the tutorial, or the
	// account that this process's device already has.
	static void EnterBattleMode()
	{
		TestGame.Start();
		TestGame.StepUntil(() => Active<UICreateAccount>() != null || Active<UIMainSceneManager>() != null);
		if (Active<UICreateAccount>() != null)
		{
			TestGame.Do("type " + Unique("Player"), "call UICreateAccount.OnCountrySelected Country KR", "call UICreateAccount.OnButtonRegister");
			Assert.True(TestGame.StepUntil(() => Active<UIPlaySceneManager>() != null), "the tutorial starts");
			TestGame.Do("call UIPlaySceneManager.OnButtonExit");
		}
		// the main menu shows once the album art is loaded (or goes on to the battle screen if a battle was played last)
		Assert.True(TestGame.StepUntil(() => Active<UIMainMode>() != null || Active<UIBattleMode>() != null), "the main menu opens");
		TestGame.StepUntil(() => false, 0.6f);	// its opening tween
		if (Active<UIBattleMode>() == null) TestGame.Do("call UIMainSceneManager.OpenBattleMode");
		Assert.True(TestGame.StepUntil(() => Me.battleRecord.isInitialized && Active<UIBattleMode>() != null), "the battle screen opens");
		// its prefab's own tween player (the stand-in's blank one is shared with the main menu, hidden under it)
		var mode = Active<UIBattleMode>();
		if (mode.tweenPlayer.transform.parent != mode.transform)
		{
			var player = new GameObject("tweenPlayer");
			player.transform.parent = mode.transform;
			mode.tweenPlayer = player.AddComponent<STweenPlayer>();
			mode.tweenPlayer.tweeners = new STween[0];
		}
		TestGame.StepUntil(() => false, 0.3f);	// the battle screen's opening tween
	}

	[Fact]
	public void TwoPlayersMatchInAnArenaAndConnectToTheBattleRoom()
	{
		EnterBattleMode();
		var rival = new Rival(Unique("Rival"));
		try
		{
			TestGame.Do("call UIBattleMode.OnButtonAutoMatch", "call UIBattleArena.OnButtonEasy");
			Assert.True(TestGame.StepUntil(() => Me.status == UserStatus.Busy, 5f));
			TestGame.StepUntil(() => false, 0.5f);
			Assert.Equal(0, rival.Request("match", new Dictionary<string, object> { { "noteid", 0 }, { "stoneslot", new List<object>() } }));
			Assert.True(TestGame.StepUntil(() => rival.match != null && BattleNet.isConnect), "both get event_match, the game joins the room");
			rival.EnterBattle();
			Assert.True(TestGame.StepUntil(() => EngineLoop.activeScene == "PlayScene"), "the battle's play scene loads");
			Assert.Equal(GameMode.BATTLE, PlayInfo.gameMode);
			Assert.Equal(rival.uid, PlayInfo.matchUser.uid);
		}
		finally
		{
			rival.Close();
			LeavePlay();
		}
	}

	// The friend list's challenge button (UIMainPopup.OpenChallengeRequest) on the rival, then "challenge" with no stones.
	static void SendChallenge(Rival rival)
	{
		UISceneManager.popMgr.OpenChallengeRequest(rival.uid, "Rival", "US", 0, 0, "");
		TestGame.Do("call UIChallengeRequest.OnButtonChallenge");
		PressOK(Active<UIChallengeRequest>());
		Assert.True(TestGame.StepUntil(() => rival.challenge != null), "the friend gets event_requestChallenge");
	}

	[Fact]
	public void AChallengedFriendRefusesAndAChallengeIsCancelled()
	{
		EnterBattleMode();
		var rival = new Rival(Unique("Friend"));
		try
		{
			SendChallenge(rival);
			Assert.Equal(Me.uid, Convert.ToInt32(((Dictionary<string, object>)rival.challenge["user"])["uid"]));
			Assert.Equal(0, rival.Request("refuseChallenge", new Dictionary<string, object> { { "status", (int)UserStatus.Refuse } }));
			var request = Active<UIChallengeRequest>();
			Assert.True(TestGame.StepUntil(() => request.challengeButtonObject.activeSelf), "the sender sees the refusal");
			PressOK(request);

			rival.challenge = null;
			TestGame.Do("call UIChallengeRequest.OnButtonChallenge");
			PressOK(request);
			Assert.True(TestGame.StepUntil(() => rival.challenge != null && request.waitingObject.activeSelf));
			TestGame.Do("call UIChallengeRequest.OnButtonCancelChallenge");
			Assert.True(TestGame.StepUntil(() => request.challengeButtonObject.activeSelf), "cancelled, the challenge button is back");
			Assert.NotEqual(0, rival.Request("acceptChallenge", new Dictionary<string, object> { { "stoneslot", new List<object>() } }));
			TestGame.Do("call UIChallengeRequest.OnButtonClose");
			Assert.True(TestGame.StepUntil(() => Me.status == UserStatus.StandBy));
		}
		finally
		{
			rival.Close();
			LeavePlay();
		}
	}

	[Fact]
	public void AChallengedPlayerAcceptsAndTheBattleStarts()
	{
		EnterBattleMode();
		var rival = new Rival(Unique("Friend"));
		try
		{
			Assert.Equal(0, rival.Request("requestChallenge", new Dictionary<string, object> { { "uid", Me.uid }, { "musicid", 0 }, { "noteid", 0 }, { "stoneslot", new List<object>() } }));
			Assert.True(TestGame.StepUntil(() => Active<UIChallengeNew>() != null), "the challenge shows");
			TestGame.Do("call UIChallengeNew.OnButtonAccept");
			PressOK(Active<UIChallengeNew>());
			Assert.True(TestGame.StepUntil(() => rival.match != null && BattleNet.isConnect), "both get event_match, the game joins the room");
			rival.EnterBattle();
			Assert.True(TestGame.StepUntil(() => EngineLoop.activeScene == "PlayScene"), "the battle's play scene loads");
			Assert.Equal(GameMode.BATTLE, PlayInfo.gameMode);
			Assert.True(PlayInfo.isChallenge);
		}
		finally
		{
			rival.Close();
			LeavePlay();
		}
	}

	[Fact]
	public void TheBattleScreenShowsTheRecordAndTheGradeInfoTheBattlePointsOfEachGrade()
	{
		EnterBattleMode();
		var labels = new System.IO.StringWriter();
		GameHost.Execute("labels", labels);
		Assert.Contains("[userArena] EASY", labels.ToString());
		Assert.Contains("[userWins] 0", labels.ToString());

		UISceneManager.popMgr.OpenGradeInfo();
		var info = Active<UIBattleGradeInfo>();
		Assert.NotNull(info);
		for (int grade = 1; grade <= 7; grade++)
			Assert.Equal(GameApp.gradeTable.GetPoint(grade, 1).ToString("N0"), info.labelPoint[grade - 1].text);
	}

	[Fact]
	public void WithNobodyWaitingAnAIMatchIsPlayed()
	{
		EnterBattleMode();
		TestGame.Do("call UIBattleMode.OnButtonAutoMatch", "call UIBattleArena.OnButtonEasy");
		Assert.True(TestGame.StepUntil(() => EngineLoop.activeScene == "PlayScene", 20f), "after the wait an AI match starts");
		Assert.Equal(GameMode.AI, PlayInfo.gameMode);
		Assert.Equal(0, PlayInfo.matchUser.uid);
		LeavePlay();
	}

	[Theory]
	[InlineData(-1, BattleGrade.Type.None, 0)]
	[InlineData(0, BattleGrade.Type.Bronze, 1)]
	[InlineData(299, BattleGrade.Type.Bronze, 3)]
	[InlineData(300, BattleGrade.Type.Silver, 1)]
	[InlineData(5499, BattleGrade.Type.Master, 3)]
	[InlineData(7000, BattleGrade.Type.Legend, 3)]
	[InlineData(100000, BattleGrade.Type.Legend, 3)]
	public void TheGradeComesFromTheBattlePoints(int bp, BattleGrade.Type type, int level)
	{
		if (GameApp.gradeTable == null) EnterBattleMode();
		var grade = new BattleGrade(bp);
		Assert.Equal(type, grade.type);
		Assert.Equal(level, grade.level);
		Assert.True(new BattleGrade(bp) < new BattleGrade(Math.Max(bp + 1, 0) + 300) || type == BattleGrade.Type.Legend);
	}
}
