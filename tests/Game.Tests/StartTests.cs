using System.IO;
using UnityEngine;
using Xunit;

[Collection("engine")]
public class StartTests
{
	[Fact]
	public void LogoSceneLeadsToLoginScene()
	{
		TestGame.Start();

		for (int i = 0; i < 600 && EngineLoop.activeScene != "LoginScene"; ++i) EngineLoop.Step();

		Assert.Equal("LoginScene", EngineLoop.activeScene);
		Assert.NotNull(Object.FindObjectOfType<UILoginSceneManager>());
		Assert.True(PriveRen.Network.GameNet.IsCreated);
	}
}
