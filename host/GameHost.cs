// The program's start: does Unity's part (scene table, frame loop) and reads a player's commands.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.SceneManagement;

public static class GameHost
{
	// scene name -> the root components the scene holds (its manager first)
	public static readonly Dictionary<string, Type[]> scenes = new Dictionary<string, Type[]>
	{
		{ "LogoScene", new[] { typeof(UILogoSceneManager) } },
		{ "LoginScene", new[] { typeof(UILoginSceneManager) } },
		{ "MainScene", new[] { typeof(UIMainSceneManager), typeof(UIMainPopup), typeof(UIMainMode) } },
		{ "PlayScene", new[] { typeof(UIPlaySceneManager) } },
		{ "ChallengeScene", new[] { typeof(UIChallengeScene) } },
		{ "ToolScene", new[] { typeof(UIToolMenu) } },
		{ "TopPlayScene", new[] { typeof(XPlayNoteTrack), typeof(XToolOption) } },
	};

	// a message box of a screen: one of its own, hidden until the code opens it
	static readonly (Type[], Action<Component[]>) s_box = (new[] { typeof(UIMessageBox) }, parts => parts[0].gameObject.SetActive(false));

	// prefab field -> the components its prefab holds where the code finds them by a base class or in a list (see
	// EngineLoop.RegisterPrefab), and the values the prefab gives them
	public static readonly Dictionary<string, (Type[] parts, Action<Component[]> setup)> prefabs = new Dictionary<string, (Type[], Action<Component[]>)>
	{
		// the options' boxes, the account binding's (one each for Google Play, Game Center and Facebook) and the switch's
		{ "UIGameOptions.msgboxTutorial", s_box },
		{ "UIGameOptions.msgboxAlreadyBind", s_box },
		{ "UIUserAccount.msgboxBind", s_box },
		{ "UIUserAccount.msgboxAccount", s_box },
		{ "UIUserAccount.msgboxNoAccount", s_box },
		{ "UIUserAccount.msgboxCurAccount", s_box },
		{ "UISelectAccount.msgboxRelogin", s_box },
		{ "UISelectAccount.warningBox", (new[] { typeof(UISwitchWarning) }, parts => parts[0].gameObject.SetActive(false)) },
		// the main menu's chat ticker and its button with the badge
		{ "UIMainSceneManager.chatNotice", (new[] { typeof(UIChatNotice), typeof(UIChatButton) }, parts =>
			{
				var button = (UIChatButton)parts[1];
				button.noticeCount.transform.parent = button.noticeObject.transform;	// the badge's count
			}) },
		// the friends: a tab a list (following first), each list with a scroll view of its own, shown by its toggle
		{ "UIMainPopup.friendsPrefab", (new[] { typeof(UIFriendsPanel) }, parts => Friends((UIFriendsPanel)parts[0])) },
		{ "UIFriendFollowingList.scrollView", (new[] { typeof(UIScrollView2) }, null) },
		{ "UIFriendFollowerList.scrollView", (new[] { typeof(UIScrollView2) }, null) },
		{ "UIFriendFacebookList.scrollView", (new[] { typeof(UIScrollView2) }, null) },
		{ "UIFriendFindList.scrollView", (new[] { typeof(UIScrollView2) }, null) },
		{ "UIFriendFacebookStamp.msgbox", s_box },
		// a profile: the view and its editor fade in as a whole (their widget is their own); the editor's message preview
		// is its own, the message typed goes to it; the editor's name, country and photo screens
		{ "UIMainPopup.profilePrefab", (new[] { typeof(UIUserInfoPanel) }, parts =>
			{
				var profile = ((UIUserInfoPanel)parts[0]).userProfile;
				PrefabOf(parts[0]);
				profile.widget = profile.GetComponent<UIWidget>();
			}) },
		{ "UIUserInfoPanel.editProfilePrefab", (new[] { typeof(UIUserEditProfile) }, parts =>
			{
				var edit = (UIUserEditProfile)parts[0];
				PrefabOf(edit);
				edit.widget = edit.GetComponent<UIWidget>();
				edit.inputMessage.onSubmit.Add(new EventDelegate(edit, "OnInputMessage"));
			}) },
		{ "UIUserEditProfile.userMessage", (new[] { typeof(UIUserMessage) }, null) },
		{ "UIUserEditProfile.changeUsernamePrefab", (new[] { typeof(UIUserChangeName) }, parts => parts[0].gameObject.SetActive(false)) },
		{ "UIUserEditProfile.changeCountryPrefab", (new[] { typeof(UIUserChangeCountry) }, parts => parts[0].gameObject.SetActive(false)) },
		{ "UIUserEditProfile.changePhotoPrefab", (new[] { typeof(UIUserChangePhoto) }, parts => parts[0].gameObject.SetActive(false)) },
		// the rankings: a tab a list, each list with a scroll view of its own; the region lists are their own
		{ "UIMainPopup.rankingPrefab", (new[] { typeof(UIRankingPanel) }, parts => Ranking((UIRankingPanel)parts[0])) },
		{ "UIRankingPanel.singleRegion", (new[] { typeof(UIRankingSingle) }, parts => ((UIRankingSingle)parts[0]).singleMode = UIRankingSingle.SingleMode.REGION) },
		{ "UIRankingPanel.battleRegion", (new[] { typeof(UIRankingBattle) }, parts => ((UIRankingBattle)parts[0]).battleMode = UIRankingBattle.BattleMode.REGION) },
		{ "UIRankingSingle.scrollView", (new[] { typeof(UIScrollView2) }, null) },
		{ "UIRankingBattle.scrollView", (new[] { typeof(UIScrollView2) }, null) },
		{ "UIRankingNation.scrollView", (new[] { typeof(UIScrollView2) }, null) },
		// a song's ranking: a tab a difficulty (its toggle named after it), each with a ranking list of its own
		{ "UIMainPopup.musicRankingPrefab", (new[] { typeof(UIMusicRanking) }, parts => MusicRanking((UIMusicRanking)parts[0])) },
		{ "UIMusicRanking.rankList", (new[] { typeof(UIRankingMusic) }, null) },
		{ "UIRankingMusic.scrollView", (new[] { typeof(UIScrollView2) }, null) },
		{ "UIGameLoading.singlePrefab", (new[] { typeof(UISingleLoading) }, null) },
		{ "UIGameLoading.battlePrefab", (new[] { typeof(UIBattleLoading) }, null) },
		{ "UIGameLoading.missionPrefab", (new[] { typeof(UIMissionLoading) }, null) },
		{ "UIGameLoading.aiPrefab", (new[] { typeof(UIAILoading) }, null) },
		{ "UINoteManager.ShortNotePrefab", (new[] { typeof(UIShortNote) }, null) },
		{ "UINoteManager.LongNotePrefab", (new[] { typeof(UILongNote) }, null) },
		{ "UINoteManager.LinkNotePrefab", (new[] { typeof(UILinkNote) }, null) },
		{ "UINoteManager.LinkTailNotePrefab", (new[] { typeof(UILinkTail) }, null) },
		{ "UINoteManager.BombNotePrefab", (new[] { typeof(UIBombNote) }, null) },
		{ "UIPlayStatus.playToolPrefab", (new[] { typeof(UIPlayTool) }, null) },
		// the battle screen's three stone slots
		{ "UIBattleMode.stoneSlot", (Enumerable.Repeat(typeof(UIStone), 3).ToArray(), null) },
		// the six touch buttons of the decide ring, KEY_1 to KEY_6
		{ "UIDecideRing.decideTouches", (Enumerable.Repeat(typeof(UIDecideTouch), 6).ToArray(),
			touches => { for (int i = 0; i < touches.Length; i++) ((UIDecideTouch)touches[i]).noteKey = (PriveRen.NoteKeyType)(i + 1); }) },
	};

