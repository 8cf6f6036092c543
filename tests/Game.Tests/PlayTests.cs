using System;
using System.Collections.Generic;
using System.Linq;
using PriveRen;
using PriveRen.Network;
using PriveRen.Notes;
using PriveRen.Replay;
using UnityEngine;
using Xunit;
using Xunit.Abstractions;

[Collection("engine")]
public class PlayTests
{
	readonly ITestOutputHelper m_out;

	public PlayTests(ITestOutputHelper output)
	{
		m_out = output;
	}

	// The game's device id is the same for every test: a fresh server, so that this guest is new (it stays logged in).
	static void NewAccount(string name)
	{
		TestServer.Restart();
		TestGame.CreateAccount(name + Environment.TickCount % 100000);
	}

	static T Shown<T>() where T : Behaviour => UnityEngine.Object.FindObjectsOfType<T>().FirstOrDefault(b => b.isActiveAndEnabled);
	static string Labels() { var w = new System.IO.StringWriter(); GameHost.Execute("labels", w); return w.ToString(); }

	static UIPlaySceneManager scene { get { return UIPlaySceneManager.instance; } }
	static UINoteManager notes { get { return UIPlaySceneManager.instance.noteManager; } }

	// A new account, its tutorial played (auto) to the main menu, starts a single play of song <musicid> as UISingleMode
	// does: playSingle, PlayInfo.InitSingle, PlayScene; returns when the song's chart is loaded and playing.
	static void StartSingle(int musicid = 1, int noteid = 0)
	{
		NewAccount("Player");
		Assert.True(TestGame.StepUntil(() => EngineLoop.activeScene == "MainScene" && UIMainSceneManager.instance != null, 30f));
		PlaySingle(musicid, noteid);
	}

	static void PlaySingle(int musicid = 1, int noteid = 0)
	{
		NetPlaySingle data = null;
		GameNet.Request<NetPlaySingle>("playSingle", new NetPlaySingle.Param { musicid = musicid, noteid = noteid, ranker = Me.gameOption.singleRanker }, (error, reply) => data = reply, true);
		Assert.True(TestGame.StepUntil(() => data != null));
		Music music = Music.Find(musicid);
		PlayInfo.InitSingle(data.playkey, data.rankers, music, music.GetNote(noteid), false);
		UISceneManager.LoadLevel("PlayScene", true);
		Assert.True(TestGame.StepUntil(() => UIPlaySceneManager.instance != null && notes.isInit && notes.isPlaying));
	}

	// A new account with these stones (stone table ids) plays mission 1-1 as UIMissionPlay starts it: the stones equipped
	// in the mission's slots (GamePrefs, as the stone inventory keeps them) and any made here from their data (uid, skill,
	// then attribute, value, fixed), playMission, PlayInfo.InitMission, PlayScene.
	static void StartMission(string stones, params int[][] made)
	{
		TestServer.Restart(new Dictionary<string, string> { { "START_STONES", stones } });
		TestGame.CreateAccount("Stoner" + Environment.TickCount % 100000);
		Assert.True(TestGame.StepUntil(() => EngineLoop.activeScene == "MainScene" && UIMainSceneManager.instance != null, 30f));
		for (int i = 0; i < Me.stones.Count; i++) Me.SetStoneSlot("mission", i, Me.stones[i]);
		NetPlayMission data = null;
		GameNet.Request<NetPlayMission>("playMission", new NetPlayMission.Param { chapter = 1, stage = 1 }, (error, reply) => data = reply, true);
		Assert.True(TestGame.StepUntil(() => data != null));
		var equipped = Enumerable.Range(0, 3).Select(i => Me.GetStoneSlot("mission", i)).Where(x => x != null).Concat(made.Select(d => new Stone(d))).ToList();
		PlayInfo.InitMission(data.playkey, GameApp.missionTable.Find(1, 1), false, equipped);
		UISceneManager.LoadLevel("PlayScene", true);
		Assert.True(TestGame.StepUntil(() => UIPlaySceneManager.instance != null && notes.isInit && notes.isPlaying));
	}

	// The player's finger on the decide ring (NGUI's messages to the touch buttons), on time for every note of the chart:
	// a short note tapped, a long note held to its end, a link slid to its tail's key; runs until the play stops.
	internal static void TouchOnTime(Func<int, float> late = null)
	{
		int n = 0;
		UIDecideTouch[] keys = notes.decideRing.decideTouches;
		var touches = new List<(float time, Action act)>();
		int i = 0;
		foreach (INote note in PlayInfo.curMusic.noteTrack.noteList.Where(n => n.isNote))
		{
			GameObject key = keys[(int)note.key - 1].gameObject;
			float down = note.playTime + (late != null ? late(n++) : 0f);
			touches.Add((down, () => key.SendMessage("OnPress", true)));
			float up = down + 0.01f;
			if (note.isLong) up = Math.Max(up, note.longTime + 0.01f);
			if (note.isLink)
			{
				NoteLink tail = note.link.GetTail();
				GameObject tailKey = keys[(int)tail.key - 1].gameObject;
				touches.Add((tail.playTime, () => tailKey.SendMessage("OnDragOver")));
				up = Math.Max(up, tail.playTime + 0.01f);
			}
			touches.Add((up, () => key.SendMessage("OnPress", false)));
		}
		touches = touches.OrderBy(t => t.time).ToList();
		PlayOut(() => { while (i < touches.Count && notes.isPlaying && notes.currentTime >= touches[i].time) touches[i++].act(); });
	}

