using UnityEngine;

//Static tables of the base stats of units, structures and fortress upgrades.


public static class EntityStats {
    // Per-class tables, indexed by UnitClass:
    //                                     Conscript Worker Ranger Marauder Champion Paladin Warlock Bloodmage Highmage
    static readonly int[] prices        = {      40,    30,    70,      70,     100,     90,     90,       90,      110};
    static readonly int[] wheats        = {       5,     4,     8,       8,      10,      8,      8,        8,       10};
    static readonly int[] sights        = {      30,    25,    40,      30,      25,     30,     35,       35,       35};
    static readonly int[] healths       = {     100,    60,    80,     110,     160,    120,     80,      110,       80};
    static readonly int[] armors        = {     100,     0,    50,     100,     250,    200,     50,       50,       50};
    static readonly int[] attackDamages = {      15,     6,    14,      18,      16,     12,     12,       10,       10};
    static readonly int[] attackRanges  = {       1,     1,     4,       1,       1,      1,      3,        2,        2};
    static readonly int[] manas         = {       0,     0,   100,      60,      60,    100,    120,        0,      150};
    static readonly int[] manaRegens    = {       0,     0,    10,       8,       8,     10,     12,        0,       15};
    static readonly int[] aps           = {       3,     3,     4,       4,       3,      3,      3,        3,        3};
    static readonly float[] biases      = {    1.5f,  1.3f,  1.5f,    1.5f,    1.7f,   1.6f,   1.5f,     1.5f,     1.6f};

    // Ability slots, indexed by UnitClass. The order is fixed by each class's spellLevels and
    // spellCD indices.
    static readonly Spells[][] spellSlots = {
	new Spells[0],
	new Spells[] {Spells.captureMine, Spells.sentryTower, Spells.monument, Spells.repair},
	new Spells[] {Spells.setTrap, Spells.poisonShot, Spells.piercingShot, Spells.haste},
	new Spells[] {Spells.maraud, Spells.intimidate, Spells.strike, Spells.frenzy},
	new Spells[] {Spells.shieldSlam, Spells.sweep, Spells.shield, Spells.joust},
	new Spells[] {Spells.sacrifice, Spells.restore, Spells.sanctify, Spells.vowOfSilence},
	new Spells[] {Spells.teleport, Spells.soulLink, Spells.curse, Spells.confusion},
	new Spells[] {Spells.stealHealth, Spells.bloodBoil, Spells.hemorrhage, Spells.mutilate},
	new Spells[] {Spells.terramorph, Spells.setAblaze, Spells.illusion, Spells.meteor}
    };
    // Abilities whose effect does not depend on their level, so they cannot be upgraded.
    static readonly Spells[] fixedLevel = {Spells.captureMine, Spells.sentryTower, Spells.monument, Spells.repair, Spells.shield, Spells.frenzy};

    // Animation clip names, indexed by UnitClass. Units share one rig with Sword, Bow, NPC and
    // Wizard clips; the Highmage has its own rig.
    static readonly string[] idles = {"SwordIdle", "NPCIdle", "BowIdle", "SwordIdle", "SwordIdle", "WizardBreathingIdle", "WizardBreathingIdle", "WizardBreathingIdle", "Staff_Idle"};
    static readonly string[] runs  = {"SwordRun", "NPCRun", "BowRun", "SwordRun", "SwordRun", "WizardRun", "WizardRun", "WizardRun", "Staff_Run"};
    static readonly string[] walks = {"SwordWalk", "NPCWalk", "BowWalk", "SwordWalk", "SwordWalk", "WizardWalk", "WizardWalk", "WizardWalk", "Staff_Walk"};
    static readonly string[] dies  = {"SwordDeath", "NPCDeath", "BowDeath", "SwordDeath", "SwordDeath", "WizardDeath", "WizardDeath", "WizardDeath", "Staff_Death"};
    static readonly string[] hits  = {"SwordTakingHit", "NPCTakingHit", "BowTakingHit", "SwordTakingHit", "SwordTakingHit", "WizardStaffTakingHit", "WizardStaffTakingHit", "WizardStaffTakingHit", "Staff_Taking_Hit"};
    static readonly string[] rejs  = {"NPCShakeHead", "NPCShakeHead", "NPCShakeHead", "NPCShakeHead", "NPCShakeHead", "NPCShakeHead", "NPCShakeHead", "NPCShakeHead", "Staff_Shake_Head"};
    // Melee chains; the Marauder and Champion avoid the sword clips their spells hold with
    // ClampForever.
    static readonly string[][][] melees = {
	new string[][] {new string[] {"SwordSwingMidRight"}, new string[] {"SwordSwingHighRight", "SwordSwingMidLeft"}},
	new string[][] {new string[] {"NPCPunchRight"}, new string[] {"NPCPunchLeft"}},
	new string[][] {new string[] {"BowGetArrowFromBack", "BowShootArrow"}},
	new string[][] {new string[] {"SwordSwingLowRight"}, new string[] {"SwordSwingLowLeft"}, new string[] {"SwordSwingLowRight", "SwordSwingLowLeft"}},
	new string[][] {new string[] {"SwordSwingHighRight"}, new string[] {"SwordSwingMidLeft", "SwordSwingMidRight"}},
	new string[][] {new string[] {"WizardStaffSwingA"}, new string[] {"WizardStaffSwingB"}},
	new string[][] {new string[] {"WizardMagicShotSpell"}},
	new string[][] {new string[] {"WizardMagicShotSpell"}},
	new string[][] {new string[] {"Staff_Attack_A"}, new string[] {"Staff_Attack_B"}}
    };


