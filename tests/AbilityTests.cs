/*
 * Spell tests share one hot-seat game and one free site in static fields, so each test must call
 * Start before anything else. Put buys and places a unit at full mana. Cast and Click then drive
 * the game only through typed commands: Click finds the object's entry in the "objects" listing by
 * its position, and Cast selects the caster, opens the menu, presses the slot's key and clicks the
 * target. Each step is followed by checks of health, mana, action points, cooldowns, buffs and
 * on-screen messages, and EndTurn moves the game on so that turn-based effects show.
 */
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using Xunit;

/// <summary>
/// Each class's spells as the player casts them in a hot-seat game (select the unit, open the spells menu, the
/// spell's key, click the target), and the three minigames.
/// </summary>
public class AbilityTests {
	/// <summary>
	/// Static and reassigned by Start, so the tests in this class rely on running one after
	/// another, as xUnit runs the tests of one class.
	/// </summary>
	static GameCtrl g;
	static Point c;

	/// <summary>A new game, and a site of plain free land three hexes from the first player's fortress.</summary>
	static void Start() {
		g = Play.LocalGame(false, 3);
		// Takes the first site, in HexLoop order, that is 3 hexes from the fortress and whose
		// whole 2-hex surrounding is inside the map edge, free of mountains, of cost 1 and
		// unoccupied; First throws if there is no such site.
		c = Point.HexLoop().First(s => g.str.fortress[0].p.Distance(s) == 3 && Point.HexSurrounding(s, 2).All(p => {
			Tile t = p.index(g.map.tilearray);
			return p.Length() < GameProperties.mapsize - 1 && !t.hasMountain && GameProperties.tileCost(t.terrain) == 1 && !g.selector.isOccupied(p);
		}));
	}
	static Point At(int i, int j) { return c + new Point(i, j); }
	static Tile T(int i, int j) { return At(i, j).index(g.map.tilearray); }
	static Unit Put(UnitClass cls, int player, Point p) {
		// The player's gold is raised by the unit's price before it is created, so the purchase is
		// covered whatever gold the player had.
		g.gold[player] += EntityStats.price(cls);
		Assert.True(g.units.CreateUnit(cls, player, p));
		Unit u = (Unit)p.index(g.selector.occupied);
		// Full mana, so the mana each test expects is counted from the class's maximum.
		u.curMana = u.mana;
		return u;
	}
	static string Click(Component o) {
		string pos = " " + o.transform.position;
		// Several objects can share a name, so the listing line that ends in this object's
		// position is chosen, and the position is cut off to leave the name the "click" command
		// takes.
		return "click " + Play.Do("objects " + o.name).Split('\n').First(l => l.EndsWith(pos)).Replace(pos, "");
	}
	/// <summary>Selects u, opens its spells menu if closed, presses the slot's key (Q W E F), clicks the target; the screen after the wait.</summary>
	static string Cast(Unit u, int slot, Component target = null, double wait = 4) {
		Play.Do(Click(u));
		// A value of 0 means the menu is closed; pressing S again while it is open would not leave
		// it open.
		if (g.unitGUI.abilityFrameGUI.abilityMenuIsOpen == 0) Play.Do("key S");
		// Slot 0 to 3 picks the key Q, W, E or F.
		Play.Do("key " + "QWEF"[slot]);
		if (target != null) Play.Do(Click(target));
		return Play.Do("wait " + wait, "screen");
	}
	/// <summary>
	/// Return dismisses the "Player N's Turn" splash that Space brings up in a hot-seat game.
	/// </summary>
	static void EndTurn() { Play.Do("key Space", "key Return", "wait 1"); }