	// Runs frames until the play stops, doing each frame's part.
	static void PlayOut(Action frame = null)
	{
		for (int frames = 0; notes.isPlaying && frames < 6000; frames++)
		{
			EngineLoop.Step();
			frame?.Invoke();
		}
	}

	[Fact]
	public void TouchesOnTimeJudgeEveryKindOfNoteGreat()
	{
		StartSingle();
		NoteTrack track = PlayInfo.curMusic.noteTrack;
		Assert.Contains(track.noteList, n => n.isLong);
		Assert.Contains(track.noteList, n => n.isLink);

		TouchOnTime();

		PlayScore score = notes.playScore;
		m_out.WriteLine("great={0} cool={1} good={2} bad={3} miss={4} combo={5}/{6} score={7} acc={8}", score.nGreat, score.nCool, score.nGood, score.nBad, score.nMiss, score.nMaxCombo, score.nMaxComboCount, score.nScore, score.accuracy);
		Assert.Equal(score.nNoteCount, score.nGreat);
		Assert.Equal(0, score.nMiss);
		Assert.Equal(score.nMaxComboCount, score.nMaxCombo);
		Assert.Equal(100f, score.accuracy);
		Assert.Equal(ScoreRate.MAX_SCORE, score.nScore);
		Assert.True(score.isAllCombo);
		Assert.True(TestGame.StepUntil(() => Shown<UIPlaySingleUser>().spriteScore.value == ScoreRate.MAX_SCORE, 3f));	// the HUD's score (sprites)
		TestGame.StepUntil(() => scene.result.gameObject.activeSelf, 5f);
		Assert.True(scene.result.gameObject.activeSelf);
		Assert.True(TestGame.StepUntil(() => Labels().Contains("[score] 300,000"), 10f));	// the result's counters, each its own
		Assert.Contains("[great] " + score.nGreat + "\n", Labels());
		Assert.Contains("[miss] 0\n", Labels());
		Assert.Contains("[maxCombo] " + score.nMaxCombo + "\n", Labels());
	}

	[Fact]
	public void PlayIsRecordedSavedDownloadedAndWatchedWithTheSameDecisions()
	{
		StartSingle();
		TouchOnTime(n => n % 4 == 1 ? 0.07f : n % 4 == 2 ? 0.11f : n % 4 == 3 && n % 8 != 7 ? 0.15f : 0f);	// great, cool, good, bad
		PlayScore played = notes.playScore;
		Assert.True(played.nGreat > 0 && played.nCool > 0 && played.nGood > 0 && played.nBad > 0);

		// UIResultSingle uploads the record with saveSingle; the server keeps it at replayURL/<uid>-<music>-<note>
		Assert.True(TestGame.StepUntil(() => PlayInfo.bEnterGame == false));
		string url = System.IO.Path.Combine(GameApp.replayURL, string.Format("{0}-{1}-{2}", Me.uid, 1, 0));
		ReplayData replay = null;
		Assert.True(TestGame.StepUntil(() =>
		{
			var www = new WWW(url);
			while (www.isDone == false) System.Threading.Thread.Sleep(5);
			return string.IsNullOrEmpty(www.error) && (replay = ReplayData.FromBytes(www.bytes)) != null;
		}));
		Assert.Equal(played.nScore, replay.score);

		// watched as UIMusicRanking does: the replay's player, PlayInfo.InitReplay, PlayScene
		scene.OnButtonExit();
		Assert.True(TestGame.StepUntil(() => EngineLoop.activeScene == "MainScene" && UIMainSceneManager.instance != null));
		PlayInfo.InitReplay(new PlayUser(Me.uid, Me.name, Me.nation, Me.singlePoint, Me.battlePoint, Me.image), replay);
		UISceneManager.LoadLevel("PlayScene", true);
		Assert.True(TestGame.StepUntil(() => UIPlaySceneManager.instance != null && notes.isInit && notes.isPlaying));
		Assert.NotNull(Shown<UIPlayReplayInfo>());	// the replay's panel
		PlayOut();

		PlayScore watched = notes.playScore;
		Assert.Equal((played.nGreat, played.nCool, played.nGood, played.nBad, played.nMiss, played.nScore),
			(watched.nGreat, watched.nCool, watched.nGood, watched.nBad, watched.nMiss, watched.nScore));
		Assert.Equal(played.nMaxCombo, replay.maxcombo);	// the replay's result shows the recorded combo
		Assert.True(TestGame.StepUntil(() => scene.result.gameObject.activeSelf, 5f));
		Assert.NotNull(scene.result.GetComponentInChildren<UIResultReplay>());
	}

