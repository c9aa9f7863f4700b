/*
 * Draws the pause overlay and the end-of-game banner with IMGUI, and reads Escape and any-key
 * input to open, close or leave them. Four timers (whole menu, root, options, save) rise while
 * their panel is shown and fall otherwise. Each item's vertical offset and alpha come from one of
 * those timers through getFade. Button handlers call resetT before changing the open flags, so the
 * panel being left fades from 1 and the new one climbs from 0. Closing the whole menu is deferred:
 * an exitCallback is stored and runs once menuOpenT has fallen to zero, so the fade-out finishes
 * first. EndGame marks players dead and sets win once one is left, which replaces the menu with
 * the banner.
 */
using UnityEngine;

//
//	In charge of rendering the UI for the pause menu
//

public class PauseGUI : MonoBehaviour {

    GameCtrl gc;

    public bool menuOpen, pauseOptionsMenuOpen;
    System.Action exitCallback;
    bool saving;

    /// <summary>
    /// Animation timers in seconds. Each rises by deltaTime while its panel is shown and falls
    /// while hidden, and a panel is drawn only while its timer is above zero. None is clamped at
    /// the top, and only menuOpenT is clamped at zero.
    /// </summary>
    float menuOpenT, rootOpenT, optionsOpenT, savingOpenT;
    /// <summary>
    /// Time.time of the last OnGUI pass that advanced the timers; starting at -1 makes the very
    /// first pass count.
    /// </summary>
    float timersTime = -1;

    /// <summary>
    /// lastSaveName caches the name last checked against existing saves, so willOverwriteSave runs
    /// only when the text field changes; saveExists holds that result.
    /// </summary>
    string saveName = "Save title", lastSaveName;
    bool saveExists;
    public static readonly string[] musicVolumeLevels = new string[] { "Mute", "Low", "Medium", "High", "Deafening" };
    /// <summary>
    /// Steps match musicVolumeLevels one to one. Effect and voice volumes reuse the same steps and
    /// labels, and index maps any stored volume back to the nearest step.
    /// </summary>
    public static readonly float[] musicVolumes = new float[5] { 0f, 0.1f, 0.3f, 0.6f, 1 };
    public static readonly string[] sensitivityLevels = new string[] { "Sloth", "Standard", "Twitchy" };
    public static int camSenseIndex = 1;

    GameObject game_controller;

    bool[] dead;
    /// <summary>
    /// Index of the winning player, or -1 while play goes on. Any other value switches OnGUI to the
    /// banner and makes Update load the main menu on any key.
    /// </summary>
    int win = -1;

    Texture2D whitepixel;
    Texture2D victory, gameMenu;

    GUIStyle text, saveStyle;

    void Start() {

        dead = new bool[GameProperties.nPlayers];

        whitepixel = (Texture2D)Resources.Load("Textures/whitepixel");
        whitepixel.wrapMode = TextureWrapMode.Repeat;

        saveStyle = new GUIStyle();

        text = new GUIStyle();
        text.alignment = TextAnchor.MiddleCenter;
        saveStyle.font = text.font = (Font)Resources.Load("Fonts/Seagram tfb");
        text.fontSize = 30;
		saveStyle.fontSize = 20;
        saveStyle.normal.background = null;

        gameMenu = (Texture2D)Resources.Load("Textures/GameMenu");

    }


