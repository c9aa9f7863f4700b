/*
 * Plays local games in process to check the in-game Escape menu, its options page, camera control
 * and a few keys. After finds the value drawn beside an option's name by reading the labels in the
 * order the screen dump lists them. Whether options are kept is checked with two separate
 * processes sharing one data folder, where the second run only opens the options.
 */
using System.Text.RegularExpressions;
using UnityEngine;
using Xunit;

public class PauseTests {
	/// <summary>The text of the label drawn right after the label with that text.</summary>
	static string After(string screen, string label) {
		MatchCollection labels = Regex.Matches(screen, "^label \"([^\"]*)\"", RegexOptions.Multiline);
		for (int i = 0; i < labels.Count - 1; i++)
			if (labels[i].Groups[1].Value == label) return labels[i + 1].Groups[1].Value;
		return null;
	}

	[Fact]
	public void EscapeCancelsASelectionModeElsePausesAndTheMenuResumesLeavesOrQuits() {
		GameCtrl game = Play.LocalGame(true);
		// Alpha1 and Tab select a unit, and M puts the selector into move mode.
		Play.Do("key Alpha1", "key Tab", "key M");
		Assert.Equal(SelectionMode.MOVE, game.selector.mode);
		// With a mode active, the first Escape only cancels it and does not pause.
		Play.Do("key Escape", "wait 1");
		Assert.Equal(SelectionMode.NONE, game.selector.mode);
		Assert.False(game.paused);

		Assert.Contains("label \"Back to Game\"", Play.Do("key Escape", "wait 1", "screen"));
		Assert.True(game.paused);
		Play.Do("press Back to Game", "wait 1");
		Assert.False(game.paused);
		Assert.DoesNotContain("Back to Game", Play.Do("screen"));

		Play.Do("key Escape", "wait 1", "press Main Menu", "wait 2");
		Assert.Equal("MainMenu", Application.loadedLevelName);
		Assert.Contains("text \"Single Player\"", Play.Do("screen"));

		// A hot-seat game is used to check Quit Game.
		Play.LocalGame(false);
		Play.Do("key Escape", "wait 1", "press Quit Game", "wait 2");
		Assert.True(Player.quitting);
	}

	[Fact]
	public void OptionsStepAtTheirArrowsWithinTheirLevelsLightTheMapAndAreKeptForTheNextGame() {
		GameCtrl game = Play.LocalGame(true);
		Play.Do("key Escape", "wait 1", "press Options", "wait 1.5");
		Light sun = game.map.sun.light, moon = game.map.moon.light;
		// Each press moves the light mode on one step. Always Day lights only the sun, Always
		// Night lights only the moon, and the next press returns to Day/Night Cycle.
		Assert.Contains("label \"Always Day\"", Play.Do("press Day/Night Cycle", "wait 0.1", "screen"));
		Assert.True(sun.enabled && sun.intensity > 0.5f);
		Assert.False(moon.enabled);
		Assert.Contains("label \"Always Night\"", Play.Do("press Always Day", "wait 0.1", "screen"));
		Assert.False(sun.enabled);
		Assert.True(moon.enabled);
		Assert.Contains("label \"Day/Night Cycle\"", Play.Do("press Always Night", "wait 0.1", "screen"));

		// Arrows sit at x 670 (<) and 770 (>), on the rows of music 340, effects 380 and voice 420.
		string data = Play.NewDataPath();
		// Starts from the logos in a new process, begins a game against the AI, waits 15 seconds
		// and opens Options.
		string[] game1 = { "key Space", "key Space", "click single", "click startAI", "wait 15", "key Escape", "wait 1", "press Options", "wait 1.5" };
		// Two presses of > still show Twitchy, which MenuTests reaches with one step from
		// Standard, so the arrows stop at the top level. Effects goes up and then down and ends on
		// High. Voice gets four presses of < and ends on Mute.
		string first = Play.Process(data, Concat(game1, "press Day/Night Cycle", "press >", "press >",
			"mouse 770 340", "click", "mouse 770 380", "click", "mouse 670 380", "click",
			"mouse 670 420", "click", "click", "click", "click", "screen"));
		Assert.Contains("label \"Always Day\"", first);
		Assert.Equal("Twitchy", After(first, "Mouse Sensitivity"));
		Assert.Equal("High", After(first, "Music Volume"));
		Assert.Equal("High", After(first, "Effect Volume"));
		Assert.Equal("Mute", After(first, "Voice Volume"));

		// The second run only opens Options. The light mode and the three volumes must match the
		// first run.
		string second = Play.Process(data, Concat(game1, "screen"));
		Assert.Contains("label \"Always Day\"", second);
		Assert.Equal("High", After(second, "Music Volume"));
		Assert.Equal("High", After(second, "Effect Volume"));
		Assert.Equal("Mute", After(second, "Voice Volume"));
	}

