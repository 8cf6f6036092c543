using System;
using System.Linq;
using PriveRen;
using PriveRen.Network;
using UnityEngine;
using Xunit;

// Friends, rankings, chat, profile, options and notifications, driven from a logged-in account's MainScene.
[Collection("engine")]
public class SocialTests : IDisposable
{
	static int s_count;

	// The next test starts as on a fresh phone.
	public void Dispose() { OtherDevice(); }

	// A new guest account (its data folder); it ends in the tutorial's PlayScene.
	static string NewAccount(string name)
	{
		OtherDevice();
		string data = TestGame.Start();
		TestGame.StepUntil(() => UnityEngine.Object.FindObjectOfType<UICreateAccount>()?.gameObject.activeInHierarchy == true);
		TestGame.Do("type " + name, "call UICreateAccount.OnCountrySelected Country KR", "call UICreateAccount.OnButtonRegister");
		Assert.True(TestGame.StepUntil(() => EngineLoop.activeScene == "PlayScene"));
		return data;
	}

	// The account of that data folder starts again and logs in to MainScene.
	static void Enter(string data)
	{
		OtherDevice();
		EngineLoop.Reset();
		GameHost.Start(data, TestServer.url);
		Assert.True(TestGame.StepUntil(() => EngineLoop.activeScene == "MainScene" && UISceneManager.popMgr != null));
	}

	// As on another phone: the connection closes and the game's store is read again from the next data folder.
	static void OtherDevice()
	{
		PriveRen.Network.GameNet.Disconnect();
		TestGame.StepUntil(() => PriveRen.Network.GameNet.isConnected == false, 5);
		typeof(GamePrefs).GetField("s_data", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).SetValue(null, null);
	}

	static string Unique(string name) { return name + (Environment.TickCount % 10000) + (s_count++); }

	static T Find<T>() where T : Component
	{
		return UnityEngine.Object.FindObjectsOfType<T>().FirstOrDefault(c => c.gameObject.activeInHierarchy);
	}

	static bool Shows(string text)
	{
		return UnityEngine.Object.FindObjectsOfType<UILabel>().Any(l => l.gameObject.activeInHierarchy && l.text == text);
	}

	[Fact]
	public void FriendsFindFollowUnfollowAndProfile()
	{
		string other = Unique("Pal"), me = Unique("Me");
		string otherData = NewAccount(other);
		int otherUid = Me.uid;
		string myData = NewAccount(me);
		Enter(myData);

		// the friends' tabs as a player touches them: find, follow, the following list, a profile, unfollow
		TestGame.Do("call UIMainPopup.OpenFriends", "call UIFriendsPanel.OnToggleFind", "type " + other, "call UIFriendFindList.OnButtonFind");
		Assert.True(TestGame.StepUntil(() => Find<UIFriendListItem>()?.itemData?.uid == otherUid, 5));
		TestGame.Do("call UIFriendListItem.OnButtonFollow");
		Assert.True(TestGame.StepUntil(() => Me.community.isFollowing(otherUid), 5));

		TestGame.Do("call UIFriendsPanel.OnToggleFollowing");
		Assert.False(Find<UIFriendsPanel>().findList.gameObject.activeSelf);
		Assert.True(TestGame.StepUntil(() => Find<UIFriendListItem>()?.itemData?.uid == otherUid && Shows(other), 5));

		TestGame.Do("call UIFriendListItem.OnClick");
		Assert.True(TestGame.StepUntil(() => Find<UIUserInfoPanel>()?.userProfile.userInfo.userName.gameObject.activeInHierarchy == true &&
			Find<UIUserInfoPanel>().userProfile.userInfo.userName.text == other, 5));
		TestGame.Do("call UIUserInfoPanel.OnButtonClose");

		// the one followed sees the follower in the followers' tab
		Enter(otherData);
		TestGame.Do("call UIMainPopup.OpenFriends", "call UIFriendsPanel.OnToggleFollowers");
		Assert.True(TestGame.StepUntil(() => Find<UIFriendListItem>()?.itemData?.name == me && Shows(me), 5));

		Enter(myData);
		TestGame.Do("call UIMainPopup.OpenFriends");	// the following tab first
		Assert.True(TestGame.StepUntil(() => Find<UIFriendListItem>()?.itemData?.uid == otherUid, 5));
		TestGame.Do("call UIFriendListItem.OnButtonUnfollow");
		Assert.True(TestGame.StepUntil(() => Me.community.isFollowing(otherUid) == false, 5));
	}

