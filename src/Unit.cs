using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.IO;

/// <summary>
/// A unit on the hex map. Each frame it animates along one hex step at a time. It spends action
/// points per step and fights through attack and counterattack. Its state is saved in a fixed field
/// order shared by save, load and print.
/// </summary>
public class Unit : Entity {
	/// <summary>
	/// This Unit's class.
	/// </summary>
	public UnitClass classID;
	/// <summary>
	/// The current amount of mana this Unit has.
	/// </summary>
	public int curMana;
	/// <summary>
	/// The maximum mana this Unit can have.
	/// </summary>
	public int mana;
	/// <summary>
	/// The amount of mana this Unit regenerates every round.
	/// </summary>
	public int manaRegen;
	/// <summary>
	/// The current level of this Unit.
	/// </summary>
	public int level;
	/// <summary>
	/// The amount of xp this Unit must gain every level.
	/// </summary>
	public int xp;
	/// <summary>
	/// The amount of xp this Unit has.
	/// </summary>
	public int curXp;
	/// <summary>
	/// The amount of Battle Points this Unit has.
	/// </summary>
	public int bp;
	/// <summary>
	/// The modifier applied to this Unit's xp gains.
	/// </summary>
	public float xpMultiplier;
	/// <summary>
	/// The range to this Unit's attacks.
	/// </summary>
	public int attackRange;
	/// <summary>
	/// The damage to this Unit's normal attacks.
	/// </summary>
	public int attackDamage;
	/// <summary>
	/// The array of this Unit's spells' levels in order (1-4.)
	/// </summary>
	public int[] spellLevels;
	/// <summary>
	/// The array of spells' cooldowns in order for all the spells for this Unit.
	/// </summary>
	public int[] spellCD;
	/// <summary>
	/// The array of buffs applied to this Unit.
	/// </summary>
	public List<Buff> buffs;
	/// <summary>
	/// The amount of Action Points this Unit has curently.
	/// </summary>
	public int curAxnPoints;
	/// <summary>
	/// The amount of Action Points this Unit has total.
	/// </summary>
	public int axnPoints;

	public Point fromPt;
	public Point goal;

	Vector3 origLoc, origSpd;
	float time;
	float moveT;
	float speed;
	const float walkCalib = 0.8f;
	Shader old;
	Pathfinder path;
	public Progress healthBar;
	public System.Func<Unit,bool> waypointCallback;
	public System.Action<Unit> goalCallback;
	bool dyingAnim;
	
    /// <summary>
    /// Initialize this Unit at the given level.
    /// </summary>
    /// <param name="pos">The starting point on the map</param>
    /// <param name="play">The player this Unit represents</param>
    /// <param name="cID">The unit class</param>
    /// <param name="lvl">The starting level of this Unit</param>
    public void Init(Point pos, int play, UnitClass cID, int lvl) {
		// Each iteration passes exactly the current threshold. Since gainXP gains at most one
		// level per call, this adds lvl-1 levels, capped at 5.
		Init(pos, play, cID);
		for(;lvl>1;lvl--)
			gainXP(xp, false);
	}

    /// <summary>
    /// Initialize this unit at level 1.
    /// </summary>
    /// <param name="pos">The starting point on the map</param>
    /// <param name="play">The player this Unit represents</param>
    /// <param name="cID">The unit class</param>
    public virtual void Init(Point pos, int play, UnitClass cID) {
		sight = EntityStats.sight(cID);
		base.Init(pos, play);
		classID = cID;
		fromPt = goal = pos;
		resetMovement(true);
		dyingAnim = false;
		xpMultiplier = 1f;
		this.bias = EntityStats.bias(cID);
		this.viewDistance = EntityStats.viewDistance(cID);
		health = curHealth = EntityStats.health(cID);
		armor = EntityStats.armor(cID);
		attackDamage = EntityStats.attackDamage(cID);
		attackRange = EntityStats.attackRange(cID);
		mana = EntityStats.mana(cID);
		// Units start with a quarter of their maximum mana.
		curMana = mana/4;
		manaRegen = EntityStats.manaRegen(cID);
		axnPoints = curAxnPoints = EntityStats.ap(cID);
		buffs = new List<Buff>();
		spellLevels = new int[4] {1, 1, 1, 1};
		spellCD = new int[4];
		curXp = 0;
		xp = 100;
		level = 1;
		healthBar = gameObject.AddComponent<Progress>().Init();
		healthBar.setVisible(false);
		healthBar.showText=false;
		healthBar.backgroundStyle = 1;
		healthBar.padding = 0;
		healthBar.SetProgress(curHealth, health, true);

		animation[EntityStats.animIdle(classID)].wrapMode = WrapMode.Loop;
		animation[EntityStats.animRun(classID)].wrapMode = WrapMode.Loop;
		animation[EntityStats.animWalk(classID)].wrapMode = WrapMode.Loop;
		animation[EntityStats.animDie(classID)].wrapMode = WrapMode.ClampForever;
		foreach(string[] s in EntityStats.animMelee(classID))
			foreach(string n in s)
				animation[n].wrapMode = WrapMode.Once;
		animation[EntityStats.animHit(classID)].wrapMode = WrapMode.Once;
		animation[EntityStats.animRej(classID)].wrapMode = WrapMode.Once;
	}
	
