/*
 * Creates, selects, commands and saves units. The CreateUnit overloads end in one that checks map
 * range, occupancy, the player's wheat cap and gold. It then spawns the coloured model, registers
 * the unit in the occupied grid and the units list, and adds its wheat to the player's population.
 * GUI commands (Move, attack, recover, defend, castSpell) act on the selected unit. ChangeTurn,
 * StartTurn and the save routines walk the units list.
 */
using UnityEngine;
using System.IO;
using System.Collections;
using System.Collections.Generic;

public class UnitCtrl : MonoBehaviour {
	public Unit selected;
	public List<Unit> units = new List<Unit>();
	
	void Update() {
		UpdateProgress(false);
	}
	
	public bool CreateUnit(UnitClass classID) {
		return CreateUnit(classID, GameCtrl.me.currentPlayer);
	}
	public bool CreateUnit(UnitClass classID, int player) {
		// Units spawn next to a fortress, so this returns false until the fortress array exists.
		if(GameCtrl.me.str.fortress == null) {
			return false;
		}
		Point origin = GameCtrl.me.str.fortress[player].p;
		Point newUnit = GameCtrl.me.map.findSpot(origin, player);
		return (newUnit != origin && CreateUnit(classID, player, newUnit));
	}
	public bool CreateUnit(UnitClass classID, int player, Point coord) {
		if(coord.Length() > GameProperties.mapsize - 1) {
			return false;
		}
		if(GameCtrl.me.selector.isOccupied(coord)) {
			return false;
		}
		// Example: population 20, cap 25 and a class costing 10 wheat gives 30 > 25, so creation
		// is refused. The message is shown only when activeAndCurrent holds for that player.
		if(GameCtrl.me.unitpops[player] + EntityStats.wheat(classID) > GameCtrl.me.unitcaps[player]) {
			if(GameCtrl.me.activeAndCurrent(player)) {
				GameCtrl.me.msg.addMessage("Cannot create unit. Not enough wheat.");
			}
			print ("Would exceed unit cap!");
			return false;
		}
		if(!GameCtrl.me.NeedGold(player, EntityStats.price(classID))) {
			if(GameCtrl.me.activeAndCurrent(player)) {
				GameCtrl.me.msg.addMessage("Not enough gold.");
			}
			print ("Too much money!");
			return false;
		}
		
		print ("Making duder for " + player);

		// store in 3D space
		Vector3 newpos = GameCtrl.me.map.HexPosition3D(coord, true);
		GameObject unit = (GameObject) Instantiate(
			Resources.Load("Models/Units/" + EntityStats.name(classID) + " " + GameProperties.colorNames[player]),
			newpos, Quaternion.Euler(0, Random.value*360, 0));
		Unit us = (Unit)unit.AddComponent(EntityStats.name(classID));
		// With barracks, Init gets 2 as its last argument instead of 1. An aetherial tower adds 10
		// to manaRegen.
		bool hasbarrax = EntityStats.has(GameCtrl.me.str.fortress[player].state, FortressUpgrades.barracks);
		us.Init(coord, player, classID, hasbarrax ? 2 : 1);
		if(EntityStats.has(GameCtrl.me.str.fortress[player].state, FortressUpgrades.aetherialTower)) { //aetherial tower
			us.manaRegen += 10;
		}
		coord.setarr(GameCtrl.me.selector.occupied, us);
		unit.transform.parent = transform;
		units.Add (us);
		GameCtrl.me.unitpops[player] += EntityStats.wheat(classID);
		// The createUnit RPC is sent only when activeAndCurrent holds for the owner.
		if(GameProperties.networked && GameCtrl.me.activeAndCurrent(player)) {
			NetworkCtrl.me.networkView.RPC("createUnit", RPCMode.Others, (int)classID, player, coord.i, coord.j);
		}
		if(us.player == GameCtrl.me.activePlayer) {
			GameCtrl.me.aud.playSound(us, VoiceType.Train);
		}
		return true;
	}
	
	public Unit getUnit(int unitID) {
		// The is test checks the runtime type, so an entity that is not a Unit yields null.
		Entity e = GameCtrl.me.entities[unitID];
		if(e is Unit) { // circumvent Unity's retarded f-ing operator override
			return (Unit)e;
		}
		return null;
	}
	