	// The stand-in sign-in's local identity (GAME_SOCIAL_*) of this process.
	static void SignInAs(string id, string friend)
	{
		Environment.SetEnvironmentVariable("GAME_SOCIAL_ID", id);
		Environment.SetEnvironmentVariable("GAME_SOCIAL_NAME", id + " name");
		Environment.SetEnvironmentVariable("GAME_SOCIAL_FRIENDS", friend);
	}

	// The friends panel's Facebook tab; the login offered there binds the signed-in identity and lists its friends.
	static UIFriendFacebookList OpenFacebookFriends()
	{
		UISceneManager.popMgr.OpenFriends();
		var list = Find<UIFriendsPanel>().facebookList;
		list.gameObject.SetActive(true);
		Assert.True(list.loginButton.activeSelf);
		list.OnButtonFacebookLogin();
		Find<UIMessageBox>()?.OnButtonOK();
		return list;
	}

	[Fact]
	public void FacebookFriendsSendReceiveAndTradeStamps()
	{
		TestServer.Restart(new System.Collections.Generic.Dictionary<string, string> { { "START_STAMP", "9" } });
		try
		{
			string idA = Unique("fbA"), idB = Unique("fbB");
			string dataB = NewAccount(Unique("Bee"));
			int uidB = Me.uid;
			string dataA = NewAccount(Unique("Ann"));
			int uidA = Me.uid;

			SignInAs(null, null);
			Enter(dataB);
			var offered = OpenFacebookFriends();
			TestGame.StepUntil(() => false, 1);
			Assert.False(Me.links.isBindLink(LinkCode.FB));
			Assert.True(offered.loginButton.activeSelf);

			SignInAs(idB, idA);
			Enter(dataB);
			OpenFacebookFriends();
			Assert.True(TestGame.StepUntil(() => Me.links.isBindLink(LinkCode.FB), 5));

			SignInAs(idA, idB);
			Enter(dataA);
			OpenFacebookFriends();
			Assert.True(TestGame.StepUntil(() => Find<UIFriendFacebookItem>()?.itemData?.uid == uidB, 5));
			Find<UIFriendFacebookItem>().OnButtonFollow();
			Assert.True(TestGame.StepUntil(() => Me.community.isFollowing(uidB), 5));
			Find<UIFriendFacebookItem>().OnButtonSendGift();
			TestGame.StepUntil(() => false, 1);

			SignInAs(idB, idA);
			Enter(dataB);
			var list = OpenFacebookFriends();
			Assert.True(TestGame.StepUntil(() => Find<UIFriendFacebookItem>()?.itemData?.hasGift == true, 5));
			Find<UIFriendFacebookItem>().OnButtonReceiveGift();
			Assert.True(TestGame.StepUntil(() => Me.stamp == 10, 5));

			// product 1 pays refine points and is offered again (the next product needs a stone from the stamps)
			int refine = Me.refine;
			var stamp = list.gameObject.GetComponent<UIFriendFacebookStamp>();
			for (int paid = 1; paid <= 2; paid++)
			{
				Assert.True(TestGame.StepUntil(() => stamp.buttonObject.activeSelf, 5));
				TestGame.Do("call UIFriendFacebookStamp.OnButtonReceive");
				Assert.True(TestGame.StepUntil(() => Me.stamp == 10 - 5 * paid && Me.refine == refine + paid, 5));
			}
		}
		finally
		{
			SignInAs(null, null);
			TestServer.Restart();
		}
	}

	// The logged-in account plays a free chart to a clear with its recording, as UIResultSingle saves it.
	static Music RecordScore(int score)
	{
		var music = GameApp.musicTable.Find(GameApp.musicTable.GetFreeMusic()[0]);
		var note = music.GetNote(0);
		bool saved = false;
		PriveRen.Network.GameNet.Request<PriveRen.Network.NetPlaySingle>("playSingle", new PriveRen.Network.NetPlaySingle.Param { musicid = music.id, noteid = 0 }, (error, play) =>
		{
			var param = new PriveRen.Network.NetSaveSingle.SuccessParam { playkey = play.playkey };
			param.result.score = score;
			param.result.rank = (int)MusicRank.RANK_S;
			var replay = new PriveRen.Replay.RecordData(GameMode.SINGLE, music, note).ToBytes();
			PriveRen.Network.GameNet.Request<PriveRen.Network.NetSaveSingle>("saveSingle", (e, d) => saved = e == 0, param, replay);
		});
		Assert.True(TestGame.StepUntil(() => saved, 5));
		return music;
	}