	// Starts the engine stand-in with its data folder and the server's address, registers the scenes, loads LogoScene.
	public static void Start(string dataPath, string serverURL)
	{
		if (string.IsNullOrEmpty(serverURL) == false) PriveRen.GameApp.serverURL = serverURL;
		Directory.CreateDirectory(dataPath);
		Application.Configure(dataPath, FindAssets());
		foreach (var scene in scenes) EngineLoop.RegisterScene(scene.Key, scene.Value);
		foreach (var prefab in prefabs) EngineLoop.RegisterPrefab(prefab.Key, prefab.Value.parts, prefab.Value.setup);
		SceneManager.LoadScene("LogoScene");
		EngineLoop.Step();
	}

	public static string FindAssets()
	{
		for (var dir = new DirectoryInfo(AppContext.BaseDirectory); dir != null; dir = dir.Parent)
		{
			var assets = Path.Combine(dir.FullName, "assets");
			if (Directory.Exists(Path.Combine(assets, "Resources"))) return assets;
		}
		return Path.Combine(Directory.GetCurrentDirectory(), "assets");
	}

	// One command a line: call <Type>.<Method> [args], type <text>, labels, wait <seconds>, pause, resume, quit. Returns false
	// on quit.
	public static bool Execute(string line, TextWriter output)
	{
		var words = line.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
		if (words.Length == 0) return true;
		switch (words[0])
		{
		case "quit":
			return false;
		case "pause":	// the player leaves the app (home button) and looks at the phone's notifications
			EngineLoop.SendApplicationPause(true);
			foreach (var note in Prime31.EtceteraAndroid.scheduledNotifications)
				output.WriteLine("[notification in {0} s] {1}: {2}", note.secondsFromNow, note.title, note.subtitle);
			break;
		case "resume":	// and comes back
			EngineLoop.SendApplicationPause(false);
			break;
		case "wait":
			EngineLoop.Run(words.Length > 1 ? float.Parse(words[1], System.Globalization.CultureInfo.InvariantCulture) : 1f, true);
			break;
		case "type":	// the player types into the text field that has the focus, and presses Enter
			var input = UnityEngine.Object.FindObjectsOfType<UIInput>().FirstOrDefault(i => i.gameObject.activeInHierarchy);
			if (input == null) { output.WriteLine("no active input"); break; }
			input.value = line.Trim().Substring(4).Trim();
			UIInput.current = input;
			input.Submit();
			break;
		case "labels":
			foreach (var label in UnityEngine.Object.FindObjectsOfType<UILabel>())
			{
				if (label.gameObject.activeInHierarchy && string.IsNullOrEmpty(label.text) == false)
					output.WriteLine("[{0}] {1}", label.name, label.text);
			}
			break;
		case "call":
			Call(words.Skip(1).ToArray(), output);
			EngineLoop.Step();
			break;
		default:
			output.WriteLine("unknown command: " + words[0]);
			break;
		}
		return true;
	}