    void OnGUI() {

        GUI.depth = 1;

        if( win != -1 ) {

            // The banner is loaded on the first frame after a win and then kept. The local player
            // sees Victory when they are the winner and Defeat otherwise, suffixed with the
            // winner's colour name.
            if(victory == null) {

                if(GameCtrl.me.activePlayer == win) {
                    
                    victory = (Texture2D)Resources.Load("Textures/Victory" + GameProperties.colorNames[win]);

                } else {

                    victory = (Texture2D)Resources.Load("Textures/Defeat" + GameProperties.colorNames[win]);

                }

            }

            // The banner is full width, with a height of a quarter of the screen width, centred
            // vertically: on 1920x1080, winWidth is 480 and the top edge is (1080-480)/2 = 300.
            int winWidth = Screen.width/4;
            int winHeight = (Screen.height- winWidth)/2;

			GUI.DrawTexture(new Rect(0,winHeight,Screen.width,winWidth), victory);

        } else if( GameCtrl.me.paused ) {

            // The root panel counts as open only while the menu is open and neither sub-panel is;
            // this flag drives both its timer and whether its buttons respond.
            bool openRoot = menuOpen && !pauseOptionsMenuOpen && !saving;    
			// OnGUI runs several times a frame (layout, repaint, each input event), so the timers
			// advance only on the frame's first pass.
			float dt = Time.time != timersTime ? Time.deltaTime : 0;
			timersTime = Time.time;

            if ( openRoot ) {
				rootOpenT += dt;
			} else {
				rootOpenT -= dt;
			}
			if ( pauseOptionsMenuOpen ) {
				optionsOpenT += dt;
			} else {
				optionsOpenT -= dt;
			}
			if ( saving ) {
				savingOpenT += dt;
			} else {
				savingOpenT -= dt;
			}

			if( menuOpen ) {
				menuOpenT += dt;
			} else {
				menuOpenT -= dt;
			}

			// The callback is not cleared here, so it runs on each pass while menuOpenT stays at
			// zero and the game is still paused; the Back to Game and Escape callbacks end that by
			// clearing paused.
			if( menuOpenT <= 0 ) {
				menuOpenT = 0;
				if( exitCallback != null ) {
					exitCallback();
				}
			}

			// Background
			GUI.color = new Color( 0, 0, 0, 0.5f );
			GUI.DrawTexture( new Rect(0,0,Screen.width,Screen.height), whitepixel );

			GUI.color = new Color( 1, 1, 1, 1 );

			// The panel is 300 px wide at the screen centre, and its height is 300*694/512, which
			// is 406 in integer math.
			int x = Screen.width/2, y = Screen.height/2,
				width = 300, height = width*694/512;

			GUI.DrawTexture( new Rect(x-width/2, y-height/2, width, height), gameMenu );

			// Input.mousePosition counts y from the bottom while GUI rectangles count from the
			// top, so y is flipped before buttons are hit-tested.
			Vector2 mousePos = new Vector2(Input.mousePosition.x, Screen.height - Input.mousePosition.y);

			// Home Menu
			if( rootOpenT > 0 ) {

				// fade follows the timer when opening and 1 minus it when closing, minus an offset
				// that getFade adds back per item. With y=540 the offset is 1.28: Main Menu at 440
				// gets 1.5t-0.4 and is fully in at t≈0.93, while Quit Game at 590 gets 1.5t-0.1
				// and is fully in at t≈0.73.
				float fade = 1.5f*(openRoot?rootOpenT:(1-rootOpenT)) - (y+100)*0.002f;

				// Main Menu closes the whole menu and leaves the scene change to exitCallback,
				// which disconnects first in networked games.
				if( DrawButton( x, y - 100, 25, mousePos, "Main Menu", fade, openRoot ) ) {
					resetT();
					menuOpen = false;
					exitCallback = delegate() {
						if( GameProperties.networked ) {
							Network.Disconnect();
						}
						Application.LoadLevel( "MainMenu" );
					};
				}

				if( DrawButton( x, y - 50, 25, mousePos, "Options", fade, openRoot ) ) {
					resetT();
					pauseOptionsMenuOpen = true;
				}

				// Save game
				if( GameProperties.networked ) {
					// In networked games saving is not offered: the label is drawn grey, with no
					// button behind it.
					DrawText( x, y, 25, "Save Game", fade, openRoot, new Color( 0.4f, 0.4f, 0.4f ) );
				} else if( DrawButton( x, y, 25, mousePos, "Save Game", fade, openRoot ) ) {
					resetT();
					saving = true;
				}
				
				if( DrawButton( x, y + 50, 25, mousePos, "Quit Game", fade, openRoot ) ) {
					resetT();
					menuOpen = false;
					exitCallback = delegate() {
						Application.Quit();
						GameCtrl.me.paused = menuOpen = false;
					};
				}

			}

			// Fancy Menu
			if( optionsOpenT > 0 ) {

				// Clicking Options leaves options at 0 and the root at 1 via resetT. The -0.5
				// therefore holds back the options items until the root's fade-out is under way.
				float fade = 1.5f*(pauseOptionsMenuOpen?(optionsOpenT-0.5f):(1-optionsOpenT)) - (y+100)*0.002f;

				if( DrawButton( x, y-100, 20, mousePos, Depths.name(GameProperties.dayNight), fade, pauseOptionsMenuOpen ) ) {
					// Cycles dayNight to the next enum value and wraps after the last by taking it
					// modulo the number of defined values, which needs the values to run 0..n-1.
					GameProperties.dayNight = (DayNight)(((int)GameProperties.dayNight+1)%((DayNight[])System.Enum.GetValues(typeof(DayNight))).Length);
				}

				// Mouse sensitivity label and <> Sloth Normal Twitchy <>
				// Layout:                     <30><15 for value><30>
				DrawText( x-60, y-60, 20, "Mouse Sensitivity", fade, pauseOptionsMenuOpen );
				if( DrawButton( x+80, y-60, 15, mousePos, sensitivityLevels[GameProperties.camSense], fade, pauseOptionsMenuOpen ) ) {
					// Clicking the current sensitivity label resets it to index 1, Standard.
					GameProperties.camSense = 1;
				}
				// The bounds check comes after DrawButton in the &&, so the arrow is still drawn
				// and clickable at the limit but the value stops at the last index.
				if( DrawButton( x+130, y-60, 30, mousePos, ">", fade, pauseOptionsMenuOpen ) && GameProperties.camSense < sensitivityLevels.Length-1 ) {
					GameProperties.camSense++;
				}
				if( DrawButton( x+30, y-60, 30, mousePos, "<", fade, pauseOptionsMenuOpen ) && GameProperties.camSense > 0 ) {
					GameProperties.camSense--;
				}

				// Music volume label
				// Layout:                     <30><15 for value><30>

				DrawText( x-60, y-20, 20, "Music Volume", fade, pauseOptionsMenuOpen );
				// index snaps the stored float to the nearest musicVolumes step, so a volume set
				// elsewhere to an off-step value still gets a label.
				DrawText( x+80, y-20, 15, musicVolumeLevels[index(GameProperties.musicVolume)], fade, pauseOptionsMenuOpen );

				if( DrawButton( x+130, y-20, 30, mousePos, ">", fade, pauseOptionsMenuOpen ) ) {
					// An off-step value snaps before stepping: 0.5 maps to index 3 (0.6), so '>'
					// sets 1.
					int i = index(GameProperties.musicVolume);
					if( i < musicVolumes.Length-1 )
						GameProperties.musicVolume = musicVolumes[i+1];
				}

				if( DrawButton( x+30, y-20, 30, mousePos, "<", fade, pauseOptionsMenuOpen ) ) {
					int i = index(GameProperties.musicVolume);
					if( i > 0 )
						GameProperties.musicVolume = musicVolumes[i-1];
				}

				// Effects volume label
				// Layout:                     <30><15 for value><30>

				DrawText( x-60, y+20, 20, "Effect Volume", fade, pauseOptionsMenuOpen );

				if( DrawButton( x+80, y+20, 15, mousePos, musicVolumeLevels[index(GameProperties.effectVolume)], fade, pauseOptionsMenuOpen ) ) {
					// Clicking the level only plays an effect; the volume does not change.
					GameCtrl.me.aud.playEffect();
				}

				if( DrawButton( x+130, y+20, 30, mousePos, ">", fade, pauseOptionsMenuOpen ) ) {
					int i = index(GameProperties.effectVolume);
					if( i < musicVolumes.Length-1 )
						GameProperties.effectVolume = musicVolumes[i+1];
					// The effect plays after every click, including when already at the top step.
					GameCtrl.me.aud.playEffect();
				}

				if( DrawButton( x+30, y+20, 30, mousePos, "<", fade, pauseOptionsMenuOpen ) ) {
					int i = index(GameProperties.effectVolume);
					if( i > 0 )
						GameProperties.effectVolume = musicVolumes[i-1];
					GameCtrl.me.aud.playEffect();
				}

				// Voice volume label
				// Layout:                     <30><15 for value><30>

				DrawText( x-60, y+60, 20, "Voice Volume", fade, pauseOptionsMenuOpen );

				if( DrawButton( x+80, y+60, 15, mousePos, musicVolumeLevels[index(GameProperties.voiceVolume)], fade, pauseOptionsMenuOpen ) ) {
					GameCtrl.me.aud.playVoice();
				}

				if( DrawButton( x+130, y+60, 30, mousePos, ">", fade, pauseOptionsMenuOpen ) ) {
					int i = index(GameProperties.voiceVolume);
					if( i < musicVolumes.Length-1 )
						GameProperties.voiceVolume = musicVolumes[i+1];
					GameCtrl.me.aud.playVoice();
				}

				if( DrawButton( x+30, y+60, 30, mousePos, "<", fade, pauseOptionsMenuOpen ) ) {
					int i = index(GameProperties.voiceVolume);
					if( i > 0 )
						GameProperties.voiceVolume = musicVolumes[i-1];
					GameCtrl.me.aud.playVoice();
				}

				if( DrawButton( x, y+100, 25, mousePos, "Back", fade, pauseOptionsMenuOpen ) ) {
					resetT();
					// resetT leaves the root at 0 here because options is still flagged open.
					// Setting -0.5 then delays the root's return by half a second while options
					// fades down from 1.
					rootOpenT = -0.5f;
					pauseOptionsMenuOpen = false;
				}

			}

			// Save Dialog
			if( savingOpenT > 0 ) {

				float fade = 1.5f*(saving?(savingOpenT-0.5f):(1-savingOpenT)) - (y+100)*0.002f;

				float savePanelCenter;
				// The name field uses the same getFade curve as the buttons, animated as if it
				// were a row at y-50.
				Color c = getFade(y-50,fade,saving,out savePanelCenter);
				saveStyle.normal.textColor = c;

				GUI.color = Color.Lerp(new Color(0,0,0,0),c,0.3f);
				GUI.DrawTexture( new Rect(x-85,savePanelCenter-10,170,25), whitepixel );
				GUI.color = Color.white;

				saveName = GUI.TextField( new Rect(x-80,savePanelCenter-10,160,20), saveName, 30, saveStyle );

                // The check runs on the first frame too, since lastSaveName starts null and
                // differs from any name.
                if (lastSaveName != saveName) {
                    lastSaveName = saveName;
                    saveExists = GameCtrl.me.willOverwriteSave(saveName);
                }


                // Saves, then returns to the root with the same half-second delay as Back.
                if( DrawButton( x, y, 25, mousePos, saveExists ? "Replace Save" : "Save", fade, saving ) ) {
					GameCtrl.me.saveGame( saveName );
					resetT();
					rootOpenT = -0.5f;
					saving = false;
				}

				if( DrawButton( x, y+50, 25, mousePos, "Back", fade, saving ) ) {
					resetT();
					rootOpenT = -0.5f;
					saving = false;
				}

			}

			// Back to Game
			float backFade = 1.5f*(menuOpen?menuOpenT:(1-menuOpenT)) - (y+150)*0.002f;
			if (DrawButton(x, y + 150, 25, mousePos, "Back to Game", backFade, menuOpen))
			{
				resetT();
				// All panel flags are cleared so every timer falls; unpausing waits for
				// exitCallback once menuOpenT reaches zero.
				menuOpen = saving = pauseOptionsMenuOpen = false;
				exitCallback = delegate() {
					GameCtrl.me.paused = menuOpen = false;
				};
			}

		}



	}

