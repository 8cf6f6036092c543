using System;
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

	// A new account (from the tutorial's play scene) starts a single play of song <musicid> as UISingleMode does:
	// playSingle, PlayInfo.InitSingle, PlayScene; returns when the song's chart is loaded and playing.
	static void StartSingle(int musicid = 1, int noteid = 0)
	{
		TestGame.CreateAccount("Player" + Environment.TickCount % 100000);
		NetPlaySingle data = null;
		GameNet.Request<NetPlaySingle>("playSingle", new NetPlaySingle.Param { musicid = musicid, noteid = noteid }, (error, reply) => data = reply, true);
		Assert.True(TestGame.StepUntil(() => data != null));
		Music music = Music.Find(musicid);
		PlayInfo.InitSingle(data.playkey, data.rankers, music, music.GetNote(noteid), false);
		UISceneManager.LoadLevel("PlayScene", true);
		Assert.True(TestGame.StepUntil(() => UIPlaySceneManager.instance != null && notes.isInit && notes.isPlaying));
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
