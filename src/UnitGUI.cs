/*
 * Draws the selected unit's panel with IMGUI: AP, MP, HP and XP bars, a stats view, a sliding
 * spec-point menu, level and class name, five control buttons, and buff icons with tooltips.
 * OpenUnitFrame and CloseUnitFrame set frameOpen, which gates both OnGUI and Update. Mouse clicks
 * and the Move/Attack/Defend/Recover/Spells input buttons share disabled() for the check and
 * trigger() for the action. bpHeight is animation state that OnGUI raises and lowers each frame,
 * and every level-up element is offset upward by it.
 */
using UnityEngine;
using System.Collections.Generic;

public class UnitGUI : MonoBehaviour {
    // Unit Stuff

    public Progress apBar;
    public Progress mpBar;
    public Progress hpBar;
    public Progress xpBar;

    public AbilityFrameGUI abilityFrameGUI;

    /// <summary>
    /// One of these two frame textures is drawn depending on xpOpen.
    /// </summary>
    private Texture2D normalUnitFrame;
    private Texture2D xpUnitFrame;

    private bool frameOpen = false;
    private bool xpOpen = false;
    public GUIStyle xpButton;


    // Level variables

    public Texture2D bp;
    public GUIStyle bpButton;
    public bool bpFrame = false;
    public GUIStyle font;
    private Rect cropRect;
    /// <summary>
    /// Pixels the level-up panel is raised. It is 0 when closed, about 42 when only the Spec Points
    /// button peeks out, and up to about 240 with the full upgrade grid.
    /// </summary>
    private float bpHeight;

    /// <summary>
    /// Icons for ability-upgrade slots 6–9, stored at index slot - 6 and loaded when the spec grid
    /// opens.
    /// </summary>
    public Texture2D[] spells;


    // control bar

    private GUIStyle[] buttons = new GUIStyle[5];
    /// <summary>
    /// Indices 0–4 are Move, Attack, Defend, Recover and Ability, the same order used by buttons,
    /// the xpos/ypos arrays, trigger and disabled.
    /// </summary>
    private HoverText[] hovers = new HoverText[5];
    /// <summary>
    /// One tooltip per spec slot 0–9, matching upgradeHoverContent and the specXPos/specYPos
    /// arrays.
    /// </summary>
    private HoverText[] upgradeHovers = new HoverText[10];

    private string[] hoverTextContent = {
     "Move (M)",
     "Attack (A)",
     "Defend (D)",
     "Recover (R)",
     "Spells/Abilities (S)"
    };

    /// <summary>
    /// Slots 0–5 are stat upgrades, and slots 6–9 each upgrade one of the class's four spells.
    /// </summary>
    private string[] upgradeHoverContent = {
     "Health",
     "Mana",
     "Mana Regen",
     "Attack Damage",
     "Armor",
     "Sight",
     "Upgrade Ability",
     "Upgrade Ability",
     "Upgrade Ability",
     "Upgrade Ability"
    };


    /// <summary>
    /// Tooltips are cached per Buff object so each is built once. CloseUnitFrame clears the cache.
    /// </summary>
    private Dictionary<Buff, HoverText> buffHovers = new Dictionary<Buff, HoverText>();


    //-------CONSTRUCTORS

    public UnitGUI() { }




    // --------- MonoBehaviour FUNCTIONS