	void Update () {
		this.animation.enabled = !GameCtrl.me.paused;
		if(GameCtrl.me.paused || GameCtrl.me.loading) return;
		time += Time.deltaTime;
		float walkRate = GameCtrl.me.walkRate[player];
		this.animation[EntityStats.animRun(classID)].speed = walkRate;
		
		
		// Only the caster draws the soul-link line, so each linked pair gets one line. It is
		// hidden unless both ends are visible.
		if(Abilities.hasBuff(this.buffs, Spells.soulLink)) {
			Buff bb = Abilities.getBuff(this.buffs, Spells.soulLink);
			if(bb.caster == this) {
				LineRenderer link = transform.Find("link").GetComponent<LineRenderer>();
				bool vis = this.visible && bb.linkedTo.visible;
				link.enabled = vis;
				if(vis) {
					Vector3 a = this.transform.position + Vector3.up*0.7f;
					Vector3 b = bb.linkedTo.transform.position + Vector3.up*0.7f;
					float dist = (b-a).magnitude;
					Vector3 dir = Vector3.Cross(b-a, Vector3.up);
					// The wave amplitude and the vertex count grow with the square root of
					// distance. For example, a distance of 3 gives amp 2, which gives 22 vertices,
					// and dir is shrunk by the same factor.
					float amp = Mathf.Sqrt(dist+1);
					dir /= amp;
					link.material.mainTextureScale = new Vector2(0.3f*dist, 1);
					link.material.mainTextureOffset = new Vector2(link.material.mainTextureOffset.x + 0.1f*dist*Time.deltaTime, 0);
					int nsegs = (int)(2 + 10*amp);
					link.SetVertexCount(nsegs);
					for(int i=0; i<nsegs; i++) {
						float t = (float)i/(nsegs-1);
						// t(1-t) is zero at both ends, so the line stays attached to both units
						// while the middle waves and jitters.
						float curve = t*(1-t);
						Vector3 pos = t*b + (1-t)*a;
						pos += 0.4f*curve*Mathf.Sin(5*t + time)*dir;
						pos += 0.4f*curve*Random.insideUnitSphere;
						link.SetPosition(i, pos);
					}
				}
			}
		}
		if(curHealth <= 0 && !dyingAnim) {
			curHealth = 0;
			// time is set negative so the sinking below only starts 0.5 s before the death
			// animation ends.
			time=-(animation[EntityStats.animDie(classID)].length-0.5f); //subtract from time to delay
			dyingAnim = true;
			Die();
		} 
		// When fromPt equals p the unit is at rest. It is pinned to its hex centre every frame and
		// no curve is followed.
		if(fromPt == p) {
			this.transform.position = GameCtrl.me.map.HexPosition3D(p);
			origSpd = this.transform.forward;
			if(dyingAnim && time > 0) {
				float sinkT = time;
				// The sink depth is 0.3*(t - 1 + e^-t). It is 0 with zero velocity at t=0 and then
				// drops at about 0.3 units per second. For example, t=1 gives about 0.11 and t=3
				// gives about 0.61.
				this.transform.position -= 0.3f*(sinkT - 1 + Mathf.Exp(-sinkT))*Vector3.up;
			}
			return;
		}
		// Once a step's curve is finished, the next step is planned. Before that, PlanMyRoute may
		// stop at the waypoint callback.
		if(moveT >= 1) PlanMyRoute(true);
		Vector3 loc, dLoc;
		// Starting with twice the previous facing makes each step leave in the direction the unit
		// was already moving. This keeps turns between hexes smooth.
		Curve(origLoc, 2*origSpd, MapCtrl.HexPosition(p), moveT, out loc, out dLoc);
		// Dividing by the tangent length makes world speed about 2*walkRate per second however
		// long the curve is. moveT therefore measures progress along the curve rather than time.
		moveT += 2*walkRate*Time.deltaTime/dLoc.magnitude;
		this.transform.rotation = Quaternion.LookRotation(dLoc);
		this.transform.position = GameCtrl.me.map.FixHeight(loc);
	}
	
	/// <summary>
	/// A quadratic path from start to end whose starting velocity is spd. loc is start at t=0 and
	/// end at t=1, and dLoc is its derivative. For example, start (0,0,0), spd (2,0,0), end (1,0,1)
	/// gives corr (-1,0,1). At t=0.5, loc is (0.75,0,0.25) and dLoc is (1,0,1).
	/// </summary>
	static void Curve(Vector3 start, Vector3 spd, Vector3 end, float t, out Vector3 loc, out Vector3 dLoc) {
		Vector3 corr = end - start - spd;
		loc = start + t*spd + t*t*corr;
		dLoc = spd + 2*t*corr;
	}

	/// <summary>
	/// Piecewise time curve split at t=walkCalib.
	/// </summary>
	/// <param name="mt">The time t</param>
	/// <param name="prop">Set to the speed proportion at time t.</param>
	static float tCurve(float mt, out float prop) {
		if(mt < walkCalib) {
			prop = 1;
			return mt*2/(1+walkCalib);
		} else {
			prop = (1-mt)/(1-walkCalib);
			return 1 - (1-mt)*(1-mt)/((1-walkCalib)*(1+walkCalib));
		}
	}
	
	public void resetMovement(bool snapPos) {
		moveT = 0;
		origSpd = this.transform.forward;
		if(snapPos) {
			this.transform.position = GameCtrl.me.map.HexPosition3D(fromPt);
			origLoc = MapCtrl.HexPosition(fromPt);
		} else {
			origLoc = this.transform.position;
			origLoc.y = 0;
		}
		if(fromPt == p)
			this.animation.CrossFade(EntityStats.animIdle(classID));
		else
			this.animation.CrossFade(EntityStats.animRun(classID));
	}
	
	/// <summary>
	/// Is the object currently displayable by the game?
	/// </summary>
	public override bool isVisible() {
		return base.isVisible() || GameCtrl.me.map.isIlluminated(p, GameCtrl.me.activePlayer);
	}
	public override void FixPosition() {
	}