    /// <summary>
    /// Clamps fade + y*0.002 to 0..1 and squares its distance from the end state. Fading in, value
    /// 0.5 gives 0.25: alpha 0.75, item 6.25 px above y, sliding down to y at value 1. Fading out,
    /// 0.5 also gives 0.25 but 6.25 px below, reaching alpha 0 at y+25.
    /// </summary>
    Color getFade(int y, float fade, bool fadeIn, out float y2) {
        float fadeValue = fade + y * 0.002f;
        if (fadeValue < 0)
            fadeValue = 0;
        if (fadeValue > 1)
            fadeValue = 1;

        float modifiedFadeValue = fadeIn ? (1 - fadeValue) * (1 - fadeValue) : fadeValue * fadeValue;

        y2 = y + (fadeIn ? -25 * modifiedFadeValue : 25 * modifiedFadeValue);

        return new Color(0, 0, 0, 1 - modifiedFadeValue);
    }

	/// <summary>
	/// Draws the label at the animated position, 15% larger while hovered, then puts an invisible
	/// GUI.Button on the same rect. Only items whose panel is opening report clicks.
	/// </summary>
	bool DrawButton( int x, int y, int sz, Vector2 mousePos, string tx, float fade, bool fadeIn ) {

		text.fontSize = (int)(sz*1.15f);
		Vector2 textSize = text.CalcSize(new GUIContent(tx));

		// Animate in-out
		float y2;
		text.normal.textColor = getFade( y, fade, fadeIn, out y2 );

		// Text for magnificiation, and next button for detection
		Rect buttonPosition = new Rect( x-textSize.x/2, y2-textSize.y/2, textSize.x, textSize.y );;
		// The hover rect is measured at the enlarged size; when the mouse is outside it, the text
		// shrinks back and stays centred by MiddleCenter.
		if( !buttonPosition.Contains( mousePos ) ) 
			text.fontSize = sz;
		
		GUI.Label( buttonPosition, tx, text );
		// With fadeIn false the && skips GUI.Button entirely, so fading-out items take no input.
		return fadeIn && GUI.Button( buttonPosition, string.Empty, text );

	}

