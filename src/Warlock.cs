/*
 * Defines a spellcasting unit whose attack adds a blast effect and whose four spells, teleport,
 * soulLink, curse and confusion, are checked and charged in cast. Each spell case validates
 * cooldown, mana, range or target, calls base.cast and starts an animation coroutine. It then
 * deducts mana, an action point and any cooldown, and sends an RPC when the active player is the
 * current one in a networked game. The coroutines do the delayed work: CastTeleportCoroutine
 * performs the actual move and CastSoulLinkCoroutine adds the paired buffs. requestCast turns a
 * repeat soulLink request into removal of the link on both units.
 */
using UnityEngine;
using System.Collections;

public class Warlock : Unit {
	
	public Warlock() : base()
	{

	}
	
	// performed by Unit script upon instantiation
	public override void Init(Point pos, int play, UnitClass cID)
	{
		base.Init(pos, play, cID);
		
		// These cast clips play once; the potion clip loops because CastTeleportCoroutine waits
		// through two lengths of it.
		animation["WizardBuffSpellA"].wrapMode 			= WrapMode.Once;
		animation["WizardSpellCastA"].wrapMode 			= WrapMode.Once;
		animation["WizardSpellCastD"].wrapMode 			= WrapMode.Once;
		animation["WizardSpellCastC"].wrapMode 			= WrapMode.Once;
		animation["WizardMixPotion"].wrapMode 			= WrapMode.Loop;
		animation["WizardEarthQuakeSpell"].wrapMode 	= WrapMode.Once;
	}
	
	#region Movement & Combat
	public override bool attack(Entity target, bool retaliation)
	{
		// The blast effect only appears once base.attack reports success; a failed attack returns
		// false with nothing spawned.
		if (!base.attack(target, retaliation))
			return false;
		
		// if attack successful, spawn a bomb
		GameObject bomb = (GameObject)Instantiate(Resources.Load("Spell Effects/Magic Blast"));
		bomb.name = "Magic Blast";
		bomb.transform.position = transform.position;
		bomb.transform.LookAt(target.transform.position);
		// The offset is added in world space after LookAt, so it raises the effect one unit and
		// shifts it along world z without changing its aim.
		bomb.transform.position += new Vector3(0, 1f, 0.5f);
		return true;
	}
	#endregion
	