	/// <summary>
	/// Move this Unit to the specified Tile on the Map
	/// </summary>
	/// <returns>An error message; null if no error.</returns>
	/// <param name="q">Destination for the Unit</param>
	public string Move(Point q) {
		goal = q;
		if(!Abilities.canMove(this))
			return updateAndReturn<string>(null, "This unit cannot move.");
		if(curAxnPoints <= 0)
			return updateAndReturn<string>(null, null);
		if(this.visible)
			GameCtrl.me.cam.follow(this.transform);
		if(p == fromPt) {
			origLoc = MapCtrl.HexPosition(p);
			return PlanMyRoute(false);
		} else
			return updateAndReturn<string>(null, null);
	}
	/// <summary>
	/// The callback returns false, so the unit stops after its first step and the coroutine then
	/// finishes.
	/// </summary>
	IEnumerator MoveCR(Point p) {
		CoroutineCallback cc = new CoroutineCallback();
		waypointCallback = delegate(Unit u) {
			cc.callback();
			return false;
		};
		Move(p);
		yield return StartCoroutine(cc.coroutine());
	}
	/// <summary>
	/// Every exit of a move request goes through here. It refreshes the selection path display and
	/// restarts the curve from the current position.
	/// </summary>
	protected T updateAndReturn<T>(Pathfinder pf, T v) {
		if(GameCtrl.me.units.selected == this)
			GameCtrl.me.selectionIcon.UpdatePath(this, pf);
		resetMovement(false);
		return v;
	}

	/// <summary>
	/// Computes the path of this Unit to the current goal.
	/// </summary>
	/// <returns>A string containing any error messages in the pathfinding.</returns>
	/// <param name="callback">If set to <c>true</c>, waypointCallback should be called on the path.</param>
	string PlanMyRoute(bool callback) {
		// A waypoint callback that returns false stops the unit on its current tile and clears the
		// remaining route.
		if(waypointCallback != null && callback && !waypointCallback(this)) {
			goal = fromPt = p;
			this.animation.CrossFade(EntityStats.animIdle(classID));
			return updateAndReturn<string>(null, null);
		}
		Abilities.applyTileBuffs(this, p.index<Tile>(GameCtrl.me.map.tilearray));
		if(p == goal || !Abilities.canMove(this)) {
			goal = p;
			this.fromPt = p;
			if(goalCallback != null)
				goalCallback(this);
			this.animation.CrossFade(EntityStats.animIdle(classID));
			return updateAndReturn<string>(null, Abilities.canMove(this) ? null : "This unit cannot move.");
		}

		// Only one step is taken per call. start is advanced to the next tile on the path, and ft
		// > 0 means a next tile exists.
		Pathfinder pf = path = makePF(goal);
		Point start = p;
		int ft = pf.Move(ref start);
		if(ft > 0) {
			int cost = GameCtrl.me.map.TileCost(start, this);
			Buff hst = null; int i = Abilities.buffIndex(buffs, Spells.haste);
			if(i != -1) hst = buffs[i];
			// Haste adds to the spendable points for this step.
			int axnPoints = curAxnPoints + (hst == null ? 0 : (int)hst.val);
			if(cost > 0 && axnPoints >= cost && GameCtrl.me.currentPlayer == player && !GameCtrl.me.IsOccupied(start, this)) {
				// Moving cancels healing and defending. Each of these calls costs 1 AP only if
				// that state was active.
				setDefend(false);
				setHeal(false);
				fromPt = p;
				// Sight is removed while p is still the old tile and added back after setPosition.
				// Both use p and its forest flag, so swapping this order would leave stale lit
				// tiles.
				removeSight();
				if(GameCtrl.me.activeAndCurrent(player) && GameProperties.networked)
					NetworkCtrl.me.networkView.RPC("synchPos", RPCMode.OthersBuffered, this.entityID, p.i, p.j, fromPt.i, fromPt.j, goal.i, goal.j, this.transform.position);
				GameCtrl.me.units.setPosition(this, start);
				addSight();
				if(GameCtrl.me.activeAndCurrent(player) && GameProperties.networked) {
					NetworkCtrl.me.networkView.RPC("synchStats", RPCMode.OthersBuffered, curHealth, curMana, curAxnPoints, entityID);
					NetworkCtrl.me.networkView.RPC("moveUnit", RPCMode.OthersBuffered, entityID, p.i, p.j);
				}
				// The cost is taken from haste first. For example, 2 AP plus 3 haste minus a cost
				// of 2 leaves haste at 1 and AP at 2. If the remainder is no more than
				// curAxnPoints, haste drops to 0 and AP becomes the remainder.
				axnPoints -= cost;
				if(hst != null && axnPoints > curAxnPoints) {
					hst.val = axnPoints-curAxnPoints;
				} else {
					if(hst != null) hst.val = 0;
					curAxnPoints = axnPoints;
				}
				if(GameProperties.fog && GameCtrl.me.map.isIlluminated(fromPt, GameCtrl.me.activePlayer) && !GameCtrl.me.map.isIlluminated(p, GameCtrl.me.activePlayer)) {
					this.setVisible(false);
					if(GameCtrl.me.selector.selected == this) {
						GameCtrl.me.selector.deselectAll();
					}
				} else if(GameProperties.fog && !GameCtrl.me.map.isIlluminated(fromPt, GameCtrl.me.activePlayer) && GameCtrl.me.map.isIlluminated(p, GameCtrl.me.activePlayer)) {
					this.setVisible(true);
				}
				// The step goes from one unlit tile to another, so the player cannot see it. The
				// unit is snapped to the tile and the next step is planned at once, without
				// animating.
				if(GameProperties.fog && !GameCtrl.me.map.isIlluminated(fromPt, GameCtrl.me.activePlayer) && !GameCtrl.me.map.isIlluminated(p, GameCtrl.me.activePlayer)) {
					this.transform.position = GameCtrl.me.map.HexPosition3D(p);
					return PlanMyRoute(true);
				}
				return updateAndReturn<string>(path, null);
			} else {
				fromPt = p;
				this.animation.CrossFade(EntityStats.animIdle(classID));
				if(goalCallback != null)
					goalCallback(this);
				return updateAndReturn<string>(path, null);
			}
		} else {
			this.fromPt = p;
			if(goalCallback != null)
				goalCallback(this);
			this.animation.CrossFade(EntityStats.animIdle(classID));
			return updateAndReturn<string>(path, "Unable to move to this position.");
		}
	}
	public Pathfinder makePF(Point goal) {
		// A cost of 0 marks an edge as impassable. This applies to edges leaving the map radius,
		// and to visibly blocked or occupied tiles other than the unit's own tile and the goal.
		return new Pathfinder(p, goal, delegate(Point pt, Point dp) {
			if(pt.Length() >= GameProperties.mapsize || (pt+dp).Length() >= GameProperties.mapsize
				|| GameCtrl.me.map.VisiblyImpassable(pt, dp, player)
				|| GameCtrl.me.selector.VisiblyOccupiedExcept(pt, p, goal, player)
				|| GameCtrl.me.selector.VisiblyOccupiedExcept(pt+dp, p, goal, player)) return 0;
			else return GameCtrl.me.map.VisibleTileCost(pt + dp, this);
		});
	}

