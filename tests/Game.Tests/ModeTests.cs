using System;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using PriveRen;
using UnityEngine;
using Xunit;
using Xunit.Abstractions;

[Collection("engine")]
public class ModeTests
{
	readonly ITestOutputHelper m_out;
	public ModeTests(ITestOutputHelper output) { m_out = output; }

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
		Assert.True(TestGame.StepUntil(() => Active<UISingleMusicListItem>() != null, 5));
		var mode = Active<UISingleMode>();
		if (mode.couponCount.Length == 0)
			mode.couponCount = Enumerable.Range(0, 5).Select(i => new GameObject("coupon" + i).AddComponent<UILabel>()).ToArray();
	}

	// The song list centers the item of that song (as a drag of the list would).
	static UISingleMusicListItem Center(int musicid)
	{
		var item = UnityEngine.Object.FindObjectsOfType<UISingleMusicListItem>().First(i => i.isActiveAndEnabled && i.musicData != null && i.musicData.id == musicid);
		Active<UICurveScrollView>().onCenter(item.gameObject);
		return item;
	}

	// The campaign's song list centers its first song (as a drag would); its item, null before the list is up.
	static object CenterCampaign()
	{
		var mode = Active<UICampaignMode>();
		var items = mode == null ? null : (System.Collections.Generic.List<UICampaignMusicItem>)Field(mode, "m_itemList");
		if (items == null || items.Count == 0) return null;
		((UICampaignScrollView.OnCenterCallback)Field(mode.scrollView, "onCenter"))?.Invoke(items[0].gameObject);
		return Field(mode, "m_curItem");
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

		var like = mode.musicInfo.toggleMusicLike;
		like.value = true;
		UIToggle.current = like;
		mode.OnToggleFavorite();
		Assert.True(TestGame.StepUntil(() => Me.IsLikeMusic(1), 3));
		Assert.Equal(1, Music.Find(1).likeCount);

		string oldKey = PlayInfo.playkey;
		item.SendMessage("OnClick");	// a tap on the centered song plays it
		Assert.True(TestGame.StepUntil(() => PlayInfo.playkey != oldKey, 5));
		var played = Score(24, NoteDecision.GREAT);
		Assert.True(TestGame.StepUntil(() => EngineLoop.activeScene == "PlayScene", 5));
		UIPlaySceneManager.instance.result.Open(played);
		Assert.True(TestGame.StepUntil(() => Active<UIResultSingle>() != null && (bool)Field(Active<UIResultSingle>(), "m_rankComplete"), 10));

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
			TestGame.Do("call UISingleMusicUnlock.OnButtonUnlock");
			Assert.True(TestGame.StepUntil(() => Me.musicRecord.IsLock(2, 0) == false, 5));
			Assert.Equal(0, Me.GetCoupons(MusicMode.EASY));
			TestGame.Do("call UIMessageBox.OnButtonOK");
			TestGame.StepUntil(() => false, 0.5f);
			Assert.Null(Active<UISingleMusicUnlock>());

			Center(3).SendMessage("OnClick");
			Assert.True(TestGame.StepUntil(() => Active<UISingleMusicUnlock>() != null, 3));
			TestGame.Do("call UISingleMusicUnlock.OnButtonUnlock", "call UIMessageBox.OnButtonOK");	// no coupon: to the shop?
			Assert.True(TestGame.StepUntil(() => Active<UIShopPanel>() != null, 5));
			Assert.True(Me.musicRecord.IsLock(3, 0));
			TestGame.Do("call UIShopPanel.OnButtonClose", "call UISingleMusicUnlock.OnButtonClose");
			TestGame.StepUntil(() => false, 0.5f);

			TestGame.Do("call UISingleMusicDifficulty.OnButtonEasy", "call UISingleMusicList.OnButtonUnlockSelectOpen");	// NORMAL, select mode
			Assert.True(TestGame.StepUntil(() => Active<UISingleUnlockMode>() != null, 3));
			var unlock = Active<UISingleUnlockMode>();
			TestGame.StepUntil(() => unlock.frameTween.isPlaying == false, 3);
			unlock.toggleAll.value = true;
			UIToggle.current = unlock.toggleAll;
			TestGame.Do("call UISingleUnlockMode.OnToggleAll", "wait 0.1");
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
		var played = Score(24, NoteDecision.GREAT);
		Assert.True(TestGame.StepUntil(() => EngineLoop.activeScene == "PlayScene", 5));
		UIPlaySceneManager.instance.result.Open(played);
		Assert.True(TestGame.StepUntil(() => Me.campaign.currentLevel == 2, 5));
		Assert.Equal(coupons + 1, Me.GetCoupons(MusicMode.EASY));
		Assert.True(Me.campaign.Contains(1, 1));
		Assert.True(TestGame.StepUntil(() => Active<UIResultCampaign>()?.nextButton.activeSelf == true, 3));	// the next level's song

		TestGame.StepUntil(() => false, 3);
		TestGame.Do("call UIResultCampaign.OnButtonExit");
		Assert.True(TestGame.StepUntil(() => EngineLoop.activeScene == "MainScene" && CenterCampaign() != null, 10));
		Assert.Contains("[clearCount] 1/1", Labels());	// back at the level played, cleared
		TestGame.Do("call UICampaignMode.OnButtonLevel");
		CenterCampaign();
		Assert.Contains("[labelMusicLeve] LEVEL 2", Labels());
		Assert.True(Active<UICampaignMode>().musicInfo.menuPlayObject.activeSelf);	// open to play
	}
}
