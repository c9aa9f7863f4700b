/*
 * Draws the ability bar for the selected unit and turns icon clicks or Ability hotkeys into
 * castSpell calls on the unit controller. ToggleAbilityMenu loads one icon per spell of the unit's
 * class and stores that count in abilityMenuIsOpen. drawGUI uses that count both as the open flag
 * and as the number of slots to draw.
 */
using UnityEngine;

public class AbilityFrameGUI : MonoBehaviour {
	
	private Texture2D abilityFrameTexture;
	private Texture2D[] abilityIcons = new Texture2D[4];
	private HoverText[] abilityDescriptions = new HoverText[4];
	
	/// <summary>
	/// Zero when the menu is closed; otherwise it holds the number of ability slots to draw.
	/// </summary>
	public int abilityMenuIsOpen = 0;
	
	private GUIStyle buttonStyle;
	void Start () {
		abilityFrameTexture = (Texture2D)Resources.Load("Textures/AbilityMenuOverlay");
		buttonStyle = new GUIStyle();
		buttonStyle.normal.background = (Texture2D)Resources.Load("Textures/AbilityIcons/highlight");
		buttonStyle.active.background = (Texture2D)Resources.Load("Textures/AbilityIcons/highlightDown");
		for(int i = 0; i < 4; i++) {
			abilityDescriptions[i] = new HoverText().InitAbilityDesc();
		}
	}
	
	/// <summary>
	/// Uses immediate-mode GUI calls, so it must run inside an OnGUI pass. Slot i sits at x = 208 +
	/// 70*i, 200 pixels above the screen bottom, so slot 2 lands at x 348.
	/// </summary>
	public void drawGUI () {
		if(abilityMenuIsOpen>0) {
			GUI.DrawTexture(new Rect(0, Screen.height-abilityFrameTexture.height, abilityFrameTexture.width, abilityFrameTexture.height),
				abilityFrameTexture);
			for(int i = 0; i < abilityMenuIsOpen; i++) {
				Rect abilityIconRect = new Rect(208+70*i, Screen.height - 200, 64, 64);
				if(abilityIcons[i] != null) {
					GUI.DrawTexture(abilityIconRect, abilityIcons[i]);
				}
				if(GUI.Button(abilityIconRect, "", buttonStyle)) {
					GameCtrl.me.units.castSpell(i);
				}
				abilityDescriptions[i].DisplayAbilityWindow(abilityIconRect, i);
			}
		}
	}
	void Update() {
		if(GameCtrl.me.units == null) {
			return;
		}
		Unit u = GameCtrl.me.units.selected;
		if(u == null) {
			return;
		}
		Spells[] spells = EntityStats.spells(u.classID);
		int num = spells.Length;
		for(int i = 0; i < num; i++) {
			// Hotkeys are the input buttons Ability0 up to one less than the number of spells of
			// the selected unit's class.
			if(Input.GetButtonDown("Ability"+i)) {
				GameCtrl.me.units.castSpell(i);
			}
		}
	}
	public void ToggleAbilityMenu(Unit sel) {
		if(abilityMenuIsOpen == 0) {
			Spells[] abilities = EntityStats.spells(sel.classID);
			abilityMenuIsOpen = abilities.Length;
			for(int i = 0; i < abilityMenuIsOpen; i++) {
				abilityIcons[i] = (Texture2D)Resources.Load("Textures/AbilityIcons/"+Abilities.textureName(abilities[i]));
				
			}
		}
		else {
			abilityMenuIsOpen = 0;
		}
	}
	public void closeAbilityMenu() {
		abilityMenuIsOpen = 0;
	}
}