	// A heal stone and an item (not of one attribute) chosen for a mission on its screen, each a button in play: the heal
	// pressed takes its mana, heals a tenth of max HP with its effect shown and cools down; the item is used up on the
	// server (consumeStone).
	[Fact]
	public void StonesInPlayTakeManaApplyTheirEffectAndCoolDown()
	{
		TestServer.Restart(new Dictionary<string, string> { { "START_STONES", "10001,10010" }, { "START_STAR", "1" } });	// a heal stone, three meteor items
		TestGame.CreateAccount("Stoner" + Environment.TickCount % 100000);
		Assert.True(TestGame.StepUntil(() => EngineLoop.activeScene == "MainScene" && UIMainSceneManager.instance != null, 30f));
		TestGame.Do("call UIMainPopup.OpenMission");
		Assert.True(TestGame.StepUntil(() => Shown<UIMissionChapterItem>() != null));
		TestGame.Do("call UIMissionChapterItem#1.OnClick");
		Assert.True(TestGame.StepUntil(() => Shown<UIMissionItem>() != null));
		TestGame.Do("call UIMissionItem#1.OnClick", "call UIMissionPlay.OnButtonUnlock");
		Assert.True(TestGame.StepUntil(() => Shown<UIMissionPlay>().playObject.gameObject.activeSelf));
		for (int n = 1; n <= 2; n++)	// the inventory's n-th slot for the n-th stone
		{
			TestGame.Do("call UIMissionPlay.OnSelectStone" + n);
			Assert.True(TestGame.StepUntil(() => UnityEngine.Object.FindObjectsOfType<UIStoneInvenSlot>().Count(s => s.isActiveAndEnabled && s.stone != null) == 2));
			TestGame.Do("call UIStoneInvenSlot#" + n + ".OnDoubleClick");
			Assert.True(TestGame.StepUntil(() => Shown<UIStoneInven>() == null));
		}
		TestGame.Do("call UIMissionPlay.OnButtonPlay");
		Assert.True(TestGame.StepUntil(() => EngineLoop.activeScene == "PlayScene" && UIPlaySceneManager.instance != null && notes.isInit && notes.isPlaying));
		UIPlayStone hud = notes.playStatus.stoneInfo.gameObject.GetComponent<UIPlayStone>();
		UIPlayStoneButton heal = hud.skillButton[0], item = hud.skillButton[1];
		Assert.True(heal.gameObject.activeSelf && item.gameObject.activeSelf && hud.skillButton[2].gameObject.activeSelf == false);
		PlayScore score = notes.playScore;
		Stone stone = PlayInfo.playUser.stones[0];
		Assert.True(TestGame.StepUntil(() => score.curHP < score.maxHP - score.maxHP * 0.1f, 30f));	// notes missed
		float hp = score.curHP, mp = score.curMP;
		Assert.Equal(score.maxMP, mp);

		heal.SendMessage("OnPress", true);
		Assert.Equal(mp - stone.manaCost, score.curMP, 3);
		Assert.Equal(hp + score.maxHP * stone.primaryValue * 0.01f, score.curHP, 3);
		float used = Time.time;
		EngineLoop.Step();
		var again = new System.IO.StringWriter();
		GameHost.Execute("call UIPlayStoneButton#1.OnPress true", again);	// cooling down: a touch does not reach it
		Assert.Equal("no touch reaches " + heal.name, again.ToString().Trim());
		Assert.NotNull(Shown<UISkillFXHeal>());

		int count = PlayInfo.playUser.stones[1].amount;
		Assert.True(TestGame.StepUntil(() => item.GetComponent<Collider>().enabled, 2f));	// the other stones wait a second
		TestGame.Do("call UIPlayStoneButton#2.OnPress true");
		Assert.True(TestGame.StepUntil(() => Me.stones.Single(x => x.uid == PlayInfo.playUser.stones[1].uid).amount == count - 1, 5f));
		Assert.True(TestGame.StepUntil(() => heal.GetComponent<Collider>().enabled, stone.coolDown + 5f));
		Assert.InRange(Time.time - used, stone.coolDown, stone.coolDown + 1f);
	}

	// A song's rankers (playSingle) are loaded with their replays (UIRankerLoader) and play beside the player: each
	// ranker's score rises as its replay's judgements come, up to its saved score.
	[Fact]
	public void RankersReplaysPlayBesideThePlayer()
	{
		StartSingle();	// the ranker: a play saved with its replay
		string ranker = Me.name;
		TouchOnTime(n => n % 3 == 1 ? 0.11f : 0f);
		int saved = notes.playScore.nScore;
		Assert.True(TestGame.StepUntil(() => PlayInfo.bEnterGame == false));
		scene.OnButtonExit();
		Assert.True(TestGame.StepUntil(() => EngineLoop.activeScene == "MainScene" && UIMainSceneManager.instance != null));

		TestGame.CreateAccount("Chaser" + Environment.TickCount % 100000);	// another phone, the same server
		Assert.True(TestGame.StepUntil(() => EngineLoop.activeScene == "MainScene" && UIMainSceneManager.instance != null, 30f));
		PlaySingle();
		Assert.Equal(ranker, PlayInfo.replayRanker.Single().nickname);
		Assert.NotNull(PlayInfo.replayRanker[0].replayData);
		UIPlayRanker board = notes.playStatus.rankerInfo.gameObject.GetComponent<UIPlayRanker>();
		Assert.Equal((Me.name, ranker), (board.userList[0].textName.text, board.userList[1].textName.text));
		Assert.True(board.userList.Skip(2).All(u => u.gameObject.activeSelf == false));
		UIPlayRankerUser ghost = board.userList[1];
		EngineLoop.Run(5f);	// the player misses the first notes, the ranker's replay scores
		Assert.InRange(ghost.userScore.value, 1, saved - 1);
		TouchOnTime();
		Assert.True(TestGame.StepUntil(() => ghost.userScore.value == saved && board.userList[0].userScore.value == notes.playScore.nScore, 3f));
	}