    //Returns name of unit class, which is also the name of its component class.
    public static string name(
            UnitClass cls
    ){
        return System.Enum.GetName(typeof(UnitClass), cls);
    }


    //Returns name of structure, which is also the name of its component class.
    public static string name(
            StructureType type
    ){
        return System.Enum.GetName(typeof(StructureType), type);
    }


    //Returns name of fortress upgrade as displayed in the upgrade menu.
    public static string name(
            FortressUpgrades u
    ){
	switch (u) {
	    case FortressUpgrades.citadel:
		return "Citadel";
	    case FortressUpgrades.barracks:
		return "Barracks";
	    case FortressUpgrades.aetherialTower:
		return "Aetherial Tower";
	    case FortressUpgrades.greatWatchTower:
		return "Great Watch Tower";
	    case FortressUpgrades.giantBallista:
		return "Giant Ballista";
	    case FortressUpgrades.moat:
		return "Moat";
	    case FortressUpgrades.siegeWalls:
		return "Siege Walls";
	    case FortressUpgrades.boilingOil:
		return "Boiling Oil";
	    case FortressUpgrades.farm:
		return "Farm";
	    default:
		return "";
	}
    }


    //Returns description of unit class shown when hovering in the training menu.
    public static string desc(
            UnitClass cls
    ){
	switch (cls) {
	    case UnitClass.Conscript:
		return "Cheap soldier without spells who\ngains attack while defending.";
	    case UnitClass.Worker:
		return "Captures mines, builds towers and\nmonuments and repairs structures.";
	    case UnitClass.Ranger:
		return "Long-range archer who sets traps, poisons,\npierces armor and hastes allies.";
	    case UnitClass.Marauder:
		return "Raider who steals gold, intimidates\nattackers and strikes in a frenzy.";
	    case UnitClass.Champion:
		return "Armored knight who slams, sweeps,\nraises his shield and jousts.";
	    case UnitClass.Paladin:
		return "Holy warrior who heals allies, sanctifies\nground and silences enemies.";
	    case UnitClass.Warlock:
		return "Dark caster who teleports, links souls,\ncurses and confuses enemies.";
	    case UnitClass.Bloodmage:
		return "Mage who pays with his own health instead\nof mana to drain and burn enemies.";
	    default:
		return "Mage who reshapes terrain, sets fires,\nmakes illusions and calls meteors.";
	}
    }


    //Returns description of fortress upgrade shown when hovering in the upgrade menu.
    public static string desc(
            FortressUpgrades u
    ){
	switch (u) {
	    case FortressUpgrades.citadel:
		return "Doubles the fortress's health\nand fully repairs it.";
	    case FortressUpgrades.barracks:
		return "Citadel upgrade: new units\nstart at level 2.";
	    case FortressUpgrades.aetherialTower:
		return "Citadel upgrade: all your units\ngain 10 mana regeneration.";
	    case FortressUpgrades.greatWatchTower:
		return "Citadel upgrade: the fortress sees 2 spaces\nfurther and can scry a distant area.";
	    case FortressUpgrades.giantBallista:
		return "Citadel upgrade: the fortress can shoot\n75 damage within 6 spaces every 3 turns.";
	    case FortressUpgrades.moat:
		return "Enemy units moving next to the fortress\nspend all their action points.";
	    case FortressUpgrades.siegeWalls:
		return "Builds a wall next to the fortress\nthat blocks enemy movement.";
	    case FortressUpgrades.boilingOil:
		return "Lets a siege wall pour oil once for\n40 damage on the unit beside it.";
	    case FortressUpgrades.farm:
		return "Builds a farm next to the fortress,\nraising the food cap by 25.";
	    default:
		return "";
	}
    }