	/// <summary>
	/// Replaces the shaders on all the mesh renderers attached to root and its children.
	/// </summary>
	/// <returns>The original shader.</returns>
	public Shader ReplaceShaders(Transform root, Shader newShader) {
		// This returns the first shader found by a depth-first search of the children. The root's
		// own renderer is not changed or returned.
		Shader copy = null;
		foreach(Transform t in root) {
			if(t.gameObject.renderer != null) {
				if(copy == null)
					copy = t.gameObject.renderer.material.shader;
				t.gameObject.renderer.material.shader = newShader;
			}
			Shader c = ReplaceShaders(t, newShader);
			if(copy == null) copy = c;
		}
		return copy;
	}
	
	IEnumerator DieCoroutine() {
		yield return new WaitForSeconds(animation.clip.length+2); //wait for the amount of time before destroying this unit
		// Killing a Conscript awards 40+5*level xp and killing other units awards 65+10*level.
		// Illusions award nothing.
		if(this is Conscript) {
			AwardXP(40 + 5*level);
		} else if(!(this is Illusion)) {
			AwardXP(65 + 10*level);
		}
		RemoveSelf();
	}
	public override void RemoveSelf() {
		if(GameCtrl.me.units.selected == this)
			GameCtrl.me.selector.deselectAll();
		GameCtrl.me.units.units.Remove(this);
		GameCtrl.me.worldGUI.defenders.Remove(this);
		GameCtrl.me.unitpops[player] -= EntityStats.wheat(classID);
		// Both linked units' line renderers live on the caster. The buff is removed from the
		// partner so it does not refer to a removed unit.
		if(Abilities.hasBuff(buffs, Spells.soulLink)) {
			Buff b = Abilities.getBuff(buffs, Spells.soulLink);
			if(b.caster == this) {
				LineRenderer link = transform.Find("link").GetComponent<LineRenderer>();
				link.enabled = false;
			} else {
				LineRenderer link = b.linkedTo.transform.Find("link").GetComponent<LineRenderer>();
				link.enabled = false;
			}
			b.linkedTo.buffs.Remove(Abilities.getBuff(b.linkedTo.buffs, Spells.soulLink));
		}
		if(Abilities.hasBuff(buffs, Spells.setTrap)) {
			Destroy(p.index<Tile>(GameCtrl.me.map.tilearray).transform.Find("trap").gameObject);
		}
		base.RemoveSelf();
	}
	/// <summary>
	/// Activates this Unit's death anims, including vanishing.
	/// </summary>
	public override void Die() {
		// The tile is freed at once, so other units can path through it during the death
		// animation.
		p.setarr(GameCtrl.me.selector.occupied, null);
		this.animation.CrossFade(EntityStats.animDie(classID));
		GameCtrl.me.aud.playSound(this, VoiceType.Die, true);
		StartCoroutine(DieCoroutine());
	}
	
	public override void addSight() {
		if(player < 0) return;
		// The sight radius in hexes is sight/10, reduced by one on forest. For example, sight 35
		// gives 3, or 2 in forest. Units with a negative player give no sight.
		int vis = sight/10;
		if(p.index<Tile>(GameCtrl.me.map.tilearray).hasForest) vis--;
		foreach(Point pos in Point.HexSurrounding(p, vis)) {
			GameCtrl.me.map.Illuminate(pos,player);
		}
	}
	
	public override void removeSight() {
		if(player < 0) return;
		int vis = sight/10;
		if(p.index<Tile>(GameCtrl.me.map.tilearray).hasForest) vis--;
		foreach(Point pos in Point.HexSurrounding(p, vis)) {
			GameCtrl.me.map.Deluminate(pos,player);
		}
	}
	
