using System;
using System.IO;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Starts the game as its start does, in a fresh data folder, and gives the player's typed commands.
/// </summary>
static class Play {
	static StringWriter output;

	public static void Start(string level, int seed = 1) {
		Environment.SetEnvironmentVariable("GAME_DATA_PATH", Path.Combine(Path.GetTempPath(), "game-test-" + Guid.NewGuid()));
		Levels.Register();
		Player.output = output = new StringWriter();
		Player.Start(level);
		UnityEngine.Random.seed = seed;
	}

	/// <summary>Runs the commands and returns what they printed.</summary>
	public static string Do(params string[] commands) {
		output.GetStringBuilder().Clear();
		foreach (string c in commands) Player.Execute(c);
		return output.ToString();
	}
}
