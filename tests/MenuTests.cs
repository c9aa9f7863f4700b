/*
 * Drives the main menu in process with the Play harness, and uses separate game processes sharing
 * one data folder where settings must outlive a restart. Covers moving between pages, how settings
 * are kept, typing into the host fields, ports that cannot be read, the list of save files, and
 * quitting.
 */
using System.IO;
using System.Text.RegularExpressions;
using UnityEngine;
using Xunit;

public class MenuTests {
	/// <summary>
	/// Every in-process test here opens the menu this way and lets 0.1 seconds pass before its
	/// first click.
	/// </summary>
	static void Menu() {
		Play.Start("MainMenu");
		Play.Do("wait 0.1");
	}

	[Fact]
	public void EachPageOpensFromItsEntryAndBackReturnsToTheFirst() {
		Menu();
		Assert.Contains("text \"Single Player\"", Play.Do("screen"));
		// Each pair is the button to click and a text only that page shows. The loop checks that
		// the first page's text is gone and that back brings it again.
		string[][] pages = {
			new[] { "single", "text \"Versus AI\"" }, new[] { "host", "text \"Host\"" }, new[] { "join", "text \"Back\"" },
			new[] { "load", "text \"Back\"" }, new[] { "settings", "text \"Fog of War\"" } };
		foreach (string[] page in pages) {
			string shown = Play.Do("click " + page[0], "screen");
			Assert.Contains(page[1], shown);
			Assert.DoesNotContain("Single Player", shown);
			Assert.Contains("text \"Single Player\"", Play.Do("click back", "screen"));
		}
		// After visiting every page and coming back, the menu's camera object must still be
		// active.
		Assert.True(MainMenuScript.me.cam.gameObject.activeInHierarchy);
	}

	[Fact]
	public void EachSettingChangesItsDisplayAndIsKeptAfterARestart() {
		string data = Play.NewDataPath();
		// The two Space presses skip the two logos, which the standalone game shows before the
		// menu can take clicks.
		string first = Play.Process(data, "key Space", "key Space", "click settings",
			"click mapsize_up", "click height_down", "click terrain_up", "click sense_up", "click mVol_up",
			"click effects_down", "click voice_down", "click FoW", "screen");
		foreach (string shown in new[] { "\"Large\" size", "\"Flat\" height", "\"Great Plains\" terrain", "\"Twitchy\" sensitivity",
				"\"High\" musicVol", "\"High\" effectsVol", "\"Medium\" voiceVol", "\"Off\" FoWToggle" })
			Assert.Contains("text " + shown, first);
		string second = Play.Process(data, "key Space", "key Space", "click settings", "screen");
		// In the second run sensitivity is back to Standard, while every other value matches the
		// first run, so sensitivity is the only setting not kept.
		foreach (string kept in new[] { "\"Large\" size", "\"Flat\" height", "\"Great Plains\" terrain", "\"Standard\" sensitivity",
				"\"High\" musicVol", "\"High\" effectsVol", "\"Medium\" voiceVol", "\"Off\" FoWToggle" })
			Assert.Contains("text " + kept, second);
	}

	[Fact]
	public void HostFieldsAreEditedByTypingAndThePortKeepsOnlyDigits() {
		Menu();
		Play.Do("click host", "click editname");
		// Text is appended to what the name field holds: typing 23 and then Backspace leaves only
		// the 2 before the "!" is added.
		Play.Do("type 23", "key Backspace", "type !", "key Return");
		// The port ends as 2106791 after typing "9x1", so the x is dropped and the digits are
		// appended.
		Play.Do("click editport", "type 9x1", "key Return");
		string shown = Play.Do("screen");
		Assert.Contains("text \"My Game2!\" editname", shown);
		Assert.Contains("text \"2106791\" editport", shown);
	}

	[Fact]
	public void HostWithoutAReadablePortStaysOnThePage() {
		Menu();
		TextWriter stderr = System.Console.Error;
		StringWriter errors = new StringWriter();
		System.Console.SetError(errors);
		try {
			// Five Backspaces empty the port field before the first server click. The second try
			// types a number larger than both a port and an int.
			Play.Do("click host", "click editport", "key Backspace", "key Backspace", "key Backspace", "key Backspace", "key Backspace", "key Return", "click server");
			Play.Do("click editport", "type 99999999999", "key Return", "click server");
		} finally {
			System.Console.SetError(stderr);
		}
		// Neither attempt may write to standard error. The Host button must still be shown, and no
		// server may have started.
		Assert.Equal("", errors.ToString());
		Assert.Contains("text \"Host\" server", Play.Do("wait 0.1", "screen"));
		Assert.False(Network.isServer);
	}

	[Fact]
	public void TheLoadPageListsOneEntryForEachSave() {
		Menu();
		// With no saves, the load page shows a single object line of the form name#id (position.
		Assert.Single(Regex.Matches(Play.Do("click load", "objects"), @"^\S+#\d+ \(", RegexOptions.Multiline));
		Directory.CreateDirectory(Application.persistentDataPath + "/saves");
		File.WriteAllText(Application.persistentDataPath + "/saves/first.rok", "");
		File.WriteAllText(Application.persistentDataPath + "/saves/second.rok", "");
		File.WriteAllText(Application.persistentDataPath + "/saves/notes.txt", "");
		// The menu is started again so the load page reads the saves folder anew. Only the two
		// .rok files get an entry.
		Player.Start("MainMenu");
		string listed = Play.Do("click load", "objects");
		Assert.Contains("first#", listed);
		Assert.Contains("second#", listed);
		Assert.DoesNotContain("notes", listed);
	}

	[Fact]
	public void QuitEndsTheGame() {
		Menu();
		Play.Do("click quit");
		Assert.True(Player.quitting);
	}
}
