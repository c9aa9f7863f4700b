/*
 * Tests of whole games set up from settings and seeds: building the map from the main menu,
 * repeating a map from one seed, the hot-seat turn order with its splash and day count, random
 * tile buffs at turn changes, the failure screen when the fortresses cannot be placed, the terrain
 * generator's shares and height bands, and the pathfinder. Map settings are static in
 * GameProperties, so WithSettings puts the defaults back even when a test fails.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

public class GameTests {
	/// <summary>Plays with these map settings, then puts the defaults back for the other tests.</summary>
	static void WithSettings(int mapsize, float height, int terrain, System.Action play) {
		GameProperties.mapsize = mapsize;
		GameProperties.terrainFactor = height;
		GameProperties.distributionType = terrain;
		try {
			play();
		} finally {
			GameProperties.mapsize = 15;
			GameProperties.terrainFactor = 4;
			GameProperties.distributionType = 0;
		}
	}

	static List<Tile> Tiles(GameCtrl game) {
		return Point.HexLoop().Select(p => p.index(game.map.tilearray)).ToList();
	}

	[Fact]
	public void ALocalGameIsMadeFromTheSettings() {
		WithSettings(10, 0.1f, 5, () => {
			Play.Start("MainMenu");
			// The progress bar is read while the map is still building, and it must be longer 0.1
			// seconds later.
			Play.Do("wait 0.1", "click single", "click startAI", "wait 2.2");
			Transform bar = GameObject.Find("progress").transform;
			float early = bar.localScale.x;
			Play.Do("wait 0.1");
			Assert.InRange(early, 0.01f, bar.localScale.x);
			GameCtrl game = Play.LocalGame(true);
			List<Tile> tiles = Tiles(game);
			// A hex map with a radius of 10 − 1 = 9 has 3 × 9 × 10 + 1 = 271 tiles, and each one
			// must exist.
			Assert.Equal(3 * 9 * 10 + 1, tiles.Count(t => t != null));
			// With a height factor of 0.1, every tile's height stays between 1.5 and 1.61.
			Assert.All(tiles, t => Assert.InRange(t.height, 1.5f, 1.61f));
			Assert.InRange(tiles.Count(t => GameProperties.isWater(t.terrain)), 271 * 0.4, 271 * 0.6);
			Assert.Equal(2, game.entities.OfType<Fortress>().Count());
			// Mine count for map size 10: 10 × 2 / 5 − 1 = 3.
			Assert.Equal(10 * 2 / 5 - 1, game.entities.OfType<Mine>().Count());
			for (int player = 0; player < 2; player++)
				Assert.All(Point.HexSurrounding(game.str.fortress[player].p, 3), p => Assert.True(game.map.isRevealed(p, player)));
			string hud = Play.Do("screen");
			Assert.Contains("label \"Day: 1\"", hud);
			Assert.Contains("label \"0/50\"", hud);
			Assert.Contains("label \"" + game.gold[0] + "\"", hud);
		});
	}

	[Fact]
	public void OneSeedGivesOneMap() {
		GameCtrl game = Play.LocalGame(false, 7);
		// The fingerprint covers every tile's terrain and height plus the second fortress's place.
		string first = string.Join(",", Tiles(game).Select(t => t.terrain + ":" + t.height)) + game.str.fortress[1].p;
		game = Play.LocalGame(false, 7);
		Assert.Equal(first, string.Join(",", Tiles(game).Select(t => t.terrain + ":" + t.height)) + game.str.fortress[1].p);
		game = Play.LocalGame(false, 8);
		Assert.NotEqual(first, string.Join(",", Tiles(game).Select(t => t.terrain + ":" + t.height)) + game.str.fortress[1].p);
	}

	[Fact]
	public void HotSeatTurnsGoRoundWithTheSplashAndTheDayCountsUp() {
		GameCtrl game = Play.LocalGame(false);
		Vector3 camera = Camera.main.transform.position;
		Assert.Contains("Player 2's Turn", Play.Do("key Space", "screen"));
		Assert.Equal(0, game.activePlayer);
		Assert.DoesNotContain("Player 2's Turn", Play.Do("key Return", "wait 2", "screen"));
		Assert.Equal(1, game.activePlayer);
		// After the switch the camera is closer to player 2's fortress than before.
		Assert.True((Camera.main.transform.position - game.str.fortress[1].transform.position).magnitude
			< (camera - game.str.fortress[1].transform.position).magnitude);
		// The on-screen button ends the turn just as Space does.
		Play.Do("press NextTurnButton", "key Return", "wait 1");
		Assert.Equal(0, game.activePlayer);
		Assert.Contains("label \"Day: 2\"", Play.Do("screen"));
	}

	[Fact]
	public void SomeTurnChangesPlaceARandomBuffOnAFreeLandTile() {
		GameCtrl game = Play.LocalGame(false);
		List<Tile> buffed = new List<Tile>();
		// Turn changes go on, up to 60, until some tile holds a buff.
		for (int turn = 0; turn < 60 && buffed.Count == 0; turn++) {
			Play.Do("key Space", "key Return", "wait 0.2");
			buffed = Tiles(game).Where(t => t.buffs.Count > 0).ToList();
		}
		Tile tile = Assert.Single(buffed);
		Assert.False(GameProperties.isWater(tile.terrain) || tile.hasMountain);
		// The random buff's spell name starts with "RB", and the tile holds a child object of that
		// name.
		Assert.StartsWith("RB", Assert.Single(tile.buffs).spell.ToString());
		Assert.NotNull(tile.transform.Find("RB"));
	}

	[Fact]
	public void WhenTheFortressesCannotBePlacedTheMessageShowsAndAKeyReturnsToTheMenu() {
		// With seed 2, a height factor of 16 and distribution 7, the fortresses cannot be placed,
		// so none exist.
		WithSettings(10, 16, 7, () => {
			GameCtrl game = Play.LocalGame(false, 2);
			Assert.Null(game.str.fortress);
			Assert.Contains("Could not place fortresses on map", Play.Do("screen"));
			Play.Do("key Return", "wait 0.5");
			Assert.Equal("MainMenu", Application.loadedLevelName);
		});
	}

	[Fact]
	public void TheMapsTerrainFollowsTheDistributionAndTheSeed() {
		Play.LocalGame(false);
		GameProperties.seed = 5;
		float[] shares = GameProperties.distribution(3);
		TerrainGenerator gen = new TerrainGenerator(GameProperties.mapsize, shares);
		System.Collections.IEnumerator e = gen.Generate();
		// Generate is an enumerator, and stepping it to the end builds the whole map.
		while (e.MoveNext()) { }
		int n = Point.HexLoop().Count();
		for (int t = 0; t < shares.Length; t++)
			Assert.InRange(Enumerable.Range(0, n).Count(k => gen.getTerrain(k) == t), shares[t] * n - 3, shares[t] * n + 3);
		for (int k = 0; k < n; k++) {
			int t = gen.getTerrain(k);
			// Terrain t covers the heights from terrainheight[t] up to, but not including,
			// terrainheight[t − 1], so the thresholds go down as t grows.
			Assert.True(gen.getHeight(k) >= gen.terrainheight[t] && (t == 0 || gen.getHeight(k) < gen.terrainheight[t - 1]));
		}
		TerrainGenerator again = new TerrainGenerator(GameProperties.mapsize, shares);
		e = again.Generate();
		while (e.MoveNext()) { }
		// The seed is set once, so a second generator is expected to give the same heights.
		Assert.Equal(Enumerable.Range(0, n).Select(gen.getHeight), Enumerable.Range(0, n).Select(again.getHeight));
	}

	[Fact]
	public void PathfinderTakesTheCheapestPathAroundImpassableStepsAndGivesZeroForNone() {
		// (0,0) is impassable and entering (0,1) costs 3, so the cheapest way round is below, 7 steps of 1.
		System.Func<Point, Point, int> cost = (p, d) => {
			Point q = p + d;
			// A cost of 0 marks a step that cannot be taken, outside radius 3 or onto the origin.
			return q.Length() > 3 || q == Point.zero ? 0 : q == new Point(0, 1) ? 3 : 1;
		};
		Point at = new Point(-3, 0), goal = new Point(3, 0);
		Pathfinder pf = new Pathfinder(at, goal, cost);
		List<int> left = new List<int>();
		while (at != goal) {
			// Move takes one step and gives the cost still left, from 7 down to 1.
			left.Add(pf.Move(ref at));
			Assert.NotEqual(new Point(0, 1), at);
		}
		Assert.Equal(new[] { 7, 6, 5, 4, 3, 2, 1 }, left);
		Point cut = new Point(-3, 0);
		// The whole i = 0 column cannot be crossed, so Move gives 0 and leaves the point where it
		// was.
		Assert.Equal(0, new Pathfinder(cut, goal, (p, d) => (p + d).i == 0 || (p + d).Length() > 3 ? 0 : 1).Move(ref cut));
		Assert.Equal(new Point(-3, 0), cut);
	}
}