	[Fact]
	public void RangerTrapsPoisonsPiercesAndHastes() {
		Start();
		Unit r = Put(UnitClass.Ranger, 0, At(0, 0)), ally = Put(UnitClass.Conscript, 0, At(0, 1)), foe = Put(UnitClass.Champion, 1, At(1, 0));
		Tile trap = T(1, -1);
		Assert.Contains("texture \"setTrap\"", Cast(r, 0, trap));
		Assert.True(trap.buffs.hasBuff(Spells.setTrap) && trap.transform.Find("trap") != null);
		// After the trap, the Ranger's slot 0 has a cooldown of 3, so the next cast on another
		// tile is refused.
		Assert.Equal(new[] { 75, 3, 3 }, new[] { r.curMana, r.curAxnPoints, r.spellCD[0] });
		Assert.Contains("That ability is on cooldown.", Cast(r, 0, T(-1, 0)));
		Assert.Contains("Cannot attack your own units.", Cast(r, 1, ally));
		Cast(r, 1, foe);
		Assert.Equal(15, foe.buffs.getBuff(Spells.poisonShot).val);
		Assert.Contains("That ability is on cooldown.", Cast(r, 1, foe));
		Cast(r, 2, foe);
		Assert.Equal(139, foe.curHealth);
		Cast(r, 3, ally);
		// Haste is given to both the caster and the targeted ally.
		Assert.True(r.buffs.getBuff(Spells.haste).val == 3 && ally.buffs.getBuff(Spells.haste).val == 3);
		Assert.Equal(new[] { 5, 0, 1, 4, 5 }, new[] { r.curMana, r.curAxnPoints, r.spellCD[1], r.spellCD[2], r.spellCD[3] });
		EndTurn();
		// At the next turn change the foe has lost 9 more health from the poison and has one
		// action point.
		Assert.Equal(new[] { 130, 1 }, new[] { foe.curHealth, foe.curAxnPoints });
		// The trap's model is hidden once the turn passes to the other player.
		Assert.False(trap.transform.Find("trap").renderer.enabled);
		Play.Do(Click(foe), "key M", Click(trap), "wait 2");
		// Moving the foe onto the hidden trap moves the trap from the tile onto the foe as a buff.
		Assert.True(foe.p == trap.p && foe.buffs.hasBuff(Spells.setTrap) && !trap.buffs.hasBuff(Spells.setTrap));
		foe.curAxnPoints = 3;
		// Even with its action points restored, the trapped foe cannot move.
		Assert.Contains("This unit cannot move.", Play.Do("key M", Click(T(2, -1)), "wait 1", "screen"));
	}

	[Fact]
	public void MarauderIntimidatesFrenziesAndStrikes() {
		Start();
		Unit m = Put(UnitClass.Marauder, 0, At(0, 0)), foe = Put(UnitClass.Champion, 1, At(1, 0));
		// Intimidate needs no target.
		Cast(m, 1);
		Assert.Equal(20, m.buffs.getBuff(Spells.intimidate).val);
		Assert.Contains("That ability is on cooldown.", Cast(m, 1));
		Cast(m, 3, foe);
		Cast(m, 3, foe);
		// Two frenzy strikes stack frenzy to 2.
		Assert.Equal(new[] { 20, 2, 125 }, new[] { m.curMana, (int)m.buffs.getBuff(Spells.frenzy).val, foe.curHealth });
		Assert.Contains("Not enough mana.", Cast(m, 3, foe));
		Cast(m, 2, foe);
		// The strike's damage varies, from none up to 21.
		Assert.InRange(foe.curHealth, 125 - 21, 125);
		Assert.Equal(new[] { 5, 0, 3, 8 }, new[] { m.curMana, m.curAxnPoints, m.spellCD[2], m.spellCD[1] });
		EndTurn();
		// Two turn ends make a full round back to player 0, after which frenzy has worn off.
		EndTurn();
		Assert.False(m.buffs.hasBuff(Spells.frenzy));
		Assert.Equal(3, m.buffs.getBuff(Spells.intimidate).duration);
	}

