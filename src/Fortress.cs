/*
 * Represents a player's main base: it records itself as that player's fortress, shows or hides
 * child models from a flag set of bought upgrades, and handles the once-per-day purchase of
 * upgrades and of siege walls next to it. Two targeted abilities, a ballista shot and a scrying
 * reveal, are limited by cooldowns that tick down when the owner's turn ends. The moat meshes are
 * reshaped vertex by vertex to follow terrain height, using their unmodified vertices cached in
 * static arrays. Its death ends the game. save, load and print must handle the extra fields in the
 * same order.
 */
using UnityEngine;
using System.IO;

public class Fortress : Structure {
    /// <summary>
    /// Unmodified vertex arrays for the moat and its water, captured on the first FixModel call and
    /// used as the base for every later height fit; they are static, so all fortress instances
    /// share them.
    /// </summary>
    private static Vector3[] moatOrig;
    private static Vector3[] moatWaterOrig;
    private Transform moat;
    private Transform moatWater;

    /// <summary>
    /// Owner turn ends left before the ballista can fire again; firing sets it to 3.
    /// </summary>
    public int ballistaCD;
    /// <summary>
    /// Owner turn ends left before scrying is ready; casting sets it to 6.
    /// </summary>
    public int scryCD;
    /// <summary>
    /// Centre of the area currently revealed by scrying, or null when there is none; the reveal
    /// covers hexes within radius 3.
    /// </summary>
    public Point? scryTarget;

    public override void Init(Point pos, int play, StructureType id, Point dir) {
        base.Init(pos, play, id, dir);

        // Registers this as the fortress of player index play, so it can be found by player.
        GameCtrl.me.str.fortress[play] = this;
        transform.localScale *= 1.5F;
        updateState();
        transform.Find("AetherialTower").Find("Point light").light.color = GameProperties.uiColors[play];
        moat = transform.Find("Moat");
        moatWater = moat.Find("Moat_Water");

        scryCD = ballistaCD = 0;
        scryTarget = null;
    }
    
    /// <summary>
    /// Matches children by exact name: the base model and the citadel model exclude each other,
    /// each other upgrade model follows one flag, and children with other names are left alone. The
    /// moat goes through setVisible instead of having one renderer toggled.
    /// </summary>
    public override void updateState() {
        // A fortress that is not visible hides its whole hierarchy and skips the upgrade checks.
        if(!visible) {
            setVisible(transform, false, null);
            return;
        }
        bool citadel = state.has(FortressUpgrades.citadel);
        foreach(Transform child in transform) {
        switch(child.name) {
        case "Fortress_02"         :
            child.renderer.enabled = !citadel;
            break;
        case "Citadel"             :
            child.renderer.enabled = citadel;
            break;
        case "AetherialTower"      :
            child.renderer.enabled = state.has(FortressUpgrades.aetherialTower);
            break;
        case "Ballista"            :
            child.renderer.enabled = state.has(FortressUpgrades.giantBallista);
            break;
        case "Barracks"            :
            child.renderer.enabled = state.has(FortressUpgrades.barracks);
            break;
        case "GreatWatchTower"     :
            child.renderer.enabled = state.has(FortressUpgrades.greatWatchTower);
            break;
        case "Moat"                :
            setVisible(child, state.has(FortressUpgrades.moat), null);
            break;
        }}
    }

    /// <summary>
    /// While a moat exists, the water spins 20 degrees per second around the vertical axis and its
    /// mesh is refitted to the terrain every frame, because rotating moves its vertices over
    /// different ground. Nothing runs while the game is loading or paused.
    /// </summary>
    protected override void Update() {
        base.Update();
        if(GameCtrl.me.loading || GameCtrl.me.paused) return;
        if(state.has(FortressUpgrades.moat)) {
            moatWater.Rotate(0, 20 * Time.deltaTime, 0);
            FixModel(ref moatWaterOrig, moatWater.gameObject);
        }
    }

