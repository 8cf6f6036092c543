using System;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using PriveRen;
using UnityEngine;
using Xunit;
using Xunit.Abstractions;

[Collection("engine")]
public class ModeTests : IDisposable
{
	readonly ITestOutputHelper m_out;
	public ModeTests(ITestOutputHelper output) { m_out = output; }

	// The last play's mode would reopen its screen at the next MainScene (a new process has none).
	public void Dispose() { PlayInfo.lastInfo.gameMode = GameMode.NONE; }

	static T Active<T>() where T : Behaviour => UnityEngine.Object.FindObjectsOfType<T>().FirstOrDefault(b => b.isActiveAndEnabled);
	static object Field(object o, string name) => o.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).GetValue(o);
	string Labels() { var w = new System.IO.StringWriter(); GameHost.Execute("labels", w); return w.ToString(); }

	// A new account in MainScene.
	static void EnterMain()
	{
		TestGame.CreateAccount("Moder" + Environment.TickCount % 10000);
		UnityEngine.SceneManagement.SceneManager.LoadScene("MainScene");
		TestGame.StepUntil(() => UIMainSceneManager.instance != null && UIMainSceneManager.instance.mainMode.activeSelf, 5);
	}

	// Single mode from the main menu; its scene holds a coupon count label for each difficulty.
	static void OpenSingle()
	{
		UIMainSceneManager.instance.OpenSingleMode();
		Assert.True(TestGame.StepUntil(Settled, 5));	// the list centres its first song
		var mode = Active<UISingleMode>();
		if (mode.couponCount.Length == 0)
			mode.couponCount = Enumerable.Range(0, 5).Select(i => new GameObject("coupon" + i).AddComponent<UILabel>()).ToArray();
	}

	// The song list has centred a song and stands still.
	static bool Settled() => UnityEngine.Object.FindObjectsOfType<UISingleMusicListItem>().Any(i => i.isActiveAndEnabled && i.selected) && Active<SpringPanel>() == null;

	// A tap on the item of that song (the n-th shown from the top) unless centred: the list centres it, its song shown.
	static UISingleMusicListItem Center(int musicid)
	{
		Assert.True(TestGame.StepUntil(Settled, 5));
		var shown = UnityEngine.Object.FindObjectsOfType<UISingleMusicListItem>().Where(i => i.isActiveAndEnabled).OrderBy(i => -i.transform.position.y).ToList();
		var item = shown.First(i => i.musicData != null && i.musicData.id == musicid);
		if (item.selected == false)
			TestGame.Do("call UISingleMusicListItem#" + (shown.IndexOf(item) + 1) + ".OnClick");
		Assert.True(TestGame.StepUntil(() => item.selected && Field(Active<UISingleMusicList>(), "m_curMusic") == item.musicData, 3));
		return item;
	}

	// The campaign's song row centres the level's song; its item, null before the list is up.
	static object CenterCampaign()
	{
		var mode = Active<UICampaignMode>();
		return mode == null ? null : Field(mode, "m_curItem");
	}

	static object Invoke(object target, string method, params object[] args) =>
		target.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).Invoke(target, args);

	// The item of that mission stage in the open chapter's list.
	static UIMissionItem MissionItem(int chapter, int stage) =>
		UnityEngine.Object.FindObjectsOfType<UIMissionItem>().FirstOrDefault(i => i.isActiveAndEnabled && Field(i, "m_data") != null && i.mission.chapterID == chapter && i.mission.stageID == stage);

	// What the play scene hands to the result: a finished play of these judgements, one a note.
	static PlayScore Score(params NoteDecision[] decisions)
	{
		var track = (NoteTrack)RuntimeHelpers.GetUninitializedObject(typeof(NoteTrack));
		foreach (var name in new[] { "noteCount", "maxCombo" })
			typeof(NoteTrack).GetField("<" + name + ">k__BackingField", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(track, decisions.Length);
		var score = new PlayScore(track);
		foreach (var decision in decisions) score.Decide(decision, true);
		score.PlayComplete(true);
		return score;
	}

	static NoteDecision[] Notes(int count, NoteDecision decision) => Enumerable.Repeat(decision, count).ToArray();

	// From the single mode's list: a tap on the centered song, playSingle, PlayScene, the result shown and saved.
	static void PlaySingle(int musicid, NoteDecision[] decisions)
	{
		string oldKey = PlayInfo.playkey;
		Center(musicid).SendMessage("OnClick");
		Assert.True(TestGame.StepUntil(() => PlayInfo.playkey != oldKey, 5));
		var played = Score(decisions);
		Assert.True(TestGame.StepUntil(() => EngineLoop.activeScene == "PlayScene", 5));
		UIPlaySceneManager.instance.result.Open(played);
		Assert.True(TestGame.StepUntil(() => Active<UIResultSingle>() != null && (bool)Field(Active<UIResultSingle>(), "m_rankComplete"), 10));
	}

	// Single: the list, its category, sort and difficulty, a song's info (top 3), like, play, the result saved.
	[Fact]
	public void SingleModePlaysASongAndTheResultIsSaved()
	{
		EnterMain();
		OpenSingle();
		var mode = Active<UISingleMode>();
		// the buttons show the current choice and move to the next: EASY -> NORMAL, Unlock -> Level, ALL -> HOT -> NEW
		TestGame.Do("call UISingleMusicDifficulty.OnButtonEasy", "call UISingleMusicSort.OnButtonUnlock", "call UISingleMusicCategory.OnButtonALL", "call UISingleMusicCategory.OnButtonHot");
		TestGame.StepUntil(() => false, 0.3f);
		Assert.Equal(new[] { 3 }, UnityEngine.Object.FindObjectsOfType<UISingleMusicListItem>().Where(i => i.isActiveAndEnabled).Select(i => i.itemData.music.id));	// the only new song
		Assert.Equal("6", Active<UISingleMusicListItem>().itemData.level);
		Assert.Equal(UISingleMusicList.MusicSort.Level, Field(mode, "m_sort"));
		TestGame.Do("call UISingleMusicDifficulty.OnButtonHidden", "call UISingleMusicCategory.OnButtonFavorite");	// back to EASY and ALL
		TestGame.StepUntil(() => false, 0.3f);

		var item = Center(1);
		TestGame.StepUntil(() => false, 0.5f);
		Assert.Contains("[musicPlayTime] 01:35", Labels());
		Assert.Contains(0, (System.Collections.Generic.HashSet<int>)typeof(MusicTop3).GetField("s_loaded", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null));

		TestGame.Do("call UISingleMode.OnToggleFavorite");	// a touch on the song's like toggle: setLikeMusic
		Assert.True(TestGame.StepUntil(() => Me.IsLikeMusic(1), 3));
		Assert.Equal(1, Music.Find(1).likeCount);
		TestGame.Do("call UISingleMusicCategory.OnButtonALL", "call UISingleMusicCategory.OnButtonHot", "call UISingleMusicCategory.OnButtonNew");	// FAVORITE
		TestGame.StepUntil(() => false, 0.3f);
		Assert.Equal(new[] { 1 }, UnityEngine.Object.FindObjectsOfType<UISingleMusicListItem>().Where(i => i.isActiveAndEnabled).Select(i => i.itemData.music.id));
		TestGame.Do("call UISingleMusicCategory.OnButtonFavorite");

		PlaySingle(1, Notes(24, NoteDecision.GREAT));

		Assert.Equal(300000, Me.musicRecord.GetScore(1, 0));
		Assert.Equal(MusicRank.RANK_P, Me.musicRecord.GetRank(1, 0));
		Assert.True(Me.musicRecord.IsAllCombo(1, 0));
		Assert.Equal(5, Me.star);	// the medals: clear, S, SS, P and all-combo
		Assert.Equal(300, Me.singlePoint);

		TestGame.Do("call UIResultSingle.OnButtonExit");
		Assert.True(TestGame.StepUntil(() => EngineLoop.activeScene == "MainScene" && Active<UISingleMusicListItem>() != null, 10));
		Center(1);
		TestGame.StepUntil(() => false, 0.3f);
		Assert.Contains("[myBestScore] 300,000", Labels());
		TestGame.Do("call UISingleMusicCategory.OnButtonALL");	// HOT: the liked songs of all players (getLikeMusic, loaded as the mode opened again)
		TestGame.StepUntil(() => false, 0.3f);
		Assert.Contains(1, UnityEngine.Object.FindObjectsOfType<UISingleMusicListItem>().Where(i => i.isActiveAndEnabled).Select(i => i.itemData.music.id));
	}

	// Unlock: a locked chart with a coupon, then one with none left (the shop's coupon page), then several at once.
	[Fact]
	public void LockedChartsUnlockWithCoupons()
	{
		TestServer.Restart(new System.Collections.Generic.Dictionary<string, string> { { "START_COUPONS", "1,2,3,3,0" } });
		try
		{
			EnterMain();
			OpenSingle();
			Assert.True(Me.musicRecord.IsLock(2, 0));

			var item = Center(2);
			item.SendMessage("OnClick");	// play a locked chart: the unlock popup
			Assert.True(TestGame.StepUntil(() => Active<UISingleMusicUnlock>() != null, 3));
			var popup = Active<UISingleMusicUnlock>();
			TestGame.Do("call UISingleMusicUnlock.OnButtonUnlock");
			Assert.True(TestGame.StepUntil(() => Me.musicRecord.IsLock(2, 0) == false, 5));
			Assert.Equal(0, Me.GetCoupons(MusicMode.EASY));
			popup.msgboxUnlock.OnButtonOK();
			TestGame.StepUntil(() => false, 0.5f);
			Assert.Null(Active<UISingleMusicUnlock>());

			Center(3).SendMessage("OnClick");
			Assert.True(TestGame.StepUntil(() => Active<UISingleMusicUnlock>() != null, 3));
			TestGame.Do("call UISingleMusicUnlock.OnButtonUnlock");
			popup.msgboxUnlockNoCoupon.OnButtonOK();	// no coupon left: to the shop?
			Assert.True(TestGame.StepUntil(() => Active<UIShopPanel>() != null, 5));
			Assert.True(Me.musicRecord.IsLock(3, 0));
			TestGame.Do("call UIShopPanel.OnButtonClose", "call UISingleMusicUnlock.OnButtonClose");
			TestGame.StepUntil(() => false, 0.5f);

			TestGame.Do("call UISingleMusicDifficulty.OnButtonEasy", "call UISingleMusicList.OnButtonUnlockSelectOpen");	// NORMAL, select mode
			Assert.True(TestGame.StepUntil(() => Active<UISingleUnlockMode>() != null, 3));
			var unlock = Active<UISingleUnlockMode>();
			TestGame.StepUntil(() => unlock.frameTween.isPlaying == false, 3);
			TestGame.Do("call UISingleUnlockMode.OnToggleAll", "wait 0.1");	// all the locked songs, then one off and on again by its own toggle
			Assert.Equal("2", unlock.labelSelected.text);
			TestGame.Do("call UISingleMusicListItem#2.OnToggleUnlockSelect", "wait 0.1");
			Assert.Equal("1", unlock.labelSelected.text);
			TestGame.Do("call UISingleMusicListItem#2.OnToggleUnlockSelect", "wait 0.1");
			Assert.Equal("2", unlock.labelSelected.text);
			Assert.True(unlock.unlockButton.isEnabled);
			TestGame.Do("call UISingleUnlockMode.OnButtonUnlock", "call UIMessageBox.OnButtonOK");
			Assert.True(TestGame.StepUntil(() => Me.musicRecord.IsLock(2, 1) == false && Me.musicRecord.IsLock(3, 1) == false, 5));
			Assert.Equal(0, Me.GetCoupons(MusicMode.NORMAL));
		}
		finally
		{
			TestServer.Restart();
		}
	}

	// Campaign: the levels, play the level's song, the result saves it, opens the next level and gives its coupon.
	[Fact]
	public void CampaignLevelClearedOpensTheNextAndGivesCoupons()
	{
		EnterMain();
		UIMainSceneManager.instance.OpenCampaignMode();
		Assert.True(TestGame.StepUntil(() => CenterCampaign() != null, 5));
		Assert.Equal(1, Me.campaign.currentLevel);
		Assert.Contains("[labelMusicLeve] LEVEL 1", Labels());
		Assert.Contains("[musicTitle] First Light", Labels());
		int coupons = Me.GetCoupons(MusicMode.EASY);

		string oldKey = PlayInfo.playkey;
		TestGame.Do("call UICampaignMode.OnButtonPlay");
		Assert.True(TestGame.StepUntil(() => PlayInfo.playkey != oldKey, 5));
		Assert.Equal(GameMode.CAMPAIGN, PlayInfo.gameMode);
		var played = Score(Notes(24, NoteDecision.GREAT));
		Assert.True(TestGame.StepUntil(() => EngineLoop.activeScene == "PlayScene", 5));
		UIPlaySceneManager.instance.result.Open(played);
		Assert.True(TestGame.StepUntil(() => Me.campaign.currentLevel == 2, 5));
		Assert.Equal(coupons + 1, Me.GetCoupons(MusicMode.EASY));
		Assert.True(Me.campaign.Contains(1, 1));
		Assert.True(TestGame.StepUntil(() => Active<UIResultCampaign>()?.nextButton.activeSelf == true, 3));	// the next level's song
		Assert.True(TestGame.StepUntil(() => Labels().Contains("[labelDesc] You received EASY coupons."), 5));	// the coupon reward

		TestGame.StepUntil(() => false, 3);
		TestGame.Do("call UIResultCampaign.OnButtonExit");
		Assert.True(TestGame.StepUntil(() => EngineLoop.activeScene == "MainScene" && CenterCampaign() != null, 10));
		Assert.Contains("[clearCount] 1/1", Labels());	// back at the level played, cleared
		TestGame.Do("call UICampaignMode.OnButtonLevelList");	// the level list: a tap on level 2
		Assert.True(TestGame.StepUntil(() => Active<UICampaignLevelItem>() != null && Active<SpringPanel>() == null, 3));
		TestGame.Do("call UICampaignLevelItem#2.OnButtonMusicList");
		Assert.True(TestGame.StepUntil(() => Active<UICampaignLevelItem>() == null, 3));
		Assert.Contains("[labelMusicLeve] LEVEL 2", Labels());
		Assert.True(Active<UICampaignMode>().musicInfo.menuPlayObject.activeSelf);	// open to play
	}

	// Mission: a chapter's stages, unlock one with stars, a stone for the play, the result's first-clear reward.
	[Fact]
	public void MissionStageUnlocksWithStarsAndItsFirstClearRewards()
	{
		TestServer.Restart(new System.Collections.Generic.Dictionary<string, string> { { "START_STAR", "3" } });
		try
		{
			EnterMain();
			Assert.Equal(3, Me.star);
			TestGame.Do("call UIMainPopup.OpenMission");
			Assert.True(TestGame.StepUntil(() => Active<UIMissionPanel>() != null && Field(Active<UIMissionPanel>(), "m_userChapter") != null, 5));	// getMissionAll
			TestGame.Do("call UIMissionChapterItem#1.OnClick");	// a tap on chapter 1
			Assert.True(TestGame.StepUntil(() => MissionItem(1, 1) != null, 5));
			Assert.Contains("[labelChapter] Chapter 1  0 / 4", Labels());
			var stages = (FastList<UIMissionList.ItemData>)Field(Active<UIMissionList>(), "m_viewList");
			Assert.Equal(new[] { 0, 0, 0, 0 }, Enumerable.Range(0, stages.Count).Select(i => stages[i].status));	// all locked
			Assert.True(stages[0].isCurStage);

			var play = Active<UIMissionPlay>() ?? (UIMissionPlay)Field(Active<UIMissionList>(), "missionPlay");
			TestGame.Do("call UIMissionItem#1.OnClick");
			Assert.True(play.lockObject.gameObject.activeSelf);
			Assert.Contains("[score] Score 150000 or more", Labels());	// the stage's objective
			TestGame.Do("call UIMissionPlay.OnButtonUnlock");
			Assert.True(TestGame.StepUntil(() => play.playObject.gameObject.activeSelf, 5));

			TestGame.Do("call UIMissionPlay.OnSelectStone1");	// the stone inventory, to equip one
			Assert.True(TestGame.StepUntil(() => Active<UIStoneInven>() != null, 3));
			var stone = Me.stones[0];
			Invoke(Active<UIStoneInven>(), "OnStoneDoubleClick", stone);
			Assert.Same(stone, play.playObject.stoneSlot[0].stone);

			int gold = Me.gold;
			string oldKey = PlayInfo.playkey;
			TestGame.Do("call UIMissionPlay.OnButtonPlay");
			Assert.True(TestGame.StepUntil(() => PlayInfo.playkey != oldKey, 5));
			Assert.Equal(GameMode.MISSION, PlayInfo.gameMode);
			Assert.Contains(stone, PlayInfo.playUser.stones);
			var played = Score(Notes(24, NoteDecision.GREAT));
			Assert.True(TestGame.StepUntil(() => EngineLoop.activeScene == "PlayScene", 5));
			UIPlaySceneManager.instance.result.Open(played);
			Assert.True(TestGame.StepUntil(() => Me.gold == gold + 300, 5));	// stage 1's first-clear gold
			Assert.True(TestGame.StepUntil(() => (bool)Field(Active<UIResultMission>(), "m_effectComplete"), 8));	// the first-clear reward popup
			Assert.True(Active<UIResultMissionReward>().rewardGold.gameObject.activeSelf);

			TestGame.Do("call UIResultMissionReward.OnButtonClose", "call UIResultMission.OnButtonExit");	// back to the chapter: stage 2 next, for a star
			Assert.True(TestGame.StepUntil(() => EngineLoop.activeScene == "MainScene" && MissionItem(1, 1) != null, 10));
			Assert.Contains("[labelChapter] Chapter 1  1 / 4", Labels());
			TestGame.Do("call UIMissionItem#2.OnClick");
			play = Active<UIMissionPlay>();
			Assert.Equal(2, ((UIMissionItem)Field(play, "m_item")).mission.stageID);
			Assert.Equal("1", play.lockObject.labelCost.text);
			Assert.Contains("[maxCombo] Max combo 20 or more", Labels());
			Assert.DoesNotContain("[score] Score", Labels());
			TestGame.Do("call UIMissionPlay.OnButtonUnlock");
			Assert.True(TestGame.StepUntil(() => Me.star == 2, 5));
		}
		finally
		{
			TestServer.Restart();
		}
	}

	// The record of a chart keeps the best score, the highest rank and the all-combo once had, here and on the server.
	[Fact]
	public void RecordKeepsTheBestScoreRankAndAllCombo()
	{
		EnterMain();
		OpenSingle();
		PlaySingle(1, Notes(24, NoteDecision.GREAT));
		TestGame.Do("call UIResultSingle.OnButtonExit");
		Assert.True(TestGame.StepUntil(() => EngineLoop.activeScene == "MainScene" && Active<UISingleMusicListItem>() != null, 10));
		var worse = Notes(24, NoteDecision.GREAT);
		worse[3] = NoteDecision.MISS;
		worse[9] = NoteDecision.GOOD;
		PlaySingle(1, worse);
		var result = Active<UIResultSingle>();
		Assert.False(result.newRecordObject.activeSelf);

		Assert.Equal(300000, Me.musicRecord.GetScore(1, 0));
		Assert.Equal(MusicRank.RANK_P, Me.musicRecord.GetRank(1, 0));
		Assert.True(Me.musicRecord.IsAllCombo(1, 0));
		Assert.Equal(5, Me.star);	// no medal twice
		int[] record = null;
		PriveRen.Network.GameNet.Request<PriveRen.Network.NetGetRecordAll>("getRecordAll", null, (error, data) => record = data.records.First(r => r[0] == 1 && r[1] == 0));
		Assert.True(TestGame.StepUntil(() => record != null, 5));
		Assert.Equal(new[] { 1, 0, (int)MusicRank.RANK_P, 300000, 1 }, record);
	}

	// The result of a mission judges the play against the stage's conditions (chapter 1: score, max combo, misses).
	[Fact]
	public void MissionConditionsJudgeThePlay()
	{
		EnterMain();
		var result = NGUITools.AddChild(UIMainSceneManager.instance.gameObject, UIMainSceneManager.instance.msgboxExit).GetComponent<UIResultMission>();
		Func<int, NoteDecision[], bool> judge = (stage, decisions) =>
		{
			PlayInfo.InitMission("", GameApp.missionTable.Find(1, stage), false, new System.Collections.Generic.List<Stone>());
			return result.objective.SetData(Score(decisions));
		};
		var broken = Notes(24, NoteDecision.GREAT);
		broken[10] = NoteDecision.MISS;	// max combo 13
		var sixMisses = Notes(24, NoteDecision.GREAT);
		for (int i = 0; i < 6; i++) sixMisses[i * 4] = NoteDecision.MISS;

		Assert.True(judge(1, Notes(24, NoteDecision.GREAT)));	// score 150,000 or more
		Assert.False(judge(1, Notes(24, NoteDecision.BAD)));
		Assert.True(result.objective.scoreObject.failed.activeSelf);
		Assert.True(judge(2, Notes(24, NoteDecision.GOOD)));	// max combo 20 or more
		Assert.False(judge(2, broken));
		Assert.True(judge(3, broken));	// 5 misses at most
		Assert.False(judge(3, sixMisses));
		Assert.True(result.objective.missObject.failed.activeSelf);
	}

	// In play the mission HUD (UIPlayMission) keeps the stage's rules: the sixth miss of "5 misses at most" fails the play
	// before the chart ends; stage 4's NPC casts its skill stone on the player once its cool time (10 s) has run.
	[Fact]
	public void MissionRulesFailThePlayAndTheNpcCastsItsSkill()
	{
		EnterMain();
		var notes = (Func<UINoteManager>)(() => UIPlaySceneManager.instance?.noteManager);
		int received = 0;
		Action<Stone> onReceive = stone => received++;
		PlayScore.onReceiveStoneEvent += onReceive;
		try
		{
			foreach (int stage in new[] { 3, 4 })
			{
				PlayInfo.InitMission("", GameApp.missionTable.Find(1, stage), false, new System.Collections.Generic.List<Stone>());
				UISceneManager.LoadLevel("PlayScene", true);
				Assert.True(TestGame.StepUntil(() => EngineLoop.activeScene == "PlayScene" && notes() != null && notes().isInit && notes().isPlaying, 10));
				Assert.True(Active<UIPlayMission>() != null);
				for (int frame = 0; frame < 60 * 40 && notes().isPlaying; frame++) EngineLoop.Step();	// no touch: every note missed
				var score = notes().playScore;
				Assert.False(score.success);
				if (stage == 3)
				{
					Assert.Equal(6, score.nMiss);	// failed at the sixth of 24 notes
					Assert.Equal(0, received);
				}
			}
			Assert.True(received > 0);
		}
		finally
		{
			PlayScore.onReceiveStoneEvent -= onReceive;
		}
	}

	// Preview: a locked chart played from its unlock popup stops at 30 seconds (song 2's EXTREME chart lasts 34) and saves nothing.
	[Fact]
	public void PreviewOfALockedChartStopsAt30SecondsAndSavesNothing()
	{
		EnterMain();
		OpenSingle();
		TestGame.Do("call UISingleMusicDifficulty.OnButtonEasy", "call UISingleMusicDifficulty.OnButtonNormal", "call UISingleMusicDifficulty.OnButtonHard");	// EXTREME
		Assert.True(Me.musicRecord.IsLock(2, 3));
		Center(2).SendMessage("OnClick");
		Assert.True(TestGame.StepUntil(() => Active<UISingleMusicUnlock>() != null, 3));
		TestGame.Do("call UISingleMusicUnlock.OnButtonPreview");
		Assert.True(PlayInfo.isPreview);
		Assert.Equal("", PlayInfo.playkey);
		var notes = (Func<UINoteManager>)(() => UIPlaySceneManager.instance?.noteManager);
		Assert.True(TestGame.StepUntil(() => EngineLoop.activeScene == "PlayScene" && notes() != null && notes().isInit && notes().isPlaying, 10));
		Assert.True(PlayInfo.curMusic.noteTrack.playTime > PlayInfo.previewTime);
		notes().SetToolAuto(true);	// every note hit (as the chart tool's auto play does), so that the player lives
		EngineLoop.Run(PlayInfo.previewTime - 1f);
		Assert.True(notes().isPlaying);
		EngineLoop.Run(1.5f);
		Assert.False(notes().isPlaying);
		Assert.True(TestGame.StepUntil(() => UnityEngine.Object.FindObjectOfType<UIResultSingle>() != null, 10));	// the result, which saves a play (saveSingle)
		TestGame.StepUntil(() => false, 2);
		Assert.True(Me.musicRecord.IsLock(2, 3));
		int[][] records = null;
		PriveRen.Network.GameNet.Request<PriveRen.Network.NetGetRecordAll>("getRecordAll", null, (error, data) => records = data.records);
		Assert.True(TestGame.StepUntil(() => records != null, 5));
		Assert.Empty(records);
	}

	// A mode's help: opened on its first page, the player Busy; each touch fades to the next page, the one on the last closes
	// it and the player's status is back.
	[Fact]
	public void HelpPagesOnByTouchesAndCloseAfterTheLast()
	{
		EnterMain();
		UserStatus status = Me.status;
		UIMainSceneManager.instance.OpenSingleMode();
		Assert.True(TestGame.StepUntil(Settled, 5));
		TestGame.Do("call UISingleMode.OnButtonHelp");
		UIGameHelp help = Active<UIGameHelp>();
		bool[] Pages() => help.gameWidget.Select(page => page.gameObject.activeSelf).ToArray();
		Assert.Equal(new[] { true, false, false }, Pages());
		Assert.Equal(UserStatus.Busy, Me.status);
		TestGame.Do("call UIGameHelp.OnButtonClick", "wait 0.6");
		Assert.Equal(new[] { false, true, false }, Pages());
		TestGame.Do("back", "wait 0.6", "call UIGameHelp.OnButtonClick", "wait 0.6");	// the back key turns a page too
		Assert.Null(Active<UIGameHelp>());
		Assert.Equal(status, Me.status);
	}
}