	[Fact]
	public void ChampionSlamsSweepsAndShields() {
		Start();
		Unit ch = Put(UnitClass.Champion, 0, At(0, 0)), ally = Put(UnitClass.Conscript, 0, At(0, 1));
		Unit foe = Put(UnitClass.Conscript, 1, At(1, 0)), foe2 = Put(UnitClass.Conscript, 1, At(-1, 0));
		// Mana is cut to 40 so that the sweep can be cast only once.
		ch.curMana = 40;
		Cast(ch, 0, foe);
		Assert.Equal(78, foe.curHealth);
		Assert.Contains("That ability is on cooldown.", Cast(ch, 0, foe));
		Cast(ch, 1);
		// The sweep hits both adjacent foes and leaves the adjacent ally at full health.
		Assert.Equal(new[] { 64, 86, 100 }, new[] { foe.curHealth, foe2.curHealth, ally.curHealth });
		Assert.Contains("Not enough mana.", Cast(ch, 1));
		Cast(ch, 2);
		Assert.Equal(new[] { 5, 0, 1, 4 }, new[] { ch.curMana, ch.curAxnPoints, ch.spellCD[0], ch.spellCD[2] });
		EndTurn();
		// On the foe's turn it attacks the shielded Champion.
		Play.Do(Click(foe), "key A", Click(ch), "wait 3");
		// The shield's 9001 armour, cut to a tenth by the slam's own debuff, leaves 1 of the 15.
		Assert.Equal(159, ch.curHealth);
	}

	[Fact]
	public void PaladinHealsSilencesAndSanctifies() {
		Start();
		Unit pa = Put(UnitClass.Paladin, 0, At(0, 0)), ally = Put(UnitClass.Conscript, 0, At(0, 1)), foe = Put(UnitClass.Ranger, 1, At(1, 0));
		ally.curHealth = 50;
		Assert.Contains("Can only heal allies.", Cast(pa, 0, foe));
		Cast(pa, 0, ally);
		// Healing also puts slot 1 on a cooldown of 2, which the next cast shows.
		Assert.Equal(new[] { 90, 86, 80, 2, 2 }, new[] { pa.curHealth, ally.curHealth, pa.curMana, pa.spellCD[0], pa.spellCD[1] });
		Assert.Contains("That ability is on cooldown.", Cast(pa, 1, ally));
		Cast(pa, 3, foe);
		Assert.Equal(1, foe.buffs.getBuff(Spells.vowOfSilence).duration);
		Assert.Contains("That ability is on cooldown.", Cast(pa, 3, foe));
		// Sanctify is given 5 seconds to finish.
		Cast(pa, 2, T(-1, 0), 5);
		Assert.Equal(3, T(-1, 0).buffs.getBuff(Spells.sanctify).duration);
		Assert.Equal(new[] { 60, 0 }, new[] { pa.curMana, pa.curAxnPoints });
		// An action point is given back so that the refusal comes from the cooldown, not from a
		// lack of points.
		pa.curAxnPoints = 1;
		Assert.Contains("That ability is on cooldown.", Cast(pa, 2, T(-1, 1)));
		EndTurn();
		// On player 1's turn the silenced Ranger's trap spell is refused and no trap is set.
		Assert.Contains("This unit is silenced.", Cast(foe, 0, T(2, -1)));
		Assert.False(T(2, -1).buffs.hasBuff(Spells.setTrap));
	}

