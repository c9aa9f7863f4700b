/*
 * Runs three spell minigames, chosen by the string state: a timed joust bar, interactive raising
 * or lowering of a tile, and an arrow-key sequence game that moves gold. Init must run first to
 * load textures, the text style and the terrain height limits. A start method then fills the
 * shared fields and sets state; Update handles timing, key input and terrain easing; OnGUI draws
 * each game and handles its buttons; clearState ends whatever is running. The fields offset, val
 * and val2 mean different things in each game, so each start method resets the ones its game
 * reads. When networked, outcomes are sent to other clients by buffered RPCs.
 */
using System.Collections.Generic;
using UnityEngine;

public class Minigames:MonoBehaviour {
  /// <summary>
  /// Each terraform step sets tfEase to 0.8 and Update lowers it by 0.01 per frame, so the settling
  /// after release lasts 80 frames.
  /// </summary>
  const float tfEaseInitial = 0.8f, tfEaseDecay = 0.01f;
  public string state;
  public Unit unit, caster;  //target and attacker
  public Tile tile;
  public Texture2D bar, lance, arrow, border;
  private AudioClip rockslide;
  private float offset, val, val2;  //doubles as terraform height
  private int min, max;
  private GUIStyle gsText;
  private bool running;
  private bool started;
  private bool done;
  private float waitTime, tfEase;
  private float tfMin, tfMax;  //how much can terraform go in either direction?
  private int spelllevel;
  private bool resources;  //does caster have enough mana and action points?
  private Color orange;

  private string message;  //message to display in targeting window

  //targeted information for Ordered Maraud
  private List<int> arrowseq;

  public void Init() {
    gsText = new GUIStyle();
    gsText.font = (Font)Resources.Load("Fonts/Apple Chancery");
    gsText.normal.textColor = Color.white;
    gsText.fontSize = 30;
    gsText.alignment = TextAnchor.MiddleCenter;
    waitTime = 0;
    val = 0;

    orange = new Color(1, .7f, .1f, 1);
    bar = (Texture2D)Resources.Load("Textures/minigames/JoustBar");
    lance = (Texture2D)Resources.Load("Textures/minigames/JoustLance");
    arrow = (Texture2D)Resources.Load("Textures/minigames/arrow");
    border = (Texture2D)Resources.Load("Textures/minigames/border");    
    state = "none";
    // Up is allowed only while the tile height is below tfMax and Down only while it is above
    // tfMin; both limits scale with terrainFactor, from the map's first and last terrainCutoff
    // entries.
    tfMax = 1.49f + GameProperties.terrainFactor * GameCtrl.me.map.terrainCutoff[0];
    tfMin = 1.5f + GameProperties.terrainFactor * GameCtrl.me.map.terrainCutoff[GameCtrl.me.map.terrainCutoff.Length-1];
  }