	public void updateIllusColor() {
		if(Abilities.hasBuff(this.buffs, Spells.illusion))
			setColor(GameCtrl.me.activePlayer == player ? Color.blue : Color.white);

	}
	/// <summary>
	/// Units of the player whose turn just ended get their AP refilled and their cooldowns ticked
	/// down.
	/// </summary>
	public override void ChangeTurn(int oldCurrent, int oldActive) {
		base.ChangeTurn(oldCurrent, oldActive);
		if(oldCurrent == player) {
			curAxnPoints = axnPoints;
			fromPt = p;
			resetMovement(true);
			reduceCooldowns();
			if(GameProperties.networked && GameCtrl.me.activePlayer == oldCurrent)
				NetworkCtrl.me.networkView.RPC("synchPos", RPCMode.OthersBuffered, entityID, p.i, p.j, fromPt.i, fromPt.j, goal.i, goal.j, this.transform.position);
		}
		StartTurn();
	}
	public void StartTurn() {
		updateIllusColor();
		if(GameCtrl.me.currentPlayer == player) {
			curMana += manaRegen;
			// Mana regeneration never goes above maximum mana.
			if(curMana > mana) curMana = mana;
            // AI units resume their stored route elsewhere. Human units continue toward goal at
            // the start of the turn.
            if (!GameProperties.isAi[player])
            {
                fromPt = p;
                PlanMyRoute(true);
                resetMovement(false);
            }
			Abilities.applyBuffs(this);
		}
	}
	public void setColor(Color c) {
		setColor(transform, c);
	}
	public void setColor(Transform root, Color c) {
		foreach(Transform child in root) {
			if(child.renderer != null) {
				child.renderer.material.color = c;
			}
			setColor(child, c);
		}
	}
	
	/// <summary>
	/// Increase the amount of xp for this unit based on the amount specified
	/// </summary>
	/// <param name="amount">Amount of xp gained</param>
	/// <param name="sound">Does a sound</param>
	public void gainXP(int amount, bool sound = true) {
		// Level 5 is the cap, and xp gains stop there.
		if(level == 5)
			return;
		// The boost multiplies xpMultiplier only for this gain. It is divided back out afterwards,
		// so the stored multiplier is unchanged.
		Buff boost = Abilities.getBuff(buffs, Spells.RBxpmultiplier);
		if(boost != null)
			xpMultiplier *= boost.val;
		curXp += (int)(xpMultiplier*amount);
		if(boost != null)
			xpMultiplier /= boost.val;
		// Only one level is gained per call, and any excess carries over. The thresholds go 100,
		// 150 and 250, because each adds 50 times the level being left.
		if(curXp>=xp) {
			curXp -= xp;
			xp += level*50;
			levelUp(sound);
		}
	}
	/// <summary>
	/// Performs any operations necessary for leveling up
	/// </summary>
	public void levelUp(bool sound) {
		level++;
		bp++;
		health += 15;
		curHealth = health;
		mana += 20;
		curMana = mana;
		// With the defend buff, a Highmage grows only the part of its regen above 5. For example,
		// a regen of 15 grows by 2 instead of 3.
		if(this is Highmage && Abilities.hasBuff(buffs, Spells.defend)) manaRegen += (int)((manaRegen - 5)*(0.2f));
		else manaRegen += (int)(manaRegen*(0.2f));
		// This runs after level++, so reaching level 2 adds 4 damage and reaching level 3 adds 6.
		attackDamage += 2*level;
		armor += 50;
		changeSight(sight+4, false);
		if(sound && this.player == GameCtrl.me.activePlayer) GameCtrl.me.aud.playSound(this, VoiceType.LevelUp, false);
	}
	
	/// <summary>
	/// Increases the specified stat by the standard proportion based on level and consumes 1 bp.
	/// </summary>
	/// <param name="stat">0 - health</param>
	///	<param name="stat">1 - mana</param>
	/// <param name="stat">2 - manaRegen</param>
	/// <param name="stat">3 - attackDamage</param>
	///	<param name="stat">4 - armor</param>
	///	<param name="stat">5 - sight</param>
	///	<param name="stat">6 - spellLevels[0]</param>
	///	<param name="stat">7 - spellLevels[1]</param>
	///	<param name="stat">8 - spellLevels[2]</param>
	///	<param name="stat">9 - spellLevels[3]</param>
	public void spendBP(int stat) {
		// Each call spends exactly one battle point. Stat ids outside 0 to 9 still consume it
		// without changing anything.
		if(bp <= 0) return;
		bp--;
		switch(stat) {
			case 0:
			health += 20;
			curHealth += 20;
			break;
			case 1:
			mana += 10;
			curMana += 10;
			break;
			case 2:
			manaRegen += 2;
			break;
			case 3:
			attackDamage += 3;
			break;
			case 4:
			armor += 50;
			break;
			case 5:
			this.changeSight(sight+4, false);
			break;
			case 6:
			spellLevels[0]++;
			break;
			case 7:
			spellLevels[1]++;
			break;
			case 8:
			spellLevels[2]++;
			break;
			case 9:
			spellLevels[3]++;
			break;
		}
		if(GameProperties.networked)
			NetworkCtrl.me.networkView.RPC("synchAllStats", RPCMode.OthersBuffered, curHealth, health, curMana, mana, curAxnPoints, axnPoints, armor, manaRegen, sight, level, curXp, xp, bp, xpMultiplier, attackDamage, spellLevels[0], spellLevels[1], spellLevels[2], spellLevels[3], spellCD[0], spellCD[1], spellCD[2], spellCD[3], entityID);
	}
	
	public void LookAt2D(Vector3 pos) {
		Vector3 f = pos - transform.position;
		f.y = 0;
		transform.rotation = Quaternion.LookRotation(f);
	}