    public bool Upgrade(FortressUpgrades u) { //actually upgrade (assumes target is a valid constructable spot)
        // In a networked game only the player whose turn it is may upgrade.
        if(GameProperties.networked && player != GameCtrl.me.currentPlayer) {
            GameCtrl.me.msg.addMessage("It is not your turn");
            return false;
        }
        // The requirement is a flag set, and all of its bits must already be in state. Example: if
        // u needs A|B and state holds only A, state & reqs is A, which does not equal A|B, so the
        // upgrade is refused.
        FortressUpgrades reqs = EntityStats.requirement(u);
        if((state & reqs) != reqs) {
            GameCtrl.me.msg.addMessage("Not all requirements for construction are met.");
            return false;
        }
        // fortressOverlap marks a group of upgrades of which only one may be owned: once state has
        // any bit of the group, no upgrade that shares a bit with it is allowed.
        if((state & EntityStats.fortressOverlap) != 0 && (u & EntityStats.fortressOverlap) != 0) {
            GameCtrl.me.msg.addMessage("You have already upgraded the citadel.");
            return false;
        }
        // upgradedToday allows one fortress upgrade per day.
        if(upgradedToday) {
            GameCtrl.me.msg.addMessage("You have already upgraded the fortress today.");
            return false;
        }
        if(!GameCtrl.me.NeedGold(player, EntityStats.price(u))) {
            print("Not enough money for upgrade!");
            return false;
        }
        // Only the local active player broadcasts the purchase, and the RPC is buffered so that
        // players who connect later also receive it.
        if(GameProperties.networked && player == GameCtrl.me.activePlayer) NetworkCtrl.me.networkView.RPC("upgrade", RPCMode.OthersBuffered, (int)u, 0, 0, player);
        upgradedToday = true;
        switch(u) {
        case FortressUpgrades.citadel:
            // Citadel doubles the maximum health and sets current health to the new maximum.
            curHealth = health = 2*health;
            break;
        case FortressUpgrades.aetherialTower:
            // Adds 10 mana regen to each unit of this player that is in the unit list at the time
            // of purchase.
            foreach(Unit it in GameCtrl.me.units.units)
                if(it.player == player)
                    it.manaRegen += 10;
            break;
        case FortressUpgrades.greatWatchTower:
            // Great watch tower raises the fortress's sight by 20.
            changeSight(sight + 20, false);
            break;
        }
        // The new flag is added after its effects are applied; FixModel then refits the moat mesh,
        // which the moat upgrade may have just made visible.
        state |= u;
        FixModel(ref moatOrig, moat.gameObject);
        updateState();
        return true;
    }
    public bool BuildWall(Point coord, Point dir, FortressUpgrades u) { //build a siege wall along cord->coord+dir
        // A wall lies on the edge between coord and coord+dir, and at least one of those two ends
        // must be within the map radius, measured as hex length from the origin.
        if(dir == Point.zero) return false;
        if(coord.Length() > GameProperties.mapsize-1)
            if((coord+dir).Length() > GameProperties.mapsize-1) return false;
        if(GameProperties.networked && player != GameCtrl.me.currentPlayer) {
            GameCtrl.me.msg.addMessage("It is not your turn");
            return false;
        }
        // There are two modes: building a new siege wall, or adding an upgrade such as boiling oil
        // to an existing wall on that edge.
        if(u == FortressUpgrades.siegeWalls) {
            if(!state.has(EntityStats.requirement(u))) {
                GameCtrl.me.msg.addMessage("Not all requirements for construction are met.");
                return false;
            }
            bool flipped;
            // Any wall that getWallBoth finds on this edge blocks building.
            if(GameCtrl.me.selector.getWallBoth(coord, dir, out flipped) != null) {
                GameCtrl.me.msg.addMessage("There is already a wall there.");
                return false;
            }
            // One end must be within hex distance 1 of the fortress, and neither end may be the
            // fortress tile itself. For example, an edge from a neighbouring tile outward is
            // allowed, but an edge that touches the fortress tile is refused.
            if((coord-p).Length() > 1)
                if((coord+dir-p).Length() > 1) {
                    GameCtrl.me.msg.addMessage("Cannot build so far from the fortress.");
                    return false;
                }
            if((coord-p).Length()==0 || (coord+dir-p).Length()==0) {
                GameCtrl.me.msg.addMessage("Cannot build there.");
                return false;
            }
            if(!GameCtrl.me.NeedGold(player, EntityStats.price(u))) {
                print("Not enough money for upgrade!");
                return false;
            }
            if(GameProperties.networked && player == GameCtrl.me.activePlayer) NetworkCtrl.me.networkView.RPC("buildWall", RPCMode.OthersBuffered, coord.i, coord.j, dir.i, dir.j, (int)u, player);
            print("Making wall for "+player);
            // The model is placed at the midpoint of the edge, half of dir past coord, and rotated
            // to face along dir.
            Vector3 pos = GameCtrl.me.map.HexPosition3D((Vector2)coord+0.5f*(Vector2)dir, true);
            Quaternion rot = Quaternion.LookRotation(MapCtrl.HexPosition((Vector2)dir));
            GameObject go = (GameObject)Instantiate(Resources.Load("Models/Structures/Siege Walls"), pos, rot);
            SiegeWalls s = go.AddComponent<SiegeWalls>();
            // Init registers the wall with the selector, and FixPosition then sets its height from
            // the terrain.
            s.Init(coord, player, dir);
            s.FixPosition();
            return true;
        } else {
            bool flipped;
            // For upgrades, the existing wall's own state and daily flag are checked, not the
            // fortress's.
            SiegeWalls wall = GameCtrl.me.selector.getWallBoth(coord, dir, out flipped);
            if(wall == null) {
                GameCtrl.me.msg.addMessage("This must be placed on an existing siege wall.");
                return false;
            }
            if(!wall.state.has(EntityStats.requirement(u))) {
                GameCtrl.me.msg.addMessage("Not all requirements for construction are met.");
                return false;
            }
            if(wall.upgradedToday) {
                GameCtrl.me.msg.addMessage("The boiling oil cannot be built again so soon.");
                return false;
            }
            if(!GameCtrl.me.NeedGold(player, EntityStats.price(u))) {
                print("Not enough money for upgrade!");
                return false;
            }
            if(GameProperties.networked && player == GameCtrl.me.activePlayer) NetworkCtrl.me.networkView.RPC("buildWall", RPCMode.OthersBuffered, coord.i, coord.j, dir.i, dir.j, (int)u, player);
            // When flipped is set, the wall's p and dir are reversed before the upgrade is
            // applied.
            if(flipped) wall.Flip();
            print("Upgrading wall for "+player);
            wall.upgradedToday = true;
            wall.state |= u;
            wall.updateState();
            return true;
        }
    }
    public override void FixPosition() { //call when terrain is modified
        base.FixPosition();
        if(state.has(FortressUpgrades.moat))
            FixModel(ref moatOrig, moat.gameObject);
    }
    /// <summary>
    /// Drapes a mesh over the terrain. The first call caches the mesh vertices into orig, which is
    /// passed by ref so the cache lands in the static field. Each call moves every cached vertex to
    /// world space, shifts it by the terrain height there (FixHeight's y) minus the fortress's base
    /// y, and converts it back to local space. For example, a vertex over ground 0.4 above the
    /// fortress base ends up 0.4 higher than in the cached mesh. Because each call starts from the
    /// cached copy, offsets do not add up across calls.
    /// </summary>
    public void FixModel(ref Vector3[] orig, GameObject g) {
        Mesh m = g.GetComponent<MeshFilter>().mesh;
        Quaternion r = g.transform.rotation;
        if(orig == null) {
            g.transform.rotation = Quaternion.identity;
            orig = m.vertices;
            g.transform.rotation = r;
        }
        Vector3[] vs = new Vector3[orig.Length];
        float y = transform.position.y;
        for(int i=0; i<orig.Length; i++) {
            vs[i] = g.transform.TransformPoint(orig[i]);
            vs[i].y += GameCtrl.me.map.FixHeight(vs[i], true).y - y;
            vs[i] = g.transform.InverseTransformPoint(vs[i]);
        }
        m.vertices = vs;
        m.RecalculateBounds();
        m.RecalculateNormals();
    }
    /// <summary>
    /// Destroying the fortress ends the game through EndGame with this player and only hides the
    /// object.
    /// </summary>
    public override void Die() {
        GameCtrl.me.pause.EndGame(player);
        setVisible(false);
    }
    
