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
		public const int ReqConnect = 0, AckConnect = 1, Loading = 2, LoadComplete = 4, Ready = 6, Score = 7, UseStone = 8, Miss = 10,
			ActivePassive = 11, PlayEnd = 13, PlayComplete = 14, PlayFailed = 15, PlayLeave = 16, Result = 17, AckResult = 18;

		public int uid;
		public Dictionary<string, object> match;
		public Dictionary<string, object> challenge;
		public int refused = -1;
		public bool cancelled;
		public readonly List<int> syncs = new List<int>();
		public readonly List<List<object>> values = new List<List<object>>();	// the values of each score-carrying sync
		public PlayResult result = new PlayResult { finish = true };	// sent when the game sends its own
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
			m_game.Socket.On("event_cancelChallenge", (s, p, a) => cancelled = true);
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

		// Joins the battle room of its event_match and goes along with the game: connected, loaded and ready when it is,
		// its result for the game's.
		public void EnterBattle()
		{
			m_battle = Open((string)match["addr"], new ObservableDictionary<string, string> { { "roomid", (string)match["roomid"] }, { "uid", uid.ToString() } });
			m_battle.Socket.On("event_sync", (s, p, a) =>
			{
				int method = Convert.ToInt32(a[0]);
				syncs.Add(method);
				values.Add(a.Length > 1 ? a[1] as List<object> : null);
				if (method == ReqConnect) Sync(AckConnect);
				if (method == LoadComplete) { Sync(Loading, 100); Sync(LoadComplete); }
				if (method == Ready) Sync(Ready);
				if (method == Result) { Sync(AckResult); Sync(Result, result.ToBytes()); }
			});
			m_battle.Open();
		}

		// Its play as the game hears it: score, HP, MP and what goes with them.
		public void Play(int method, params object[] values)
		{
			Sync(method, new List<object>(values));
		}

		// Leaves the battle (its connection closed).
		public void LeaveBattle()
		{
			m_battle.Close();
			m_battle = null;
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

	// The player and the rival (with these stones of its own, by uid) ask for a match in the easy arena; both join the room.
	static void MatchRival(Rival rival, List<object> stones)
	{
		TestGame.Do("call UIBattleMode.OnButtonAutoMatch", "call UIBattleArena.OnButtonEasy");
		Assert.True(TestGame.StepUntil(() => Me.status == UserStatus.Busy, 5f));
		TestGame.StepUntil(() => false, 0.5f);
		Assert.Equal(0, rival.Request("match", new Dictionary<string, object> { { "noteid", 0 }, { "stoneslot", stones } }));
		Assert.True(TestGame.StepUntil(() => rival.match != null && BattleNet.isConnect), "both get event_match, the game joins the room");
		rival.EnterBattle();
		Assert.True(TestGame.StepUntil(() => EngineLoop.activeScene == "PlayScene"), "the battle's play scene loads");
	}

	static UINoteManager notes { get { return UIPlaySceneManager.instance.noteManager; } }

	[Fact]
	public void TwoPlayersMatchInAnArenaAndConnectToTheBattleRoom()
	{
		EnterBattleMode();
		var rival = new Rival(Unique("Rival"));
		try
		{
			MatchRival(rival, new List<object>());
			Assert.Equal(GameMode.BATTLE, PlayInfo.gameMode);
			Assert.Equal(rival.uid, PlayInfo.matchUser.uid);
		}
		finally
		{
			rival.Close();
			LeavePlay();
		}
	}

	[Fact]
	public void TwoPlayersPlayTheChartInSyncAndTheWinnerGetsBattlePointsGoldAndANewGrade()
	{
		TestServer.Restart(new Dictionary<string, string> { { "START_BP", "95" } });	// a new player 5 BP short of Bronze 2
		EnterBattleMode();
		var rival = new Rival(Unique("Rival"));
		var received = new List<Stone>();
		Action<Stone> onReceive = stone => received.Add(stone);
		try
		{
			MatchRival(rival, new List<object> { 2 });	// its second starter stone, a meteor
			Assert.True(TestGame.StepUntil(() => notes.isPlaying), "both loaded and got ready, the song starts");
			int bp = Me.battlePoint, gold = Me.gold;

			// the rival's score, HP and MP, its stone and its passive reach the game and its HUD of the other player
			PlayScore.onReceiveStoneEvent += onReceive;
			rival.Play(Rival.Score, 1000, 40f, 10f);
			rival.Play(Rival.UseStone, 1000, 40f, 0f, 0);
			rival.Play(Rival.ActivePassive, 1000, 40f, 0f, (int)SecondaryAttribute.PassiveCapsule, 3);
			var other = Active<UIPlayBattleUser2P>();
			Assert.True(TestGame.StepUntil(() => PlayInfo.matchUser.battleResult.score == 1000 && received.Count == 1 && other.userBuff.passiveCapsule.Count == 3));
			Assert.True(other.Score >= 1000);
			Assert.Same(PlayInfo.matchUser.stones[0], received[0]);

			// the player plays the song through; the game's score goes to the rival as it plays, the final one at its end
			rival.result = new PlayResult { finish = true, score = 1000 };
			PlayTests.TouchOnTime();
			rival.Sync(Rival.PlayComplete);
			Assert.Contains(Rival.Score, rival.syncs);
			Assert.True(TestGame.StepUntil(() => rival.syncs.Contains(Rival.PlayEnd)));
			Assert.Equal(notes.playScore.nScore, Convert.ToInt32(rival.values[rival.syncs.LastIndexOf(Rival.PlayEnd)][0]));

			// both results exchanged, UIResultBattleComplete saves the win (saveMatch): arena reward, one grade up
			Assert.True(TestGame.StepUntil(() => PlayInfo.bEnterGame == false), "the result screen saves the match");
			Assert.Equal(1, Me.battleRecord.win);
			var complete = Active<UIResultBattleComplete>();
			Assert.True(TestGame.StepUntil(() => complete.user1P.winObject.activeSelf && complete.user2P.loseObject.activeSelf));
			Assert.Equal(bp + 10, Me.battlePoint);
			Assert.Equal(gold + 100, Me.gold);
			Assert.Equal(BattleGrade.Type.Bronze, new BattleGrade(Me.battlePoint).type);
			Assert.Equal(2, new BattleGrade(Me.battlePoint).level);
		}
		finally
		{
			PlayScore.onReceiveStoneEvent -= onReceive;
			rival.Close();
			LeavePlay();
			TestServer.Restart();
		}
	}

	[Fact]
	public void WhenTheOtherPlayerLeavesMidPlayTheBattleEndsInAWin()
	{
		EnterBattleMode();
		var rival = new Rival(Unique("Rival"));
		try
		{
			MatchRival(rival, new List<object>());
			Assert.True(TestGame.StepUntil(() => notes.isPlaying));
			rival.LeaveBattle();
			Assert.True(TestGame.StepUntil(() => PlayInfo.matchUser.isBattleOnline == false), "event_disconnect: the other is offline");
			Assert.True(TestGame.StepUntil(() => PlayInfo.bEnterGame == false, 30f), "past the time-out the battle ends and is saved");
			Assert.False(notes.isPlaying);
			Assert.True(Active<UIResultBattleStop>().user1P.winObject.activeSelf);
		}
		finally
		{
			rival.Close();
			LeavePlay();
		}
	}

	[Fact]
	public void TheHistoryListsThePastMatchesAndTheBattleRankingCountsTheWin()
	{
		EnterBattleMode();
		string name = Unique("Rival");
		var rival = new Rival(name);
		try
		{
			// the rival fails at once: the game's UIResultBattleStop saves a win
			MatchRival(rival, new List<object>());
			Assert.True(TestGame.StepUntil(() => notes.isPlaying));
			rival.result = new PlayResult { finish = false, score = 1234 };
			rival.Sync(Rival.PlayFailed);
			Assert.True(TestGame.StepUntil(() => PlayInfo.bEnterGame == false), "saved");
			Assert.True(Active<UIResultBattleStop>().user1P.winObject.activeSelf);
			TestGame.Do("call UIPlaySceneManager.OnButtonExit");
			Assert.True(TestGame.StepUntil(() => Active<UIBattleMode>() != null), "back on the battle screen");
			TestGame.StepUntil(() => false, 0.6f);

			TestGame.Do("call UIBattleMode.OnButtonHistory");
			var labels = new System.IO.StringWriter();
			Assert.True(TestGame.StepUntil(() =>
			{
				labels.GetStringBuilder().Clear();
				GameHost.Execute("labels", labels);
				return labels.ToString().Contains("[name] " + name);
			}), "getMatchLog lists the match");
			Assert.Contains("[score] 1,234", labels.ToString());
			TestGame.Do("call UIBattleHistory.OnButtonClose");

			TestGame.Do("call UIBattleMode.OnButtonRanking");
			var panel = Active<UIRankingPanel>();
			UIToggle.current = panel.toggleBattle;	// the battle tab's toggle, on
			panel.OnToggleBattleAll();
			var ranking = panel.battleAll;
			Assert.True(TestGame.StepUntil(() => ranking.labelRanking.text.StartsWith("[i]")), "getBattleRanking ranks the player");
			Assert.Equal(string.Format("[i]{0:N0}", Me.battlePoint), ranking.labelBP.text);
		}
		finally
		{
			rival.Close();
			LeavePlay();
		}
	}

	[Fact]
	public void AChallengeNobodyAnswersLapsesForTheSender()
	{
		EnterBattleMode();
		var rival = new Rival(Unique("Friend"));
		try
		{
			SendChallenge(rival);
			var request = Active<UIChallengeRequest>();
			Assert.True(request.waitingObject.activeSelf);
			Assert.True(TestGame.StepUntil(() => rival.cancelled, 40f), "the request lapses: cancelChallenge");
			PressOK(request);
			Assert.True(TestGame.StepUntil(() => request.gameObject.activeSelf == false && Me.status == UserStatus.StandBy), "the sender is told and free again");
		}
		finally
		{
			rival.Close();
		}
	}

	// The battle screen's friendly battle: the rival, a follower, tapped in its list (getFollowers); then "challenge" with a
	// NORMAL song of the player's choice and no stones.
	static void SendChallenge(Rival rival)
	{
		Assert.Equal(0, rival.Request("following", new Dictionary<string, object> { { "uid", Me.uid } }));
		TestGame.Do("call UIBattleMode.OnButtonFriendlyOpen");
		Assert.True(TestGame.StepUntil(() => Active<UIBattleFriendListItem>() != null), "the rival is listed");
		TestGame.Do("call UIBattleFriendListItem.OnClick", "call UIChallengeRequest.OnButtonSelectMusic", "call UIChallengeSelectMusic.OnToggleNormal", "wait 0.3",
			"call UIChallengeMusicItem#1.OnClick", "call UIChallengeSelectMusic.OnButtonSelect", "call UIChallengeRequest.OnButtonChallenge");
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
			var challenger = (Dictionary<string, object>)rival.challenge["user"];
			Assert.Equal(Me.uid, Convert.ToInt32(challenger["uid"]));
			Assert.Equal((1, (int)MusicMode.NORMAL), (Convert.ToInt32(challenger["musicid"]), Convert.ToInt32(challenger["noteid"])));	// the song chosen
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

	// On a NORMAL chart a player who touches nothing runs out of HP at the 25th miss (40 HP each of 1,000): the battle stops
	// and only the stopped result shows (no counters of a completed one, no rank or BP in a challenge).
	[Fact]
	public void AChallengedPlayerAcceptsAndTheBattleStarts()
	{
		EnterBattleMode();
		var rival = new Rival(Unique("Friend"));
		try
		{
			Assert.Equal(0, rival.Request("requestChallenge", new Dictionary<string, object> { { "uid", Me.uid }, { "musicid", 1 }, { "noteid", (int)MusicMode.NORMAL }, { "stoneslot", new List<object>() } }));
			Assert.True(TestGame.StepUntil(() => Active<UIChallengeNew>() != null), "the challenge shows");
			TestGame.Do("call UIChallengeNew.OnButtonAccept");
			PressOK(Active<UIChallengeNew>());
			Assert.True(TestGame.StepUntil(() => rival.match != null && BattleNet.isConnect), "both get event_match, the game joins the room");
			rival.EnterBattle();
			Assert.True(TestGame.StepUntil(() => EngineLoop.activeScene == "PlayScene"), "the battle's play scene loads");
			Assert.Equal(GameMode.BATTLE, PlayInfo.gameMode);
			Assert.True(PlayInfo.isChallenge);

			rival.result = new PlayResult { finish = false };
			Assert.True(TestGame.StepUntil(() => rival.syncs.Contains(Rival.PlayFailed), 30f), "the player dies");
			Assert.Equal(25, notes.playScore.nMiss);
			rival.Sync(Rival.PlayFailed);
			Assert.True(TestGame.StepUntil(() => Active<UIResultBattleStop>()?.user1P.drawObject.activeSelf == true), "both died: a draw");
			var labels = new System.IO.StringWriter();
			GameHost.Execute("labels", labels);
			Assert.Contains("[difficulty] NORMAL Lv.4", labels.ToString());
			Assert.DoesNotContain("[miss]", labels.ToString());
			Assert.DoesNotContain("[userRanking]", labels.ToString());	// a challenge's result ranks nothing
		}
		finally
		{
			rival.Close();
			LeavePlay();
		}
	}

	// A challenge that comes during a play that takes one (the tutorial again, from the options) shows over it (UIPlayPopup);
	// accepted, the play ends for the challenge scene, which joins the battle room.
	[Fact]
	public void AChallengeAcceptedDuringATutorialLeadsThroughTheChallengeSceneToTheBattle()
	{
		EnterBattleMode();
		var rival = new Rival(Unique("Friend"));
		try
		{
			TestGame.Do("call UIMainPopup.OpenOption", "call UIGameOptions.OnButtonTutorial");
			Active<UIGameOptions>().msgboxTutorial.OnButtonOK();
			Assert.True(TestGame.StepUntil(() => Active<UIPlaySceneManager>() != null && PlayInfo.gameMode == GameMode.TUTORIAL), "the tutorial plays");
			Assert.Equal(0, rival.Request("requestChallenge", new Dictionary<string, object> { { "uid", Me.uid }, { "musicid", 0 }, { "noteid", 0 }, { "stoneslot", new List<object>() } }));
			Assert.True(TestGame.StepUntil(() => Active<UIChallengeNew>() != null), "the challenge shows");
			var challenge = Active<UIChallengeNew>();
			TestGame.Do("call UIChallengeNew.OnButtonAccept");
			UnityEngine.Object.FindObjectsOfType<UIMessageBox>().Last(b => b.isActiveAndEnabled && b.transform.parent == challenge.transform).OnButtonOK();	// no stones
			Assert.True(TestGame.StepUntil(() => EngineLoop.activeScene == "ChallengeScene"), "the play ends for the challenge scene");
			Assert.True(TestGame.StepUntil(() => rival.match != null), "both get event_match");
			rival.EnterBattle();
			Assert.True(TestGame.StepUntil(() => Active<UIPlaySceneManager>() != null && PlayInfo.gameMode == GameMode.BATTLE), "the battle's play scene loads");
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
		Assert.Contains("[userWins] " + Me.battleRecord.win, labels.ToString());

		TestGame.Do("call UIBattleGradeButton.OnClick");	// a tap on the player's grade
		var info = Active<UIBattleGradeInfo>();
		Assert.NotNull(info);
		for (int grade = 1; grade <= 7; grade++)
			Assert.Equal(GameApp.gradeTable.GetPoint(grade, 1).ToString("N0"), info.labelPoint[grade - 1].text);

		TestGame.Do("call UIBattleGradeInfo.OnButtonClose", "call UIBattleMode.OnButtonAutoMatch", "call UIBattleArena.OnButtonNormal");	// a locked arena
		labels.GetStringBuilder().Clear();
		GameHost.Execute("labels", labels);
		Assert.Contains("[labelMessage] The NORMAL arena opens when the EASY arena is open and", labels.ToString());
	}

	[Fact]
	public void WithNobodyWaitingAnAIMatchIsPlayedToTheResult()
	{
		EnterBattleMode();
		TestGame.Do("call UIBattleMode.OnButtonAutoMatch", "call UIBattleArena.OnButtonEasy");
		Assert.True(TestGame.StepUntil(() => EngineLoop.activeScene == "PlayScene", 20f), "after the wait an AI match starts");
		Assert.Equal(GameMode.AI, PlayInfo.gameMode);
		Assert.Equal(0, PlayInfo.matchUser.uid);
		// the computer (UIPlayAIUser2P with its AIPlayer) plays the other side; the player touches nothing and loses
		Assert.True(TestGame.StepUntil(() => UIPlaySceneManager.instance != null && notes.isPlaying));
		var ai = Active<UIPlayAIUser2P>();
		Assert.True(TestGame.StepUntil(() => PlayInfo.bEnterGame == false, 60f), "the result saves the match");
		Assert.True(PlayInfo.matchUser.battleResult.score > 0);
		Assert.InRange(ai.Score - PlayInfo.matchUser.battleResult.score, 0, 1);
		var counts = PlayInfo.matchUser.battleResult;	// every note judged once by the computer, a long or link note too
		Assert.Equal(PlayInfo.curMusic.noteTrack.noteCount, counts.great + counts.cool + counts.good + counts.bad + counts.miss);
		Assert.True(TestGame.StepUntil(() => Active<UIResultBattleComplete>()?.user1P.loseObject.activeSelf == true || Active<UIResultBattleStop>()?.user1P.loseObject.activeSelf == true));	// when the score has counted up
		LeavePlay();
	}

	// UIResultBattleStop's decision: a player who died or left loses to one who did not (both: a draw); two who
	// finished are decided by score.
	[Theory]
	[InlineData(true, false, true, false, 0, 0, WinnerType.Draw)]
	[InlineData(false, true, true, false, 0, 0, WinnerType.Draw)]
	[InlineData(false, false, true, false, 100, 0, WinnerType.WinnerUser)]
	[InlineData(false, false, false, true, 100, 0, WinnerType.WinnerUser)]
	[InlineData(true, false, false, false, 500, 0, WinnerType.WinnerMatch)]
	[InlineData(false, true, false, false, 500, 0, WinnerType.WinnerMatch)]
	[InlineData(false, false, false, false, 500, 500, WinnerType.Draw)]
	[InlineData(false, false, false, false, 501, 500, WinnerType.WinnerUser)]
	[InlineData(false, false, false, false, 499, 500, WinnerType.WinnerMatch)]
	public void TheStoppedBattleIsWonByWhoStayedAliveOrScoredMore(bool userDie, bool userLeave, bool otherDie, bool otherLeave, int userScore, int otherScore, WinnerType winner)
	{
		var user = new BattleNet.UserStatus { isDie = userDie, isLeave = userLeave };
		var other = new BattleNet.UserStatus { isDie = otherDie, isLeave = otherLeave };
		user.result = new PlayResult { finish = !userDie && !userLeave, score = userScore };
		other.result = new PlayResult { finish = !otherDie && !otherLeave, score = otherScore };
		var playInfo = typeof(PlayInfo);
		var flags = System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic;
		playInfo.GetField("m_playUser", flags).SetValue(null, new PlayUser(1, "A", "KR", 0, 0, ""));
		playInfo.GetField("m_matchUser", flags).SetValue(null, new PlayUser(2, "B", "US", 0, 0, ""));
		PlayInfo.playUser.SetBattleUser(user);
		PlayInfo.matchUser.SetBattleUser(other);
		var check = typeof(UIResultBattleStop).GetMethod("CheckResultStatus", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);
		var stop = (UIResultBattleStop)System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(typeof(UIResultBattleStop));
		Assert.Equal((int)winner, (int)check.Invoke(stop, null));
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