	#region Spells
	public override bool requestCast(Spells spell)
	{
		// A soulLink request while this unit already holds a soulLink buff breaks the link instead
		// of casting; any other spell, or a first link, goes through base.requestCast.
		if (spell == Spells.soulLink)
		{
			if (Abilities.hasBuff(buffs, Spells.soulLink))		// want to get rid of the link
			{
				print("removing soul link");
				Buff linkBuff = Abilities.getBuff(buffs, Spells.soulLink);
				
				// turn off the link graphics
				if (linkBuff.caster == this)
				{
					// The link line is a "link" child of the caster only: if this Warlock cast it,
					// the renderer is its own; otherwise the buff's linkedTo is the caster and
					// holds it.
					LineRenderer lr = transform.Find("link").GetComponent<LineRenderer>();
					lr.enabled = false;
				}
				else {
					LineRenderer lr = linkBuff.linkedTo.transform.Find("link").GetComponent<LineRenderer>();
					lr.enabled = false;
				}
				
				// remove from unit we're connected to
				linkBuff.linkedTo.buffs.Remove(Abilities.getBuff(linkBuff.linkedTo.buffs, Spells.soulLink));
				
				// remove our link
				buffs.Remove(linkBuff);
				
				// network if necessary
				if (GameCtrl.me.activePlayer == GameCtrl.me.currentPlayer && GameProperties.networked)
					NetworkCtrl.me.networkView.RPC("requestCast", RPCMode.OthersBuffered, entityID, (int)Spells.soulLink);
				
				// Both units' soulLink buffs are gone by this point, and returning true skips
				// base.requestCast entirely.
				return true;
			}
		}
		
		return base.requestCast (spell);
	}
	
	
	public override bool cast(MonoBehaviour target, Spells spell)
	{
		// Cost multiplier from a curse on this unit: with a curse val of 0.25 each spell here
		// costs 1.25 times its base, so a base cost of 40 becomes (int)(1.25 * 40) = 50.
		float curseCost = 1f;
		if (Abilities.hasBuff(buffs, Spells.curse))
			curseCost = 1f + Abilities.getBuff(buffs, Spells.curse).val;
		
		// The action point check comes before the switch, so it applies to every spell; spells not
		// in the switch pass it and return true with nothing spent.
		if (curAxnPoints < 1) {
			GameCtrl.me.msg.addMessage("Not enough action points.");
			return false;
		}
		
		switch (spell)
		{
		case (Spells.teleport):
			// spellLevels and spellCD are indexed by slot: 0 teleport, 1 soulLink, 2 curse, 3
			// confusion.
			int cost = (int)(curseCost * Abilities.spellCost(Spells.teleport, spellLevels[0], this));
			if (spellCD[0] > 0) {
				GameCtrl.me.msg.addMessage("That ability is on cooldown.");
				return false;
			}
			if (curMana < cost) {
				GameCtrl.me.msg.addMessage("Not enough mana.");
				return false;
			}
			
			// find location to teleport unit
			bool spawned = false;
			int i, j;
			// Tries up to 40 random axial coordinates within radius t of the centre; a pair is on
			// the hex map only when i+j also lies in [-t, t]. With mapsize 5, t is 4, so (3, 2) is
			// rejected because 3+2 = 5.
			int t = GameProperties.mapsize - 1;
			Point curSpot = p;
			for (int c = 0; c < 40; c++) {
				i = Random.Range(-t, t + 1);
				j = Random.Range(-t, t + 1);
				
				if (i+j < -t || i+j > t)
					continue;				// not on map, pick another tile

				curSpot = new Point(i, j);
				Tile tile = curSpot.index(GameCtrl.me.map.tilearray);
				// A tile is accepted only when it has no mountain, is not water and is unoccupied;
				// the first such hit ends the search.
				if (!tile.hasMountain && !GameProperties.isWater(tile.terrain) && curSpot.index(GameCtrl.me.selector.occupied) == null) {
					spawned = true;
					break;
				}
			}
			// Failing all 40 tries returns before base.cast, so no mana, action point or cooldown
			// is spent.
			if (!spawned) {
				GameCtrl.me.msg.addMessage("Unable to teleport. Map is too populated.");
				return false;
			}
			
			base.cast(target, spell);
			
			// do animation and teleport
			StartCoroutine(CastTeleportCoroutine(curSpot));
			
			// update variables
			spellCD[0] = Abilities.spellCD(Spells.teleport, spellLevels[0]);
			// Cooldown, mana and the action point are charged at once, while the move itself
			// happens later, when the coroutine finishes its animations.
			curMana -= cost;
			curAxnPoints--;
			
			// network info about teleportation
			if (GameCtrl.me.activePlayer == GameCtrl.me.currentPlayer && GameProperties.networked) {
				// The randomly chosen coordinates are sent with the RPC rather than the spell
				// alone.
				NetworkCtrl.me.networkView.RPC("teleport", RPCMode.OthersBuffered, curSpot.i, curSpot.j, entityID);
			}
			
			break;
			
		case (Spells.soulLink):
			// soulLink checks no cooldown and accepts units of either player; it only refuses a
			// target that already holds a link.
			cost = (int)(curseCost * Abilities.spellCost(Spells.soulLink, spellLevels[1], this));
			
			if (curMana < cost) {
				GameCtrl.me.msg.addMessage("Not enough mana.");
				return false;
			}
			
			Unit otherUnit = (Unit)target;
			
			if (p.Distance(otherUnit.p) > attackRange) {
				GameCtrl.me.msg.addMessage("Out of range.");
				return false;
			}
			
			if (Abilities.hasBuff(otherUnit.buffs, Spells.soulLink)) {
				GameCtrl.me.msg.addMessage("Target is already linked.");
				return false;
			}
			
			// The link buffs are not added here but after the first animation wait in
			// CastSoulLinkCoroutine.
			base.cast(target, spell);
			StartCoroutine(CastSoulLinkCoroutine(otherUnit));
			
			curAxnPoints--;
			curMana -= cost;
			
			if (GameCtrl.me.activePlayer == GameCtrl.me.currentPlayer && GameProperties.networked) {
				NetworkCtrl.me.networkView.RPC("castSpell", RPCMode.OthersBuffered, entityID, (int)RequestType.UNIT, otherUnit.p.i, otherUnit.p.j, (int)Spells.soulLink);
			}
			
			break;
			
		case (Spells.curse):
			cost = (int)(curseCost * Abilities.spellCost(Spells.curse, spellLevels[2], this));
			if (spellCD[2] > 0) {
				GameCtrl.me.msg.addMessage("That ability is on cooldown.");
				return false;
			}
			
			if (curMana < cost) {
				GameCtrl.me.msg.addMessage("Not enough mana.");
				return false;
			}
			
			otherUnit = (Unit)target;
			
			if (otherUnit.player == player) {
				GameCtrl.me.msg.addMessage("Cannot attack your own units.");
				return false;
			}
				
			if (p.Distance(otherUnit.p) > attackRange) {
				GameCtrl.me.msg.addMessage("Out of range.");
				return false;
			}
			
			base.cast(target, spell);
			StartCoroutine(CastCurseCoroutine(otherUnit));
			
			// Any existing curse on the target is removed first, so curses replace rather than
			// stack.
			Abilities.removeBuff(otherUnit.buffs, Spells.curse);
			
			Buff curseBuff = new Buff();
			curseBuff.debuff = true;
			curseBuff.spell = Spells.curse;
			curseBuff.caster = this;
			curseBuff.spellLevel = spellLevels[2];
			curseBuff.duration = Abilities.spellDuration(Spells.curse, spellLevels[2]);
			// The curse value is spellDamage as a fraction: 25 becomes 0.25, the multiplier that
			// cast reads back through curseCost.
			curseBuff.val = Abilities.spellDamage(Spells.curse, spellLevels[2], this) / 100f;
			otherUnit.buffs.Add(curseBuff);
			
			spellCD[2] = Abilities.spellCD(Spells.curse, spellLevels[2]);
			
			curMana -= cost;
			curAxnPoints--;
			
			if (GameCtrl.me.activePlayer == GameCtrl.me.currentPlayer && GameProperties.networked) {
				NetworkCtrl.me.networkView.RPC("castSpell", RPCMode.OthersBuffered, entityID, (int)RequestType.UNIT, otherUnit.p.i, otherUnit.p.j, (int)Spells.curse);
			}
			break;
			
		case (Spells.confusion):
			cost = (int)(curseCost * Abilities.spellCost(Spells.confusion, spellLevels[3], this));
			
			if (curMana < cost) {
				GameCtrl.me.msg.addMessage("Not enough mana.");
				return false;
			}
			
			otherUnit = (Unit)target;
			
			if (otherUnit.player == player) {
				GameCtrl.me.msg.addMessage("Cannot attack your own units.");
				return false;
			}
				
			if (p.Distance(otherUnit.p) > attackRange) {
				GameCtrl.me.msg.addMessage("Out of range.");
				return false;
			}
			
			// As with curse, a previous confusion buff is removed so only one remains; unlike
			// curse, its val keeps the raw spellDamage and no cooldown is set.
			Abilities.removeBuff(otherUnit.buffs, Spells.confusion);
			
			base.cast(target, spell);
			StartCoroutine(CastConfusionCoroutine(otherUnit));
			
			Buff confusionBuff = new Buff();
			confusionBuff.debuff = true;
			confusionBuff.spell = Spells.confusion;
			confusionBuff.caster = this;
			confusionBuff.spellLevel = spellLevels[3];
			confusionBuff.duration = Abilities.spellDuration(Spells.confusion, spellLevels[3]);
			confusionBuff.val = Abilities.spellDamage(Spells.confusion, spellLevels[3], this);
			otherUnit.buffs.Add(confusionBuff);
			
			curMana -= cost;
			curAxnPoints--;
			
			if (GameCtrl.me.activePlayer == GameCtrl.me.currentPlayer && GameProperties.networked) {
				NetworkCtrl.me.networkView.RPC("castSpell", RPCMode.OthersBuffered, entityID, (int)RequestType.UNIT, otherUnit.p.i, otherUnit.p.j, (int)Spells.confusion);
			}
			
			break;
		}
		
		return true;
	}
	
