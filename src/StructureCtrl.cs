/*
 * Places, tracks and saves structures on the hex map. The CreateStructure overloads end in one
 * that checks range and occupancy, spawns the prefab and registers the structure in the selector's
 * occupied grid before flattening its tile. GenerateFortresses is a coroutine that samples
 * fortress sites through goodSpot, levels cliffs around them and checks that they connect, then
 * builds one Fortress per player. saveGame and loadGame share one record layout per structure.
 */
using UnityEngine;
using System.IO;
using System.Collections;
using System.Collections.Generic;

public class StructureCtrl : MonoBehaviour {
	public Fortress[] fortress;
	public List<Structure> structures = new List<Structure>();
	public Structure selected;
	
	void Update() {
		UpdateProgress(false);
	}
	
	public bool CreateStructure(StructureType classID) {
		return CreateStructure(classID, GameCtrl.me.currentPlayer);
	}
	/// <summary>
	/// Searches outward from the player's fortress with findSpot. A result equal to the fortress
	/// point counts as no free spot, and then the final CreateStructure call is skipped.
	/// </summary>
	public bool CreateStructure(StructureType classID, int player) {
		Point origin = fortress[player].p;
		Point spot = GameCtrl.me.map.findSpot(origin, player);
		return (spot != origin && CreateStructure(classID, player, spot));
	}
	public bool CreateStructure(StructureType classID, int player, Point coord) {
		// Facing is one of the six hex directions in MapCtrl.D, picked at random.
		return CreateStructure(classID, player, coord, MapCtrl.D[Random.Range(0,6)]);
	}
	public bool CreateStructure(StructureType classID, int player, Point coord, Point dir) {
		
		print ("Making structure for " + player);
		
		if(coord.Length() > GameProperties.mapsize - 1) {
			return false;
		}
		if(GameCtrl.me.selector.isOccupied(coord)) {
			return false;
		}
		// store in 3D space
		Vector3 newpos = GameCtrl.me.map.HexPosition3D(coord, true);

		
		Quaternion newrot = Quaternion.LookRotation(MapCtrl.HexPosition(dir));
		
		GameObject structure = (GameObject) Instantiate(
			Resources.Load("Models/Structures/" + EntityStats.name(classID)
		      + (EntityStats.colored(classID) ? " " + GameProperties.colorNames[player] : "")),
			newpos, newrot);

		Structure ss = (Structure)structure.AddComponent(EntityStats.name(classID));
		ss.Init(coord, player, classID, dir);
		coord.setarr(GameCtrl.me.selector.occupied, ss);
		coord.index(GameCtrl.me.map.tilearray).flat = true;
		GameCtrl.me.map.SmoothHex(coord, 1);
		ss.addSight();
		return true;
	}
	public bool BuildFarm(int player, Point coord) {
		if(coord.Length() > GameProperties.mapsize - 1) {
			return false;
		}
		if(!GameCtrl.me.NeedGold(player, EntityStats.price(FortressUpgrades.farm))) {
			print("Not enough money for upgrade!");
			return false;
		}
		Tile t = coord.index(GameCtrl.me.map.tilearray);
		Buff b = new Buff();
		b.spell = Spells.farm;
		b.player = player;
		t.buffs.Add(b);
		Vector3 p = MapCtrl.HexPosition(coord);
		// The model is turned to one of six 60-degree steps and pushed 0.7 units from the tile
		// centre along that heading. It is then scaled by 0.7, parented to the tile and set to the
		// tile's height.
		Quaternion r = Quaternion.Euler(0,Random.Range(0, 6)*60,0);
		p += r*new Vector3(0, 0, 0.7f);
		p = GameCtrl.me.map.FixHeight(p, true);
		GameObject prefab = (GameObject) Instantiate(Resources.Load("Models/Structures/Farm"),
			p, r*Quaternion.Euler(-90, 0, 0));
		if(t.hasForest) {
			for(int i = 0; i < t.transform.childCount; i++) {
				Destroy(t.transform.GetChild(i).gameObject);
			}
		}
		prefab.transform.name = "farm";
		prefab.transform.localScale *= 0.7f;
		prefab.transform.parent = t.transform;
		prefab.transform.position = new Vector3(prefab.transform.position.x, t.height, prefab.transform.position.z);
		t.UpdateIllumination(GameCtrl.me.activePlayer);
		t.changeToFarm();
		// Each farm raises the player's unit cap by 25. The upgrade RPC goes out only when the
		// building player is the local active one.
		GameCtrl.me.unitcaps[player] += 25;
		if(GameProperties.networked && player == GameCtrl.me.activePlayer) {
			NetworkCtrl.me.networkView.RPC("upgrade", RPCMode.Others, (int)FortressUpgrades.farm, coord.i, coord.j, player);
		}
		return true;
	}
	public IEnumerator GenerateFortresses() {
		// generate fortress locations
		Point[] loc = new Point[GameProperties.nPlayers];
		// tries counts down from 100 to 0, which gives 101 attempts. Each failed attempt jumps to
		// impossibruh, decrements tries and samples every site again.
		int tries = 100;
		while(tries >= 0) {
			// The required path length between sites shrinks as tries falls. With mapsize 20 and
			// tries 100 it is (0.8 + Random.value) times 60, so between 48 and 108. At tries 0 it
			// is 0, and only the distance-3 and reachability checks can still reject.
			float threshold = (0.8f + Random.value)*tries*GameProperties.mapsize*0.03f;
			for(int i = 0; i < GameProperties.nPlayers; i++) {
				Point? pt = goodSpot();
				// If goodSpot finds no usable tile, the coroutine ends without building any
				// fortress.
				if(pt == null) { yield break; }
				loc[i] = (Point)pt;
				for(int j = 0; j < i; j++) {
					if(loc[j].Distance(loc[i]) < 3) {
						goto impossibruh;
					}
					Pathfinder pf = new Pathfinder(loc[j], loc[i],
						delegate(Point q, Point dq) { return GameCtrl.me.map.IsImpassable(q, dq)?0:1; });
					Point p = loc[j];
					int dist = pf.Move(ref p);
					if(dist <= threshold) {
						goto impossibruh;
					}
				}
			}
			// dig between untraversable gaps
			for(int i = 0; i < GameProperties.nPlayers; i++) {
				float maxDiff = 0;
				float pivot = loc[i].index(GameCtrl.me.map.tilearray).height;
				for(int j = 0; j < 6; j++) {
					float diff = Mathf.Abs(pivot - (loc[i]+MapCtrl.D[j]).index(GameCtrl.me.map.tilearray).height);
					if(diff > maxDiff) { maxDiff = diff; }
					diff = Mathf.Abs((loc[i]+MapCtrl.D[j]).index(GameCtrl.me.map.tilearray).height - (loc[i]+MapCtrl.D[(j+1)%6]).index(GameCtrl.me.map.tilearray).height);
					if(diff > maxDiff) { maxDiff = diff; }
				}
				// When any step around the site exceeds cliffHeight, every neighbour's offset from
				// the centre height is scaled by 0.999 * cliffHeight / maxDiff. This covers both
				// centre-to-neighbour steps and steps between adjacent neighbours. With centre 2,
				// neighbour 5, maxDiff 3 and cliffHeight 1, the neighbour drops to 2.999, and gaps
				// between neighbours shrink by the same factor.
				if(maxDiff > MapCtrl.cliffHeight) {
					for(int j = 0; j < 6; j++) {
						Tile t = (loc[i]+MapCtrl.D[j]).index(GameCtrl.me.map.tilearray);
						t.height = pivot + 0.999f*(t.height - pivot)*MapCtrl.cliffHeight/maxDiff;
					}
				}
			}
			// check for isolated spots
			for(int i = 0; i < GameProperties.nPlayers; i++) {
				for(int j = 0; j < i; j++) {
					Pathfinder pf = new Pathfinder(loc[j], loc[i],
						delegate(Point q, Point dq) { return GameCtrl.me.map.IsImpassable(q, dq)?0:1; });
					Point p = loc[j];
					int dist = pf.Move(ref p);
					if(dist == 0) { goto impossibruh; }
				}
			}
			// make the fortresses
			fortress = new Fortress[GameProperties.nPlayers];
			for(int i = 0; i < GameProperties.nPlayers; i++) {
				CreateStructure(StructureType.Fortress, i, loc[i]);
			}
			yield break;
			impossibruh:
			if(GameCtrl.checkpoint()) {
				yield return null;
			}
			tries--;
		}
	}
	Point? goodSpot() {
		// Draws up to 500 random points. The first one whose radius-1 surroundings hold no water
		// or mountain tile is returned; if none qualifies, the result is null.
		for(int i = 0; i < 500; i++) {
			Point q = Point.random(GameProperties.mapsize-2);
			bool good = true;
			foreach(Point r in Point.HexSurrounding(q, 1)) {
				Tile w = r.index(GameCtrl.me.map.tilearray);
				if(GameProperties.isWater(w.terrain) || w.hasMountain) {
					good = false;
					break;
				}
			}
			if(good) { return q; }
		}
		return null;
	}
	
