/*
 * Tests of the computer player in a game against the AI: each plays the human turn out by ending
 * it and stepping game time until control comes back, then checks what the AI did. The checks
 * cover the AI's gold spent on units, its units closing on the human fortress, an attack on a unit
 * placed beside them, units that are boxed in, silenced or blocked by a dying unit, and the
 * timeout that ends a turn in which nothing can move.
 */
using System.Linq;
using UnityEngine;
using Xunit;
using static UnitTests;

public class AITests {
	/// <summary>Ends the player's turn and plays on until it is the player's again; returns what was printed.</summary>
	static string EndTurn(GameCtrl g) {
		string shown = Play.Do("key Space");
		// Steps of 0.1 s, at most 600 of them (60 s of game time), until the AI has handed the
		// turn back; the next assertion fails the test if it never does.
		for (int i = 0; i < 600 && g.currentPlayer != 0; i++) shown += Play.Do("wait 0.1");
		Assert.Equal(0, g.currentPlayer);
		return shown;
	}

	[Fact]
	public void TheAiBuysWalksAttacksAndHandsTheTurnBack() {
		GameCtrl g = Game(true);
		Point home = g.str.fortress[0].p;
		int gold = g.gold[1];
		EndTurn(g);
		Unit[] ai = g.units.units.Where(u => u.player == 1).ToArray();
		Assert.NotEmpty(ai);
		// The AI starts with no units, so this expects its gold to be the old amount plus 40, less
		// the price of every unit it now owns.
		Assert.Equal(gold + 40 - ai.Sum(u => EntityStats.price(u.classID)), g.gold[1]);
		int before = ai.Sum(u => u.p.Distance(home));
		EndTurn(g);
		Assert.True(ai.Sum(u => u.p.Distance(home)) < before);

		// A human Champion is placed on a free spot near the first AI unit; its lost health after
		// the AI's turn shows that the AI attacked it.
		Unit mine = Make(g, UnitClass.Champion, 0, g.map.findSpot(ai[0].p, 0));
		EndTurn(g);
		Assert.True(mine.curHealth < mine.health);
	}

	[Fact]
	public void BlockedOrSilencedUnitsStopAndTheOthersWalkPastTheDying() {
		GameCtrl g = Game(true);
		Point home = g.str.fortress[0].p, across = g.str.fortress[1].p;
		Unit boxed = Make(g, UnitClass.Conscript, 1, g.map.findSpot(across, 1));
		// Every free neighbour of the boxed unit becomes a mountain, so it cannot step anywhere.
		foreach (Point d in MapCtrl.D) T(g, boxed.p + d).hasMountain = !g.selector.isOccupied(boxed.p + d);
		Unit mine = Make(g, UnitClass.Conscript, 0, g.map.findSpot(home, 0));
		Unit silenced = Make(g, UnitClass.Conscript, 1, g.map.findSpot(mine.p, 1));
		silenced.buffs.Add(new Buff { spell = Spells.vowOfSilence, duration = 3 });
		Unit walker = Make(g, UnitClass.Ranger, 1, across + across - boxed.p);
		// A human Worker at 0 health stands near the walker, and the walker is expected to go past
		// it.
		Make(g, UnitClass.Worker, 0, g.map.findSpot(walker.p, 0)).curHealth = 0;
		// Setting the cap equal to the current population keeps the AI from buying units that
		// would change the outcome.
		g.unitcaps[1] = g.unitpops[1];
		int distance = walker.p.Distance(mine.p);
		EndTurn(g);
		Assert.True(Abilities.hasBuff(boxed.buffs, Spells.recover));
		// The silenced AI unit stands beside this one, and its full 100 health shows that it did
		// not attack.
		Assert.Equal(100, mine.curHealth);
		Assert.True(walker.p.Distance(mine.p) < distance);
	}

	[Fact]
	public void TheFailsafeEndsATurnInWhichNothingCanMove() {
		GameCtrl g = Game(true);
		Unit stuck = Make(g, UnitClass.Conscript, 1, g.map.findSpot(g.str.fortress[1].p, 1));
		foreach (Point d in MapCtrl.D) {
			Tile t = T(g, stuck.p + d);
			t.hasMountain = false;
			// Every neighbour is set to terrain 7 at the unit's own height with no mountain; with
			// its one action point the test expects the unit to stay where it is.
			t.terrain = 7;
			t.height = T(g, stuck.p).height;
		}
		stuck.curAxnPoints = 1;
		g.unitcaps[1] = g.unitpops[1];
		Point at = stuck.p;
		float start = Time.time;
		Assert.Contains("Failsafe timeout; ending AI turn", EndTurn(g));
		// The failsafe is expected to end the AI turn after 1 to 2 seconds of game time.
		Assert.InRange(Time.time - start, 1, 2);
		Assert.Equal(at, stuck.p);
	}
}