	// A stone's passive capsules turn misses into greats, one each, and its barrier holds HP at a tenth of max once, for
	// its seconds taking no damage; both spent through their skill effects.
	[Fact]
	public void CapsulesSaveMissesAndTheBarrierHoldsHpForItsTime()
	{
		StartMission("10001", new[] { 900, 101, (int)SecondaryAttribute.PassiveCapsule, 2, 0, (int)SecondaryAttribute.PassiveBarrier, 3, 0 });
		PlayScore score = notes.playScore;
		Assert.True(notes.currentTime < 1.5f);	// before the first note
		Assert.Equal(new[] { NoteDecision.GREAT, NoteDecision.GREAT, NoteDecision.MISS }, Enumerable.Range(0, 3).Select(i => score.Decide(NoteDecision.MISS, true)));

		score.SetDamage(score.maxHP);
		Assert.Equal(score.maxHP * 0.1f, score.curHP, 3);
		score.SetDamage(score.maxHP);
		EngineLoop.Run(2.5f);
		score.SetDamage(score.maxHP);
		Assert.Equal(score.maxHP * 0.1f, score.curHP, 3);
		EngineLoop.Run(1f);	// three seconds: the barrier is gone
		score.SetDamage(score.maxHP);
		EngineLoop.Step();
		Assert.True(score.failed);
	}

	// A record's bytes (CLZF2 behind a header) read back as a replay: the header, each note's judgement, the actions.
	[Fact]
	public void ReplayBytesKeepTheRecordThroughCLZF2()
	{
		var noise = new byte[3000];
		new System.Random(5).NextBytes(noise);
		byte[] runs = Enumerable.Range(0, 3000).Select(i => (byte)(i / 100)).ToArray();
		foreach (var data in new[] { noise, runs }) Assert.Equal(data, PriveRen.Compression.CLZF2.Decompress(PriveRen.Compression.CLZF2.Compress(data)));
		Assert.True(PriveRen.Compression.CLZF2.Compress(runs).Length < runs.Length / 4);

		NewAccount("Recorder");
		Assert.True(TestGame.StepUntil(() => EngineLoop.activeScene == "MainScene" && UIMainSceneManager.instance != null, 30f));
		Music music = Music.Find(1);
		var record = new RecordData(GameMode.SINGLE, music, music.GetNote(0));
		record.AddDecide(0, 2.01f, 2.02f, NoteDecision.GREAT, 12000);
		record.AddChangeSpeed(2.3f, SpeedMode.SPEED_40);
		record.AddDecide(1, 2.55f, 2.56f, NoteDecision.COOL, 23000);
		record.AddExtraScore(2.9f, 70000);
		record.AddDecide(2, 0f, 3.2f, NoteDecision.MISS, 23000);
		record.AddFailed(3.5f);
		byte[] bytes = record.ToBytes();

		ReplayData replay = ReplayData.FromBytes(bytes);
		Assert.Equal((GameMode.SINGLE, Me.gameOption.speed, 1, 0, Me.uid), (replay.gameMode, replay.speed, replay.musicID, replay.noteID, replay.uid));
		var judged = new List<(double, NoteDecision)>();	// times to the millisecond
		for (replay.iNotes.First(); replay.iNotes.Count > 0 && judged.Count < 3; replay.iNotes.Next()) judged.Add((Math.Round(replay.iNotes.Time, 3), replay.iNotes.Decision));
		Assert.Equal(new[] { (2.02, NoteDecision.GREAT), (2.56, NoteDecision.COOL), (3.2, NoteDecision.MISS) }, judged);
		var acts = new List<(double, string)>();
		IReplayAction actions = replay.iActions;
		Action<string> fired = what => acts.Add((Math.Round(actions.Time, 3), what));
		actions.onSpeed = v => fired("speed " + v);
		actions.onAddScore = v => fired("extra " + v);
		actions.onScore = v => fired("score " + v);
		actions.onFailed = () => fired("failed");
		for (actions.First(); actions.Count > 0;) actions.Fire();
		Assert.Equal(new[] { (2.3, "speed SPEED_40"), (2.9, "extra 70000"), (3.2, "score 23000"), (3.5, "failed") }, acts.OrderBy(a => a.Item1));

		bytes[0] ^= 1;	// not a replay's header
		Assert.Null(ReplayData.FromBytes(bytes));
	}

	[Fact]
	public void PauseResumeRetryAndExit()
	{
		StartSingle();
		EngineLoop.Run(4f);
		TestGame.Do("back");	// the phone's back key pauses
		float paused = notes.currentTime;
		Assert.True(notes.isPause);
		Assert.True(notes.playStatus.pause.gameObject.activeSelf);
		EngineLoop.Run(2f);
		Assert.Equal(paused, notes.currentTime);

		scene.OnButtonResume();	// counts 3, 2, 1 then plays on
		EngineLoop.Run(0.5f);
		Assert.True(notes.isPause);
		EngineLoop.Run(2f);
		Assert.True(notes.isPlaying);
		Assert.True(notes.currentTime > paused);
		Assert.True(notes.playScore.nMiss > 0);

		scene.OnButtonPause();
		string playkey = PlayInfo.playkey;
		scene.OnButtonRestart();	// a new play key from playSingle, the song from its start
		Assert.True(TestGame.StepUntil(() => PlayInfo.playkey != playkey && notes.isPlaying));
		Assert.True(notes.currentTime < 1f);
		Assert.Equal(0, notes.playScore.nMiss + notes.playScore.decideCount);

		scene.OnButtonExit();
		Assert.True(TestGame.StepUntil(() => EngineLoop.activeScene == "MainScene"));
		Assert.Equal(GameMode.NONE, PlayInfo.gameMode);
		Assert.Equal(UserStatus.StandBy, Me.status);
	}

