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
	// the next test's server holds no festival
	public void Dispose()
	{
		TestServer.Restart();
	}

	static T Active<T>() where T : Behaviour => UnityEngine.Object.FindObjectsOfType<T>().FirstOrDefault(b => b.isActiveAndEnabled);
	static object Field(object o, string name) => o.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).GetValue(o);
	static void Frames(float seconds) { TestGame.StepUntil(() => false, seconds); }

	// A new account on a server holding that festival logs in again; the main menu's festival banner opens the hub.
	static void EnterFestival(string kind, string state)
	{
		TestServer.Restart(new Dictionary<string, string> { { "FESTIVAL", kind }, { "FESTIVAL_STATE", state } });
		TestGame.CreateAccount("Fest" + Environment.TickCount % 10000);
		string data = Application.persistentDataPath;
		EngineLoop.Reset();
		GameHost.Start(data, TestServer.url);
		Assert.True(TestGame.StepUntil(() => Active<UIMainMode>() != null && FestivalManager.status != FestivalManager.Status.None, 20));
		Frames(0.5f);
		TestGame.Do("call UIMainMode.OnButtonFestival");
		Assert.True(TestGame.StepUntil(() => Active<UIFestivalMode>() != null, 5), FestivalManager.status + " " + EngineLoop.activeScene + " " + (Active<UIMainMode>() != null));
		Frames(0.5f);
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
			Assert.True(TestGame.StepUntil(() => Active<UISurvivalMode>() != null, 5));
		}
		var stage = UnityEngine.Object.FindObjectsOfType<UISurvivalStage>().First(s => s.stageID == stageid);
		stage.SendMessage("OnClick");
		Assert.True(TestGame.StepUntil(() => Active<UISurvivalPlay>() != null, 5));
		Frames(0.3f);
		return Active<UISurvivalPlay>();
	}

	// The play panel's play button: playContest, then PlayScene with the contest's stage.
	static void PlayStage(string panel)
	{
		string oldKey = PlayInfo.playkey;
		TestGame.Do("call " + panel + ".OnButtonPlay");
		Assert.True(TestGame.StepUntil(() => PlayInfo.playkey != oldKey && EngineLoop.activeScene == "PlayScene" && UIPlaySceneManager.instance != null, 10));
	}

	// The result of a completed play, saved (saveContest) and shown to its end.
	static UIResultContest Result(PlayScore score)
	{
		UIPlaySceneManager.instance.result.Open(score);
		Assert.True(TestGame.StepUntil(() => Active<UIResultContest>() != null && (bool)Field(Active<UIResultContest>(), "m_rankComplete"), 10));
		return Active<UIResultContest>();
	}

	// Job 22: before the start the hub counts down, while it runs the lobby shows the days and today's quests,
	// after the end the result screen shows the top 3 and the next festival's countdown.
	[Fact]
	public void FestivalHubCountsDownShowsTheLobbyAndTheResult()
	{
		EnterFestival("survival", "coming");
		var coming = Active<UIFestivalComing>();
		Assert.Equal(FestivalManager.Status.Coming, FestivalManager.status);
		Assert.True(coming.nextFestival.gameObject.activeInHierarchy);
		Assert.Equal("00", coming.nextFestival.timeComp.hours.text);
		Assert.Contains(coming.nextFestival.timeComp.minutes.text, new[] { "59", "58" });
		string seconds = coming.nextFestival.timeComp.seconds.text;
		Assert.True(TestGame.StepUntil(() => coming.nextFestival.timeComp.seconds.text != seconds, 3));

		EnterFestival("survival", "playing");
		var lobby = Active<UIFestivalLobby>();
		Assert.Equal(new[] { "DAY 1", "DAY 2", "DAY 3", "THE END" },
			UnityEngine.Object.FindObjectsOfType<UIFestivalDayItem>().Where(d => d.isActiveAndEnabled).Select(d => d.labelDate.text));
		Assert.Equal("02", lobby.endTimeLeft.days.text);
		Assert.Equal(4, lobby.todayMission.items.Count(l => l.gameObject.activeSelf && l.text.EndsWith("(0/1)")));
		Assert.StartsWith("Get 1 all combos", lobby.todayMission.items[2].text);

		EnterFestival("concours", "ended");
		var result = Active<UIFestivalResult>();
		Assert.Equal(FestivalManager.Status.Ended, FestivalManager.status);
		Assert.True(result.nextFestival.gameObject.activeSelf);
		Assert.Equal("23", result.nextFestival.timeComp.hours.text);
		Assert.True(TestGame.StepUntil(() => result.top3User.All(u => u.gameObject.activeSelf), 3));	// nobody played: three empty places
		Assert.All(result.top3User, u => Assert.Equal(0, u.uid));
		Assert.False(result.rewardNotice.gameObject.activeSelf);
	}
}