    /// <summary>
    /// Cooldowns tick only when the turn that just ended was the owner's. The scry reveal is undone
    /// once scryCD reaches 3 or less: from 6 it counts 5, 4, 3, so the area goes dark at the third
    /// owner turn end after casting, and scrying is ready again three turn ends after that.
    /// </summary>
    public override void ChangeTurn(int oldCurrent, int oldActive) {
        base.ChangeTurn(oldCurrent, oldActive);
        if(oldCurrent == player) {
            if(ballistaCD > 0)
                ballistaCD--;
            if(scryCD > 0)
                scryCD--;
            if(scryTarget != null && scryCD <= 3) {
                foreach(Point t in Point.HexSurrounding(scryTarget.Value, 3))
                    GameCtrl.me.map.Deluminate(t, player);
                scryTarget = null;
            }
        }
    }
    
    /// <summary>
    /// Returns why the targeted ability cannot be used, or null when it can. The ballista takes
    /// priority, so if both the ballista and the watch tower are owned, only the ballista cooldown
    /// is checked.
    /// </summary>
    public override string abilityActive() {
        string b = base.abilityActive();
        if(b != null) return b;

        if(state.has(FortressUpgrades.giantBallista))
            return ballistaCD>0 ? "Ballista is reloading." : null;
        else if(state.has(FortressUpgrades.greatWatchTower))
            return scryCD>0 ? "Scrying is on cooldown." : null;
        else
            return "The fortress has no upgrades requiring targeting.";    
    }
    