  void Update() {
    if (tfEase > 0) {
      // While a terraform button is held, OnGUI resets tfEase to exactly tfEaseInitial every
      // frame, so Update first sees a smaller value on the frame after release, which is when the
      // rockslide sound is stopped.
      if (tfEase != tfEaseInitial)
        GameCtrl.me.aud.stopRockslide(tile);
      tfEase -= tfEaseDecay;
      if (tfEase <= 0)
        tfEase = 0;
      // Shake shrinks with the square of tfEase, from 0.8*0.8*0.003 = 0.00192 down to zero.
      GameCtrl.me.cam.setCameraShake(tfEase * tfEase * 0.003f, 0.1f);
      tile.recalculateTerrain();
      // The neighbour smoothing weight is 1 - tfEase, rising from 0.2 to 1 as the easing runs out.
      foreach(Point p in Point.HexSurrounding(tile.p))
        GameCtrl.me.map.SmoothHex(p, 1 - tfEase);
    }
    //joust finished
    if (state == "joust" && done && Time.time - waitTime > 0) {
      done = false;
      state = "none";
    }

    // Enter during the countdown pushes waitTime eight seconds into the past, so the next OnGUI
    // sees more than 3 seconds elapsed and starts play at once.
    if (state == "maraud" && running && !started)  //skips countdown
      if (Input.GetKeyDown(KeyCode.Return) || Input.GetKeyDown(KeyCode.KeypadEnter))
        if (Time.time - waitTime < 8)
          waitTime = Time.time - 8;

    //correct key is pressed
    if (state == "maraud" && arrowseq.Count > 0 && 
      started && running) {
      if (Input.GetKeyDown(KeyCode.UpArrow) && arrowseq[0] == 1  ||
          Input.GetKeyDown(KeyCode.RightArrow) && arrowseq[0] == 2 ||
          Input.GetKeyDown(KeyCode.DownArrow) && arrowseq[0] == 3  ||
          Input.GetKeyDown(KeyCode.LeftArrow) && arrowseq[0] == 4) {
        // A correct key removes the head arrow and adds half of spell level plus the AP bonus in
        // val2, capped at the target player's gold; with level 2 and 3 AP each hit adds 2.5.
        val = Mathf.Min(val + (spelllevel + val2) / 2, GameCtrl.me.gold[unit.player]);
        arrowseq.RemoveAt(0);
      } else if (Input.GetKeyDown(KeyCode.UpArrow) || Input.GetKeyDown(KeyCode.RightArrow) ||
             Input.GetKeyDown(KeyCode.DownArrow) || Input.GetKeyDown(KeyCode.LeftArrow))
        val = Mathf.Max(val - (spelllevel + val2) / 2, 0);
    }

    if (state == "maraud" && started && running) {
      // After five seconds of play, the amount truncated to an int (12.5 becomes 12) is passed to
      // NeedGold for target and caster with opposite signs, and the same changes are sent to other
      // clients.
      if (Time.time - waitTime >= 5) {
        done = true;
        running = false;
        waitTime = Time.time;
        GameCtrl.me.NeedGold(unit.player, (int)val);
        GameCtrl.me.NeedGold(caster.player, -(int)val);
        if (GameProperties.networked) {
          NetworkCtrl.me.networkView.RPC("modGold", RPCMode.OthersBuffered, unit.player, (int)val);
          NetworkCtrl.me.networkView.RPC("modGold", RPCMode.OthersBuffered, caster.player, -(int)val);          
        }
      }
    }

    // The result screen shows for three seconds before the camera is released.
    if (state == "maraud" && done && Time.time - waitTime > 3) {
      done = false;
      GameCtrl.me.cam.freezeCamera = false;      
      state = "none";
    }
  }

