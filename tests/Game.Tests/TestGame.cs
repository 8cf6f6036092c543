using System;
using System.IO;
using UnityEngine;

// Starts the game as the host does, in a fresh data folder.
static class TestGame
{
	public static string Start()
	{
		EngineLoop.Reset();
		string dataPath = Path.Combine(Path.GetTempPath(), "game-tests-" + Guid.NewGuid().ToString("N"));
		GameHost.Start(dataPath, null);
		return dataPath;
	}
}