	static UIRankingListItem Row(int uid)
	{
		return UnityEngine.Object.FindObjectsOfType<UIRankingListItem>().FirstOrDefault(r => r.gameObject.activeInHierarchy && r.iteminfo?.uid == uid);
	}

	[Fact]
	public void RankingsListPlayersOpenProfilesAndReplays()
	{
		string top = Unique("Top");
		NewAccount(top);
		int topUid = Me.uid;
		var music = RecordScore(900000);
		Enter(NewAccount(Unique("Fan")));

		// the rankings' tabs as a player touches them: single of all players (first) and of the region, battle, countries
		TestGame.Do("call UIMainPopup.OpenRanking");
		var panel = Find<UIRankingPanel>();
		Assert.True(TestGame.StepUntil(() => Row(topUid) != null && Shows(top), 5));
		Row(topUid).SendMessage("OnClick");
		Assert.True(TestGame.StepUntil(() => Find<UIUserInfoPanel>() != null, 5));
		TestGame.Do("call UIUserInfoPanel.OnButtonClose", "call UIRankingPanel.OnToggleSingleRegion");
		Assert.False(panel.singleAll.gameObject.activeSelf);
		Assert.True(TestGame.StepUntil(() => Row(topUid) != null && Row(Me.uid) != null, 5));

		TestGame.Do("call UIMainPopup.OpenBattleRanking");
		Assert.True(panel.toggleBattle.value);
		Assert.True(TestGame.StepUntil(() => panel.battleAll.labelRanking.text.StartsWith("[i]") && Row(topUid) != null, 5));
		TestGame.Do("call UIRankingPanel.OnToggleBattleRegion");
		Assert.True(TestGame.StepUntil(() => panel.battleRegion.labelRanking.text.StartsWith("[i]") && Row(Me.uid) != null, 5));
		TestGame.Do("call UIRankingPanel.OnToggleCountry");
		Assert.True(TestGame.StepUntil(() => panel.nationRank.myRanking.text.StartsWith("[i]"), 5));

		UISceneManager.popMgr.OpenMusicRanking(music, 0);	// the single mode's ranking button, its song chosen
		var musicRanking = Find<UIMusicRanking>();
		Assert.True(musicRanking.easyButton.toggle.value);
		UIMusicRankingItem row = null;
		Assert.True(TestGame.StepUntil(() => (row = UnityEngine.Object.FindObjectsOfType<UIMusicRankingItem>().FirstOrDefault(r => r.gameObject.activeInHierarchy && r.iteminfo?.uid == topUid)) != null, 5));
		row.OnButtonReplay();
		Assert.True(TestGame.StepUntil(() => EngineLoop.activeScene == "PlayScene", 10));
		Assert.Equal(GameMode.REPLAY, PlayInfo.gameMode);
	}

	// Another player's phone, online at the same time: a bare socket.io client logged in with that account's id, over
	// WebSocket as the game connects (a polling client's first emit was at times lost).
	static SocketIOClient.SocketIO OtherPhone(string uuid)
	{
		var options = new SocketIOClient.SocketIOOptions { Path = "/socket.io", Reconnection = false, Transport = SocketIOClient.Common.TransportProtocol.WebSocket };
		options.Query = new System.Collections.Specialized.NameValueCollection { { "linkcode", "NO" }, { "linkid", uuid }, { "uuid", uuid } };
		var client = new SocketIOClient.SocketIO(new Uri(TestServer.url), options);
		Assert.True(client.ConnectAsync().Wait(5000));
		return client;
	}

	static void Emit(SocketIOClient.SocketIO client, string method, object param)
	{
		client.EmitAsync(method, new System.Collections.Generic.List<object> { param }).Wait(5000);
	}

