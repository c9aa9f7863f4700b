/*
 * Draws the selected structure's bottom-left panel, with a target-or-ability button, a demolish
 * button and a health bar, and maps keyboard buttons to the same actions. OnGUI and Update both
 * read GameCtrl.me.str.selected each frame and do nothing while open is false or nothing is
 * selected. SetFrame shows or hides the panel together with hpBar, a child Progress created in
 * Start. Fortresses and mines are never offered demolition. doTarget acts only for fortresses with
 * a giantBallista or greatWatchTower upgrade and for siege walls with boilingOil.
 */
using UnityEngine;

//
//	In charge of rendering and relaying input for the structure panel.
//	Structure.cs contains the structure data and Structures.cs has the entity controller script.
//

public class StructureGUI : MonoBehaviour {

    public bool open;
    GUIStyle font;

    Texture2D structureFrame;

    /// <summary>
    /// Indexed 0 Target, 1 Demolish, 2 Ability, matching hovers and hoverTextContent; slot 0 or 2
    /// fills the first button position.
    /// </summary>
    GUIStyle[] buttons = new GUIStyle[3];

    public Progress hpBar;

    HoverText[] hovers = new HoverText[3];
    string[] hoverTextContent = new string[] { "Target (R)", "Demolish (K)", "Spells/Abilities (S)" };

    void Start() {

        font = new GUIStyle();
        font.font = (Font)Resources.Load( "Fonts/Apple Chancery" );
        font.normal.textColor = Color.black;
        font.fontSize = 20;
        font.alignment = TextAnchor.MiddleCenter;

        // Init sets defaults and returns the component, so the size and colour set afterwards
        // override them; pos is set in OnGUI from the screen height.
        hpBar = new GameObject( "HpBar" ).AddComponent<Progress>().Init();
        hpBar.transform.parent = transform;
        hpBar.depth = 2;
        hpBar.size = new Vector2( 115,20 );
        hpBar.color = new Color( 195 / 255f, 17 / 255f, 17 / 255f );

        structureFrame = (Texture2D)Resources.Load( "Textures/StructureFrame" );

        string[] buttonNames = new string[] { "Target", "Demolish", "Ability" };

        for ( int i = 0; i < 3; i++ ) {

            hovers[i] = new HoverText().InitHover();
            hovers[i].text = hoverTextContent[i];

            buttons[i] = new GUIStyle();
            buttons[i].normal.background = (Texture2D)Resources.Load( "Textures/buttons/" + buttonNames[i] + "ButtonUp" );
            buttons[i].active.background = (Texture2D)Resources.Load( "Textures/buttons/" + buttonNames[i] + "ButtonDown" );

        }

    }

    void OnGUI() {

        if ( !open )
            return;

        Structure stru = GameCtrl.me.str.selected;

        if (stru == null)
            return;

        int y = Screen.height; // Extremely long as screen height might change...
        // Layout is anchored to the bottom edge and recomputed each frame: the 162 px frame starts
        // at height-162, the target button at height-135 and demolish at height-92.
        Rect tBut = new Rect( 160, y - 135, 40, 40 ), dBut = new Rect( 160, y - 92, 40, 40 );

        GUI.depth = 3;
        hpBar.pos = new Vector2( 208, y - 42 );
        GUI.DrawTexture( new Rect( 0,y-162, 352,162), structureFrame );

        bool isMyStruct = GameCtrl.me.activeAndCurrent(stru.player);
        int buttonIndex = stru.useTarget() ? 0 : 2;
        // Buttons respond only for the local player's structure. Otherwise the up texture is drawn
        // tinted uiNull with no click handling, and the target button is also disabled while
        // abilityActive returns a message.
        if ( isMyStruct && stru.abilityActive() == null ) {
            GUI.color = GameCtrl.me.getCurColor();
            if ( GUI.Button( tBut, string.Empty, buttons[buttonIndex] ) ) {
                doTarget();
            }
        } else {
            GUI.color = GameProperties.uiNull;
            GUI.DrawTexture( tBut, buttons[buttonIndex].normal.background );
        }

        if ( isMyStruct && !(stru is Fortress) && !(stru is Mine) ) {
            GUI.color = GameCtrl.me.getCurColor();
            if ( GUI.Button( dBut, string.Empty, buttons[1] ) ) {
                stru.Demolish();
            }
        } else {
            GUI.color = GameProperties.uiNull;
            GUI.DrawTexture( dBut, buttons[1].normal.background );
        }

        // Hotspots are refreshed each frame so tooltips follow the layout; only the slot currently
        // shown in the first position is updated.
        hovers[buttonIndex].hotspot = tBut;
        hovers[buttonIndex].Update( true );
        hovers[1].hotspot = dBut;
        hovers[1].Update( true );

    }

    void Update() {

        if ( !open ) {
            return;
        }
        Structure stru = GameCtrl.me.str.selected;

        // Shortcuts apply only when the selected structure belongs to the active player; Demolish
        // also checks currentPlayer and reports why it refuses.
        if ( stru == null || GameCtrl.me.activePlayer != stru.player ) {
            return;
        }

        // The key follows the same useTarget switch as the button. A non-null abilityActive string
        // is shown as a message instead of targeting.
        if ( Input.GetButtonDown( stru.useTarget()?"Target":"Spells" ) ) {
            string active = stru.abilityActive();
            if ( active == null ) {
                doTarget();
            } else {
                GameCtrl.me.msg.addMessage( active );
            }
        }
        if ( Input.GetButtonDown("Demolish") ) {
            if( stru is Fortress || stru is Mine ) {
				GameCtrl.me.msg.addMessage( "This structure cannot be demolished." );
            } else if( GameCtrl.me.currentPlayer != stru.player ) {
				GameCtrl.me.msg.addMessage( "It is not your turn." );
            } else {
                stru.Demolish();
            }
        }
    }

    void doTarget() {

        Structure stru = GameCtrl.me.str.selected;

        // Ballista wins over scry when both upgrades exist, and the selector is asked for a
        // target; siege walls cast boiling oil on themselves without targeting.
        if (stru is Fortress) {
            Spells cur;
            if( EntityStats.has( stru.state, FortressUpgrades.giantBallista ) ) {
                cur = Spells.fireBallista;
            } else if ( EntityStats.has(stru.state, FortressUpgrades.greatWatchTower)) {
                cur = Spells.scry;
            } else {
                return;
            }
            GameCtrl.me.selector.getTargetForSpell(stru, Abilities.requestType(cur), cur);
        }else if ( stru is SiegeWalls ) {
            if( !EntityStats.has( stru.state, FortressUpgrades.boilingOil ) ) {
                return;
            }
            stru.cast(stru, Spells.boilingOil);
        }
    }

    /// <summary>
    /// Keeps the health bar's visibility in step with the panel; setVisible snaps the bar to its
    /// goal when it becomes visible.
    /// </summary>
    public void SetFrame(bool val) {
        open = val;
        hpBar.setVisible(open);
    }

}
