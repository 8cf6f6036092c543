using System;
using PriveRen;
using UnityEngine;
using Xunit;

[Collection("engine")]
public class LoginTests
{
	// The app started again on the same data folder: the account made there logs in.
	static void Relaunch(string dataPath)
	{
		EngineLoop.Reset();
		GameHost.Start(dataPath, TestServer.url);
	}

	[Fact]
	public void NewGuestCreatesAnAccountAndStartsTheTutorial()
	{
		TestGame.CreateAccount("Newcomer" + Environment.TickCount % 1000);

		Assert.Equal("PlayScene", EngineLoop.activeScene);
		Assert.True(Me.IsLoggedIn);
		Assert.StartsWith("Newcomer", Me.name);
		Assert.Equal(GameMode.TUTORIAL, PlayInfo.gameMode);
	}

	[Fact]
	public void ExistingAccountLogsInToTheMainMenu()
	{
		string name = "Regular" + Environment.TickCount % 1000;
		TestGame.CreateAccount(name);
		Relaunch(Application.persistentDataPath);

		Assert.True(TestGame.StepUntil(() => UnityEngine.Object.FindObjectOfType<UIMainMode>()?.userInfo.userName.text == name));
		Assert.Equal("MainScene", EngineLoop.activeScene);
		Assert.True(GameApp.isInitTable);
		Assert.True(Caching.IsVersionCached(GameApp.GetUpdateURL(Me.assetVersion), 1));
		Assert.Equal("Night Drive", Music.Find(2).title);
		var mode = UnityEngine.Object.FindObjectOfType<UIMainMode>();
		Assert.Equal("100", mode.userInfo.userCrystal.text);
		Assert.Equal("1,000", mode.userInfo.userGold.text);
		Assert.Same(UnityEngine.Object.FindObjectOfType<UIMainPopup>(), UISceneManager.popMgr);
	}
}