	[Fact]
	public void ChatPushesReachTickerBadgeAndChatBox()
	{
		TestServer.Restart(new System.Collections.Generic.Dictionary<string, string> { { "NOTICE", "Server notice" } });
		SocketIOClient.SocketIO pal = null;
		try
		{
			string palName = Unique("Chatty");
			NewAccount(palName);
			int palUid = Me.uid;
			string palId = GameApp.uuid;
			Enter(NewAccount(Unique("Listener")));
			Assert.Contains(GameChat.messages, m => m.type == ChatEventType.Notice);

			// the main menu's ticker and chat button (scene content)
			var ticker = UIMainSceneManager.instance.chatNotice.GetComponent<UIChatNotice>();
			var badge = UIMainSceneManager.instance.chatNotice.GetComponent<UIChatButton>();
			EngineLoop.Run(3.1f);	// the ticker holds back what comes within 3 s of game time of the last
			pal = OtherPhone(palId);
			Emit(pal, "chat", new { channel = GameChat.Channel, message = "Hello all" });
			Assert.True(TestGame.StepUntil(() => ticker.chatText.text.Contains("Hello all") && badge.noticeCount.text == "1"), ticker.chatText.text + "|" + badge.noticeCount.text + "|" + GameChat.messages.Count);
			Emit(pal, "whisper", new { uid = Me.uid, message = "psst" });
			Assert.True(TestGame.StepUntil(() => ticker.chatText.text.Contains("from [90ff00]" + palName) && badge.noticeCount.text == "2"));
			EngineLoop.Run(3.1f);
			string whisperShown = ticker.chatText.text;
			RecordScore(700000);	// the ticker's text comes from its label key, scene content not here
			Assert.True(TestGame.StepUntil(() => GameChat.messages.Any(m => m.type == ChatEventType.MusicRecord) && ticker.chatText.text != whisperShown));

			badge.SendMessage("OnClick");
			var box = Find<UIChatting>();
			Assert.False(badge.noticeObject.activeSelf);
			Assert.Contains("Server notice", box.labelMessages.text);
			Assert.Contains("Hello all", box.labelMessages.text);
			Assert.Contains("psst", box.labelMessages.text);
			Assert.Contains("700,000 #1", box.labelMessages.text);
			TestGame.Do("type Hi back");	// Enter sends
			Assert.True(TestGame.StepUntil(() => box.labelMessages.text.Contains(Me.name + "[ffffff]: Hi back")));

			string whispered = null;
			pal.On("event_whisper", response => { whispered = response.GetValue<System.Text.Json.JsonElement>(0).GetProperty("message").GetString(); return System.Threading.Tasks.Task.CompletedTask; });
			UISceneManager.popMgr.OpenChatWhisper(palUid, palName);
			TestGame.Do("type just you");
			Assert.True(TestGame.StepUntil(() => box.labelMessages.text.Contains(Me.name + " > " + palName) && whispered == "just you"));
		}
		finally
		{
			pal?.DisconnectAsync().Wait(5000);
			TestServer.Restart();
		}
	}

