/*
 * Represents one hex of the map: terrain, height, per-player revealed flags and sight counters,
 * tile buffs and child models such as mountains, trees, farms, traps and random-buff markers.
 * UpdateIllumination picks a shading level for a player, and setIllumination applies it to
 * materials, shaders and child models, then refreshes the entities around the tile. Mouse events
 * go to the selector unless the game is paused. ChangeTurn applies tile buffs and resmooths
 * height, recalculateTerrain and postSmooth follow height changes, and save/load store flags,
 * reveals and buffs and rebuild buff models.
 */
using System.IO;
using System;
using System.Collections.Generic;
using UnityEngine;

public class Tile : MonoBehaviour {
	private static Shader diffuse, flatMult;
	
	/// <summary>
	/// Starts at -1, which is no real level, so the first setIllumination call always applies.
	/// </summary>
	private int illumination = -1;
	private Color semitrans = new Color(0, 0, 0, 0.8f), shadow = new Color(0.5f, 0.5f, 0.5f, 1);
	
	public Point p;
	public int terrain;
	public bool hasMountain, flat, hasForest;
	public float height, smoothHeight;
	public bool[] revealed;
	/// <summary>
	/// Sight counter per player; a tile counts as lit only while its count is above zero.
	/// </summary>
	public int[] illuminated;
	public List<Buff> buffs;
	private Texture tileTex;
	private Material tileMat;
	
	public void Init() {
		buffs = new List<Buff>();
		revealed = new bool[GameProperties.nPlayers];
		illuminated = new int[GameProperties.nPlayers];
		
		renderer.castShadows = false;
	}
	
		
	//Unity hook that is activated on mouseover
	void OnMouseOver() {
		// Clicked on with the mouse
		if(Input.GetMouseButtonDown(0))
			GameCtrl.me.selector.clicked(p, ClickType.LEFT);
		else if (Input.GetMouseButtonDown(1)) 
			GameCtrl.me.selector.clicked(p, ClickType.RIGHT);
	}
	
	void OnMouseEnter () {
		if (GameCtrl.me.paused) return;
		GameCtrl.me.selector.clicked(p, ClickType.ENTER);
	}
	
	void OnMouseExit () {
		if (GameCtrl.me.paused) return;
		GameCtrl.me.selector.clicked(p, ClickType.EXIT);
	}
	
	/// <summary>
	/// Level 0 means never seen, 1 means seen before but not lit now, and 2 means lit; with fog off
	/// every tile is level 2.
	/// </summary>
	public int UpdateIllumination(int player, bool force=false) {
		// calculate correct shadedness
		if(GameProperties.fog && illuminated[player] <= 0) {
			if(revealed[player]) {
				return setIllumination(1, force);
			} else {
				return setIllumination(0, force);
			}
		}
		return setIllumination(2, force);
	}
	
