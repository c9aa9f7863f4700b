/*
 * Gives every game object on the hex map its shared behaviour: health, armor, owner, sight,
 * visibility and a record of recent attackers. Init registers the entity in the global entity list
 * under a fresh ID and lights the hexes around it for its owner. takeDamage lowers health by armor
 * and marks the attacking Unit in hitBy. ChangeTurn counts those marks down, and AwardXP pays
 * experience to the attackers still listed. RemoveSelf undoes the sight, clears the occupied cell
 * and the list slot, then destroys the object. save, load and print share one field order.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using StructTypes;

public class Entity : MonoBehaviour {
	
	/// <summary>
	/// Counter shared by all entities; each Init takes its current value as the new entity's ID and
	/// then advances it, so IDs start at 0.
	/// </summary>
	public static int _entityID = 0;
	
	public int player, curHealth = 1, health = 1, armor, sight;
	public Point p;
	public Vector3 bias;
	public Vector2 viewDistance;
	public bool visible;
	/// <summary>
	/// Maps the entityID of each Unit that damaged this entity to how many of this owner's turn
	/// ends remain before that attacker is forgotten.
	/// </summary>
	public Dictionary<int, int> hitBy;
	public int entityID;

	public virtual void Init(Point pos, int play) {
		viewDistance = new Vector2(3, 1);
		hitBy = new Dictionary<int, int>();
		player = play;
		p = pos;
		
		noReceiveShadows(transform);
		
		this.setVisible();
		
		entityID = _entityID++;
		GameCtrl.me.entities.Add(this);
		
		// Passing initial=true skips removing an earlier bubble, so sight must already hold the
		// range when Init runs; Structure sets it before calling here.
		changeSight(sight, true);
		
	}

	private void noReceiveShadows(Transform root) {
		if (root.renderer)
			root.renderer.receiveShadows = false;
			
		foreach (Transform child in root)
			noReceiveShadows(child);
	}
	
	private void OnMouseOver() {
		// Clicked on with the mouse
		if(Input.GetMouseButtonDown(0))
			GameCtrl.me.selector.clicked(p, ClickType.LEFT);
		else if (Input.GetMouseButtonDown(1)) 
			GameCtrl.me.selector.clicked(p, ClickType.RIGHT);
	}
	
	private void OnMouseEnter() {
		// mouse over
		GameCtrl.me.selector.clicked(p, ClickType.ENTER);
	}
	
	private void OnMouseExit() {
		// mouse exit
		GameCtrl.me.selector.clicked(p, ClickType.EXIT);
	}
	
	public virtual void FixPosition() {
		transform.position = GameCtrl.me.map.FixHeight(transform.position, true);
	}
	
	public void setVisible() {
		setVisible(isVisible());
	}
	
	public virtual bool isVisible() {
		return !GameProperties.fog;
	}
	
	public virtual void setVisible(bool vis) {
		visible = vis;
		setVisible(transform, vis);
	}
	
	public static void setVisible(Transform root, bool val, Color? col=null) {
		
		// Objects named "link" are not toggled, but their children still are; a non-null col also
		// retints the material's _Color.
		if(root.renderer != null && root.name != "link") {
			root.renderer.enabled = val;
			if(col != null) {
				root.renderer.material.SetColor("_Color", (Color)col);
			}
		}
		
		foreach(Transform child in root)
			setVisible(child, val, col);
	}
	
	public static void setLayer(Transform root, int val) {
		root.gameObject.layer = val;
		foreach(Transform child in root)
			setLayer(child, val);
	}
	public virtual void ChangeTurn(int oldCurrent, int oldActive) {
		if (oldCurrent == player) {
			// The keys are copied first because entries are removed inside the loop, which a live
			// Dictionary enumeration does not allow. A mark set to 3 drops out when the third of
			// the owner's turns ends.
			foreach(int key in new List<int>(hitBy.Keys)) {
				hitBy[key]--;
				if (hitBy[key] == 0)
					hitBy.Remove(key);
			}
		}
	}
	
	public virtual bool cast(MonoBehaviour target, Spells spell) {
		if (target is Unit)
			((Unit)target).LookAt2D(transform.position);
		return true;
	}
	
	public virtual int takeDamage(int amount, bool magic, bool puredamage, Entity source, bool fromSoulLink = false) {
		// Only Unit sources are recorded, and a repeated hit resets that attacker's countdown to
		// 3.
		if (source is Unit) {
			if (hitBy.ContainsKey(source.entityID)) {
				hitBy[source.entityID] = 3;
			} else {
				hitBy.Add(source.entityID, 3);
			}
		}
		
		int effDamage;
		if (puredamage)
			effDamage = amount;
		else
			effDamage = (int)((1-(float)armor / (magic ? 1333f : 1000f)) * amount);

		curHealth -= effDamage;
		return effDamage;
	}
	
	public void changeSight(int newSightRange, bool initial) {
		if(!initial) removeSight();
		sight = newSightRange;
		addSight();
	}
	
	public virtual void addSight() {
		if(player < 0) { return; }
		// The radius is sight/10 by integer division, so sight 35 lights hexes within 3; entities
		// with a negative owner light nothing.
		foreach(Point pp in Point.HexSurrounding(p, sight/10)) {
			GameCtrl.me.map.Illuminate(pp, player);
		}
	}
	
	public virtual void removeSight() {
		if(player < 0) { return; }
		foreach(Point pp in Point.HexSurrounding(p, sight/10)) {
			GameCtrl.me.map.Deluminate(pp, player);
		}
	}
	
	public virtual void Die() {
		// removes self from the game
		RemoveSelf();
	}
	
	public void AwardXP(int xp) {
		foreach(KeyValuePair<int, int> kvp in hitBy) {
			// The attacker's ID is used as its index in the entity list, as RemoveSelf treats it;
			// attackers owned by this entity's own player gain nothing.
			Unit u = (Unit)GameCtrl.me.entities[kvp.Key];
			if(u != null && u.player != player)
				u.gainXP(xp);
		}
	}
	
	public virtual void RemoveSelf() {
		// remove sight bubble
		removeSight();
		
		if (p.index<Entity>(GameCtrl.me.selector.occupied) == this)
			p.setarr<Entity>(GameCtrl.me.selector.occupied, null);
		
		// The slot is nulled rather than removed, so other entities' IDs still index their own
		// slots.
		GameCtrl.me.entities[entityID] = null;
		
		Object.Destroy(gameObject);
	}
	
	public virtual Texture2D minimapIcon(out int dx, out int dy, out int s) {
		dx = dy = 3;
		s = 7;
		return (Texture2D) Resources.Load("Textures/minimap/unit");
	}
	
	private IEnumerator TakeDamageCoroutine() {
		print("Enemy taking damage!");
		((Unit)this).animation.CrossFade(EntityStats.animHit(((Unit)this).classID));
		yield return new WaitForSeconds(animation.clip.length - 0.5f);
		((Unit)this).animation.CrossFade(EntityStats.animIdle(((Unit)this).classID));
	}
	
	/// <summary>
	/// Only works when started as a coroutine; the damage is applied after the wait and its result
	/// is discarded.
	/// </summary>
	public IEnumerator delayTakeDamage(float time, int amount, bool magic, bool puredamage, Entity source, bool fromSoulLink = false) {
		yield return new WaitForSeconds(time);
		takeDamage(amount, magic, puredamage, source, fromSoulLink);
	}
	
	/// <summary>
	/// The field order here must match load and print exactly, since neither stores field names.
	/// </summary>
	public virtual void save(BinaryWriter bw, bool netTest) {
		bw.Write(entityID);
		bw.Write(curHealth);
		bw.Write(health);
		bw.Write(armor);
		bw.Write(sight);
		
		bw.Write(hitBy.Count);
		foreach (KeyValuePair<int, int> kvp in hitBy) {
			bw.Write(kvp.Key);
			bw.Write(kvp.Value);
		}
	}
	
	public virtual void load(BinaryReader br) {
		// Init gave this entity the next free ID; it goes back to its saved ID and that slot.
		GameCtrl.me.entities[entityID] = null;
		entityID = br.ReadInt32();
		GameCtrl.me.entities[entityID] = this;
		curHealth = br.ReadInt32();
		health = br.ReadInt32();
		armor = br.ReadInt32();
		// Kept in a local because changeSight's removeSight still needs the old range in sight to
		// clear the bubble Init lit.
		int savedSight = br.ReadInt32();
		
		int count = br.ReadInt32();
		hitBy = new Dictionary<int, int>();
		for (int i = 0; i < count; i++) {
			hitBy.Add(br.ReadInt32(), br.ReadInt32());
		}
		
		// Init lit the map with the class's sight; that light goes before the saved sight lights it.
		changeSight(savedSight, false);
	}
	
	/// <summary>
	/// Reads a record in save's order and appends it as text, which consumes the entity's bytes
	/// from the stream.
	/// </summary>
	public static void print(BinaryReader br, ref string s) {
		s += ", entityID=" + br.ReadInt32();
		s += ", curHealth=" + br.ReadInt32();
		s += ", health=" + br.ReadInt32();
		s += ", armor=" + br.ReadInt32();
		s += ", sight=" + br.ReadInt32();
		int count = br.ReadInt32();
		
		s += ", hitBy={";
		for (int i = 0; i < count; i++) {
			s += "[" + br.ReadInt32() + "=>" + br.ReadInt32() + "],";
		}
		s += "}";
	}
}
