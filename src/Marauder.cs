/*
 * Defines the marauder unit: defending raises its experience multiplier, an intimidate buff lets
 * hits against it miss on a random roll, and cast handles four spells. In a networked game, a hit
 * that needs a miss roll before any has arrived is parked in awaitRoll and replayed once a roll
 * exists. cast checks action points and folds any curse into mana costs. Each spell then checks
 * cooldown, mana, ownership and range before calling base.cast, starting an animation coroutine
 * and spending resources. Strike and frenzy deal damage immediately, and the coroutines only play
 * animations and effects. Slots 0 to 3 of spellLevels and spellCD belong to maraud, intimidate,
 * strike and frenzy.
 */
using System;
using System.Collections;
using UnityEngine;
using System.Collections.Generic;

public class Marauder : Unit {
	//------------------------DECLARATIONS-----------------------
	public Marauder () { }

	//---------------------INIT---------------------------
	//sets animations to wrap and stay at their last frame
	public override void Init(Point pos, int play, UnitClass cID){
		base.Init(pos,play,cID);
		
		animation["SwordSwingMidRight"].wrapMode = WrapMode.ClampForever;
		animation["SwordSwingMidLeft"].wrapMode = WrapMode.ClampForever;
		animation["SwordSwingHighRight"].wrapMode = WrapMode.ClampForever;
		animation["SwordSwingHightLeft"].wrapMode = WrapMode.ClampForever;
		animation["SwordShieldBlockMidFront"].wrapMode = WrapMode.ClampForever;
		animation["WizardStraightDownHit"].wrapMode = WrapMode.ClampForever;
	}

	//---------------------DEFEND-----------------------------------------
	// A marauder earns 50% more xps while on defend. see the United version 
	// of this method above.
	public override bool setDefend (bool val) {
		// Multiplying by 1.5 and then by 0.66666667 gives about 1.0, so defending and then
		// stopping leaves the multiplier near its prior value; nothing changes if the base
		// refuses.
		if ( !base.setDefend(val) ) { return false; }
		
		if (val) { xpMultiplier *= 1.5f; }
		
		else { xpMultiplier *= 0.66666667f; }
		
		return true;
	}
	
	//-------------------------TAKE DAMAGE------------------------
	// while a marauder is affected by the intimidate spell,
	// attacks against it have a chance of missing.
	public override int takeDamage(int amount, bool magic, bool puredamage, Entity source, bool fromSoulLink = false){ 
		// Val is a percent miss chance: a roll from 1 to 100 below val misses, so a val of 30
		// misses 29% of the time. A miss still goes through the base so hitBy and soul link still
		// apply.
		// In a networked game the acting side's roll decides; a hit that comes before that roll waits for it.
		if (Abilities.hasBuff (buffs, Spells.intimidate) && NetworkCtrl.receiving && NetworkCtrl.me.rolls.Count == 0) {
			// A deferred hit reports 0 to the caller at once, and its real result is discarded
			// when awaitRoll replays it.
			StartCoroutine(awaitRoll(amount, magic, puredamage, source, fromSoulLink));
			return 0;
		}
		// The buff's val, set when intimidate is cast, is the miss threshold.
		if (Abilities.hasBuff (buffs, Spells.intimidate) && NetworkCtrl.range(1,101) < Abilities.getBuff(buffs, Spells.intimidate).val) {
			print ("miss");
			return base.takeDamage(0, magic, puredamage, source, fromSoulLink);
		}
		return base.takeDamage(amount, magic, puredamage, source, fromSoulLink);
		
	}
	
	/// <summary>
	/// Polls once per frame until a roll is queued, then calls takeDamage again, which now passes
	/// the wait test and rolls.
	/// </summary>
	IEnumerator awaitRoll(int amount, bool magic, bool puredamage, Entity source, bool fromSoulLink) {
		while (NetworkCtrl.me.rolls.Count == 0) yield return null;
		takeDamage(amount, magic, puredamage, source, fromSoulLink);
	}
	