	IEnumerator CastSoulLinkCoroutine(Unit unit)
	{	
		animation.CrossFade("WizardSpellCastA");
		yield return new WaitForSeconds( animation["WizardSpellCastA"].length - 1f );
		
		// add link buffs
		Buff warlockSL = new Buff();
		Buff targetSL = new Buff();
		warlockSL.caster = targetSL.caster = this;
		// Both halves share the caster and point at each other through linkedTo, which requestCast
		// follows to remove both; duration is -1 rather than a timed value.
		warlockSL.duration = targetSL.duration = -1;
		warlockSL.spell = targetSL.spell = Spells.soulLink;
		
		warlockSL.linkedTo = unit;
		targetSL.linkedTo = this;
		
		warlockSL.debuff = targetSL.debuff = true;
		
		buffs.Add(warlockSL);
		unit.buffs.Add(targetSL);
		
		// create line
		Transform lr = transform.Find("link");
		// An existing "link" child is only re-enabled; only a newly created one gets its endpoints
		// set, 0.75 above each unit.
		if (lr != null) {
			lr.GetComponent<LineRenderer>().enabled = true;
		}
		else {
			GameObject link = (GameObject)Instantiate(Resources.Load("Models/soullink"));
			link.transform.parent = transform;
			link.name = "link";
			link.GetComponent<LineRenderer>().SetPosition(0, transform.position + (Vector3.up * 0.75f));
			link.GetComponent<LineRenderer>().SetPosition(1, unit.transform.position + (Vector3.up * 0.75f));
		}
		
		animation.CrossFade( EntityStats.animIdle(classID));
	}
	