	private void UpdateProgress(bool force) {
		if(selected != null) {
			GameCtrl.me.unitGUI.hpBar.SetProgress(selected.curHealth, selected.health, force);
			GameCtrl.me.unitGUI.mpBar.SetProgress(selected.curMana, selected.mana, force);
			GameCtrl.me.unitGUI.apBar.SetProgress(selected.curAxnPoints, selected.axnPoints, force);
			GameCtrl.me.unitGUI.xpBar.SetProgress(selected.curXp, selected.xp, force);
		}
	}
	
	public bool isOccupied(Point p) {
		// True only when the tile is occupied and unitAtPoint also reports a unit there.
		return GameCtrl.me.selector.isOccupied(p) && GameCtrl.me.selector.unitAtPoint(p);
	}
	
	public void Select(Point p) {
		if(GameCtrl.me.selector.unitAtPoint(p)) {
			Select((Unit)GameCtrl.me.selector.getObjectAt(p));
		}
	}
	
	public void Select(Unit unit) {
		GameCtrl.me.unitCam.switchTarget(selected = unit);
		GameCtrl.me.selectionIcon.switchTargetUnit(unit);
		UpdateProgress(true);
		if(unit != null && unit.player == GameCtrl.me.activePlayer) {
			GameCtrl.me.aud.playSound(unit, VoiceType.Select);
		}
	}
	
	public void Move(Point p) {
		if(selected == null) {
			return;
		}
		// Orders are taken only for units of the local active player, and only when that player is
		// not AI-controlled. A null message from Unit.Move means the order succeeded.
		if(selected.player == GameCtrl.me.activePlayer && !GameProperties.isAi[GameCtrl.me.activePlayer]) {
			string message = selected.Move(p);
			if(message == null) {
				Entity a = p.index(GameCtrl.me.selector.occupied);
				// The attack voice plays when the target tile holds a visible entity of another
				// player that is not a Mine. Every other target gets the plain move voice.
				if(a != null && a.visible && a.player != selected.player && !(a is Mine)) {
					GameCtrl.me.aud.playSound(selected, VoiceType.MoveAtk);
				} else {
					GameCtrl.me.aud.playSound(selected, VoiceType.Move);
				}
			} else {
				// The reject animation depends on this exact string from Unit.Move, with the idle
				// animation queued after it.
				if(message == "Unable to move to this position.") {
					selected.animation.Play(EntityStats.animRej(selected.classID));
					selected.animation.PlayQueued(EntityStats.animIdle(selected.classID));
				}
				GameCtrl.me.msg.addMessage(message);
			}
		}
	}
	
	public void recover() {
		if(GameProperties.networked && GameCtrl.me.activePlayer != GameCtrl.me.currentPlayer) {
			GameCtrl.me.msg.addMessage("It is not your turn");
			return;
		}
		if(selected != null) {
			if(GameCtrl.me.activeAndCurrent(selected.player)) {
				// Acts as a toggle: the state is switched on when the recover buff is absent and
				// off when it is present.
				selected.setHeal(!Abilities.hasBuff(selected.buffs, Spells.recover));
			}
		}
	}
	
	public void defend() {
		if(GameProperties.networked && GameCtrl.me.activePlayer != GameCtrl.me.currentPlayer) {
			GameCtrl.me.msg.addMessage("It is not your turn");
			return;
		}
		if(selected != null) {
			if(GameCtrl.me.activeAndCurrent(selected.player)) {
				selected.setDefend(!Abilities.hasBuff(selected.buffs, Spells.defend));
			}
		}
	}
	
	public void castSpell(int i) {
		if(GameProperties.networked && GameCtrl.me.activePlayer != GameCtrl.me.currentPlayer) {
			GameCtrl.me.msg.addMessage("It is not your turn");
			return;
		}
		if(selected != null) {
			if(GameCtrl.me.activeAndCurrent(selected.player)) {
				print("Casting spell");
				// i indexes the class's spell list from EntityStats.spells, the same list the
				// ability bar and its hotkeys count through.
				selected.requestCast(EntityStats.spells(selected.classID)[i]);
			}
		}
	}
	
	public void ClickOn(Unit u) {
		if(selected != null && GameCtrl.me.activeAndCurrent(selected.player) && u.player != selected.player) {
			Move(u.p); // move-attack
		}
	}
	public void attack(Point p) {
		attack(p, Point.zero);
	}
	