    //Returns the gold cost of a unit.
    public static int price(
            UnitClass cls
    ){
        return prices[(int)cls];
    }


    //Returns the gold cost of a structure; demolishing refunds half of it.
    public static int price(
            StructureType type
    ){
	switch (type) {
	    case StructureType.SentryTower:
		return 75;
	    case StructureType.Monument:
		return 100;
	    case StructureType.SiegeWalls:
		return price(FortressUpgrades.siegeWalls);
	    default:
		return 0;
	}
    }


    //Returns the gold cost of a fortress upgrade.
    public static int price(
            FortressUpgrades u
    ){
	switch (u) {
	    case FortressUpgrades.citadel:
		return 150;
	    case FortressUpgrades.barracks:
	    case FortressUpgrades.aetherialTower:
	    case FortressUpgrades.greatWatchTower:
		return 100;
	    case FortressUpgrades.giantBallista:
		return 150;
	    case FortressUpgrades.moat:
		return 75;
	    case FortressUpgrades.siegeWalls:
		return 25;
	    case FortressUpgrades.boilingOil:
		return 40;
	    case FortressUpgrades.farm:
		return 50;
	    default:
		return 0;
	}
    }


    //Returns the food upkeep of a unit.
    public static int wheat(
            UnitClass cls
    ){
        return wheats[(int)cls];
    }


    //Returns the sight of a unit in tenths of a hex.
    public static int sight(
            UnitClass cls
    ){
        return sights[(int)cls];
    }


    //Returns the sight of a structure in tenths of a hex. The monument buffs units within sight/10.
    public static int sight(
            StructureType type
    ){
	switch (type) {
	    case StructureType.Fortress:
		return 40;
	    case StructureType.SentryTower:
		return 45;
	    case StructureType.Mine:
		return 15;
	    case StructureType.SiegeWalls:
		return 10;
	    default:
		return 35;
	}
    }


    //Returns the distance and height from which the camera frames a unit.
    public static Vector2 viewDistance(
            UnitClass cls
    ){
        return new Vector2(3, 1);
    }


    //Returns the distance and height from which the camera frames a structure.
    public static Vector2 viewDistance(
            StructureType type
    ){
	switch (type) {
	    case StructureType.Fortress:
		return new Vector2(8, 4);
	    case StructureType.SentryTower:
	    case StructureType.Monument:
		return new Vector2(5, 3);
	    default:
		return new Vector2(4, 2);
	}
    }


    //Returns the offset above a unit where its health bar and defend icon are drawn.
    public static Vector3 bias(
            UnitClass cls
    ){
        return biases[(int)cls] * Vector3.up;
    }


    //Returns the maximum health of a unit.
    public static int health(
            UnitClass cls
    ){
        return healths[(int)cls];
    }


    //Returns the maximum health of a structure. Mines have 0, so they cannot be attacked.
    public static int health(
            StructureType type
    ){
	switch (type) {
	    case StructureType.Fortress:
		return 500;
	    case StructureType.SentryTower:
		return 250;
	    case StructureType.SiegeWalls:
		return 300;
	    case StructureType.Monument:
		return 200;
	    default:
		return 0;
	}
    }


    //Returns the armor of a unit; damage is reduced by armor/1000.
    public static int armor(
            UnitClass cls
    ){
        return armors[(int)cls];
    }


    //Returns the armor of a structure.
    public static int armor(
            StructureType type
    ){
	switch (type) {
	    case StructureType.Fortress:
		return 300;
	    case StructureType.SentryTower:
		return 200;
	    case StructureType.SiegeWalls:
		return 400;
	    case StructureType.Monument:
		return 100;
	    default:
		return 0;
	}
    }


    //Returns the attack damage of a unit.
    public static int attackDamage(
            UnitClass cls
    ){
        return attackDamages[(int)cls];
    }


    //Returns the attack range of a unit in hexes.
    public static int attackRange(
            UnitClass cls
    ){
        return attackRanges[(int)cls];
    }


    //Returns the maximum mana of a unit.
    public static int mana(
            UnitClass cls
    ){
        return manas[(int)cls];
    }