	// The play options panel of the main menu (UIPlayMode): mirror, speed, show rankers, saved on the server (setOption)
	// and read back at the next login; a play takes the chart mirrored at that speed.
	[Fact]
	public void PlayOptionsAreKeptOnTheServerAndShapeThePlay()
	{
		NewAccount("Optioner");
		Assert.True(TestGame.StepUntil(() => EngineLoop.activeScene == "MainScene" && UIMainSceneManager.instance != null, 30f));
		Assert.Equal((MirrorMode.None, SpeedMode.SPEED_30, true), (Me.gameOption.mirror, Me.gameOption.speed, Me.gameOption.singleRanker));
		TestGame.Do("call UIMainPopup.OpenPlayMode", "call UIPlayMode.OnButtonMirrorNext", "call UIPlayMode.OnButtonSpeedNext");
		TestGame.Do("call UIPlayMode.OnToggleShowRanker", "call UIPlayMode.OnButtonClose");	// its toggle turned off
		Assert.Equal((MirrorMode.RightLeft, SpeedMode.SPEED_35, false), (Me.gameOption.mirror, Me.gameOption.speed, Me.gameOption.singleRanker));

		EngineLoop.Reset();	// the game started again on this phone: the options come with the login
		GameHost.Start(Application.persistentDataPath, TestServer.url);
		Assert.True(TestGame.StepUntil(() => EngineLoop.activeScene == "MainScene" && UIMainSceneManager.instance != null, 30f));
		Assert.Equal((MirrorMode.RightLeft, SpeedMode.SPEED_35, false), (Me.gameOption.mirror, Me.gameOption.speed, Me.gameOption.singleRanker));

		PlaySingle();
		Assert.Equal(SpeedMode.SPEED_35, notes.speedMode);
		var plain = NoteTrack.Create(AssetBundle.LoadFromFile(System.IO.Path.Combine(GameHost.FindAssets(), "note_1", "song001_1.unity3d")), PlayInfo.curMusic.note.fileName);
		int[] rightLeft = { 0, 6, 5, 4, 3, 2, 1 };
		Assert.Equal(plain.noteList.Where(n => n.isNote).Select(n => (NoteKeyType)rightLeft[(int)n.key]), PlayInfo.curMusic.noteTrack.noteList.Where(n => n.isNote).Select(n => n.key));
	}

	// A drag on the speed display (UIPlaySpeed, the host's drag) moves the notes' speed a step down or up, kept as the
	// option when the play stops; with the speed locked by the play options' toggle a drag does nothing.
	[Fact]
	public void SpeedChangesInPlayByADragUnlessLocked()
	{
		StartSingle();
		Action<string> drag = move =>
		{
			TestGame.Do("drag UIPlaySpeed " + move);
			EngineLoop.Run(notes.playStatus.playSpeed.duration + 0.1f);
		};
		drag("0,-30");
		Assert.Equal(SpeedMode.SPEED_25, notes.speedMode);
		drag("0,30");
		drag("0,30");
		Assert.Equal(SpeedMode.SPEED_35, notes.speedMode);
		scene.OnButtonPause();
		scene.OnButtonExit();
		Assert.True(TestGame.StepUntil(() => EngineLoop.activeScene == "MainScene" && UIMainSceneManager.instance != null));
		Assert.Equal(SpeedMode.SPEED_35, Me.gameOption.speed);

		TestGame.Do("call UIMainPopup.OpenPlayMode", "call UIPlayMode.OnToggleSpeedLock", "call UIPlayMode.OnButtonClose");
		Assert.True(Me.gameOption.speedLock);
		PlaySingle();
		drag("0,30");
		Assert.Equal(SpeedMode.SPEED_35, notes.speedMode);
	}

	// After a note's time a touch is judged by its lateness, before it by the note's distance from its key (at the first
	// speed the same windows).
	[Fact]
	public void JudgementWindowsBeforeAndAfterTheNoteTime()
	{
		StartSingle();
		float[] late = { 0.03f, 0.07f, 0.11f, 0.16f };	// a touch arrives up to a frame later still
		INote[] chart = PlayInfo.curMusic.noteTrack.noteList.Where(n => n.isNote).ToArray();
		Func<int, float> lateness = n => chart[n].type == NoteType.SHORT ? (n % 8 < 4 ? 1 : -1) * late[n % 4] : 0f;	// long and link notes on time
		Assert.Contains(Enumerable.Range(0, chart.Length), n => lateness(n) < 0f);
		TouchOnTime(lateness);

		PlayScore score = notes.playScore;
		Func<int, int> count = k => Enumerable.Range(0, chart.Length).Count(n => Math.Abs(lateness(n)) == late[k]);
		Assert.Equal((count(0) + chart.Count(n => n.type != NoteType.SHORT), count(1), count(2), count(3), 0), (score.nGreat, score.nCool, score.nGood, score.nBad, score.nMiss));
		Assert.True(score.accuracy < 100f && score.accuracy > 30f);
	}