	IEnumerator CastConfusionCoroutine(Unit unit)
	{		
		animation.CrossFade("WizardBuffSpellA");
		yield return new WaitForSeconds(1f);
		
		animation.CrossFade("WizardSpellCastD");
		yield return new WaitForSeconds(animation["WizardSpellCastD"].length);
		
		animation.CrossFade( EntityStats.animIdle(classID));
		
		// The effect spawns only after both Warlock clips finish, and the target then plays its
		// hit clip.
		GameObject obj = (GameObject)Instantiate((GameObject) Resources.Load("Spell Effects/Confusion Particle System"));
		
		obj.name = "teleportParticles";
		obj.transform.position = unit.transform.position;
		
		unit.animation.CrossFade(EntityStats.animHit(unit.classID));
		// The wait uses the length of this Warlock's own hit clip, not the target's, before the
		// target returns to idle.
		yield return new WaitForSeconds(animation[EntityStats.animHit(classID)].length);
		unit.animation.CrossFade(EntityStats.animIdle(unit.classID));
	}

	IEnumerator CastCurseCoroutine(Unit unit)
	{		
		animation.CrossFade("WizardSpellCastC");
		yield return new WaitForSeconds(animation["WizardSpellCastC"].length);
		
		GameObject curseSpell = (GameObject)Instantiate(Resources.Load("Spell Effects/CurseSpell"));
		curseSpell.name = "Curse FX";
		curseSpell.transform.position = unit.transform.position + new Vector3(0, 0.35f, 0);

		animation.CrossFade( EntityStats.animIdle(classID));
	}
	
	// casts a teleport spell at a particular target location, moves unit to location
	public IEnumerator CastTeleportCoroutine(Point loc)
	{
		animation.CrossFade("WizardMixPotion");
		
		GameObject obj = (GameObject)Instantiate((GameObject) Resources.Load("Spell Effects/Teleport Particle System"));
		
		obj.name = "teleportParticles";
		obj.transform.position = transform.position;
		
		// Two full loops of the potion clip, since Init sets it to WrapMode.Loop.
		yield return new WaitForSeconds(animation["WizardMixPotion"].length * 2f);
		
		// teleport to new location
		animation.CrossFade("WizardBuffSpellA");
		
		yield return new WaitForSeconds(animation["WizardBuffSpellA"].length - 0.5f);
		// teleport unit
		removeSight();
		// move sprite
		GameCtrl.me.units.setPosition(this, fromPt = goal = loc);
		// fromPt and goal were set to loc alongside the position above; sight was removed at the
		// old tile before the move and is restored at loc here.
		resetMovement(true);
		changeSight(sight, true);
		
		// focus camera on unit
		if (player == GameCtrl.me.activePlayer)
			GameCtrl.me.cam.goal = MapCtrl.HexPosition(loc);
		
		updateAndReturn<bool>(null, false);
		animation.CrossFade( EntityStats.animIdle(classID));
		Destroy(obj);
	}
	#endregion
}
