using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

public class AICtrl : MonoBehaviour {
    public bool allUnitsDone;
    public int player;
    private List<Unit> unitsWithAP;
    
    private UnitClass? wantToMake;
    private float lastAction;
	
	void Update() {
		// Failsafe: if no unit has acted for more than a second while it is our turn, the turn is
		// ended so play cannot stall.
		if (GameCtrl.me.currentPlayer == player && Time.time > lastAction + 1) {
			print("Failsafe timeout; ending AI turn");
			EndMyTurn();
		}
	}
	
	void EndMyTurn() {
		GameCtrl.me.ChangeTurn();
		print("Releasing control");
		// Clearing the list means a TakeTurn coroutine still iterating it stops issuing orders for
		// units it has not reached.
		if (unitsWithAP != null) unitsWithAP.Clear();
	}
	
    // Starts the AI controller
    public void StartTurn() {
        // Up to five purchase attempts; a class that could not be afforded stays in wantToMake and
        // is retried next turn instead of rerolling.
        for (int attempts = 0; attempts < 5; attempts++) {
            if (wantToMake == null) wantToMake = (UnitClass)UnityEngine.Random.Range(0, EntityStats.numUnits());
            if (GameCtrl.me.gold[player] >= EntityStats.price(wantToMake.Value)) {
                GameCtrl.me.units.CreateUnit(wantToMake.Value, player);
                wantToMake = null;
            }
        }
        
        unitsWithAP = new List<Unit>();
        foreach (Unit u in GameCtrl.me.units.units) if (u.player == player) unitsWithAP.Add(u);
        
        StartCoroutine(TakeTurn());
    }
    
    // Returns the first unit that still has action points, or null
    private Unit firstIdle() { return (unitsWithAP.Count == 0) ? null : unitsWithAP[0]; }

    private IEnumerator UnitAction(Unit duder) {
        // Loops until this unit's action points run out or the turn has passed to another player.
        while (GameCtrl.me.currentPlayer == player && duder.curAxnPoints > 0) {
            // Refreshed on every action so the Update failsafe only fires when nothing has
            // happened for a second.
            lastAction = Time.time;
            Unit closest = null;
            // A dying unit has already freed its tile (Unit.Die), so it is no target.
            foreach (Unit duderbad in GameCtrl.me.units.units) {
                if (duderbad.player != player && duderbad.curHealth > 0 && (closest == null || duder.p.Distance(duderbad.p) < duder.p.Distance(closest.p))) {
                    closest = duderbad;
                }
            }
            
            // With no enemy units left, the unit heads for the first fortress instead.
            Point p = (closest == null) ? GameCtrl.me.str.fortress[0].p  :  closest.p;

            if (duder.p.Distance(p) <= duder.attackRange) { // Close enough to enemy, attack
                int ap = duder.curAxnPoints;
                duder.attack(p.index(GameCtrl.me.selector.occupied), false);
                // A refused attack (a silenced unit) spends no action points, so the unit stops.
                if (duder.curAxnPoints == ap) break;
            } else { // Enemy far away, move closer
                CoroutineCallback cc = new CoroutineCallback();
                // Returning false from the waypoint callback also resumes the coroutine below once
                // the unit reaches a waypoint.
                duder.waypointCallback = (u) => { cc.callback(); return false; };
                string err = duder.Move(p);
                if (err != null) {
                    print(err);
                    // A failed move puts the unit into healing; no step follows, so there is
                    // nothing to wait for.
                    duder.setHeal(true);
                    break;
                }
                // Waits for the move to finish before re-evaluating the nearest enemy.
                yield return StartCoroutine(cc.coroutine());
            }
        }
    }
    
    public IEnumerator TakeTurn() {
        foreach(Unit u in unitsWithAP)
            yield return StartCoroutine(UnitAction(u));
        EndMyTurn();
    }
    
    
    // // // // Event Overrides // // // // 
    public void save(BinaryWriter bw) {}
    public void load(BinaryReader br) {}
}
