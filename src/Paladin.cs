/*
 * Gives the Paladin unit class four abilities, each run through an override of cast. cast checks
 * action points, cooldown, mana, target side, range and (for tiles) terrain, and refuses with a
 * player message at the first failed check. A valid cast calls base.cast, starts a coroutine for
 * the animation and the delayed effect, spends mana and one action point, sets the cooldown, and
 * broadcasts the cast over the network. The coroutines apply heals, self-damage and buffs after
 * timed waits, so these land some time after cast returns true.
 */
using UnityEngine;
using System.Collections;

public class Paladin : Unit {    
    
    /// <summary>
    /// Sets the four spell animations used by the coroutines to WrapMode.Once, so each plays once
    /// before a coroutine cross-fades back to idle.
    /// </summary>
    public override void Init(Point pos, int play, UnitClass cID) {
        base.Init(pos, play, cID);
		
		//Set animations to wrap
		animation["WizardStaffTakingHit"].wrapMode = WrapMode.Once;
		animation["WizardMagicLightSpell"].wrapMode = WrapMode.Once;
		animation["WizardSpellCastD"].wrapMode = WrapMode.Once;
		animation["WizardEarthQuakeSpell"].wrapMode = WrapMode.Once;
    }
    
    /// <summary>
    /// Returns false with a message on the first failed check. Returns true on success, and also
    /// for a spell this class has no case for, since such a spell skips the switch.
    /// </summary>
    public override bool cast(MonoBehaviour target, Spells spell) {
        if (curAxnPoints < 1) {
            GameCtrl.me.msg.addMessage("Not enough ability points.");
            return false;
        }
		
		// A curse debuff scales every mana cost by 1 + its val. For example, a curse val of 0.5
		// turns a base cost of 30 into 45.
		float mod = 1f;
		if (Abilities.hasBuff(buffs, Spells.curse) ) 
			mod = 1f + Abilities.getBuff(buffs, Spells.curse).val;
			
        switch (spell) {
			//Heal ally by a % of paladin's hp
            case Spells.sacrifice: {

                // The cast to int truncates, so a scaled cost of 37.8 becomes 37.
                int cost = (int)(mod * Abilities.spellCost(Spells.sacrifice, spellLevels[0], this));
				if (spellCD[0] > 0) {
					GameCtrl.me.msg.addMessage("That ability is on cooldown.");
					return false;
				}
				if (curMana < cost) {
					GameCtrl.me.msg.addMessage("Not enough mana.");
					return false;
				}
				// Sacrifice and restore expect a Unit as the target and silence expects a Unit,
				// while sanctify expects a Tile.
				Unit u = (Unit) target;
				if (u.player != player) {
					GameCtrl.me.msg.addMessage("Can only heal allies.");
					return false;
				}
				// These abilities reach two grid cells, measured by Point.Distance.
				if (p.Distance(u.p) > 2) {
					GameCtrl.me.msg.addMessage("Out of range.");
					return false;
				}
				
				base.cast(target, spell);
				StartCoroutine( CastSacrificeCoroutine(u) );
				
				// Mana and action points are spent straight away, even though the coroutine
				// started above applies the heal only after its waits.
				curMana -= cost;
				curAxnPoints--;
				// Sacrifice and restore share a cooldown: casting either one puts slots 0 and 1 on
				// cooldown, using the level of the spell that was cast.
				spellCD[0] = Abilities.spellCD(Spells.sacrifice, spellLevels[0]);
                spellCD[1] = Abilities.spellCD(Spells.sacrifice, spellLevels[0]);
				
				// The cast is sent to the other peers only in a networked game when the active
				// player is the current player. The target is sent as grid coordinates plus a
				// request type, UNIT or TILE.
				if (GameCtrl.me.activePlayer == GameCtrl.me.currentPlayer && GameProperties.networked) {
					NetworkCtrl.me.networkView.RPC(
						"castSpell", RPCMode.Others, this.entityID, (int)RequestType.UNIT, u.p.i, u.p.j, (int)Spells.sacrifice);
				}
                break;
            }
            //Heal ally by a % of paladin's hp
            case Spells.restore: {

                int cost = (int)(mod * Abilities.spellCost(Spells.restore, spellLevels[1], this));
				if (spellCD[1] > 0) {
					GameCtrl.me.msg.addMessage("That ability is on cooldown.");
					return false;
				}
				if (curMana < cost) {
					GameCtrl.me.msg.addMessage("Not enough mana.");
					return false;
				}
				Unit u = (Unit) target;
				if (u.player != player) {
					GameCtrl.me.msg.addMessage("Can only heal allies.");
					return false;
				}
				if (p.Distance(u.p) > 2) {
					GameCtrl.me.msg.addMessage("Out of range.");
					return false;
				}
				
				base.cast(target, spell);
				StartCoroutine( CastRestoreCoroutine(u) );
				
				curMana -= cost;
				curAxnPoints--;
				// Restore also sets both slot 0 and slot 1, so it blocks sacrifice for the same
				// length of time.
				spellCD[0] = Abilities.spellCD(Spells.restore, spellLevels[1]);
                spellCD[1] = Abilities.spellCD(Spells.restore, spellLevels[1]);
				
				if (GameCtrl.me.activePlayer == GameCtrl.me.currentPlayer && GameProperties.networked) {
					NetworkCtrl.me.networkView.RPC(
						"castSpell", RPCMode.Others, this.entityID, (int)RequestType.UNIT, u.p.i, u.p.j, (int)Spells.restore);
				}
                break;
            }
            // Sanctify checks its cooldown in slot 2 before casting, as the other abilities do.
            case Spells.sanctify: {

                int cost = (int)(mod * Abilities.spellCost(Spells.sanctify, spellLevels[2], this));
				if (spellCD[2] > 0) {
					GameCtrl.me.msg.addMessage("That ability is on cooldown.");
					return false;
				}
				if (curMana < cost) {
					GameCtrl.me.msg.addMessage("Not enough mana.");
					return false;
				}
				Tile t = (Tile) target;
				if (p.Distance(t.p) > 2) {
					GameCtrl.me.msg.addMessage("Out of range.");
					return false;
				}
                // A tile that is already sanctified, has a mountain or is water terrain is
                // refused.
                if ( Abilities.hasBuff(t.buffs, Spells.sanctify) || t.hasMountain || GameProperties.isWater(t.terrain)) {
					GameCtrl.me.msg.addMessage("Unable to target this location.");
					return false;
                }
				base.cast(target, spell);
				StartCoroutine( CastSanctifyCoroutine(t) );
				
				curMana -= cost;
				curAxnPoints--;
				spellCD[2] = Abilities.spellCD(Spells.sanctify, spellLevels[2]);
				
				if (GameCtrl.me.activePlayer == GameCtrl.me.currentPlayer && GameProperties.networked) {
					NetworkCtrl.me.networkView.RPC(
						"castSpell", RPCMode.Others, this.entityID, (int)RequestType.TILE, t.p.i, t.p.j, (int)Spells.sanctify);
				}
                break;
            }
            //Silence a target
            case Spells.vowOfSilence: {
				// Vow of silence computes no mana cost, so it uses only the action point and the
				// cooldown in slot 3.
				if (spellCD[3] > 0) {
					GameCtrl.me.msg.addMessage("That ability is on cooldown.");
					return false;
				}
                Unit u = (Unit) target;
				// Silence can target only units that belong to another player.
				if (u.player == player) {
					GameCtrl.me.msg.addMessage("Cannot silence your own units.");
					return false;
				}
				if (p.Distance(u.p) > 2) {
					GameCtrl.me.msg.addMessage("Out of range.");
					return false;
				}
				base.cast(target, spell);
				StartCoroutine( CastVowofSilenceCoroutine(u) );
				curAxnPoints--;
				spellCD[3] = Abilities.spellCD(Spells.vowOfSilence, spellLevels[3]);
				
				if (GameCtrl.me.activePlayer == GameCtrl.me.currentPlayer && GameProperties.networked) {
					NetworkCtrl.me.networkView.RPC(
						"castSpell", RPCMode.Others, this.entityID, (int)RequestType.UNIT, u.p.i, u.p.j, (int)Spells.vowOfSilence);
				}
                break;
            }
		}
        return true;
    }
	
