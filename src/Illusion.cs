using UnityEngine;

/// <summary>
/// Unit subclass for a copy made by illusion. It cannot defend, heal or cast, deals a third of
/// normal damage, and takes triple damage.
/// </summary>
public class Illusion : Unit {
	//------------------------------DECLARATIONS-------------------------
	public int fatherID; // the unit it is copying

	// an illusion cannot defend. (why should it?)
	public override bool setDefend (bool val) {
		if (val) { GameCtrl.me.msg.addMessage ("Illusions are unable to defend."); }
		return false;
	}
	
	// an illusion cannot heal. (why should it?)
	public override bool setHeal (bool val) {
		if (val) { GameCtrl.me.msg.addMessage ("Illusions are unable to heal."); }
		return false;
	}
	
	// an illusion cannot cast. (why should it?)
	public override bool requestCast (Spells spell) {
		
		// The base check still runs first, so its own rejection messages take priority over this
		// one.
		if(!base.requestCast(spell)) {return false;}
		
		GameCtrl.me.msg.addMessage("Illusions are unable to cast spells.");
		return false;
	}
	
	// an illusion cannot be healed. (why should it?)
	public override int getHealed (int amount, bool fromSoulLink) {
		GameCtrl.me.msg.addMessage("Illusions are unable to be healed.");
		return 0;
	}
	
	// an illusion attacks weakly
	public override bool attack (Entity target, bool retaliation) {
		// The 0.333 multiplier makes an illusion's attacks deal a third of normal damage.
		return attack(target, retaliation, 0.33333333333f, false);
	}
	
	// an illusion takes triple damage 
	public override int takeDamage(int amount, bool magic, bool puredamage, Entity source, bool fromSoulLink = false) {
		// Damage is tripled before armor, soul link and shield are applied in the base.
		return base.takeDamage(amount*3,magic,puredamage,source,fromSoulLink);
	}
}
