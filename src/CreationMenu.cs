/*
 * Builds the fortress's pop-up creation list, either units to train or fortress upgrades to buy,
 * and acts on the row the player clicks. Another component decides when it opens or closes through
 * SetMenu. That component also calls DrawMenu each GUI pass, since this class has no OnGUI of its
 * own. The two open flags are never both set by SetMenu. The hover tooltips are built lazily and
 * kept per row index until SetMenu clears them.
 */
using UnityEngine;
using System.Collections.Generic;
public class CreationMenu : MonoBehaviour 
{
	public bool StructureCreationIsOpen;
	public bool UnitCreationIsOpen;
	bool hasRoom;
	GUIStyle text;
	GUIStyle buttonStyle;
	Texture2D bg,gold,whitepixel;
	/// <summary>
	/// One tooltip per menu row, matched by index to the row drawn at the same position; null means
	/// they must be rebuilt on the next draw.
	/// </summary>
	HoverText[] hovtext;
	
	//Unit order on menu:
	//0=conscript, 1=worker, 2=ranger, 3=marauder, 4=champion, 5=paladin, 6=warlock, 7=bloodmage, 8=highmage
	//dont forget to update unit order when you add another unit. 
	UnitClass[] uCls = new UnitClass[]{UnitClass.Conscript, UnitClass.Worker, UnitClass.Ranger, UnitClass.Marauder, UnitClass.Champion, UnitClass.Paladin, UnitClass.Warlock, UnitClass.Bloodmage, UnitClass.Highmage};

	// Use this for initialization
	void Start() 
	{
		text = new GUIStyle();
		text.font = (Font)Resources.Load("Fonts/Apple Chancery");
		text.fontSize = 18;
		
		bg = (Texture2D)Resources.Load("Textures/parchment");
		whitepixel = (Texture2D)Resources.Load("Textures/whitepixel");
		gold = (Texture2D)Resources.Load("Textures/gold");
		buttonStyle = new GUIStyle();
		buttonStyle.active.background = (Texture2D)Resources.Load("Textures/CreationGUIButtons/Active");
		buttonStyle.hover.background = (Texture2D)Resources.Load("Textures/CreationGUIButtons/Hover");
		
	}

	/// <summary>
	/// If the flags already match the request, it returns early; for example SetMenu(true, true)
	/// with only the unit menu open changes nothing. Opening one menu closes the other. Units open
	/// only when the map reports a free spot for the active player's fortress; otherwise both flags
	/// stay as they were. Closing touches only the named menu.
	/// </summary>
	public void SetMenu(bool isUnit, bool open) {
		if(UnitCreationIsOpen==(open&&isUnit) && StructureCreationIsOpen==(open&&!isUnit)) {
			return;
		}
		if(open) {
			if(isUnit) {
				if(!GameCtrl.me.map.hasSpot(GameCtrl.me.str.fortress[GameCtrl.me.activePlayer].p, GameCtrl.me.activePlayer)) {
					print("No spaces available to build "+(isUnit?"unit!":"structure!"));
				} else {
					StructureCreationIsOpen = false;
					UnitCreationIsOpen = true;
				}
			} else {
				StructureCreationIsOpen = true;
				UnitCreationIsOpen = false;
			}
		}
		else {
			if(isUnit) {
				UnitCreationIsOpen = false;
			} else {
				StructureCreationIsOpen = false;
			}
		}
		// Dropped so the next DrawMenu builds tooltips for the rows of whichever menu is now
		// showing.
		hovtext = null;
	}
	
	/// <summary>
	/// Returns the upgrades to list and, through openForFarm, the fortress-adjacent tiles a farm
	/// could go on.
	/// </summary>
	List<FortressUpgrades> available(out List<Point> openForFarm) {
		Fortress f = GameCtrl.me.str.fortress[GameCtrl.me.activePlayer];
		FortressUpgrades st = f.state;
		List<FortressUpgrades> result = new List<FortressUpgrades>();
		foreach (FortressUpgrades fu in System.Enum.GetValues(typeof(FortressUpgrades))) {
			// Treated as bit flags: an upgrade is offered only if some of its bits are missing
			// from the fortress state; if state already contains all of fu's bits, the masked
			// value equals fu and it is skipped.
			if(EntityStats.forFortress(fu) && (fu&st) != fu) result.Add(fu);
		}
		result.Add(FortressUpgrades.siegeWalls);
		result.Add(FortressUpgrades.boilingOil);
		openForFarm = new List<Point>();
		// Checks each offset in MapCtrl.D around the fortress; a tile qualifies if it has no
		// mountain, is not water and carries no farm buff for this player.
		foreach (Point p in MapCtrl.D) {
			Tile t = (f.p+p).index<Tile>(GameCtrl.me.map.tilearray);
			if(!t.hasMountain && !GameProperties.isWater(t.terrain) && !Abilities.hasBuff(t.buffs,Spells.farm,f.player)) {
				openForFarm.Add(f.p+p);
			}
		}
		// The farm row appears only when at least one tile qualifies, so the random pick in
		// DrawMenu never gets an empty list.
		if(openForFarm.Count>0) result.Add(FortressUpgrades.farm);
		return result;
	}
	
