/*
 * Checks that a hot-seat game loaded with many kinds of state comes back from a save unchanged and
 * plays on. Also checks that saving under an existing name asks to replace the file and that a
 * networked game offers no save. Describe writes the turn, the economy, every entity with its
 * place and buffs, and every tile into one string, so the games before and after can be compared
 * in one assert. SaveAs drives the pause menu's save dialog.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using UnityEngine;
using Xunit;

public class SaveTests {
	/// <summary>What a save must bring back: the turn and economy, each entity under its ID, each tile.</summary>
	static string Describe(GameCtrl g) {
		StringBuilder s = new StringBuilder("turn " + g.turn + " player " + g.currentPlayer + "/" + g.activePlayer + " gold "
			+ string.Join(",", g.gold) + " food " + string.Join(",", g.unitpops) + " of " + string.Join(",", g.unitcaps) + "\n");
		for (int i = 0; i < g.entities.Count; i++) {
			Entity e = g.entities[i];
			// Empty slots are skipped, but each printed line keeps its list index, so a shifted
			// entity shows as a difference.
			if (e == null) continue;
			s.Append(i + " " + e.GetType().Name + " " + e.entityID + " " + e.p + " " + e.player + " " + e.curHealth + "/" + e.health);
			SiegeWalls w = e as SiegeWalls;
			// A wall must be found again on its side of its tile, and any other entity on the
			// occupied grid at its point.
			s.Append(w != null ? " wall " + w.dir + (g.selector.getWall(w.p, w.dir) == w) : " on tile " + (e.p.index(g.selector.occupied) == e));
			if (e is Structure) s.Append(" " + ((Structure)e).state);
			if (e is Fortress) s.Append(" scry " + ((Fortress)e).scryCD);
			Unit u = e as Unit;
			if (u != null) s.Append(" mana " + u.curMana + "/" + u.mana + " level " + u.level + " ap " + u.curAxnPoints + Describe(u.buffs));
			s.Append("\n");
		}
		foreach (Point p in Point.HexLoop()) {
			Tile t = p.index(g.map.tilearray);
			// illuminated is reduced to lit or not, so only whether a tile is lit must survive the
			// load.
			s.Append(p + " " + t.terrain + " " + t.height + " " + string.Join(",", t.revealed) + " lit " + string.Join(",", t.illuminated.Select(n => n > 0)) + Describe(t.buffs) + (t.transform.Find("farm") != null ? " farm" : "") + "\n");
		}
		return s.ToString();
	}

	static string Describe(System.Collections.Generic.List<Buff> buffs) {
		// The caster and the linked unit are written as entity IDs, or -1 when absent, so object
		// references compare across games.
		return string.Concat(buffs.Select(b => " " + b.spell + " " + b.duration + " " + b.player
			+ " by " + (b.caster == null ? -1 : b.caster.entityID) + " to " + (b.linkedTo == null ? -1 : b.linkedTo.entityID)));
	}

	/// <summary>Esc, "Save Game", the name typed over the field's text; returns the dialog shown before pressing its button.</summary>
	static string SaveAs(string name) {
		// The field's current text is read from the dialog. Pressing the field focuses it, and one
		// Backspace per character empties it.
		string field = Regex.Match(Play.Do("key Escape", "wait 1", "press Save Game", "wait 1.5", "screen"), "field \"(.*)\"").Groups[1].Value;
		Play.Do("press " + field);
		foreach (char c in field) Play.Do("key Backspace");
		string shown = Play.Do("type " + name, "screen");
		// Replace Save is shown instead of Save when the typed name already exists, and whichever
		// one is shown gets pressed.
		Play.Do(shown.Contains("label \"Replace Save\"") ? "press Replace Save" : "press Save", "wait 1", "press Back to Game", "wait 1");
		return shown;
	}

	/// <summary>Ends the turn and clears the hot seat's hand-over screen.</summary>
	static void EndTurn() {
		// Space ends the turn and Return clears the hand-over screen.
		Play.Do("key Space", "key Return", "wait 1");
	}

	[Fact]
	public void APlayedGameComesBackAsItWasSavedAndPlaysOn() {
		TextWriter stderr = Console.Error;
		StringWriter err = new StringWriter();
		Console.SetError(err);
		try {
			PlayAndLoad();
		} finally {
			Console.SetError(stderr);
		}
		// Neither saving, loading nor the play that follows may write to standard error.
		Assert.Equal("", err.ToString());
	}

	static void PlayAndLoad() {
		// A hot-seat game from seed 3, with enough gold for the upgrades below.
		GameCtrl g = Play.LocalGame(false, 3);
		g.gold[0] = 3000;
		Fortress f = g.str.fortress[0];
		Mine mine = g.str.structures.OfType<Mine>().OrderBy(m => m.p.Distance(f.p)).First();
		// A worker is placed beside the mine nearest fortress 0 and captures it.
		Assert.True(g.units.CreateUnit(UnitClass.Worker, 0, Point.HexSurrounding(mine.p).First(q => !g.selector.isOccupied(q))));
		Assert.True(g.units.units.OfType<Worker>().Last().cast(mine, Spells.captureMine));
		// A spot with three free neighbours: the ranger there, its trap, the warlock that links to it and an enemy.
		Func<Point, bool> free = q => !g.selector.isOccupied(q) && !q.index(g.map.tilearray).hasMountain && !GameProperties.isWater(q.index(g.map.tilearray).terrain);
		// The first tile within five hexes of the fortress whose surrounding, itself included, has
		// four free tiles. That leaves at least three free neighbours in next.
		Point at = Point.HexSurrounding(f.p, 5).First(q => free(q) && Point.HexSurrounding(q).Count(free) >= 4);
		Point[] next = Point.HexSurrounding(at).Where(q => q != at && free(q)).ToArray();
		Assert.True(g.units.CreateUnit(UnitClass.Ranger, 0, at) && g.units.CreateUnit(UnitClass.Warlock, 0, next[0]));
		// The enemy conscript belongs to player 1 and stands on next[1].
		Assert.True(g.units.CreateUnit(UnitClass.Conscript, 1, next[1]));
		Warlock wl = g.units.units.OfType<Warlock>().Last();
		Ranger r = g.units.units.OfType<Ranger>().Last();
		wl.curMana = r.curMana = 100;
		Assert.True(wl.cast(r, Spells.soulLink));
		Assert.True(r.cast(next[2].index(g.map.tilearray), Spells.setTrap));
		next[2].index(g.map.tilearray).buffs[0].duration = -1; // a trap lasts until it springs
		r.gainXP(100);
		Assert.True(f.Upgrade(FortressUpgrades.citadel));
		// The watch tower widens the fortress's sight by two hexes, and its scry lights the enemy fortress.
		f.upgradedToday = false;
		Assert.True(f.Upgrade(FortressUpgrades.greatWatchTower));
		Assert.True(f.cast(g.str.fortress[1].p.index(g.map.tilearray), Spells.scry));
		// A siege wall is tried in each direction until one is built.
		Assert.Contains(MapCtrl.D, d => f.BuildWall(f.p + d, d, FortressUpgrades.siegeWalls));
		Assert.True(g.str.CreateStructure(StructureType.Monument, 0, Point.HexSurrounding(r.p, 2).First(q => free(q))));
		Assert.True(g.str.BuildFarm(0, Point.HexSurrounding(f.p, 2).First(q => free(q))));
		int rangerID = r.entityID, warlockID = wl.entityID, enemyID = g.units.units.OfType<Conscript>().Single().entityID;
		Play.Do("wait 3");
		string before = Describe(g);
		SaveAs("played");

		// A Medium game loads with the Settings page on Small.
		Player.Start("MainMenu");
		// Clicking the row named after the save starts the load.
		Play.Do("wait 0.1", "click settings", "click mapsize_down", "click back", "click load", "wait 0.1", "click played");
		GameCtrl old = g;
		// Waits up to 900 steps of 0.1 seconds for GameCtrl.me to be a new game that has finished
		// loading.
		for (int i = 0; i < 900 && ((g = GameCtrl.me) == old || g.loading); i++) Player.Execute("wait 0.1");
		Assert.False(g == old || g.loading, "the save did not load");
		// The whole description must match, including the entity indexes used just below.
		Assert.Equal(before, Describe(g));

		// Play goes on with the loaded entities: attacks both ways (the soul link shares the damage), a move, turns.
		r = (Ranger)g.entities[rangerID];
		wl = (Warlock)g.entities[warlockID];
		Unit enemy = (Unit)g.entities[enemyID];
		Assert.True(r.attack(enemy, false));
		Play.Do("wait 3");
		Assert.True(enemy.curHealth < enemy.health);
		// hitBy holds a single attacker ID, and that ID leads back to the ranger.
		Assert.Same(r, g.entities[enemy.hitBy.Keys.Single()]);
		EndTurn();
		Assert.True(enemy.attack(r, false));
		Play.Do("wait 3");
		// The damage meant for the ranger shows up on the warlock.
		Assert.True(wl.curHealth < wl.health);
		EndTurn();
		// Two ended turns, one for each player, bring the turn count to 1.
		Assert.Equal(1, g.turn);
		// The warlock is moved to a free neighbour whose direction the map does not mark
		// impassable, and Move must return null.
		Point to = Point.HexSurrounding(wl.p).First(q => !g.selector.isOccupied(q) && !g.map.IsImpassable(wl.p, q - wl.p));
		Assert.Null(wl.Move(to));
		Play.Do("wait 3");
		Assert.Equal(to, wl.p);
	}

	[Fact]
	public void SavingUnderAnExistingNameAsksToReplaceItAndANetworkedGameOffersNoSave() {
		GameCtrl g = Play.LocalGame(true);
		// The first save under a new name shows the plain Save button.
		Assert.Contains("label \"Save\"", SaveAs("mine"));
		string file = Application.persistentDataPath + "/saves/mine.rok";
		long first = new FileInfo(file).Length;
		// The extra worker makes the replacing save longer, which shows the file was written
		// again.
		Assert.True(g.units.CreateUnit(UnitClass.Worker, 0));
		string shown = SaveAs("mine");
		Assert.Contains("label \"Replace Save\"", shown);
		Assert.DoesNotContain("label \"Save\"", shown);
		Assert.True(new FileInfo(file).Length > first);
		Assert.Contains("label \"Save\"", SaveAs("other"));
		// Only the two .rok files exist, sorted by name.
		Assert.Equal(new[] { "mine.rok", "other.rok" }, Directory.GetFiles(Application.persistentDataPath + "/saves").Select(Path.GetFileName).OrderBy(n => n));

		GameProperties.networked = true;
		// With networked set, the pause menu has no Save Game button to press. The flag is cleared
		// again afterwards.
		Assert.Contains("no button Save Game", Play.Do("key Escape", "wait 1", "press Save Game"));
		GameProperties.networked = false;
	}
}
