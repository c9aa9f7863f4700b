/*
 * A structure that adds a monument buff to every tile within sight/10 hexes and to this player's
 * units on those tiles, raising those units' attack damage by the monument spell's amount.
 * RemoveSelf strips the buffs and subtracts the same bonus from friendly units in the area. The
 * bonus reaches only units that are present when the monument is placed.
 */
using UnityEngine;

public class Monument : Structure {
    public Monument() { }
    
    public override void Init(Point pos, int play, StructureType id, Point dir) {
        base.Init(pos, play, id, dir);
        // A loaded game reads these buffs and bonuses back with its tiles and units.
        if (GameProperties.loadGame && GameCtrl.me.loading) return;
        //give provided buffs
        Buff mon = new Buff();
        mon.spell = Spells.monument;
        mon.player = player;
        // The radius is sight/10 with integer division, so sight 25 gives radius 2; one Buff
        // instance is added to every tile and friendly unit in the area.
        foreach(Point p in Point.HexSurrounding(pos, sight/10)) {
            Tile t = p.index<Tile>(GameCtrl.me.map.tilearray);
            t.buffs.Add(mon);
            Entity e = p.index<Entity>(GameCtrl.me.selector.occupied);
            if(e != null && e is Unit && ((Unit)e).player == player) {
                ((Unit)e).buffs.Add(mon);
                ((Unit)e).attackDamage += Abilities.spellDamage(Spells.monument, 0, null);
            }
        }
    }
    /// <summary>
    /// Undoes Init over the same area before the base removal runs.
    /// </summary>
    public override void RemoveSelf() {
        foreach(Point q in Point.HexSurrounding(p, sight/10)) { //don't deleminate because this is follow_through!
            Tile t = q.index<Tile>(GameCtrl.me.map.tilearray);
            Abilities.removeBuff(t.buffs, Spells.monument);
            Entity e = q.index<Entity>(GameCtrl.me.selector.occupied);
            if(e != null && e is Unit && ((Unit)e).player == player) {
                Abilities.removeBuff(((Unit)e).buffs, Spells.monument);
                ((Unit)e).attackDamage -= Abilities.spellDamage(Spells.monument, 0, null);
            }
        }
        base.RemoveSelf();
    }
    
    public override string abilityActive() {
        return "This structure has no abilities.";
    }
}
