using System;
using System.Collections.Generic;
using System.Linq;
using PriveRen;
using PriveRen.Network;
using UnityEngine;
using Xunit;
using Xunit.Abstractions;

[Collection("engine")]
public class PlayTests : IDisposable
{
	readonly ITestOutputHelper m_out;

	public PlayTests(ITestOutputHelper output)
	{
		m_out = output;
	}

	// the game's device id is the same for every test: a fresh server, so that the next test's guest is new
	public void Dispose()
	{
		TestServer.Restart();
	}

	static UIPlaySceneManager scene { get { return UIPlaySceneManager.instance; } }
	static UINoteManager notes { get { return UIPlaySceneManager.instance.noteManager; } }

	// A new account, its tutorial played (auto) to the main menu, starts a single play of song <musicid> as UISingleMode
	// does: playSingle, PlayInfo.InitSingle, PlayScene; returns when the song's chart is loaded and playing.
	static void StartSingle(int musicid = 1, int noteid = 0)
	{
		TestGame.CreateAccount("Player" + Environment.TickCount % 100000);
		Assert.True(TestGame.StepUntil(() => EngineLoop.activeScene == "MainScene" && UIMainSceneManager.instance != null, 30f));
		NetPlaySingle data = null;
		GameNet.Request<NetPlaySingle>("playSingle", new NetPlaySingle.Param { musicid = musicid, noteid = noteid }, (error, reply) => data = reply, true);
		Assert.True(TestGame.StepUntil(() => data != null));
		Music music = Music.Find(musicid);
		PlayInfo.InitSingle(data.playkey, data.rankers, music, music.GetNote(noteid), false);
		UISceneManager.LoadLevel("PlayScene", true);
		Assert.True(TestGame.StepUntil(() => UIPlaySceneManager.instance != null && notes.isInit && notes.isPlaying));
	}

	// The player's finger on the decide ring (NGUI's messages to the touch buttons), on time for every note of the chart:
	// a short note tapped, a long note held to its end, a link slid to its tail's key; runs until the play stops.
	static void TouchOnTime()
	{
		UIDecideTouch[] keys = notes.decideRing.decideTouches;
		var touches = new List<(float time, Action act)>();
		foreach (INote note in PlayInfo.curMusic.noteTrack.noteList.Where(n => n.isNote))
		{
			GameObject key = keys[(int)note.key - 1].gameObject;
			touches.Add((note.playTime, () => key.SendMessage("OnPress", true)));
			float up = note.playTime + 0.01f;
			if (note.isLong) up = note.longTime + 0.01f;
			if (note.isLink)
			{
				NoteLink tail = note.link.GetTail();
				GameObject tailKey = keys[(int)tail.key - 1].gameObject;
				touches.Add((tail.playTime, () => tailKey.SendMessage("OnDragOver")));
				up = tail.playTime + 0.01f;
			}
			touches.Add((up, () => key.SendMessage("OnPress", false)));
		}
		touches = touches.OrderBy(t => t.time).ToList();
		for (int i = 0, frames = 0; notes.isPlaying && frames < 6000; frames++)
		{
			EngineLoop.Step();
			while (i < touches.Count && notes.isPlaying && notes.currentTime >= touches[i].time) touches[i++].act();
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
		TestGame.StepUntil(() => scene.result.gameObject.activeSelf, 5f);
		Assert.True(scene.result.gameObject.activeSelf);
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