	/// <summary>
	/// Same animation as DrawButton with no hit area; an optional colour replaces the black tint
	/// but keeps the fade alpha.
	/// </summary>
	void DrawText( int x, int y, int sz, string tx, float fade, bool fadeIn, Color? c=null ) {

		text.fontSize = sz;
		Vector2 textSize = text.CalcSize(new GUIContent(tx));

		// Animate in-out
		float y2;
		Color fadeCol = getFade( y, fade, fadeIn, out y2 );
		if( c != null ) {
			float a = fadeCol.a;
			fadeCol = (Color)c;
			fadeCol.a = a;
		}
		text.normal.textColor = fadeCol;

		// Text itself
		GUI.Label( new Rect( x-textSize.x/2, y2-textSize.y/2, textSize.x, textSize.y ), tx, text );

	}

	// Re-apply the fade timer to all the menus. Normally closing a menu does not result in
	// popping the next menu in the hierarchy
	void resetT() {
		// 1 if open, 0 otherwise
		bool openRoot = menuOpen && !pauseOptionsMenuOpen && !saving;
		// Snaps each timer to 1 or 0 from the current flags, so callers must change the flags
		// after this call.
		menuOpenT = menuOpen?1:0;

		rootOpenT = openRoot?1:0;

		optionsOpenT = pauseOptionsMenuOpen?1:0;
		savingOpenT = saving?1:0;
	}

