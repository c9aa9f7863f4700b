/*
 * Defines the champion unit: defending adds 50 armor, incoming hits pass through soul link, shield
 * and shield slam before armor reduction, and cast handles four spells. Each spell case checks
 * action points first. It then checks cooldown, mana, ownership or range in turn, calls base.cast,
 * and starts a coroutine that plays animations and delivers any delayed damage. Only after that
 * does it add buffs, spend points and mana, and set the cooldown. Slots 0 to 3 of spellLevels and
 * spellCD belong to shield slam, sweep, shield and joust. Init sets the clamped wrap modes that
 * those coroutine animations use to hold their last frame.
 */
using System.Collections;
using UnityEngine;
using System.Collections.Generic;

public class Champion : Unit {
	//-------------------------DEFEND---------------------
	// a champion gains 50 armor while defending. see United
	// method below.
	public override bool setDefend (bool val) {
		// Armor changes only when the base accepts the toggle, so a refused toggle leaves it
		// untouched; turning defend off removes the same 50 it added.
		if ( !base.setDefend(val) ) { return false; }
		
		if (val) { armor += 50; }
		
		else { armor -= 50; }
		
		return true;
	}

	//--------------------INIT--------------------------
	// Sets the animations to wrap and to end at their
	// last frame rather than go back to their first
	public override void Init(Point pos, int play, UnitClass cID){
		base.Init(pos, play, cID);
		
		animation["SwordShieldBlockHighFront"].wrapMode = WrapMode.ClampForever;
		animation["WizardHelixSpell"].wrapMode = WrapMode.ClampForever;
		animation["SwordShieldBlockMidFront"].wrapMode = WrapMode.ClampForever;
		animation["SwordDuckBelow"].wrapMode = WrapMode.ClampForever;
		animation["SwordThrustMid"].wrapMode = WrapMode.ClampForever;
		animation["SwordParryMidFront"].wrapMode = WrapMode.ClampForever;
	}
	//-----------------------TAKE DAMAGE--------------
	// An active "shield" spell raises the armor used
	// against the hit to 9001, an active "shield slam"
	// debuff scales it down.
	// Also checks to see if the object hit has a
	// soul link, and damages it accordingly.
	public override int takeDamage(int amount, bool magic, bool puredamage, Entity source, bool fromSoulLink = false){ 
		// Only unit sources are recorded; each hit stores or resets that source's hitBy entry to
		// 3, so repeated hits by one unit do not stack.
		if (source is Unit) {
			if (hitBy.ContainsKey(source.entityID))
				hitBy[source.entityID] = 3;
			else
				hitBy.Add(source.entityID, 3);
		}
		
		// Any hit, even one fully absorbed, takes the champion out of heal mode.
		setHeal(false);
		// soul link
		if (Abilities.hasBuff (buffs, Spells.soulLink) && !fromSoulLink) {
			// Integer halving: a 7 point hit becomes 3, and that 3 is also sent to the linked unit
			// with fromSoulLink true, so a partner running this same check does not split it back.
			amount /= 2;
			Buff link = Abilities.getBuff (buffs, Spells.soulLink);
			link.linkedTo.takeDamage (amount, magic, puredamage, link.caster, true);
		}
		
		// Armor is copied so shield and shield slam alter only this hit.
		int hitArmor = armor;
		if (Abilities.hasBuff (buffs, Spells.shield)) { 
			buffs[Abilities.buffIndex (buffs, Spells.shield)].visibleByEnemy = true;
			hitArmor = 9001;
		} if (Abilities.hasBuff (buffs, Spells.shieldSlam)) {
			// Shield slam multiplies armor by its val, clamped to at least 0: armor 250 with val
			// 0.2 becomes 50. It runs after the shield check, so it also scales 9001, and the
			// resulting 1800 still lets nothing through.
			hitArmor = (int)(hitArmor*Mathf.Max (buffs[Abilities.buffIndex(buffs,Spells.shieldSlam)].val,0));
		}
		
		// Pure damage skips armor. Otherwise magic divides armor by 1333 and physical by 1000:
		// armor 250 against a 40 point hit lets through 30 physical or 32 magic after truncation,
		// and armor at or above the divisor lets through 0.
		int reductAmount;
		if (puredamage)
			reductAmount = amount;
		else 
			reductAmount = (int)(Mathf.Max(1f-hitArmor/(magic ? 1333f : 1000f),0)*amount);
		
		curHealth-=reductAmount;
		return reductAmount;
	}
	