	static void Call(string[] words, TextWriter output)
	{
		int dot = words.Length > 0 ? words[0].LastIndexOf('.') : -1;
		if (dot < 0) { output.WriteLine("usage: call <Type>.<Method> [args]"); return; }
		string typeName = words[0].Substring(0, dot), methodName = words[0].Substring(dot + 1);
		var type = typeof(UISceneManager).Assembly.GetTypes().FirstOrDefault(t => t.Name == typeName || t.FullName == typeName);
		if (type == null) { output.WriteLine("no type " + typeName); return; }
		var target = UnityEngine.Object.FindObjectsOfType(type).OfType<Behaviour>().FirstOrDefault(b => b.isActiveAndEnabled);
		var args = words.Skip(1).ToArray();
		// a touch on the toggle wired to it (the one of that name, when a name is given)
		var toggle = UnityEngine.Object.FindObjectsOfType<UIToggle>().FirstOrDefault(t => t.isActiveAndEnabled && target != null &&
			t.onChange.Any(d => d.target == target && d.methodName == methodName) && (args.Length == 0 || t.name == args[0]));
		if (toggle != null)
		{
			var button = toggle.gameObject.GetComponents<UIButton>().FirstOrDefault();
			if (button != null) button.Click(); else toggle.SendMessage("OnClick");
			return;
		}
		var method = type.GetMethods(BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic)
			.FirstOrDefault(m => m.Name == methodName && m.GetParameters().Length == args.Length);
		if (method == null) { output.WriteLine("no method {0}.{1} with {2} arguments", typeName, methodName, args.Length); return; }
		if (target == null && method.IsStatic == false) { output.WriteLine("no active " + typeName); return; }
		var values = method.GetParameters().Select((p, i) => Convert(args[i], p.ParameterType)).ToArray();
		var result = method.Invoke(method.IsStatic ? null : target, values);
		if (result is System.Collections.IEnumerator routine && target is MonoBehaviour behaviour) behaviour.StartCoroutine(routine);
		else if (result != null) output.WriteLine(result);
	}

