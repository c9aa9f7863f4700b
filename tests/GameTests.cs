using UnityEngine;
using Xunit;

public class GameTests {
	[Fact]
	public void ALocalGameLoads() {
		GameCtrl game = Play.LocalGame(true);
		Assert.Equal("MainGame", Application.loadedLevelName);
		Assert.Null(GameObject.Find("MainMenu"));
	}
}
