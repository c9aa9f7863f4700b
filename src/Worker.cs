/*
 * Implements a builder unit: defending raises its attack damage by 10 and leaving defence lowers
 * it by 10, each only when base.setDefend accepts the change. Its cast handles mine capture,
 * sentry tower or monument building, and structure repair, each requiring a target at most one
 * tile away and at least one action point. Each case validates, calls base.cast, applies the
 * effect and sends an RPC under the same networked active-player condition. Capturing and building
 * consume the worker through RemoveSelf, while repair spends all remaining action points and plays
 * a short digging animation.
 */
using UnityEngine;
using System.Collections;

public class Worker : Unit {
	
	public Worker() : base()
	{

	}
	
	// performed by Unit script upon instantiation
	public override void Init(Point pos, int play, UnitClass cID)
	{
		base.Init(pos, play, cID);
		// Looped digging clip, played for two seconds by castRepair.
		animation["NPCDiggingA"].wrapMode 				= WrapMode.Loop;
	}
	
	public override bool setDefend(bool val)
	{
		// A false from base.setDefend leaves attackDamage unchanged, so the 10-point change stays
		// paired with the actual state change.
		if ( base.setDefend(val) == false) return false;
		
		// switch state
		if (val) {
			attackDamage += 10;
		}
		else {
			attackDamage -= 10;
		}
		return true;
	}
	
	public override bool cast(MonoBehaviour target, Spells spell)
	{
		if (curAxnPoints < 1) {
			GameCtrl.me.msg.addMessage("Not enough ability points.");
			return false;
		}
		
		switch (spell) {
		case (Spells.captureMine):
			if (!(target is Mine)) {
				GameCtrl.me.msg.addMessage("Only mines can be captured.");
				return false;
			}
			
			Mine m = (Mine)target;
			
			if (p.Distance(m.p) > 1) {
				GameCtrl.me.msg.addMessage("Out of range.");
				return false;
			}
			
			base.cast(target, spell);
			
			m.capture(player);
						
			if (GameCtrl.me.activePlayer == GameCtrl.me.currentPlayer && GameProperties.networked) {
				NetworkCtrl.me.networkView.RPC("castSpell", RPCMode.OthersBuffered, entityID, (int)Abilities.requestType(spell), m.p.i, m.p.j, (int)spell);
			}
			
			// Capturing consumes the worker.
			RemoveSelf();
			break;
			
		case (Spells.sentryTower):
		case (Spells.monument):				
			Tile t = (Tile)target;
			Entity occupied;
			
			// check against base casting requirements
			if (p.Distance(t.p) > 1) {
				GameCtrl.me.msg.addMessage("Out of range.");
				return false;
			}
			StructureType stype = (spell == Spells.sentryTower) ? StructureType.SentryTower : StructureType.Monument;
			// check for nearby towers
			foreach (Point neighbor in Point.HexSurrounding(t.p, 2 * (EntityStats.sight(stype) / 10))) {
				occupied = neighbor.index(GameCtrl.me.selector.occupied);
				if (occupied != null && occupied is Structure) {
					Structure structure = (Structure)occupied;
					if (structure.structureID == stype && structure.player == player) {
						GameCtrl.me.msg.addMessage(
							"Cannot build so close to a tower of the same type.");
						return false;
					}
				}
			}
			
			// check for nearby structures
			foreach (Point neighbor in Point.HexSurrounding(t.p, 1)) {
				occupied = neighbor.index(GameCtrl.me.selector.occupied);
				if (occupied != null && occupied is Structure) {
					GameCtrl.me.msg.addMessage(
						"Cannot build so close to another structure.");
					return false;
				}
			}
			
			if (t.hasMountain || GameProperties.isWater(t.terrain)) {
				GameCtrl.me.msg.addMessage(
					"Cannot build structure there.");
				return false;
			}
			
			occupied = t.p.index(GameCtrl.me.selector.occupied);
			// The worker's own tile counts as free, since occupied may equal this.
			if (occupied != null && occupied != this) {
				GameCtrl.me.msg.addMessage(
					"There is a "+(occupied is Unit ? "unit there." : "structure there already."));
				return false;
			}
			
			// check player's gold
			if (!GameCtrl.me.NeedGold(player, EntityStats.price(stype))) {
				GameCtrl.me.msg.addMessage("Not enough gold.");
				return false;
			}
			
			// passed the requirements!
			base.cast(target, spell);
			// The worker is removed before CreateStructure runs at t.p, which the occupancy check
			// allowed to be the worker's own tile.
			RemoveSelf();

			GameCtrl.me.str.CreateStructure((spell == Spells.sentryTower) ? StructureType.SentryTower : StructureType.Monument, player, t.p);
			
			if (GameCtrl.me.activePlayer == GameCtrl.me.currentPlayer && GameProperties.networked) {
				NetworkCtrl.me.networkView.RPC("castSpell", RPCMode.OthersBuffered, entityID, (int)Abilities.requestType(spell), t.p.i, t.p.j, (int)spell);
			}
			break;
		case (Spells.repair):
			if (!(target is Structure)) {
				GameCtrl.me.msg.addMessage("Only structures can be repaired.");
				return false;
			}
			
			// Mines are Structures too, so a separate check after the type test excludes them.
			if (target is Mine) {
				GameCtrl.me.msg.addMessage("Mines cannot be repaired.");
				return false;
			}
			
			Structure st = (Structure)target;
									
			if (p.Distance(st.p) > 1) {
				GameCtrl.me.msg.addMessage("Out of range.");
				return false;
			}
			
			if (curAxnPoints < 1) {
				GameCtrl.me.msg.addMessage("Not enough AP.");
				return false;
			}
			
			base.cast(target, spell);
			
			// repairing uses up all remaining AP
			curAxnPoints = 0;
			StartCoroutine(castRepair());

			// Heals 4% of maximum health, truncated to an int and capped at the maximum: health
			// 500 adds 20, while health 20 adds (int)0.8 = 0.
			st.curHealth += (int)(0.04 * st.health);
			if (st.curHealth > st.health)
				st.curHealth = st.health;
			
			if (GameCtrl.me.activePlayer == GameCtrl.me.currentPlayer && GameProperties.networked) {
				NetworkCtrl.me.networkView.RPC("castSpell", RPCMode.OthersBuffered, entityID, (int)Abilities.requestType(spell), st.p.i, st.p.j, (int)spell);
			}
			break;
		}
		return true;
	}
	
	IEnumerator castRepair()
	{
		animation.CrossFade("NPCDiggingA");
		
		yield return new WaitForSeconds(2f);
		
		animation.CrossFade(EntityStats.animIdle(classID));
	}
}