	static object Convert(string value, Type type)
	{
		if (type.IsEnum) return Enum.Parse(type, value, true);
		return System.Convert.ChangeType(value, type, System.Globalization.CultureInfo.InvariantCulture);
	}

	// A popup's prefab: no part of the scene, cloned where the code opens it.
	static void PrefabOf(Component panel)
	{
		panel.gameObject.SetActive(false);
		panel.transform.parent = null;
	}

	// A tab: its toggle (a new one unless given) of the group calls the owner's handler, which shows the list (hidden
	// until then); the toggle that starts on shows its list first.
	static UIToggle Tab(MonoBehaviour owner, int group, GameObject list, string handler, UIToggle toggle = null)
	{
		if (toggle == null)
		{
			toggle = new GameObject(handler).AddComponent<UIToggle>();
			toggle.transform.parent = owner.transform;
		}
		toggle.group = group;
		toggle.onChange.Add(new EventDelegate(owner, handler));
		list.SetActive(false);
		return toggle;
	}

	static void Friends(UIFriendsPanel panel)
	{
		PrefabOf(panel);
		Tab(panel, 7, panel.followingList.gameObject, "OnToggleFollowing").startsActive = true;
		Tab(panel, 7, panel.followerList.gameObject, "OnToggleFollowers");
		Tab(panel, 7, panel.facebookList.gameObject, "OnToggleFacebook");
		Tab(panel, 7, panel.findList.gameObject, "OnToggleFind");
		var stamps = panel.facebookList.GetComponent<UIFriendFacebookStamp>();	// the stamps beside the Facebook friends
		stamps.labelProgress.transform.parent = stamps.progressObject.transform;	// shown until the stamps are enough
		stamps.rewardRefine.labelCount.transform.parent = stamps.rewardRefine.gameObject.transform;
	}

	// The rankings: single and battle, each of all players and of the region, and the countries; the single and battle
	// toggles are the tabs of all players.
	static void Ranking(UIRankingPanel panel)
	{
		PrefabOf(panel);
		Tab(panel, 8, panel.singleAll.gameObject, "OnToggleSingleAll", panel.toggleSingle).startsActive = true;
		Tab(panel, 8, panel.singleRegion.gameObject, "OnToggleSingleRegion");
		Tab(panel, 8, panel.battleAll.gameObject, "OnToggleBattleAll", panel.toggleBattle);
		Tab(panel, 8, panel.battleRegion.gameObject, "OnToggleBattleRegion");
		Tab(panel, 8, panel.country, "OnToggleCountry");
		panel.nationRank.transform.parent = panel.country.transform;
	}

	static void MusicRanking(UIMusicRanking panel)
	{
		PrefabOf(panel);
		var buttons = new[] { panel.easyButton, panel.normalButton, panel.hardButton, panel.extremeButton, panel.anotherButton };
		for (int i = 0; i < buttons.Length; i++)
		{
			buttons[i].toggle.name = ((PriveRen.MusicMode)i).ToString();
			buttons[i].rankList.musicMode = (PriveRen.MusicMode)i;
			Tab(panel, 9, buttons[i].rankList.gameObject, "OnToggleButton", buttons[i].toggle);
		}
	}
}