	//----------------------CAST-------------------------
	// cast spells. 
	public override bool cast(MonoBehaviour target, Spells spell)
	{	
		// making sure there are ability points
		if (curAxnPoints < 1) {
			GameCtrl.me.msg.addMessage("Not enough ability points.");
			return false;
		}
		
		// curse modifies spell cost
		float costMult = 1;
		// Curse raises every mana cost by its val: a val of 0.5 turns a cost of 20 into 30,
		// truncated to an int.
		if (Abilities.hasBuff(buffs, Spells.curse))
		{
			costMult = 1+Abilities.getBuff(buffs,Spells.curse).val;
		}
		
		switch (spell)
		{
		// shield slam can only be targeted on enemies
			case (Spells.shieldSlam):
				int amount = (int)(costMult * Abilities.spellCost (Spells.shieldSlam, spellLevels[0], this));
				if (spellCD[0] > 0) {
					GameCtrl.me.msg.addMessage("That ability is on cooldown.");
					return false;
				}
				
				if (curMana < amount) {
					GameCtrl.me.msg.addMessage ("Not enough mana.");
					return false;
				}
				
				Unit shieldUnit = (Unit)target;
			 	transform.LookAt(target.transform.position);
				if (shieldUnit.player == player) {
					GameCtrl.me.msg.addMessage ("Cannot be cast on your own units.");
					return false;
				}
				else if (p.Distance(shieldUnit.p) > attackRange) {
					GameCtrl.me.msg.addMessage ("Out of range.");
					return false;
				}
		
				base.cast (target, spell);
				// Damage is a percentage of the target's current health at cast time: a value of
				// 20 against 150 health gives 30, applied later by the coroutine as magic damage.
				int shieldDamage = (int)(Abilities.spellDamage (Spells.shieldSlam, spellLevels[0], this)/100f*shieldUnit.curHealth);
				
				StartCoroutine(CastShieldSlamCoroutine(shieldUnit, shieldDamage));
				
				// The debuff goes into this champion's own buff list, where takeDamage reads its
				// val, level times 0.10, to scale armor.
				Buff debuff = new Buff();
				debuff.caster = this;
				debuff.spell = Spells.shieldSlam;
				debuff.duration = 1;
				debuff.spellLevel = spellLevels[0];
				debuff.debuff = true;
				debuff.val = spellLevels[0]*.10f;
				buffs.Add(debuff);
				
				curAxnPoints--;
				spellCD[0] = Abilities.spellCD (Spells.shieldSlam, spellLevels[0]);
				curMana-=amount;
				
				// Only the client whose turn it is forwards the cast with the target's grid
				// coordinates, so a receiver replaying it does not send it on again.
				if ( GameCtrl.me.activePlayer == GameCtrl.me.currentPlayer && GameProperties.networked ) { NetworkCtrl.me.networkView.RPC ( "castSpell", RPCMode.Others, entityID, (int)RequestType.UNIT, shieldUnit.p.i, shieldUnit.p.j, (int)spell);}
				break;
			
			// Sweep is gated only by action points and mana; it sets no cooldown.
			case (Spells.sweep):
				amount = (int)(costMult * Abilities.spellCost (Spells.sweep, spellLevels[1], this));
				
				if (curMana < amount) {
					GameCtrl.me.msg.addMessage ("Not enough mana.");
					return false;
				}
				
				base.cast (target, spell);
	
				StartCoroutine(CastSweepCoroutine());
				
				curAxnPoints--;
				curMana -= amount;
				
				if ( GameCtrl.me.activePlayer == GameCtrl.me.currentPlayer && GameProperties.networked ) { NetworkCtrl.me.networkView.RPC ( "castSpell", RPCMode.Others, entityID, (int)RequestType.SELF, 0, 0, (int)spell);}

				
				break;
			
			// Shield costs no mana; its buff stays hidden from the enemy until the first hit
			// reveals it.
			case (Spells.shield):
				
				if (spellCD[2] > 0) {
					GameCtrl.me.msg.addMessage ("That ability is on cooldown.");
					return false;
				}
				
				base.cast (target, spell);
				
				StartCoroutine(CastShieldCoroutine());
				
				Buff shieldBuff = new Buff();
				shieldBuff.caster = this;
				shieldBuff.duration = 1;
				shieldBuff.spell = Spells.shield;
				shieldBuff.spellLevel = spellLevels[2];
				shieldBuff.visibleByEnemy = false;
				buffs.Add(shieldBuff);
				
				spellCD[2] = Abilities.spellCD(Spells.shield, spellLevels[2]);
				curAxnPoints--;
				if ( GameCtrl.me.activePlayer == GameCtrl.me.currentPlayer && GameProperties.networked ) { NetworkCtrl.me.networkView.RPC ( "castSpell", RPCMode.Others, entityID, (int)RequestType.SELF, 0, 0, (int)spell);}

				break;
			
			case (Spells.joust):
				if (spellCD[3] > 0) {
					GameCtrl.me.msg.addMessage ("That ability is on cooldown.");
					return false;
				}
				amount = (int)(costMult * Abilities.spellCost (Spells.joust, spellLevels[3], this));
				
				if (curMana < amount) {
					GameCtrl.me.msg.addMessage ("Not enough mana.");
					return false;
				}
				
				Unit jousted = (Unit)target;
				if (jousted.player == player) {
					GameCtrl.me.msg.addMessage ("Cannot be cast on your own units.");
					return false;
				}
				else if (p.Distance(jousted.p) > attackRange) {
					GameCtrl.me.msg.addMessage ("Out of range.");
					return false;
				}
				
				base.cast (target, spell);
			
				StartCoroutine(CastJoustCoroutine(jousted, this, attackDamage));
				
				spellCD[3] = Abilities.spellCD (Spells.joust, spellLevels[3]);
				// Joust spends every remaining action point, not just one.
				curAxnPoints = 0; 
				curMana -= amount;
				
				break;				

		}
		
		return true;
	}
	
