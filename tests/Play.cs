using System;
using System.Diagnostics;
using System.IO;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Starts the game as its start does, in a fresh data folder, and gives the player's typed commands.
/// </summary>
static class Play {
	static StringWriter output;

	public static string NewDataPath() {
		return Path.Combine(Path.GetTempPath(), "game-test-" + Guid.NewGuid());
	}

	public static void Start(string level, int seed = 1) {
		Environment.SetEnvironmentVariable("GAME_DATA_PATH", NewDataPath());
		Levels.Register();
		Player.output = output = new StringWriter();
		Player.Start(level);
		UnityEngine.Random.seed = seed;
	}

	/// <summary>From the main menu, a new local game against the AI or hot seat, played on once it has loaded.</summary>
	public static GameCtrl LocalGame(bool ai, int seed = 1) {
		Start("MainMenu", seed);
		Do("wait 0.1", "click single", ai ? "click startAI" : "click starthotseat");
		for (int i = 0; i < 900 && (GameCtrl.me == null || GameCtrl.me.loading); i++) Player.Execute("wait 0.1");
		Assert.False(GameCtrl.me.loading, "the game did not load");
		return GameCtrl.me;
	}

	/// <summary>Runs the commands and returns what they printed.</summary>
	public static string Do(params string[] commands) {
		output.GetStringBuilder().Clear();
		foreach (string c in commands) Player.Execute(c);
		return output.ToString();
	}

	/// <summary>Runs the built game as its own process, as the README's start does, and returns its output.</summary>
	public static string Process(string dataPath, params string[] commands) {
		ProcessStartInfo info = new ProcessStartInfo("dotnet", typeof(Levels).Assembly.Location) {
			RedirectStandardInput = true, RedirectStandardOutput = true, RedirectStandardError = true };
		info.Environment["GAME_DATA_PATH"] = dataPath;
		using (System.Diagnostics.Process p = System.Diagnostics.Process.Start(info)) {
			p.StandardInput.Write(string.Join("\n", commands) + "\n");
			p.StandardInput.Close();
			System.Threading.Tasks.Task<string> err = p.StandardError.ReadToEndAsync();
			string output = p.StandardOutput.ReadToEnd();
			Assert.True(p.WaitForExit(120000), "the game did not end");
			return output;
		}
	}
}
