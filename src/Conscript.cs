using UnityEngine;

/// <summary>
/// Unit subclass whose defend bonus is attack damage.
/// </summary>
public class Conscript : Unit {

	//-------------------------------DEFEND------------------------
	// a conscript gains 10 attack damage while defending.
	// see the united defend method above.
	public override bool setDefend (bool val) {
		if ( !base.setDefend(val) ) { return false; }
		// On and off change attack by the same 10, so toggling keeps attack balanced.
		if (val) { attackDamage += 10; }
		else { attackDamage -= 10; }
		return true;
	}

}