	// we are requesting to attack this place with a specified direction
	public void attack(Point p, Point dir) {
		if(selected == null) {
			return;
		}
		
		// don't attack location under fog
		if(GameProperties.fog && !GameCtrl.me.map.isIlluminated(p, selected.player) && !GameCtrl.me.map.isIlluminated(p+dir, selected.player)) {
			GameCtrl.me.msg.addMessage("Cannot attack a tile you cannot see.");
			return;
		}
		
		Entity e = GameCtrl.me.selector.getObjectAt(p, dir);
		
		// no unit
		if(e == null) {
			GameCtrl.me.msg.addMessage("There is nothing to attack.");
			return;
		}
		
		// select pattern for unit
		selected.attack(e, false);
	}
	
	// directly sets position of unit
	public void setPosition(Unit u, Point p) {
		// The old cell is cleared while u.p still holds the old point. After the reassignment, the
		// unit is written at the new one.
		u.p.setarr(GameCtrl.me.selector.occupied, null);
		u.p = p;
		u.p.setarr(GameCtrl.me.selector.occupied, u);
		u.setVisible();
	}
	
	// callback when the turn changes
	public void ChangeTurn(int oldCurrent, int oldActive) {
		// The current player is charged -40 gold, plus -25 for each Mine they own, before every
		// unit gets the callback.
		GameCtrl.me.NeedGold(GameCtrl.me.currentPlayer, -40);
		foreach(Structure s in GameCtrl.me.str.structures) {
			if(s is Mine && s.player == GameCtrl.me.currentPlayer) {
				GameCtrl.me.NeedGold(GameCtrl.me.currentPlayer, -25);
			}
		}
		foreach(Unit u in units) {
			u.ChangeTurn(oldCurrent, oldActive);
		}
	}
	
	// tell every unit descriptor that it's the turn of the player
	public void StartTurn() {
		GameCtrl.me.NeedGold(GameCtrl.me.currentPlayer, -40);
		foreach(Unit u in units) {
			u.StartTurn();
		}
	}
	
	// update visible information
	public void updateUnitVisible(Point p) {
		Entity e = p.index(GameCtrl.me.selector.occupied);
		if(e is Unit) {
			((Unit)e).setVisible(GameCtrl.me.map.isIlluminated(p, GameCtrl.me.activePlayer));
		}
	}
	
	// savegames
	public void saveGame(BinaryWriter bw) {
		// Each record holds the point, a class byte, a player sbyte and an illusion flag, then
		// fatherID only for illusions, then the unit's own data.
		bw.Write(units.Count);
		foreach(Unit u in units) {
			bw.Write(u.p);
			bw.Write((byte)u.classID);
			bw.Write((sbyte)u.player);
			bw.Write(u is Illusion);
			if(u is Illusion) {
				bw.Write(((Illusion)u).fatherID);
			}
			u.save(bw, false);
		}
	}
	
	// load from savegame
	public IEnumerator loadGame(BinaryReader br) {
		int l = br.ReadInt32();
		units = new List<Unit>(l);
		for(int i = 0; i < l; i++) {
			Point p = br.ReadPoint();
			UnitClass classID = (UnitClass)br.ReadByte();
			int player = br.ReadSByte();
			// A fatherID of -1 marks a regular unit. Otherwise an Illusion component is added and
			// given the saved fatherID.
			int fatherID = br.ReadBoolean() ? br.ReadInt32() : -1;
			Vector3 startpos = GameCtrl.me.map.HexPosition3D(p, true);
			GameObject unit = (GameObject) Instantiate(
				Resources.Load("Models/Units/" + EntityStats.name(classID) + " " + GameProperties.colorNames[player]),
				startpos, Quaternion.Euler(0, Random.value*360, 0));
			Unit us;
			if(fatherID == -1) {
				us = (Unit)unit.AddComponent(EntityStats.name(classID));
			} else {
				us = unit.AddComponent<Illusion>();
				((Illusion)us).fatherID = fatherID;
			}
			// Init gets no barracks argument here. load then restores the saved state, and
			// updateIllusColor runs after it.
			us.Init(p, player, classID);
			p.setarr(GameCtrl.me.selector.occupied, us);
			unit.transform.parent = transform;
			units.Add(us);
			us.load(br);
			us.updateIllusColor();
		}
		if(GameCtrl.checkpoint()) {
			yield return null;
		}
	}
}