	private void UpdateProgress(bool force) {
		if(selected != null) {
			GameCtrl.me.strGUI.hpBar.SetProgress(selected.curHealth, selected.health, force);
		}
	}
	
	public void Select(Structure structure) {
		// Assigns selected and hands it to the unit camera in one expression. It then refreshes
		// the health bar with force true, unlike the per-frame call with false.
		GameCtrl.me.unitCam.switchTarget(selected = structure);
		GameCtrl.me.selectionIcon.switchTargetStructure(structure);
		UpdateProgress(true);
	}
	
	// callback when the turn changes
	public void ChangeTurn(int oldCurrent, int oldActive) {
		foreach(Structure s in structures) {
			s.ChangeTurn(oldCurrent, oldActive);
		}
	}
	
	// savegames
	public void saveGame(BinaryWriter bw) {
		// Each record holds the point, a type byte, a player sbyte and the facing point, followed
		// by the structure's own data. loadGame reads the same order.
		bw.Write(structures.Count);
		foreach(Structure s in structures) {
			bw.Write(s.p);
			bw.Write((byte)s.structureID);
			bw.Write((sbyte)s.player);
			bw.Write(s.dir);
			s.save(bw, false);
		}
	}
	
	// load from savegame
	public IEnumerator loadGame(BinaryReader br) {
		int l = br.ReadInt32();
		structures = new List<Structure>(l);
		fortress = new Fortress[GameProperties.nPlayers];
		for(int i = 0; i < l; i++) {
			Point p = br.ReadPoint();
			StructureType classID = (StructureType)br.ReadByte();
			int player = br.ReadSByte();
			Point dir = br.ReadPoint();
			Vector3 startpos = GameCtrl.me.map.HexPosition3D(p, true);
			Quaternion rot = Quaternion.LookRotation(MapCtrl.HexPosition(dir));
			if(classID == StructureType.SiegeWalls) {
				// Rebuilt as Fortress.BuildWall makes a wall: its prefab on the edge, registered
				// under that edge instead of occupying the tile.
				GameObject go = (GameObject) Instantiate(Resources.Load("Models/Structures/Siege Walls"),
					GameCtrl.me.map.HexPosition3D((Vector2)p+0.5f*(Vector2)dir, true), rot);
				SiegeWalls wall = go.AddComponent<SiegeWalls>();
				wall.Init(p, player, dir);
				wall.FixPosition();
				wall.load(br);
				continue;
			}
			GameObject structure = (GameObject) Instantiate(
				Resources.Load("Models/Structures/" + EntityStats.name(classID)
			      + (EntityStats.colored(classID) ? " " + GameProperties.colorNames[player] : "")),
				startpos, rot);
			Structure ss = (Structure)structure.AddComponent(EntityStats.name(classID));
			ss.Init(p, player, classID, dir);
			p.setarr(GameCtrl.me.selector.occupied, ss);
			ss.load(br);
		}
		if(GameCtrl.checkpoint()) {
			yield return null;
		}
	}
}