    void Start() {
        // An empty style makes the stats-view toggle drawn over the XP strip an invisible hotspot.
        xpButton = new GUIStyle();

        // The ability frame is a child on the same layer. OnGUI calls its drawGUI and reads
        // abilityMenuIsOpen.
        abilityFrameGUI = new GameObject("AbilityFrame").AddComponent<AbilityFrameGUI>();
        abilityFrameGUI.transform.parent = transform;
        abilityFrameGUI.gameObject.layer = gameObject.layer;

        bp = (Texture2D)Resources.Load("Textures/LevelMenu");
        bp.wrapMode = TextureWrapMode.Repeat;
        bpButton = new GUIStyle();
        bpButton.normal.background = (Texture2D)Resources.Load("Textures/levelup/specbutton");
        bpButton.font = (Font)Resources.Load("Fonts/Apple Chancery");
        bpButton.fontSize = 22;
        bpButton.alignment = TextAnchor.MiddleCenter;
        spells = new Texture2D[4];

        font = new GUIStyle();
        font.font = (Font)Resources.Load("Fonts/Apple Chancery");
        font.normal.textColor = Color.black;
        font.fontSize = 20;
        font.alignment = TextAnchor.MiddleCenter;

        // Each bar is parented here at depth 2, and OnGUI repositions all of them every frame
        // relative to the screen height.
        apBar = new GameObject("ApBar").AddComponent<Progress>().Init();
        apBar.transform.parent = transform;
        apBar.depth = 2;
        apBar.size = new Vector2(200, 20);
        apBar.color = new Color(242f / 255, 196f / 255, 0f);

        mpBar = new GameObject("MpBar").AddComponent<Progress>().Init();
        mpBar.transform.parent = transform;
        mpBar.depth = 2;
        mpBar.size = new Vector2(200, 20);
        mpBar.color = new Color(0f, 81f / 255, 170f / 255);

        hpBar = new GameObject("HpBar").AddComponent<Progress>().Init();
        hpBar.transform.parent = transform;
        hpBar.depth = 2;
        hpBar.size = new Vector2(200, 20);
        hpBar.color = new Color(195f / 255, 17f / 255, 17f / 255);

        xpBar = new GameObject("EXPBar").AddComponent<Progress>().Init();
        xpBar.transform.parent = transform;
        xpBar.depth = 2;
        xpBar.size = new Vector2(128, 12);
        xpBar.color = new Color(0, 213f / 255, 1f);
        xpBar.fullTex.wrapMode = TextureWrapMode.Repeat;
        xpBar.style.fontSize = 12;
        xpBar.backgroundStyle = 0;
        xpBar.padding = 0;

        normalUnitFrame = (Texture2D)Resources.Load("Textures/UnitFrameNormal");
        xpUnitFrame = (Texture2D)Resources.Load("Textures/UnitFrameEXPBar");

        // setup control bar
        string[] controlNames = new string[] {
         "Move", 
         "Attack", 
         "Defend", 
         "Heal", 
         "Ability"
        };
        // Button textures come from Textures/buttons/<name>ButtonUp and <name>ButtonDown, e.g.
        // MoveButtonUp.
        for (int i = 0; i < 5; i++) {
            hovers[i] = new HoverText().InitHover();
            hovers[i].text = hoverTextContent[i];

            buttons[i] = new GUIStyle();
            buttons[i].normal.background = (Texture2D)Resources.Load("Textures/buttons/" + controlNames[i] + "ButtonUp");
            buttons[i].active.background = (Texture2D)Resources.Load("Textures/buttons/" + controlNames[i] + "ButtonDown");
        }
        for (int i = 0; i < 10; i++) {
            upgradeHovers[i] = new HoverText().InitHover();
            upgradeHovers[i].text = upgradeHoverContent[i];
        }
    }

