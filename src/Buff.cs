using UnityEngine;
using System.Collections.Generic;
using System.IO;

/// <summary>
/// One spell effect on a unit or a tile. The same object can move from a tile to a unit, as a
/// trap does when it springs.
/// </summary>
public class Buff {
	public Spells spell;
	public Unit caster, linkedTo;
	/// <summary>
	/// -1 lasts forever, 0 is removed at the next check, and 1 or more counts down. The buffs that
	/// set none (random buffs, monuments) last until their effect removes them.
	/// </summary>
	public int duration = -1;
	public float val;
	/// <summary>
	/// Owner; -1 belongs to no player.
	/// </summary>
	public int player = -1;
	public int spellLevel;
	public bool debuff, visibleByEnemy = true;
	/// <summary>
	/// Effect objects shown while the buff lasts. They are not saved.
	/// </summary>
	public List<GameObject> graphics = new List<GameObject>();

	/// <summary>
	/// The field order here must match load. caster and linkedTo are written as entity IDs, -1 for
	/// none.
	/// </summary>
	public void save(BinaryWriter bw) {
		bw.Write((int)spell);
		bw.Write(duration);
		bw.Write(val);
		bw.Write(player);
		bw.Write(spellLevel);
		bw.Write(debuff);
		bw.Write(visibleByEnemy);
		bw.Write(caster == null ? -1 : caster.entityID);
		bw.Write(linkedTo == null ? -1 : linkedTo.entityID);
	}

	/// <summary>
	/// Reads one buff and changes nothing in the game, so it can also be used just to skip a saved
	/// buff. caster and linkedTo stay null until resolveIDs, because a save's tiles are read before
	/// its units.
	/// </summary>
	public static Buff load(BinaryReader br) {
		Buff b = new Buff();
		b.spell = (Spells)br.ReadInt32();
		b.duration = br.ReadInt32();
		b.val = br.ReadSingle();
		b.player = br.ReadInt32();
		b.spellLevel = br.ReadInt32();
		b.debuff = br.ReadBoolean();
		b.visibleByEnemy = br.ReadBoolean();
		b.casterID = br.ReadInt32();
		b.linkedID = br.ReadInt32();
		unresolved.Add(b);
		return b;
	}

	int casterID, linkedID;
	static List<Buff> unresolved = new List<Buff>();

	/// <summary>
	/// Gives every buff read since the last call its caster and linkedTo from GameCtrl.me.entities;
	/// called once all entities of a save are loaded. An ID with no unit there gives null.
	/// </summary>
	public static void resolveIDs() {
		foreach (Buff b in unresolved) {
			b.caster = unitByID(b.casterID);
			b.linkedTo = unitByID(b.linkedID);
		}
		unresolved.Clear();
	}

	static Unit unitByID(int id) {
		if (id < 0 || id >= GameCtrl.me.entities.Count)
			return null;
		return GameCtrl.me.entities[id] as Unit;
	}
}