	[Fact]
	public void ProfileEditNameCountryPhotoAndMessage()
	{
		string name = Unique("Editor");
		Enter(NewAccount(name));
		Assert.True(TestGame.StepUntil(() => Find<UIMainMode>() != null, 5));
		TestGame.Do("call UIMainMode.OnButtonProfile");
		var info = Find<UIUserInfoPanel>();
		Assert.True(TestGame.StepUntil(() => info.userProfile.userName == name && info.userProfile.widget.alpha >= 1f, 5));
		TestGame.Do("call UIUserInfoPanel.OnButtonEdit");
		var edit = Find<UIUserEditProfile>();
		Assert.True(TestGame.StepUntil(() => edit.widget.alpha >= 1f && Shows(name), 5));

		// a name of 2 to 16 characters, changed once: its accept takes a touch once a new name is entered
		static string Say(string command) { var w = new System.IO.StringWriter(); GameHost.Execute(command, w); return w.ToString(); }
		TestGame.Do("call UIUserEditProfile.OnButtonUsername");
		Assert.Equal("buttonAccept is disabled", Say("call UIUserChangeName.OnButtonAccept").Trim());
		TestGame.Do("type " + name);
		Assert.Equal("buttonAccept is disabled", Say("call UIUserChangeName.OnButtonAccept").Trim());
		foreach (var bad in new[] { "X", "Seventeen_letters" })
		{
			TestGame.Do("type " + bad, "call UIUserChangeName.OnButtonAccept", "call UIMessageBox.OnButtonOK");
			TestGame.StepUntil(() => false, 0.2f);	// the box closes
		}
		Assert.Equal(name, Me.name);
		string newName = Unique("Renamed");
		TestGame.Do("type " + newName, "call UIUserChangeName.OnButtonAccept", "call UIMessageBox.OnButtonOK");
		Assert.True(TestGame.StepUntil(() => Me.name == newName && Me.isNameChanged, 5));
		Assert.Equal("buttonChangeUsername is disabled", Say("call UIUserEditProfile.OnButtonUsername").Trim());

		// the one country change is not used up by the country the account has
		TestGame.StepUntil(() => false, 0.5f);
		TestGame.Do("call UIUserEditProfile.OnButtonNation", "call UIUserChangeCountry.OnCountrySelected Country KR");
		Assert.Equal("buttonAccept is disabled", Say("call UIUserChangeCountry.OnButtonAccept").Trim());
		TestGame.Do("call UIUserChangeCountry.OnCountrySelected Country US", "call UIUserChangeCountry.OnButtonAccept", "call UIMessageBox.OnButtonOK");
		Assert.True(TestGame.StepUntil(() => Me.nation == "US" && Me.isCountryChanged, 5));
		Assert.Equal("buttonChangeCountry is disabled", Say("call UIUserEditProfile.OnButtonNation").Trim());

		TestGame.StepUntil(() => false, 0.5f);
		TestGame.Do("call UIUserEditProfile.OnButtonPhoto");
		TestGame.StepUntil(() => false, 0.5f);	// its items come after the open tween
		// a Google Play bind with no avatar shows the symbol, not a wait that never ends
		SignInAs(Unique("gp"), null);
		TestGame.Do("call UIUserSelectPhotoItem#2.OnButtonConnect", "call UIMessageBox.OnButtonOK");
		SignInAs(null, null);
		var googlePlay = UnityEngine.Object.FindObjectsOfType<UIUserSelectPhotoItem>().Single(item => item.linkCode == LinkCode.GP);
		Assert.True(TestGame.StepUntil(() => Me.links.isBindLink(LinkCode.GP) && googlePlay.photoObject.activeSelf, 5));
		Assert.True(TestGame.StepUntil(() => !googlePlay.waitObject.activeSelf, 1));
		TestGame.Do("call UIUserChangePhoto.OnButtonColor3", "call UIUserChangePhoto.OnButtonClose");
		Assert.True(TestGame.StepUntil(() => Me.image == "color3", 5));

		// a message of up to 150 characters, typed and kept when the editor closes
		TestGame.StepUntil(() => false, 0.5f);
		TestGame.Do("call UIUserEditProfile.OnButttonMessage", "type " + new string('a', 151));
		Assert.Equal("", edit.userMessage.Text);
		TestGame.Do("call UIMessageBox.OnButtonOK", "type Hello there");
		Assert.Equal("Hello there", edit.userMessage.Text);
		// its options by their toggles and sliders: scroll, blink, a colour (random colour on, then off again)
		TestGame.Do("call UIUserEditProfile.OnToggleScrolling", "call UIUserEditProfile.OnToggleBlink", "call UIUserEditProfile.OnSliderScrolling 0.5",
			"call UIUserEditProfile.OnSliderColorR 0.2", "call UIUserEditProfile.OnToggleRandomColor", "call UIUserEditProfile.OnSliderColorG 0.4");
		Assert.True(edit.userMessage.Option.isRandomColor);
		TestGame.Do("call UIUserEditProfile.OnToggleRandomColor");
		var option = edit.userMessage.Option;
		Assert.Equal((true, true, false, 0.2f, 1f), (option.isScroll, option.isBlink, option.isRandomColor, (float)Math.Round(option.R, 1), (float)Math.Round(option.G, 1)));
		TestGame.Do("call UIUserInfoPanel.OnButtonClose");	// the editor saves on close
		Assert.True(TestGame.StepUntil(() => edit.widget.alpha < 1f && Shows("Hello there"), 5));
		PriveRen.Network.NetGetProfile saved = null;
		PriveRen.Network.GameNet.Request<PriveRen.Network.NetGetProfile>("getProfile", new PriveRen.Network.NetGetProfile.Param { uid = Me.uid }, (e, d) => saved = d);
		Assert.True(TestGame.StepUntil(() => saved != null, 5));
		Assert.Equal(("Hello there", option), (saved.message.text, new MessageOption(saved.message.option)));
	}

