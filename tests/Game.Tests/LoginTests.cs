using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using BestHTTP.SocketIO;
using PriveRen;
using PriveRen.Network;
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

	// The message box opened from the prefab field of that name (NGUITools.AddChild keeps the prefab's name).
	static bool BoxOpen(string prefabField)
	{
		return UnityEngine.Object.FindObjectsOfType<UIMessageBox>().Any(box => box.isOpened && box.name == prefabField);
	}

	// A new guest on a server started with these settings (the next test gets a plain server again).
	static bool NewGuestSees(Dictionary<string, string> settings, Func<bool> notice, params string[] commands)
	{
		TestServer.Restart(settings);
		try
		{
			TestGame.Start();
			if (commands.Length > 0)
			{
				TestGame.StepUntil(() => UnityEngine.Object.FindObjectOfType<UICreateAccount>()?.gameObject.activeInHierarchy == true);
				TestGame.Do(commands);
			}
			return TestGame.StepUntil(notice, 10f);
		}
		finally
		{
			TestServer.Restart();
		}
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

	[Fact]
	public void CreateAccountRefusesBadAndTakenNames()
	{
		TestGame.CreateAccount("Taken" + Environment.TickCount % 1000);
		string taken = Me.name;
		TestGame.Start();
		Assert.True(TestGame.StepUntil(() => UnityEngine.Object.FindObjectOfType<UICreateAccount>()?.gameObject.activeInHierarchy == true));

		foreach (var name in new[] { "A", "ABCDEFGHIJKLMNOPQ" })
		{
			TestGame.Do("type " + name, "call UICreateAccount.OnButtonRegister");
			Assert.True(BoxOpen("msgboxInvalidUsernamePrefab"), name);
			TestGame.Do("call UIMessageBox.OnButtonOK");
			Assert.False(BoxOpen("msgboxInvalidUsernamePrefab"));
		}
		TestGame.Do("type " + taken, "call UICreateAccount.OnButtonRegister");
		Assert.True(TestGame.StepUntil(() => BoxOpen("msgboxBadUsernamePrefab")));
		Assert.Equal("LoginScene", EngineLoop.activeScene);
	}

	[Fact]
	public void ServerMaintenanceShowsItsEndTime()
	{
		long until = DateTimeOffset.UtcNow.AddHours(1).ToUnixTimeMilliseconds();
		Assert.True(NewGuestSees(new Dictionary<string, string> { { "MAINTENANCE_UNTIL", until.ToString() } },
			() => UnityEngine.Object.FindObjectOfType<UIServerMaintenance>()?.labelCountDown.text.EndsWith("s") == true));
		Assert.Contains(ServerTime.ToDateTime(until).ToShortTimeString(), UnityEngine.Object.FindObjectOfType<UIServerMaintenance>().labelOpenTime.text);
	}

	[Fact]
	public void HigherAppVersionAsksForTheUpdate()
	{
		Assert.True(NewGuestSees(new Dictionary<string, string> { { "APP_VERSION", "9.0.0" } }, () => BoxOpen("msgboxNeedUpdate")));
		Assert.Null(UnityEngine.Object.FindObjectOfType<UICreateAccount>());
	}

	[Fact]
	public void SuspendedAccountIsTurnedAway()
	{
		Assert.True(NewGuestSees(new Dictionary<string, string> { { "SUSPEND", "hack" } }, () => BoxOpen("msgboxAccountSuspendHacking"),
			"type Cheater", "call UICreateAccount.OnCountrySelected Country KR", "call UICreateAccount.OnButtonRegister"));
		Assert.False(GameNet.isConnected);
		Assert.Equal("LoginScene", EngineLoop.activeScene);
	}

	[Fact]
	public void NoServerGivesTheNetworkError()
	{
		Assert.True(NewGuestSees(new Dictionary<string, string> { { "PORT", "0" } }, () => BoxOpen("msgboxNetworkError")));
	}

	[Fact]
	public void SameAccountFromAnotherDeviceEndsThisLogin()
	{
		TestGame.CreateAccount("Twin" + Environment.TickCount % 1000);
		Relaunch(Application.persistentDataPath);
		Assert.True(TestGame.StepUntil(() => GameNet.IsLoggedIn));

		var query = new PlatformSupport.Collections.ObjectModel.ObservableDictionary<string, string>();
		query.Add("linkcode", GameApp.localUser.linkCode.ToString());
		query.Add("linkid", GameApp.localUser.linkID);
		var other = new SocketManager(new Uri(TestServer.url + "/socket.io/"), new SocketOptions { AutoConnect = false, AdditionalQueryParams = query });
		other.Open();
		try
		{
			Assert.True(TestGame.StepUntil(() => BoxOpen("msgboxOverlapError"), 10f));
			Assert.True(GameNet.isOverlap);
			TestGame.StepUntil(() => false, 1f);
			Assert.Equal("LoginScene", EngineLoop.activeScene);
		}
		finally
		{
			other.Close();
		}
	}

	// The game's connection drops under it (its socket.io client closes), as when the network goes away.
	static void DropConnection()
	{
		object manager = typeof(GameNet).GetField("s_manager", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
		object client = typeof(SocketManager).GetField("m_client", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(manager);
		client.GetType().GetMethod("DisconnectAsync", Type.EmptyTypes).Invoke(client, null);
	}

	[Fact]
	public void MainSceneLogsInAgainAfterADrop()
	{
		TestGame.CreateAccount("Roamer" + Environment.TickCount % 1000);
		Relaunch(Application.persistentDataPath);
		Assert.True(TestGame.StepUntil(() => UnityEngine.Object.FindObjectOfType<UIMainMode>() != null && GameNet.IsLoggedIn));
		int relogins = 0;
		Action counted = () => ++relogins;
		Me.onRelogin += counted;
		try
		{
			DropConnection();
			Assert.True(TestGame.StepUntil(() => GameNet.isConnected == false, 5f));
			Assert.True(TestGame.StepUntil(() => relogins == 1 && GameNet.IsLoggedIn, 10f));
			Assert.Equal("MainScene", EngineLoop.activeScene);
			Assert.False(UIInputWait.isPlaying);
		}
		finally
		{
			Me.onRelogin -= counted;
		}
	}
}