	/// <summary>
	/// The Paladin hurts itself for a quarter of its health partway through the animation, then
	/// heals the ally near the end.
	/// </summary>
	IEnumerator CastSacrificeCoroutine(Unit unit) {
		animation.CrossFade("WizardStaffTakingHit");
		yield return new WaitForSeconds(animation.clip.length-1f);
		StartCoroutine(CreateLightRings());
		yield return new WaitForSeconds(1f);
		// The self-damage is 25% of health, truncated. With 120 health, it deals 30.
		takeDamage((int)(0.25f * health), true, true, this);
		animation.CrossFade("WizardMagicLightSpell");
		
		GameObject lightball = (GameObject)Instantiate(Resources.Load("Spell Effects/Light Ball"));
		lightball.name = "Light Ball";
		lightball.transform.position = this.transform.position + new Vector3(0f,1f,0f);
		
		yield return new WaitForSeconds(animation.clip.length-0.5f);
		animation.CrossFade(EntityStats.animIdle(classID));
		// The heal is spellDamage read as a percentage of the Paladin's health at this moment,
		// which is after the self-damage. A value of 40 with 90 health heals 36.
		unit.getHealed((int)(Abilities.spellDamage(Spells.sacrifice, spellLevels[0], this) / 100f * health), false);
	}
	
	IEnumerator CastRestoreCoroutine(Unit unit) {
		StartCoroutine(CreateLightRings());
		yield return new WaitForSeconds(1f);
		animation.CrossFade("WizardMagicLightSpell");
		GameObject lightball = (GameObject)Instantiate(Resources.Load("Spell Effects/Light Ball"));
		lightball.name = "Light Ball";
		lightball.transform.position = this.transform.position + new Vector3(0f,1f,0f);
		
		yield return new WaitForSeconds(animation.clip.length-0.5f);
		animation.CrossFade(EntityStats.animIdle(classID));
		// Restore uses the same percentage-of-health formula but has no self-damage step.
		unit.getHealed((int)(Abilities.spellDamage(Spells.restore, spellLevels[1], this) / 100f * health), false);
	}
	