    void OnGUI() {
        if (!frameOpen) {
            return;
        }
        //show main bar and level up option

        int[] xpos = new int[] { 15, 55, 97, 133, 155 };
        // xpos/ypos give each control button's left edge and its offset above the screen bottom,
        // e.g. Move is drawn at (15, height - 174).
        int[] ypos = new int[] { 174, 189, 186, 164, 129 };
        // Spec slots sit in three rows: stats 0–2 lowest, 3–5 in the middle, abilities 6–9 on top.
        // Each slot's y is height - specYPos - bpHeight, so the grid moves up with the panel.
        int[] specXPos = new int[] {
            285, 335, 385,
            285, 340, 390,
            262, 313,  362, 413
        };
        int[] specYPos = new int[] {
            72, 72, 72,
            10, 10, 10,
            -46, -46,  -46, -46
        };
        int height = Screen.height;
        GUI.depth = 3;

        // u may be null. Unit-specific drawing below checks for that, but the frame and greyed
        // buttons still draw.
        Unit u = GameCtrl.me.units.selected;
        apBar.pos = new Vector2(280, height - 34);
        mpBar.pos = new Vector2(280, height - 60);
        hpBar.pos = new Vector2(280, height - 86);
        xpBar.pos = new Vector2(330, height - 120);
        

        if (u != null) {

            // LEVEL UP FRAME
            Rect cropRect = new Rect(19, height - 205 - bpHeight, bp.width, bp.height);
            // The backdrop sits at height - 205 and is lifted by bpHeight, so it slides into view
            // as the panel rises.
            GUI.DrawTexture(cropRect, bp);

            // The Spec Points button appears only for a unit with points whose player passes
            // activeAndCurrent. It first rises at 200 px/s until bpHeight reaches about 42.
            if (u.bp > 0 && GameCtrl.me.activeAndCurrent(u.player)) {
                if (bpHeight < 42) {
                    bpHeight += Time.deltaTime * 200;
                }
                // While the ability menu is open the same text is drawn as a label, so the spec
                // grid cannot be toggled.
                if (abilityFrameGUI.abilityMenuIsOpen == 0) {
                    if (GUI.Button(new Rect(265, height - 120 - bpHeight, 180, 36), "Spec Points: " + u.bp, bpButton)) {
                        bpFrame = !bpFrame;
                        if (bpFrame) {
                            Spells[] special = EntityStats.spells(u.classID);
                            // Icons are loaded only for ability slots the class can upgrade. The
                            // same test guards drawing below, so unloaded entries are never drawn.
                            for (int i = 0; i < 4; i++) {
                                if (EntityStats.spellUpgrade(u.classID, i + 6)) {
                                    spells[i] = (Texture2D)Resources.Load("Textures/AbilityIcons/" + Abilities.textureName(special[i]));
                                }
                            }
                        }
                    }
                } else {
                    GUI.Label(new Rect(265, height - 120 - bpHeight, 180, 36), "Spec Points: " + u.bp, bpButton);
                }
            }

            // The full grid rises at 250 px/s toward 240. Each upgradeable slot is an invisible
            // 35×35 button, and spending the last point closes the grid.
            if (bpFrame && abilityFrameGUI.abilityMenuIsOpen == 0) {
                if (bpHeight < 240) {
                    bpHeight += Time.deltaTime * 250;
                }
                for (int i = 0; i < 10; i++) {
                    if (EntityStats.spellUpgrade(u.classID, i) && GUI.Button(new Rect(specXPos[i], height - specYPos[i] - bpHeight, 35, 35), string.Empty, GUIStyle.none)) {
                        u.spendBP(i);
                        if (u.bp == 0) {
                            bpFrame = false;
                        }
                    }
                    if (i >= 6 && EntityStats.spellUpgrade(u.classID, i)) {
                        GUI.DrawTexture(new Rect(specXPos[i], height - specYPos[i] - bpHeight, 35, 35), spells[i - 6], ScaleMode.ScaleToFit);
                    }
                    bool upgradeAreActive = true;
                    upgradeHovers[i].hotspot = new Rect(specXPos[i], height - specYPos[i] - bpHeight, 35, 35);
                    upgradeAreActive = !upgradeHovers[i].Update(upgradeAreActive);
                }
            } else if (u.bp > 0) {
                // With points left but the grid closed, the panel sinks back to about 43, the peek
                // height.
                if (bpHeight > 43) {
                    bpHeight -= Time.deltaTime * 250;
                }
            } else if (bpHeight >= 1) {
                // With no points left the panel sinks to 0, e.g. 250 × 0.02 s removes 5 px per
                // frame, and it is clamped so it never goes negative.
                bpHeight -= Time.deltaTime * 250;
                if (bpHeight < 0) {
                    bpHeight = 0;
                }
            }
        }


        // DRAW BASE UNIT FRAME
        if (GUI.Button(new Rect(215, height - 125, 240, 20), string.Empty, xpButton)) {
            // An invisible 240×20 button over the XP strip toggles the stats view.
            ToggleExpBar();
        }

        // Drawn after the level-up backdrop, so this frame covers the backdrop's lower part.
        GUI.DrawTexture(new Rect(0, height - 512, 512, 512), xpOpen ? xpUnitFrame : normalUnitFrame);
        
        // The stats view has two columns 135 px apart from x 288 and rows 34 px apart from 95 px
        // above the bottom. The left column holds attack damage, armor and mana regen, and the
        // right holds attack range and sight.
        const int DATA_STATS_POS_X = 288;
        const int DATA_STATS_POS_Y = 95;
        const int DATA_STATS_X = 135;
        const int DATA_STATS_Y = 34;

        // DRAW ATT, ATT RANGE, ARMOR, SIGHT, MPREGEN
        if (xpOpen && u != null) {
            // font is one shared style, so each label group sets size and alignment before
            // drawing.
            font.fontSize = 25;
            font.alignment = TextAnchor.MiddleLeft;
            GUI.Label(new Rect(DATA_STATS_POS_X, height - DATA_STATS_POS_Y, 40, 20), u.attackDamage + string.Empty, font);
            GUI.Label(new Rect(DATA_STATS_POS_X, height - DATA_STATS_POS_Y + DATA_STATS_Y, 40, 20), u.armor + string.Empty, font);
            GUI.Label(new Rect(DATA_STATS_POS_X, height - DATA_STATS_POS_Y + 2 * DATA_STATS_Y, 40, 20), u.manaRegen + string.Empty, font);

            GUI.Label(new Rect(DATA_STATS_POS_X + DATA_STATS_X, height - DATA_STATS_POS_Y, 40, 20), u.attackRange + string.Empty, font);
            GUI.Label(new Rect(DATA_STATS_POS_X + DATA_STATS_X, height - DATA_STATS_POS_Y + DATA_STATS_Y, 40, 20), u.sight + string.Empty, font);
        }

        //Level 
        font.alignment = TextAnchor.MiddleCenter;
        if (u != null){
            font.fontSize = 14;
            // The level label also rides up with bpHeight so it stays beside the panel.
            GUI.Label(new Rect(480, height - 148 - bpHeight, 40, 20), "level", font);
            font.fontSize = 40;
            GUI.Label(new Rect(480, height - 132 - bpHeight, 40, 20), u.level.ToString(), font);
            font.fontSize = 30;
            GUI.Label(new Rect(0, height - 36, 174, 36), EntityStats.name(u.classID), font);
		}
        
        abilityFrameGUI.drawGUI();


        // DRAW CONTROLS BOX
        for (int i = 0; i < 5; i++) {
            // The colour is reset each pass because the greyed branch changes it to uiNull.
            GUI.color = GameCtrl.me.getCurColor();
            // A disabled button, or any button while no unit is selected, is drawn greyed as a bare
            // texture, so it cannot be clicked.
            if (u == null || disabled(u, i) != null) {
                GUI.color = GameProperties.uiNull;
                GUI.DrawTexture(new Rect(xpos[i], height - ypos[i], 40, 40), buttons[i].normal.background);
            } else if (GUI.Button(new Rect(xpos[i], height - ypos[i], 40, 40), string.Empty, buttons[i])) {
                trigger(i);
            }
        }
        // Reset so drawing after the buttons is not tinted.
        GUI.color = Color.white;

        //draw buffs
        if (u != null) {
            // Buff icons are 40 px, placed every 50 px from x 514, and wrap one row up when x
            // reaches Screen.width - 496. On a 1280-wide screen the wrap value is 784, so six
            // icons (514 to 764) fit per row.
            int x = 514, y = height - 50;
            foreach (Buff buff in u.buffs) {
                // For units the active player does not own, only buffs flagged visibleByEnemy are
                // shown.
                if (buff.visibleByEnemy || u.player == GameCtrl.me.activePlayer) {
                    HoverText hover;
                    if (!buffHovers.TryGetValue(buff, out hover)) {
                        buffHovers.Add(buff, hover = new HoverText().InitHover());
                        hover.text = Abilities.buffTooltip(buff.spell);
                    }
                    // The icon rect doubles as the tooltip hotspot, and the tooltip sits 30 px
                    // above it.
                    GUI.DrawTexture(hover.hotspot = new Rect(x, y, 40, 40), (Texture2D)Resources.Load("Textures/AbilityIcons/" + Abilities.textureName(buff.spell)));
                    hover.pos = new Vector2(x, y - 30);
                    hover.Update(true);
                    x += 50;
                    if (x >= Screen.width - 496) {
                        y -= 50;
                        x = 514;
                    }
                }
            }
        }

        // update
        bool buttonsAreActive = true;
        // Each tooltip receives the negation of the previous tooltip's Update result.
        for (int i = 0; i < 5; i++) {
            hovers[i].hotspot = new Rect(xpos[i], height - ypos[i], 40, 40);
            buttonsAreActive = !hovers[i].Update(buttonsAreActive);
        }
    }

