/*
 * Login and main-menu tests drive the game through TestGame and GameHost against TestServer,
 * stepping the engine loop until a condition holds. Each test makes a guest account; some relaunch
 * on the same data folder so that account logs in. Server behaviour comes from the settings passed
 * to TestServer.Restart, and every test that changes them restarts it plain in a finally. Overlap
 * cases open a second socket.io client with the account's link code and id. Binding reads the
 * signed-in identity from two process environment variables, and the remaining tests walk the main
 * menu's popups and back key.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using BestHTTP.SocketIO;
using PriveRen;
using PriveRen.Network;
using UnityEngine;
using Xunit;

/// <summary>
/// xUnit runs the classes of one collection one at a time, which these tests need because they
/// share the static engine, player and server state.
/// </summary>
[Collection("engine")]
public class LoginTests
{
	// The app started again on the same data folder: the account made there logs in.
	static void Relaunch(string dataPath)
	{
		// The field is private and static, so it is found by name; if it were renamed, GetField
		// would return null and the SetValue below would throw.
		var lastPlay = typeof(PlayInfo).GetField("m_lastInfo", BindingFlags.NonPublic | BindingFlags.Static);
		// The true argument lets Activator use a non-public parameterless constructor.
		lastPlay.SetValue(null, Activator.CreateInstance(lastPlay.FieldType, true));	// a new process has played nothing yet
		// The loop is reset before Start so the restarted host begins on a clean engine, then
		// reads the account saved in the given folder.
		EngineLoop.Reset();
		GameHost.Start(dataPath, TestServer.url);
	}

	// The message box opened from the prefab field of that name (NGUITools.AddChild keeps the prefab's name).
	static bool BoxOpen(string prefabField)
	{
		// Several message boxes can exist at once; only one that is open and carries that name
		// counts.
		return UnityEngine.Object.FindObjectsOfType<UIMessageBox>().Any(box => box.isOpened && box.name == prefabField);
	}

	// A new guest on a server started with these settings (the next test gets a plain server again).
	static bool NewGuestSees(Dictionary<string, string> settings, Func<bool> notice, params string[] commands)
	{
		// The try starts right after this restart so the finally always brings back a server with
		// default settings, even when a step throws.
		TestServer.Restart(settings);
		try
		{
			TestGame.Start();
			// Commands act on the create-account screen, so they wait until it is active; this
			// wait's result is not checked.
			if (commands.Length > 0)
			{
				TestGame.StepUntil(() => UnityEngine.Object.FindObjectOfType<UICreateAccount>()?.gameObject.activeInHierarchy == true);
				TestGame.Do(commands);
			}
			// Returns whether the notice appeared before the 10f limit ran out, so each caller
			// asserts it.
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
		// The modulo keeps the suffix short, e.g. a TickCount of 123456 gives "Newcomer456", so
		// repeated runs rarely reuse a name.
		TestGame.CreateAccount("Newcomer" + Environment.TickCount % 1000);

		// A fresh account goes straight into the tutorial's PlayScene rather than the main menu.
		Assert.Equal("PlayScene", EngineLoop.activeScene);
		Assert.True(Me.IsLoggedIn);
		Assert.StartsWith("Newcomer", Me.name);
		Assert.Equal(GameMode.TUTORIAL, PlayInfo.gameMode);
	}

	[Fact]
	public void ExistingAccountLogsInToTheMainMenu()
	{
		// The name is kept so the main menu's user label can be compared with it after the
		// relaunch.
		string name = "Regular" + Environment.TickCount % 1000;
		TestGame.CreateAccount(name);
		Relaunch(Application.persistentDataPath);

		Assert.True(TestGame.StepUntil(() => UnityEngine.Object.FindObjectOfType<UIMainMode>()?.userInfo.userName.text == name));
		Assert.Equal("MainScene", EngineLoop.activeScene);
		Assert.True(GameApp.isInitTable);
		// Unity's Caching.IsVersionCached checks that the asset bundle at the server's update URL
		// for this asset version is cached under version 1, so the update step downloaded it.
		Assert.True(Caching.IsVersionCached(GameApp.GetUpdateURL(Me.assetVersion), 1));
		Assert.Equal("Night Drive", Music.Find(2).title);
		var mode = UnityEngine.Object.FindObjectOfType<UIMainMode>();
		Assert.Equal("100", mode.userInfo.userCrystal.text);
		// The gold label uses a thousands separator, so 1000 shows as "1,000".
		Assert.Equal("1,000", mode.userInfo.userGold.text);
		// Assert.Same checks identity: the popup manager is the UIMainPopup in the scene, not a
		// copy.
		Assert.Same(UnityEngine.Object.FindObjectOfType<UIMainPopup>(), UISceneManager.popMgr);
		// the news come from the server (assets/news.json) and their count is the menu's badge
		Assert.True(TestGame.StepUntil(() => GameApp.gameNews.initialized));
		Assert.Equal(new[] { "Welcome", "Maintenance" }, GameApp.gameNews.items.Select(n => n.title));
		Assert.Equal(10001, GameApp.gameNews.items[0].newStones[0]);
		Assert.Equal(GameApp.gameNews.newNoticeCount.ToString(), mode.newNotices.newsCount.text);
	}

	[Fact]
	public void CreateAccountRefusesBadAndTakenNames()
	{
		TestGame.CreateAccount("Taken" + Environment.TickCount % 1000);
		// The stored name is read back from Me rather than rebuilt, so the later register attempt
		// uses exactly what the server accepted.
		string taken = Me.name;
		// Starting again without a relaunch shows the create-account screen once more, so a second
		// register can try the taken name.
		TestGame.Start();
		Assert.True(TestGame.StepUntil(() => UnityEngine.Object.FindObjectOfType<UICreateAccount>()?.gameObject.activeInHierarchy == true));
		UIInput.current = null;	// a new program: nothing typed yet
		Assert.True(GameHost.Execute("call UICreateAccount.OnInputSubmit", System.IO.TextWriter.Null));	// its error is logged, the program goes on

		// A 1-letter and a 17-letter name are both refused with the invalid-name box, which is
		// checked right after the register call without any StepUntil.
		foreach (var name in new[] { "A", "ABCDEFGHIJKLMNOPQ" })
		{
			TestGame.Do("type " + name);	// Enter: the photo shows the name's initial
			// The symbol is the name's first character after the bold tag, e.g. "A" gives "[b]A".
			Assert.Equal("[b]" + name[0], UnityEngine.Object.FindObjectOfType<UICreateAccount>().userInfo.userPhoto.symbol.label.text);
			TestGame.Do("call UICreateAccount.OnButtonRegister");
			// The name is the assertion's message, so a failure shows which case it was.
			Assert.True(BoxOpen("msgboxInvalidUsernamePrefab"), name);
			TestGame.Do("call UIMessageBox.OnButtonOK");
			Assert.False(BoxOpen("msgboxInvalidUsernamePrefab"));
		}
		// The taken name passes the local checks, so the refusal comes back from the server and
		// has to be stepped for.
		TestGame.Do("type " + taken, "call UICreateAccount.OnButtonRegister");
		Assert.True(TestGame.StepUntil(() => BoxOpen("msgboxBadUsernamePrefab")));
		Assert.Equal("LoginScene", EngineLoop.activeScene);
	}

	[Fact]
	public void ServerMaintenanceShowsItsEndTime()
	{
		// One hour ahead, in Unix milliseconds, handed to the server as a decimal string.
		long until = DateTimeOffset.UtcNow.AddHours(1).ToUnixTimeMilliseconds();
		Assert.True(NewGuestSees(new Dictionary<string, string> { { "MAINTENANCE_UNTIL", until.ToString() } },
			() => UnityEngine.Object.FindObjectOfType<UIServerMaintenance>()?.labelCountDown.text.EndsWith("s") == true));
		// Both sides go through ServerTime.ToDateTime and ToShortTimeString in the same process,
		// so they agree whatever the culture.
		Assert.Contains(ServerTime.ToDateTime(until).ToShortTimeString(), UnityEngine.Object.FindObjectOfType<UIServerMaintenance>().labelOpenTime.text);
	}

	[Fact]
	public void HigherAppVersionAsksForTheUpdate()
	{
		Assert.True(NewGuestSees(new Dictionary<string, string> { { "APP_VERSION", "9.0.0" } }, () => BoxOpen("msgboxNeedUpdate")));
		// The update box comes up before the create-account screen is ever made.
		Assert.Null(UnityEngine.Object.FindObjectOfType<UICreateAccount>());
	}

	[Fact]
	public void SuspendedAccountIsTurnedAway()
	{
		// The commands register a guest named Cheater with country KR; the SUSPEND setting then
		// makes the server answer with the hacking suspension.
		Assert.True(NewGuestSees(new Dictionary<string, string> { { "SUSPEND", "hack" } }, () => BoxOpen("msgboxAccountSuspendHacking"),
			"type Cheater", "call UICreateAccount.OnCountrySelected Country KR", "call UICreateAccount.OnButtonRegister"));
		Assert.False(GameNet.isConnected);
		Assert.False(BoxOpen("msgboxNetworkError"));	// the disconnect it makes is no network error
		Assert.Equal("LoginScene", EngineLoop.activeScene);
	}

	[Fact]
	public void NoServerGivesTheNetworkError()
	{
		Assert.True(NewGuestSees(new Dictionary<string, string> { { "PORT", "0" } }, () => BoxOpen("msgboxNetworkError")));
		Assert.False(GameHost.Execute("call UIMessageBox.OnButtonOK", System.IO.TextWriter.Null));	// its OK quits the app
	}

	[Fact]
	public void SameAccountFromAnotherDeviceEndsThisLogin()
	{
		TestGame.CreateAccount("Twin" + Environment.TickCount % 1000);
		Relaunch(Application.persistentDataPath);
		Assert.True(TestGame.StepUntil(() => UnityEngine.Object.FindObjectOfType<UIGameUpdate>()?.gameObject.activeInHierarchy == true));	// logged in, loading

		// BestHTTP takes extra query parameters as this ObservableDictionary; the same link code
		// and id make the server see a second login of this account.
		var query = new PlatformSupport.Collections.ObjectModel.ObservableDictionary<string, string>();
		query.Add("linkcode", GameApp.localUser.linkCode.ToString());
		query.Add("linkid", GameApp.localUser.linkID);
		// AutoConnect is off so the connection starts only at Open.
		var other = new SocketManager(new Uri(TestServer.url + "/socket.io/"), new SocketOptions { AutoConnect = false, AdditionalQueryParams = query });
		other.Open();
		try
		{
			Assert.True(TestGame.StepUntil(() => BoxOpen("msgboxOverlapError"), 10f));
			Assert.True(GameNet.isOverlap);
			// A fixed wait: the condition is never true, so it steps the full limit and its result
			// is ignored.
			TestGame.StepUntil(() => false, 1f);
			Assert.Equal("LoginScene", EngineLoop.activeScene);
		}
		finally
		{
			// Closed in the finally so the second login does not stay on the server for the next
			// test.
			other.Close();
		}
	}

	[Fact]
	public void DeviceTurnedAwayInTheMainMenuStaysOut()
	{
		TestGame.CreateAccount("Pair" + Environment.TickCount % 1000);
		Relaunch(Application.persistentDataPath);
		Assert.True(TestGame.StepUntil(() => UnityEngine.Object.FindObjectOfType<UIMainMode>() != null && GameNet.IsLoggedIn));

		var query = new PlatformSupport.Collections.ObjectModel.ObservableDictionary<string, string>();
		query.Add("linkcode", GameApp.localUser.linkCode.ToString());
		query.Add("linkid", GameApp.localUser.linkID);
		var other = new SocketManager(new Uri(TestServer.url + "/socket.io/"), new SocketOptions { AutoConnect = false, AdditionalQueryParams = query });
		bool otherTurnedAway = false;
		// The handler is added before Open so an overlap event sent to the second client cannot be
		// missed.
		other.Socket.On("event_overlap", (socket, packet, args) => otherTurnedAway = true);
		other.Open();
		try
		{
			Assert.True(TestGame.StepUntil(() => BoxOpen("msgboxOverlapError"), 10f));
			// Gives the game a short chance to log in again; unlike the case during loading, a
			// device turned away in the main menu stays in MainScene with the box up.
			TestGame.StepUntil(() => otherTurnedAway, 3f);
			Assert.False(otherTurnedAway);	// this device did not log in again
			Assert.Equal("MainScene", EngineLoop.activeScene);
			Assert.True(BoxOpen("msgboxOverlapError"));
		}
		finally
		{
			other.Close();
		}
	}

	// The game's connection drops under it (its socket.io client closes), as when the network goes away.
	static void DropConnection()
	{
		// Reflection reaches GameNet's private manager, then that manager's private client; any
		// renamed field makes GetField return null and the next call throw.
		object manager = typeof(GameNet).GetField("s_manager", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
		object client = typeof(SocketManager).GetField("m_client", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(manager);
		// Type.EmptyTypes picks the parameterless overload; the returned task is not awaited.
		client.GetType().GetMethod("DisconnectAsync", Type.EmptyTypes).Invoke(client, null);
	}

	[Fact]
	public void MainSceneLogsInAgainAfterADrop()
	{
		TestGame.CreateAccount("Roamer" + Environment.TickCount % 1000);
		Relaunch(Application.persistentDataPath);
		Assert.True(TestGame.StepUntil(() => UnityEngine.Object.FindObjectOfType<UIMainMode>() != null && GameNet.IsLoggedIn));
		int relogins = 0;
		// Counted through a static event, so the handler is removed in the finally or it would
		// outlive the test.
		Action counted = () => ++relogins;
		Me.onRelogin += counted;
		try
		{
			DropConnection();
			// The drop is awaited first, so the relogin wait below cannot pass on the connection
			// from before the drop.
			Assert.True(TestGame.StepUntil(() => GameNet.isConnected == false, 5f));
			// Requiring exactly one relogin means the wait also fails if two happen before it
			// checks.
			Assert.True(TestGame.StepUntil(() => relogins == 1 && GameNet.IsLoggedIn, 10f));
			Assert.Equal("MainScene", EngineLoop.activeScene);
			Assert.False(UIInputWait.isPlaying);
		}
		finally
		{
			Me.onRelogin -= counted;
		}
	}

	// The account of that data folder in MainScene, its options open, the Facebook button pressed and its bind box
	// answered OK: the account popup of the options (UIUserAccount) then signs in and binds.
	static UIUserAccount BindFacebook(string dataPath)
	{
		Relaunch(dataPath);
		// OpenOption needs popMgr, so the wait covers the scene, the manager and the login
		// together.
		Assert.True(TestGame.StepUntil(() => EngineLoop.activeScene == "MainScene" && UISceneManager.popMgr != null && GameNet.IsLoggedIn));
		UISceneManager.popMgr.OpenOption();
		TestGame.Do("call UIGameOptions.OnButtonFacebook");
		var account = UnityEngine.Object.FindObjectOfType<UIUserAccount>();
		// Array equality compares element by element: exactly one message box exists and it is the
		// bind box.
		Assert.Equal(new[] { account.facebook.msgboxBind }, UnityEngine.Object.FindObjectsOfType<UIMessageBox>());	// the one box up
		Assert.True(account.facebook.msgboxBind.isOpened);
		account.facebook.msgboxBind.OnButtonOK();
		return account;
	}

	static void SignIn(string id, string name)
	{
		// A null value deletes the variable, which is how the finally clears the identity.
		Environment.SetEnvironmentVariable("GAME_SOCIAL_ID", id);
		Environment.SetEnvironmentVariable("GAME_SOCIAL_NAME", name);
	}

	[Fact]
	public void BindingWithoutASignInFailsCleanly()
	{
		TestGame.CreateAccount("Loner" + Environment.TickCount % 1000);
		var account = BindFacebook(Application.persistentDataPath);

		// With no identity set, nothing should change after a short fixed wait: no link, no wait
		// spinner, no account choice, and the login stays up.
		TestGame.StepUntil(() => false, 0.5f);
		Assert.False(Me.links.isBindLink(LinkCode.FB));
		Assert.False(UIInputWait.isPlaying);
		Assert.Null(UnityEngine.Object.FindObjectOfType<UISelectAccount>());
		Assert.False(UnityEngine.Object.FindObjectOfType<UIGameOptions>().account.facebook.bindObject.activeSelf);
		Assert.True(GameNet.IsLoggedIn);
	}

	[Fact]
	public void BoundIdentityBringsItsAccountToAnotherGuest()
	{
		// "N" formats the GUID as hex without hyphens; its first 8 characters give each run an
		// identity the server has not seen.
		string id = "fb" + Guid.NewGuid().ToString("N").Substring(0, 8), owner = "Owner" + Environment.TickCount % 1000;
		TestGame.CreateAccount("Visitor" + Environment.TickCount % 1000);
		// Read after each CreateAccount, so each path names the folder that holds that account for
		// Relaunch.
		string visitor = Application.persistentDataPath;
		TestGame.CreateAccount(owner);
		string ownerData = Application.persistentDataPath;
		SignIn(id, "Fay");
		try
		{
			BindFacebook(ownerData);
			Assert.True(TestGame.StepUntil(() => Me.links.isBindLink(LinkCode.FB)));
			Assert.True(UnityEngine.Object.FindObjectOfType<UIGameOptions>().account.facebook.bindObject.activeSelf);

			// the guest on the other phone binds the same identity: it is the owner's, so it offers the switch
			BindFacebook(visitor);
			Assert.True(TestGame.StepUntil(() => UnityEngine.Object.FindObjectOfType<UISelectAccount>()?.otherChar.userName.text == owner));
			var select = UnityEngine.Object.FindObjectOfType<UISelectAccount>();
			Assert.Equal("Guest", select.currentChar.linkName.text);
			// Tuple equality compares both initials at once: V for the visitor and O for the
			// owner.
			Assert.Equal(("[b]V", "[b]O"), (select.currentChar.userPhoto.symbol.label.text, select.otherChar.userPhoto.symbol.label.text));
			TestGame.Do("call UISelectAccount.OnButtonAccept");
			var warning = select.warningBox;
			Assert.True(warning.gameObject.activeInHierarchy);
			TestGame.Do("call UISwitchWarning.OnButtonAccept");	// disabled until the confirm word is typed
			Assert.False(select.msgboxRelogin.isOpened);
			TestGame.Do("type confirm", "call UISwitchWarning.OnButtonAccept");
			Assert.True(select.msgboxRelogin.isOpened);
			select.msgboxRelogin.OnButtonOK();

			// After the relogin box's OK the game logs in again as the owner, now linked under FB
			// with the bound id.
			Assert.True(TestGame.StepUntil(() => EngineLoop.activeScene == "MainScene" && Me.name == owner && GameNet.IsLoggedIn));
			Assert.Equal(LinkCode.FB, GameApp.localUser.linkCode);
			Assert.Equal(id, GameApp.localUser.linkID);
		}
		finally
		{
			SignIn(null, null);
		}
	}

	[Fact]
	public void MainMenuOpensEachPopup()
	{
		TestGame.CreateAccount("Menu" + Environment.TickCount % 1000);
		Relaunch(Application.persistentDataPath);
		Assert.True(TestGame.StepUntil(() => UISceneManager.popMgr != null && GameNet.IsLoggedIn && UnityEngine.Object.FindObjectOfType<UIMainMode>() != null));
		IPopupManager menu = UISceneManager.popMgr;
		((UIMainPopup)menu).inventoryPrefab.GetComponent<UIStoneInven>().itemGrid.maxPerLine = 5;	// the prefab's grid
		Stone stone = Me.stones[0];
		Music music = Music.Find(2);
		// Several entries expect the same panel type; for example, all four shop openers should
		// show a UIShopPanel.
		var popups = new List<(string, Action, Type)>
		{
			("profile", () => menu.OpenProfile(Me.uid), typeof(UIUserInfoPanel)),
			("ranking", menu.OpenRanking, typeof(UIRankingPanel)),
			("battle ranking", menu.OpenBattleRanking, typeof(UIRankingPanel)),
			("friends", menu.OpenFriends, typeof(UIFriendsPanel)),
			("inventory", menu.OpenInventory, typeof(UIStoneInven)),
			("select stone", () => menu.OpenSelectStone(new List<Stone>(), s => { }), typeof(UIStoneInven)),
			("shop", menu.OpenShop, typeof(UIShopPanel)),
			("shop crystal", menu.OpenShopCrystal, typeof(UIShopPanel)),
			("shop gold", menu.OpenShopGold, typeof(UIShopPanel)),
			("shop coupon", menu.OpenShopCoupon, typeof(UIShopPanel)),
			("daily reward", menu.OpenDailyReward, typeof(UIDailyReward)),
			("chat", menu.OpenChatBox, typeof(UIChatting)),
			("whisper", () => menu.OpenChatWhisper(Me.uid, Me.name), typeof(UIChatting)),
			("play mode", menu.OpenPlayMode, typeof(UIPlayMode)),
			("options", menu.OpenOption, typeof(UIGameOptions)),
			("music ranking", () => menu.OpenMusicRanking(music, 0), typeof(UIMusicRanking)),
			("mission", menu.OpenMission, typeof(UIMissionPanel)),
			("stone info", () => menu.OpenStoneInfo(stone), typeof(UIStoneInfo)),
			("music info", () => menu.OpenMusicInfo(music, Music.FindNote(2, 0)), typeof(UIMusicInfo)),
			("buy stone", () => menu.OpenBuyStone(stone, UIStoneInfo.PriceType.Gold, 100, () => { }), typeof(UIStoneInfo)),
			("unequip stone", () => menu.OpenUnequipStone(stone, () => { }), typeof(UIStoneInfo)),
			("visualizer", menu.OpenVisualizerOption, typeof(UISettingVisualizer)),
			("sound sync", menu.OpenSoundSync, typeof(UISoundSync)),
			("credits", menu.OpenCredits, typeof(UICredit)),
		};
		// Failures are collected rather than asserted one by one, so a single run reports every
		// popup that went wrong.
		var failed = new List<string>();
		foreach (var (name, open, panel) in popups)
		{
			EngineLoop.lastException = null;
			// An exception thrown by the opener is stored in the same slot the engine loop uses,
			// so both kinds are reported alike.
			try { open(); } catch (Exception e) { EngineLoop.lastException = e; }
			TestGame.StepUntil(() => false, 0.1f);
			bool shown = UnityEngine.Object.FindObjectsOfType(panel).OfType<Component>().Any(c => c.gameObject.activeInHierarchy);
			// The message keeps only the first stack line, split at the line feed character 10.
			if (!shown || EngineLoop.lastException != null) failed.Add(name + ": " + (shown ? EngineLoop.lastException.Message + EngineLoop.lastException.StackTrace.Split((char)10)[0] : "not shown"));
		}
		Assert.Empty(failed);
	}

	// The phone's back key in the main menu: the topmost popup closes first; with none open the exit box asks, its Cancel
	// stays, its OK ends the app.
	[Fact]
	public void BackKeyClosesTheTopPopupThenAsksToQuit()
	{
		TestGame.CreateAccount("Back" + Environment.TickCount % 1000);
		Relaunch(Application.persistentDataPath);
		Assert.True(TestGame.StepUntil(() => GameNet.IsLoggedIn && UnityEngine.Object.FindObjectOfType<UIMainMode>() != null));
		bool Shown<T>() where T : Component => UnityEngine.Object.FindObjectsOfType<T>().Any(c => c.gameObject.activeInHierarchy);
		// Play mode opens over the shop, so the first back closes play mode and leaves the shop
		// showing.
		TestGame.Do("call UIMainPopup.OpenShop", "wait 1", "call UIMainPopup.OpenPlayMode", "wait 0.5", "back", "wait 0.5");
		Assert.False(Shown<UIPlayMode>());
		Assert.True(Shown<UIShopPanel>());
		TestGame.Do("back", "wait 0.5");
		Assert.False(Shown<UIShopPanel>());

		var screen = new System.IO.StringWriter();
		TestGame.Do("back");
		// The labels command writes each label as "[name] text" into the writer.
		GameHost.Execute("labels", screen);
		Assert.Contains("[labelMessage] Quit the game?", screen.ToString());
		// Execute returns true while the app goes on, so Cancel keeps it running; OK returns false
		// because it ends the app.
		Assert.True(GameHost.Execute("call UIMessageBox.OnButtonCancel", System.IO.TextWriter.Null));
		TestGame.Do("wait 0.5", "back");
		Assert.False(GameHost.Execute("call UIMessageBox.OnButtonOK", System.IO.TextWriter.Null));	// the app's end
	}
}
