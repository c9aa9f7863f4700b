using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// An axial hex coordinate (i, j); the third cube coordinate is -i-j. The neighbours are the six
/// MapCtrl.D offsets, and the map is the hexagon of radius mapsize-1 around (0,0). Map arrays are
/// axial arrays of width 2*mapsize-1, with point (i, j) stored at [i+R, j+R].
/// </summary>
public struct Point : System.IEquatable<Point> {
	public static readonly Point zero = new Point(0, 0);

	public int i, j;

	public Point(int i, int j) {
		this.i = i;
		this.j = j;
	}

	/// <summary>
	/// Hex distance from the origin: the largest of |i|, |j| and |i+j|. For (2,-1) this is 2.
	/// </summary>
	public int Length() {
		return Mathf.Max(Mathf.Abs(i), Mathf.Max(Mathf.Abs(j), Mathf.Abs(i + j)));
	}

	public int Distance(Point o) {
		return (this - o).Length();
	}

	// The array's centre is taken from its width, so any axial array of odd width works.
	public T index<T>(T[,] arr) {
		int r = (arr.GetLength(0) - 1) / 2;
		return arr[i + r, j + r];
	}

	public void setarr<T>(T[,] arr, T v) {
		int r = (arr.GetLength(0) - 1) / 2;
		arr[i + r, j + r] = v;
	}

	/// <summary>
	/// A uniformly random point with Length() at most t. It draws from UnityEngine.Random only, so
	/// the same seed gives the same points on every peer.
	/// </summary>
	public static Point random(int t) {
		while (true) {
			Point p = new Point(Random.Range(-t, t + 1), Random.Range(-t, t + 1));
			if (p.Length() <= t)
				return p;
		}
	}

	/// <summary>
	/// Every point within distance r of c, c included, that lies on the map, in a fixed order. A
	/// negative r gives none.
	/// </summary>
	public static IEnumerable<Point> HexSurrounding(Point c, int r = 1) {
		int R = GameProperties.mapsize - 1;
		for (int di = -r; di <= r; di++) {
			for (int dj = Mathf.Max(-r, -r - di); dj <= Mathf.Min(r, r - di); dj++) {
				Point p = new Point(c.i + di, c.j + dj);
				if (p.Length() <= R)
					yield return p;
			}
		}
	}

	/// <summary>
	/// Every point of the map once, row by row in i and then by j. This order numbers the tiles for
	/// TerrainGenerator and the save file, so it must not change.
	/// </summary>
	public static IEnumerable<Point> HexLoop() {
		int R = GameProperties.mapsize - 1;
		for (int i = -R; i <= R; i++) {
			for (int j = Mathf.Max(-R, -R - i); j <= Mathf.Min(R, R - i); j++)
				yield return new Point(i, j);
		}
	}

	public static Point Floor(Vector2 v) {
		return new Point(Mathf.FloorToInt(v.x), Mathf.FloorToInt(v.y));
	}

	public static Point operator +(Point a, Point b) {
		return new Point(a.i + b.i, a.j + b.j);
	}

	public static Point operator -(Point a, Point b) {
		return new Point(a.i - b.i, a.j - b.j);
	}

	public static Point operator -(Point a) {
		return new Point(-a.i, -a.j);
	}

	public static bool operator ==(Point a, Point b) {
		return a.i == b.i && a.j == b.j;
	}

	public static bool operator !=(Point a, Point b) {
		return !(a == b);
	}

	// Axial coordinates as they are, not a world position; MapCtrl.HexPosition converts.
	public static implicit operator Vector2(Point p) {
		return new Vector2(p.i, p.j);
	}

	/// <summary>
	/// The hex containing v, by cube rounding: all three cube coordinates are rounded, and the one
	/// that moved most is rebuilt from the other two. Near-integer values such as 0.9999 give 1.
	/// </summary>
	public static explicit operator Point(Vector2 v) {
		float k = -v.x - v.y;
		int ri = Mathf.RoundToInt(v.x), rj = Mathf.RoundToInt(v.y), rk = Mathf.RoundToInt(k);
		float di = Mathf.Abs(ri - v.x), dj = Mathf.Abs(rj - v.y), dk = Mathf.Abs(rk - k);
		if (di > dj && di > dk)
			ri = -rj - rk;
		else if (dj > dk)
			rj = -ri - rk;
		return new Point(ri, rj);
	}

	public bool Equals(Point o) {
		return this == o;
	}

	public override bool Equals(object o) {
		return o is Point && this == (Point)o;
	}

	public override int GetHashCode() {
		// Distinct for every point with |j| below 3959, far beyond any map.
		return i * 7919 + j;
	}

	public override string ToString() {
		return "(" + i + ", " + j + ")";
	}
}