  void OnGUI() {
    switch (state) {
    case "joust":
      // The lance swings between -300 and 300 pixels; damage is max minus (offset/2.5)^2/100,
      // floored at min, so a centred lance gives max and offset 100 gives max - 16.
      if (running)
        offset = 300 * Mathf.Sin(8 * Time.time);
      val = Mathf.Max(min, max - Mathf.Pow(offset/2.5f, 2) / 100);
  
      GUI.DrawTexture(new Rect(Screen.width / 2 - 300, Screen.height / 2 - 30, 600, 60), bar);
      GUI.DrawTexture(new Rect(Screen.width / 2 - 20 + offset, Screen.height / 2 - 10, 40, 150), lance);
      GUI.Label(new Rect(Screen.width / 2 - 100, Screen.height / 2 - 100, 200, 80), ((int)val).ToString(), gsText);
      // RepeatButton fires every frame while held, so the done flag keeps the damage and its RPCs
      // to one application per joust.
      if (GUI.RepeatButton(new Rect(Screen.width / 2 - 30, Screen.height / 2 + 100, 60, 60), "Stop")) {
        if (!done) {
          unit.takeDamage((int)val, true, false, caster, false);
          if (GameProperties.networked) {
            NetworkCtrl.me.networkView.RPC("takeDamage", RPCMode.OthersBuffered, caster.entityID, 
              unit.entityID, (int)val, true, false, false);
            NetworkCtrl.me.networkView.RPC("synchStats", RPCMode.OthersBuffered, caster.curHealth,
              caster.curMana, caster.curAxnPoints, caster.entityID);
            NetworkCtrl.me.networkView.RPC("modSpellCD", RPCMode.OthersBuffered, caster.entityID, 3, 3);
          }
        }
        running = false;
        waitTime = Time.time + 1;
        done = true;
      }
      break;
    case "terramorph":
      // When deductManaAP runs out of mana or action points, the height change made so far is
      // stored in the tile's buff, and the game ends with a message naming which resource ran out.
      if (!resources) {
        Abilities.getBuff(tile.buffs, Spells.terramorph).val = offset;
        state = "none";
        if (GameProperties.networked)
          NetworkCtrl.me.networkView.RPC("terramorph", RPCMode.OthersBuffered, tile.p.i, tile.p.j, offset, unit.entityID);
        if (unit.curAxnPoints == 0)
          GameCtrl.me.msg.addMessage("Ran out of action points.");
        else
          GameCtrl.me.msg.addMessage("Ran out of mana.");
        unit.animation.CrossFade(EntityStats.animIdle(unit.classID));
        break;
      }
      // Each held frame moves the tile by 0.003 times terrainFactor/4 (0.003 at the default factor
      // 4), and offset tracks the net change that is later written to the buff.
      if (GUI.RepeatButton(new Rect(Screen.width / 2 + 100, Screen.height / 2 - 80, 60, 60), "Up") && tile.height < tfMax) {
        unit.animation.CrossFade("Staff_EarthQuake_Spell", 1);
        val += .003f;
        offset += .003f * (GameProperties.terrainFactor / 4);
        tile.height += .003f * (GameProperties.terrainFactor / 4);
        tfEase = tfEaseInitial;
        deductManaAP(); 
        GameCtrl.me.aud.startRockslide(tile);
      }
      if (GUI.RepeatButton(new Rect(Screen.width / 2 + 100, Screen.height / 2 + 80, 60, 60), "Down") && tile.height > tfMin) {
        unit.animation.CrossFade("Staff_EarthQuake_Spell", 1);
        val += .003f;
        offset -= .003f * (GameProperties.terrainFactor / 4);
        tile.height -= .003f * (GameProperties.terrainFactor / 4);
        tfEase = tfEaseInitial;
        deductManaAP();
        GameCtrl.me.aud.startRockslide(tile);
      }   
      // Done stores the net height change in the terramorph buff, which startTerramorph reads back
      // so a later cast continues from it.
      if (GUI.Button(new Rect(Screen.width / 2 + 100, Screen.height / 2, 60, 60), "Done")) {
        Abilities.getBuff(tile.buffs, Spells.terramorph).val = offset;
        if (GameProperties.networked)
          NetworkCtrl.me.networkView.RPC("terramorph", RPCMode.OthersBuffered, tile.p.i, tile.p.j, offset, unit.entityID);
        state = "none";
        unit.animation.CrossFade(EntityStats.animIdle(unit.classID));
      }
      break;
    case "maraud":
      if (done) {
        GUI.Label(new Rect(Screen.width / 2 - 100, Screen.height / 2 - 140, 200, 80), "Time remaining: 0", gsText);
        GUI.Label(new Rect(Screen.width / 2 - 100, Screen.height / 2 - 100, 200, 80), "Gold stolen: " + (int)val, gsText);
      }
      else if (started) {
        GUI.DrawTexture(new Rect(Screen.width/2-50, Screen.height/2-50, 100, 100), border);
        //Draw current queue of arrows
        for (int i = 0; i < arrowseq.Count; i++) {
          switch (arrowseq[i]) {
          //N - up
          case 1:
            GUI.color = orange;
            GUI.DrawTexture(new Rect(Screen.width / 2 - 40 + 80 * i, Screen.height / 2 - 40, 80, 80), arrow);
            break;

          //E - right
          case 2:
            GUI.color = Color.green;
            GUIUtility.RotateAroundPivot(90, new Vector2(Screen.width/2,Screen.height/2));
            GUI.DrawTexture(new Rect(Screen.width / 2 - 40, Screen.height / 2 - 40 - 80 * i, 80, 80), arrow);            
            break;

          //S - down
          case 3:
            GUI.color = Color.blue;
            GUIUtility.RotateAroundPivot(180, new Vector2(Screen.width / 2, Screen.height / 2));
            GUI.DrawTexture(new Rect(Screen.width / 2 - 40 - 80 * i, Screen.height / 2 - 40, 80, 80), arrow);            
            break;

          //W - left
          case 4:
            GUI.color = Color.red;
            GUIUtility.RotateAroundPivot(270, new Vector2(Screen.width / 2, Screen.height / 2));
            GUI.DrawTexture(new Rect(Screen.width / 2 - 40, Screen.height / 2 - 40 + 80 * i, 80, 80), arrow);            
            break;
         }
          // RotateAroundPivot changes GUI.matrix, so it is reset after every arrow or the
          // rotations would build on each other.
          GUI.matrix = Matrix4x4.identity;
          GUI.color = Color.white;
        }

        GUI.Label(new Rect(Screen.width / 2 - 100, Screen.height / 2 - 140, 200, 80), "Time remaining: " + (5 - (int)(Time.time-waitTime)), gsText);
        GUI.Label(new Rect(Screen.width / 2 - 100, Screen.height / 2 - 100, 200, 80), "Gold stolen: " + ((int)val).ToString(), gsText);
      }
      else {
        message = "Use the arrow keys to match as many as you can within the time limit.";
        GUI.Label(new Rect(Screen.width / 2 - 100, Screen.height / 2 - 170, 200, 80), message, gsText);
        // The countdown shows 3, 2 and 1 over three seconds; after that, waitTime restarts so the
        // five-second play timer counts from the moment play begins.
        if (0 <= Time.time-waitTime && Time.time - waitTime < 1) {
          message = "Beginning in 3";
          GUI.Label(new Rect(Screen.width / 2 - 100, Screen.height / 2 - 100, 200, 80), message, gsText);
        }
        else if (1 <= Time.time-waitTime && Time.time-waitTime < 2) {
          message = "Beginning in 2";
          GUI.Label(new Rect(Screen.width / 2 - 100, Screen.height / 2 - 100, 200, 80), message, gsText);
        }
        else if (2 <= Time.time-waitTime && Time.time-waitTime < 3) {
          message = "Beginning in 1";
          GUI.Label(new Rect(Screen.width / 2 - 100, Screen.height / 2 - 100, 200, 80), message, gsText);
        }
        else if (Time.time-waitTime > 3) {
          started = true;
          running = true;
          waitTime = Time.time;
        }
      }
      break;
    }
  }

