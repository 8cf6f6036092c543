using System;
using PriveRen;
using UnityEngine;
using Xunit;

[Collection("engine")]
public class LoginTests
{
	[Fact]
	public void NewGuestCreatesAnAccountAndStartsTheTutorial()
	{
		TestGame.CreateAccount("Newcomer" + Environment.TickCount % 1000);

		Assert.Equal("PlayScene", EngineLoop.activeScene);
		Assert.True(Me.IsLoggedIn);
		Assert.StartsWith("Newcomer", Me.name);
		Assert.Equal(GameMode.TUTORIAL, PlayInfo.gameMode);
	}
}
