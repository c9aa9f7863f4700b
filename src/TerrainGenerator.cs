using UnityEngine;
using System.Collections;

/// <summary>
/// Builds the heights and terrain types of a new map from GameProperties.seed. Heights are Perlin
/// noise at each hex's world position, normalised to [0, 1]. Terrain types are cut by height so
/// that each type's share of the tiles follows the distribution, highest first: 0 is mountain and
/// the last is water. Tiles are numbered in Point.HexLoop() order.
/// </summary>
public class TerrainGenerator {
	// Noise frequency of the first octave per world unit; each further octave doubles the
	// frequency and halves the weight. With these values and terrainFactor 4, about one edge in
	// seven is a cliff on a mapsize 15 map.
	const float frequency = 0.04f;
	const int octaves = 2;

	/// <summary>
	/// Lower height bound of each terrain type, highest first. A height belongs to the first type
	/// whose bound it reaches. The last bound is the lowest height, which is sea level.
	/// </summary>
	public float[] terrainheight;
	int mapsize;
	float[] distribution;
	float[] heights;
	int[] terrain;

	public TerrainGenerator(int mapsize, float[] distribution) {
		this.mapsize = mapsize;
		this.distribution = distribution;
	}

	public IEnumerator Generate() {
		// Every peer builds the map itself, so all randomness from here on follows the seed.
		Random.seed = GameProperties.seed;
		int R = mapsize - 1;
		int n = 3 * R * (R + 1) + 1;
		heights = new float[n];
		terrain = new int[n];

		Vector2[] offset = new Vector2[octaves];
		for (int o = 0; o < octaves; o++)
			offset[o] = new Vector2(Random.Range(0f, 100f), Random.Range(0f, 100f));

		float min = float.MaxValue, max = float.MinValue;
		int count = 0;
		foreach (Point p in Point.HexLoop()) {
			Vector3 pos = MapCtrl.HexPosition(p);
			float h = 0, f = frequency, weight = 1;
			for (int o = 0; o < octaves; o++) {
				h += weight * Mathf.PerlinNoise(offset[o].x + f * pos.x, offset[o].y + f * pos.z);
				f *= 2;
				weight /= 2;
			}
			heights[count++] = h;
			min = Mathf.Min(min, h);
			max = Mathf.Max(max, h);
			if (p.j == 0 && GameCtrl.checkpoint("terrain " + p.i))
				yield return null;
		}
		for (int k = 0; k < n; k++)
			heights[k] = max > min ? (heights[k] - min) / (max - min) : 0;

		// Type t takes the next distribution[t] share of the tiles counted from the highest, and its
		// bound is the height of its lowest tile. A type with no tiles repeats the bound above it, so
		// no height picks it; at the top that bound is 1.1, above every height.
		float[] sorted = (float[])heights.Clone();
		System.Array.Sort(sorted);
		terrainheight = new float[distribution.Length];
		float share = 0;
		for (int t = 0; t < distribution.Length; t++) {
			share += distribution[t];
			int taken = t == distribution.Length - 1 ? n : Mathf.Min(n, Mathf.RoundToInt(share * n));
			terrainheight[t] = taken == 0 ? 1.1f : sorted[n - taken];
		}
		if (GameCtrl.checkpoint("terrain types"))
			yield return null;

		for (int k = 0; k < n; k++) {
			terrain[k] = terrainheight.Length - 1;
			for (int t = 0; t < terrainheight.Length; t++) {
				if (heights[k] >= terrainheight[t]) {
					terrain[k] = t;
					break;
				}
			}
		}
	}

	public int getTerrain(int index) {
		return terrain[index];
	}

	public float getHeight(int index) {
		return heights[index];
	}
}