	[Fact]
	public void WarlockCursesLinksConfusesAndTeleports() {
		Start();
		Unit wl = Put(UnitClass.Warlock, 0, At(0, 0)), foe = Put(UnitClass.Conscript, 1, At(2, 0));
		Cast(wl, 2, foe);
		Buff curse = foe.buffs.getBuff(Spells.curse);
		// The curse has a value of 0.3 for 2 turns.
		Assert.True(curse.val == 0.3f && curse.duration == 2);
		Assert.Contains("That ability is on cooldown.", Cast(wl, 2, foe));
		Cast(wl, 1, foe);
		Assert.True(wl.buffs.getBuff(Spells.soulLink).linkedTo == foe && foe.buffs.getBuff(Spells.soulLink).linkedTo == wl);
		// The Warlock is still selected, so this is its plain attack on the linked foe.
		Play.Do("key A", Click(foe), "wait 3");
		Assert.Equal(new[] { 75, 95, 60 }, new[] { wl.curHealth, foe.curHealth, wl.curMana });
		// Casting the link again with no target breaks it on both units.
		Cast(wl, 1);
		Assert.False(wl.buffs.hasBuff(Spells.soulLink) || foe.buffs.hasBuff(Spells.soulLink));
		EndTurn();
		EndTurn();
		Cast(wl, 3, foe);
		Assert.Equal(10, foe.buffs.getBuff(Spells.confusion).val);
		Point from = wl.p;
		Cast(wl, 0, null, 6);
		// Teleporting moves the unit's occupancy with it and frees the old tile.
		Assert.True(wl.p != from && wl.p.index(g.selector.occupied) == wl && !g.selector.isOccupied(from));
		Assert.Equal(new[] { 32, 1, 5 }, new[] { wl.curMana, wl.curAxnPoints, wl.spellCD[0] });
	}

	[Fact]
	public void BloodmageTradesItsOwnHealth() {
		Start();
		Unit bm = Put(UnitClass.Bloodmage, 0, At(0, 0)), foe = Put(UnitClass.Champion, 1, At(1, 0));
		Assert.Contains("Cannot be cast on yourself.", Cast(bm, 0, bm));
		Cast(bm, 1, foe);
		Assert.Equal(20, foe.buffs.getBuff(Spells.bloodBoil).val);
		Cast(bm, 2, foe);
		// Each cast changes the health of both the foe and the Bloodmage.
		Assert.Equal(new[] { 152, 106 }, new[] { foe.curHealth, bm.curHealth });
		Cast(bm, 0, foe);
		Assert.Equal(new[] { 120, 110 }, new[] { foe.curHealth, bm.curHealth });
		// After three casts the fourth spell is refused for lack of action points.
		Assert.Contains("Not enough ability points.", Cast(bm, 3));
		EndTurn();
		// At the next turn change both the foe and the Bloodmage lose health again.
		Assert.Equal(new[] { 104, 102 }, new[] { foe.curHealth, bm.curHealth });
		EndTurn();
		Assert.Contains("That ability is on cooldown.", Cast(bm, 0, foe));
		Cast(bm, 3);
		Assert.Equal(new[] { 32, 0, 4 }, new[] { bm.curHealth, bm.curAxnPoints, bm.spellCD[3] });
		EndTurn();
		EndTurn();
		// A full round after the last spell the Bloodmage is back at 110.
		Assert.Equal(110, bm.curHealth);
	}