	/// <summary>
	/// Cause this unit to attack the specified Entity if the target is an enemy and this Unit has Action Points remaining.
	/// </summary>
	/// <returns>True if the unit can attack, otherwise false.</returns>
	/// <param name="target">The Entity to be attacked.</param>
	/// <param name="retaliation">If set to <c>true</c>, this attack is a counterattack (no AP cost for you).</param>
	public virtual bool attack(Entity target, bool retaliation) {
		return attack(target, retaliation, 1);
	}
	/// <summary>
	/// Cause this unit to attack the specified Entity if the target is an enemy and this Unit has Action Points remaining.
	/// </summary>
	/// <returns>True if the unit can attack, otherwise false.</returns>
	/// <param name="target">The Entity to be attacked.</param>
	/// <param name="retaliation">If set to <c>true</c>, this attack is a counterattack (no AP cost for you).</param>
	/// <param name="reduction">A multiplier to the attack damage.</param>
	public bool attack(Entity target, bool retaliation, float reduction, bool fromNetwork=false) {
		if(GameCtrl.me.currentPlayer != player && !retaliation) {
			GameCtrl.me.msg.addMessage("It is not this unit's turn.");
			return false;
		}
		// An attack on an adjacent target across an enemy wall is redirected to the wall.
		if(!fromNetwork && !(target is SiegeWalls) && target.p.Distance(p) == 1) {
			bool a;
			SiegeWalls x = GameCtrl.me.selector.getWallBoth(p, target.p-p, out a);
			if(x != null && x.player != player) {
				return attack(x, false, reduction);
			}
		}
		if(GameCtrl.me.activeAndCurrent(player) && GameProperties.networked)
			NetworkCtrl.me.networkView.RPC("synchPos", RPCMode.OthersBuffered, entityID, p.i, p.j, fromPt.i, fromPt.j, goal.i, goal.j, this.transform.position);
		string type = target is Unit ? "unit" : "structure";
		if(target.health == 0) {
			GameCtrl.me.msg.addMessage("This " + type + " cannot be attacked.");
			return false;
		}
		if(target.player == player) {
			GameCtrl.me.msg.addMessage("Cannot attack your own " + type + "s.");
			return false;
		}
		// The range check is skipped when networked.
		if(!GameProperties.networked && target.p.Distance(p) > attackRange) {
			GameCtrl.me.msg.addMessage("Out of range.");
			return false;
		}
		if(curAxnPoints == 0) {
			GameCtrl.me.msg.addMessage("Not enough action points.");
			return false;
		}
		if(GameProperties.networked)
			NetworkCtrl.me.networkView.RPC("synchPos", RPCMode.OthersBuffered, entityID, p.i, p.j, fromPt.i, fromPt.j, goal.i, goal.j, this.transform.position);
		setHeal(false);
		if(curAxnPoints > 0 && Abilities.canAttack(this) && !retaliation) {
			if(player == GameCtrl.me.activePlayer)
				GameCtrl.me.aud.playSound(this, VoiceType.Attack, false);
			Buff confused;
			// confused.val is a percentage chance from 1 to 100 that the unit hits itself instead.
			// That still costs 1 AP and returns false.
			if((confused=Abilities.getBuff(buffs, Spells.confusion)) != null && Random.Range(1, 101) <= confused.val && !fromNetwork) {
				float aTime = playAnim(Spells.takingDamage);
				StartCoroutine(delayTakeDamage(aTime-0.5f, this.attackDamage, false, false, confused.caster));
				curAxnPoints--;
				if(GameProperties.networked) {
					NetworkCtrl.me.networkView.RPC("takeDamage", RPCMode.OthersBuffered, confused.caster.entityID, this.entityID, this.attackDamage, false, false, false);
					NetworkCtrl.me.networkView.RPC("modStats", RPCMode.OthersBuffered, 0, 0, -1, entityID);
				}
				return false;
			} else {
				LookAt2D(target.transform.position);
				if(target is Unit) ((Unit)target).LookAt2D(transform.position);
				float aTime = playAnim(Spells.attack);
				StartCoroutine(target.delayTakeDamage(aTime-0.75f, (int)(reduction*this.attackDamage), false, false, this));
				curAxnPoints--;
				// The target counterattacks with a 50% chance if it has range, after this attack's
				// animation plus 1 s.
				if(target is Unit && Random.Range(0,2) == 1 && target.p.Distance(p) <= ((Unit)target).attackRange && !fromNetwork) StartCoroutine(((Unit)target).delayAttack(1+aTime, this, true));
				if(GameProperties.networked && GameCtrl.me.activeAndCurrent(player) && !fromNetwork) NetworkCtrl.me.networkView.RPC("attack", RPCMode.OthersBuffered, entityID, target.entityID, retaliation, reduction);
				return true;
			}
		} else if(retaliation && Abilities.canAttack(this)) {
			if(player == GameCtrl.me.activePlayer)
				GameCtrl.me.aud.playSound(this, VoiceType.Attack, false);
			float aTime = playAnim(Spells.attack);
			// A counterattack deals half damage and costs no AP.
			StartCoroutine(target.delayTakeDamage(aTime-0.75f, (int)(reduction*0.5f*this.attackDamage), false, false, this));
			if(GameProperties.networked && !fromNetwork) NetworkCtrl.me.networkView.RPC("attack", RPCMode.OthersBuffered, entityID, target.entityID, retaliation, reduction);
			return true;
		}
		return false;
	}

