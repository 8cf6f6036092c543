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
		{ "PlayScene", new[] { typeof(UIPlaySceneManager), typeof(UIPlayMission) } },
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
		// the battle screen's three stone slots
		{ "UIBattleMode.stoneSlot", (Enumerable.Repeat(typeof(UIStone), 3).ToArray(), null) },
		// the six touch buttons of the decide ring, KEY_1 to KEY_6
		{ "UIDecideRing.decideTouches", (Enumerable.Repeat(typeof(UIDecideTouch), 6).ToArray(),
			touches => { for (int i = 0; i < touches.Length; i++) ((UIDecideTouch)touches[i]).noteKey = (PriveRen.NoteKeyType)(i + 1); }) },
		// the song lists centre the item tapped: NGUI's UICenterOnChild on the grid of their scroll view (the single mode's
		// list runs top to bottom; the campaign's row is its mode's grid); the mission's chapters and stages each scroll
		{ "UIMainSceneManager.singleModePrefab", (new[] { typeof(UISingleMode) }, parts =>
			{
				var list = ((UISingleMode)parts[0]).musicList.scrollView;
				list.movement = UIScrollView.Movement.Vertical;
				list.itemGrid.arrangement = UIGrid.Arrangement.Vertical;
				list.itemGrid.transform.localPosition = new Vector3(0f, 2 * list.itemGrid.cellHeight, 0f);	// two songs above the centre
				list.itemGrid.gameObject.AddComponent<UICenterOnChild>();
				parts[0].gameObject.SetActive(false);
				parts[0].transform.parent = null;
			}) },
		{ "UICurveScrollView.itemPrefab", (new[] { typeof(UISingleMusicListItem) }, parts =>
			{
				parts[0].gameObject.SetActive(false);
				parts[0].transform.parent = null;
			}) },
		{ "UIMainSceneManager.campaignModePrefab", (new[] { typeof(UICampaignMode) }, parts =>
			{
				var mode = (UICampaignMode)parts[0];
				mode.itemGrid.transform.parent = mode.scrollView.transform;
				mode.scrollView.itemGrid = mode.itemGrid;
				mode.centerOnChild = mode.itemGrid.gameObject.AddComponent<UICenterOnChild>();
				mode.levelPanel.gameObject.SetActive(false);	// the level list, opened by its button
				parts[0].gameObject.SetActive(false);
				parts[0].transform.parent = null;
			}) },
		// a concours day page: its six stages
		{ "UIConcoursStep.stage", (Enumerable.Repeat(typeof(UIConcoursStage), 6).ToArray(), null) },
		{ "UIMainPopup.missionPrefab", (new[] { typeof(UIMissionPanel) }, parts =>
			{
				var list = ((UIMissionPanel)parts[0]).missionList;
				list.scrollView = NGUITools.AddChild(list.gameObject, list.scrollView.itemPrefab).GetComponent<UIScrollView2>();
				parts[0].gameObject.SetActive(false);
				parts[0].transform.parent = null;
			}) },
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

	// One command a line: call <Type>[#n].<Method> [args], type <text>, labels, wait <seconds>, quit. Returns false on quit.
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
		string[] pick = typeName.Split('#');	// Type#n: the n-th of them shown, top to bottom and left to right (an item of a list)
		typeName = pick[0];
		var type = typeof(UISceneManager).Assembly.GetTypes().FirstOrDefault(t => t.Name == typeName || t.FullName == typeName);
		if (type == null) { output.WriteLine("no type " + typeName); return; }
		var shown = UnityEngine.Object.FindObjectsOfType(type).OfType<Behaviour>().Where(b => b.isActiveAndEnabled);
		var target = pick.Length == 1 ? shown.FirstOrDefault() :
			shown.OrderBy(b => -b.transform.position.y).ThenBy(b => b.transform.position.x).ElementAtOrDefault(int.Parse(pick[1]) - 1);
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
