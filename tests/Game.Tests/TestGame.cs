using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Threading;
using UnityEngine;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

// Starts the game as the host does, in a fresh data folder, and plays it with the host's commands.
static class TestGame
{
	public static string Start()
	{
		EngineLoop.Reset();
		string dataPath = Path.Combine(Path.GetTempPath(), "game-tests-" + Guid.NewGuid().ToString("N"), "data");	// the chart tool's Notes beside it
		typeof(PriveRen.GamePrefs).GetField("s_data", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, null);	// a new install's prefs
		GameHost.Start(dataPath, TestServer.url);
		return dataPath;
	}

	// Runs frames (in real time, so that the server's replies arrive) until the condition holds.
	public static bool StepUntil(Func<bool> condition, float seconds = 15f)
	{
		var clock = Stopwatch.StartNew();
		while (condition() == false)
		{
			if (clock.Elapsed.TotalSeconds > seconds) return false;
			EngineLoop.Step();
			Thread.Sleep(2);
		}
		return true;
	}

	public static void Do(params string[] commands)
	{
		foreach (var command in commands) GameHost.Execute(command, TextWriter.Null);
	}

	// A new guest account: from the start through UICreateAccount (createUser) to the tutorial's PlayScene.
	public static void CreateAccount(string name = "Tester", string nation = "KR")
	{
		Start();
		StepUntil(() => UnityEngine.Object.FindObjectOfType<UICreateAccount>()?.gameObject.activeInHierarchy == true);
		Do("type " + name, "call UICreateAccount.OnCountrySelected Country " + nation, "call UICreateAccount.OnButtonRegister");
		StepUntil(() => EngineLoop.activeScene == "PlayScene");
	}
}