	public void DrawMenu() 
	{
		// Rows are 30 pixels high and start at y = 160, so four rows span 160 to 280.
		int yRel = 160;
		if(StructureCreationIsOpen || UnitCreationIsOpen) {
			List<FortressUpgrades> avails = null; List<Point> openForFarm = null;
			int num = StructureCreationIsOpen ? (avails=available(out openForFarm)).Count : uCls.Length;
			// The group clips the 370-pixel parchment to the rows actually shown, 30 * num high.
			GUI.BeginGroup(new Rect(66, yRel, 205, 30*num));
			GUI.DrawTexture(new Rect(0,0,205,370),bg);
			//drawing menu
			GUI.EndGroup();
			GUI.color = Color.black;
			// Dark rule along the bottom edge; with four rows it sits at 160 + 120 - 2 = 278.
			GUI.DrawTexture(new Rect(66,yRel+30*num-2,205,2),whitepixel);
			GUI.color = Color.white;
			// The array is sized on the first frame after a menu opens, and again when the row
			// count changes while it is open.
			if(hovtext==null || hovtext.Length!=num) hovtext = new HoverText[num];
			//There is some spaghetti code here to resolve units and upgrades
			if(StructureCreationIsOpen) {
				int c=0;
				foreach(FortressUpgrades uStr in avails) {
					Rect hp = new Rect(66, yRel, 205, 30);
					if(hovtext[c]==null) {
						hovtext[c] = new HoverText().InitHover();
						hovtext[c].hotspot = hp;
						hovtext[c].text = EntityStats.desc(uStr);
						hovtext[c].pos = new Vector2(270,185);
						hovtext[c].pad = new Vector2(40,20);
					}
					if (GUI.Button(hp, string.Empty, buttonStyle)) {
						// Wall upgrades need a target chosen on the map, so control passes to the
						// selector and the menu closes without buying anything here.
						if(EntityStats.has(uStr, FortressUpgrades.siegeWalls)) {
							if(GameProperties.networked && GameCtrl.me.activePlayer!=GameCtrl.me.currentPlayer) {
								GameCtrl.me.msg.addMessage("It is not your turn");
								return;
							}
							GameCtrl.me.selector.getWallTarget(uStr);
							StructureCreationIsOpen = false;
						} else if(uStr==FortressUpgrades.farm) {
							// Random.Range with integers excludes the upper bound, so any index
							// from 0 to Count - 1 can be chosen.
							GameCtrl.me.str.BuildFarm(GameCtrl.me.activePlayer, openForFarm[Random.Range(0,openForFarm.Count)]);
							StructureCreationIsOpen = false;
						}
						else if(GameCtrl.me.str.fortress[GameCtrl.me.activePlayer].Upgrade(uStr))
							StructureCreationIsOpen = false;
					}
					GUI.DrawTexture(new Rect(210, yRel+8, 16, 16), gold);
					GUI.Label(new Rect(72, yRel+3, 100, 27), EntityStats.name(uStr), text);
					GUI.Label(new Rect(230, yRel+3, 100, 27), EntityStats.price(uStr) + "", text);
					hovtext[c++].Update(true);
					yRel+=30;
				}
			} else {
				// Row c shows uCls[c], so the order of that array is the order on screen.
				for(int c=0; c<num; c++) {
					Rect hp = new Rect(66, yRel, 205, 30);
					if(hovtext[c]==null) {
						hovtext[c] = new HoverText().InitHover();
						hovtext[c].hotspot = hp;
						hovtext[c].text = EntityStats.desc(uCls[c]) + "\n Unit Upkeep: " + EntityStats.wheat(uCls[c]) + " Food";
						hovtext[c].pos = new Vector2(270,185);
						hovtext[c].pad = new Vector2(40,20);
					}
					if (GUI.Button(hp, string.Empty, buttonStyle)) {
						if(GameCtrl.me.activePlayer==GameCtrl.me.currentPlayer)
							GameCtrl.me.units.CreateUnit(uCls[c]);
						else {
							GameCtrl.me.msg.addMessage("It is not your turn");
						}
						// Closes whether or not a unit was created, including when it is another
						// player's turn.
						UnitCreationIsOpen = false;
					}
					GUI.DrawTexture(new Rect(215, yRel+8, 16, 16), gold);
					GUI.Label(new Rect(72, yRel+3, 100, 27), EntityStats.name(uCls[c]), text);
					GUI.Label(new Rect(235, yRel+3, 100, 27), EntityStats.price(uCls[c]) + "", text);
					hovtext[c].Update(true);
					yRel+=30;
				}
			}
		}
	}
}
