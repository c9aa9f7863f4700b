using UnityEngine;

//Displays the current name of the hovered menu option
public class HoverText {
  public GUIStyle hoverStyle, nameStyle;
  private Texture2D hoverTexture;
  private float hoverTime;  //how long has it been hovered?

  public string text;  //text to display
  public Vector2? pos;  //if none defaults to below hotspot
  public Vector2 pad;  //width and height onscreen padding
  public float delay, fadeRate;
  public Rect hotspot;  //region to hover for display text

  public HoverText InitAbilityDesc() {      
    hoverStyle = new GUIStyle();
    nameStyle = new GUIStyle();
      
    hoverStyle.normal.background = (Texture2D)Resources.Load("Textures/abilityDescriptionBackground");          
    nameStyle.font = (Font)Resources.Load("Fonts/Apple Chancery");
    nameStyle.fontSize = 24;      
    nameStyle.alignment = TextAnchor.MiddleCenter;      
    return this;
  }

  /// <summary>
  /// Fades in over about a third of a second (rate 3 per second) while the mouse is over box and
  /// fades out the same way.
  /// </summary>
  public void DisplayAbilityWindow(Rect box, int abilityID) {
    var caster = GameCtrl.me.units.selected;
    var spell = EntityStats.spells(caster.classID)[abilityID];
    var lvl = caster.spellLevels[abilityID];
    var cost = Abilities.spellCost(spell, lvl, caster);
    //get mouse position in gui coordinates
    Vector2 mo = new Vector2(Input.mousePosition.x, Screen.height - Input.mousePosition.y);
    if (box.Contains(mo))
      hoverTime += 3 * Time.deltaTime;
    else
      hoverTime -= 3 * Time.deltaTime;
    if (hoverTime < 0)
      hoverTime = 0;
    else {      
      if (hoverTime > 1) hoverTime = 1;
      GUI.color = new Color(1, 1, 1, hoverTime);
      // Positions are fixed pixel offsets from the bottom of the screen, laid out for the 512x256
      // background texture.
      GUI.Label(new Rect(0, Screen.height - 379, 512, 256), string.Empty, hoverStyle);    
      // The shared style's font size is changed per label, so the title's 24 is set again each
      // frame.
      nameStyle.fontSize = 24;
      GUI.Label(new Rect(87, Screen.height - 465, 512, 256), Abilities.name(spell) + " [" + caster.spellLevels[abilityID] + "]", nameStyle);
      nameStyle.fontSize = 14;      
      GUI.Label(new Rect(87, Screen.height - 415, 512, 256), Abilities.info(spell, lvl, caster), nameStyle);
      nameStyle.fontSize = 20;
      // A cost of -1 is shown as "~".
      GUI.Label(new Rect(280, Screen.height - 255, 50, 50), (cost == -1 ? "~" : cost + string.Empty), nameStyle);
      GUI.Label(new Rect(355, Screen.height - 255, 50, 50), caster.spellCD[abilityID] + "/" + Abilities.spellCD(spell, lvl), nameStyle);
      GUI.color = Color.white;
    }
  }

  public HoverText InitHover() {

    hoverStyle = new GUIStyle();
    hoverStyle.normal.background = (Texture2D)Resources.Load("Textures/parchment");    
    hoverStyle.alignment = TextAnchor.MiddleCenter;

    pad = new Vector2(10, 6);
    pos = null;
    // Starting at -delay means the mouse must stay over the hotspot delay/fadeRate seconds (1.6/4
    // = 0.4 s) before the text starts to appear.
    hoverTime = -(delay = 1.6f);
    fadeRate = 4;

    return this;
  }

  public bool Update(bool display = true) {
    //get mouse pos and convert to gui coords
    Vector2 mo = new Vector2(Input.mousePosition.x, Screen.height - Input.mousePosition.y); 
    var mp = pos ?? new Vector2(hotspot.x + 10, hotspot.y - 25);
    bool in_ = display && hotspot.Contains(mo);  

    if (in_)
      hoverTime += fadeRate * Time.deltaTime;
    else
      hoverTime -= fadeRate * Time.deltaTime;
    // Clamped at -delay so leaving and re-entering always costs the full delay again rather than
    // building up more.
    if (hoverTime < -delay)
      hoverTime = -delay;

    //gets drawn through the entire time that hoverTime is above zero
    if (hoverTime > 0) {
      if (hoverTime > 1) 
        hoverTime = 1;
      GUI.color = new Color(1, 1, 1, hoverTime);
      Vector2 size = hoverStyle.CalcSize(new GUIContent(text));
      GUI.Label(new Rect(mp.x, mp.y, size.x + pad.x, size.y + pad.y), text, hoverStyle);
      GUI.color = Color.white;
    }
    // Reports whether the mouse is inside even while the text is still delayed or fading.
    return in_;
  }
}
