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
		{ "PlayScene", new[] { typeof(UIPlaySceneManager), typeof(UISkillFX) } },
		{ "ChallengeScene", new[] { typeof(UIChallengeScene) } },
		{ "ToolScene", new[] { typeof(UIToolMenu) } },
		{ "TopPlayScene", new[] { typeof(XPlayNoteTrack), typeof(XToolOption) } },
	};

	// prefab field -> the components its prefab holds where the code finds them by a base class or in a list (see
	// EngineLoop.RegisterPrefab), and the values the prefab gives them
	public static readonly Dictionary<string, (Type[] parts, Action<Component[]> setup)> prefabs = new Dictionary<string, (Type[], Action<Component[]>)>
	{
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
		// the player's stone buttons (each shown when a stone is set on it) and the skill effects, one for each attribute
		{ "UIPlayStatus.stoneInfo", (new[] { typeof(UIPlayStone) }, stone => OutOfScene(stone[0].gameObject)) },
		{ "UIPlayStone.skillButton", (Enumerable.Repeat(typeof(UIPlayStoneButton), 3).ToArray(), buttons => { foreach (var b in buttons) b.gameObject.SetActive(false); }) },
		{ "UISkillFX.primaryFX", (new[] { typeof(UISkillFXHeal), typeof(UISkillFXShield), typeof(UISkillFXDispel), typeof(UISkillFXMeteor),
			typeof(UISkillFXBlizzard), typeof(UISkillFXBomb), typeof(UISkillFXThunder), typeof(UISkillFXPoison), typeof(UISkillFXQuake),
			typeof(UISkillFXCloud), typeof(UISkillFXFlash), typeof(UISkillFXSpeed), typeof(UISkillFXSilence), typeof(UISkillFXFriendly) },
			fx => { foreach (var f in fx) { f.transform.parent.GetComponent<UISkillFX>().primaryFX.First(r => r.prefab == f.gameObject).attr = ((UISkillFXBase)f).primaryAttr; f.gameObject.SetActive(false); } }) },
		{ "UISkillFX.secondaryFX", (new[] { typeof(UISkillFXDisease), typeof(UISkillFXFast), typeof(UISkillFXManaBurn), typeof(UISkillFXPassiveBarrier),
			typeof(UISkillFXPassiveCapsule), typeof(UISkillFXRegenHP), typeof(UISkillFXRegenMP), typeof(UISkillFXSlow), typeof(UISkillFXVampire) },
			fx => { foreach (var f in fx) { f.transform.parent.GetComponent<UISkillFX>().secondaryFX.First(r => r.prefab == f.gameObject).attr = ((UISkillFXBase)f).secondaryAttr; f.gameObject.SetActive(false); } }) },
		// the song's rankers beside the player: the player and up to three rankers
		{ "UIPlayStatus.rankerInfo", (new[] { typeof(UIPlayRanker) }, ranker => OutOfScene(ranker[0].gameObject)) },
		{ "UIPlayRanker.userList", (Enumerable.Repeat(typeof(UIPlayRankerUser), 4).ToArray(), users => { foreach (UIPlayRankerUser u in users) RankerParts(u); }) },
		// the tutorial's texts over its song (time and seconds shown, a localized label each), each shown when its time comes
		{ "UITutorialManager.tutorialItems", (Enumerable.Repeat(typeof(UITutorialItem), 5).ToArray(), items =>
			{
				float[] times = { 0.5f, 2f, 3.5f, 5.5f, 8f }, durations = { 1.5f, 1.5f, 2f, 2.5f, 3f };
				for (int i = 0; i < items.Length; i++)
				{
					var item = (UITutorialItem)items[i];
					(item.showTime, item.duration) = (times[i], durations[i]);
					item.labelText.gameObject.AddComponent<UILocalize>().key = "tutorial_" + (i + 1);
					item.gameObject.SetActive(false);
				}
			}) },
		// the battle screen's three stone slots
		{ "UIBattleMode.stoneSlot", (Enumerable.Repeat(typeof(UIStone), 3).ToArray(), null) },
		// the six touch buttons of the decide ring, KEY_1 to KEY_6
		{ "UIDecideRing.decideTouches", (Enumerable.Repeat(typeof(UIDecideTouch), 6).ToArray(),
			touches => { for (int i = 0; i < touches.Length; i++) ((UIDecideTouch)touches[i]).noteKey = (PriveRen.NoteKeyType)(i + 1); }) },
	};

	// A prefab is not in the scene: its part waits under an inactive holder, so that only its copies take part in play.
	static void OutOfScene(GameObject prefab)
	{
		var holder = new GameObject(prefab.name);
		holder.transform.parent = prefab.transform.parent;
		holder.SetActive(false);
		prefab.transform.parent = holder.transform;
	}

	// A ranker's own score, ranking and miss mark (a miss shows the mark, its tween's end the score again).
	static void RankerParts(UIPlayRankerUser user)
	{
		user.userScore = UnityEngine.Object.Instantiate(user.userScore.gameObject, user.transform).GetComponent<UISpriteScore>();
		user.userRanking = UnityEngine.Object.Instantiate(user.userRanking.gameObject, user.transform).GetComponent<UISpriteNumber>();
		user.missTweener = UnityEngine.Object.Instantiate(user.missTweener.gameObject, user.transform).GetComponent<UITweener>();
		user.missTweener.onFinished.Add(new EventDelegate(user, "OnMissTweenComplete"));
	}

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

	// One command a line: call <Type>.<Method> [args], type <text>, labels, wait <seconds>, quit. Returns false on quit.
	public static bool Execute(string line, TextWriter output)
	{
		var words = line.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
		if (words.Length == 0) return true;
		switch (words[0])
		{
		case "quit":
			return false;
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
}
