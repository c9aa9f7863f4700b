/*
 * Builds and runs a hexagonal tile map in Unity: it loads terrain materials, takes terrain types
 * and heights from a TerrainGenerator, spawns one hex tile per map cell with trees or mountains,
 * and reshapes each tile mesh so heights blend across neighbors but stay stepped at cliffs. The
 * coroutines depend on one another's state: Init creates tilearray and hextex, NewGame creates the
 * generator and sea level, and GenerateMap and SmoothTerrain need both. All tiles live in
 * tilearray, reached through Point.index and setarr and walked in Point.HexLoop order. The rest
 * answers gameplay queries (passability, move cost, fog of war), animates sea, sun and moon each
 * frame, and saves or loads the map.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.IO;

public class MapCtrl : MonoBehaviour {
	/// <summary>
	/// Vertical spacing of hex rows in world units per tilesize; HexPosition multiplies by it and
	/// GetIJ divides by it.
	/// </summary>
	public const float SQRT32 = 0.86602540378444f;

	/// <summary>
	/// The six axial neighbor offsets; each has Length 1 under the Length measure below, and
	/// hasSpot and findSpot test them in this order.
	/// </summary>
	public static Point[] D = new Point[] {
		new Point( 1, 0),
		new Point( 0, 1),
		new Point(-1, 1),
		new Point(-1, 0),
		new Point( 0,-1),
		new Point( 1,-1),
	};
	/// <summary>
	/// Height gap between adjacent tiles above which HasCliff reports a cliff.
	/// </summary>
	public static float cliffHeight = 0.4f;
	public Tile[,] tilearray;
	public Material[][] hextex;
	public GameObject sea;
	public GameObject sun, moon;
	/// <summary>
	/// Height cutoffs copied from the generator; the last entry is the water height that sets
	/// sealevel, and it is written by saveGame.
	/// </summary>
	public float[] terrainCutoff;
	TerrainGenerator terrain=null;

	/*
	Hexagonal coordinate systems:
		transformations between continuum, centroids, and relative offsets
		there are many coordinates represented in terms of hexagons
			transformation into cartesian coordinates:
					i + 0.5*j -> i: R
				  0.86602540378444*j -> z: R
	*/

	public IEnumerator Init () {
		// A hex map of radius mapsize-1 needs 2*mapsize-1 cells per axis; for example, mapsize 5
		// gives a 9x9 array.
		int width = 2 * GameProperties.mapsize - 1;
		tilearray = new Tile[width, width];
		time = 0;
		hextex = new Material[GameProperties.textures.Length][];
		for (int i = 0; i < hextex.Length; i++) {
			hextex[i] = new Material[GameProperties.numPerTexture[i]];
			for (int j = 0; j < hextex[i].Length; j++) {
				hextex[i][j] = new Material(Shader.Find("Diffuse"));
				// Variant files are numbered from 1, so j = 0 loads the texture name followed by
				// "1".
				hextex[i][j].mainTexture = (Texture2D) Resources.Load("Textures/terrain/" +
						GameProperties.textures[i] + (j + 1));
			}
			// Yields a frame whenever GameCtrl.checkpoint asks for one, so loading can be spread
			// over frames.
			if (GameCtrl.checkpoint(null)) yield return null;
		}
	}

	public IEnumerator NewGame () {
		terrain = new TerrainGenerator (
			GameProperties.mapsize, GameProperties.distribution());
		yield return StartCoroutine(terrain.Generate());
		terrainCutoff = terrain.terrainheight;
		// Uses the same mapping as tile heights in GenerateMap (1.5 + terrainFactor * raw), so
		// water tiles sit exactly at sealevel.
		sealevel = 1.5f + GameProperties.terrainFactor * terrainCutoff[terrainCutoff.Length - 1];
	}

	public IEnumerator GenerateMap () {
		int count=0;
		// count indexes the generator's output in HexLoop order; saveGame and loadGame use that
		// same order.
		foreach (Point p in Point.HexLoop()){
			int terrainType = terrain.getTerrain(count);
			float perlinHeight;
			if (GameProperties.isWater(terrainType))
				perlinHeight = terrainCutoff[terrainCutoff.Length-1];//sea-level = sea-level token
			else
				perlinHeight = terrain.getHeight(count);
			float height = 1.5f + GameProperties.terrainFactor * perlinHeight;
			SpawnHex (p, terrainType, height);
			count++;
			// Offers a yield at most once per value of p.i, when p.j is 0.
			if (p.j == 0 && GameCtrl.checkpoint("spawnLoop " + p.i))
				yield return null;
		}
	}

	public void CreateTerrain() {
		GameObject terrainObj = (GameObject)Instantiate(Resources.Load("Models/Terrain"));
		Terrain t = terrainObj.GetComponent<Terrain>();
		// The terrain spans 2s in x and z, centered on the origin, and lies 2 units below sea
		// level.
		float s = 9 * GameProperties.mapsize;
		t.transform.position = new Vector3(-s, sealevel-2,-s);
		t.terrainData.size = new Vector3(2, 4, 2) * s;

		sea = GameObject.CreatePrimitive(PrimitiveType.Quad);
		sea.name = "Sea";
		sea.transform.localScale = new Vector3(20, 1, 20);
		sea.renderer.material = (Material)Resources.Load("Materials/seawater");
		int lm = LayerMask.NameToLayer("terrain");
		t.gameObject.layer = sea.layer = lm;

		sun = new GameObject("Sun", typeof(Light));
		sun.light.type = LightType.Directional;
		sun.light.shadows = LightShadows.Soft;
		sun.light.shadowSoftness = 6;
		sun.light.shadowSoftnessFade = 1;
		// Removes the MainMenu layer bit from the sun's culling mask; the & 31 keeps the shift
		// within 0..31.
		sun.light.cullingMask &= ~(1 << (LayerMask.NameToLayer("MainMenu") & 31));

		moon = new GameObject("Moon", typeof(Light));
		moon.transform.rotation = Quaternion.Euler(50, 90, 0);
		moon.light.type = LightType.Directional;
		moon.light.color = new Color(0.2f, 0.2f, 1);
		moon.light.cullingMask &= ~(1 << (LayerMask.NameToLayer("MainMenu") & 31));
	}

	float time;
	float sealevel;
	Vector2 waterVelocity;
	void Update(){
		if (GameCtrl.me.loading)
			return;

		if (!GameCtrl.me.paused) {
			time += Time.deltaTime;
			// The sea bobs between sealevel-0.41 and sealevel-0.01.
			sea.transform.position = (sealevel - 0.21f + 0.2f * Mathf.Sin(time)) * Vector3.up;
			// The += assigns the new main texture offset and passes it on, so the bump map scrolls
			// in step with it.
			sea.renderer.material.SetTextureOffset("_BumpMap",
				sea.renderer.material.mainTextureOffset += waterVelocity);
			// A damped random walk: small random kicks, with velocity shrinking by 0.01% per
			// frame.
			waterVelocity += 0.00007f * Random.insideUnitCircle;
			waterVelocity *= 0.9999f;
		}

		// time only advances while unpaused, so the day cycle freezes during a pause while lights
		// are still recomputed.
		float timeOfDay = Depths.timeOfDay(GameProperties.dayNight, time);
		timeOfDay %= 1;

		float daylight = 0;
		// Day is the first 60% of the cycle, and daylight is a clamped triangle: timeOfDay 0.05
		// gives 0.5, 0.1 to 0.5 give 1, and 0.55 gives 0.5. The sun pitch goes from 0 to 180
		// degrees over the day.
		bool daytime = timeOfDay < 0.6f;
		sun.light.enabled = daytime;
		if (daytime) {
			daylight = timeOfDay;
			if (timeOfDay > 0.3f)
				daylight = 0.6f - timeOfDay;
			daylight = Mathf.Min(daylight * 10, 1);
			sun.transform.rotation = Quaternion.Euler(timeOfDay * 300, 90, 0);
			sun.light.intensity = 0.55f * daylight;
		}

		RenderSettings.skybox.SetFloat("_Blend", 1 - daylight);
		float moonlight = 1 - daylight;
		// At night moonlight is 1 + sin(pi*(t-0.6)/0.4): 1 at t=0.6, 2 at t=0.8 and 1 again at
		// t=1, giving intensities of 0.1 to 0.2. At full day it is 0, so the moon is off.
		if (daylight == 0)
			moonlight += Mathf.Sin(Mathf.PI * (timeOfDay - 0.6f) / 0.4f);

		moon.light.enabled = moonlight > 0;
		if (moon.light.enabled)
			moon.light.intensity = 0.1f * moonlight;
	}

	void SpawnHex (Point p, int terrainType, float height) {
		GameObject spawn = (GameObject) Instantiate(Resources.Load("Models/Hex"),
				HexPosition(p), Quaternion.Euler(0, Random.Range(0, 6) * 60, 0));
		Tile tile = spawn.AddComponent<Tile>();
		tile.p = p;
		tile.terrain = terrainType;
		tile.flat = false;
		// smoothHeight starts at the raw height; SmoothHex eases it toward height.
		tile.smoothHeight = tile.height = height;
		tile.renderer.material = hextex[terrainType][Random.Range(0, hextex[terrainType].Length)];

		if (GameProperties.isForest(terrainType)) {
			tile.hasForest = true;
			// The integer Random.Range excludes its upper bound, so each forest tile gets 1 to 4
			// trees, each offset within a unit circle and scaled 4 to 10 times.
			int numTrees = Random.Range(1, 5);
			for (int i = 0; i < numTrees; i++) {
				GameObject tree = (GameObject) Instantiate(Resources.Load("Models/Terrain/Alder"),
					HexPosition(p), Quaternion.Euler(0, Random.Range(0, 6) * 60, 0));
				tree.transform.name="trees";
				tree.transform.parent = tile.transform;
				Vector2 loc = Random.insideUnitCircle;
				tree.transform.position += new Vector3(loc.x, 0, loc.y);
				tree.transform.localScale *= Random.Range(4f, 10f);
			}
		}
		if (GameProperties.isShrubland(terrainType)) {
			int numBushes = Random.Range(0, 0);
			for (int i = 0; i < numBushes; i++) {
				GameObject bush = (GameObject) Instantiate(Resources.Load("Models/Terrain/Bush3"),
					HexPosition(p), Quaternion.Euler(0, Random.Range(0, 5) * 60, 0));
				bush.transform.name="shrub";
				bush.transform.parent = tile.transform;
				Vector2 loc = Random.insideUnitCircle;
				bush.transform.position += new Vector3(loc.x, tile.height, loc.y);
				bush.transform.localScale *= Random.Range(4f, 10f);
			}

		}
		if (GameProperties.isMountain(terrainType)) {
			tile.hasMountain = true;
			// Picks model mountain1, mountain2 or mountain3, placed 0.1 above the tile surface.
			GameObject mountain = (GameObject) Instantiate(Resources.Load("Models/Terrain/mountain" + Random.Range(1, 4)),
				HexPosition(p), Quaternion.Euler(-90, 360 * Random.value, 0));
			mountain.transform.name="mountain";
			mountain.transform.parent = tile.transform;
			mountain.transform.position = new Vector3(
				mountain.transform.position.x, tile.height + 0.1f,
				mountain.transform.position.z);
		}

		spawn.transform.parent = transform;
		spawn.layer = LayerMask.NameToLayer("tile");

		// Stores the tile in the grid before Tile.Init runs.
		p.setarr(tilearray, tile);
		tile.Init();
	}

	/// <summary>
	/// Places num mines on random land tiles with no mountain and no occupant. It prefers points
	/// farther than a threshold from fortresses and from mines placed earlier in this call.
	/// </summary>
	public IEnumerator addMines(int num) {

		List<Point> currentMines = new List<Point>();
		if(GameCtrl.me.str.fortress != null)
			for(int i = 0; i < GameProperties.nPlayers; i++)
				currentMines.Add(GameCtrl.me.str.fortress[i].p);

		for(int i = 0; i < num; i++) {
			bool foundPoint = false;
			bool foundGoodPoint = false;//far away points are preferred
			int t = GameProperties.mapsize - 1;
			Point loc = Point.zero;
			Point subOptimal = Point.zero;

			for(int trynum = 0; trynum < 40; trynum++) {
				loc = Point.random(t);

				// The threshold shrinks with tries: try 0 gives 9 to 17, try 39 gives 1, so later
				// tries accept closer points.
				int threshold = (int)((40 - trynum) * 0.2f * (Random.value + 1)) + 1;

				Tile tile = loc.index<Tile>(GameCtrl.me.map.tilearray);
				if(!tile.hasMountain &&
						!GameProperties.isWater(tile.terrain) &&
						(loc.index<Entity>(GameCtrl.me.selector.occupied) == null)) {

					foundPoint = true;
					// Keeps the latest usable point as a fallback in case no distant point turns
					// up.
					subOptimal = loc;

					foundGoodPoint = true;
					foreach(Point m in currentMines) {
						if(m.Distance(loc) <= threshold) {
							foundGoodPoint = false;
							break;
						}
					}
					if(foundGoodPoint)
						break;
				}
				if(trynum % 10 == 9 && GameCtrl.checkpoint(null))
					yield return null;
			}
			// If 40 tries find no distant point, the last usable one is taken; if none was usable,
			// this mine is skipped.
			if(!foundGoodPoint && foundPoint)
				loc = subOptimal;

			if(foundPoint) {
				// Added to the list so later mines keep their distance from it; the owner passed
				// is -1.
				currentMines.Add(loc);
				GameCtrl.me.str.CreateStructure(StructureType.Mine, -1, loc); 
			}
		}

	}

	public IEnumerator SmoothTerrain () {
		foreach (Point p in Point.HexLoop()) {
			SmoothHex (p, 1);
			if (p.j == 0 && GameCtrl.checkpoint("smoothTerrain " + p.i))
				yield return null;
		}
	}

	/// <summary>
	/// Moves each top vertex (y above 0.1; base vertices stay) toward its smoothed position. ease 1
	/// snaps it fully, and smaller values blend only part of the way.
	/// </summary>
	public void SmoothHex (Point p, float ease = 1) {
		Tile tile = p.index<Tile>(tilearray);
		Mesh mesh = tile.GetComponent<MeshFilter>().mesh;
		Vector3[] verts = mesh.vertices;
		for (int i = 0; i < verts.Length; i++) {
			if (verts[i].y > 0.1f) {
				verts[i] += ease * (SmoothHexVertex(tile, tile.flat, verts[i]) - verts[i]);
			}
		}
		tile.smoothHeight += ease * (tile.height - tile.smoothHeight);
		mesh.vertices = verts;
		mesh.RecalculateBounds();
		mesh.RecalculateNormals();
		MeshCollider coll = tile.GetComponent<MeshCollider>();
		// Clearing sharedMesh first makes the collider take up the changed vertices.
		coll.sharedMesh = null;
		coll.sharedMesh = mesh;
		tile.postSmooth();
	}

	/// <summary>
	/// Only v.y changes: the vertex is mapped to a point loc whose interpolated height it takes.
	/// hij is a rotated, scaled frame where the tile's own boundary has Length 1; the corner at
	/// offset (1/3,1/3) maps to (1,-1) and the edge midpoint (0.5,0) to (0.5,-1). On flat tiles,
	/// inner vertices take the tile center's height.
	/// </summary>
	public Vector3 SmoothHexVertex (Tile tile, bool flat, Vector3 v, bool smooth = false) {
		//get the point of the vertex
		Point p = tile.p;
		//get the location of the vertex
		Vector2 loc = GetIJ (tile.transform.TransformPoint(v));
		//get the difference between the point and the vertex
		Vector2 dloc = loc - (Vector2) p;
		//transform to 'hex' coordinates
		Vector3 hloc = HexPosition(dloc);
		//rotate the local hex coords and convert them to 'ij'
		Vector2 hij = GetIJ(new Vector3(hloc.z, 0, -hloc.x) * 1.7320508f);

		float length = Length(hij);
		if (length < 0.99f && flat) {
			//flatten it if it is flat
			loc = loc - dloc;
		} else if (length > 0.01f) {
			//smooth the vertex based on hexagonal interpolation
			Vector2 d = (Vector2) ClosestEdge(hij);

			// Turns the edge direction d into the neighbor offset across that edge; for example,
			// d=(2,-1) gives v1=(0,1).
			Vector2 v1 = new Vector2(-d.x - 2 * d.y, 2 * d.x + d.y) / 3;
			Vector2 v1dloc = hij / length - d/2;
			float v1length = Length(v1dloc);
			bool v1cliff = HasCliff(p, (Point) v1);
			if (v1length < 0.01f) {
				// 'hex' coordinates were 1/3 towards one of the three
				// closest vertices, so the bounds are either flat or
				// cliffy; flatten it if it is test for a cliff
				if (v1cliff) {// dloc below cancels out smoothing
					loc = loc - dloc;
				} 
			} else {
				v1dloc = (d + 3 * v1dloc / v1length) / 2;
				Vector2 v2 = new Vector2(-v1dloc.x - 2 * v1dloc.y, 2 * v1dloc.x + v1dloc.y) / 3;
				bool v2cliff = HasCliff(p, (Point) v2);
				bool vcliff = HasCliff(p + (Point) v1, (Point)(v2 - v1));
				if (v1cliff && v2cliff) {
					// 'hex' coordinates were 1/2 towards one of three closest vertices
					// both bounds are cliffs and exactly one is open; flatten it
					loc = loc - dloc;
				} else if (v1cliff || (v2cliff && vcliff)) {
					// project 'cliffy' dimension of the hex
					// v1, v2, v0 points in origin's coordinate plane
					// first, get projected point
					Vector2 vertexPoint, planePoint;
					if (v2cliff) {//v1 is inside of a triangle (p, v1, v2)
						vertexPoint = v2 * 2 - v1;
						planePoint = v1;
					} else if (vcliff){//v0 is inside of a triangle (p, p + v1, p + v1 - v2)
						vertexPoint = v2 - 2 * v1;
						planePoint = v2;
					} else {
						vertexPoint = v1;
						planePoint = v1 + v2;
					}

					planePoint = new Vector2(planePoint.y, -planePoint.x);

					// planePoint was rotated 90 degrees, so it is now a normal. Subtracting along
					// vertexPoint removes the part of dloc along that normal, moving loc onto the
					// line through p along the unrotated planePoint.
					loc = loc - vertexPoint * Vector2.Dot(planePoint, dloc) / Vector2.Dot(planePoint, vertexPoint);
				}
				// else is already smoothed
			}
		} else {
			// vertex is exactly at center and is already smoothed
		}

		v.y = InterpolateHeight(loc, smooth);
		return v;
	}

	/// <summary>
	/// Sets every top vertex to one height; unlike SmoothHex, it leaves tile.height and
	/// smoothHeight unchanged and does not call postSmooth.
	/// </summary>
	public void FlattenHex (Point p, float height) {
		Tile tile = p.index<Tile>(tilearray);
		Mesh mesh = tile.GetComponent<MeshFilter>().mesh;
		Vector3[] verts = mesh.vertices;
		for (int i = 0; i < verts.Length; i++) {
			if (verts[i].y > 0.1f) { verts[i].y = height; }
		}
		mesh.vertices = verts;
		mesh.RecalculateBounds();
		mesh.RecalculateNormals();
		MeshCollider coll = tile.GetComponent<MeshCollider>();
		coll.sharedMesh = null;
		coll.sharedMesh = mesh;
	}

	/// <summary>
	/// Hex distance in axial coordinates; for example, (2,-1) gives 2 and (1,1) gives 2.
	/// </summary>
	public static float Length (Vector2 ij) {
		return Mathf.Max(new float[] {Mathf.Abs(ij.x), Mathf.Abs(ij.y), Mathf.Abs(ij.x + ij.y)});
	}

	/// <summary>
	/// Returns the doubled direction of the boundary edge that ij points toward. Ties go to the
	/// first match in the listed order, and zero is returned only if nothing matches.
	/// </summary>
	public static Point ClosestEdge (Vector2 ij) {
		float closestLength = Length(ij);
		if (Mathf.Approximately(closestLength, ij.x))
			return new Point (2, -1);
		else if (Mathf.Approximately(closestLength, -ij.x))
			return new Point (-2, 1);
		else if (Mathf.Approximately(closestLength, ij.y))
			return new Point (-1, 2);
		else if (Mathf.Approximately(closestLength, -ij.y))
			return new Point(1, -2);
		else if (Mathf.Approximately(closestLength, ij.x + ij.y))
			return new Point(1, 1);
		else if (Mathf.Approximately(closestLength, -ij.x - ij.y))
			return new Point(-1, -1);
		else
			return Point.zero;
	}

	/// <summary>
	/// Axial to world x,z; (0,1) becomes (0.5, 0, 0.866) times tilesize. GetIJ undoes this,
	/// ignoring y.
	/// </summary>
	public static Vector3 HexPosition (Vector2 ij) {
		return new Vector3(ij.x + ij.y / 2, 0, SQRT32 * ij.y) * GameProperties.tilesize;
	}
	public Vector3 HexPosition3D (Vector2 ij, bool smooth = true) {
		Vector3 pos = HexPosition(ij);
		pos.y = InterpolateHeight(ij, smooth);
		return pos;
	}

	/// <summary>
	/// A step that is not to a neighbor, or that starts or ends off the map, counts as a cliff, so
	/// map borders are always closed.
	/// </summary>
	public bool HasCliff (Point ij, Point dij) {
		if (dij.Length() != 1 || ij.Length() >= GameProperties.mapsize
				|| (ij + dij).Length () >= GameProperties.mapsize)
			return true;
		Tile p1 = ij.index<Tile>(tilearray);
		Tile p2 = (ij + dij).index<Tile>(tilearray);
		return Mathf.Abs(p1.height - p2.height) > MapCtrl.cliffHeight;
	}

	/// <summary>
	/// Also blocks water-to-land steps, mountains on either side, and walls not owned by play; with
	/// the default of -1, a wall blocks unless its owner is -1.
	/// </summary>
	public bool IsImpassable (Point ij, Point dij, int play = -1) {
		if (HasCliff(ij, dij))
			return true;
		//if water meets land, it's a cliff
		Tile p1 = ij.index<Tile>(tilearray);
		Tile p2 = (ij + dij).index<Tile>(tilearray);
		if (GameProperties.isWater(p1.terrain) != GameProperties.isWater(p2.terrain))
			return true;
		if (p1.hasMountain || p2.hasMountain)
			return true;
		bool edge;
		SiegeWalls walls = GameCtrl.me.selector.getWallBoth(ij, dij, out edge);
		return walls != null && walls.player != play;
	}

	public bool VisiblyImpassable (Point ij, Point dij, int play) {
		//returns false if they haven't seen the terrain here
		if (dij.Length() != 1 || ij.Length() >= GameProperties.mapsize
				|| (ij + dij).Length () >= GameProperties.mapsize)
			return true;
		// Under fog, unseen ground is reported passable, so route planning does not reveal hidden
		// terrain. Off-map steps are still blocked.
		if (GameProperties.fog) {
			if (!isRevealed(ij, play) || !isRevealed(ij + dij, play))
				return false;
		}
		return IsImpassable (ij, dij, play);
	}

	public int TileCost (Point p, Unit u) {
		if (p.Length() >= GameProperties.mapsize)
			return 0;
		int cost = GameProperties.tileCost(p.index<Tile>(tilearray).terrain);
		// A tile within 1 of a moated fortress not owned by u costs all of u's action points, or 5
		// when there is no unit. The first such fortress found decides the cost.
		foreach (Fortress f in GameCtrl.me.str.fortress)
			if ((u == null || f.player != u.player)
					&& f.p.Distance (p) <= 1 && EntityStats.has (f.state, FortressUpgrades.moat))
				return u == null? 5 : u.axnPoints;
		return cost;
	}

	public int VisibleTileCost (Point p, Unit u) {
		if (p.Length() >= GameProperties.mapsize)
			return 0;
		if (GameProperties.fog && !isRevealed (p, u.player))
			return 1;//they haven't seen it
		return TileCost(p, u);
	}

	public Vector2 GetIJ (Vector3 pos) {
		return new Vector2(pos.x - pos.z / SQRT32 / 2, pos.z / SQRT32) / GameProperties.tilesize;
	}

	public Point GetPoint (Vector3 pos) {
		return (Point)GetIJ(pos);
	}

	/// <summary>
	/// Clamps ij onto the hexagon Length &lt;= t by projecting it onto the nearest side or corner
	/// region. With t=4, (3,3) becomes (2,2), (5,-5) becomes (4,-4) and (5,0) becomes (4,0).
	/// </summary>
	public Vector2 HexagonClamp(Vector2 ij, float t) {
		float x = ij.x;
		float y = ij.y;
		//check if it's already within the hexagon
		if(Length(ij) <= t)
			return ij;
	
		//check edges
		if(x - y <= t && y - x <= t) {//clamp long sides
			if(x + y > 0)
				return new Vector2(x - y + t,  y - x + t)/2;
			else
				return new Vector2(x - y - t,  y - x - t)/2;
		}
		if(x + 2*y <= t && -x - 2*y <= t) {//clamp y = -x/2 sides
			if(x > 0)
				return new Vector2(t,  (x - t)/2 + y);
			else
				return new Vector2(-t, (x + t)/2 + y);
		}
		if(2*x + y <= t && -2*x - y <= t) {//clamp x = -y/2 sides
			if(y > 0)
				return new Vector2( (y - t)/2 + x, t);
			else
				return new Vector2( (y + t)/2 + x, -t);
		}

		//check vertices
		if(-x - 2 * y > t && 2 * x + y > t) {//peak
			return new Vector2(t, -t);
		}
		if(x + 2 * y > t && -2 * x - y > t) {//valley
			return new Vector2(-t, t);
		}
		if(-2 * x - y > t && x - y > t) {//corner left
			return new Vector2(0, -t);
		}
		if(2 * x + y > t && y - x > t) {//right
			return new Vector2(0, t);
		}
		if(-x - 2 * y > t && y - x > t) {//left
			return new Vector2(-t, 0);
		}
		if(x + 2 * y > t && x - y > t) {//corner right
			return new Vector2(t, 0);
		}

		//we've checked all 12 sections of the hex;
		return ij;
	}

	/// <summary>
	/// Clamps ij to the map, splits the unit cell at Floor(ij) into two triangles, and blends the
	/// three corner tiles' heights by barycentric weight. For example, d=(0.25,0.5) weights p by
	/// 0.25, p+px by 0.25 and p+py by 0.5. Corners off the map are dropped and the rest
	/// renormalized by wsum; with none left it returns 0.
	/// </summary>
	public float InterpolateHeight (Vector2 ij, bool smooth = true) {
		ij = HexagonClamp(ij, GameProperties.mapsize - 1);
		Point p = Point.Floor(ij);
		Vector2 d = ij - (Vector2) p;
		float w, h = 0, wsum = 0;
		Point px = new Point(1, 0), py = new Point(0, 1);
		System.Func<Point, float> height;
		if(smooth)
			height = delegate(Point pt) {return pt.index<Tile>(tilearray).smoothHeight; };
		else
			height = delegate(Point pt) {return pt.index<Tile>(tilearray).height; };
		if (d.x + d.y <= 1) {
			if (p.Length() < GameProperties.mapsize) {
				wsum += w = 1 - (d.x + d.y);
				h += w * height (p);
			}
			if ((p + px).Length() < GameProperties.mapsize) {
				wsum += w = d.x;
				h += w * height (p + px);
			}
			if ((p + py).Length() < GameProperties.mapsize) {
				wsum += w = d.y;
				h += w * height (p + py);
			}
		} else {
			if ((p + px + py).Length() < GameProperties.mapsize) {
				wsum += w = d.x + d.y - 1;
				h += w * height (p + px + py);
			}
			if ((p + px).Length() < GameProperties.mapsize) {
				wsum += w = 1 - d.y;
				h += w * height (p + px);
			}
			if ((p + py).Length() < GameProperties.mapsize) {
				wsum += w = 1 - d.x;
				h += w * height (p + py);
			}
		}
		return (wsum == 0)? 0: h/wsum;
	}

	public Vector3 FixHeight (Vector3 pos, bool smooth = true) {
		pos.y = InterpolateHeight(GetIJ(pos), smooth);
		return pos;
	}

	public void ChangeTurn(int oldCurrent, int oldActive) {
		foreach (Point p in Point.HexLoop())
			p.index<Tile>(tilearray).ChangeTurn(oldCurrent, oldActive);
	}

	//some fog-of-war helper methods
	public bool isRevealed (Point p, int player) {
		// Cells off the map are never revealed or illuminated.
		return p.Length() >= GameProperties.mapsize ? false : p.index<Tile>(tilearray).revealed[player];
	}

	public bool isIlluminated (Point p, int player) {
		return p.Length() >= GameProperties.mapsize ? false : p.index<Tile>(tilearray).illuminated[player] > 0;
	}

	/// <summary>
	/// illuminated is a per-player counter, so each Illuminate call needs a matching Deluminate.
	/// Only the 0-to-1 step refreshes the tile, and only for the active player; revealed stays true
	/// for good.
	/// </summary>
	public void Illuminate (Point p, int player) {
		p.index<Tile>(tilearray).revealed[player] = true;//revealed has no reverse of this
		if (p.index<Tile>(tilearray).illuminated[player]++ == 0)
			if (player == GameCtrl.me.activePlayer)
				p.index<Tile>(tilearray).UpdateIllumination(GameCtrl.me.activePlayer, false);
	}

	public void Deluminate (Point p, int player) {
		// Only the 1-to-0 step refreshes the tile, and only for the active player with fog on.
		if (p.index<Tile>(tilearray).illuminated[player]-- == 1)
			if (player == GameCtrl.me.activePlayer && GameProperties.fog)
				p.index<Tile>(tilearray).UpdateIllumination(GameCtrl.me.activePlayer, false);
	}

	/// <summary>
	/// Refreshes every tile for the new active player. Units show only on currently illuminated
	/// tiles, while structures show on any tile the player has ever revealed.
	/// </summary>
	public void applyFoW () {//at the beginning of each player's turn
		int play = GameCtrl.me.activePlayer;
		print ("applyFoW(" + play + ")");

		foreach (Point p in Point.HexLoop())
			p.index<Tile>(tilearray).UpdateIllumination(play, false);

		if (GameProperties.fog) {
			foreach (Unit u in GameCtrl.me.units.units)
				u.setVisible(isIlluminated (u.p, play));
			foreach (Structure s in GameCtrl.me.str.structures)
				s.setVisible(isRevealed(s.p, play));
		}
	}

	public bool hasSpot (Point loc, int play) {
		// The same test as findSpot, returning as soon as one free neighbor is found.
		foreach (Point p in D) {
			if (!IsImpassable (loc, p, play) && !GameCtrl.me.selector.isOccupied(loc + p))
				return true;
		}
		return false;
	}

	public Point findSpot (Point loc, int play) {
		List<Point> freeNeighbors = new List<Point>();
		foreach (Point p in D) {
			if (!IsImpassable (loc, p, play) && !GameCtrl.me.selector.isOccupied(loc + p))
				freeNeighbors.Add(loc + p);
		}
		// return loc if it is entirely surrounded
		if (freeNeighbors.Count == 0)
			return loc;
		// return any one of the free neighboring spaces
		return freeNeighbors[Random.Range(0, freeNeighbors.Count)];
	}

	public void saveGame (BinaryWriter bw) {
		// Layout: a count byte (so at most 255 cutoffs), the cutoffs, then each tile in HexLoop
		// order as a terrain byte, a height float and the tile's own data.
		bw.Write ((byte) terrainCutoff.Length);
		foreach (float f in terrainCutoff)
			bw.Write (f);

		foreach (Point p in Point.HexLoop()) {
			Tile t = p.index<Tile>(tilearray);
			bw.Write ((byte) t.terrain);
			bw.Write (t.height);
			t.save (bw);
		}
	}

	/// <summary>
	/// Reads the same layout that saveGame writes and recomputes sealevel as NewGame does.
	/// tilearray and hextex must already exist from Init. Tile rotations and tree placement are
	/// drawn again at random rather than restored.
	/// </summary>
	public IEnumerator loadGame (BinaryReader br) {
		terrainCutoff = new float[br.ReadByte()];
		for (int i = 0; i < terrainCutoff.Length; i++)
			terrainCutoff[i] = br.ReadSingle();
		sealevel = 1.5f + GameProperties.terrainFactor * terrainCutoff[terrainCutoff.Length - 1];

		foreach (Point p in Point.HexLoop()) {
			SpawnHex (p, br.ReadByte (), br.ReadSingle ());
			p.index<Tile>(tilearray).load(br);
			if (p.j == 0 && GameCtrl.checkpoint("load map " + p.i))
				yield return null;
		}
	}
}
