/*
 * Extension methods on the Spells enum turn an ability and its skill level into display text,
 * target kind, cost, numeric effect, duration and cooldown. Extensions on List<Buff> search and
 * edit buff lists. The info text is built from spellDamage and spellDuration, so a formula change
 * also changes the text. applyBuffs runs per unit at turn start and applyTileBuffs per tile a unit
 * passes through. Both first count down and drop expired buffs, then apply the remaining effects
 * through the shared GameCtrl.me state (tile map, occupied grid, messages, gold and unit
 * creation), which canMove and canAttack later read back.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Text.RegularExpressions;

//Static functions for handling abilities.


public static class Abilities {
    //Returns name of texture as displayed on skill board.
    public static string textureName(
            this Spells spellID
    ){
        // Enum.GetName returns the member identifier, so the texture name is exactly the Spells
        // member name, such as poisonShot; a value that is not a defined member yields null.
        return System.Enum.GetName(typeof(Spells), spellID);
    }


    //Returns name of ability as displayed on skill board.
    public static string name(
            this Spells spellID
    ){
        // The lookbehind/lookahead pair inserts a space wherever a non-capital is followed by a
        // capital, so poisonShot becomes poison Shot, and the next line capitalizes the first
        // character to give Poison Shot. A null name from an undefined value makes Regex.Replace
        // throw.
        string s = Regex.Replace(spellID.textureName(), "(?<=[^A-Z])(?=[A-Z])", " ");
        return char.ToUpper(s[0]) + s.Substring(1);
    }


    //Returns the type of entity that is selectable for an ability to target.
    public static RequestType requestType(
            this Spells spellID
    ){
        // The default label sits among the UNIT cases, so any member not listed here, such as the
        // RB members or recover, falls through to a unit target.
        switch (spellID) {
	    case Spells.setTrap:
	    case Spells.sanctify:
	    case Spells.terramorph:
	    case Spells.setAblaze:
	    case Spells.sentryTower:
	    case Spells.monument:
	    case Spells.scry:
 			return RequestType.TILE;
            default:
	    case Spells.haste:
	    case Spells.poisonShot:
	    case Spells.piercingShot:
	    case Spells.shieldSlam:
	    case Spells.maraud:
	    case Spells.sacrifice:
	    case Spells.restore:
	    case Spells.vowOfSilence:
	    case Spells.illusion:
	    case Spells.stealHealth:
	    case Spells.bloodBoil:
	    case Spells.hemorrhage:
	    case Spells.soulLink:
	    case Spells.curse:
	    case Spells.confusion:
                return RequestType.UNIT;
	    case Spells.joust:
	    case Spells.strike:
	    case Spells.frenzy:
	    case Spells.fireBallista:
                return RequestType.ENTITY;
	    case Spells.sweep:
	    case Spells.shield:
	    case Spells.intimidate:
	    case Spells.mutilate:
	    case Spells.teleport:
	    case Spells.boilingOil:
                return RequestType.SELF;
	    case Spells.captureMine:
	    case Spells.repair:
                return RequestType.STRUCTURE;
	    case Spells.meteor:
                return RequestType.SEVENHEX;
	}
    }


    //Returns formatted string displaying the ability's full set of data.
    public static string info(
            this Spells spellID,
            int level, //skill level of ability
            Unit unit //unit with ability
    ){
	// Numbers in the text come from spellDamage and spellDuration at the given level, so unit must
	// be non-null for any case whose spellDamage formula reads it (poisonShot, sweep, joust and
	// others). Spells without a description return null.
	switch (spellID) {
	    case Spells.setTrap:
		return "Deploys a hidden trap on a selected tile.\nWhen triggered, enemy unit will not be\nable to move for " + 
		    spellID.spellDuration(level) + " turn(s).";
	    case Spells.poisonShot:
		return "Target enemy takes " + spellID.spellDamage(level, unit) + " damage\nand loses 2 AP on their next turn.";
	    case Spells.piercingShot:
		return "Deals " + spellID.spellDamage(level, unit) + " damage and ignores armor.";
	    case Spells.haste:
		return "Ranger and target ally receive\nbonus movement. If cast on self,\nmana cost is reduced by 75%.";
	    case Spells.shieldSlam:
		// Armor reduction shrinks by 10 points per level and stops at 0: level 3 gives 100 - 30 =
		// 70%, and level 10 or above gives 0%.
		return "Deals " + spellID.spellDamage(level, unit) + "% of target's current\nhealth in damage. Champion is unprepared\nfor the next turn, reducing armor by " + Mathf.Max(0, 100 - 10 * level) + "%";
	    case Spells.sweep:
		return "Swings sword in a wide arc, hitting\nall enemy units surrounding the\nchampion for " + spellID.spellDamage(level, unit) + " damage.";
	    case Spells.shield:
		return "Champion raises his shield, increasing\narmor to slightly over 9000.";
	    case Spells.joust:
		// The range runs from the plain attackDamage up to the joust spellDamage value;
		// attackDamage 10 at level 2 gives 10 to 25.
		return "Starts a timing event.\nDeals between " + unit.attackDamage + " and " + spellID.spellDamage(level, unit) + " damage.";
	    case Spells.stealHealth:
		return "Draws on an enemy's or ally's life force.\nDeals " + spellID.spellDamage(level, unit) + " damage which is\nreturned to the caster as health.";
	    case Spells.bloodBoil:
		return "Target's blood grows hot, they suffer from\ninternal burning for 3 turns. Base of 20 \ndamage which increases by " + spellID.spellDamage(level, unit) + "% each turn.";
	    case Spells.hemorrhage:
		return "Deals " + spellID.spellDamage(level, unit) + " damage to the enemy.\nDoes more damage the lower the\nBlood Mage's current health is.";
	    case Spells.mutilate:
		// The heal figure is computed as twice the same spellDamage value, so both numbers in the
		// text change together.
		return "Inflicts " + spellID.spellDamage(level, unit) + " damage to the\nBlood Mage, but grants " + (2 * spellID.spellDamage(level, unit)) + "\nhealth on the next turn.";
	    case Spells.terramorph:
		return "Summon arcane might to raise or\nlower a piece of terrain. Mana and AP spent\nis dependent on height change.";
	    case Spells.setAblaze:
		return "Cause a piece of terrain to burst\ninto flames. Flames burn for " + spellID.spellDuration(level) + " turns.\nUnits standing in flames take " + spellID.spellDamage(level, unit) + " damage.";
	    case Spells.illusion:
		return "Create an illusion of target unit. Illusion\nlasts " + spellID.spellDuration(level) + " turns. Attack damage reduced.\nDamage taken increased. Cannot cast spells.";
	    case Spells.meteor:
		return "Unleash fire from the sky.\nMeteor deals " + spellID.spellDamage(level, unit) + " damage to target tile.\nAdjacent tiles take 50% splash damage.";
	    case Spells.maraud:
		return "Triggers timing event. Hitting arrows \ncorrectly steals gold. Using more\naction points increases the amount.";
	    case Spells.intimidate:
		return "Create an intimidating presence for\n4 turns. Enemies who attack this unit\nhave a " + spellID.spellDamage(level, unit) + "% chance to miss.";
	    case Spells.strike:
		// The health bonus shown is 3 * level, for example 9 at level 3.
		return "Deals between 0 and " + spellID.spellDamage(level, unit) + " damage.\nIf Marauder kills enemy with this ability,\na permanent health bonus of " + 3 * level + " is awarded.";
	    case Spells.frenzy:
		return "Deals " + spellID.spellDamage(level, unit) + " damage.\nIf cast again in the same turn,\nmana cost and damage are increased 50%.";
	    case Spells.sacrifice:
		return "Paladin gives up 25% of his max health\nto heal himself or an ally for\n" + spellID.spellDamage(level, unit) + "% of his max health.";
	    case Spells.restore:
		return "Heals the Paladin or an ally for\n" + spellID.spellDamage(level, unit) + "% of the Paladin's max health.";
	    case Spells.sanctify:
		return "Nullifies all spell effects present in\nthe target area for " + spellID.spellDuration(level) + " turns.\nWhen cast on an ally, removes all debuffs.";
	    case Spells.vowOfSilence:
		return "Forces enemy unit to remain silent. Target\nmay not cast or attack for " + spellID.spellDuration(level) + " turn(s).";
	    case Spells.teleport:
		return "Warlock passes through the Aetherial\nPlane, and emerges at a random location\non the battlefield.";
	    case Spells.soulLink:
		return "Warlock binds his soul with the target.\nAll damage and healing to either unit is split.\nCast again for 0 mana to break the link.";
	    case Spells.curse:
		return "Places a curse on target enemy.\nAll spells cast by target cost " + spellID.spellDamage(level, unit) + "% more mana.\nLasts for " + spellID.spellDuration(level) + " turn(s).";
	    case Spells.confusion:
		return "Enemy becomes confused for " + spellID.spellDuration(level) + " turn(s).\nConfused units have a " + spellID.spellDamage(level, unit) + "% chance for\nspells and attacks to hurt the unit.";
	    case Spells.captureMine:
		return "Captures an existing mine on the map,\nearning 20 extra gold per turn.\nThe Worker is lost to man the mine.";
	    case Spells.sentryTower:
		return "Fires at the enemy and\ngrants a large sight radius.\nCosts 75 gold.\nThe Worker is lost to man the tower.";
	    case Spells.monument:
		return "Grants a bonus to attack damage and\narmor to all friendly units within 3 spaces.\nCosts 100 gold.\nThe Worker is lost to man the tower.";
	    case Spells.repair:
		return "Recovers a small amount of structure\nhealth. Consumes all of worker's AP.";
	    default:
		return null;
	}
    }


    //Returns formatted string displaying an ability's buff tooltip upon casting.
    public static string buffTooltip(
            this Spells spellID //ability to generate string for
    ){
	// Only these spells have a tooltip; every other member returns null, which means no tooltip.
	switch (spellID) {
	    case Spells.setTrap:
		return "This unit can not move";
	    case Spells.poisonShot:
		return "This unit takes damage and loses AP";
	    case Spells.haste:
		return "This unit moves faster";
	    case Spells.shieldSlam:
		return "This unit has reduced armor next turn";
	    case Spells.shield:
		return "Champion has increased armor";
	    case Spells.bloodBoil:
		return "This unit is taking increasing damage each turn";
	    case Spells.intimidate:
		return "Units have a chance to miss this unit";
	    case Spells.vowOfSilence:
		return "Unit can not cast spells";
	    case Spells.soulLink:
		return "Unit is sharing damage and healing with a warlock";
	    case Spells.curse:
		return "Unit's spells cost more mana";
	    case Spells.confusion:
		return "Unit has chance to hurt self in confusion";
	    case Spells.monument:
		return "Unit's attack damage increased by 10";
	    default:
		return null;
	}
    }


    //Returns the mana and AP cost of an ability.
    public static int spellCost(
            this Spells spellID, //ability to cast
            int level, //skill level of ability
            Unit unit //unit with ability
    ){
	// The default case returns -1 for captureMine, sentryTower, monument, repair and any other
	// unlisted member; terramorph returns -1 as well.
	switch (spellID) {
            default:
		return -1;
	    case Spells.setTrap:
		return 25;
	    case Spells.poisonShot:
		return 10 + 10 * level;
	    case Spells.piercingShot:
		return 30;
	    case Spells.haste:
		return 20;
	    case Spells.shieldSlam:
		return 20;
	    case Spells.sweep:
		return 10 + 5 * level;
	    case Spells.shield:
		return 0;
	    case Spells.joust:
		// Joust gets cheaper as more action points remain: level 2 with 3 AP costs 40 - 30 = 10,
		// and with 4 AP it costs 0.
		return 20 * level - 5 * level * unit.curAxnPoints;
	    case Spells.stealHealth:
		return 0;
	    case Spells.bloodBoil:
		return 0;
	    case Spells.hemorrhage:
		return 0;
	    case Spells.mutilate:
		return 0;
	    case Spells.terramorph:
		return -1;
	    case Spells.setAblaze:
		return 15 + 10 * level;
	    case Spells.illusion:
		return 15 * level;
	    case Spells.meteor:
		return 25 * level;
	    case Spells.maraud:
		return 25;
	    case Spells.intimidate:
		return 0;
	    case Spells.strike:
		return 15 * level;
	    case Spells.frenzy:
		// An existing frenzy buff's val is used as an exponent, so each repeat grows the cost by
		// 50%: val 2 gives (int)(16 * 2.25) = 36.
		Buff b = unit.buffs.getBuff(Spells.frenzy);
		if (b == null)
		    return 16;
		else
		    return (int)(16 * Mathf.Pow(1.5f, b.val));
	    case Spells.sacrifice:
		return 10 + 10 * level;
	    case Spells.restore:
		return 10 + 10 * level;
	    case Spells.sanctify:
		return 20;
	    case Spells.vowOfSilence:
		return 0;
	    case Spells.teleport:
		// Teleport cost falls by 15 per remaining action point: 2 AP gives 60 - 30 = 30.
		return 60 - 15 * unit.curAxnPoints;
	    case Spells.soulLink:
		// Soul link cost drops as level rises: level 3 costs 55 - 15 = 40.
		return 55 - 5 * level;
	    case Spells.curse:
		return 10;
	    case Spells.confusion:
		return 10 * level;
	}
    }


    //Returns the relevant numerical value of an ability, which depends on the ability.
    public static int spellDamage(
            this Spells spellID, //ability to cast
            int level, //skill level of ability
            Unit unit = null //unit with ability
    ){
	// Depending on the spell, the result is flat damage, a percentage (shieldSlam, intimidate,
	// bloodBoil, sacrifice, restore, curse, confusion) or an attack bonus (monument). unit
	// defaults to null, so only cases that don't read it may be called without one, as
	// applyTileBuffs does for monument. Unlisted spells return -1.
	switch (spellID) {
	    default:
		return -1;
	    case Spells.poisonShot:
		// The cast truncates toward zero: level 2 with attackDamage 10 gives (int)(1.1 * 2 * 10) =
		// 22.
		return (int)(1.1f * level * unit.attackDamage);
	    case Spells.piercingShot:
		return (int)(1.5f * level * unit.attackDamage);
	    case Spells.shieldSlam:
		return 20 + 4 * level;
	    case Spells.sweep:
		return level * unit.attackDamage;
	    case Spells.joust:
		return (int)((1.5f + 0.5f * level) * unit.attackDamage);
	    case Spells.intimidate:
		return 15 + 5 * level;
	    case Spells.strike:
		return (int)((1.3f + 0.2f * level) * unit.attackDamage);
	    case Spells.frenzy:
		// This mirrors the frenzy branch of spellCost: attackDamage 10 with a buff val of 1 gives
		// (int)(10 * 1.5) = 15.
		Buff b = unit.buffs.getBuff(Spells.frenzy);
		if (b != null)
		    return (int)(unit.attackDamage * Mathf.Pow(1.5f, b.val));
		else
		    return unit.attackDamage;
	    case Spells.stealHealth:
		return 20 + 20 * level;
	    case Spells.bloodBoil:
		return 25 * level;
	    case Spells.hemorrhage:
		// health is the maximum and curHealth the current value, so damage grows with health
		// already lost: level 5 missing 50 health gives 10 + (int)(1.0 * 50) = 60.
		return 10 + (int)((0.5f + 0.1f * level) * (unit.health - unit.curHealth));
	    case Spells.mutilate:
		return 10 * level + 20 * unit.curAxnPoints;
	    case Spells.setAblaze:
		return 25 + 10 * level;
	    case Spells.meteor:
		// Remaining action points raise the per-level damage: 2 AP at level 3 gives (55 + 10) * 3
		// = 195.
		return (55 + 5 * unit.curAxnPoints) * level;
	    case Spells.sacrifice:
		return 25 + 5 * level;
	    case Spells.restore:
		return 10 + 5 * level;
	    case Spells.curse:
		return 20 + 10 * level;
	    case Spells.confusion:
		// The value is capped at 100, matching its use as a percentage chance in the info text;
		// level 12 still yields 100.
		return Mathf.Min(100, 10 * level);
	    case Spells.monument:
		return 10;
	    case Spells.sentryTower:
		return 20;
	}
    }


    //Returns the number of turns that a buff lasts.
    public static int spellDuration(
            this Spells spellID, //ability to cast
            int level //skill level of ability
    ){
	// Integer division makes several durations rise only every few levels. Unlisted spells return
	// -1.
	switch (spellID) {
	    default:
		return -1;
	    case Spells.setTrap:
		// Levels 1 and 2 give 1 turn, and levels 3 and 4 give 2.
		return (level - 1) / 2 + 1;
	    case Spells.setAblaze:
		return 2 + 2 * level;
	    case Spells.illusion:
		return 5 + 2 * level;
	    case Spells.sanctify:
		return 4 + level;
	    case Spells.vowOfSilence:
		return 1 + level / 2;
	    case Spells.curse:
		return 2 + level / 2;
	    case Spells.confusion:
		// Multiplication runs before the integer division: level 2 gives 1 + 4 / 3 = 2, and level
		// 3 gives 3.
		return 1 + 2 * level / 3;
	}
    }


    //Returns the number of turns before an ability can be cast again.
    public static int spellCD(
            this Spells spellID, //ability to cast
            int level //skill level of ability
    ){
	// Unlisted spells return -1. The level-dependent cooldowns are floored at 0 by Mathf.Max.
	switch (spellID) {
	    default:
		return -1;
	    case Spells.setTrap:
		return 3;
	    case Spells.poisonShot:
		return 1;
	    case Spells.piercingShot:
		return Mathf.Max(0, 5 - level);
	    case Spells.haste:
		return 5;
	    case Spells.shieldSlam:
		return 1;
	    case Spells.sweep:
		return 0;
	    case Spells.shield:
		return 4;
	    case Spells.joust:
		return 2;
	    case Spells.stealHealth:
		return 3;
	    case Spells.bloodBoil:
		return 3;
	    case Spells.hemorrhage:
		return 0;
	    case Spells.mutilate:
		return 4;
	    case Spells.terramorph:
		return 0;
	    case Spells.setAblaze:
		return 2;
	    case Spells.illusion:
		return 3;
	    case Spells.meteor:
		return 3;
	    case Spells.maraud:
		return 7;
	    case Spells.intimidate:
		return 8;
	    case Spells.strike:
		return 3;
	    case Spells.frenzy:
		return 0;
	    case Spells.sacrifice:
		return 2;
	    case Spells.restore:
		return 2;
	    case Spells.sanctify:
		return 3;
	    case Spells.vowOfSilence:
		return 3;
	    case Spells.teleport:
		// level / 2 is integer division, so the cooldown drops by one every two levels: level 3
		// gives 5 - 1 = 4.
		return Mathf.Max(5 - level / 2, 0);
	    case Spells.soulLink:
		return 0;
	    case Spells.curse:
		return Mathf.Max(5 - level, 0);
	    case Spells.confusion:
		return 0;
	}
    }


    //Returns whether or not unit can move based on effects.
    public static bool canMove(
            Unit unit
    ){
	// Any buff whose spell appears in this array blocks movement, so adding a spell here is enough
	// to make it immobilizing.
	Spells[] immobile = {Spells.setTrap};
	foreach (Spells spell in immobile)
	    if (unit.buffs.hasBuff(spell))
		return false;
	return true;
    }


    //Returns whether or not unit can attack based on effects.
    public static bool canAttack(
            Unit unit
    ){
	// A vowOfSilence buff is the one listed effect that blocks attacking.
	Spells[] cantAttack = {Spells.vowOfSilence};
	foreach (Spells spell in cantAttack)
	    if (unit.buffs.hasBuff(spell))
		return false;
	return true;
    }


    //Performs operations on buffs and debuffs. Called at the start of a turn.
    public static void applyBuffs(
            Unit unit
    ){
	//Decrements the number of turns until a buff or debuff wears off.
	for (int i = 0; i < unit.buffs.Count; i++) {
	    // A buff is removed on the call after its duration reaches 0. A buff set to 2 counts down
	    // to 1, then 0, and is dropped on the third call. Negative durations are never decremented
	    // or removed by this loop.
	    if (unit.buffs[i].duration == 0) {
		if (unit.buffs[i].spell == Spells.setTrap)
		    Object.Destroy(unit.p.index(GameCtrl.me.map.tilearray).transform.Find("trap").gameObject);
		if (unit.buffs[i].spell == Spells.illusion)
		    unit.Die();
		unit.buffs.RemoveAt(i);
		// Stepping back after RemoveAt re-checks the element that shifted into slot i, so no buff
		// is skipped.
		i--;
	    } else if (unit.buffs[i].duration >= 1) {
		unit.buffs[i].duration--;
	    }
	}
	//Perform specific effects that trigger at start of turn.
	if (unit.buffs.hasBuff(Spells.recover)) {
	    // Expiry runs before these effects, so a buff dropped above has no effect this turn.
	    // Recover heals 10% of max health using integer division (max 95 heals 9), clamped at the
	    // maximum.
	    unit.curHealth += unit.health / 10;
	    if (unit.curHealth > unit.health)
		unit.curHealth = unit.health;
	}
	if (unit.buffs.hasBuff(Spells.defend) && unit is Paladin) {
	    // A Paladin with defend heals every same-player unit within 3 hexes by 10, clamped to each
	    // unit's own maximum.
	    foreach (Point p in Point.HexSurrounding(unit.p, 3)) {
		if (GameCtrl.me.selector.unitAtPoint(p)) {
		    Unit node = (Unit)p.index(GameCtrl.me.selector.occupied);
		    if (node.player == unit.player) {
			node.curHealth += 10;
			if (node.curHealth > node.health)
			    node.curHealth = node.health;
		    }
		}
	    }
	}
	if (unit.buffs.hasBuff(Spells.defend) && unit is Warlock) {
	    // A Warlock with defend damages each enemy within 3 hexes by 3% of that unit's max health,
	    // truncated: max 80 deals 2.
	    foreach (Point p in Point.HexSurrounding(unit.p, 3)) {
		if (GameCtrl.me.selector.unitAtPoint(p)) {
		    Unit node = (Unit)p.index(GameCtrl.me.selector.occupied);
		    if (node.player != unit.player)
			node.takeDamage((int)(node.health * 0.03f), false, true, unit);
		}
	    }
	}
	if (unit.buffs.hasBuff(Spells.poisonShot)) {
	    // Only the first poisonShot buff is used. Its tick scales val by 0.6 plus 0.2 per spell
	    // level, so val 20 at level 2 deals 20.
	    unit.curAxnPoints -= 2;
	    int index = unit.buffs.buffIndex(Spells.poisonShot);
	    int damage = (int)(unit.buffs[index].val * (0.6f + 0.2f * unit.buffs[index].spellLevel));
	    unit.takeDamage(damage, true, false, unit.buffs[index].caster);
	}
	if (unit.buffs.hasBuff(Spells.bloodBoil)) {
	    int index = unit.buffs.buffIndex(Spells.bloodBoil);
	    Buff b = unit.buffs[index];
	    // The caster then loses half of the value takeDamage returns, or a third if the caster has
	    // defend.
	    int damage = unit.takeDamage((int)unit.buffs[index].val, true, false, unit.buffs[index].caster);
	    if (b.caster.buffs.hasBuff(Spells.defend))
		b.caster.takeDamage((int)(0.333f * damage), true, true, b.caster);
	    else
		b.caster.takeDamage((int)(0.5f * damage), true, true, b.caster);
	    // val then grows by the bloodBoil percentage for the next tick: level 2 gives 50%, so 20
	    // becomes 30, then 45.
	    unit.buffs[index].val = (int)(b.val * (1 + b.spell.spellDamage(b.spellLevel, unit) / 100.0f));
	}
	if (unit.buffs.hasBuff(Spells.mutilate)) {
	    int index = unit.buffs.buffIndex(Spells.mutilate);
	    // While the mutilate buff lasts, the unit is healed by twice its val at each turn start.
	    unit.getHealed(2 * (int)unit.buffs[index].val, false);
	}
    }


    //Performs operations on tile buffs. Called when a unit passes through a tile.
    public static void applyTileBuffs(
            Unit unit,
            Tile tile
    ){
	//Decrements the number of turns until a tile buff or debuff wears off.
	for (int i = 0; i < tile.buffs.Count; i++) {
	    // Tile durations count down once per call, that is once per unit passing through rather
	    // than once per turn; otherwise expiry works as in applyBuffs.
	    if (tile.buffs[i].duration == 0) {
		tile.buffs.RemoveAt(i);
		i--;
	    } else if (tile.buffs[i].duration >= 1) {
		tile.buffs[i].duration--;
	    }
	}
	//Perform specific effects of effects on tiles.
	int index = tile.buffs.buffIndex(Spells.setTrap);
	if (index != -1) {
	    Buff node = tile.buffs[index];
	    // The trap is shown while its owner is the active player, or when an enemy unit is on the
	    // tile.
	    Entity.setVisible(tile.transform.Find("trap"), GameCtrl.me.activePlayer == node.caster.player || (unit != null && node.caster.player != unit.player));
	    if (unit != null && node.caster.player != unit.player) {
		// Triggering moves the same Buff from the tile to the unit with a fresh duration. canMove
		// then fails for that unit, and applyBuffs counts the buff down. The buff leaves the tile
		// list before destroyTrap runs.
		node.duration = Spells.setTrap.spellDuration(node.spellLevel);
		unit.buffs.Add(node);
		tile.buffs.RemoveAt(index);
		tile.destroyTrap();
	    }
	}
	index = tile.buffs.buffIndex(Spells.setAblaze);
	if (index != -1 && unit != null) {
	    Buff node = tile.buffs[index];
	    // Flames damage any unit passing through, friend or foe, by the buff's val on every pass.
	    unit.takeDamage((int)node.val, true, false, node.caster);
	}
	if (unit != null) {
	    // Only a monument buff owned by the unit's player counts. Entering such a tile adds a
	    // marker buff and +10 attack once, and passing a tile without one removes both. The add
	    // and subtract stay paired as long as only this code changes the marker.
	    Buff node = tile.buffs.getBuff(Spells.monument, unit.player);
	    if (node != null && !unit.buffs.hasBuff(Spells.monument)) {
		Buff b = new Buff();
		b.spell = Spells.monument;
		b.player = unit.player;
		unit.buffs.Add(b);
		unit.attackDamage += Spells.monument.spellDamage(0);
	    } else if (node == null && unit.buffs.hasBuff(Spells.monument)) {
		unit.buffs.removeBuff(Spells.monument);
		unit.attackDamage -= Spells.monument.spellDamage(0);
	    }
	}
	if (unit != null) {
	    // Each RB pickup below is consumed from the tile when claimed. Its message shows only when
	    // activeAndCurrent holds for the unit's player.
	    if (tile.buffs.hasBuff(Spells.RBbp)) {
		unit.bp++;
		tile.buffs.removeBuff(Spells.RBbp);
		tile.destroyRB();
		if (GameCtrl.me.activeAndCurrent(unit.player))
		    GameCtrl.me.msg.addMessage("Your unit has been given an extra specialization point.");
	    }
	    if (tile.buffs.hasBuff(Spells.RBgold)) {
		// Passing -100 to NeedGold goes with the message that 100 gold is awarded.
		GameCtrl.me.NeedGold(unit.player, -100);
		tile.buffs.removeBuff(Spells.RBgold);
		tile.destroyRB();
		if (GameCtrl.me.activeAndCurrent(unit.player))
		    GameCtrl.me.msg.addMessage("You have been awarded 100 gold.");
	    }
	    if (tile.buffs.hasBuff(Spells.RBhealth)) {
		unit.curHealth = unit.health;
		tile.buffs.removeBuff(Spells.RBhealth);
		tile.destroyRB();
		if (GameCtrl.me.activeAndCurrent(unit.player))
		    GameCtrl.me.msg.addMessage("Your unit's health has been restored.");
	    }
	    if (tile.buffs.hasBuff(Spells.RBmana)) {
		unit.curMana = unit.mana;
		tile.buffs.removeBuff(Spells.RBmana);
		tile.destroyRB();
		if (GameCtrl.me.activeAndCurrent(unit.player))
		    GameCtrl.me.msg.addMessage("Your unit's mana has been restored.");
	    }
	    if (tile.buffs.hasBuff(Spells.RBworker)) {
		tile.buffs.removeBuff(Spells.RBworker);
		tile.destroyRB();
		Point p = new Point(0, 0);
		bool flag = false;
		Tile nodeTile;
		// The worker spawns on the first neighbouring hex, in HexSurrounding order, that is
		// unoccupied, has no mountain and is not water. The pickup is consumed even when no such
		// hex is found.
		foreach (Point n in Point.HexSurrounding(tile.p, 1)) {
		    nodeTile = n.index(GameCtrl.me.map.tilearray);
		    if (n.index(GameCtrl.me.selector.occupied) == null && !nodeTile.hasMountain &&!GameProperties.isWater(nodeTile.terrain)) {
			flag = true;
			p = n;
			break;
		    }
		}
		if (flag) {
		    if (GameCtrl.me.activeAndCurrent(unit.player))
			GameCtrl.me.msg.addMessage("You have been awarded a free worker unit.");
		    GameCtrl.me.units.CreateUnit(UnitClass.Worker, unit.player, p);
		} else if (GameCtrl.me.activeAndCurrent(unit.player)) {
		    GameCtrl.me.msg.addMessage("Could not find space for your free worker unit.");
		}
	    }
	    if (tile.buffs.hasBuff(Spells.RBxp)) {
		unit.gainXP(100, true);
		tile.buffs.removeBuff(Spells.RBxp);
		tile.destroyRB();
		if (GameCtrl.me.activeAndCurrent(unit.player))
		    GameCtrl.me.msg.addMessage("Your unit has been awarded 100 experience.");
	    }
	    if (tile.buffs.hasBuff(Spells.RBxpmultiplier)) {
		tile.buffs.removeBuff(Spells.RBxpmultiplier);
		tile.destroyRB();
		Buff node = unit.buffs.getBuff(Spells.RBxpmultiplier);
		// A first pickup adds a 10-turn buff with val 1.5. A repeat pickup only extends the
		// existing buff by 10 turns and leaves its val unchanged.
		if (node == null) {
		    node = new Buff();
		    node.spell = Spells.RBxpmultiplier;
		    node.duration = 10;
		    node.val = 1.5f;
		    unit.buffs.Add(node);
		} else {
		    node.duration += 10;
		}
		if (GameCtrl.me.activeAndCurrent(unit.player))
		    GameCtrl.me.msg.addMessage("Your unit has been awarded a temporary experience multiplier.");
	    }
	}
    }


    //Returns true if the given buff list has a certain kind of buff for the given player.
    public static bool hasBuff(
	    this List<Buff> buffs,
	    Spells spell,
	    int player = -1
    ){
	foreach (Buff buff in buffs) {
	    // player -1 matches buffs of any player; any other value matches only buffs with that
	    // player.
	    if (player != -1 && player != buff.player)
		continue;
	    if (buff.spell == spell)
		return true;
	}
	return false;
    }


    //Returns the index of a certain kind of buff.
    public static int buffIndex(
	    this List<Buff> buffs,
	    Spells spell
    ){
	// The player is ignored, and the first match is returned, or -1 when there is none.
	for (int i = 0; i < buffs.Count; i++) {
	    if (buffs[i].spell == spell) {
		return i;
	    }
	}
	return -1;
    }


    //Removes a certain kind of buff from the list.
    public static void removeBuff(
	    this List<Buff> buffs,
	    Spells spell
    ){
	// Only the first matching buff is removed; any duplicates stay in the list.
	for (int i = 0; i < buffs.Count; i++) {
	    if (buffs[i].spell == spell) {
		buffs.RemoveAt(i);
		break;
	    }
	}
    }


    //Returns the first buff of a certain type in the list.
    public static Buff getBuff(
	    this List<Buff> buffs,
	    Spells spell,
	    int player = -1
    ){
	// This uses the same player filter as hasBuff and returns the first matching Buff, or null.
	foreach (Buff buff in buffs) {
	    if (player != -1 && player != buff.player)
		continue;
	    if (buff.spell == spell)
		return buff;
	}
	return null;
    }
}