    void Update() {
        // Keyboard shortcuts are ignored while the frame is closed or a splash is up.
        if (!frameOpen || GameCtrl.me.splashup) {
            return;
        }
        Unit u = GameCtrl.me.units.selected;
        if (u == null) {
            return;
        }
        // Input button names in the same index order as the controls.
        string[] controlNames = new string[] { 
         "Move",
         "Attack",
         "Defend",
         "Recover",
         "Spells"
        };
        for (int index = 0; index < 5; index++) {
            if (Input.GetButtonDown(controlNames[index])) {
                string disable = disabled(u, index);
                if (disable == null) {
                    trigger(index);
                } else {
                    // A disallowed shortcut posts its reason as an on-screen message. Disabled
                    // buttons cannot be clicked because they are drawn as plain textures.
                    GameCtrl.me.msg.addMessage(disable);
                }
            }
        }
    }

    private void trigger(int i) {
        print("trigger " + i);
        switch (i) {
            case 0:
                // Move and Attack toggle, so picking the current mode again sets NONE.
                GameCtrl.me.selector.mode = GameCtrl.me.selector.mode == SelectionMode.MOVE ? SelectionMode.NONE : SelectionMode.MOVE;
                break;
            case 1:
                GameCtrl.me.selector.mode = GameCtrl.me.selector.mode == SelectionMode.ATTACK ? SelectionMode.NONE : SelectionMode.ATTACK;
                break;
            case 2:
                GameCtrl.me.units.defend();
                break;
            case 3:
                GameCtrl.me.units.recover();
                break;
            case 4:
                // Only a Unit selection opens the ability menu, and any other selection ignores
                // the Ability control.
                object selected = GameCtrl.me.selector.selected;
                //toggle ability menu
                if (selected is Unit) {
                    GameCtrl.me.unitGUI.abilityFrameGUI.ToggleAbilityMenu((Unit)selected);
                }
                break;
        }
    }