	//--------------------CAST---------------------------------
	// casting spells
	public override bool cast(MonoBehaviour target, Spells spell)
	{
		// mke sure there is AP available
		if (curAxnPoints < 1) {
			GameCtrl.me.msg.addMessage("Not enough ability points.");
			return false;
		}
		// figure curse into the spell cost
		float costMult = 1;
		// Curse scales mana costs: a val of 0.25 turns a cost of 40 into 50.
		if (Abilities.hasBuff(buffs, Spells.curse))
		{
			costMult = 1+Abilities.getBuff(buffs,Spells.curse).val;
		}
		
		switch (spell)
		{
		// takes some of enemy gold
			case (Spells.maraud):
				int amount = (int)(costMult * Abilities.spellCost (Spells.maraud, spellLevels[0], this));
				if (spellCD[0] > 0) {
					GameCtrl.me.msg.addMessage ("That ability is on cooldown.");
					return false;
				}
				
				if (curMana < amount) {
					GameCtrl.me.msg.addMessage ("Not enough mana.");
					return false;
				}
				
				Unit maraudUnit = (Unit)target;
				if (maraudUnit.player == player) {
					GameCtrl.me.msg.addMessage ("Can only steal gold from the enemy.");
					return false;
				}
				else if (p.Distance (maraudUnit.p) > attackRange) {
					GameCtrl.me.msg.addMessage ("Out of range.");
					return false;
				}
				
				base.cast(target, spell);
				// The minigame receives the action points left before they are zeroed, so this
				// call must stay ahead of the reset below.
				GameCtrl.me.minigames.startMaraud(maraudUnit, this, spellLevels[0], curAxnPoints);
				StartCoroutine(CastMaraudCoroutine());
				
				curMana -= amount;
				curAxnPoints = 0;
				
				spellCD[0] = Abilities.spellCD (Spells.maraud, spellLevels[0]);
				
				break;
			
			// intimidate and maybe cause a miss
			case (Spells.intimidate):
				if (spellCD[1] > 0) {
					GameCtrl.me.msg.addMessage ("That ability is on cooldown.");
					return false;
				} 
				
				// Intimidate costs no mana; its buff lasts 4 duration steps, and its val from
				// spellDamage is the threshold takeDamage rolls against.
				base.cast (target, spell);
				
				StartCoroutine(CastIntimidateCoroutine());
				
				Buff intimidate = new Buff();
				intimidate.caster = this;
				intimidate.duration = 4;
				intimidate.spell = Spells.intimidate;
				intimidate.spellLevel = spellLevels[1];
				intimidate.val = Abilities.spellDamage(Spells.intimidate, spellLevels[1], this);
				buffs.Add (intimidate);
				
				spellCD[1] = Abilities.spellCD (Spells.intimidate, spellLevels[1]);
				
				curAxnPoints--;
				if ( GameCtrl.me.activePlayer == GameCtrl.me.currentPlayer && GameProperties.networked ) { NetworkCtrl.me.networkView.RPC ( "castSpell", RPCMode.Others, entityID, (int)RequestType.SELF, 0, 0, (int)spell);}
				break;
				
			// single strike attack
			case (Spells.strike):
				amount = (int)(costMult * Abilities.spellCost (Spells.strike, spellLevels[2], this));
				
				if (spellCD[2] > 0) {
					GameCtrl.me.msg.addMessage ("That ability is on cooldown.");
					return false;
				}
				
				if (curMana < amount) {
					GameCtrl.me.msg.addMessage ("Not enough mana.");
					return false;
				}
				
				Unit maraudUnit2 = (Unit)target;
				if (maraudUnit2.player == player) {
					GameCtrl.me.msg.addMessage ("You may not attack your own units.");
					return false;
				}
				else if (p.Distance (maraudUnit2.p) > attackRange) {
					GameCtrl.me.msg.addMessage ("Out of range.");
					return false;
				}
				else if (maraudUnit2.curHealth <=0) {
					GameCtrl.me.msg.addMessage ("That unit is already dying. Stop trying to cheat.");
					return false;
				}
				
				base.cast (target, spell);
				
				StartCoroutine(CastStrikeCoroutine(maraudUnit2));
				
				int strikeDamage = Abilities.spellDamage(Spells.strike, spellLevels[2], this);
				// Strike deals a random amount from 0 up to the full spell damage: with 20 it can
				// be anything from 0 to 20, since the upper bound is exclusive as in the miss
				// roll.
				int ouch = NetworkCtrl.range (0, strikeDamage + 1);
				maraudUnit2.takeDamage(ouch, true, false, this);
				
				// A kill raises both current and maximum health by 3 per strike level, so level 2
				// adds 6.
				if (maraudUnit2.curHealth <= 0) {
					curHealth += 3*spellLevels[2];
					health += 3*spellLevels[2];
				}
				
				spellCD[2] = Abilities.spellCD (Spells.strike, spellLevels[2]);
				
				curMana -= amount;
				curAxnPoints--;
				if ( GameCtrl.me.activePlayer == GameCtrl.me.currentPlayer && GameProperties.networked ) { NetworkCtrl.me.networkView.RPC ( "castSpell", RPCMode.Others, entityID, (int)RequestType.UNIT, maraudUnit2.p.i, maraudUnit2.p.j, (int)spell);}
				break;
			
			// executes 3 powerful swings
			case (Spells.frenzy):
				// Frenzy checks no cooldown and sets none; only action points and mana gate it.
				amount = (int)(costMult * Abilities.spellCost (Spells.frenzy, spellLevels[3], this));
				
				if (curMana < amount) {
					GameCtrl.me.msg.addMessage ("Not enough mana.");
					return false;
				}
				
				Unit maraudUnit3 = (Unit)target;
				if (maraudUnit3.player == player) {
					GameCtrl.me.msg.addMessage ("You may not attack your own units.");
					return false;
				}
				else if (p.Distance (maraudUnit3.p) > attackRange) {
					GameCtrl.me.msg.addMessage ("Out of range.");
					return false;
				}
				
				base.cast (target, spell);
				
				StartCoroutine(CastFrenzyCoroutine());
				
				Buff frenzyBuff = Abilities.getBuff(buffs, Spells.frenzy);
				int frenzyDamage = Abilities.spellDamage(Spells.frenzy, spellLevels[3], this);
				
				// The frenzy buff counts casts: the first cast adds it with val 1 and duration 0,
				// and each later cast raises val by one.
				if (frenzyBuff == null) {
					frenzyBuff = new Buff();
					frenzyBuff.caster = this;
					frenzyBuff.duration = 0;
					frenzyBuff.spell = Spells.frenzy;
					frenzyBuff.spellLevel = spellLevels[3];
					frenzyBuff.val = 1;
					buffs.Add(frenzyBuff);
				} else {
					frenzyBuff.val++;
				}
				
				// Frenzy damage lands at once as magic damage, independent of the swing animation.
				maraudUnit3.takeDamage(frenzyDamage, true, false, this);
				
				curMana -= amount;
				curAxnPoints--;
				if ( GameCtrl.me.activePlayer == GameCtrl.me.currentPlayer && GameProperties.networked ) { NetworkCtrl.me.networkView.RPC ( "castSpell", RPCMode.Others, entityID, (int)RequestType.UNIT, maraudUnit3.p.i, maraudUnit3.p.j, (int)spell);}
				break;

		}
		
		return true;
		
	} // end cast
	