	IEnumerator CastVowofSilenceCoroutine(Unit unit) {
		animation.CrossFade("WizardSpellCastD");
		
		GameObject silence = (GameObject)Instantiate(Resources.Load("Spell Effects/SilenceSpellParticles"));
		silence.name = "SilenceSpell";
		silence.transform.position = unit.transform.position + new Vector3(0f,1.2f,0f);
		
		yield return new WaitForSeconds(animation.clip.length-0.5f);
		animation.CrossFade(EntityStats.animIdle(classID));
		// Any existing silence is removed first, so a recast replaces the old debuff instead of
		// stacking with it.
		Abilities.removeBuff(unit.buffs, Spells.vowOfSilence);
		Buff VoS = new Buff();
		VoS.debuff = true;
		VoS.spell = Spells.vowOfSilence;
		VoS.caster = this;
		VoS.spellLevel = spellLevels[3];
		// Integer division sets the duration: level 1 gives 1, and levels 2 and 3 give 2.
		VoS.duration = 1 + spellLevels[3]/2;
		unit.buffs.Add(VoS);
	}
	
	IEnumerator CastSanctifyCoroutine(Tile tile) {
		animation.CrossFade("WizardEarthQuakeSpell");
		yield return new WaitForSeconds(animation.clip.length);
		StartCoroutine(CreateLightRings());
		yield return new WaitForSeconds(1f);
        animation.CrossFade("WizardBreathingIdle", 0.2f);
		Buff b = new Buff();
		// The radius is 0.1 smaller than the spell radius, so the border sits just inside the
		// affected area.
		float radius = Extensions.spellRadius(Spells.sanctify, this.spellLevels[2]) - 0.1f;
        float radiusOffset = 0.4f;
		// The border is drawn as eight line segments, one for each 45-degree slice. Each has three
		// vertices: the first at the slice's middle angle at the inner radius, the second at the
		// slice's start angle pushed out 0.4, and the third at the next slice's start angle at the
		// inner radius.
		float pieSliceAngle = 360.0f/8.0f;
        for (int i = 0; i < 8; i++) {
            GameObject lineObj = new GameObject("Border" + i);
            LineRenderer line = lineObj.AddComponent<LineRenderer>();
            line.SetVertexCount(3);
            line.material = GameCtrl.me.pathMaterial;
            line.SetWidth(0.2f, 0.2f);
            Vector3 pos = GameCtrl.me.map.HexPosition3D(tile.p);
            float angle = 180.0f+pieSliceAngle*i+pieSliceAngle/2.0f;
            line.SetPosition(0, pos + new Vector3(Mathf.Cos(angle*Mathf.Deg2Rad)*radius, 0.3f, Mathf.Sin(angle*Mathf.Deg2Rad)*radius));
            angle = 180.0f+pieSliceAngle*i;
            line.SetPosition(1, pos + new Vector3(Mathf.Cos(angle*Mathf.Deg2Rad)*(radius+radiusOffset), 0.25f, Mathf.Sin(angle*Mathf.Deg2Rad)*(radius+radiusOffset)));
            angle = 180.0f+pieSliceAngle*(i+1);
            line.SetPosition(2, pos + new Vector3(Mathf.Cos(angle*Mathf.Deg2Rad)*radius, 0.3f, Mathf.Sin(angle*Mathf.Deg2Rad)*radius));
			line.renderer.receiveShadows = false;
			line.renderer.castShadows = false;
			line.renderer.material.color = Color.white;
			line.renderer.material.SetColor("_Emission", new Color(2, 2, 2, 2));
            // The line objects are stored in the buff's graphics list, which links the drawn
            // border to the tile buff.
            b.graphics.Add(lineObj);
        }
        yield return new WaitForSeconds(2.5f);
        b.debuff = true;
		b.spell = Spells.sanctify;
		b.caster = this;
		b.player = player;
		b.spellLevel = spellLevels[2];
		// The buff is added only after a further 2.5 s wait. It lasts 2 + level turns, so level 3
		// gives 5.
		b.duration = 2 + spellLevels[2];
		tile.buffs.Add(b);
	}
	
	/// <summary>
	/// Places two casting-circle effects at the Paladin's feet, then finishes after one frame.
	/// </summary>
	IEnumerator CreateLightRings() {
		GameObject castingCircle1 = (GameObject)Instantiate(Resources.Load("Spell Effects/casting circle1"));
		castingCircle1.name = "Casting Circle 1";
		castingCircle1.transform.position = this.transform.position + new Vector3(0f,0.1f,0f);
		GameObject castingCircle2 = (GameObject)Instantiate(Resources.Load("Spell Effects/casting circle2"));
		castingCircle2.name = "Casting Circle 2";
		castingCircle2.transform.position = this.transform.position + new Vector3(0f,0.1f,0f);
		yield return null;
	}
}