	private int setIllumination(int level, bool force=false) {
		// apply correct shadedness
		if(!force && illumination == level) return level;
		illumination = level;
		switch(level) {
			case 0:
				renderer.material.SetColor("_Color", Color.black);
				Entity.setVisible(transform, true);
				if (diffuse == null) diffuse = Shader.Find("Diffuse");
				renderer.material.shader = diffuse;
				// Unseen water is moved back under the map at height 0, undoing the placement
				// level 1 gives it.
				if (GameProperties.isWater(terrain)) {
					transform.parent = GameCtrl.me.map.transform;
					transform.localScale = Vector3.one;
					Vector3 vect = transform.position;
					vect.y = 0;
					transform.position = vect;
				}
				foreach (Transform child in transform) {
					switch (child.name) {
						case "mountain":
						case "trap":
						case "farm":
						case "trees":
						case "RB":
							Entity.setVisible(child, false);
							break;
					}
				}
				toggleFire(false);
				toggleSparkles(false);
				break;
			case 1:
				Entity.setVisible(transform, true);
				foreach(Transform child in transform) {
					switch(child.name) {
						case "mountain":
						case "farm":
						case "trees":
						case "RB":
							Entity.setVisible(child, true, shadow);
							break;
						case "trap":
							// only visible if it's your trap
							Buff trap = Abilities.getBuff(buffs, Spells.setTrap);
							// Another player's trap is hidden; a tile without a trap buff shows
							// the model if one is present.
							if (trap != null && trap.player != GameCtrl.me.currentPlayer)
								Entity.setVisible(child, false);
							else
								Entity.setVisible(child, true, shadow);
							break;
					}
				}
				// make the terrain semi-transparent
				if(GameProperties.isWater(terrain)) {
					if (flatMult == null) flatMult = Shader.Find("Transparent/Diffuse");
					renderer.material.shader = flatMult;
					renderer.material.SetColor("_Color", semitrans);
					// Revealed water becomes a tinted transparent sheet under the sea object, and
					// its x and z scale are divided by the parent's to keep the hex footprint.
					transform.parent = GameCtrl.me.map.sea.transform;
					Vector3 parentScale = transform.parent.localScale;
					transform.localScale = new Vector3(1/parentScale.x, 0/parentScale.y, 1/parentScale.z);
					Vector3 pos = transform.localPosition;
					pos.y = 0.005f;
					transform.localPosition = pos;
				} else {
					renderer.material.SetColor("_Color", shadow);
				}
				toggleFire(false);
				toggleSparkles(false);
				break;
			case 2:
				if(GameProperties.isWater(terrain)) {
					// Lit water is hidden entirely, leaving only the sea surface visible.
					renderer.enabled = false;
				} else {
					Entity.setVisible(transform, true, Color.white);
					foreach(Transform child in transform) {
						switch(child.name) {
							case "mountain":
							case "farm":
							case "trees":
							case "RB":
								// everyone can see these
								Entity.setVisible(child, true, Color.white);
								break;
							case "trap":
								// only visible if it's your trap
								Buff trap = Abilities.getBuff(buffs, Spells.setTrap);
								if (trap != null && trap.player != GameCtrl.me.currentPlayer)
									Entity.setVisible(child, false);
								else
									Entity.setVisible(child, true, Color.white);
								break;
						}
					}
				}
				// Fire and sparkle effects run only at level 2; levels 0 and 1 turn them off.
				if (buffs != null && Abilities.hasBuff(buffs, Spells.setAblaze))
	               	toggleFire(true);
				if (buffs != null && Abilities.hasBuff(buffs, Spells.sanctify))
	                toggleSparkles(true);
				break;
		}
		
		// Each entity found by the selector at this tile plus each radius-1 offset rechecks its
		// visibility, since entity visibility follows the map's reveal state.
		foreach (Point sp in Point.HexSurrounding(Point.zero, 1)) {
			Entity e = GameCtrl.me.selector.getObjectAt(p, sp);
			if (e != null)
				e.setVisible();
		}
		return level;
	}
	
	public void destroyTrap() {
		GameObject trap = transform.Find("trap").gameObject;
		
		trap.animation["Activate"].wrapMode = WrapMode.ClampForever;
		trap.animation.Play("Activate");
	}
	
	public void changeToFarm() {
		// farmland
		renderer.material.mainTexture = (Texture2D) Resources.Load("Textures/Terrain/Farm" + UnityEngine.Random.Range(1, 7));
	}
	
	public void destroyRB() {
		GameObject RB = transform.Find("RB").gameObject;
		Destroy(RB);
	}
	
	public void ChangeTurn(int oldCurrent, int oldActive) {
		//If there is no unit occupied, set unit to null, else set unit to unit
		
		if (p.index<Entity>(GameCtrl.me.selector.occupied) is Unit) {
			// A Unit in the occupied cell receives the tile's buffs; otherwise the buffs are
			// applied with no unit.
			Abilities.applyTileBuffs((Unit)p.index<Entity>(GameCtrl.me.selector.occupied), this);
		} else {
			Abilities.applyTileBuffs(null, this);
		}
			
			
		if(!Abilities.hasBuff(buffs, Spells.setAblaze))
			toggleFire(false);
		
	
		if(!Abilities.hasBuff(buffs, Spells.sanctify))
			toggleSparkles(false);

		// The small tolerance avoids resmoothing when the heights differ only by float rounding.
		if(Mathf.Abs(smoothHeight - height) > 0.00001)
			GameCtrl.me.map.SmoothHex(p, 1);
			
	}
	
	public void toggleFire(bool val) {
		Transform fire = transform.Find("setAblazePF");
		if (fire != null)
			foreach(Transform child in fire) {
				// Uses the legacy particleEmitter on each child of the fire object, so those
				// children must have one.
				child.particleEmitter.emit = val;
			}
	}
	
	public void toggleSparkles(bool val) {
		Transform sparkles = transform.Find("sanctifyPS");
		if (sparkles != null) {
			ParticleSystem ps = sparkles.particleSystem;
			if (val)
				ps.Play();
			else
				ps.Stop();
		}
	}
		