	/// <summary>
	/// Sets whether this unit should heal this turn; no AP cost unlike other setter functions.
	/// </summary>
	/// <returns><c>false</c> if the heal state could not be set; <c>true</c> otherwise.</returns>
	/// <param name="val">If set to <c>true</c>, <c>heal</c>.</param>
	public virtual bool setHeal(bool val) {
		// Heal and defend exclude each other and call each other with false. The early return when
		// the state already matches stops that recursion. Turning a state on sets AP to 0, and
		// turning it off costs 1 AP.
		if(curAxnPoints == 0) return false;
		if(Abilities.hasBuff(buffs, Spells.recover) == val)
			return false;
		if(GameProperties.networked && player == GameCtrl.me.activePlayer)
			NetworkCtrl.me.networkView.RPC("setHeal", RPCMode.OthersBuffered, entityID, val);
		setDefend(false);
		if(val) {
			curAxnPoints = 0;
			Buff b = new Buff();
			b.spell = Spells.recover;
			b.caster = this;
			b.duration = -1;
			buffs.Add(b);
		} else {
			curAxnPoints -= 1;
			Abilities.removeBuff(buffs, Spells.recover);
		}
		// The particle object is created once on first use and reused afterwards.
		Transform pf = transform.Find("HealPF");
		if(pf == null) {
			pf = ((GameObject)Instantiate(Resources.Load("Models/HealPS"))).transform;
			pf.name = "HealPF";
			pf.parent = this.transform;
			pf.localPosition = Vector3.up*10;
			pf.localScale = Vector3.one;
		}
		pf.GetComponent<ParticleEmitter>().emit = val;
		pf.GetComponent<ParticleRenderer>().enabled = this.visible;
		return true;
	}
	/// <summary>
	/// Sets whether this unit should defend this turn; no AP cost unlike other setter functions.
	/// </summary>
	/// <returns><c>false</c> if the unit could not be defended; <c>true</c> otherwise.</returns>
	/// <param name="val">If set to <c>true</c>, <c>defend</c>.</param>
	public virtual bool setDefend(bool val) {
		if(curAxnPoints == 0) return false;
		if(Abilities.hasBuff(buffs, Spells.defend) == val) return false;
		if(GameProperties.networked && this.player == GameCtrl.me.activePlayer)
			NetworkCtrl.me.networkView.RPC("setDefend", RPCMode.OthersBuffered, entityID, val);
		setHeal(false);
		if(val) {
			curAxnPoints = 0;
			Buff b = new Buff();
			b.spell = Spells.defend;
			b.caster = this;
			b.duration = -1;
			buffs.Add(b);
		} else {
			curAxnPoints -= 1;
			Abilities.removeBuff(buffs, Spells.defend);
		}
		if(val) GameCtrl.me.worldGUI.defenders.Add(this);
		else GameCtrl.me.worldGUI.defenders.Remove(this);
		return true;
	}
	/// <summary>
	/// Cause this unit to be damaged for the specified amount
	/// </summary>
	/// <param name="amount">Damage taken</param>
	/// <param name="source">Source of damage; counted for xp on kills if a Unit</param>
	/// <param name="fromSoulLink">From SoulLink. If set to <c>true</c>, no loop will occur.</param>
	public override int takeDamage(int amount, bool magic, bool puredamage, Entity source, bool fromSoulLink=false) {
		setHeal(false);
		// A soul-linked unit takes half the damage and passes the other half to its partner.
		// fromSoulLink=true stops the damage from bouncing back.
		if(Abilities.hasBuff(this.buffs, Spells.soulLink) && !fromSoulLink) {
			amount /= 2;
			Buff bb = Abilities.getBuff(buffs, Spells.soulLink);
			bb.linkedTo.takeDamage(amount, magic, puredamage, bb.caster, true);
		}
		print("Taking Damage!");
		if(curHealth > 0) playAnim(Spells.takingDamage);
		if(curHealth > 0 && this.player == GameCtrl.me.activePlayer)
			GameCtrl.me.aud.playSound(this, VoiceType.GetHit, false);
		return base.takeDamage(amount, magic, puredamage, source, false);
	}
	/// <summary>
	/// Cause this unit to recieve an amount of healing
	/// </summary>
	/// <param name="amount">Amount of healing recieved</param>
	/// <param name="fromSoulLink">From SoulLink</param>
	public virtual int getHealed(int amount, bool fromSoulLink=false) {
		// Healing is split with the soul-link partner the same way as damage.
		if(Abilities.hasBuff(this.buffs, Spells.soulLink) && !fromSoulLink) {
			amount /= 2;
			Buff bb = Abilities.getBuff(buffs, Spells.soulLink);
			bb.linkedTo.getHealed(amount, true);
		}
		// The return value is the healing actually applied after capping at max health. For
		// example, 20 at 90/100 returns 10.
		int diff = amount;
		curHealth += amount;
		if(curHealth > health) {
			diff -= (curHealth - health);
			curHealth = health;
		}
		return diff;
	}

	/// <summary>
	/// Reduces the cooldown timers for the unit at the end of each turn cycle
	/// </summary>
	public void reduceCooldowns() {
		for(int i = 0; i < spellCD.Length; i++) {
			if(spellCD[i] > 0) spellCD[i]--;
		}
	}
	
