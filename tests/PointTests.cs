/*
 * Checks hex Point arithmetic, hex areas, map iteration and rounding, and a save and load of a
 * Buff. Tests that depend on the map size set GameProperties.mapsize themselves and put it back to
 * 15 at their end.
 */
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Xunit;

public class PointTests {
	[Fact]
	public void NeighboursAreOneApartAndDistanceIsHexDistance() {
		// Each direction is one step long, and adding its negation gives zero.
		foreach (Point d in MapCtrl.D) {
			Assert.Equal(1, d.Length());
			Assert.Equal(Point.zero, d + (-d));
		}
		// (2, 1) to (-1, 1) is three hexes, and (1, 1) is two hexes from the origin.
		Assert.Equal(3, new Point(2, 1).Distance(new Point(-1, 1)));
		Assert.Equal(2, new Point(1, 1).Length());
	}

	[Fact]
	public void HexSurroundingIncludesItsCentreAndStopsAtTheMapEdge() {
		GameProperties.mapsize = 4;
		List<Point> inner = new List<Point>(Point.HexSurrounding(Point.zero, 1));
		// Radius 1 gives the centre plus its six neighbours, seven points in all.
		Assert.Equal(7, inner.Count);
		Assert.Contains(Point.zero, inner);
		List<Point> corner = new List<Point>(Point.HexSurrounding(new Point(3, 0), 1));
		// At (3, 0) on mapsize 4, only four of those seven points lie within length 3. A negative
		// radius gives none.
		Assert.Equal(4, corner.Count);
		Assert.All(corner, p => Assert.True(p.Length() <= 3));
		Assert.Empty(Point.HexSurrounding(Point.zero, -1));
		GameProperties.mapsize = 15;
	}

	[Fact]
	public void RoundingFromVector2FindsTheNearestHex() {
		Assert.Equal(new Point(1, 0), (Point)new Vector2(0.9999f, 0.0001f));
		Assert.Equal(new Point(-1, 2), (Point)new Vector2(-1.2f, 2.1f));
		// (0.4, 0.45) lands on (0, 1) rather than the origin. Floor of (0.5, -0.5) gives (0, -1).
		Assert.Equal(new Point(0, 1), (Point)new Vector2(0.4f, 0.45f));
		Assert.Equal(new Point(0, -1), Point.Floor(new Vector2(0.5f, -0.5f)));
	}

	[Fact]
	public void HexLoopCoversTheMapOnceRowByRow() {
		GameProperties.mapsize = 5;
		List<Point> all = new List<Point>(Point.HexLoop());
		// Mapsize 5 allows lengths up to 4, which gives 3 * 4 * 5 + 1 = 61 points. All are
		// distinct, the first is (-4, 0), and j steps by one within each value of i.
		Assert.Equal(3 * 4 * 5 + 1, all.Count);
		Assert.Equal(all.Count, new HashSet<Point>(all).Count);
		Assert.Equal(new Point(-4, 0), all[0]);
		for (int k = 1; k < all.Count; k++)
			Assert.True(all[k].i > all[k - 1].i || all[k].i == all[k - 1].i && all[k].j == all[k - 1].j + 1);
		GameProperties.mapsize = 15;
	}

	[Fact]
	public void BuffSaveAndLoadKeepsEveryField() {
		Buff b = new Buff { spell = Spells.curse, duration = 3, val = 1.5f, player = 1, spellLevel = 2, debuff = true, visibleByEnemy = false };
		MemoryStream m = new MemoryStream();
		b.save(new BinaryWriter(m));
		m.Position = 0;
		Buff c = Buff.load(new BinaryReader(m));
		// The reader must stop exactly at the end of the stream. caster and linkedTo come back
		// null.
		Assert.Equal(m.Length, m.Position);
		Assert.Equal((b.spell, b.duration, b.val, b.player, b.spellLevel, b.debuff, b.visibleByEnemy, (Unit)null, (Unit)null),
			(c.spell, c.duration, c.val, c.player, c.spellLevel, c.debuff, c.visibleByEnemy, c.caster, c.linkedTo));
	}
}
