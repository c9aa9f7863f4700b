/*
 * Gives the Ranger unit class a defend stance bonus and four abilities, each run through an
 * override of cast. Each ability first checks action points, cooldown, mana, target side and
 * range, and refuses with a message at the first failed check. A valid cast calls base.cast and
 * starts a coroutine for the animation, the projectile or model, and any delayed effect. Trap and
 * haste buffs are added at once, while poison and piercing damage wait on their coroutines. Mana
 * and action points are spent at cast time, and the cast is broadcast to the network peers.
 */
using UnityEngine;
using System.Collections;

public class Ranger : Unit {
    
    /// <summary>
    /// Defending adds 1 attack range and 12 sight, and leaving defense takes the same amounts back.
    /// Nothing changes if the base setDefend refuses.
    /// </summary>
    public override bool setDefend(bool val) {
        if (!base.setDefend(val))
            return false;
        if (val) {
            attackRange++;
            changeSight(sight+12, false);
        }else {
            attackRange--;
            changeSight(sight-12, false);
        }
        return true;
    }
    
    /// <summary>
    /// Makes the trap-placing animation play once, so SetTrap can time its wait against it.
    /// </summary>
    public override void Init(Point pos, int play, UnitClass cID) {
        base.Init(pos, play, cID);
		
		//Set animations to wrap
		animation["NPCUseObject"].wrapMode = WrapMode.Once;
    }
    
