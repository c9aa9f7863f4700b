/*
 * A wall on the edge between tile p and tile p+dir, registered with the selector under that pair
 * so lookups and mouse events can find it. Its height follows the higher of its two tiles, and it
 * counts as visible if its own tile or the tile across the edge does. It can hold a one-shot
 * boiling oil upgrade that shows another model until it is used, and it saves dir after the base
 * fields.
 */
using UnityEngine;
using System.IO;

public class SiegeWalls : Structure {   
    public void Init(Point pos, int play, Point d) {
        base.Init(pos, play, StructureType.SiegeWalls, d);
        // state starts as the siege walls flag alone.
        state = FortressUpgrades.siegeWalls;
        GameCtrl.me.selector.replaceWall(p, dir, this);
    }
    /// <summary>
    /// Casts rays straight down from 100 units above, at two points nudged slightly toward each of
    /// the two tiles, against the tile layer only, and keeps the higher hit. If neither ray hits, y
    /// stays at negative infinity and the position is unchanged; a hit below 0 is also ignored.
    /// </summary>
    public override void FixPosition() {
        RaycastHit hit;
        Vector3 p = transform.position+100*Vector3.up;
        Vector3 d = 0.001f*MapCtrl.HexPosition((Vector2)dir);
        float y = float.NegativeInfinity;
        if(Physics.Raycast(new Ray(p+d, Vector3.down), out hit, float.PositiveInfinity, 1 << LayerMask.NameToLayer("tile")))
            y = Mathf.Max(y, hit.point.y);
        if(Physics.Raycast(new Ray(p-d, Vector3.down), out hit, float.PositiveInfinity, 1 << LayerMask.NameToLayer("tile")))
            y = Mathf.Max(y, hit.point.y);
        if(y >= 0) {
            Vector3 v = transform.position; v.y = y;
            transform.position = v;
        }
    }
    
    /// <summary>
    /// The wall also counts as visible when the tile across the edge is revealed to the local
    /// active player.
    /// </summary>
    public override bool isVisible() {
        return base.isVisible() || GameCtrl.me.map.isRevealed(p+dir, GameCtrl.me.activePlayer);
    }
    
    /// <summary>
    /// The plain wall model and the boiling oil model are never shown together.
    /// </summary>
    public override void updateState() {
        if(!visible) {
            setVisible(transform, false, null);
            return;
        }
        foreach(Transform child in transform) {
        switch(child.name) {
        case "SiegeWalls":
            setVisible(child, !state.has(FortressUpgrades.boilingOil), null);
            break;
        case "BoilingOil":
            setVisible(child, state.has(FortressUpgrades.boilingOil), null);
            break;
        }}
    }

    /// <summary>
    /// Boiling oil hits the entity on the wall's own tile p for 40. The wall then goes back to a
    /// plain wall and is marked upgraded today, which BuildWall checks before allowing oil to be
    /// built again.
    /// </summary>
    public override bool cast(MonoBehaviour target, Spells spell) {
        base.cast(target, spell);
        if(spell != Spells.boilingOil) return false;
        Entity e = p.index<Entity>(GameCtrl.me.selector.occupied);
        e.takeDamage(40, false, true, this, false);
        state = FortressUpgrades.siegeWalls;
        upgradedToday = true;
        updateState();
        if(GameCtrl.me.activePlayer == GameCtrl.me.currentPlayer && GameProperties.networked) NetworkCtrl.me.networkView.RPC("castSpell", RPCMode.OthersBuffered, entityID, (int)Abilities.requestType(spell), e.p.i, e.p.j, (int)spell);
        return true;
    }

    /// <summary>
    /// Registers the same wall from the other side: it unregisters p and dir, moves p to the far
    /// tile, negates dir, registers again and turns the model 180 degrees. For example, p (2,3)
    /// with dir (1,0) becomes p (3,3) with dir (-1,0), and the edge stays the same.
    /// </summary>
    public void Flip() {
        GameCtrl.me.selector.replaceWall(p, dir, null);
        p += dir;
        // dir is negated inside the call, so the new registration uses the reversed value.
        GameCtrl.me.selector.replaceWall(p, dir = -dir, this);
        transform.Rotate(0, 180, 0);
    }
    /// <summary>
    /// Left and right button presses are reported to the selector along with the wall's p and dir.
    /// </summary>
    void OnMouseOver() {
        if(Input.GetMouseButtonDown(0))
            GameCtrl.me.selector.clicked(p, ClickType.LEFT, dir);
        else if(Input.GetMouseButtonDown(1))
            GameCtrl.me.selector.clicked(p, ClickType.RIGHT, dir);
    }
    void OnMouseEnter() {
        GameCtrl.me.selector.clicked(p, ClickType.ENTER, dir);
    }
    void OnMouseExit() {
        GameCtrl.me.selector.clicked(p, ClickType.EXIT, dir);
    }
    
    /// <summary>
    /// Unregisters the wall from the selector before the base removal.
    /// </summary>
    public override void RemoveSelf() {
        GameCtrl.me.selector.replaceWall(p, dir, null);
        base.RemoveSelf();
    }
    
    /// <summary>
    /// Only a wall that holds boiling oil has an ability; null means it can be used.
    /// </summary>
    public override string abilityActive() {
        string b = base.abilityActive();
        if(b != null) return b;
        if(!state.has(FortressUpgrades.boilingOil))
            return "This structure cannot do anything.";
        return null;
    }
    
    /// <summary>
    /// dir is appended after the base fields, and load and print read it back in that order.
    /// </summary>
    public override void save(BinaryWriter bw, bool netTest) {
        base.save(bw, netTest);
        bw.Write(dir);
    }
    public override void load(BinaryReader br) {
        base.load(br);
        dir = br.ReadPoint();
    }
    public static new void print(BinaryReader br, ref string s) {
        Structure.print(br, ref s);
        s += ", dir="+br.ReadPoint();
    }
}
