/*
 * Plays local games through Play.Do and checks unit training, selection, movement, combat,
 * stances, levelling and the HUD. Game resets the shared GameProperties before every game. The
 * helpers find typed ids through the objects command, place units, and pick free, passable
 * neighbour hexes at a given cost. Tests compare unit fields and the text of screen dumps, where a
 * label or texture line shows what is drawn.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

public class UnitTests {
	/// <summary>A local game on the default map settings, whatever an earlier test left in them.</summary>
	internal static GameCtrl Game(bool ai) {
		// Static settings persist between tests, so each one is set back before the game is built.
		GameProperties.mapsize = 15;
		GameProperties.terrainFactor = 4;
		GameProperties.distributionType = 0;
		GameProperties.fog = true;
		return Play.LocalGame(ai);
	}

	/// <summary>The NAME#N the player types for this object, once the camera looks at it (no HUD over it).</summary>
	static string Id(Component c) {
		GameCtrl.me.cam.goal = c.transform.position;
		GameCtrl.me.cam.snapToGoal();
		string pos = " " + c.transform.position;
		// Objects that share a name are told apart by position: the listing line ending in this
		// position is kept, and removing the position leaves the id. First throws when no line
		// matches.
		return Play.Do("objects " + c.gameObject.name).Split('\n').First(l => l.EndsWith(pos)).Replace(pos, "");
	}

	internal static Unit Make(GameCtrl g, UnitClass cls, int player, Point p) {
		Assert.True(g.units.CreateUnit(cls, player, p));
		// Relies on CreateUnit adding the new unit at the end of the list.
		return g.units.units.Last();
	}

	/// <summary>Free land neighbours of p a unit steps to at that cost, the farthest from the fortress first.</summary>
	static IEnumerable<Point> Steps(GameCtrl g, Point p, int cost = 1) {
		// Neighbours are sorted by falling distance from player 0's fortress, and since OrderBy is
		// stable, ties keep the order of D. Hexes in the outer ring, across an impassable edge,
		// occupied, or at another cost are dropped.
		return MapCtrl.D.Select(d => p + d).OrderBy(q => -q.Distance(g.str.fortress[0].p)).Where(q => q.Length() < GameProperties.mapsize - 1
			&& !g.map.IsImpassable(p, q - p) && !g.selector.isOccupied(q) && g.map.TileCost(q, null) == cost);
	}

	internal static Tile T(GameCtrl g, Point p) { return p.index<Tile>(g.map.tilearray); }

	[Fact]
	public void TrainingTakesGoldAndPutsTheUnitBesideTheFortress() {
		GameCtrl g = Game(false);
		int gold = g.gold[0];
		string menu = Play.Do("press UnitsButtonUp", "wait 0.1", "screen");
		// Every unit class appears in the units menu.
		foreach (UnitClass c in Enum.GetValues(typeof(UnitClass)))
			Assert.Contains("label \"" + c + "\"", menu);
		Assert.Contains("label \"110\"", menu);
		// The button and the hotkey Alpha1 each train one unit, and together the two cost 110
		// gold.
		Play.Do("press Ranger", "key Alpha1", "wait 0.1");
		Assert.Equal(new[] { UnitClass.Ranger, UnitClass.Conscript }, g.units.units.Select(u => u.classID));
		Assert.Equal(gold - 70 - 40, g.gold[0]);
		// Both new units stand next to the fortress.
		Assert.All(g.units.units, u => Assert.Equal(1, u.p.Distance(g.str.fortress[0].p)));
		Assert.Contains("label \"13/50\"", Play.Do("screen"));
	}

	[Fact]
	public void TrainingIsRefusedWithoutGoldFoodOrAFreeHex() {
		GameCtrl g = Game(false);
		g.gold[0] = 100;
		// Alpha9 needs more than 100 gold.
		Assert.Contains("Not enough gold.", Play.Do("key Alpha9", "wait 0.1", "screen"));
		g.gold[0] = 1000;
		g.unitcaps[0] = 5;
		// With a cap of 5, the first Alpha2 unit is trained for 30 gold and the second is refused
		// for lack of wheat.
		Assert.Contains("Not enough wheat.", Play.Do("wait 2", "key Alpha2", "key Alpha2", "wait 0.1", "screen"));
		Assert.Equal(1000 - 30, g.gold[0]);
		g.unitcaps[0] = 50;
		while (g.map.hasSpot(g.str.fortress[0].p, 0)) Play.Do("key Alpha2");
		int count = g.units.units.Count;
		string shown = Play.Do("wait 2", "key T", "key Alpha2", "wait 0.1", "screen");
		Assert.Contains("There is no space to place a unit.", shown);
		// The units menu opened by T stays on screen with the refusal, and no unit is added.
		Assert.Contains("texture \"UnitsButtonUp\"", shown);
		Assert.Equal(count, g.units.units.Count);
	}

	[Fact]
	public void SelectingOpensTheFrameAndAnEnemyTakesNoOrders() {
		GameCtrl g = Game(false);
		Play.Do("key Alpha3", "key Alpha1", "wait 0.1");
		Unit ranger = g.units.units[0], conscript = g.units.units[1];
		ranger.curHealth = 61;
		string frame = Play.Do("click " + Id(ranger), "wait 0.1", "screen");
		// The frame shows the name, health 61 of 80, the other stat pairs and the move button.
		foreach (string value in new[] { "\"Ranger\"", "\"61 / 80\"", "\"25 / 100\"", "\"4 / 4\"", "\"0 / 100\"", "button \"MoveButtonUp\"" })
			Assert.Contains(value, frame);
		Play.Do("key Tab");
		Assert.Same(conscript, g.selector.selected);
		// Tab moves the selection to the next unit, and Z moves it back.
		Play.Do("key Z");
		Assert.Same(ranger, g.selector.selected);
		Unit enemy = Make(g, UnitClass.Champion, 1, Steps(g, conscript.p).First());
		// An enemy unit can be selected and its frame shown, but M is refused with a message and
		// sets no selection mode.
		frame = Play.Do("click " + Id(enemy), "key M", "wait 0.1", "screen");
		Assert.Same(enemy, g.selector.selected);
		Assert.Contains("\"160 / 160\"", frame);
		Assert.Contains("texture \"MoveButtonUp\"", frame);
		Assert.Contains("This is not your unit.", frame);
		Assert.Equal(SelectionMode.NONE, g.selector.mode);
		// The hand-over screen deselects; when both players last picked the champion, the first gets its frame back.
		Play.Do("key Space", "key Return", "wait 1", "click " + Id(enemy), "key Space", "key Return", "wait 1");
		Assert.Equal(0, g.activePlayer);
		Assert.Contains("\"160 / 160\"", Play.Do("screen"));
	}

	[Fact]
	public void TheFrameOpenWithNoUnitSelectedDrawsItsButtonsGreyed() {
		GameCtrl g = Game(false);
		// Opened straight from code while nothing is selected, the frame still draws its move and
		// ability textures.
		g.unitGUI.OpenUnitFrame();
		string frame = Play.Do("wait 0.1", "screen");
		Assert.Contains("texture \"MoveButtonUp\"", frame);
		Assert.Contains("texture \"AbilityButtonUp\"", frame);
	}

	[Fact]
	public void MoveWalksThePathStepByStepAndLiftsTheFog() {
		GameCtrl g = Game(false);
		Play.Do("key Alpha1", "wait 0.1");
		Unit u = g.units.units[0];
		// b is two steps from start, through a neighbour reachable at cost 1.
		Point start = u.p, b = Steps(g, start).SelectMany(q => Steps(g, q)).First(q => q.Distance(start) == 2);
		// A hex within b's sight radius, sight divided by 10, that is dark at the start.
		Point far = Point.HexSurrounding(b, u.sight / 10).First(q => !g.map.isIlluminated(q, 0));
		Play.Do("click " + Id(u), "press MoveButtonUp", "hover " + Id(T(g, b)));
		// Hovering the target draws the planned path.
		Assert.True(GameObject.Find("SelectionPath").GetComponent<LineRenderer>().enabled);
		Play.Do("click " + Id(T(g, b)));
		Point a = u.p;
		// Right after the click the unit is on an intermediate hex: the product is 1 only when a
		// is next to both start and b. Each step spends one point, leaving 2 here and 1 on
		// arrival.
		Assert.Equal(1, a.Distance(start) * a.Distance(b));
		Assert.Equal(2, u.curAxnPoints);
		Play.Do("wait 2");
		Assert.Equal(b, u.p);
		Assert.Equal(1, u.curAxnPoints);
		// Arriving at b lights the hex that was dark.
		Assert.True(g.map.isIlluminated(far, 0));
		// A right-click on a moves the unit back one hex for its last point.
		Play.Do("rclick " + Id(T(g, a)), "wait 2");
		Assert.Equal(a, u.p);
		Assert.Equal(0, u.curAxnPoints);
	}

	[Fact]
	public void SwampCostsTwoWaterMountainsAndCliffsBlock() {
		GameCtrl g = Game(false);
		// Searches for a free cost-1 hex well inside the map that has a free cost-2 neighbour.
		Point land = Point.HexLoop().First(p => p.Length() < GameProperties.mapsize - 3 && !g.selector.isOccupied(p)
			&& g.map.TileCost(p, null) == 1 && Steps(g, p, 2).Any());
		Unit u = Make(g, UnitClass.Conscript, 0, land);
		Point swamp = Steps(g, land, 2).First();
		// Move returns null on success, and entering the swamp leaves 1 point.
		Assert.Null(u.Move(swamp));
		Assert.Equal(1, u.curAxnPoints);
		Play.Do("wait 2");
		// The swamp's free neighbours are reshaped: the first gets a mountain, the second the last
		// terrain texture, the third a height 100 above the swamp, and the rest terrain 2 at the
		// swamp's height.
		Point[] around = MapCtrl.D.Select(d => swamp + d).Where(q => !g.selector.isOccupied(q)).ToArray();
		for (int i = 0; i < around.Length; i++) {
			Tile t = T(g, around[i]);
			t.hasMountain = i == 0;
			t.terrain = i == 1 ? GameProperties.textures.Length - 1 : 2;
			t.height = T(g, swamp).height + (i == 2 ? 100 : 0);
		}
		for (int i = 0; i < around.Length; i++) {
			u.curAxnPoints = 3;
			// The three reshaped hexes are refused, and the unit keeps its 3 points on the swamp.
			// Each other hex costs one point, and the unit returns to the swamp before the next
			// try.
			Assert.Equal(i < 3 ? "Unable to move to this position." : null, u.Move(around[i]));
			Play.Do("wait 1");
			Assert.Equal(i < 3 ? swamp : around[i], u.p);
			Assert.Equal(i < 3 ? 3 : 2, u.curAxnPoints);
			u.Move(swamp);
			Play.Do("wait 1");
		}
		g.selector.Select(u);
		u.curAxnPoints = 3;
		// Clicking the second hex through the UI gives the same refusal text.
		Assert.Contains("Unable to move to this position.", Play.Do("key M", "click " + Id(T(g, around[1])), "wait 0.1", "screen"));
	}

	[Fact]
	public void AttackHitsThroughArmourAndAKillGivesExperience() {
		GameCtrl g = Game(false);
		Play.Do("key Alpha1", "wait 0.1");
		Unit u = g.units.units[0];
		Unit foe = Make(g, UnitClass.Champion, 1, Steps(g, u.p).First());
		Play.Do("click " + Id(u), "press AttackButtonUp", "click " + Id(foe), "wait 4");
		// Damage of 15 is scaled by 0.75 and cut to an int: 160 - 11 = 149. The attack spends one
		// point.
		Assert.Equal(160 - (int)(15 * 0.75f), foe.curHealth);
		Assert.Equal(2, u.curAxnPoints);
		foe.curHealth = 5;
		// A right-click on an enemy attacks. At 5 health the champion dies, its hex is freed, and
		// the attacker reaches 75 xp.
		Play.Do("rclick " + Id(foe), "wait 5");
		Assert.DoesNotContain(foe, g.units.units);
		Assert.False(g.selector.isOccupied(foe.p));
		Assert.Equal(65 + 10, u.curXp);
		Assert.Equal(1, u.curAxnPoints);
		// Attack (A) on an enemy wall on the unit's own edge.
		Fortress f = g.str.fortress[1];
		// q is a free cost-1 hex two hexes from the enemy fortress, and d is the direction from q
		// to a hex next to the fortress. The wall is built on that edge.
		Point q = Point.HexSurrounding(f.p, 2).First(p => p.Distance(f.p) == 2 && !g.selector.isOccupied(p) && g.map.TileCost(p, null) == 1);
		Point d = MapCtrl.D.First(x => (q + x).Distance(f.p) == 1);
		Assert.True(f.BuildWall(q, d, FortressUpgrades.siegeWalls));
		SiegeWalls w = g.selector.getWall(q, d);
		Unit v = Make(g, UnitClass.Conscript, 0, q);
		v.setVisible();
		Play.Do("click " + Id(v), "key A", "click " + Id(w), "wait 4");
		// Key A followed by a click on the wall damages the wall.
		Assert.True(w.curHealth < w.health);
	}

	[Fact]
	public void AttackNeedsRangeTurnAndPointsAndIsAnsweredAtHalf() {
		GameCtrl g = Game(false);
		Play.Do("key Alpha1", "wait 0.1");
		Unit u = g.units.units[0];
		Unit near = Make(g, UnitClass.Conscript, 1, Steps(g, u.p).First());
		Unit far = Make(g, UnitClass.Conscript, 1, Steps(g, near.p).First(q => q.Distance(u.p) == 2));
		// far is two hexes away, which is out of conscript range.
		Assert.Contains("Out of range.", Play.Do("click " + Id(u), "key A", "click " + Id(far), "wait 0.1", "screen"));
		// near's attack returns false. The total health of 200 shows that neither attack landed,
		// and u's points are unchanged.
		Assert.False(near.attack(u, false));
		Play.Do("wait 3");
		Assert.Equal(200, far.curHealth + u.curHealth);
		Assert.Equal(3, u.curAxnPoints);
		int answers = 0;
		near.curHealth = 1000;
		for (int i = 0; i < 12; i++) {
			int before = u.curHealth;
			u.curAxnPoints = 3;
			Assert.True(u.attack(near, false));
			Play.Do("wait 4");
			// Each attack is answered with either 0 or (int)(0.5 * 15 * 0.9) = 6 damage. A count
			// of answers within 1 to 11 shows the answer is neither always nor never given.
			Assert.Contains(before - u.curHealth, new[] { 0, (int)(0.5f * 15 * 0.9f) });
			if (u.curHealth < before) answers++;
		}
		Assert.InRange(answers, 1, 11);
		// Every attack takes 13 from near: 1000 - 156 = 844.
		Assert.Equal(1000 - 12 * 13, near.curHealth);
		u.curAxnPoints = 0;
		// With no points left, A is refused.
		Assert.Contains("Not enough action points.", Play.Do("wait 2", "key A", "wait 0.1", "screen"));
	}

	[Fact]
	public void DefendAndRecoverToggleWithTheirEffects() {
		GameCtrl g = Game(false);
		Play.Do("key Alpha5", "key Alpha1", "wait 0.1");
		Unit champ = g.units.units[0], conscript = g.units.units[1];
		Assert.Contains("texture \"defend\"", Play.Do("click " + Id(champ), "key D", "wait 0.1", "screen"));
		Assert.Contains(champ, g.worldGUI.defenders);
		// Defending shows the defend texture and lists the champion among the defenders. Armour
		// plus points comes to 300.
		Assert.Equal(300, champ.armor + champ.curAxnPoints);
		conscript.curHealth = 50;
		Play.Do("key Tab", "press HealButtonUp");
		// Healing spends every point, and the conscript goes from 50 to 60 health by the next day.
		Assert.Equal(0, conscript.curAxnPoints);
		Play.Do("key Space", "key Space", "key Space", "key Space", "wait 0.1");
		Assert.Equal(60, conscript.curHealth);
		g.selector.Select(champ);
		Play.Do("key D");
		Assert.DoesNotContain(champ, g.worldGUI.defenders);
		// Pressing D again ends defend: armour drops back to 250 and the champion has 2 points.
		Assert.Equal(250, champ.armor);
		Assert.Equal(2, champ.curAxnPoints);
		g.selector.Select(conscript);
		Play.Do("key D");
		Assert.False(Abilities.hasBuff(conscript.buffs, Spells.recover));
		Assert.True(Abilities.hasBuff(conscript.buffs, Spells.defend));
		// Defend on the healing conscript replaces recover and raises attack by 10.
		Assert.Equal(15 + 10, conscript.attackDamage);
	}

	[Fact]
	public void LevelsComeAtTheirThresholdsAndSpecPointsAreSpent() {
		GameCtrl g = Game(false);
		Play.Do("key Alpha3", "wait 0.1");
		Unit u = g.units.units[0];
		u.gainXP(99);
		// 99 xp stays at level 1. Each further grant here crosses one threshold, and each level
		// brings one spec point.
		Assert.Equal(1, u.level);
		foreach (int xp in new[] { 1, 150, 250, 400 }) {
			u.gainXP(xp);
			Assert.Equal(u.level - 1, u.bp);
		}
		u.gainXP(10000);
		// A huge grant stops at level 5 with xp 0.
		Assert.Equal(5, u.level);
		Assert.Equal(0, u.curXp);
		// Each level L from 2 to 5 adds 2 * L attack: 14 + 28 = 42.
		Assert.Equal(14 + 2 * (2 + 3 + 4 + 5), u.attackDamage);
		string[] panel = Play.Do("click " + Id(u), "wait 0.5", "press Spec Points: 4", "wait 1", "screen").Split('\n');
		// The slots are the unlabelled 35 by 35 buttons, and the panel has 10 of them.
		string[] slots = panel.Where(l => l.StartsWith("button \"\" (") && l.EndsWith(", 35, 35)")).ToArray();
		Assert.Equal(10, slots.Length);
		foreach (Spells s in EntityStats.spells(UnitClass.Ranger))
			Assert.Contains("texture \"" + s + "\"", string.Join("\n", panel));
		// Splitting on '(', ',' and '.' gives x in at[1] and y in at[2]. The mouse goes to y + 5
		// to hover the slot.
		string[] at = slots[0].Split('(', ',', '.');
		Assert.Contains("label \"Health\"", Play.Do("mouse " + at[1] + " " + (int.Parse(at[2]) + 5), "wait 1", "screen"));
		int health = u.health, damage = u.attackDamage;
		u.spendBP(0);
		u.spendBP(3);
		u.spendBP(7);
		// Slot 0 adds 20 health, slot 3 adds 3 attack and slot 7 raises spellLevels[1] to 2,
		// leaving one of the 4 points.
		Assert.Equal(health + 20, u.health);
		Assert.Equal(damage + 3, u.attackDamage);
		Assert.Equal(2, u.spellLevels[1]);
		Assert.Contains("button \"Spec Points: 1\"", Play.Do("screen"));
		u.spendBP(5);
		// After slot 5, every map hex within the sight radius is lit.
		Assert.All(Point.HexSurrounding(u.p, u.sight / 10).Where(p => p.Length() < GameProperties.mapsize), p => Assert.True(g.map.isIlluminated(p, 0)));
	}

	[Fact]
	public void FramesHealthBarsAndHoverTextsShowRealValues() {
		GameCtrl g = Game(false);
		Play.Do("key Alpha3", "wait 0.1");
		g.str.fortress[0].curHealth = 420;
		string frame = Play.Do("click " + Id(g.str.fortress[0]), "wait 0.5", "screen");
		Assert.Contains("texture \"StructureFrame\"", frame);
		// The fortress frame shows the set health, 420 of 500.
		Assert.Contains("label \"420 / 500\"", frame);
		// Counts the whitepixel lines ending in ", 6)", which are taken as the drawn bars.
		Func<string, int> bars = shown => shown.Split('\n').Count(l => l.StartsWith("texture \"whitepixel\"") && l.EndsWith(", 6)"));
		Assert.Equal(1, bars(Play.Do("key Tab", "wait 1", "screen")));
		// Left Control with H hides the bars, and Right Control with H shows them again.
		Assert.Equal(0, bars(Play.Do("hold LeftControl", "key H", "release LeftControl", "screen")));
		Assert.Equal(1, bars(Play.Do("hold RightControl", "key H", "release RightControl", "screen")));
		// Hovering the move button's position shows its name and hotkey.
		Assert.Contains("label \"Move (M)\"", Play.Do("mouse 35 566", "wait 1", "screen"));
		string stats = Play.Do("press ", "wait 0.1", "screen");
		Assert.Contains("label \"14\" (288,", stats);
		Assert.Contains("label \"40\" (423,", stats);
		Assert.Contains("label \"Train Units (T)\"", Play.Do("mouse 25 245", "wait 1", "screen"));
	}
}