	// The combo bonus: a step for each note of the combo before this one, at most ten; a break (combo 0) starts it again.
	[Fact]
	public void ComboBonusGrowsToTenStepsAndABreakStartsItAgain()
	{
		var rate = new ScoreRate(100, 0);
		double[] bonus = Enumerable.Range(0, 14).Select(combo => rate.DecideScore(NoteDecision.GREAT, combo) - rate.greatScore).ToArray();
		Assert.Equal(Enumerable.Range(0, 14).Select(combo => Math.Round(rate.comboScore * Math.Min(combo, 10), 6)), bonus.Select(b => Math.Round(b, 6)));
		Assert.Equal(rate.goodScore, rate.DecideScore(NoteDecision.GOOD, 0), 6);
		Assert.Equal(rate.coolScore + rate.comboScore, rate.DecideScore(NoteDecision.COOL, 1), 6);
		Assert.Equal(rate.comboScore * 2, rate.ComboScore(2), 6);	// a note not scored (bUpdateScore false) still counts
	}

	[Fact]
	public void MissesTakeHpUntilThePlayFailsAndTheFailedScreenOpens()
	{
		StartSingle(1, 3);	// song001 extreme: a miss costs 60 HP
		PlayScore score = notes.playScore;
		SpriteProgress bar = Shown<UIPlaySingleUser>().hpMode.sliderHP.progessHP;	// the HUD's HP bar
		Assert.Equal(1f, bar.value);
		PlayOut();
		Assert.True(TestGame.StepUntil(() => bar.value == 0f, 3f));
		Assert.True(score.failed);
		Assert.True(score.curHP <= 0f);
		Assert.True(score.nMiss < score.nNoteCount);
		Assert.True(notes.playStatus.failed.gameObject.activeSelf);	// its buttons retry or exit
		Assert.True(notes.isPause);
	}