  //deducts mana and action points while the terrain is being reshaped
  void deductManaAP() {
    // About every ten held frames val reaches 0.03, which costs 3 mana and adds one to val2; once
    // val2 reaches 4 + 2 * spelllevel, one action point is taken. At level 1 that is roughly 18
    // mana and 1 action point per 60 frames.
    if (val >= +.03f) {
      val = 0;
      unit.curMana -= 3;
      val2++;
      if (unit.curMana < 3)
        resources = false;
    }
    
    if (val2 >= 4 + 2 * spelllevel) {
      val2 = 0;
      // With no action point left to pay, resources is cleared instead, and OnGUI ends the game on
      // its next frame.
      if (unit.curAxnPoints == 0) {
        resources = false;       
        return;
      }
      unit.curAxnPoints--;
    }
  }

  //Ends the current minigame and sets the state variable to "none"
  public void clearState() {
    // Only terramorph saves its result here; a maraud ended this way moves no gold, since the
    // transfer happens only in Update's timer branch.
    switch (state) {
    case "joust":
      running = false;
      break;
    case "terramorph":
      Abilities.getBuff(tile.buffs, Spells.terramorph).val = offset;
      if (GameProperties.networked)
        NetworkCtrl.me.networkView.RPC("terramorph", RPCMode.OthersBuffered, tile.p.i, tile.p.j, offset, unit.entityID);
      break;
    }
    GameCtrl.me.cam.freezeCamera = false;
    state = "none";
    done = false;
    running = false;
    started = false;
  }

  //Initiates Joust state and mostly just initializes variables
  public void startJoust(Unit target, Unit caster, int min, int max) {
    offset = 0;
    unit = target;
    this.min = min;
    this.max = max;
    this.caster = caster;
    state = "joust";
    running = true;
  }

  //Initiates terramorph state and mostly just initializes variables
  public void startTerramorph(Tile tile, Unit caster, int spelllevel) {
    this.tile = tile;
    unit = caster;
    this.spelllevel = spelllevel;
    // Starting from the buff's stored value lets repeated casts on one tile add to the earlier
    // change.
    offset = Abilities.getBuff(tile.buffs, Spells.terramorph).val;
    state = "terramorph";
    val = val2 = 0;
    resources = true;
  }

  //Initiates Ordered Maraud state and mostly just initializes variables
  public void startMaraud(Unit target, Unit caster, int spelllevel, int AP) {
    unit = target;
    this.caster = caster;
    // waitTime marks the start of the countdown, and the camera stays frozen until the result
    // screen closes.
    waitTime = Time.time;
    this.spelllevel = spelllevel;
    val = 0;
    val2 = AP;
    state = "maraud";
    running = true;
    started = false;
    GameCtrl.me.cam.freezeCamera = true;
    
    arrowseq = new List<int>();
    // Random.Range with int bounds excludes the maximum, so each of the 30 arrows is 1 to 4,
    // matching the up, right, down and left cases.
    for (int i = 0; i < 30; i++)
      arrowseq.Add(Random.Range(1,5));
  }
}
