/*
 * Defines the highmage unit: defending adds 5 mana regeneration, and cast handles four spells that
 * mostly target tiles. cast checks action points and applies any curse multiplier to costs. Each
 * spell then checks cooldown, mana, range and target before calling base.cast. Terramorph and set
 * ablaze put debuffs on the tile, while illusion and meteor work in coroutines that wait for an
 * animation before spawning objects, placing a unit or dealing damage. Slots 0 to 3 of spellLevels
 * and spellCD belong to terramorph, set ablaze, illusion and meteor.
 */
using System;
using System.Collections;
using UnityEngine;
using System.Collections.Generic;

public class Highmage : Unit {

	//----------------------------------INIT--------------------------
	public override void Init(Point pos, int play, UnitClass cID){
		base.Init(pos, play, cID);
		// Only the earthquake clip is clamped here; the coroutines set their own clips' wrap modes
		// before playing them.
		animation["Staff_EarthQuake_Spell"].wrapMode = WrapMode.ClampForever;
	}
	
	//--------------------------------DEFEND--------------------------
	// a highmage gains 5 mana regeneration. see United version of this method
	// for infomration
	public override bool setDefend (bool val) {
		// The bonus changes only when the base accepts the toggle; switching off removes the same
		// 5.
		if ( !base.setDefend(val) ) { return false; }
		
		if (val) { manaRegen += 5; }
		
		else { manaRegen -= 5; }
		
		return true;
	}
	