    public override bool cast(MonoBehaviour target, Spells spell) {
        if (curAxnPoints < 1) {
            GameCtrl.me.msg.addMessage("Not enough ability points.");
            return false;
        }
		
		// A curse raises each mana cost by a factor of 1 + its val, and the result is then
		// truncated to an int.
		float mod = 1f;
		if (Abilities.hasBuff(buffs, Spells.curse) ) 
			mod = 1f + Abilities.getBuff(buffs, Spells.curse).val;
        switch (spell) {
			//Plant a trap
            case Spells.setTrap: {
				int cost = (int)(mod * Abilities.spellCost(Spells.setTrap, spellLevels[0], this));
				if (spellCD[0] > 0) {
					GameCtrl.me.msg.addMessage("That ability is on cooldown.");
					return false;
				}
				if (curMana < cost) {
					GameCtrl.me.msg.addMessage("Not enough mana.");
					return false;
				}
				Tile t = (Tile) target;
				// Traps can be placed only on a neighbouring cell, at distance 1.
				if (p.Distance(t.p) > 1) {
					GameCtrl.me.msg.addMessage("Out of range.");
					return false;
				}
				// A tile is refused if it already has a trap, holds a unit, is sanctified, has a
				// mountain or is water.
				if ( Abilities.hasBuff(t.buffs, Spells.setTrap) || 
                    GameCtrl.me.selector.isOccupied(t.p) || Abilities.hasBuff(t.buffs, Spells.sanctify) 
                    || t.hasMountain || GameProperties.isWater(t.terrain) ) {
					GameCtrl.me.msg.addMessage("Unable to place at this location.");
					return false;
				}
				base.cast(target, spell);
				StartCoroutine( SetTrap(t));
                // The trap buff is added to the tile straight away, while the coroutine only
                // places the model after its animation wait.
                Buff b = new Buff();
                b.debuff = true;
				b.spell = Spells.setTrap;
				b.caster = this;
				b.player = player;
				b.spellLevel = spellLevels[0];
				t.buffs.Add(b);
				
				curMana -= cost;
				curAxnPoints--;
				spellCD[0] = Abilities.spellCD(Spells.setTrap, spellLevels[0]);
				
				if (GameCtrl.me.activePlayer == GameCtrl.me.currentPlayer && GameProperties.networked) {
					NetworkCtrl.me.networkView.RPC(
						"castSpell", RPCMode.Others, this.entityID, (int)RequestType.TILE, t.p.i, t.p.j, (int)Spells.setTrap);
				}
                break;
            }
            //Inflict poison on a target
			case Spells.poisonShot: {

                int cost = (int)(mod * Abilities.spellCost(Spells.poisonShot, spellLevels[1], this));
				if (spellCD[1] > 0) {
					GameCtrl.me.msg.addMessage("That ability is on cooldown.");
					return false;
				}
				if (curMana < cost) {
					GameCtrl.me.msg.addMessage("Not enough mana.");
					return false;
				}
				Unit u = (Unit) target;
				if (u.player == player) {
					GameCtrl.me.msg.addMessage("Cannot attack your own units.");
					return false;
				}
				// Poison and piercing shots use the Ranger's attackRange, so the defend bonus
				// extends their reach.
				if (p.Distance(u.p) > attackRange) {
					GameCtrl.me.msg.addMessage("Out of range.");
					return false;
				}
				base.cast(target, spell);
				StartCoroutine( PoisonShot(u));
				
				curMana -= cost;
				// Poison shot sets its cooldown inside the coroutine once the arrow lands, not at
				// cast time.
				curAxnPoints--;
				
				if (GameCtrl.me.activePlayer == GameCtrl.me.currentPlayer && GameProperties.networked) {
					NetworkCtrl.me.networkView.RPC(
						"castSpell", RPCMode.Others, this.entityID, (int)RequestType.UNIT, u.p.i, u.p.j, (int)Spells.poisonShot);
				}
                break;
            }
			case Spells.piercingShot: {

                int cost = (int)(mod * Abilities.spellCost(Spells.piercingShot, spellLevels[2], this));
				if (spellCD[2] > 0) {
					GameCtrl.me.msg.addMessage("That ability is on cooldown.");
					return false;
				}
				if (curMana < cost) {
					GameCtrl.me.msg.addMessage("Not enough mana.");
					return false;
				}
				Unit u = (Unit) target;
				if (u.player == player) {
					GameCtrl.me.msg.addMessage("Cannot attack your own units.");
					return false;
				}
				if (p.Distance(u.p) > attackRange) {
					GameCtrl.me.msg.addMessage("Out of range.");
					return false;
				}
				base.cast(target, spell);
				StartCoroutine( PiercingShot(u));
				
				curMana -= cost;
				curAxnPoints--;
				spellCD[2] = Abilities.spellCD(Spells.piercingShot, spellLevels[2]);
				
				if (GameCtrl.me.activePlayer == GameCtrl.me.currentPlayer && GameProperties.networked) {
					NetworkCtrl.me.networkView.RPC(
						"castSpell", RPCMode.Others, this.entityID, (int)RequestType.UNIT, u.p.i, u.p.j, (int)Spells.piercingShot);
				}
                break;
            }
            case Spells.haste: {
				if (spellCD[3] > 0) {
					GameCtrl.me.msg.addMessage("That ability is on cooldown.");
					return false;
				}

                Unit u = (Unit)target;
                // Hasting itself costs a quarter of the base cost, floored, before the curse
                // factor. With a base cost of 20 and a curse val of 0.5, that is 5, which becomes
                // 7.
                int cost = (int)(mod * (u == this ? Mathf.FloorToInt(0.25f * Abilities.spellCost(Spells.haste, spellLevels[3], this)) : Abilities.spellCost(Spells.haste, spellLevels[3], this)));
				if (curMana < cost) {
					GameCtrl.me.msg.addMessage("Not enough mana.");
					return false;
				}
				if (u.player != player) {
					GameCtrl.me.msg.addMessage("Cannot use this ability on the enemy.");
					return false;
				}
				if (p.Distance(u.p) > 1) {
					GameCtrl.me.msg.addMessage("Out of range.");
					return false;
				}
				base.cast(target, spell);
				// The haste effect is played only when the Ranger is visible, but the buffs are
				// applied either way.
				if (visible) // if in visual range
					StartCoroutine( CastHaste(u));
				// If the target already has haste from another caster, the linkedTo field of that
				// caster's own haste buff is cleared before the old buff is removed.
				if (Abilities.hasBuff(u.buffs, Spells.haste)) {
					int origIndex = Abilities.buffIndex(u.buffs, Spells.haste);
					Unit caster = u.buffs[origIndex].caster;
					if (caster != u) {
						int index = Abilities.buffIndex(caster.buffs, Spells.haste);
						caster.buffs[index].linkedTo = null;
					}
					Abilities.removeBuff(u.buffs, Spells.haste);
				}
				Abilities.removeBuff(u.buffs, Spells.haste);
				Buff b = new Buff(); Buff c = new Buff();
				b.spell = c.spell = Spells.haste;
				b.caster = c.caster = this;
				b.spellLevel = c.spellLevel = spellLevels[3];
				// Both buffs get a val of level + 2 and a duration of 0. The Ranger always gets
				// buff b, and the target gets c only when it is a different unit.
				b.val = c.val = b.spellLevel + 2; 
				b.duration = c.duration = 0; 
				buffs.Add(b);
				if (u != this)
					u.buffs.Add(c);
				
				curMana -= cost;
				curAxnPoints--;
				spellCD[3] = Abilities.spellCD(Spells.haste, spellLevels[3]);
				
				if (GameCtrl.me.activePlayer == GameCtrl.me.currentPlayer && GameProperties.networked) {
					NetworkCtrl.me.networkView.RPC(
						"castSpell", RPCMode.Others, this.entityID, (int)RequestType.UNIT, u.p.i, u.p.j, (int)Spells.haste);
				}
			}
			    break;
        }
        return true;
    }
	
