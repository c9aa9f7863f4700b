/*
 * Draws the fortress panel with its gold and population readouts and the two buttons that toggle
 * the unit and upgrade menus. Keyboard shortcuts toggle the same menus. The panel also drives the
 * CreationMenu's drawing. Buttons are greyed out under the same conditions that make the shortcuts
 * post a message instead.
 */
using UnityEngine;


public class FortressGUI :MonoBehaviour
{
	public CreationMenu menus;
	GUIStyle unitButton;
	GUIStyle upgradeButton;
	GUIStyle text;
	HoverText unitHoverText;
	HoverText upgradeHoverText;
	Texture2D fortressFrame1, fortressFrame2;
	public bool IsBlueTeam = true;
	
	/// <summary>
	/// The hover hotspots match the 40-pixel button rectangles used in OnGUI.
	/// </summary>
	void Start() 
	{
		unitButton = new GUIStyle();
		upgradeButton = new GUIStyle();
		text = new GUIStyle();
		text.font = (Font)Resources.Load("Fonts/Apple Chancery");
		text.fontSize = 24;
		fortressFrame1 = (Texture2D)Resources.Load("Textures/FortressFrame1");
		fortressFrame2 = (Texture2D)Resources.Load("Textures/FortressFrame2");

			unitButton.normal.background = (Texture2D)Resources.Load("Textures/buttons/UnitsButtonUp");
			unitButton.active.background = (Texture2D)Resources.Load("Textures/buttons/UnitsButtonDown");
			unitHoverText = new HoverText().InitHover();
			unitHoverText.text = "Train Units (T)";
			unitHoverText.hotspot = new Rect(5f , 225f, 40f, 40f);
			upgradeHoverText = new HoverText().InitHover();
			upgradeHoverText.text = "Upgrade Fortress (U)";
			upgradeHoverText.hotspot = new Rect(5f , 175f, 40f, 40f);

			
			
			upgradeButton.normal.background = (Texture2D)Resources.Load("Textures/buttons/UpgradesButtonUp");
			upgradeButton.active.background = (Texture2D)Resources.Load("Textures/buttons/UpgradesButtonDown");

	}

	void OnGUI() 
	{
		// Nothing is drawn until loading finishes and fortresses exist, since the active player's
		// fortress is read next.
		if(GameCtrl.me.loading || GameCtrl.me.str.fortress==null) return;
		Fortress fort = GameCtrl.me.str.fortress[GameCtrl.me.activePlayer];
		GUI.depth=3;
			GUI.DrawTexture(new Rect(69,160, 54, 56),fortressFrame2);

		// The menu is drawn between the two frame textures, so FortressFrame1 is layered over it.
		menus.DrawMenu();
		
		GUI.DrawTexture(new Rect(0,0,441,303), fortressFrame1);
		
		//if the button is unavailable, recolor it gray
		if (GameCtrl.me.splashup || !GameCtrl.me.map.hasSpot(fort.p, GameCtrl.me.activePlayer)) {
			GUI.color = GameProperties.uiNull;
			GUI.DrawTexture (new Rect(5f , 225f, 40f, 40f), unitButton.normal.background);
		} else {
			GUI.color = GameCtrl.me.getCurColor();
			if (GUI.Button (new Rect(5f,225f,40f,40f), string.Empty, unitButton)) {
				// Passing the negated flag toggles the menu: a click closes it if it is open and
				// opens it otherwise.
				menus.SetMenu(true, !menus.UnitCreationIsOpen);
			}
		}
		if (GameCtrl.me.splashup || fort.upgradedToday) {
			GUI.color = GameProperties.uiNull;
			GUI.DrawTexture(new Rect(5f , 175f, 40f, 40f), upgradeButton.normal.background);
		} else {
			GUI.color = GameCtrl.me.getCurColor();
			if (GUI.Button (new Rect(5f,175f,40f,40f), string.Empty, upgradeButton)) {
				menus.SetMenu(false, !menus.StructureCreationIsOpen);
			}
		}
		if (!GameCtrl.me.splashup) {
			GUI.Label(new Rect( 350 , 65 , 100, 20), GameCtrl.me.unitpops[GameCtrl.me.activePlayer]+"/"+GameCtrl.me.unitcaps[GameCtrl.me.activePlayer], text);
			GUI.Label(new Rect( 350 , 10 , 100, 20), GameCtrl.me.gold[GameCtrl.me.activePlayer] + "", text);
		}
		GUI.color = Color.white;
		bool buttonsAreActive = true;
		// Each Update result feeds the next one. Whenever the unit tooltip's Update returns true,
		// the upgrade tooltip is passed false.
		buttonsAreActive = !unitHoverText.Update(buttonsAreActive);
		buttonsAreActive = !upgradeHoverText.Update(buttonsAreActive);
	}
	
	
	void Update()
	{
		// Gated on the same conditions as OnGUI, plus the splash screen, before any input is read.
		if(GameCtrl.me.splashup || GameCtrl.me.loading || GameCtrl.me.str.fortress==null) return;
        // "Upgrade" and "Train" are Input Manager button names; the shortcuts repeat the buttons'
        // checks but post a message when blocked.
        if(Input.GetButtonDown("Upgrade")) {
			if(GameCtrl.me.str.fortress[GameCtrl.me.activePlayer].upgradedToday) {
				GameCtrl.me.msg.addMessage("You have already upgraded the fortress today.");
			} else {
				menus.SetMenu(false, !menus.StructureCreationIsOpen);
			}
        } else if(Input.GetButtonDown("Train")) {
			if(!GameCtrl.me.map.hasSpot(GameCtrl.me.str.fortress[GameCtrl.me.activePlayer].p, GameCtrl.me.activePlayer)) {
				GameCtrl.me.msg.addMessage("There is no space to place a unit.");
			} else {
				menus.SetMenu(true, !menus.UnitCreationIsOpen);
			}
        }
	}
}