	//--------------------------------CAST--------------------------
	// casting spells!
	public override bool cast(MonoBehaviour target, Spells spell)
	{
		if (curAxnPoints < 1) {
			GameCtrl.me.msg.addMessage("Not enough ability points.");
			return false;
		}
		
		float costMult = 1;
		if (Abilities.hasBuff(buffs, Spells.curse))
		{
			costMult = 1+Abilities.getBuff(buffs,Spells.curse).val;
		}
				
		switch (spell)
		{
			// alters the level of a tile
			case (Spells.terramorph):
				if (spellCD[0]>0) {
					GameCtrl.me.msg.addMessage ("That ability is on cooldown.");
					return false;
				}
			
				Tile tile = (Tile)target;
			
				// Terramorph reaches at most 2 hexes and costs no mana.
				if (p.Distance(tile.p) > 2) {
					GameCtrl.me.msg.addMessage ("Out of range.");
					return false;
				}
					
				Entity ent = tile.p.index<Entity>(GameCtrl.me.selector.occupied);
				// && binds tighter than ||, so the tile is refused if an enemy stands on it, or if
				// it is sanctified, a mountain or water; a friendly occupant does not block.
				if (ent != null && ent.player != player || (Abilities.hasBuff(tile.buffs, Spells.sanctify) || tile.hasMountain || GameProperties.isWater(tile.terrain)) ) {
					GameCtrl.me.msg.addMessage ("Unable to target this location.");
					return false;
				}
				
				// Any tile at distance 1 or less from a fortress is refused.
				foreach (Fortress f in GameCtrl.me.str.fortress)
				{
					if (f.p.Distance(tile.p) <= 1) {
						GameCtrl.me.msg.addMessage ("Unable to target this location.");
						return false;
					}
				}
					
				base.cast (target, spell);
				
				// The tile debuff carries val 0 and no duration is set; the minigame started next
				// receives the tile, caster and level.
				Buff td = new Buff(); td.debuff = true; td.spell = Spells.terramorph; td.caster = this; td.spellLevel = spellLevels[0]; td.val = 0;
				tile.buffs.Add(td);
				GameCtrl.me.minigames.startTerramorph(tile, this, spellLevels[0]);
				
				curAxnPoints--;
			
				spellCD[0] = Abilities.spellCD (Spells.terramorph, spellLevels[0]);
				break;
			
			// sets on fire
			case (Spells.setAblaze):
				int amount = (int)(costMult * Abilities.spellCost (Spells.setAblaze, spellLevels[1], this));
				if (spellCD[1] > 0) {
					GameCtrl.me.msg.addMessage ("That ability is on cooldown.");
					return false;
				}
				
				if (curMana < amount) {
					GameCtrl.me.msg.addMessage ("Not enough mana.");
					return false;
				}
				
				Tile ablazeTile = (Tile)target;
				if (p.Distance(ablazeTile.p) > 2) {
					GameCtrl.me.msg.addMessage ("Out of range.");
					return false;
				}
				
				// A tile already ablaze is refused, so fires cannot stack.
				if (Abilities.hasBuff(ablazeTile.buffs, Spells.setAblaze) || Abilities.hasBuff(ablazeTile.buffs, Spells.sanctify) || ablazeTile.hasMountain || GameProperties.isWater(ablazeTile.terrain)) {
					GameCtrl.me.msg.addMessage ("Unable to target this location.");
					return false;
				}
			
				base.cast (target, spell);
				
				// An existing fire effect under the tile is found by name and reused; otherwise
				// one is made, parented to the tile and raised by the tile height above the hex
				// centre.
				Transform fireParticles = ablazeTile.transform.Find("setAblazePF");
				
				if (fireParticles == null) {
					GameObject fires = (GameObject)Instantiate(Resources.Load("Models/setAblazePF"));
					fires.name = "setAblazePF";
					fires.transform.parent = ablazeTile.transform;
					fires.transform.position = MapCtrl.HexPosition((Vector2)ablazeTile.p) + Vector3.up*ablazeTile.height; 
					fireParticles = fires.transform;
				}
				
				StartCoroutine(CastSetAblazeCoroutine());
			
				// Every child emitter is switched on, including those of a reused effect.
				foreach (Transform child in fireParticles)
				{
					child.particleEmitter.emit = true;
				}
				Buff debuff = new Buff();
				debuff.debuff = true;
				debuff.spell = Spells.setAblaze;
				debuff.caster = this;
				debuff.spellLevel = spellLevels[1];
				debuff.duration = Abilities.spellDuration (Spells.setAblaze, spellLevels[1]);
				// The tile debuff records the spell damage in val and takes its duration from
				// Abilities.
				debuff.val = Abilities.spellDamage (Spells.setAblaze, spellLevels[1], this);
				ablazeTile.buffs.Add (debuff);
			
				curMana -= amount;
				curAxnPoints -- ;
				
				spellCD[1] = Abilities.spellCD (Spells.setAblaze, spellLevels[1]);		
				if ( GameCtrl.me.activePlayer == GameCtrl.me.currentPlayer && GameProperties.networked ) { NetworkCtrl.me.networkView.RPC ( "castSpell", RPCMode.Others, entityID, (int)RequestType.TILE, ablazeTile.p.i, ablazeTile.p.j, (int)spell);}

				break;
			
			// sets an illusion
			case (Spells.illusion):
				amount = (int)(costMult * Abilities.spellCost (Spells.illusion, spellLevels[2], this));
				if (spellCD[2] > 0) {
					GameCtrl.me.msg.addMessage ("That ability is on cooldown.");
					return false;
				}
				
				if (curMana < amount) {
					GameCtrl.me.msg.addMessage ("Not enough mana.");
					return false;
				}
				
				// Illusion can copy any unit within 3 hexes, friend or foe, but never one that is
				// itself an illusion.
				Unit copied = (Unit)target;
				if (p.Distance (copied.p) > 3) {
					GameCtrl.me.msg.addMessage ("Out of range.");
					return false;
				}
				
				if (Abilities.hasBuff (copied.buffs, Spells.illusion)) {
					GameCtrl.me.msg.addMessage ("Cannot create an illusion of an illusion.");
					return false;
				}
				
				// findSpot returning the copied unit's own position signals that no free hex was
				// found.
				Point coord = GameCtrl.me.map.findSpot (copied.p, copied.player);
				
				if (coord == copied.p) {
					GameCtrl.me.msg.addMessage ("No available spot to place illusion.");
					return false;
				}
				
				base.cast (target, spell);
				// The spot is chosen now but filled only when the coroutine finishes.
				StartCoroutine(CastIllusionCoroutine(coord,copied));
				
				curAxnPoints--;
				curMana -= amount;
				spellCD[2] = Abilities.spellCD (Spells.illusion, spellLevels[2]);
				if ( GameCtrl.me.activePlayer == GameCtrl.me.currentPlayer && GameProperties.networked ) { NetworkCtrl.me.networkView.RPC ( "castSpell", RPCMode.Others, entityID, (int)RequestType.UNIT, copied.p.i, copied.p.j, (int)spell);}
				break;
			
			// casts meteor
			case (Spells.meteor):
				amount = (int)(costMult * Abilities.spellCost (Spells.meteor, spellLevels[3], this));
				if (spellCD[3] > 0) {
					GameCtrl.me.msg.addMessage ("That ability is on cooldown.");
					return false;
				}
				
				if (curMana < amount) {
					GameCtrl.me.msg.addMessage ("Not enough mana.");
					return false;
				}
				
				Tile targTile = (Tile)target;
				if (p.Distance (targTile.p) > 3) {
					GameCtrl.me.msg.addMessage ("Out of range.");
					return false;
				}
				
				
				base.cast (target, spell);
				// Meteor damage is fixed at cast time and handed to the coroutine.
				int meteorDamage = Abilities.spellDamage(Spells.meteor, spellLevels[3], this);
		
				StartCoroutine(CastMeteorCoroutine(targTile, meteorDamage));
			
				// Meteor spends every remaining action point.
				curAxnPoints = 0;
				spellCD[3] = Abilities.spellCD (Spells.meteor, spellLevels[3]);
				curMana -= amount;
				
				if ( GameCtrl.me.activePlayer == GameCtrl.me.currentPlayer && GameProperties.networked ) { NetworkCtrl.me.networkView.RPC ( "castSpell", RPCMode.Others, entityID, (int)RequestType.TILE, targTile.p.i, targTile.p.j, (int)spell);}
				break;
		}
		
		return true;
		
	} // end cast
	