	IEnumerator PiercingShot(Unit unit) {
		playAnim(Spells.attack);
		// The wait adds up the draw-arrow and shoot clips plus 0.8 s, and the arrow is spawned
		// after it.
		yield return new WaitForSeconds(animation["BowGetArrowFromBack"].clip.length + 0.8f + animation["BowShootArrow"].clip.length);
		GameObject arrow = (GameObject)Instantiate(Resources.Load("Spell Effects/Piercing Shot"));
		arrow.name = "PiercingShot";
		arrow.transform.position = this.transform.position + new Vector3(0f, 1f, 0f);
		// LookAt aims at the target's lowered position reflected through the Ranger's own
		// position, so the arrow's forward axis points away from the target.
		arrow.transform.LookAt(2f*this.transform.position - (unit.transform.position - new Vector3(0f,1.5f,0f)));
		yield return new WaitForSeconds(1f);
        int damage = Abilities.spellDamage(Spells.piercingShot, spellLevels[2], this);
		// Piercing damage comes from spellDamage at the slot-2 level and is dealt one second after
		// the arrow spawns.
		unit.takeDamage(damage, true, true, this);
	}
	IEnumerator SetTrap(Tile tile) {
		animation.CrossFade("NPCUseObject");
		yield return new WaitForSeconds(animation["NPCUseObject"].clip.length-0.5f);
		GameObject trap = (GameObject) Instantiate(Resources.Load("Models/Beartrap"), 
						  GameCtrl.me.map.HexPosition3D(tile.p) + Vector3.up * 0.1f, Quaternion.identity);
		trap.transform.name = "trap";
		trap.transform.parent = tile.transform;
		// A trap placed by a player other than the active one is hidden on this machine.
		if (player != GameCtrl.me.activePlayer)
			Entity.setVisible(trap.transform, false);
		animation.CrossFade(EntityStats.animIdle(classID));
    }
	
	IEnumerator PoisonShot(Unit unit) {
		playAnim(Spells.attack);
		yield return new WaitForSeconds(animation["BowGetArrowFromBack"].clip.length + 0.8f + animation["BowShootArrow"].clip.length);
		GameObject arrow = (GameObject)Instantiate(Resources.Load("Spell Effects/Poison Shot"));
		arrow.name = "PoisonShot";
		arrow.transform.position = this.transform.position + new Vector3(0f, 1f, 0f);
		arrow.transform.LookAt(2f*this.transform.position - (unit.transform.position - new Vector3(0f,1.5f,0f)));
		yield return new WaitForSeconds(1f);
		// Any earlier poison is removed, so a new hit replaces the old one instead of stacking.
		// The new debuff lasts 1 turn and stores its damage in val.
		Abilities.removeBuff(unit.buffs, Spells.poisonShot);
		Buff poisonshot = new Buff();
		poisonshot.debuff = true;
		poisonshot.spell = Spells.poisonShot;
		poisonshot.caster = this;
		poisonshot.spellLevel = spellLevels[1];
		poisonshot.duration = 1;
		poisonshot.val = Abilities.spellDamage(Spells.poisonShot, spellLevels[1], this);
		unit.buffs.Add(poisonshot);
		// The poison cooldown starts only here, after the arrow lands, so slot 1 stays ready
		// during the flight.
		spellCD[1] = Abilities.spellCD(Spells.poisonShot, spellLevels[1]);
		animation.CrossFade(EntityStats.animIdle(classID));
	}
	
	IEnumerator CastHaste(Unit unit) {
		animation.CrossFade("WizardMagicLightSpell");
		// This wait reads the length of the AnimationState rather than a clip length, and the
		// particles then appear at the target's position.
		yield return new WaitForSeconds(animation["WizardMagicLightSpell"].length-0.5f);
		GameObject hasteSpell = (GameObject)Instantiate(Resources.Load("Spell Effects/HasteParticles"));
		hasteSpell.name = "HasteParticles";
		hasteSpell.transform.position = unit.transform.position;
		animation.CrossFade(EntityStats.animIdle(classID));
	}
}