	[Fact]
	public void HighmageSetsAblazeCastsAnIllusionAndAMeteor() {
		Start();
		Unit hm = Put(UnitClass.Highmage, 0, At(0, 0)), foe = Put(UnitClass.Champion, 1, At(1, 0));
		Cast(hm, 1, foe);
		Assert.Equal(35, T(1, 0).buffs.getBuff(Spells.setAblaze).val);
		Assert.True(T(1, 0).transform.Find("setAblazePF/fire").particleEmitter.emit);
		Assert.Contains("That ability is on cooldown.", Cast(hm, 1, T(-1, 0)));
		// The cooldown is cleared so that this refusal comes from the tile already burning.
		hm.spellCD[1] = 0;
		Assert.Contains("Unable to target this location.", Cast(hm, 1, T(1, 0)));
		Cast(hm, 2, foe);
		// Single also checks that exactly one illusion exists.
		Illusion il = g.units.units.OfType<Illusion>().Single();
		Assert.True(il.classID == UnitClass.Champion && il.player == 0 && il.p.Distance(foe.p) == 1);
		Assert.Contains("Illusions are unable to cast spells.", Cast(il, 0, foe));
		// 1.5 seconds in, the meteor is still in the air above the foe, which has taken no damage
		// yet.
		Cast(hm, 3, foe, 1.5);
		Assert.True(GameObject.Find("asteroid(Clone)").transform.position.y > foe.transform.position.y + 5);
		Assert.Equal(160, foe.curHealth);
		Play.Do("wait 1.5");
		Assert.Null(GameObject.Find("asteroid(Clone)"));
		Assert.Equal(new[] { 112, 52, 85, 0, 3 }, new[] { foe.curHealth, hm.curHealth, hm.curMana, hm.curAxnPoints, hm.spellCD[3] });
		// The illusion stands 1 from the foe; the meteor's damage reaches it only while it is
		// still there.
		Assert.Equal(il.p.Distance(foe.p) == 1 ? 87 : 160, il.curHealth);
		EndTurn();
		// The fire burns at the turn change, and again as the foe starts its turn on it.
		Assert.Equal(56, foe.curHealth);
		// Sixteen more turn ends let the illusion expire, and the wait leaves time for it to be
		// removed.
		for (int turn = 0; turn < 16; turn++) EndTurn();
		Play.Do("wait 3");
		Assert.Empty(g.units.units.OfType<Illusion>());
	}

	[Fact]
	public void WorkerRepairsBuildsAndCapturesOnlyMines() {
		Start();
		Fortress f = g.str.fortress[0];
		// A hex beside the fortress and 2 from the site, so the worker can reach the fortress.
		Point nextTo = Point.HexSurrounding(f.p, 1).First(p => c.Distance(p) == 2);
		Unit w = Put(UnitClass.Worker, 0, nextTo);
		f.curHealth = 400;
		Cast(w, 3, f);
		Assert.Equal(new[] { 420, 0 }, new[] { f.curHealth, w.curAxnPoints });
		// The second worker goes to (-1,0) unless that is where the first one stands.
		Unit w2 = Put(UnitClass.Worker, 0, At(-1, 0) == nextTo ? At(0, -1) : At(-1, 0));
		Assert.Contains("Only mines can be captured.", Cast(w2, 0, f));
		int gold = g.gold[0];
		Cast(w2, 1, T(0, 0));
		Assert.IsType<SentryTower>(At(0, 0).index(g.selector.occupied));
		// Building the tower uses up the worker: the comparison with null holds as it does for a
		// destroyed Unity object, and the tower costs 75 gold.
		Assert.True(w2 == null && g.gold[0] == gold - 75);
	}

	[Fact]
	public void JoustStopsTheLanceForDamageByItsPosition() {
		Start();
		Unit ch = Put(UnitClass.Champion, 0, At(0, 0)), foe = Put(UnitClass.Conscript, 1, At(1, 0));
		// 0.2 seconds in, the joust minigame shows its Stop button, and the costs are already
		// taken.
		Assert.Contains("button \"Stop\"", Cast(ch, 3, foe, 0.2));
		Assert.Equal(new[] { 55, 0, 2 }, new[] { ch.curMana, ch.curAxnPoints, ch.spellCD[3] });
		// The lance swings as 300 sin(8 t); stopped near the middle it deals near the most, 2 x 16.
		while (Mathf.Abs(Mathf.Sin(8 * Time.time)) > 0.1f) Play.Do("wait 0.03");
		Play.Do("press Stop");
		Assert.InRange(foe.curHealth, 100 - 29, 100 - 27);
		// The minigame closes once the lance is stopped.
		Assert.DoesNotContain("button \"Stop\"", Play.Do("wait 1.5", "screen"));
	}