	/// <summary>
	/// Plays the animation corresponding to the specified spell.
	/// </summary>
	/// <returns>The amount of time this animation will play.</returns>
	public virtual float playAnim(Spells spell) {
		// A dying unit plays nothing else and reports a length of 0.
		if(dyingAnim) return 0;
		float length = 0;
		switch(spell) {
			case Spells.attack:
			string[][] a = EntityStats.animMelee(classID);
			// One melee chain is picked at random, and its clips are queued. The reported length
			// is the sum of the clips in that chain.
			int which = Random.Range(0, a.Length);
			this.animation.CrossFade(a[which][0]);
			length += this.animation[a[which][0]].length;
			for(int z = 1; z < a[which].Length; z++) {
				this.animation.CrossFadeQueued(a[which][z]);
				length += this.animation[a[which][z]].length;
			}
			break;
			case Spells.takingDamage:
			string b = EntityStats.animHit(classID);
			print("Playing " + b);
			this.animation.CrossFade(b);
			length += this.animation[b].length;
			break;
		}
		
		this.animation.CrossFadeQueued(EntityStats.animIdle(classID));
		return length;
	}
	/// <summary>
	/// Coroutine to make this unit wait before an attack
	/// </summary>
	/// <returns>The amount of time to wait before an attack.</returns>
	/// <param name="time">The amount of time to delay an attack.</param>
	/// <param name="target">The target being attacked.</param>
	/// <param name="isRetaliation">Is retaliation.</param>
	public IEnumerator delayAttack(float time, Entity target, bool isRetaliation) {
		yield return new WaitForSeconds(time);
		attack(target, isRetaliation);
	}
	/// <summary>
	/// Casts the specified spell, usually after targeting an appropriate Unit or Entity.
	/// </summary>
	/// <returns>True if the spell cast was successful/initiated.</returns>
	/// <param name="spell">The ID of the spell.</param>
	public virtual bool requestCast(Spells spell) {
		if(Abilities.hasBuff(buffs, Spells.vowOfSilence)) {
			GameCtrl.me.msg.addMessage("This unit is silenced.");
			return false;
		}
		if(GameProperties.networked)
			NetworkCtrl.me.networkView.RPC("synchPos", RPCMode.OthersBuffered, entityID, p.i, p.j, fromPt.i, fromPt.j, goal.i, goal.j, this.transform.position);
		Buff confused;
		// A confused cast can backfire in the same way as an attack.
		if((confused=Abilities.getBuff(buffs, Spells.confusion)) != null && Random.Range(1, 101) <= confused.val) {
			takeDamage(attackDamage, false, false, confused.caster);
			curAxnPoints--;
			GameCtrl.me.msg.addMessage("Your unit hurt itself in confusion.");
			if(GameProperties.networked) {
				NetworkCtrl.me.networkView.RPC("takeDamage", RPCMode.OthersBuffered, confused.caster.entityID, this.entityID, this.attackDamage, false, false, false);
				NetworkCtrl.me.networkView.RPC("modStats", RPCMode.OthersBuffered, 0, 0, -1, entityID);
			}
			return false;
		}

		print("Casting " + Abilities.name(spell) + "!");
		RequestType r = Abilities.requestType(spell);
		if(r == RequestType.SELF)
			cast(this, spell);
		else
			GameCtrl.me.selector.getTargetForSpell(this, r, spell);
		return true;
	}

	/// <summary>
	/// Cast the specified spell using the given target. Sound effects, units facing enemy, etc.
	/// </summary>
	public override bool cast(MonoBehaviour target, Spells spell) {
		base.cast(target, spell);
		if(player == GameCtrl.me.activePlayer)
			GameCtrl.me.aud.playSound(this, spell, false);
		LookAt2D(target.transform.position);
		return true;
	}
	
	IEnumerator TakeDamageCoroutine() {
		animation.CrossFade(EntityStats.animIdle(classID));
		yield return new WaitForSeconds(animation.clip.length-0.5f);
	}
	
	/// <summary>
	/// The field order and widths here must match load and print exactly. Values are narrowed to
	/// bytes (0 to 255) or shorts before writing.
	/// </summary>
	public override void save(BinaryWriter bw, bool netTest) {
		base.save(bw, netTest);
		bw.Write((byte)curAxnPoints);
		bw.Write((byte)axnPoints);
		bw.Write((short)curMana);
		bw.Write((short)mana);
		bw.Write((short)manaRegen);
		bw.Write((byte)level);
		bw.Write(curXp);
		bw.Write(xp);
		bw.Write((byte)bp);
		bw.Write(xpMultiplier);
		bw.Write((byte)attackRange);
		bw.Write((short)attackDamage);
		for(int i=0; i<4; i++)
			bw.Write((byte)spellLevels[i]);
		for(int i=0; i<4; i++)
			bw.Write((byte)spellCD[i]);
		bw.Write((short)buffs.Count);
		foreach(Buff b in buffs)
			b.save(bw);
		if(!netTest) bw.Write(goal);
	}
	public override void load(BinaryReader br) {
		base.load(br);
		curAxnPoints = br.ReadByte();
		axnPoints = br.ReadByte();
		curMana = br.ReadInt16();
		mana = br.ReadInt16();
		manaRegen = br.ReadInt16();
		level = br.ReadByte();
		curXp = br.ReadInt32();
		xp = br.ReadInt32();
		bp = br.ReadByte();
		xpMultiplier = br.ReadSingle();
		attackRange = br.ReadByte();
		attackDamage = br.ReadInt16();
		for(int i=0; i<4; i++)
			spellLevels[i] = br.ReadByte();
		for(int i=0; i<4; i++)
			spellCD[i] = br.ReadByte();
		int c = br.ReadInt16();
		// The buff list is rebuilt from the stream, so it replaces the current one.
		buffs = new List<Buff>(c);
		for(int i=0; i<c; i++)
			buffs.Add(Buff.load(br));
		goal = br.ReadPoint();
	}

	/// <summary>
	/// This reads the same layout as save and load to produce text. Buffs are read only to advance
	/// the stream.
	/// </summary>
	public static void print(BinaryReader br, ref string s) {
		Entity.print(br, ref s);
		s += ", curAxnPoints=" + br.ReadByte();
		s += ", axnPoints="    + br.ReadByte();
		s += ", curMana="      + br.ReadInt16();
		s += ", mana="         + br.ReadInt16();
		s += ", manaRegen="    + br.ReadInt16();
		s += ", level="        + br.ReadByte();
		s += ", curXp="        + br.ReadInt32();
		s += ", xp="           + br.ReadInt32();
		s += ", bp="           + br.ReadByte();
		s += ", xpMultiplier=" + br.ReadSingle();
		s += ", attackRange="  + br.ReadByte();
		s += ", attackDamage=" + br.ReadInt16();
		s += ", spellLevels="  ;
		for(int i=0; i<4; i++) s += br.ReadByte() + ",";
		s += " spellCD="       ;
		for(int i=0; i<4; i++) s += br.ReadByte() + ",";
		int c = br.ReadInt16();
		s += " " + c + " buffs";
		for(int i=0; i<c; i++) Buff.load(br);
	}
}
