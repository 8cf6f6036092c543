/*
 * Starts a fresh game, checks that the logo is still fading in after half a second, then that
 * LoginScene follows with its manager and a created network client.
 */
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
		var logo = Object.FindObjectOfType<UILogoSceneManager>().spriteLogo;
		EngineLoop.Run(0.5f);
		Assert.Equal("LogoScene", EngineLoop.activeScene);	// the logo fades in first
		Assert.InRange(logo.alpha, 0.1f, 0.9f);

		// At most 600 frames, so a logo scene that never moves on fails the assert below instead
		// of hanging the test.
		for (int i = 0; i < 600 && EngineLoop.activeScene != "LoginScene"; ++i) EngineLoop.Step();

		Assert.Equal("LoginScene", EngineLoop.activeScene);
		Assert.NotNull(Object.FindObjectOfType<UILoginSceneManager>());
		Assert.True(PriveRen.Network.GameNet.IsCreated);
	}
}