    //Returns the mana a unit regains each turn.
    public static int manaRegen(
            UnitClass cls
    ){
        return manaRegens[(int)cls];
    }


    //Returns the action points a unit gets each turn.
    public static int ap(
            UnitClass cls
    ){
        return aps[(int)cls];
    }


    //Returns the experience given to the attackers of a destroyed structure.
    public static int xp(
            StructureType type
    ){
	switch (type) {
	    case StructureType.Fortress:
		return 200;
	    case StructureType.SentryTower:
	    case StructureType.Monument:
		return 75;
	    case StructureType.SiegeWalls:
		return 40;
	    default:
		return 0;
	}
    }


    //Returns whether a structure has one model per player color.
    public static bool colored(
            StructureType type
    ){
        return type != StructureType.Mine && type != StructureType.SiegeWalls;
    }


    //Returns names of the animation clips of a unit.
    public static string animIdle(UnitClass cls) { return idles[(int)cls]; }
    public static string animRun(UnitClass cls) { return runs[(int)cls]; }
    public static string animWalk(UnitClass cls) { return walks[(int)cls]; }
    public static string animDie(UnitClass cls) { return dies[(int)cls]; }
    public static string animHit(UnitClass cls) { return hits[(int)cls]; }
    public static string animRej(UnitClass cls) { return rejs[(int)cls]; }


    //Returns the melee attack chains of a unit; one is picked at random and its clips are queued.
    public static string[][] animMelee(
            UnitClass cls
    ){
        return melees[(int)cls];
    }


    //Returns the abilities of a unit in slot order.
    public static Spells[] spells(
            UnitClass cls
    ){
        return spellSlots[(int)cls];
    }


    //Returns whether spec point slot can be spent: 0-5 are stats (see Unit.spendBP), 6-9 abilities.
    public static bool spellUpgrade(
            UnitClass cls,
            int slot
    ){
	// Mana and mana regeneration are useless to units without mana.
	if (slot < 6)
	    return mana(cls) > 0 || (slot != 1 && slot != 2);
	Spells[] s = spells(cls);
	return slot - 6 < s.Length && System.Array.IndexOf(fixedLevel, s[slot - 6]) < 0;
    }


    //Returns the number of unit classes.
    public static int numUnits(
    ){
        return System.Enum.GetValues(typeof(UnitClass)).Length;
    }


    //Returns indices of the voice clips "Sounds/voice/<name><i>" that may play; empty is silent.
    public static int[] voice(
            UnitClass cls,
            VoiceType type,
            Spells? spell //the spell cast, for VoiceType.Spell only
    ){
	// Clips 0-7 follow VoiceType from Train to LevelUp; clips 8-11 are the ability slots.
	if (type != VoiceType.Spell)
	    return new int[] {(int)type};
	int slot = System.Array.IndexOf(spells(cls), spell.Value);
	return slot < 0 ? new int[0] : new int[] {8 + slot};
    }


    //Returns the upgrades a fortress or wall must own before an upgrade can be built.
    public static FortressUpgrades requirement(
            FortressUpgrades u
    ){
	switch (u) {
	    case FortressUpgrades.barracks:
	    case FortressUpgrades.aetherialTower:
	    case FortressUpgrades.greatWatchTower:
	    case FortressUpgrades.giantBallista:
		return FortressUpgrades.citadel;
	    case FortressUpgrades.boilingOil:
		return FortressUpgrades.siegeWalls;
	    default:
		return FortressUpgrades.None;
	}
    }


    // The citadel upgrades without the citadel bit; a fortress can own only one of them.
    public static readonly FortressUpgrades fortressOverlap = (FortressUpgrades.barracks | FortressUpgrades.aetherialTower
        | FortressUpgrades.greatWatchTower | FortressUpgrades.giantBallista) & ~FortressUpgrades.citadel;


    //Returns whether an upgrade is bought from the fortress itself rather than placed on the map.
    public static bool forFortress(
            FortressUpgrades u
    ){
	switch (u) {
	    case FortressUpgrades.citadel:
	    case FortressUpgrades.barracks:
	    case FortressUpgrades.aetherialTower:
	    case FortressUpgrades.greatWatchTower:
	    case FortressUpgrades.giantBallista:
	    case FortressUpgrades.moat:
		return true;
	    default:
		return false;
	}
    }


    //Returns true if state owns every flag bit of f.
    public static bool has(
            this FortressUpgrades state,
            FortressUpgrades f
    ){
        return (state & f) == f;
    }
}
