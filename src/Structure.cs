/*
 * Extends Entity for buildings with a type, direction, upgrade state and an upgraded-this-turn
 * flag. Init takes health, armor, sight and view distance from EntityStats for the type, and
 * registers the structure with the structure controller. Each frame, Update kills it once health
 * reaches zero, awarding XP to recorded attackers. Demolish refunds gold, tells other networked
 * clients and removes it.
 */
using UnityEngine;
using System.IO;
using StructTypes;

public class Structure : Entity {
	public StructureType structureID;
	public Point dir;
	public FortressUpgrades state;
	public bool upgradedToday;

	
	public virtual void Init(Point pos, int play, StructureType id, Point d) {
		// Set before base.Init because that call lights the map with the current sight value.
		sight = EntityStats.sight(id);
		base.Init(pos, play);
		structureID = id;
		dir = d;
		state = FortressUpgrades.None;
		
		viewDistance = EntityStats.viewDistance(id);
		
		// Replaces the default health of 1 from Entity with the type's value, starting at full
		// health.
		health = curHealth = EntityStats.health(id);
		armor = EntityStats.armor(id);
		
		setLayer(transform, LayerMask.NameToLayer("structures"));
		// Stays visible if fog is off or if the hex is revealed to the player at this machine.
		setVisible(visible || GameCtrl.me.map.isRevealed(p, GameCtrl.me.activePlayer));
		transform.parent = GameCtrl.me.str.transform;
		
		GameCtrl.me.str.structures.Add(this);
	}
	
	protected virtual void Update() {
		// check for death
		if(curHealth <= 0) {
			// dead
			curHealth = 0;
			Die();
		}
	}
	
	public override bool isVisible() {
		return base.isVisible() || GameCtrl.me.map.isRevealed(p, GameCtrl.me.activePlayer);
	}
	
	/// <summary>
	/// Visibility goes through updateState so subclasses can change how the state is shown.
	/// </summary>
	public override void setVisible(bool vis) {
		visible = vis;
		updateState();
	}
	
	public override void ChangeTurn(int oldCurrent, int oldActive) {
		base.ChangeTurn(oldCurrent, oldActive);
		if (oldCurrent == player) {
			upgradedToday = false;
		}
	}
	
	public virtual void updateState() {
		setVisible(transform, visible);
	}
	
	public override void Die() {
		AwardXP(EntityStats.xp(structureID));
		RemoveSelf();
	}
	
	public virtual void Demolish() {
		// Passes minus half the price to NeedGold, so a price of 150 gives -75 by integer
		// division.
		GameCtrl.me.NeedGold(player, -EntityStats.price(structureID) / 2);
		
		// Only the client whose player is taking the turn sends the RPC, so receivers that
		// demolish do not send it again.
		if(GameCtrl.me.activePlayer == GameCtrl.me.currentPlayer && GameProperties.networked)
			NetworkCtrl.me.networkView.RPC("demolish", RPCMode.OthersBuffered, entityID);
			
		RemoveSelf();
	}
	
	public override void RemoveSelf() {
		if(GameCtrl.me.str.selected == this)
			GameCtrl.me.selector.deselectAll();
		GameCtrl.me.str.structures.Remove(this);
		base.RemoveSelf();
	}
	public override Texture2D minimapIcon(out int dx, out int dy, out int s) {
		dx = 5;
		dy = 4;
		s = 10;
		
		Texture2D tex = (Texture2D) Resources.Load("Textures/minimap/" + EntityStats.name(structureID));
		if (tex != null) return tex;
		
		// fall back to base
		return base.minimapIcon(out dx, out dy, out s);
	}
	
	public virtual bool useTarget() { return false; }
	public virtual string abilityActive() {
		if(GameCtrl.me.activePlayer != player) return "This is not your unit.";
		if(GameCtrl.me.currentPlayer != player) return "It is not your turn.";
		return null;
	}
	
	public override void save(BinaryWriter bw, bool netTest) {
		base.save(bw, netTest);
		// Appended after the Entity fields, so load and print must read them in this same order.
		bw.Write((ushort)state);
		bw.Write(upgradedToday);
	}
	
	public override void load(BinaryReader br) {
		base.load(br);
		state = (FortressUpgrades)br.ReadUInt16();
		upgradedToday = br.ReadBoolean();
	}
	
	public static void print(BinaryReader br, ref string s) {
		Entity.print(br, ref s);
		s += ", state=" + br.ReadUInt16();
		s += ", upgradedToday=" + br.ReadBoolean();
	}
}
