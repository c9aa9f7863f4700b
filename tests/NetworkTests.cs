/*
 * Runs real games as separate dotnet processes on this machine and drives each one through its
 * standard input. Game sends a batch of commands followed by a made-up command such as mark3. It
 * gathers output lines until the game answers that the command is unknown, which marks the end of
 * the batch. Until polls one game's screen every 0.1 seconds while stepping the others forward, so
 * both sides advance. Helpers build the host and join steps and parse object positions and
 * inspected fields. The tests check lobbies, turns, walls and strikes, chat, and one in-process
 * NetworkCtrl case.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using Xunit;

/// <summary>
/// Two or three games started as processes on this machine, each with its own data folder and player name, sharing
/// one fresh host list; each is given the player's commands one at a time while real time passes.
/// </summary>
public class NetworkTests {
	/// <summary>
	/// Output lines are queued by the process's reader callback and taken only inside Do, which
	/// reads up to its own mark.
	/// </summary>
	sealed class Game : IDisposable {
		readonly Process process;
		readonly BlockingCollection<string> lines = new BlockingCollection<string>();
		readonly StringBuilder errors = new StringBuilder();
		/// <summary>
		/// Counts the marks sent, so each batch waits for a name no earlier batch used and cannot
		/// stop at an old echo.
		/// </summary>
		int marks;
		/// <summary>
		/// Makes Dispose act once, because tests dispose a game early and the using block disposes
		/// it again.
		/// </summary>
		bool ended;

		public Game(string user, string hosts) {
			string data = Play.NewDataPath();
			Directory.CreateDirectory(data);
			// Each process gets its own data folder with the player's name preset, which is how
			// the lobbies show Alice, Bob or Carol.
			File.WriteAllText(Path.Combine(data, "PlayerPrefs.txt"), "username\t" + user + "\n");
			ProcessStartInfo info = new ProcessStartInfo("dotnet", typeof(Levels).Assembly.Location) {
				RedirectStandardInput = true, RedirectStandardOutput = true, RedirectStandardError = true };
			info.Environment["GAME_DATA_PATH"] = data;
			// All games of one test share this host list. A fresh path per test keeps games from
			// other tests out of the join page.
			info.Environment["GAME_MASTER_SERVER_PATH"] = hosts;
			// Every process starts from the same random seed.
			info.Environment["UNITY_RANDOM_SEED"] = "1";
			process = Process.Start(info);
			// A null Data marks the end of the stream, so it is not queued.
			process.OutputDataReceived += (s, e) => { if (e.Data != null) lines.Add(e.Data); };
			// Standard error arrives on a reader thread, so it is appended under the same lock
			// that Errors reads under.
			process.ErrorDataReceived += (s, e) => { if (e.Data != null) lock (errors) errors.AppendLine(e.Data); };
			process.BeginOutputReadLine();
			process.BeginErrorReadLine();
			// Two Space presses pass the logos, and the constructor returns only once the main
			// menu's Host Game text shows.
			Do("key Space", "key Space");
			Until(this, s => s.Contains("text \"Host Game\""));
		}

		public string Errors { get { lock (errors) return errors.ToString(); } }

		/// <summary>Runs the commands and returns what they printed, marked off by an unknown command.</summary>
		public string Do(params string[] commands) {
			// The first call uses mark1, the next mark2, and so on.
			string mark = "mark" + ++marks, line;
			foreach (string c in commands) process.StandardInput.WriteLine(c);
			process.StandardInput.WriteLine(mark);
			StringBuilder output = new StringBuilder();
			while (lines.TryTake(out line, 60000) && line != "unknown command " + mark) output.AppendLine(line);
			Assert.True(line == "unknown command " + mark, "the game did not answer:\n" + output);
			return output.ToString();
		}

		public void Dispose() {
			if (ended) return;
			ended = true;
			try {
				// Sends quit and closes the input. An IOException from a pipe that is already
				// closed is ignored.
				process.StandardInput.WriteLine("quit");
				process.StandardInput.Close();
			} catch (IOException) { }
			// Gives the game 10 seconds to exit on its own before killing it.
			if (!process.WaitForExit(10000)) process.Kill();
			process.Dispose();
		}
	}

	/// <summary>Lets the games run on until the first one's screen passes the check, for at most 30 seconds.</summary>
	static string Until(Game g, Func<string, bool> check, params Game[] others) {
		// The 30-second limit is checked only after a failed check, so a screen that already
		// passes returns at once.
		Stopwatch time = Stopwatch.StartNew();
		string shown;
		while (!check(shown = g.Do("wait 0.1", "screen"))) {
			Assert.True(time.ElapsedMilliseconds < 30000, "the awaited screen did not come:\n" + shown);
			// Each other game advances 0.1 seconds per round as well, since it only runs while it
			// is given commands.
			foreach (Game o in others) o.Do("wait 0.1");
		}
		return shown;
	}
	static string Until(Game g, string text, params Game[] others) { return Until(g, s => s.Contains(text), others); }

	static int FreePort() {
		// Port 0 makes the system choose a free loopback port. The listener is stopped so the game
		// can bind that port itself.
		TcpListener l = new TcpListener(IPAddress.Loopback, 0);
		l.Start();
		int port = ((IPEndPoint)l.LocalEndpoint).Port;
		l.Stop();
		return port;
	}

	/// <summary>
	/// Gives a new unique path per test. It is not created here.
	/// </summary>
	static string NewHosts() { return Path.Combine(Path.GetTempPath(), "game-hosts-" + Guid.NewGuid()); }

	/// <summary>On the host page: the game's name and a free port typed in its fields, then "server".</summary>
	static string Host(Game g, string name) {
		g.Do("click host", "wait 0.1", "click editname");
		// Seven and five Backspaces clear the default name and port. MenuTests likewise empties
		// the port with five.
		g.Do(Enumerable.Repeat("key Backspace", 7).Concat(new[] { "type " + name, "key Return", "click editport" }).ToArray());
		g.Do(Enumerable.Repeat("key Backspace", 5).Concat(new[] { "type " + FreePort(), "key Return" }).ToArray());
		return g.Do("click server", "wait 0.2", "screen");
	}

	/// <summary>On the join page, waits for the game's row and clicks it; returns what the click printed.</summary>
	static string Join(Game g, string name) {
		g.Do("click join");
		// The row appears only after the host list has been read, so the join page is polled until
		// it shows.
		Until(g, "text \"" + name + "\" New Game Object#");
		return g.Do("click New Game Object");
	}

	/// <summary>The objects of that name with their world positions.</summary>
	static List<string> Objects(Game g, string name) {
		// Each line of objects reads name#id (x, y, z). Group 1 keeps the bracketed position,
		// which the tests compare as plain strings.
		return Regex.Matches(g.Do("objects " + name), "^" + Regex.Escape(name) + @"#\d+ (\(.*\))", RegexOptions.Multiline)
			.Select(m => m.Groups[1].Value).ToList();
	}
	/// <summary>The square of the distance on the ground between two printed positions.</summary>
	static float Distance2(string p, string q) {
		// Only x and z count, so height is ignored. For example, (0, 1, 2) and (2, 5, 2) give 4.
		float[] v = p.Trim('(', ')').Split(", ").Select(f => float.Parse(f, CultureInfo.InvariantCulture)).ToArray();
		float[] w = q.Trim('(', ')').Split(", ").Select(f => float.Parse(f, CultureInfo.InvariantCulture)).ToArray();
		return (v[0] - w[0]) * (v[0] - w[0]) + (v[2] - w[2]) * (v[2] - w[2]);
	}

	[Fact]
	public void AHostedGameIsJoinedByItsNameAndBothLobbiesShowBothPlayersWhileAThirdIsRefused() {
		string hosts = NewHosts();
		using (Game a = new Game("Alice", hosts), b = new Game("Bob", hosts), c = new Game("Carol", hosts)) {
			string lobby = Host(a, "Test Game");
			Assert.Contains("text \"Alice\" hostname", lobby);
			// The host sees no Start button until an opponent has joined.
			Assert.DoesNotContain("Start", lobby);
			Assert.Contains("connecting...", Join(b, "Test Game"));
			lobby = Until(a, "text \"Bob\" opponentname", b);
			Assert.Contains("text \"Start\" startbtn", lobby);
			lobby = Until(b, "text \"Alice\" hostname", a);
			Assert.Contains("text \"Bob\" opponentname", lobby);
			Assert.DoesNotContain("Start", lobby);
			Assert.DoesNotContain("Settings", lobby);

			// The lobby already holds two players, so Carol's join reports an error and she stays
			// on the join page.
			Assert.Contains("error connecting", Join(c, "Test Game"));
			Assert.Contains("text \"Back\" back", c.Do("screen"));

			Assert.Contains("text \"Single Player\"", b.Do("click leave", "screen"));
			// When Bob leaves, the host's opponent name goes back to empty.
			Until(a, "text \"\" opponentname", b);
			Assert.Contains("text \"Single Player\"", a.Do("click leave", "screen"));
			// Once the host leaves too, the game drops off the join page that Carol is still
			// showing.
			Until(c, s => !s.Contains("Test Game"), a);
		}
	}

	/// <summary>The names of the tiles next to that position, the nearest to the other position first if one is given.</summary>
	static List<string> Around(Game g, string at, string from = null) {
		// Adjoining tiles are 2 apart on the ground, so a squared distance within 0.5 of 4 picks
		// them. When from is given, they are sorted nearest to it first.
		return Regex.Matches(g.Do("objects Hex(Clone)"), @"^(Hex\(Clone\)#\d+) (\(.*\))", RegexOptions.Multiline)
			.Where(m => Math.Abs(Distance2(m.Groups[2].Value, at) - 4) < 0.5f).OrderBy(m => from == null ? 0 : Distance2(m.Groups[2].Value, from))
			.Select(m => m.Groups[1].Value).ToList();
	}
	/// <summary>A public field of the object of that name, as inspect shows it.</summary>
	static string Field(Game g, string name, string field) {
		// inspect prints fields as indented name = value lines. A field that is not found gives an
		// empty string.
		return Regex.Match(g.Do("inspect " + name), "^ +" + field + " = (.*)$", RegexOptions.Multiline).Groups[1].Value;
	}

	/// <summary>The first game hosts a small map, the second joins, and the host starts; both show the first day.</summary>
	static void Start(Game a, Game b, string name) {
		Host(a, name);
		Join(b, name);
		Until(a, "text \"Start\"", b);
		// The map is made one size smaller from the lobby's settings page before the host starts.
		a.Do("click settingsbtn", "click mapsize_down", "click back", "click startbtn");
		Until(a, "label \"Day: 1\"", b);
		Until(b, "label \"Day: 1\"", a);
	}
	static void EndTurn(Game a, Game b) {
		a.Do("key Space");
		// The turn counts as handed over once the other game stops showing Waiting for player.
		Until(b, s => !s.Contains("Waiting for player"), a);
	}

	[Fact]
	public void ATurnIsPlayedOnBothSidesOfOneMapAndThenHandedOver() {
		string hosts = NewHosts();
		using (Game a = new Game("Alice", hosts), b = new Game("Bob", hosts)) {
			Start(a, b, "Turns");
			// 3 * 9 * 10 + 1 = 271 is the count that HexLoop in PointTests gives for mapsize 10.
			Assert.Equal(3 * 9 * 10 + 1, Objects(b, "Hex(Clone)").Count);
			// Both sides must have the fortresses at the very same printed positions.
			Assert.Equal(Objects(a, "Fortress Blue(Clone)").Concat(Objects(a, "Fortress Red(Clone)")),
				Objects(b, "Fortress Blue(Clone)").Concat(Objects(b, "Fortress Red(Clone)")));
			Assert.Contains("Waiting for player 1...", b.Do("screen"));
			// While it is Alice's turn, Bob can neither end the turn nor build a worker.
			Assert.Contains("It is not your turn", b.Do("key Space", "screen"));
			b.Do("press UnitsButtonUp", "wait 0.1", "press Worker", "wait 0.2");
			Assert.Empty(Objects(b, "Worker Red(Clone)"));

			a.Do("press UnitsButtonUp", "wait 0.1", "press Worker", "wait 0.2");
			string worker = Assert.Single(Objects(a, "Worker Blue(Clone)"));
			Until(b, s => Objects(b, "Worker Blue(Clone)").Contains(worker), a);
			// Some adjoining tiles may not be reachable, so each one is tried in turn until the
			// worker's position changes.
			foreach (string tile in Around(a, worker)) {
				a.Do("click Worker Blue(Clone)", "key M", "click " + tile, "wait 2");
				if (Objects(a, "Worker Blue(Clone)")[0] != worker) break;
			}
			string moved = Objects(a, "Worker Blue(Clone)")[0];
			Assert.NotEqual(worker, moved);
			Until(b, s => Objects(b, "Worker Blue(Clone)").Contains(moved), a);

			EndTurn(a, b);
			b.Do("press UnitsButtonUp", "wait 0.1", "press Worker", "wait 0.2");
			string other = Assert.Single(Objects(b, "Worker Red(Clone)"));
			Until(a, s => Objects(a, "Worker Red(Clone)").Contains(other), b);
			Assert.Contains("It is not your turn", a.Do("key Space", "screen"));
			Assert.True(a.Errors + b.Errors == "", a.Errors + b.Errors);

			// Closing the host in mid-game must show Disconnected on Bob's side. The using block's
			// second Dispose returns at once.
			a.Dispose();
			Until(b, "label \"Disconnected\"");
		}
	}

	[Fact]
	public void AWallAndAStrikeComeOutTheSameOnBothSides() {
		string hosts = NewHosts();
		using (Game a = new Game("Alice", hosts), b = new Game("Bob", hosts)) {
			Start(a, b, "Walls");
			string fortress = Objects(a, "Fortress Blue(Clone)")[0];
			// The wall goes on the first tile found next to Alice's fortress.
			a.Do("key U", "press Siege Walls", "click " + Around(a, fortress)[0], "wait 1");
			string wall = Assert.Single(Objects(a, "Siege Walls(Clone)"));
			Until(b, s => Objects(b, "Siege Walls(Clone)").Contains(wall), a);
			a.Do("press UnitsButtonUp", "wait 0.1", "press Marauder", "wait 0.5");
			EndTurn(a, b);
			b.Do("press UnitsButtonUp", "wait 0.1", "press Worker", "wait 0.5");
			EndTurn(b, a);
			// Both sides must give the marauder the same entityID.
			Assert.Equal(Field(a, "Marauder Blue(Clone)", "entityID"), Field(b, "Marauder Blue(Clone)", "entityID"));

			// The marauder walks up to the worker, a day at a time, until it stands beside it with action points left.
			for (int day = 0; Math.Abs(Distance2(Objects(a, "Marauder Blue(Clone)")[0], Objects(a, "Worker Red(Clone)")[0]) - 4) > 0.5f
					|| Field(a, "Marauder Blue(Clone)", "curAxnPoints") == "0"; day++) {
				Assert.True(day < 5, "the marauder did not reach the worker");
				string at = Objects(a, "Marauder Blue(Clone)")[0];
				// The worker's neighbours are tried, nearest to the marauder first.
				foreach (string tile in Around(a, Objects(a, "Worker Red(Clone)")[0], at)) {
					a.Do("click Marauder Blue(Clone)", "key M", "click " + tile, "wait 3");
					if (Objects(a, "Marauder Blue(Clone)")[0] != at) break;
				}
				// Ordered once to a tile one step beyond its action points, it takes that step at the next turn's start
				// and hands on the mana regenerated there.
				if (day == 0) a.Do("click Marauder Blue(Clone)", "key M",
					"click " + Around(a, Objects(a, "Marauder Blue(Clone)")[0], Objects(a, "Worker Red(Clone)")[0])[0], "wait 1");
				EndTurn(a, b);
				EndTurn(b, a);
				// Both games run three more seconds after the two hand-overs, and then both must
				// show the same mana.
				a.Do("wait 3");
				b.Do("wait 3");
				Assert.Equal(Field(a, "Marauder Blue(Clone)", "curMana"), Field(b, "Marauder Blue(Clone)", "curMana"));
			}
			string mana = Field(a, "Marauder Blue(Clone)", "curMana");
			// A change in the marauder's mana shows that the spell was cast on the worker. The
			// worker's health must then match on both sides.
			a.Do("click Marauder Blue(Clone)", "key S", "key E", "click Worker Red(Clone)", "wait 4");
			b.Do("wait 4");
			Assert.NotEqual(mana, Field(a, "Marauder Blue(Clone)", "curMana"));
			Assert.Equal(Field(a, "Worker Red(Clone)", "curHealth"), Field(b, "Worker Red(Clone)", "curHealth"));
			Assert.True(a.Errors + b.Errors == "", a.Errors + b.Errors);
		}
	}

	[Fact]
	public void ATerramorphAndASpentPointFromTheOtherSideAreTakenAsSent() {
		// Runs in process: calls go straight into a NetworkCtrl as if they had come from the other
		// side.
		GameCtrl g = Play.LocalGame(false);
		NetworkCtrl net = new UnityEngine.GameObject("NetCtrl").AddComponent<NetworkCtrl>();
		Unit hm = UnitTests.Make(g, UnitClass.Highmage, 0, g.map.findSpot(g.str.fortress[0].p, 0));
		// Two terramorph calls on tile (0, 0) must leave a single terramorph buff.
		net.terramorph(0, 0, 0.1f, hm.entityID);
		net.terramorph(0, 0, 0.2f, hm.entityID);
		Assert.Single(UnitTests.T(g, new Point(0, 0)).buffs, b => b.spell == Spells.terramorph);
		// The fifth and sixth arguments, 1 and 4, come back as the highmage's current and full
		// action points.
		net.synchAllStats(hm.curHealth, hm.health, hm.curMana, hm.mana, 1, 4, hm.armor, hm.manaRegen, hm.sight, hm.level, hm.curXp, hm.xp, hm.bp,
			hm.xpMultiplier, hm.attackDamage, 1, 1, 1, 1, 0, 0, 0, 0, hm.entityID);
		Assert.Equal(new[] { 1, 4 }, new[] { hm.curAxnPoints, hm.axnPoints });
	}

	[Fact]
	public void ChatMessagesShowOnBothSidesAndTheChatHides() {
		string hosts = NewHosts();
		using (Game a = new Game("Alice", hosts), b = new Game("Bob", hosts)) {
			Host(a, "Chat");
			Join(b, "Chat");
			Until(b, "text \"Alice\" hostname", a);
			// T opens the chat. The host sends with Return and the client with the Send button.
			a.Do("key T", "wait 0.2", "type good luck", "key Return");
			Until(b, "box \"Alice: good luck\"", a);
			b.Do("key T", "wait 0.2", "type have fun", "press Send");
			Until(a, s => s.Contains("box \"Alice: good luck\"") && s.Contains("box \"Bob: have fun\""), b);

			string hidden = b.Do("press Hide", "wait 1", "screen");
			// Hide moves the chat field to a negative y, and Show brings it back to a non-negative
			// one.
			Assert.Matches("field \"\" \\(\\d+, -\\d+", hidden);
			Assert.Contains("button \"Show\"", hidden);
			Assert.Matches("field \"\" \\(\\d+, \\d+", b.Do("press Show", "wait 1", "screen"));

			a.Dispose();
			// When the host closes, the client falls back to the main menu.
			Until(b, "text \"Single Player\"");
		}
	}
}