	[Fact]
	public void MaraudStealsGoldForTheArrowsHit() {
		Start();
		Unit m = Put(UnitClass.Marauder, 0, At(0, 0)), foe = Put(UnitClass.Conscript, 1, At(1, 0));
		int[] gold = { g.gold[0], g.gold[1] };
		string shown = Cast(m, 0, foe, 0.5);
		Assert.Contains("Use the arrow keys to match as many as you can within the time limit.", shown);
		Assert.Contains("Beginning in 3", shown);
		// The camera is frozen while the minigame runs.
		Assert.True(g.cam.freezeCamera);
		shown = Play.Do("key Return", "wait 0.1", "screen");
		// Beyond the first, an arrow's place shows its direction: up to the right, right above, down to the left, left below.
		string[] keys = Regex.Matches(shown, "texture \"arrow\" \\(([-\\d.]+), ([-\\d.]+)").Skip(1).Select(a => {
			float x = float.Parse(a.Groups[1].Value) - 600, y = float.Parse(a.Groups[2].Value) - 320;
			return x > 0 ? "UpArrow" : x < 0 ? "DownArrow" : y < 0 ? "RightArrow" : "LeftArrow";
		}).ToArray();
		foreach (string k in new[] { "UpArrow", "RightArrow", "DownArrow", "LeftArrow" })
			if (!Play.Do("key " + k, "screen").Contains("Gold stolen: 0")) break;
		// Nine more correct keys make 10 hits: 10 × 2.5 = 25.
		foreach (string k in keys.Take(9)) Play.Do("key " + k);
		// Each hit steals (level + action points) / 2 = 2.5 gold, and a miss loses as much.
		Assert.Contains("Gold stolen: 25", Play.Do("screen"));
		// A wrong key loses 2.5, which shows as 22.
		Assert.Contains("Gold stolen: 22", Play.Do("key " + (keys[9] == "UpArrow" ? "DownArrow" : "UpArrow"), "screen"));
		foreach (string k in keys.Skip(9)) Play.Do("key " + k);
		Play.Do("wait 5");
		Assert.Equal(new[] { gold[0] + 72, gold[1] - 72 }, g.gold);
		Play.Do("wait 3");
		// When the minigame has ended, its state goes back to "none" and the camera is free again.
		Assert.True(g.minigames.state == "none" && !g.cam.freezeCamera);
	}

	[Fact]
	public void TerramorphRaisesAndLowersTheTileUntilDoneOrSpent() {
		Start();
		Unit hm = Put(UnitClass.Highmage, 0, At(0, 0));
		Tile t = T(-1, 0);
		float height = t.height;
		Assert.Contains("button \"Done\"", Cast(hm, 0, t, 0.2));
		// Thirty presses raise the tile by 0.09, 0.003 each, and the same amount is stored as the
		// terramorph buff's value.
		for (int i = 0; i < 30; i++) Play.Do("press Up");
		Play.Do("press Done");
		Assert.Equal(height + 0.09f, t.height, 3);
		Assert.Equal(0.09f, t.buffs.getBuff(Spells.terramorph).val, 3);
		Assert.Equal(new[] { 141, 2, 0 }, new[] { hm.curMana, hm.curAxnPoints, hm.spellCD[0] });
		Cast(hm, 0, t, 0.2);
		// Pressing Down until the minigame ends, at most 400 times, spends the action points
		// first.
		for (int i = 0; i < 400 && g.minigames.state == "terramorph"; i++) Play.Do("press Down");
		Assert.Contains("Ran out of action points.", Play.Do("wait 0.1", "screen"));
		hm.curAxnPoints = 3;
		hm.curMana = 10;
		Cast(hm, 0, t, 0.2);
		for (int i = 0; i < 400 && g.minigames.state == "terramorph"; i++) Play.Do("press Up");
		// With 10 mana, the minigame stops once the mana runs out, leaving 1.
		Assert.Contains("Ran out of mana.", Play.Do("wait 1", "screen"));
		Assert.Equal(1, hm.curMana);
	}
}