	[Fact]
	public void NotificationsOnPauseWithPushOnAndClearedWithPushOff()
	{
		TestServer.Restart(new System.Collections.Generic.Dictionary<string, string> { { "FESTIVAL", "survival" }, { "FESTIVAL_STATE", "playing" } });
		try
		{
			Enter(NewAccount(Unique("Sleeper")));
			var scheduled = Prime31.EtceteraAndroid.scheduledNotifications;
			EngineLoop.SendApplicationPause(true);
			Assert.Contains(scheduled, n => n.subtitle == Localization.Get("msg_notification_festival_start"));
			Assert.Equal(2, scheduled.Count(n => n.subtitle == Localization.Get("msg_notification_festival_end")));
			bool daily = Me.dailyReward.step == PriveRen.UserDailyReward.Step.Step1Progress;
			Assert.Equal(daily, scheduled.Any(n => n.subtitle == Localization.Get("msg_notification_daily_reward")));
			EngineLoop.SendApplicationPause(false);
			Assert.Empty(scheduled);

			UISceneManager.popMgr.OpenOption();
			TestGame.Do("call UIGameOptions.OnButtonGameSettings", "wait 0.2", "call UISettingGameOption.PushAlram toggleOff", "call UISettingGameOption.OnButtonClose");
			Assert.True(TestGame.StepUntil(() => Me.gameOption.pushAlram == false, 5));
			EngineLoop.SendApplicationPause(true);
			Assert.Empty(scheduled);
			EngineLoop.SendApplicationPause(false);
		}
		finally
		{
			TestServer.Restart();
		}
	}

	[Fact]
	public void OptionsSavedSoundSyncCreditsTutorialAndExit()
	{
		string data = NewAccount(Unique("Tuner"));
		Enter(data);
		UISceneManager.popMgr.OpenOption();
		var options = Find<UIGameOptions>();
		TestGame.Do("call UIGameOptions.OnButtonGameSettings", "wait 0.2", "call UISettingGameOption.Vibration toggleOff", "call UISettingGameOption.PushAlram toggleOff",
			"call UISettingGameOption.OnButtonClose");
		Assert.True(TestGame.StepUntil(() => Me.gameOption.vibration == false && Me.gameOption.pushAlram == false, 5));

		UISceneManager.popMgr.OpenSoundSync();
		var sync = Find<UISoundSync>();
		TestGame.Do("call UISoundSync.OnDrag 20,0");	// the player drags the thumb 40 of its 500 wide
		sync.OnButtonClose();
		Assert.Equal(-0.08f, NoteSettings.SoundSyncTime, 3);

		options.OnButtonCredits();
		Assert.NotNull(Find<UICredit>());

		Enter(data);	// the options came back from the server, and the settings show them off
		UISceneManager.popMgr.OpenOption();
		options = Find<UIGameOptions>();
		TestGame.Do("call UIGameOptions.OnButtonGameSettings", "wait 0.2");
		var settings = Find<UISettingGameOption>();
		Assert.Equal((false, true, false, true), (settings.Vibration.toggleOn.value, settings.Vibration.toggleOff.value, settings.PushAlram.toggleOn.value, settings.PushAlram.toggleOff.value));
		TestGame.Do("call UISettingGameOption.OnButtonClose");
		options.OnButtonExit();
		Assert.True(Application.quitRequested);
		typeof(Application).GetProperty("quitRequested").SetValue(null, false);	// the tests' process goes on
		options.OnButtonTutorial();
		options.msgboxTutorial.OnButtonOK();
		Assert.True(TestGame.StepUntil(() => EngineLoop.activeScene == "PlayScene", 10));
		Assert.Equal(GameMode.TUTORIAL, PlayInfo.gameMode);
	}

	// The language list offers the languages that have text; choosing one reloads the texts and is kept.
	[Fact]
	public void LanguageChoiceReloadsTheTextsAndLanguagesWithoutTextAreOff()
	{
		Enter(NewAccount(Unique("Polyglot")));
		try
		{
			Localization.Set("Other", new System.Collections.Generic.Dictionary<string, string> { { "label_contest_ranking_1", "1." } });
			UISceneManager.popMgr.OpenOption();
			TestGame.Do("call UIGameOptions.OnButtonLanguage");
			TestGame.StepUntil(() => false, 0.2f);
			var items = Find<UISettingLanguage>().languageList[0];
			Assert.False(items.Find("English").GetComponent<UIToggle>().value);
			Assert.False(items.Find("Russian").GetComponent<UIButton>().isEnabled);	// no text for it

			TestGame.Do("call UISettingLanguage.OnToggleLanguage Russian");
			Assert.Equal("1.", Localization.Get("label_contest_ranking_1"));
			TestGame.Do("call UISettingLanguage.OnToggleLanguage English");
			Assert.Equal("English", Localization.language);
			Assert.Equal("1st", Localization.Get("label_contest_ranking_1"));
			Assert.Equal("English", GamePrefs.GetString("app_language", null));
		}
		finally
		{
			GameApp.ChangeLanguage(GameApp.DefaultLanguage);
		}
	}