    void Update() {

        // After a win, any key returns to the main menu.
        if( win != -1 && Input.anyKeyDown ) {
			Application.LoadLevel( "MainMenu" );
        }

        // Escape to close various menus and pause the game
        if( !GameCtrl.me.splashup && Input.GetKeyDown( KeyCode.Escape ) ) {
			// Escape first cancels an active target selection, then closes an open menu with a
			// deferred unpause, and otherwise toggles pause.
			if( GameCtrl.me.selector.mode != SelectionMode.NONE ) { 
				GameCtrl.me.selector.mode = SelectionMode.NONE;
			} else if( menuOpen ) {
				resetT();
				menuOpen = saving = pauseOptionsMenuOpen = false;
				exitCallback = delegate() { GameCtrl.me.paused = menuOpen = false; };
			} else {
				resetT();
				// The menu opens exactly when pausing. If paused with the menu already closed,
				// this unpauses at once without a fade.
				GameCtrl.me.paused = menuOpen = !GameCtrl.me.paused;
			}
		}
	}

	/// <summary>
	/// Returns the index of the musicVolumes step nearest val. Ties keep the lower index because
	/// the comparison is strict: 0.45 returns 2 (0.3).
	/// </summary>
	public static int index( float val ) {
		int best = 0;
		for( int i = 1; i < musicVolumes.Length; i++ ) {
			if( Mathf.Abs(musicVolumes[i]-val) < Mathf.Abs(musicVolumes[best]-val) ) {
				best = i;
			}
		}
		return best;
	}

    /// <summary>
    /// Returns early as soon as a second living player is found, so win is set only when at most
    /// one remains. If every player is dead, win is set to -1.
    /// </summary>
    public void EndGame(int player) {

        dead[player] = true;
        int winCandidate = -1;

        for( int i = 0; i < dead.Length; i++ ) {
            if( !dead[i] ) {
                if( winCandidate != -1 ) {
                    return;
                } else {
                    winCandidate = i;
                }
            }
        }

        win = winCandidate;

    }

}
