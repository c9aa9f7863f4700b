/*
 * Draws the active player's map frame, the day counter and an end-turn button shaped like an
 * hourglass. The button spins after FlipHourglass sets a one-second timer, which Update counts
 * down each frame. Clicking the button ends the turn only when no splash is up and it is the local
 * player's turn.
 */
using UnityEngine;

public class MapGUI : MonoBehaviour {

	public GUIStyle NextTurnButton;
	public GUIStyle text;
	
	HoverText nextTurnHoverText;
	public Texture2D[] mapFrame;
	public GameObject EndTurn;
	public float tm;
	
	void Start() {
		tm = 0;
		text = new GUIStyle();
		text.font = (Font)Resources.Load("Fonts/Apple Chancery");
		text.fontSize = 24;
		
		mapFrame = new Texture2D[GameProperties.nPlayers];
		// Frames are chosen per player by colour name and indexed later by activePlayer, so
		// nPlayers must match the length of colorNames.
		for(int i=0; i<GameProperties.nPlayers; i++) mapFrame[i] = (Texture2D)Resources.Load("Textures/MapFrame"+GameProperties.colorNames[i]);
		
		NextTurnButton = new GUIStyle();
		NextTurnButton.normal.background = (Texture2D)Resources.Load("Textures/NextTurnButton");
		NextTurnButton.active.background = (Texture2D)Resources.Load("Textures/NextTurnButtonActive");
		nextTurnHoverText = new HoverText().InitHover();
		nextTurnHoverText.text = "End Turn";
	}
	
	void OnGUI() {
		if(GameCtrl.me.loading) return;
		GUI.depth=3;
		int h = Screen.height;
		int w = Screen.width;
		
		GUI.DrawTexture(new Rect(w-460, h-467, 512, 512), mapFrame[GameCtrl.me.activePlayer]);
		//Draw the current day
		GUI.Label(new Rect(w-345, h-65, 100, 20), "Day: " + (GameCtrl.me.turn+1), text);
		
		Vector2 center = new Vector2(w-373,h-50);
		int lenx = 34;
		int leny = 50;
		Matrix4x4 savedMatrix = GUI.matrix;
		if(tm>0) {
			// The angle eases from 0 toward 180 degrees as tm falls; at tm = 0.5 it is 180 *
			// 0.5^2.3, about 36.5 degrees.
			GUIUtility.RotateAroundPivot(180f*Mathf.Pow(1-tm,2.3f), center);
		}
		if (GUI.Button(new Rect((int)(center.x-lenx/2),(int)(center.y-leny/2),lenx,leny), string.Empty, NextTurnButton)) {
			if(!GameCtrl.me.splashup) {
				if(GameCtrl.me.activePlayer!=GameCtrl.me.currentPlayer) {
					GameCtrl.me.msg.addMessage("It is not your turn");
				}
				else GameCtrl.me.ChangeTurn();
			}
		}
		// Restoring the matrix keeps the rotation confined to the button.
		GUI.matrix = savedMatrix;

		// The hotspot is set every frame and uses the unrotated rectangle.
		nextTurnHoverText.hotspot = new Rect((int)(center.x-lenx/2),(int)(center.y-leny/2),lenx,leny);
		nextTurnHoverText.Update(true);
	}
	void Update() {
		if(tm>0) tm-=Time.deltaTime;
	}
	public void FlipHourglass() {
		tm=1f;
	}
}