	/// <summary>
	/// Starts the minigame at once, then chains the duck and thrust clips, waiting each full clip
	/// length before fading to the class idle.
	/// </summary>
	IEnumerator CastJoustCoroutine(Unit unit, Champion champ, int attackDamage) {
		GameCtrl.me.minigames.startJoust(unit, champ, attackDamage, Abilities.spellDamage(Spells.joust, spellLevels[3], champ));
		animation.CrossFade("SwordDuckBelow");
		yield return new WaitForSeconds(animation["SwordDuckBelow"].clip.length);
		animation.CrossFade("SwordThrustMid");
		yield return new WaitForSeconds(animation["SwordThrustMid"].clip.length);
		animation.CrossFade (EntityStats.animIdle(classID));
	}
	
	// uses animations to create the shield spell
	IEnumerator CastShieldCoroutine() {
		
		animation.CrossFade("SwordShieldBlockHighFront");
		animation.CrossFade("SwordParryMidFront");
			
		//create spell GameObject with particles
		GameObject shieldSpell = (GameObject)Instantiate(Resources.Load("Spell Effects/ShieldSpell"));
		shieldSpell.name = "Shield Spell";
		shieldSpell.transform.position = transform.position + new Vector3(0,.1f,0);
		
		yield return new WaitForSeconds(1.5f);
		animation.CrossFade(EntityStats.animIdle(classID));
	}
	
	// creates the sweep attack, and deals damage to surrounding enemies
	IEnumerator CastSweepCoroutine() {

		animation.CrossFade("WizardHelixSpell");
		// Damage lands half a second before the clip ends; only enemy units in the one-hex ring
		// take it, since empty hexes index to null and fail the type test.
		yield return new WaitForSeconds(animation["WizardHelixSpell"].clip.length - 0.5f);
		
		int damage = Abilities.spellDamage(Spells.sweep, spellLevels[1], this);
		
		foreach (Point coord in Point.HexSurrounding(p,1)) {
			Entity target = (coord).index<Entity>(GameCtrl.me.selector.occupied);
			if (target is Unit && ((Unit)target).player != player) {
				((Unit)target).takeDamage(damage, true, false, this);
			}
		}
		
		animation.CrossFade (EntityStats.animIdle(classID));
	}
	
	// Uses the swordshieldblockmidfront animation to do shield slam.
	// Damage is delayed by the time it would take for animation to 
	// reach the apex-ish point. 
	IEnumerator CastShieldSlamCoroutine(Unit unit, int damage) {
		
		animation.CrossFade("SwordShieldBlockMidFront");
		// The damage was fixed at cast time, so health changes during the wait do not alter it.
		yield return new WaitForSeconds(animation["SwordShieldBlockMidFront"].clip.length-0.5f);
		unit.takeDamage(damage, true, false, this);
		animation.CrossFade (EntityStats.animIdle(classID));
	}
}
