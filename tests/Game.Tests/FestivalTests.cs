using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using PriveRen;
using PriveRen.Festival;
using PriveRen.Network;
using UnityEngine;
using Xunit;

[Collection("engine")]
public class FestivalTests : IDisposable
{
	// the next test's server holds no festival, and its game (a new process) no festival's stages nor last play
	public void Dispose()
	{
		TestServer.Restart();
		FestivalManager.Init(null);
		PlayInfo.lastInfo.gameMode = GameMode.NONE;
	}

	static T Active<T>() where T : Behaviour => UnityEngine.Object.FindObjectsOfType<T>().FirstOrDefault(b => b.isActiveAndEnabled);
	static object Field(object o, string name) => o.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).GetValue(o);
	static void Frames(float seconds) { TestGame.StepUntil(() => false, seconds); }

	// A new account on a server holding that festival logs in again; the main menu's festival banner opens the hub.
	static void EnterFestival(string kind, string state, string endMs = null)
	{
		var settings = new Dictionary<string, string> { { "FESTIVAL", kind }, { "FESTIVAL_STATE", state } };
		if (endMs != null) settings["FESTIVAL_END_MS"] = endMs;
		TestServer.Restart(settings);
		TestGame.CreateAccount("Fest" + Environment.TickCount % 10000);
		Relaunch();
	}

	// The game started again on the same device: the account logs in, the main menu's festival banner opens the hub.
	static void Relaunch()
	{
		string data = Application.persistentDataPath;
		EngineLoop.Reset();
		GameHost.Start(data, TestServer.url);
		Assert.True(TestGame.StepUntil(() => Active<UIMainMode>() != null && FestivalManager.status != FestivalManager.Status.None, 20));
		Assert.True(TestGame.StepUntil(() => Active<UIMainFestival>()?.texPoster.gameObject.activeInHierarchy == true, 5));	// the menu's festival poster
		Frames(0.5f);
		TestGame.Do("call UIMainMode.OnButtonFestival");
		Assert.True(TestGame.StepUntil(() => Active<UIFestivalMode>() != null, 5), FestivalManager.status + " " + EngineLoop.activeScene + " " + (Active<UIMainMode>() != null));
		Frames(0.5f);
	}

	// The festival mode shows that screen alone (none of its other screens and popups), with the diamonds held.
	static void Shows(Behaviour screen, UIIntEffect diamonds)
	{
		var mode = Active<UIFestivalMode>();
		Assert.Equal(new[] { screen }, new Behaviour[] { mode.festivalComing, mode.festivalLobby, mode.festivalResult, mode.contestRewardList,
			mode.festivalRanking, mode.festivalMission, mode.festivalShop }.Where(b => b.isActiveAndEnabled));
		Assert.True(diamonds.gameObject.activeInHierarchy);
		Assert.Equal(Me.diamond.ToString(), diamonds.GetComponent<UILabel>().text);
	}

	// What the play scene hands to the result: a finished play of that many notes, all judged as given.
	static PlayScore Score(int notes, NoteDecision decision)
	{
		var track = (NoteTrack)RuntimeHelpers.GetUninitializedObject(typeof(NoteTrack));
		foreach (var name in new[] { "noteCount", "maxCombo" })
			typeof(NoteTrack).GetField("<" + name + ">k__BackingField", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(track, notes);
		var score = new PlayScore(track);
		for (int i = 0; i < notes; i++) score.Decide(decision, true);
		score.PlayComplete(true);
		return score;
	}

	// From the lobby into the survival map; a tap on that stage opens its play panel.
	static UISurvivalPlay OpenSurvivalStage(int stageid)
	{
		if (Active<UISurvivalMode>() == null)
		{
			TestGame.Do("call UIFestivalLobby.OnButtonContest");
			Assert.True(TestGame.StepUntil(() => Active<UISurvivalMode>() != null, 5), string.Join(",", UnityEngine.Object.FindObjectsOfType<UIContestMode>().Select(c => c.GetType().Name + c.name + c.gameObject.activeInHierarchy)) + " lobby " + (Active<UIFestivalLobby>() != null));
		}
		Assert.True(TestGame.StepUntil(() => UnityEngine.Object.FindObjectsOfType<UISurvivalStage>().Any(s => s.stageID == stageid), 5), FestivalManager.stage.Count + " " + UnityEngine.Object.FindObjectsOfType<UISurvivalStage>().Length);
		var shown = UnityEngine.Object.FindObjectsOfType<UISurvivalStage>().Where(s => s.isActiveAndEnabled).OrderBy(s => -s.transform.position.y).ThenBy(s => s.transform.position.x).ToList();
		TestGame.Do("call UISurvivalStage#" + (shown.FindIndex(s => s.stageID == stageid) + 1) + ".OnClick");
		Assert.True(TestGame.StepUntil(() => Active<UISurvivalPlay>() != null, 5));
		Frames(0.3f);
		return Active<UISurvivalPlay>();
	}

	// The play panel's play button: playContest, then PlayScene with the contest's stage.
	// Returns the completed play of that many GREAT notes that the play scene will hand to the result.
	static PlayScore PlayStage(string panel, int notes = 0)
	{
		string oldKey = PlayInfo.playkey;
		TestGame.Do("call " + panel + ".OnButtonPlay");
		Assert.True(TestGame.StepUntil(() => PlayInfo.playkey != oldKey, 5));
		var score = notes > 0 ? Score(notes, NoteDecision.GREAT) : null;
		Assert.True(TestGame.StepUntil(() => EngineLoop.activeScene == "PlayScene" && UIPlaySceneManager.instance != null, 10));
		return score;
	}

	// The result of a completed play, saved (saveContest) and shown to its end.
	static UIResultContest Result(PlayScore score)
	{
		UIPlaySceneManager.instance.result.Open(score);
		Assert.True(TestGame.StepUntil(() => Active<UIResultContest>() != null && (bool)Field(Active<UIResultContest>(), "m_rankComplete"), 10));
		return Active<UIResultContest>();
	}

	// The hub shows one screen at a time, with the diamonds held: before the start it counts down, while it runs
	// the lobby shows the days and today's quests, after the end the result screen shows the top 3 and the next
	// festival's countdown.
	[Fact]
	public void FestivalHubCountsDownShowsTheLobbyAndTheResult()
	{
		EnterFestival("survival", "coming");
		var coming = Active<UIFestivalComing>();
		Shows(coming, coming.labelDiamond);
		Assert.Equal(FestivalManager.Status.Coming, FestivalManager.status);
		Assert.True(coming.nextFestival.gameObject.activeInHierarchy);
		Assert.Equal("00", coming.nextFestival.timeComp.hours.text);
		Assert.Contains(coming.nextFestival.timeComp.minutes.text, new[] { "59", "58" });
		string seconds = coming.nextFestival.timeComp.seconds.text;
		Assert.True(TestGame.StepUntil(() => coming.nextFestival.timeComp.seconds.text != seconds, 3));

		EnterFestival("survival", "playing");
		var lobby = Active<UIFestivalLobby>();
		Shows(lobby, lobby.labelPoint);
		Assert.Equal(new[] { "DAY 1", "DAY 2", "DAY 3", "THE END" },
			UnityEngine.Object.FindObjectsOfType<UIFestivalDayItem>().Where(d => d.isActiveAndEnabled).Select(d => d.labelDate.text));
		Assert.Equal("02", lobby.endTimeLeft.days.text);
		Assert.Equal(4, lobby.todayMission.items.Count(l => l.gameObject.activeSelf && l.text.EndsWith("(0/1)")));
		Assert.StartsWith("Get 1 all combos", lobby.todayMission.items[2].text);

		EnterFestival("concours", "ended");
		var result = Active<UIFestivalResult>();
		Shows(result, result.labelDiamond);
		Assert.Equal(FestivalManager.Status.Ended, FestivalManager.status);
		Assert.True(result.nextFestival.gameObject.activeSelf);
		Assert.Equal("23", result.nextFestival.timeComp.hours.text);
		Assert.True(TestGame.StepUntil(() => result.top3User.All(u => u.gameObject.activeSelf), 3));	// nobody played: three empty places
		Assert.All(result.top3User, u => Assert.Equal(0, u.uid));
		Assert.False(result.rewardNotice.gameObject.activeSelf);
		TestGame.Do("call UIFestivalResult.OnButtonBack");	// back to the main menu
		Assert.True(TestGame.StepUntil(() => Active<UIFestivalMode>() == null && Active<UIMainMode>() != null, 3));
		var output = new System.IO.StringWriter();
		Assert.False(GameHost.Execute("quit", output));	// the app's end schedules the next festival's notifications
		Assert.Contains(Localization.Get("msg_notification_festival_start"), output.ToString());
	}

	// The stage map and lives; a play that dies counts as failed, a life revives the stage, a completed play is
	// saved by the result (saveContest) and its Next opens the next stage, which plays again.
	[Fact]
	public void SurvivalStageFailsRevivesClearsAndGoesOnToTheNextStage()
	{
		EnterFestival("survival", "playing");
		var panel = OpenSurvivalStage(1);
		var mode = Active<UISurvivalMode>();
		Assert.Equal("3", mode.labelLife.text);
		Assert.Equal(5, FestivalManager.stage.Count);

		PlayStage("UISurvivalPlay");
		Assert.Equal(GameMode.FESTIVAL, PlayInfo.gameMode);
		Assert.Equal(1, PlayInfo.contest.stage.id);
		Assert.Equal(new List<int> { 2, 3, 4, 5 }, PlayInfo.contest.nextStage);
		TestGame.Do("call UIPlaySceneManager.OnButtonExit");	// died and left: no result saved
		Assert.True(TestGame.StepUntil(() => EngineLoop.activeScene == "MainScene", 10));
		Assert.True(TestGame.StepUntil(() => Active<UISurvivalMode>() != null, 10));
		Frames(0.5f);
		Assert.Equal(Stage.Status.Failed, FestivalManager.stage.Find(1).status);

		panel = OpenSurvivalStage(1);
		TestGame.Do("call UISurvivalPlay.OnButtonRevive");
		Assert.True(TestGame.StepUntil(() => FestivalManager.stage.Life == 2, 5));
		Assert.Equal("2", Active<UISurvivalMode>().labelLife.text);
		Assert.Equal(Stage.Status.None, FestivalManager.stage.Find(1).status);

		var result = Result(PlayStage("UISurvivalPlay", 20));
		Assert.True(result.nextButton.activeSelf);
		TestGame.Do("call UIResultContest.OnButtonNext");	// the stages are updated (getContestUpdate), stage 2's panel opens
		Assert.True(TestGame.StepUntil(() => Active<UISurvivalPlay>() != null && (int)Field(Active<UISurvivalPlay>(), "m_stageID") == 2, 5));
		Assert.Equal(Stage.Status.Success, FestivalManager.stage.Find(1).status);
		Assert.Equal(300000, FestivalManager.stage.Find(1).score);
		PlayStage("UISurvivalPlay");
		Assert.Equal(2, PlayInfo.contest.stage.id);
		Assert.Equal(new List<int> { 3, 4, 5 }, PlayInfo.contest.nextStage);
	}

	// The concours days are pages of six stages, paged by Next under their day's header; a tapped stage shows its
	// top 3 (getContestStageTop3) and plays (playContest, its sample chart in PlayScene, here played by the auto player);
	// the result saves it (saveContest); playing it again costs the retry gold.
	[Fact]
	public void ConcoursStagePlaysFromItsDayPageAndARetryCostsGold()
	{
		EnterFestival("concours", "playing");
		TestGame.Do("call UIFestivalLobby.OnButtonContest");
		Assert.True(TestGame.StepUntil(() => Active<UIConcoursMode>() != null && UnityEngine.Object.FindObjectsOfType<UIConcoursStage>().Count(s => s.isActiveAndEnabled) == 18, 5));
		var days = UnityEngine.Object.FindObjectsOfType<UIConcoursStep>().Where(d => d.isActiveAndEnabled).ToList();
		Assert.Equal(3, days.Count);
		Assert.Equal(Enumerable.Range(1, 6), days[0].stage.Select(s => s.stageData.id));
		Assert.Equal(Enumerable.Range(13, 6), days[2].stage.Select(s => s.stageData.id));
		var mode = Active<UIConcoursMode>();
		Assert.True(TestGame.StepUntil(() => !mode.tweenPlayer.enabled && mode.dateStep.labelStep.text.StartsWith("Day 1 ("), 3));	// opened on today's page
		TestGame.Do("call UIConcoursMode.OnButtonNext");
		Assert.StartsWith("Day 2 (", mode.dateStep.labelStep.text);

		TestGame.Do("call UIConcoursStage#1.OnClick");	// the first day's first stage
		Assert.Equal(1, ((UIConcoursStage)Field(mode, "m_seletedStage")).stageData.id);
		Assert.True(TestGame.StepUntil(() => ((System.Collections.IDictionary)Field(mode.stageInfo, "m_ranker")).Contains(1), 5));	// its top 3 (nobody yet)
		TestGame.Do("call UIConcoursMode.OnButtonPlay");
		Assert.True(TestGame.StepUntil(() => Active<UIConcoursPlay>() != null, 3));
		Frames(0.3f);
		Assert.Null(Active<UIMessageBox>());	// no box until the code opens one
		PlayStage("UIConcoursPlay");
		Assert.Equal(1, PlayInfo.contest.stage.id);
		Assert.Equal(new List<int> { 2, 3, 4, 5, 6 }, PlayInfo.contest.nextStage);
		var notes = UIPlaySceneManager.instance.noteManager;
		Assert.True(TestGame.StepUntil(() => notes.isInit && notes.isPlaying, 10));
		notes.SetToolAuto(true);
		EngineLoop.Run(PlayInfo.curMusic.noteTrack.playTime + 1f);
		Assert.True(TestGame.StepUntil(() => Active<UIResultContest>() != null && (bool)Field(Active<UIResultContest>(), "m_rankComplete"), 20));
		int score = notes.playScore.nScore;
		Assert.True(notes.playScore.finished && score > 250000);

		TestGame.Do("call UIResultContest.OnButtonExit");	// back to the concours, its stages updated (getContestUpdate)
		Assert.True(TestGame.StepUntil(() => EngineLoop.activeScene == "MainScene" && Active<UIConcoursMode>()?.tweenPlayer.enabled == false && FestivalManager.stage.Find(1).status == Stage.Status.Success, 10));
		Assert.Equal(score, FestivalManager.stage.Find(1).score);
		Frames(0.5f);
		TestGame.Do("call UIConcoursStage#1.OnClick", "call UIConcoursMode.OnButtonRetry");
		Assert.True(TestGame.StepUntil(() => Active<UIConcoursPlay>() != null, 3));
		Frames(0.3f);
		int gold = Me.gold;
		string oldKey = PlayInfo.playkey;
		TestGame.Do("call UIConcoursPlay.OnButtonRetry", "call UIMessageBox.OnButtonOK");	// the retry box's OK, the gold enough
		Assert.True(TestGame.StepUntil(() => PlayInfo.playkey != oldKey, 5));
		Assert.Equal(gold - GameApp.commonTable.FestivalRetryCost, Me.gold);
	}

	// Festival quests: an all-combo contest play moves today's all-combo quest on (addFestivalQuest); its reward, taken in
	// the quest popup, pays the diamonds (setFestivalQuestReward) once.
	[Fact]
	public void AnAllComboPlayMovesTheQuestOnAndItsRewardPaysDiamonds()
	{
		EnterFestival("survival", "playing");
		Assert.True(FestivalManager.IsMissionEnabled(QuestType.AllCombo));
		OpenSurvivalStage(1);
		Result(PlayStage("UISurvivalPlay", 20));
		var quest = FestivalManager.GetMissions().First(q => q.id == (int)QuestType.AllCombo);
		Assert.Equal((1, 1, 1), (quest.curCount, quest.tarCount, quest.rewardCount));
		Assert.False(FestivalManager.IsMissionEnabled(QuestType.AllCombo));	// done for today

		TestGame.Do("call UIResultContest.OnButtonExit");
		Assert.True(TestGame.StepUntil(() => EngineLoop.activeScene == "MainScene", 10));
		Assert.True(TestGame.StepUntil(() => Active<UISurvivalMode>() != null, 10));
		TestGame.Do("call UISurvivalMode.OnButtonBack");
		Assert.True(TestGame.StepUntil(() => Active<UISurvivalMode>() == null && Active<UIFestivalLobby>() != null && Active<UIFestivalLobby>().missionRewardNotice.gameObject.activeSelf, 5));
		Assert.Equal("1", Active<UIFestivalLobby>().missionRewardNotice.noticeCount.text);

		TestGame.Do("call UIFestivalLobby.OnButtonMission");
		Assert.True(TestGame.StepUntil(() => UnityEngine.Object.FindObjectsOfType<UIFestivalMissionItem>().Any(i => i.missionID == 3), 5));
		var item = UnityEngine.Object.FindObjectsOfType<UIFestivalMissionItem>().First(i => i.missionID == 3);
		Assert.True(item.buttonObj.activeSelf);
		int diamond = Me.diamond;
		item.OnButtonReward();
		Assert.True(TestGame.StepUntil(() => Me.diamond == diamond + 5, 5));
		Assert.Equal("5", Active<UIFestivalMissionReward>().labelPoint.text);
		Assert.True(item.completeObj.activeSelf);
		Assert.False(item.buttonObj.activeSelf);
		item.OnButtonReward();	// taken: the server refuses a second time
		Frames(0.5f);
		Assert.Equal(diamond + 5, Me.diamond);
	}

	// Festival shop: a tab a list, no box shown until opened; a coupon bought with diamonds in its box (purchaseFestival),
	// then the purchase's box; one that costs more than the diamonds left is refused before any request, in its box.
	[Fact]
	public void FestivalShopSellsForDiamondsAndRefusesWithoutEnough()
	{
		EnterFestival("concours", "playing");
		TestGame.Do("call UIFestivalLobby.OnButtonShop");
		Assert.True(TestGame.StepUntil(() => Active<UIFestivalShopItem>()?.shopItem != null, 5));	// the songs' tab first
		var shop = Active<UIFestivalShop>();
		Func<string> labels = () => { var w = new System.IO.StringWriter(); GameHost.Execute("labels", w); return w.ToString(); };
		Assert.Equal((10, "10", "1,000"), (Me.diamond, shop.labelPoint.GetComponent<UILabel>().text, shop.labelGold.GetComponent<UILabel>().text));
		Assert.Null(Active<UIMessageBox>());
		int easy = Me.GetCoupons(MusicMode.EASY), normal = Me.GetCoupons(MusicMode.NORMAL);

		TestGame.Do("call UIFestivalShop.OnToggleCoupon");
		Assert.Equal(new[] { 1, 2 }, UnityEngine.Object.FindObjectsOfType<UIFestivalShopItem>().Where(i => i.isActiveAndEnabled).Select(i => i.productID).OrderBy(i => i));
		TestGame.Do("call UIFestivalShopItem#1.OnClick", "call UIMessageBox.OnButtonOK");	// 1 easy coupon for 5 diamonds
		Assert.True(TestGame.StepUntil(() => Me.diamond == 5, 5));
		Frames(0.2f);	// the coupon's box closed
		Assert.Equal((easy + 1).ToString(), shop.couponInfo.labelEasy.text);
		Assert.Contains("[labelMessage] " + Localization.Get("msg_purchase_complete"), labels());
		Assert.Equal(new[] { shop.msgboxPurchaseComplete }, UnityEngine.Object.FindObjectsOfType<UIMessageBox>().Where(b => b.isActiveAndEnabled));

		TestGame.Do("call UIMessageBox.OnButtonOK", "call UIFestivalShopItem#2.OnClick", "call UIMessageBox.OnButtonOK");	// 1 normal coupon for 10: not enough
		Frames(0.5f);
		Assert.Contains("[labelMessage] " + Localization.Get("msg_not_enough_diamond"), labels());
		Assert.Equal((5, normal), (Me.diamond, Me.GetCoupons(MusicMode.NORMAL)));
	}

	static long At(double seconds) => DateTimeOffset.UtcNow.ToUnixTimeMilliseconds() + (long)(seconds * 1000);

	// FestivalManager follows the clock: before the next contest Coming, at its start Playing; a running contest
	// Playing, at its end Ended (the reward asked), at the next start Closed; a festival without contests None.
	[Fact]
	public void FestivalStatusChangesWithTheClock()
	{
		EnterFestival("survival", "playing");
		var seen = new List<FestivalManager.Status>();
		Action<FestivalManager.Status> onChange = status => seen.Add(status);
		FestivalManager.onChangeStatus += onChange;
		try
		{
			FestivalManager.Init(new FestivalData { order = 1, valid = false, contest = 1, cycle = 86400000,
				next = new FestivalData.Next { valid = true, contest = 1, start = At(1.2), end = At(100) } });
			Assert.Equal(FestivalManager.Status.Coming, FestivalManager.status);
			Assert.True(FestivalManager.nextLeftTime.TotalSeconds > 0);
			Assert.True(TestGame.StepUntil(() => seen.Contains(FestivalManager.Status.Playing), 3));	// the start (the server then tells the new contest)

			seen.Clear();
			FestivalManager.Init(new FestivalData { order = 1, valid = true, contest = 2, cycle = 86400000, start = At(-3600), end = At(1.2),
				next = new FestivalData.Next { valid = true, contest = 1, start = At(2.4), end = At(100) } });
			Assert.Equal(FestivalManager.Status.Playing, FestivalManager.status);
			Assert.Equal(ContestType.Concours, FestivalManager.contestType);
			Assert.Equal(1, FestivalManager.GetDay(ServerTime.Now));
			Assert.True(TestGame.StepUntil(() => FestivalManager.status == FestivalManager.Status.Closed, 4));
			Assert.Equal(new[] { FestivalManager.Status.Ended, FestivalManager.Status.Closed }, seen.Skip(seen.Count - 2));
			Assert.Equal(TimeSpan.Zero, FestivalManager.endLeftTime);

			FestivalManager.Init(new FestivalData { next = new FestivalData.Next() });
			Assert.Equal(FestivalManager.Status.None, FestivalManager.status);
		}
		finally
		{
			FestivalManager.onChangeStatus -= onChange;
		}
	}

	static int[] Row(int id, int status) => new[] { id, 1, 0, 0, 0, 0, 0, 0, status, 0, 0, 0 };

	// FestivalStage's next stages: survival every later stage; concours the other unplayed stages of the same day
	// (stages in sixes); revive gives a failed stage back, and an update of another stage count is dropped.
	[Fact]
	public void FestivalStageNextStagesFollowTheContestRules()
	{
		var stages = new FestivalStage();
		stages.Init(Enumerable.Range(1, 12).Select(id => Row(id, id == 9 ? 2 : id == 10 ? 1 : 0)).ToList());

		Assert.Equal(new[] { 4, 5, 6, 7, 8, 9, 10, 11, 12 }, stages.GetNextStageList(ContestType.Survival, 3));
		Assert.Equal(new[] { 7, 11, 12 }, stages.GetNextStageList(ContestType.Concours, 8));
		Assert.Equal(new[] { 2, 3, 4, 5, 6 }, stages.GetNextStageList(ContestType.Concours, 1));
		Assert.Empty(stages.GetNextStageList(ContestType.None, 1));

		stages.SetStageRevive(10);
		stages.SetStageRevive(9);
		Assert.Equal(Stage.Status.None, stages.Find(10).status);
		Assert.Equal(Stage.Status.Success, stages.Find(9).status);
		Assert.Equal(0, stages.Find(13).id);

		stages.Update(new List<int[]> { new[] { 1, 250000, 2, 3, 1, 90000 } });	// one row for twelve: dropped
		Assert.Equal(0, stages.Find(1).score);
		stages.Update(Enumerable.Range(1, 12).Select(id => new[] { id, id * 1000, 1, 2, 1, 500 }).ToList());
		var stage = stages.Find(4);
		Assert.Equal((4000, Stage.Status.Failed, 2, 1, 1, 500), (stage.score, stage.status, stage.playedCount, stage.passCount, stage.failCount, stage.average));
	}

	// Festival ranking and reward: a cleared stage ranks me first (getFestivalRanking, my rank and score); after the end
	// the result shows me in the top 3 and my tier's reward is taken once (setFestivalReward).
	[Fact]
	public void RankingAndTheRewardTakenOnceAfterTheEnd()
	{
		EnterFestival("survival", "playing", "15000");
		OpenSurvivalStage(1);	// the stages come (getContest); less than five minutes left: too late to play
		TestGame.Do("call UISurvivalPlay.OnButtonPlay");
		Frames(0.3f);
		Assert.True(Active<UISurvivalPlay>().closingBox.isOpened);
		Assert.Equal(Localization.Get("msg_contest_closing"), Active<UISurvivalPlay>().closingBox.labelMessage.text);
		string said = null;
		Assert.True(CC.Execute("clear 1", text => said = text));	// the festival's developer command: playContest, saveContest
		Assert.True(TestGame.StepUntil(() => said != null, 5));
		Assert.Equal("success !", said);

		TestGame.Do("call UISurvivalMode.OnButtonRanking");
		var ranking = Active<UIFestivalRanking>();
		Assert.True(TestGame.StepUntil(() => ranking.labelRanking.text != "-", 5));
		Assert.Equal("[i]1", ranking.labelRanking.text);
		Assert.Equal("[i]280,000", ranking.labelScore.text);
		Assert.True(TestGame.StepUntil(() => ((System.Collections.IList)Field(ranking, "m_itemList")).Count == 1, 5));
		var mine = (UIFestivalRanking.ItemInfo)((System.Collections.IList)Field(ranking, "m_itemList"))[0];
		Assert.Equal((Me.uid, "[i]1/5", "[i]280,000"), (mine.uid, mine.stage, mine.score));

		Assert.True(TestGame.StepUntil(() => FestivalManager.status == FestivalManager.Status.Ended, 20));	// the contest ends
		Assert.True(TestGame.StepUntil(() => FestivalManager.rewardID == 1, 10));	// getFestivalReward: the first tier
		Relaunch();
		var result = Active<UIFestivalResult>();
		Assert.True(TestGame.StepUntil(() => result.top3User[0].uid == Me.uid && result.top3User[0].survival.gameObject.activeSelf, 5));
		Assert.Equal("280,000", result.top3User[0].survival.score.text);
		Assert.Equal("1", result.rewardNotice.noticeCount.text);

		TestGame.Do("call UIFestivalResult.OnButtonContestReward");
		Assert.True(TestGame.StepUntil(() => UnityEngine.Object.FindObjectsOfType<UIContestRewardItem>().Any(i => i.rewardID == 1 && i.buttonObj.activeSelf), 5));
		var item = UnityEngine.Object.FindObjectsOfType<UIContestRewardItem>().First(i => i.rewardID == 1);
		int crystal = Me.crystal, stones = Me.stones.Count;
		item.OnButtonReward();
		Assert.True(TestGame.StepUntil(() => Me.crystal == crystal + 300, 5));
		Assert.Equal(stones + 1, Me.stones.Count);
		Assert.True(FestivalManager.isRewardTaken);
		Assert.True(item.completeObj.activeSelf);
		item.OnButtonReward();	// taken: refused
		Frames(0.5f);
		Assert.Equal(crystal + 300, Me.crystal);
	}
}
