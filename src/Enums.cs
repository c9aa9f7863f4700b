/*
 * Declares the enumerations shared by the game's input, day cycle, fortress upgrades, targeting,
 * selection, spell, structure, unit class and voice code; FortressUpgrades and RequestType are bit
 * flags, and some of their values combine several bits.
 */
using System;

public enum ClickType {
	LEFT,
	RIGHT,
	ENTER,
	EXIT
}

public enum DayNight {
	DayNight,
	Day,
	Night
}

[Flags]
public enum FortressUpgrades {
	None = 0,
	citadel = 1,
	/// <summary>
	/// Every upgrade from barracks to giantBallista also carries the citadel bit, so barracks is
	/// 1|2 and giantBallista is 1|16.
	/// </summary>
	barracks = 3,
	aetherialTower = 5,
	greatWatchTower = 9,
	giantBallista = 17,
	moat = 32,
	siegeWalls = 64,
	/// <summary>
	/// boilingOil is 128|64 and so includes the siegeWalls bit.
	/// </summary>
	boilingOil = 192,
	farm = 256
}

[Flags]
public enum RequestType {
	UNIT = 1,
	TILE = 2,
	STRUCTURE = 4,
	SELF = 8,
	/// <summary>
	/// ENTITY is UNIT|STRUCTURE (1|4); SEVENHEX is TILE plus bit 16 (2|16).
	/// </summary>
	ENTITY = 5,
	SEVENHEX = 18,
	EDGE = 32
}

public enum SelectionMode {
	NONE,
	ATTACK,
	MOVE,
	TARGET
}

public enum Spells {
	takingDamage,
	attack,
	recover,
	defend,
	setTrap,
	haste,
	poisonShot,
	piercingShot,
	shieldSlam,
	sweep,
	shield,
	joust,
	maraud,
	intimidate,
	strike,
	frenzy,
	sacrifice,
	restore,
	sanctify,
	vowOfSilence,
	terramorph,
	setAblaze,
	illusion,
	meteor,
	stealHealth,
	bloodBoil,
	hemorrhage,
	mutilate,
	teleport,
	soulLink,
	curse,
	confusion,
	captureMine,
	sentryTower,
	monument,
	repair,
	RBxp,
	RBbp,
	RBworker,
	RBxpmultiplier,
	RBhealth,
	RBmana,
	RBgold,
	farm,
	fireBallista,
	scry,
	boilingOil
}

public enum StructureType {
	Fortress,
	SentryTower,
	Mine,
	SiegeWalls,
	Monument
}

public enum UnitClass {
	Conscript,
	Worker,
	Ranger,
	Marauder,
	Champion,
	Paladin,
	Warlock,
	Bloodmage,
	Highmage
}

public enum VoiceType {
	Train,
	Select,
	Move,
	MoveAtk,
	Attack,
	GetHit,
	Die,
	LevelUp,
	Spell
}