	// a chart in a bundle, read by NoteReader as NoteTrack.Create does
	static NoteReader Read(byte[] chart, MirrorMode mirror)
	{
		string path = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "chart-" + Guid.NewGuid().ToString("N") + ".unity3d");
		using (var zip = System.IO.Compression.ZipFile.Open(path, System.IO.Compression.ZipArchiveMode.Create))
		{
			using (var stream = zip.CreateEntry("chart.bytes").Open()) stream.Write(chart, 0, chart.Length);
			using (var stream = zip.CreateEntry("key.wav").Open()) stream.Write(ChartWriter.SilentWav(0.1f));
			using (var stream = zip.CreateEntry("music.wav").Open()) stream.Write(ChartWriter.SilentWav(1f));
		}
		var reader = new NoteReader();
		Assert.True(reader.Load(AssetBundle.LoadFromFile(path), "chart", mirror));
		System.IO.File.Delete(path);
		return reader;
	}

	[Fact]
	public void NoteReaderReadsVersion2And3ChartsInEachMirrorMode()
	{
		var chart = ChartWriter.Sample(8);
		chart[0] = new ChartWriter.ChartNote { tune = 1, key = 1, dir = 2 };	// a short note to slide up-right
		var v3 = Read(ChartWriter.Write(chart, 3), MirrorMode.None);
		var v2 = Read(ChartWriter.Write(chart, 2), MirrorMode.None);
		Assert.False(v3.isOldVersion);
		Assert.True(v2.isOldVersion);
		Assert.Equal(v3.noteList.Select(n => (n.type, n.key, n.playTime)), v2.noteList.Select(n => (n.type, n.key, n.playTime)));
		Assert.Equal(8, v3.noteCount);
		Assert.Equal(8 + 2 + 2, v3.maxCombo);	// a long and a link a quarter tune each: two combo steps more each
		Assert.Equal(NoteKeyType.KEY_1, v3.noteList.OfType<LinkNote>().Single().link.GetTail().key);

		int[] rightLeft = { 0, 6, 5, 4, 3, 2, 1 }, topDown = { 0, 3, 2, 1, 6, 5, 4 }, all = { 0, 4, 5, 6, 1, 2, 3 };
		foreach (var (mode, keys) in new[] { (MirrorMode.RightLeft, rightLeft), (MirrorMode.TopDown, topDown), (MirrorMode.All, all) })
		{
			foreach (int version in new[] { 2, 3 })
			{
				var mirrored = Read(ChartWriter.Write(chart, version), mode);
				Assert.Equal(v3.noteList.Where(n => n.isNote).Select(n => (NoteKeyType)keys[(int)n.key]), mirrored.noteList.Where(n => n.isNote).Select(n => n.key));
				Assert.Equal((NoteKeyType)keys[1], mirrored.noteList.OfType<LinkNote>().Single().link.GetTail().key);
			}
		}
		Assert.Equal(NoteDirectionMode.TOPLEFT, Read(ChartWriter.Write(chart, 3), MirrorMode.RightLeft).noteList.First(n => n.isNote).dir);

		// a link on the seventh key
		var seventh = new List<ChartWriter.ChartNote> { new ChartWriter.ChartNote { tune = 1, key = 7, length = 0.25f, link = 7 }, new ChartWriter.ChartNote { tune = 2, key = 7 } };
		Assert.Equal(2, Read(ChartWriter.Write(seventh, 3), MirrorMode.None).noteCount);
	}

	[Fact]
	public void TutorialPlaysItselfWithHandsAndTextsThenGoesToTheMainMenu()
	{
		NewAccount("Learner");
		Assert.Equal(GameMode.TUTORIAL, PlayInfo.gameMode);
		UITutorialManager tutorial = scene.tutorial;
		Assert.True(tutorial.gameObject.activeInHierarchy);
		Assert.True(TestGame.StepUntil(() => notes.isPlaying));
		int count = PlayInfo.curMusic.noteTrack.noteCount;
		float shown = 0f;
		int greats = 0;
		bool auto = false;
		var texts = new List<string>();
		while (EngineLoop.activeScene == "PlayScene" && notes.isPlaying)
		{
			EngineLoop.Step();
			shown = Math.Max(shown, Math.Max(tutorial.leftHand.spriteNormal.alpha, tutorial.rightHand.spriteNormal.alpha));
			texts.AddRange(tutorial.tutorialItems.Where(i => i.gameObject.activeInHierarchy && i.labelText.enabled && texts.Contains(i.labelText.text) == false).Select(i => i.labelText.text));
			auto |= notes.isAuto;
			greats = notes.playScore.nGreat + notes.playScore.nCool + notes.playScore.nGood + notes.playScore.nBad;
		}
		Assert.True(shown > 0f);
		Assert.Equal(Enumerable.Range(1, tutorial.tutorialItems.Length).Select(n => Localization.Get("tutorial_" + n)), texts);	// each text in turn, in English
		Assert.DoesNotContain(texts, t => t.StartsWith("tutorial_"));
		Assert.True(auto);
		Assert.Equal(count, greats);
		Assert.True(TestGame.StepUntil(() => EngineLoop.activeScene == "MainScene" && UIMainSceneManager.instance != null));
	}

	// The chart tool opened from the main menu (cc tool); its Notes folder (beside the data folder on Android) holds a song
	// folder: a chart and its sounds.
	static void OpenChartTool(int notes = 16)
	{
		string song = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(Application.persistentDataPath), "Notes", "sample");
		System.IO.Directory.CreateDirectory(song);
		System.IO.File.WriteAllBytes(System.IO.Path.Combine(song, "sample_easy.bytes"), ChartWriter.Write(ChartWriter.Sample(notes)));
		System.IO.File.WriteAllBytes(System.IO.Path.Combine(song, "music.wav"), ChartWriter.SilentWav(12f));
		System.IO.File.WriteAllBytes(System.IO.Path.Combine(song, "key.wav"), ChartWriter.SilentWav(0.1f));
		TestGame.Do("cc tool");
		Assert.True(TestGame.StepUntil(() => UnityEngine.Object.FindObjectOfType<UIToolMusicItem>() != null));
	}

	[Fact]
	public void ChartToolListsTheNotesFolderAndPlaysAChartWithAuto()
	{
		NewAccount("Charter");
		Assert.True(TestGame.StepUntil(() => EngineLoop.activeScene == "MainScene" && UIMainSceneManager.instance != null, 30f));
		int heals = Me.stones.Count(s => s.id == 102);
		TestGame.Do("cc stone 102");	// the developer console on the main menu: a stone of skill 102 (createStone)
		Assert.True(TestGame.StepUntil(() => Me.stones.Count(s => s.id == 102) == heals + 1));
		OpenChartTool();
		TestGame.Do("call UIToolMusicItem.OnClick", "call UIToolNoteItem.OnClick", "call UIToolMenu.OnCircleButton");

		Assert.True(TestGame.StepUntil(() => EngineLoop.activeScene == "PlayScene" && UIPlaySceneManager.instance != null && notes.isPlaying));
		Assert.Equal(GameMode.TOOL, PlayInfo.gameMode);
		Assert.NotNull(PlayInfo.curMusic.noteTrack.mainSoundClip);
		EngineLoop.Step();	// the tool panel, made from its prefab as the play starts, starts the next frame
		TestGame.Do("call UIPlayTool.OnToggleAuto");
		PlayScore score = notes.playScore;
		PlayOut();
		Assert.Equal(0, score.nMiss);
		Assert.Equal(score.nNoteCount, score.decideCount);
		TestGame.Do("call UIPlayTool.OnButtonExit");	// back to the tool's menu
		Assert.True(TestGame.StepUntil(() => EngineLoop.activeScene == "ToolScene" && UnityEngine.Object.FindObjectOfType<UIToolMusicItem>() != null));
	}

	[Fact]
	public void ChartToolTopDownPlayerJudgesKeysAndAutoStopsPlaysOnFromTheSliderAndExits()
	{
		NewAccount("TopDown");
		Assert.True(TestGame.StepUntil(() => EngineLoop.activeScene == "MainScene" && UIMainSceneManager.instance != null, 30f));
		OpenChartTool();
		TestGame.Do("call UIToolMusicItem.OnClick", "call UIToolNoteItem.OnClick", "call UIToolMenu.OnTopDownButton");
		XPlayNoteTrack track = null;
		Assert.True(TestGame.StepUntil(() => (track = Shown<XPlayNoteTrack>()) != null && track.currentTime >= ChartWriter.TuneTime));
		TestGame.Do("touch 0 XTouchKey#1", "lift 0");	// the first note, on the left key, at its time
		TUserInterface display = track.userInterface;
		Assert.Equal(("GREAT", "1"), (display.decideLabel.text, display.comboLabel.text));
		TestGame.Do("call XToolOption.OnToggleAuto");	// the next notes, one a beat, pressed by auto
		Assert.True(TestGame.StepUntil(() => track.currentTime >= ChartWriter.TuneTime + 2.1f * 60f / ChartWriter.Tempo));
		Assert.Equal(("GREAT", "3"), (display.decideLabel.text, display.comboLabel.text));
		TestGame.Do("call XToolOption.OnTogglePlay");	// stopped, then on from the slider's middle
		Assert.False(track.isPlaying);
		TestGame.Do("call XToolOption.OnSlideChange 0.5", "call XToolOption.OnTogglePlay");
		Assert.True(track.isPlaying && Math.Abs(track.currentTime - track.endTime / 2) < 0.1f);
		TestGame.Do("call XToolOption.OnButtonExit");
		Assert.True(TestGame.StepUntil(() => EngineLoop.activeScene == "ToolScene" && UnityEngine.Object.FindObjectOfType<UIToolMusicItem>() != null));
	}

	// A song's top three on its info in single mode (MusicTop3): three players' saved plays in rank order, a name opening
	// that player's profile.
	[Fact]
	public void SongInfoShowsItsTopThreeEachOpeningTheirProfile()
	{
		var players = new List<string>();
		foreach (float late in new[] { 0.11f, 0f, 0.06f })	// each player's touches that late: the third, the first, the second
		{
			if (players.Count == 0) StartSingle();
			else
			{
				TestGame.CreateAccount("Top" + players.Count + "_" + Environment.TickCount % 10000);	// another phone, the same server
				Assert.True(TestGame.StepUntil(() => EngineLoop.activeScene == "MainScene" && UIMainSceneManager.instance != null, 30f));
				PlaySingle();
			}
			TouchOnTime(n => late);
			Assert.True(TestGame.StepUntil(() => PlayInfo.bEnterGame == false));	// saved
			players.Add(Me.name);
			scene.OnButtonExit();
			Assert.True(TestGame.StepUntil(() => EngineLoop.activeScene == "MainScene" && UIMainSceneManager.instance != null));
		}
		TestGame.Do("call UIMainSceneManager.OpenSingleMode");	// its first song, EASY
		string[] Names() => Labels().Split('\n').Where(line => players.Any(p => line == "[userName] " + p)).ToArray();
		Assert.True(TestGame.StepUntil(() => Names().Length == 3, 5f));
		Assert.Equal(new[] { players[1], players[2], players[0] }.Select(p => "[userName] " + p), Names());
		TestGame.Do("call UISingleMusicInfo.OnButtonTopUser3");
		Assert.True(TestGame.StepUntil(() => Shown<UIUserInfoPanel>()?.userProfile.userName == players[0], 5f));
	}

	// The top-down player's slides by a finger on the screen (XTouchDispatcher): pressed at the first key at its time, moved
	// over and lifted at the last key at its end; the next one lifted over another key.
	[Fact]
	public void ChartToolTopDownPlayerJudgesSlidesByTheFingerLiftedAtTheirLastKey()
	{
		NewAccount("Slider");
		Assert.True(TestGame.StepUntil(() => EngineLoop.activeScene == "MainScene" && UIMainSceneManager.instance != null, 30f));
		OpenChartTool(20);
		TestGame.Do("call UIToolMusicItem.OnClick", "call UIToolNoteItem.OnClick", "call UIToolMenu.OnTopDownButton");
		XPlayNoteTrack track = null;
		Assert.True(TestGame.StepUntil(() => (track = Shown<XPlayNoteTrack>()) != null && track.isPlaying));
		void At(float beat, params string[] commands)	// the sample's notes a beat apart from the second tune on
		{
			Assert.True(TestGame.StepUntil(() => track.currentTime >= ChartWriter.TuneTime + (beat * 60f - 1f) / ChartWriter.Tempo));
			TestGame.Do(commands);
		}
		TUserInterface display = track.userInterface;
		At(7f, "touch 0 XTouchKey#2");	// the 8th note slides from the second key to the first in a beat
		At(7.5f, "touch 0 XTouchKey#1");
		At(8f, "lift 0");
		Assert.Equal(("GREAT", "1"), (display.decideLabel.text, display.comboLabel.text));
		At(14f, "touch 1 XTouchKey#3", "lift 1");
		Assert.Equal(("GREAT", "1"), (display.decideLabel.text, display.comboLabel.text));
		At(15f, "touch 1 XTouchKey#4");	// the 16th from the fourth key to the third, lifted over the fifth
		At(15.5f, "touch 1 XTouchKey#5");
		At(16f, "lift 1");
		Assert.Equal(("MISS", ""), (display.decideLabel.text, display.comboLabel.text));
	}

	[Fact]
	public void SinglePlayWithoutTouchesEndsAllMissOnTheResultScreen()
	{
		StartSingle();
		m_out.WriteLine("t={0} play={1}", notes.currentTime, PlayInfo.curMusic.noteTrack.playTime);
		EngineLoop.Run(30f);
		PlayScore score = notes.playScore;
		m_out.WriteLine("miss={0} notes={1} failed={2} finished={3} t={4}", score.nMiss, score.nNoteCount, score.failed, score.finished, notes.currentTime);
		Assert.Equal(score.nNoteCount, score.nTotalMiss);
		Assert.True(scene.result.gameObject.activeSelf);
	}
}