	[Fact]
	public void EscapeFromOptionsClosesTheMenuAndTheNextPauseOpensTheRoot() {
		GameCtrl game = Play.LocalGame(true);
		// Escape on the Options page closes the whole menu and unpauses the game.
		Play.Do("key Escape", "wait 1", "press Options", "wait 1.5", "key Escape", "wait 2");
		Assert.False(game.paused);
		string shown = Play.Do("key Escape", "wait 1.5", "screen");
		// The next pause opens the root page, not Options.
		Assert.Contains("label \"Main Menu\"", shown);
		Assert.DoesNotContain("Mouse Sensitivity", shown);
	}

	static string[] Concat(string[] a, params string[] b) {
		return System.Linq.Enumerable.ToArray(System.Linq.Enumerable.Concat(a, b));
	}

	/// <summary>
	/// Holds the key for half a second and lets a second pass. It returns the ground distance the
	/// camera moved, ignoring height.
	/// </summary>
	static float Pan(string key) {
		Vector3 from = Camera.main.transform.position;
		Play.Do("hold " + key, "wait 0.5", "release " + key, "wait 1");
		Vector3 d = Camera.main.transform.position - from;
		d.y = 0;
		return d.magnitude;
	}

	[Fact]
	public void TheCameraPansZoomsAndRotatesAtTheSensitivitySetAndFollowsTheSelection() {
		GameCtrl game = Play.LocalGame(true);
		Transform cam = Camera.main.transform;
		try {
			// Going from sensitivity 0 to 2 must more than double the pan distance. The finally
			// block sets camSense back to 1 whatever happens.
			GameProperties.camSense = 0;
			float slow = Pan("RightArrow");
			GameProperties.camSense = 2;
			float fast = Pan("LeftArrow");
			Assert.True(slow > 1 && fast > 2 * slow, slow + " then " + fast);
		} finally {
			GameProperties.camSense = 1;
		}
		Assert.True(Pan("UpArrow") > 1);

		float y = cam.position.y;
		// PageUp raises the camera and Equals lowers it, each by more than one unit.
		Play.Do("hold PageUp", "wait 0.5", "release PageUp", "wait 1");
		Assert.True(cam.position.y > y + 1);
		y = cam.position.y;
		Play.Do("hold Equals", "wait 0.2", "release Equals", "wait 1");
		Assert.True(cam.position.y < y - 1);

		Vector3 forward = new Vector3(cam.forward.x, 0, cam.forward.z).normalized;
		Play.Do("hold Period", "wait 0.5", "release Period", "wait 1");
		// Period turns the camera. A dot product below 0.98 means the flat forward vector turned
		// by more than about 11 degrees.
		Assert.True(Vector3.Dot(forward, new Vector3(cam.forward.x, 0, cam.forward.z).normalized) < 0.98f);

		Play.Do("key Alpha1", "key Tab", "wait 3");
		Vector3 unit = Camera.main.WorldToScreenPoint(game.selector.selected.transform.position);
		// After the unit is selected, the camera must centre it within 5 pixels across.
		Assert.InRange(unit.x, Screen.width / 2 - 5, Screen.width / 2 + 5);
	}

	[Fact]
	public void CtrlHTogglesHealthBarsRightCtrlEqualsAddsGoldAndRightShiftSlashMovesTheTiles() {
		GameCtrl game = Play.LocalGame(true);
		// The bars come on with H, go off with left Ctrl+H and come on again with right Ctrl+H.
		Play.Do("key H");
		Assert.True(GameProperties.showHealthBars);
		Play.Do("hold LeftControl", "key H", "release LeftControl");
		Assert.False(GameProperties.showHealthBars);
		Play.Do("hold RightControl", "key H", "release RightControl");
		Assert.True(GameProperties.showHealthBars);

		int gold = game.gold[0];
		// Equals alone and left Ctrl+Equals add nothing. Only right Ctrl+Equals gives 100 gold.
		Play.Do("key Equals", "hold LeftControl", "key Equals", "release LeftControl");
		Assert.Equal(gold, game.gold[0]);
		Play.Do("hold RightControl", "key Equals", "release RightControl");
		Assert.Equal(gold + 100, game.gold[0]);

		Tile tile = game.str.fortress[0].p.index(game.map.tilearray);
		float h = tile.height;
		// The fortress tile's height is still before the keys. After right Shift+Slash it changes,
		// and a second press makes it hold still again.
		Play.Do("wait 1");
		Assert.Equal(h, tile.height);
		Play.Do("hold RightShift", "key Slash", "release RightShift", "wait 1");
		Assert.NotEqual(h, tile.height);
		Play.Do("hold RightShift", "key Slash", "release RightShift");
		h = tile.height;
		Play.Do("wait 1");
		Assert.Equal(h, tile.height);
	}
}
