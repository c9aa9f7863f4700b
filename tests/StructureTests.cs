/*
 * Drives whole games through Play.Do text commands and checks structures by their effects on gold,
 * health, sight, movement and the screen text. Start builds a fresh game with fixed gold and
 * routes Console.Error into a buffer, and Dispose fails the test if anything reached that buffer.
 * Id registers an object under a typed name, so that Do can bring the camera over that object
 * before a command naming it. Each test reads what it spends as a difference from the 2000 gold
 * Start sets, and NextDay moves the game on by whole days.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using UnityEngine;
using Xunit;

/// <summary>The fortress, its upgrades and walls, farms, mines, the Worker's structures, and the end of a game.</summary>
public class StructureTests : IDisposable {
	/// <summary>
	/// Kept so Dispose can put the real error stream back after the test.
	/// </summary>
	TextWriter stderr = Console.Error;
	StringWriter errors = new StringWriter();
	/// <summary>
	/// The current game, replaced by every call to Start; most helpers below act on it.
	/// </summary>
	GameCtrl g;

	/// <summary>A hot seat game (or against the AI) of the default size with gold to spend; engine-caught exceptions are collected.</summary>
	GameCtrl Start(bool ai = false) {
		// Set before the game is made, so a map size left by an earlier test is not used.
		GameProperties.mapsize = 15;
		g = Play.LocalGame(ai, 3);
		// Fixed gold lets costs be checked as differences from 2000, for example 1850 after a
		// Citadel.
		g.gold[0] = 2000;
		// Redirected only after the game exists, so output written while the game is created is
		// not collected.
		Console.SetError(errors);
		return g;
	}
	public void Dispose() {
		Console.SetError(stderr);
		// Any error the engine wrote during the test fails it here, after the test body has run.
		Assert.Equal("", errors.ToString());
	}

	/// <summary>
	/// Maps each id handed out by Id back to its component, for the camera step in Do.
	/// </summary>
	Dictionary<string, Component> named = new Dictionary<string, Component>();
	string Id(Component c) {
		// The key joins the object name and the non-public instance field id of
		// UnityEngine.Object, read by reflection, so objects with the same name get distinct keys.
		string id = c.gameObject.name + "#" + typeof(UnityEngine.Object).GetField("id", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(c.gameObject);
		named[id] = c;
		return id;
	}
	/// <summary>The player's commands; before clicking an object the camera is brought over it, as a player scrolls to it.</summary>
	string Do(params string[] commands) {
		string shown = "";
		foreach (string c in commands) {
			Component o;
			// The text after the first space is the argument. A command without a space is looked
			// up whole, because IndexOf gives -1 and Substring(0) keeps the whole string. Only ids
			// made by Id match.
			if (named.TryGetValue(c.Substring(c.IndexOf(' ') + 1), out o)) {
				g.cam.goal = o.transform.position;
				g.cam.snapToGoal();
				Play.Do("wait 0");
			}
			// The output of each command is appended in order, so the asserts search the whole
			// run.
			shown += Play.Do(c);
		}
		return shown;
	}
	string Screen(params string[] commands) {
		// The screen dump is taken after the given commands and a wait, so it shows their result.
		return Do(commands) + Play.Do("wait 2", "screen");
	}
	string Buy(string upgrade) {
		return Screen("key U", "press " + upgrade);
	}
	/// <summary>Both players end their turn: player 1's own turn again.</summary>
	void NextDay(int days = 1) {
		// Four Space presses make one day, so NextDay(3) runs the loop three times.
		for (int i = 0; i < days; i++) Play.Do("key Space", "key Space", "key Space", "key Space");
	}
	Unit Place(UnitClass c, int player, Point p) {
		Assert.True(g.units.CreateUnit(c, player, p));
		// Read back from the occupied grid at p rather than from the unit list, so it is the unit
		// standing there.
		Unit u = (Unit)p.index(g.selector.occupied);
		u.setVisible();
		return u;
	}
	/// <summary>A free point on land d steps from c; to build on, also two steps from every structure.</summary>
	Point Free(Point c, int d, bool build = false) {
		// Only hexes at exactly d count, which is checked below.
		foreach (Point q in Point.HexSurrounding(c, d)) {
			Tile t = q.index(g.map.tilearray);
			bool far = true;
			// Without build the clause is always true. With build, every structure must be at
			// least two hexes away, which leaves one hex of gap.
			foreach (Structure s in g.str.structures) far &= !build || s.p.Distance(q) > 1;
			if (far && q.Distance(c) == d && !t.hasMountain && !GameProperties.isWater(t.terrain) && !g.selector.isOccupied(q)) return q;
		}
		// Thrown when no hex at distance d qualifies, which fails the test.
		throw new Exception("no free point");
	}

	[Fact]
	public void EachUpgradeNeedsItsRequirementIsBoughtOnceADayAndHasItsEffect() {
		// Each spec runs in a fresh game from Start, since both specs need the Citadel and only
		// one of them can be bought.
		foreach (string spec in new[] { "Barracks", "Aetherial Tower" }) {
			Fortress f = Start().str.fortress[0];
			// Before the Citadel either spec is refused, and the fortress state stays None.
			Assert.Contains("Not all requirements for construction are met.", Buy(spec));
			Assert.Equal(FortressUpgrades.None, f.state);
			Screen("press Citadel");
			// The Citadel sets both current and full health to 1000 and costs 150 of the 2000
			// gold.
			Assert.Equal(new[] { 1000, 1000, 1850 }, new[] { f.curHealth, f.health, g.gold[0] });
			Assert.Contains("You have already upgraded the fortress today.", Screen("key U"));
			// This conscript is trained before the spec, so it shows whether the spec also reaches
			// units that already exist.
			Do("key T", "press Conscript");
			Unit before = g.units.units[0];
			NextDay();
			Buy(spec);
			Do("key T", "press Conscript");
			Unit after = g.units.units[1];
			// Barracks raises a newly trained unit to level 2. The Aetherial Tower gives 10 mana
			// regeneration to the old and the new conscript alike. Neither spec has the other's
			// effect.
			Assert.Equal(spec == "Barracks" ? 2 : 1, after.level);
			Assert.Equal(spec == "Barracks" ? 0 : 10, before.manaRegen);
			Assert.Equal(spec == "Barracks" ? 0 : 10, after.manaRegen);
			NextDay();
			// With one spec bought, the other is refused with the citadel message.
			Assert.Contains("You have already upgraded the citadel.", Buy(spec == "Barracks" ? "Aetherial Tower" : "Barracks"));
			// The Moat is bought on the same day as the refused attempt.
			Screen("press Moat");
			Unit enemy = Place(UnitClass.Conscript, 1, g.map.findSpot(g.str.fortress[1].p, 1));
			Point q = f.p + MapCtrl.D[0];
			// On the fortress neighbour q, an enemy pays its whole action points for the hex,
			// while the owner's conscript pays only the terrain cost.
			Assert.Equal(enemy.axnPoints, g.map.TileCost(q, enemy));
			Assert.Equal(GameProperties.tileCost(q.index(g.map.tilearray).terrain), g.map.TileCost(q, before));
		}
	}

	[Fact]
	public void TheBallistaShootsAnEntityInRangeThenReloads() {
		Fortress f = Start().str.fortress[0];
		// The Ballista needs the Citadel first, and only one upgrade is bought per day, hence the
		// NextDay.
		Buy("Citadel");
		NextDay();
		Buy("Giant Ballista");
		// near is two hexes from the fortress, and far stands next to the enemy fortress.
		Unit near = Place(UnitClass.Conscript, 1, Free(f.p, 2)), far = Place(UnitClass.Conscript, 1, g.map.findSpot(g.str.fortress[1].p, 1));
		Do("click " + Id(f), "press TargetButtonUp", "click " + Id(near));
		// One shot takes the conscript from 100, the health far keeps below, down to 33, and sets
		// a three-day reload.
		Assert.Equal(new[] { 33, 3 }, new[] { near.curHealth, f.ballistaCD });
		Assert.Contains("Ballista is reloading.", Screen("key R"));
		NextDay(3);
		// After three days the reload is over and R, the key form of the target button, is
		// accepted. far is out of range, so its health stays at 100 and the cooldown stays at 0.
		Assert.Contains("Target out of range", Screen("click " + Id(f), "key R", "click " + Id(far)));
		Assert.Equal(new[] { 100, 0 }, new[] { far.curHealth, f.ballistaCD });
	}

	[Fact]
	public void TheWatchTowerSeesFurtherAndScriesAnAreaForThreeTurns() {
		Fortress f = Start().str.fortress[0];
		Buy("Citadel");
		NextDay();
		Buy("Great Watch Tower");
		// Sight rises to 60.
		Assert.Equal(60, f.sight);
		Point far = g.str.fortress[1].p;
		Assert.False(g.map.isIlluminated(far, 0));
		// Scrying the enemy fortress's tile lights its surroundings too, as the neighbour in
		// direction D[0] shows.
		Do("click " + Id(f), "key R", "click " + Id(far.index(g.map.tilearray)));
		Assert.True(g.map.isIlluminated(far + MapCtrl.D[0], 0));
		Assert.Contains("Scrying is on cooldown.", Screen("key R"));
		// The area stays lit through two more days and is dark after the third.
		NextDay(2);
		Assert.True(g.map.isIlluminated(far, 0));
		NextDay();
		Assert.False(g.map.isIlluminated(far, 0));
		Assert.Equal(3, f.scryCD);
	}

	[Fact]
	public void ASiegeWallBlocksEnemiesTakesTheirAttacksAndPoursBoilingOil() {
		Fortress f = Start().str.fortress[0];
		// The fortress neighbour in direction D[1] gets the wall.
		string tile = Id((f.p + MapCtrl.D[1]).index(g.map.tilearray));
		Do("key U", "press Siege Walls", "click " + tile);
		// A second wall on the same hex is refused, and so is a wall next to the enemy fortress.
		Assert.Contains("There is already a wall there.", Screen("click " + tile));
		Assert.Contains("Cannot build so far from the fortress.", Screen("click " + Id(g.str.fortress[1])));
		Do("key Escape");
		SiegeWalls w = null;
		foreach (Structure s in g.str.structures) if (s is SiegeWalls) w = (SiegeWalls)s;
		// The wall cost 25 of the 2000 gold and starts with 300 health.
		Assert.Equal(new[] { 1975, 300 }, new[] { g.gold[0], w.curHealth });
		// The wall lies on the edge between a and b. A player 1 champion at a cannot path to b.
		Point a = w.p, b = w.p + w.dir;
		Unit red = Place(UnitClass.Champion, 1, a);
		Point step = a;
		red.makePF(b).Move(ref step);
		Assert.NotEqual(b, step);
		// The same edge is closed when crossed from the enemy side with player 1, and open for
		// player 0.
		Assert.True(g.map.IsImpassable(b, -w.dir, 1));
		Assert.False(g.map.IsImpassable(a, w.dir, 0));
		Unit blue = Place(UnitClass.Conscript, 0, b);
		int gold = g.gold[0];
		// Buying Boiling Oil and then using the wall's ability hurts the champion from 160 to 120
		// and costs 40 gold.
		Do("key U", "press Boiling Oil", "click " + Id(w), "key Escape", "click " + Id(w), "press AbilityButtonUp");
		Assert.Equal(new[] { 120, gold - 40 }, new[] { red.curHealth, g.gold[0] });
		Assert.Equal(FortressUpgrades.siegeWalls, w.state);
		NextDay();
		// Two Space presses reach player 2's turn. The champion's attack on the conscript across
		// the wall hits the wall instead, taking it from 300 to 291 and leaving the conscript at
		// 100.
		Do("key Space", "key Space", "click " + Id(red), "rclick " + Id(blue), "wait 3");
		Assert.Equal(new[] { 291, 100 }, new[] { w.curHealth, blue.curHealth });
	}

	[Fact]
	public void AFarmOnANeighbourRaisesTheFoodCap() {
		Fortress f = Start().str.fortress[0];
		// The farm raises the food cap to 75 and costs 50 gold.
		Screen("press UpgradesButtonUp", "wait 0.1", "press Farm");
		Assert.Equal(new[] { 75, 1950 }, new[] { g.unitcaps[0], g.gold[0] });
		int farms = 0;
		foreach (Point q in Point.HexSurrounding(f.p, 1)) {
			Tile t = q.index(g.map.tilearray);
			// A farm hex needs both the farm child object and player 0's farm buff, and exactly
			// one neighbour has them.
			if (t.transform.Find("farm") != null && Abilities.hasBuff(t.buffs, Spells.farm, 0)) farms++;
		}
		Assert.Equal(1, farms);
	}

	[Fact]
	public void TheUpgradeMenuTakesAFarmThatBecomesEligibleWhileItIsOpen() {
		Fortress f = Start().str.fortress[0];
		// Farm buffs on every neighbour leave no free hex, so the menu lists no Farm.
		foreach (Point d in MapCtrl.D) (f.p + d).index(g.map.tilearray).buffs.Add(new Buff { spell = Spells.farm, player = 0 });
		Assert.DoesNotContain("label \"Farm\"", Screen("key U"));
		foreach (Point d in MapCtrl.D) (f.p + d).index(g.map.tilearray).buffs.removeBuff(Spells.farm);
		// Screen with no commands only waits and redraws, and the still-open menu now offers Farm.
		Assert.Contains("label \"Farm\"", Screen());
	}

	[Fact]
	public void AWorkerCapturesANeutralMineWhichPaysEachTurn() {
		Fortress f = Start().str.fortress[0];
		Mine m = null;
		// The last mine in the structure list is used.
		foreach (Structure s in g.str.structures) if (s is Mine) m = (Mine)s;
		Unit worker = Place(UnitClass.Worker, 0, Free(m.p, 1));
		// Right-clicking the mine with the worker gives the mine to player 0 and removes the
		// worker from the unit list.
		Do("click " + Id(worker), "rclick " + Id(m));
		Assert.Equal(0, m.player);
		Assert.DoesNotContain(worker, g.units.units);
		int gold = g.gold[0];
		NextDay();
		Assert.Equal(gold + 40 + 25, g.gold[0]);
	}

	[Fact]
	public void WorkersBuildASentryTowerThatStrikesAMonumentThatInspiresAndRepair() {
		Fortress f = Start().str.fortress[0];
		// The site keeps one hex of gap to every structure, as building demands.
		Point site = Free(f.p, 2, true);
		Do("click " + Id(Place(UnitClass.Worker, 0, Free(site, 1))), "key W", "click " + Id(site.index(g.map.tilearray)));
		SentryTower tower = (SentryTower)site.index(g.selector.occupied);
		Assert.Equal(2000 - 30 - 75, g.gold[0]);
		Point next = Free(site, 1);
		Unit worker = Place(UnitClass.Worker, 0, Free(next, 1));
		// A site next to the tower is refused because it is too near.
		Assert.Contains("Cannot build so close to another structure.", Screen("click " + Id(worker), "key E", "click " + Id(next.index(g.map.tilearray))));
		Unit enemy = Place(UnitClass.Conscript, 1, Free(site, 2));
		NextDay();
		// After a day the tower has struck the enemy two hexes away, taking it from 100 to 82
		// health.
		Assert.Equal(82, enemy.curHealth);
		Point site2 = Free(site, 3, true);
		Unit own = Place(UnitClass.Conscript, 0, Free(site2, 2));
		Do("click " + Id(Place(UnitClass.Worker, 0, Free(site2, 1))), "key E", "click " + Id(site2.index(g.map.tilearray)));
		Assert.IsType<Monument>(site2.index(g.selector.occupied));
		// The monument raises a nearby own conscript's attack from 15 to 25.
		Assert.Equal(25, own.attackDamage);
		tower.curHealth = 150;
		Do("click " + Id(Place(UnitClass.Worker, 0, Free(site, 1))), "key F", "click " + Id(tower));
		// Repairing with F adds 10 health to the damaged tower.
		Assert.Equal(160, tower.curHealth);
	}

	[Fact]
	public void DemolishingRefundsHalfThePriceButNotTheFortressOrAMine() {
		Fortress f = Start().str.fortress[0];
		Point site = Free(f.p, 2, true);
		Unit own = Place(UnitClass.Conscript, 0, Free(site, 1));
		// The monument is made directly rather than by a worker, then clicked and demolished.
		g.str.CreateStructure(StructureType.Monument, 0, site);
		Structure monument = (Structure)site.index(g.selector.occupied);
		Assert.Equal(25, own.attackDamage);
		Do("click " + Id(monument), "press DemolishButtonUp");
		Assert.Equal(2000 - 40 + 50, g.gold[0]);
		Assert.DoesNotContain(monument, g.str.structures);
		Assert.Null(site.index(g.selector.occupied));
		// Removing the monument takes its bonus back, from 25 to 15.
		Assert.Equal(15, own.attackDamage);
		Mine m = null;
		foreach (Structure s in g.str.structures) if (s is Mine) m = (Mine)s;
		// Once it is captured for player 0, the mine is refused by K just like the fortress.
		m.capture(0);
		foreach (Structure s in new Structure[] { f, m }) {
			Assert.Contains("This structure cannot be demolished.", Screen("click " + Id(s), "key K"));
			Assert.Contains(s, g.str.structures);
		}
	}

	[Fact]
	public void AFortressBroughtToNoHealthEndsTheGame() {
		Fortress red = Start().str.fortress[1];
		// With five health left, one conscript attack is enough to finish the fortress.
		red.curHealth = 5;
		Do("click " + Id(Place(UnitClass.Conscript, 0, Free(red.p, 1))), "rclick " + Id(red), "wait 3");
		Assert.Contains("texture \"VictoryBlue\"", Do("screen"));
		Do("key Space");
		// Space on the victory screen loads the main menu.
		Assert.Equal("MainMenu", Application.loadedLevelName);
		// In a new game against the AI, player 0's fortress taking 1000 damage brings up the
		// defeat screen.
		Start(true).str.fortress[0].takeDamage(1000, false, true, null);
		Assert.Contains("texture \"DefeatRed\"", Do("wait 0.1", "screen"));
	}
}
