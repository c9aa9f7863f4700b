/*
 * Implements a spell-casting unit with four abilities: a health-draining strike, a
 * damage-over-time debuff, a strike that also hurts the caster, and a self-sacrifice that stores
 * the damage taken as a buff. cast checks action points, per-slot cooldowns, the target and the
 * range. It then spends points, sets the cooldown and starts a coroutine that plays the animation,
 * spawns a particle prefab and applies the damage, healing or buff. Slots 0 to 3 of spellCD and
 * spellLevels belong to steal health, blood boil, hemorrhage and mutilate in that order. In a
 * networked game a successful cast is also sent to other clients as a buffered castSpell RPC.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class Bloodmage : Unit {
    public Bloodmage() { }
    
    /// <summary>
    /// Sets the four one-shot clips to play once rather than loop, so each CrossFade on them ends
    /// instead of repeating; the base Init runs first.
    /// </summary>
    public override void Init(Point pos, int play, UnitClass cID) {
        base.Init(pos, play, cID);
        animation["WizardSpellCastB"].wrapMode = WrapMode.Once;
        animation["WizardSpellCastD"].wrapMode = WrapMode.Once;
        animation["WizardStaffTakingHit"].wrapMode = WrapMode.Once;
        animation["WizardMagicShotSpell"].wrapMode = WrapMode.Once;
    }
    
    /// <summary>
    /// Returns false with a player-facing message at the first failed check and true otherwise; a
    /// spell with no case here returns true without doing anything beyond the action-point check.
    /// </summary>
    public override bool cast(MonoBehaviour target, Spells spell) {
        // Every spell needs at least one action point, including mutilate, which then uses up all
        // remaining points.
        if(curAxnPoints < 1) {
            GameCtrl.me.msg.addMessage("Not enough ability points.");
            return false;
        }
        switch(spell) {
        case Spells.stealHealth:
            if(spellCD[0] > 0) {
                GameCtrl.me.msg.addMessage("That ability is on cooldown.");
                return false;
            }
            // The target is cast to Unit, so a Unit must be passed for these spells; steal health
            // accepts allies and only rejects the caster itself.
            Unit unit = (Unit)target;
            if(unit == this) {
                GameCtrl.me.msg.addMessage("Cannot be cast on yourself.");
                return false;
            }
            // Range is a hex distance of at most 2, the same limit that blood boil and hemorrhage
            // use.
            if(p.Distance(unit.p) > 2) {
                GameCtrl.me.msg.addMessage("Out of range.");
                return false;
            }
            
            base.cast(target, spell);
            // Action points and the cooldown are charged at once here, while the damage lands
            // later inside the coroutine.
            StartCoroutine(CastStealHealthCoroutine(unit));
            curAxnPoints--;
            spellCD[0] = Abilities.spellCD(spell, spellLevels[0]);
                 
            // The RPC is sent only when activePlayer equals currentPlayer and the game is
            // networked; the target travels as its grid coordinates i and j, along with the
            // request type and the spell as ints.
            if(GameCtrl.me.activePlayer == GameCtrl.me.currentPlayer && GameProperties.networked)
                NetworkCtrl.me.networkView.RPC("castSpell", RPCMode.OthersBuffered, entityID, (int)Abilities.requestType(spell), unit.p.i, unit.p.j, (int)spell);
            break;
        case Spells.bloodBoil:
            if(spellCD[1] > 0) {
                GameCtrl.me.msg.addMessage("That ability is on cooldown.");
                return false;
            }
            unit = (Unit)target;
            // Blood boil and hemorrhage reject any unit owned by the caster's player, unlike steal
            // health.
            if(unit.player == player) {
                GameCtrl.me.msg.addMessage("Cannot attack your own units.");
                return false;
            }
            if(p.Distance(unit.p) > 2) {
                GameCtrl.me.msg.addMessage("Out of range.");
                return false;
            }
            
            base.cast(target, spell);
            StartCoroutine(CastBloodBoilCoroutine(unit));
            spellCD[1] = Abilities.spellCD(spell, spellLevels[1]);
            curAxnPoints--;
                
            if(GameCtrl.me.activePlayer == GameCtrl.me.currentPlayer && GameProperties.networked)
                NetworkCtrl.me.networkView.RPC("castSpell", RPCMode.OthersBuffered, entityID, (int)Abilities.requestType(spell), unit.p.i, unit.p.j, (int)spell);
            break;
        case Spells.hemorrhage:
            unit = (Unit)target;
            if(unit.player == player) {
                GameCtrl.me.msg.addMessage("Cannot attack your own units.");
                return false;
            }
            if(p.Distance(unit.p) > 2) {
                GameCtrl.me.msg.addMessage("Out of range.");
                return false;
            }
            
            base.cast(target, spell);
            StartCoroutine(CastHemorrhageCoroutine(unit));
            curAxnPoints--;

            if(GameCtrl.me.activePlayer == GameCtrl.me.currentPlayer && GameProperties.networked)
                NetworkCtrl.me.networkView.RPC("castSpell", RPCMode.OthersBuffered, entityID, (int)Abilities.requestType(spell), unit.p.i, unit.p.j, (int)spell);
            break;
        case Spells.mutilate:
            if(spellCD[3] > 0) {
                GameCtrl.me.msg.addMessage("That ability is on cooldown.");
                return false;
            }
            StartCoroutine(CastMutilateCoroutine());
            spellCD[3] = Abilities.spellCD(spell, spellLevels[3]);
            // Mutilate ends the unit's actions for the turn by zeroing its points rather than
            // spending one.
            curAxnPoints = 0;
                
            // Mutilate has no target, so 0, 0 fill the coordinate arguments of the shared
            // castSpell RPC.
            if(GameCtrl.me.activePlayer == GameCtrl.me.currentPlayer && GameProperties.networked)
                NetworkCtrl.me.networkView.RPC("castSpell", RPCMode.OthersBuffered, entityID, (int)Abilities.requestType(spell), 0, 0, (int)spell);
            break; 
        }
        return true;
    }
    /// <summary>
    /// Plays the cast clip, then half a second before it ends returns to idle and applies the
    /// damage. The caster heals by a fraction of the damage actually dealt, which is the value
    /// takeDamage returns: two thirds normally and half while a defend buff is on the caster,
    /// truncated to int. For example, 30 dealt heals 20, or 15 with defend.
    /// </summary>
    private IEnumerator CastStealHealthCoroutine(Unit unit) {  
        GameObject stealHealthParticles = (GameObject)Instantiate(Resources.Load("Spell Effects/StealHealthParticles")); //fx
        stealHealthParticles.name = "StealHealthParticles";
        // The effect is aimed from the caster toward the target before it is moved onto the
        // target, so its forward axis lies along the caster-to-target line.
        stealHealthParticles.transform.position = transform.position;
        stealHealthParticles.transform.LookAt(unit.transform.position);
        stealHealthParticles.transform.position = unit.transform.position;
        
        animation.CrossFade("WizardSpellCastB");
        // Waits the clip length minus 0.5 seconds, so the hit lands just before the animation
        // finishes.
        yield return new WaitForSeconds(animation["WizardSpellCastB"].length - 0.5f);
        
        animation.CrossFade(EntityStats.animIdle(classID));
        int damage = Abilities.spellDamage(Spells.stealHealth, spellLevels[0], this);
        int realDamage = unit.takeDamage(damage, true, false, this, false);
        if(Abilities.hasBuff(buffs, Spells.defend))
            getHealed((int)(0.5f*realDamage), false);
        else
            getHealed((int)(0.6667f*realDamage), false); 
    }
    
    /// <summary>
    /// After the cast clip, replaces any blood boil debuff already on the target with a fresh one
    /// of duration 3 and value 20. The new debuff is tagged with this caster and the slot 1 level,
    /// so recasting refreshes the debuff instead of stacking it.
    /// </summary>
    private IEnumerator CastBloodBoilCoroutine(Unit unit) {
        animation.CrossFade("WizardBuffSpellB");
        yield return new WaitForSeconds(animation["WizardBuffSpellB"].length - 0.5f);

        GameObject bloodBoilSpell = (GameObject)Instantiate(Resources.Load("Spell Effects/BloodBoilSpell")); //fx
        bloodBoilSpell.name = "BloodBoilParticles";
        bloodBoilSpell.transform.position = unit.transform.position;

        animation.CrossFade("WizardCombatReadyA");
        Abilities.removeBuff(unit.buffs, Spells.bloodBoil); //remove any existing bloodboil buffs
        Buff bloodboil = new Buff();
        bloodboil.debuff = true;
        bloodboil.spell = Spells.bloodBoil;
        bloodboil.caster = this;
        bloodboil.spellLevel = spellLevels[1];
        bloodboil.duration = 3;
        bloodboil.val = 20;
        unit.buffs.Add(bloodboil);
    }
    
    /// <summary>
    /// Deals the spell damage to the target, then hurts the caster by a share of the damage
    /// actually dealt: half normally and a third while defended, truncated. For example, 40 dealt
    /// costs the caster 20, or 13 with defend.
    /// </summary>
    private IEnumerator CastHemorrhageCoroutine(Unit unit) {        
        animation.CrossFade("WizardSpellCastD");
        yield return new WaitForSeconds(animation["WizardSpellCastD"].length - 0.5f);
        
        GameObject hemorrhageSpell = (GameObject) Instantiate(Resources.Load("Spell Effects/hemorrhageSpell")); //fx
        hemorrhageSpell.name = "Hemorrhage FX";
        hemorrhageSpell.transform.position = unit.transform.position;
        
        animation.CrossFade(EntityStats.animIdle(classID), 0.5f);
        int damage = Abilities.spellDamage(Spells.hemorrhage, spellLevels[2], this);
        int realDamage = unit.takeDamage(damage, true, false, this, false);
        if(Abilities.hasBuff(buffs, Spells.defend))
            takeDamage((int)(0.3333f*realDamage), true, true, this, false);
        else
            takeDamage((int)(0.5f*realDamage), true, true, this, false);
    }
        
    /// <summary>
    /// Damages the caster at once, before the first yield, and stores the damage actually taken as
    /// the val of a mutilate buff of duration 1 on itself. It reuses the hemorrhage effect prefab
    /// at the caster's own position.
    /// </summary>
    private IEnumerator CastMutilateCoroutine() {
        int realDamage = takeDamage(Abilities.spellDamage(Spells.mutilate, spellLevels[3], this), true, true, this, false);
        animation.CrossFade("WizardStaffTakingHit");
        
        GameObject mutilateSpell = (GameObject) Instantiate(Resources.Load("Spell Effects/hemorrhageSpell")); //fx
        mutilateSpell.name = "Mutilate FX";
        mutilateSpell.transform.position = transform.position;
        
        animation.CrossFade(EntityStats.animIdle(classID));
        Buff mutilate = new Buff();
        mutilate.spell = Spells.mutilate;
        mutilate.caster = this;
        mutilate.spellLevel = spellLevels[3];
        mutilate.duration = 1;
        mutilate.val = realDamage;
        buffs.Add(mutilate);

        // This yield only makes the method an iterator for StartCoroutine; all of the work happens
        // in the first step.
        yield return null;
    }
}