	// The visualizer screen: a preset, its glow dragged and the glow shader, kept when accepted, then back to the options.
	[Fact]
	public void VisualizerPresetAndGlowAreKept()
	{
		string data = NewAccount(Unique("Viewer"));
		Enter(data);
		UISceneManager.popMgr.OpenOption();
		TestGame.Do("call UIGameOptions.OnButtonGameSettings", "call UISettingGameOption.OnButtonVisualization");
		var panel = Find<UISettingVisualizer>();
		TestGame.StepUntil(() => false, 0.2f);
		Assert.True(panel.toggleSet1.value);
		Assert.False(panel.toggleGlow.value);

		TestGame.Do("call UISettingVisualizer.OnToggleSet3", "call UISettingVisualizer.OnToggleGlowShader", "call UISettingVisualizer.OnSliderGlow 1",
			"call UISettingVisualizer.OnButtonAccept");
		Assert.False(panel.toggleSet1.value);
		Assert.True(panel.toggleUser.value);	// a slider moved: the player's own set, from set 3
		Assert.Equal(4f, Me.gameOption.glow, 3);
		Assert.Equal(6, Me.gameOption.blur);
		Assert.True(Me.gameOption.glowShader);
		Assert.True(Me.gameOption.visuailizer);
		Assert.NotNull(Find<UIGameOptions>());
		Enter(data);	// the server kept them
		Assert.True(Me.gameOption.glowShader);
		Assert.Equal(6, Me.gameOption.blur);
	}

	// Download all: every chart bundle into the cache, counted on the settings screen when it closes.
	[Fact]
	public void DownloadPutsEveryChartBundleInTheCache()
	{
		Enter(NewAccount(Unique("Saver")));
		UISceneManager.popMgr.OpenOption();
		TestGame.Do("call UIGameOptions.OnButtonGameSettings");
		var settings = Find<UISettingGameOption>();
		TestGame.StepUntil(() => false, 0.2f);
		int total = Music.TotalCount;
		Assert.NotEqual("MUSIC " + total + "/" + total, settings.labelMusicCount.text);

		TestGame.Do("call UISettingGameOption.OnButtonDownload");
		var download = Find<UISettingDownload>();
		Assert.True(TestGame.StepUntil(() => download.labelMusicCount.text == "Music " + total + "/" + total, 10));
		for (var music = Music.GetEnumerator(); music.MoveNext(); )
			Assert.True(Caching.IsVersionCached(music.Current.Value.assetURL, 1));
		TestGame.Do("call UISettingDownload.OnButtonClose");
		Assert.True(TestGame.StepUntil(() => settings.labelMusicCount.text == "MUSIC " + total + "/" + total, 5));
	}

	// The news list from the options: an item opens its text and counts as read; closing it goes back to the list.
	[Fact]
	public void NewsListOpensAnItemAndGoesBack()
	{
		Enter(NewAccount(Unique("Reader")));
		UISceneManager.popMgr.OpenOption();
		int unread = GameApp.gameNews.newNoticeCount;
		TestGame.Do("call UIGameOptions.OnButtonNews");
		Assert.True(TestGame.StepUntil(() => GameApp.gameNews.items.All(n => Shows(n.title)), 5));

		TestGame.Do("call UIGameNewsItem.OnButtonView");
		Assert.True(TestGame.StepUntil(() => GameApp.gameNews.items.Any(n => Shows(n.notice)) && Find<UIGameNewsList>() == null, 5));
		Assert.Equal(unread - 1, GameApp.gameNews.newNoticeCount);
		TestGame.Do("call UIGameNewsContents.OnButtonClose");
		Assert.True(TestGame.StepUntil(() => Find<UIGameNewsContents>() == null && Find<UIGameNewsList>() != null, 5));
	}
}