	// uses the swordswing animation 3 times to create the frenzy effect
	IEnumerator CastFrenzyCoroutine() {
		
		animation.CrossFade("SwordSwingHighRight");
		yield return new WaitForSeconds(animation.clip.length-1);
		
		animation.CrossFade("SwordSwingHightLeft");
		yield return new WaitForSeconds(animation.clip.length-1);
		
		animation.CrossFade("SwordSwingMidRight");
		yield return new WaitForSeconds(animation.clip.length);
		
		animation.CrossFade (EntityStats.animIdle(classID));
	}
	
	// uses an animation to cast the maraud spell
	IEnumerator CastMaraudCoroutine() {
		
		animation.CrossFade("SwordShieldBlockMidFront");
		yield return new WaitForSeconds(animation.clip.length);

		animation.CrossFade (EntityStats.animIdle(classID));
	}
	
	// casts the intimidate spell
	IEnumerator CastIntimidateCoroutine() {
		
		GameObject intimidateSpell = (GameObject)Instantiate(Resources.Load("Spell Effects/IntimidateSpell"));
		intimidateSpell.name = "Intimidate Spell";
		intimidateSpell.transform.position = transform.position;
		animation.CrossFade("NPCAnger");
		yield return new WaitForSeconds(animation.clip.length);
		animation.CrossFade (EntityStats.animIdle(classID));
	}
	
	// uses the wizardstraightdownhit animation to cast the strike spell
	IEnumerator CastStrikeCoroutine(Unit unit) {
		// The strike effect spawns at the marauder and is turned to face the target unit.
		GameObject strikeParticles = (GameObject)Instantiate(Resources.Load("Spell Effects/StrikeParticles"));
		strikeParticles.name = "StrikeParticles";
		strikeParticles.transform.position = transform.position;
		strikeParticles.transform.LookAt(unit.transform.position);

		animation.CrossFade("WizardStraightDownHit");
		yield return new WaitForSeconds(animation.clip.length);
		animation.CrossFade (EntityStats.animIdle(classID));
	}
	
	
}