    // congregated Expbar code
    void ToggleExpBar() {

        // Visibility is set from the old xpOpen before it flips, so the three bars hide when the
        // stats view opens and reappear when it closes. The XP bar stays visible.
        apBar.setVisible(xpOpen);
        hpBar.setVisible(xpOpen);
        mpBar.setVisible(xpOpen);
        
        xpOpen = !xpOpen;

    }


    public void OpenUnitFrame() {
        frameOpen = true;
        apBar.setVisible(true);
        hpBar.setVisible(true);
        mpBar.setVisible(true);
        xpBar.setVisible(true);
    }

    /// <summary>
    /// Resets the stats view, ability menu, spec grid, slide height and cached buff tooltips, so
    /// the next opened unit starts from a closed panel.
    /// </summary>
    public void CloseUnitFrame() {
        frameOpen = false;
        xpOpen = false;
        abilityFrameGUI.closeAbilityMenu();

        apBar.setVisible(false);
        hpBar.setVisible(false);
        mpBar.setVisible(false);
        xpBar.setVisible(false);

        bpFrame = false;
        bpHeight = 0;
        buffHovers.Clear();
    }

    /// <summary>
    /// Returns null when the action is allowed, else the reason shown to the player. Ownership is
    /// checked first. Attack, Defend and Recover need nonzero action points, Ability needs a class
    /// with spells, and Move needs only ownership.
    /// </summary>
    private string disabled(Unit u, int index) {
        if (GameCtrl.me.activePlayer != u.player) {
            return "This is not your unit.";
        }
        switch (index) {
            case 1:
            case 2:
            case 3:
                return u.curAxnPoints == 0 ? "Not enough action points." : null;
            case 4:
                Spells[] s = EntityStats.spells(u.classID);
                return s.Length == 0 ? "Conscripts cannot cast spells." : null;
        }
        return null;
    }
}
