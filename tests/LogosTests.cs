/*
 * Checks the opening logo scene through the in-process Play harness. Logos show one at a time, and
 * Space skips to the next. After the last logo's time runs out, the main menu loads and the Logos
 * object no longer exists.
 */
using UnityEngine;
using Xunit;

public class LogosTests {
	[Fact]
	public void LogosShowInTurnAKeySkipsOneAndTheMenuLoadsAfterTheLast() {
		Play.Start("Logos");
		string first = Play.Do("screen");
		Assert.Contains("guitexture Logo0", first);
		Assert.DoesNotContain("Logo1", first);

		string second = Play.Do("key Space", "screen");
		Assert.Contains("guitexture Logo1", second);
		Assert.DoesNotContain("Logo0", second);

		Play.Do("wait 3");
		Assert.Equal("Logos", Application.loadedLevelName);
		Play.Do("wait 1.5");
		Assert.Equal("MainMenu", Application.loadedLevelName);
		Assert.Null(GameObject.Find("Logos"));
	}

	[Fact]
	public void ALogoWithoutATimeIsShownForTwoSeconds() {
		Play.Start("Logos");
		// Only the first logo gets a time here. The second logo therefore stays for the default
		// two seconds: it is still on Logos at 1.5 and has moved to MainMenu by 2.5.
		GameObject.Find("Logos").GetComponent<CycleLogos>().times = new float[] { 4 };
		Assert.Contains("guitexture Logo1", Play.Do("key Space", "screen"));
		Play.Do("wait 1.5");
		Assert.Equal("Logos", Application.loadedLevelName);
		Play.Do("wait 1");
		Assert.Equal("MainMenu", Application.loadedLevelName);
	}
}