	IEnumerator CastSetAblazeCoroutine() {
		animation["Light_Spell"].wrapMode = WrapMode.ClampForever;
		animation.CrossFade("Light_Spell");
		
		yield return new WaitForSeconds(animation["Light_Spell"].clip.length-0.5f);
		animation.CrossFade(EntityStats.animIdle(classID),0.5f);
	}
	
	/// <summary>
	/// Plays the block clip, fades to idle half a second before it ends, spawns particles at the
	/// spot, and two seconds later creates the copy.
	/// </summary>
	IEnumerator CastIllusionCoroutine(Point coord, Unit unit) {
		
		//do staff_block_spell animation
		animation["Staff_Block"].wrapMode = WrapMode.ClampForever;
		animation.CrossFade("Staff_Block");
		
		yield return new WaitForSeconds(animation["Staff_Block"].clip.length -0.5f);
		
		animation.CrossFade(EntityStats.animIdle(classID),0.5f);
		
		Vector3 startpos = GameCtrl.me.map.HexPosition3D((Vector2)coord,true);
		
		GameObject illusionSpell = (GameObject)Instantiate(Resources.Load("Spell Effects/IllusionSpell"));
		illusionSpell.name = "illusionParticles";
		illusionSpell.transform.position = startpos;
		
		yield return new WaitForSeconds(2);
	
		// The model is chosen by the copied unit's class name and the caster's colour, with a
		// random turn about the vertical axis; the copy belongs to the caster's player.
		GameObject illus = (GameObject)Instantiate(Resources.Load("Models/Units/" + EntityStats.name(unit.classID) + " "+GameProperties.colorNames[player]), startpos, Quaternion.Euler(0,UnityEngine.Random.value*360,0));
		Unit illusUnit = (Unit)illus.AddComponent("Illusion");
		((Illusion)illusUnit).fatherID = unit.entityID;
		illusUnit.Init(coord, player, unit.classID);

		// The copy is registered in the occupancy grid and the unit list so it joins play; its
		// illusion buff is hidden from the enemy and carries a duration from Abilities.
		coord.setarr<Entity>(GameCtrl.me.selector.occupied, illusUnit);
		illusUnit.transform.parent = GameCtrl.me.units.transform;
		GameCtrl.me.units.units.Add(illusUnit);
		Buff illusion = new Buff();
		illusion.caster = this;
		illusion.duration = Abilities.spellDuration(Spells.illusion, spellLevels[2]);
		illusion.spell = Spells.illusion;
		illusion.spellLevel = spellLevels[2];
		illusion.visibleByEnemy = false;
		illusUnit.buffs.Add(illusion);
		
		illusUnit.updateIllusColor();

		yield break;
	}
	
	/// <summary>
	/// After the cast animation, a meteor object is parented to the target tile with a trail
	/// attached, and the damage lands 1.8 seconds later.
	/// </summary>
	IEnumerator CastMeteorCoroutine(Tile tile, int damage) {
		animation["Buff_Spell_B"].wrapMode = WrapMode.ClampForever;
		animation.CrossFade("Buff_Spell_B",2);
		yield return new WaitForSeconds(animation.clip.length);
		animation.CrossFade(EntityStats.animIdle(classID));
		
		Meteor m = ((GameObject)Instantiate(Resources.Load("Models/asteroid"))).AddComponent<Meteor>();
		m.transform.parent = tile.transform;
		
		m.target = tile.p;
		GameCtrl.me.aud.effects.PlayOneShot((AudioClip)Resources.Load("Sounds/meteor"), 1);
		
		GameObject trail = (GameObject)Instantiate(Resources.Load("Models/meteorTrailPF"));
		trail.name = "meteorTrail";
		trail.transform.parent = m.transform;
		trail.transform.localPosition = Vector3.zero;
				
		yield return new WaitForSeconds(1.8f);
		
		// Whatever entity occupies the target hex, friend or foe, takes full magic damage.
		if (tile.p.index<Entity>(GameCtrl.me.selector.occupied) != null)
		{
			tile.p.index<Entity>(GameCtrl.me.selector.occupied).takeDamage(damage, true, false, this);
		}
		
		// Each other occupied hex in the one-hex ring takes half, truncated, so 45 becomes 22; the
		// centre is skipped so it is not hit twice.
		foreach (Point ouch in Point.HexSurrounding(tile.p, 1))
		{
			if (ouch.index<Entity>(GameCtrl.me.selector.occupied) != null && ouch != tile.p)
			{
				ouch.index<Entity>(GameCtrl.me.selector.occupied).takeDamage((int)(0.5f*damage), true, false, this);
			}
		}
	}
}