	public void recalculateTerrain() {
		float[] terrainCutoff = GameCtrl.me.map.terrainCutoff;
		for(int t = 0; t < terrainCutoff.Length; t++) {
			// The first index whose threshold the height reaches wins, so the array's order
			// decides the result; if none is reached the terrain stays as it was.
			if(height >= 1.5f + GameProperties.terrainFactor * terrainCutoff[t]) {
					if (terrain != t) {
						terrain = t;
						renderer.material = GameCtrl.me.map.hextex[t][UnityEngine.Random.Range(0, GameProperties.numPerTexture[t])];
					}
				break;
			}
		}
		// update shading
		UpdateIllumination(GameCtrl.me.activePlayer, true);
	}
	
	public void postSmooth() {
		Vector3 pos = transform.position;
		pos.y = smoothHeight;
		// Flat tiles lose their forest, so the tree model below is destroyed.
		if(flat) hasForest = false;
		
		foreach(Transform child in transform) {
			switch(child.name) {
				case "setAblazePF":
				case "sanctifyPS":
				case "farm":
				case "mountain":
					// These children sit on the smoothed surface; trap and RB are raised slightly
					// above it.
					child.position = pos;
					break;
				case "trees":
					if(!hasForest) {
						Destroy(child.gameObject);
					} else {
						// fix height
						child.position = GameCtrl.me.map.FixHeight(child.position, true);
					}
					break;
				case "trap":
					child.position = pos + Vector3.up * 0.1f;
					break;
				case "RB":
					child.position = pos + Vector3.up * 0.2f;
					break;
			}
		}
		foreach(Point pp in Point.HexSurrounding(Point.zero, 1)) {
			Entity e = GameCtrl.me.selector.getObjectAt(p, pp);
			if(e != null) {
				e.FixPosition();
			}
		}
	}
	
	// Serialization
	public void save(BinaryWriter bw) {
		// Packs the two flags into one byte: a mountain alone gives 1, flat alone gives 2 and both
		// give 3.
		bw.Write((byte)((hasMountain ? 1 : 0) + (flat ? 2 : 0)));
		foreach(bool b in revealed)
			bw.Write(b);
		// The count is stored in one byte, and load reads it back the same way.
		bw.Write((byte)buffs.Count);
		foreach (Buff b in buffs) {
			b.save(bw);
		}
	}
	public void load(BinaryReader br) {
		byte specials = br.ReadByte();
		hasMountain = (specials & 1) != 0;
		flat = (specials & 2) != 0;
		
		revealed = new bool[GameProperties.nPlayers];
		for(int i = 0; i < GameProperties.nPlayers; i++)
			revealed[i] = br.ReadBoolean();
		// Sight counters are not saved and start at zero, so sight must be relit after loading.
		illuminated = new int[GameProperties.nPlayers];
		
		int count = br.ReadByte();
		buffs = new List<Buff>(count);
		for (int i = 0; i < count; i++) {
			Buff b = Buff.load(br);
			buffs.Add(b);
			// A buff whose texture name starts with "RB" gets the random-buff marker model under
			// the tile.
			if (Abilities.textureName(b.spell).StartsWith("RB")) {
				// instantiate a RB
				GameObject r = (GameObject) Instantiate(Resources.Load("Models/RandomBuff"), MapCtrl.HexPosition((Vector2)p), Quaternion.identity);
				r.transform.name = "RB";
				r.transform.parent = transform;
			}
			// The trap model is not saved either; turn changes look it up under the tile. As when
			// set, it is hidden unless it belongs to the active player.
			if (b.spell == Spells.setTrap) {
				GameObject r = (GameObject) Instantiate(Resources.Load("Models/Beartrap"), MapCtrl.HexPosition((Vector2)p), Quaternion.identity);
				r.transform.name = "trap";
				r.transform.parent = transform;
				if (b.player != GameCtrl.me.activePlayer)
					Entity.setVisible(r.transform, false);
			}
			// Nor is the farm model that BuildFarm makes.
			if (b.spell == Spells.farm) {
				GameObject r = (GameObject) Instantiate(Resources.Load("Models/Structures/Farm"), MapCtrl.HexPosition((Vector2)p), Quaternion.Euler(-90, 0, 0));
				r.transform.name = "farm";
				r.transform.localScale *= 0.7f;
				r.transform.parent = transform;
			}
		}
	}
}
