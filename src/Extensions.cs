using UnityEngine;
using System.IO;

/// <summary>
/// Extension helpers for spells and for reading and writing Points.
/// </summary>
public static class Extensions {
	/// <summary>
	/// World-unit radius of the area a spell covers, measured to the flat sides of its outer hexes:
	/// a single tile gives tilesize/2 (1), and meteor, which also hits the ring around its target,
	/// gives 3 tilesize/2. The level does not change the area.
	/// </summary>
	public static float spellRadius(this Spells spell, int level) {
		int rings = spell == Spells.meteor ? 1 : 0;
		return (2 * rings + 1) * GameProperties.tilesize / 2;
	}

	// A Point is written as two Int32s, i then j, so the bytes are the same on every peer.
	public static void Write(this BinaryWriter bw, Point p) {
		bw.Write(p.i);
		bw.Write(p.j);
	}

	public static Point ReadPoint(this BinaryReader br) {
		// Arguments are evaluated left to right, so i is read before j.
		return new Point(br.ReadInt32(), br.ReadInt32());
	}
}
