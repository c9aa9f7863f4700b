/*
 * A structure with no usable abilities. At each turn change that makes its owner the current
 * player, it damages every enemy unit within hex distance 2 by the sentry tower spell amount,
 * computed with level 0 and no caster.
 */
using UnityEngine;

public class SentryTower : Structure {
    public SentryTower() { }

    //deal damage to enemy units within range
    public override void ChangeTurn(int oldCurrent, int oldActive) {
        base.ChangeTurn(oldCurrent, oldActive);
        if(GameCtrl.me.currentPlayer == player) {
            print("attacking");
            // this.p is required because the loop variable p hides the field.
            foreach(Point p in Point.HexSurrounding(this.p, 2)) {
                Entity e = p.index<Entity>(GameCtrl.me.selector.occupied);
                if(e != null && e is Unit && ((Unit)e).player != player)
                    ((Unit)e).takeDamage(Abilities.spellDamage(Spells.sentryTower, 0, null), false, false, this, false);
            }
        }
    }

    public override string abilityActive() {
        return "This structure has no abilities.";
    }
}