    public override bool useTarget() {
        return true;
    }
    
    public override bool cast(MonoBehaviour target, Spells spell) {
        base.cast(target, spell);

        switch(spell) {
        case Spells.fireBallista:
            Entity entity = (Entity)target;
            // Ballista range is a hex distance of 6.
            if((entity.p-p).Length() > 6) {
                GameCtrl.me.msg.addMessage("Target out of range");
                return false;
            }
            // Only the horizontal direction is kept, so the ballista model turns around the
            // vertical axis without tilting.
            Vector3 dir = target.transform.position - transform.position;
            dir.y = 0;
            transform.Find("Ballista").rotation = Quaternion.LookRotation(dir);
            // The shot deals a fixed 75 damage, which is mirrored to other clients by a takeDamage
            // RPC followed by a modStats RPC.
            entity.takeDamage(75, false, false, this, false);
            if(GameProperties.networked) NetworkCtrl.me.networkView.RPC("takeDamage", RPCMode.OthersBuffered, entityID, entity.entityID, 75, false, false, false);
            if(GameProperties.networked) NetworkCtrl.me.networkView.RPC("modStats", RPCMode.OthersBuffered, 0, 0, -1, entityID);
            ballistaCD = 3;
            return true;
        case Spells.scry:
            // Scrying takes a Tile target and lights the radius-3 area around it for this player
            // until ChangeTurn darkens it.
            scryTarget = ((Tile)target).p;
            foreach(Point t in Point.HexSurrounding(scryTarget.Value, 3))
                GameCtrl.me.map.Illuminate(t, player);
            scryCD = 6;
            if(GameCtrl.me.activePlayer == GameCtrl.me.currentPlayer && GameProperties.networked)
                NetworkCtrl.me.networkView.RPC("castSpell", RPCMode.OthersBuffered, entityID, (int)Abilities.requestType(spell), scryTarget.Value.i, scryTarget.Value.j, (int)spell);
            return true;
        default:
            return false;
        }
    }
    
    /// <summary>
    /// After the base fields, writes two cooldown bytes, a presence flag, and then the target point
    /// only if there is one; load and print read these in the same order.
    /// </summary>
    public override void save(BinaryWriter bw, bool netTest) {
        base.save(bw, netTest);
        // Written as bytes, so cooldowns must stay in 0..255.
        bw.Write((byte)ballistaCD);
        bw.Write((byte)scryCD);
        bw.Write(scryTarget != null);
        if(scryTarget != null) bw.Write(scryTarget.Value);
    }
    public override void load(BinaryReader br) {
        base.load(br);
        ballistaCD = br.ReadByte();
        scryCD = br.ReadByte();
        // A restored scry target lights its area again for this player, so the reveal continues
        // after loading.
        if(br.ReadBoolean()) {
            scryTarget = br.ReadPoint();
            foreach(Point t in Point.HexSurrounding(scryTarget.Value, 3))
                GameCtrl.me.map.Illuminate(t, player);
        }
    }
    /// <summary>
    /// Turns a saved fortress record into readable text without creating a fortress, so it must
    /// read exactly the bytes that save wrote, in the same order. It hides Structure.print with new
    /// and calls it first for the base fields.
    /// </summary>
    public static new void print(BinaryReader br, ref string s) {
        Structure.print(br, ref s);
        s += ", ballistaCD="+br.ReadByte();
        s += ", scryCD="+br.ReadByte();
        s += ", scryTarget="+(br.ReadBoolean() ? br.ReadPoint().ToString() : "null");
    }
}
