using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Map markers drawn as lines just above the ground: the hex outline under the selected unit or
/// structure, the hovered target of a move, attack, spell or wall request, and the selected unit's
/// route to its goal.
/// </summary>
public class SelectionIcon : MonoBehaviour {
	private Entity target;
	private Tile hoverTile;
	private RequestType hoverType;
	private LineRenderer mark, path;
	private List<LineRenderer> hover;
	// True while the path shows a hover preview rather than the route of a move in progress.
	private bool preview;

	void Awake () {
		mark = makeLine("SelectionMarker");
		path = makeLine("SelectionPath");
		hover = new List<LineRenderer>();
		// A seven-hex target needs one outline per hex.
		for (int i = 0; i < 7; i++) {
			hover.Add(makeLine("TargetMarker" + i));
		}
	}

	void Update () {
		// The selection marker follows a walking unit; a wall is marked on its edge.
		mark.enabled = target != null && target.visible;
		if (mark.enabled) {
			Color c = target.player < 0 ? GameProperties.selNull : GameProperties.selColors[target.player];
			if (target is SiegeWalls)
				drawEdge(mark, target.p, ((Structure)target).dir, c);
			else
				drawHex(mark, GameCtrl.me.map.GetIJ(target.transform.position), c);
		}
		// An edge target follows the mouse around the hovered tile.
		if (hoverTile != null && hoverType == RequestType.EDGE)
			drawEdge(hover[0], hoverTile.p, getDirection(hoverTile.p), GameProperties.selColors[GameCtrl.me.activePlayer]);
	}

	/// <summary>
	/// Marks the target of a request on tile t: the tile, the seven hexes of SEVENHEX, the edge
	/// under the mouse for EDGE, or the occupant for UNIT and STRUCTURE. With u it also previews u's
	/// path to t. A null t clears the marks and the preview.
	/// </summary>
	public void switchTargetTile(Tile t, RequestType type, Unit u = null) {
		hoverTile = t;
		hoverType = type;
		foreach (LineRenderer l in hover) {
			l.enabled = false;
		}
		if (preview)
			UpdatePath(null, null);
		if (t == null)
			return;

		Color c = GameProperties.selColors[GameCtrl.me.activePlayer];
		if (type == RequestType.SEVENHEX) {
			int i = 0;
			foreach (Point q in Point.HexSurrounding(t.p)) {
				drawHex(hover[i++], q, c);
			}
		} else if (type == RequestType.EDGE) {
			drawEdge(hover[0], t.p, getDirection(t.p), c);
		} else {
			Entity e = t.p.index(GameCtrl.me.selector.occupied);
			bool occupant = e != null && e.visible && (((type & RequestType.UNIT) != 0 && e is Unit) || ((type & RequestType.STRUCTURE) != 0 && e is Structure));
			if (occupant || (type & RequestType.TILE) != 0)
				drawHex(hover[0], t.p, c);
		}
		if (u != null) {
			UpdatePath(u, u.makePF(t.p));
			preview = true;
		}
	}

	/// <summary>
	/// The MapCtrl.D direction of the edge of tile p whose midpoint lies toward the mouse, as seen
	/// from the tile centre on screen. Never zero.
	/// </summary>
	public Point getDirection(Point p) {
		Camera cam = Camera.main;
		Vector3 centre = cam.WorldToScreenPoint(GameCtrl.me.map.HexPosition3D(p));
		Vector2 mouse = new Vector2(Input.mousePosition.x - centre.x, Input.mousePosition.y - centre.y);
		Point best = MapCtrl.D[0];
		float bestDot = float.NegativeInfinity;
		foreach (Point d in MapCtrl.D) {
			Vector3 mid = cam.WorldToScreenPoint(GameCtrl.me.map.HexPosition3D((Vector2)p + (Vector2)d / 2));
			Vector2 toMid = new Vector2(mid.x - centre.x, mid.y - centre.y);
			float dot = Vector2.Dot(toMid / Mathf.Max(toMid.magnitude, 1e-6f), mouse);
			if (dot > bestDot) {
				bestDot = dot;
				best = d;
			}
		}
		return best;
	}

	/// <summary>
	/// Selection marker for a unit; null hides it. The old unit's route is cleared.
	/// </summary>
	public void switchTargetUnit(Unit u) {
		target = u;
		UpdatePath(null, null);
	}

	public void switchTargetStructure(Structure s) {
		target = s;
	}

	/// <summary>
	/// Draws u's remaining route along pf from u.p to the goal; a null u or pf clears it.
	/// </summary>
	public void UpdatePath(Unit u, Pathfinder pf) {
		preview = false;
		path.enabled = false;
		if (u == null || pf == null)
			return;
		List<Vector3> points = new List<Vector3>();
		Point q = u.p;
		do {
			points.Add(lift(q));
		} while (pf.Move(ref q) > 0);
		if (points.Count < 2)
			return;
		path.SetVertexCount(points.Count);
		for (int i = 0; i < points.Count; i++) {
			path.SetPosition(i, points[i]);
		}
		path.material.color = GameProperties.selColors[u.player];
		path.enabled = true;
	}

	private LineRenderer makeLine(string name) {
		GameObject g = new GameObject(name);
		g.transform.parent = transform;
		LineRenderer l = g.AddComponent<LineRenderer>();
		l.material = (Material)Instantiate(GameCtrl.me.pathMaterial);
		l.SetWidth(0.1f, 0.1f);
		l.castShadows = false;
		l.receiveShadows = false;
		l.enabled = false;
		return l;
	}

	/// <summary>
	/// Corner k of a hex around the origin, between directions D[k] and D[k+1], in axial
	/// coordinates; scale 0.9 keeps neighbouring outlines apart.
	/// </summary>
	private static Vector2 corner(int k, float scale) {
		return (Vector2)(MapCtrl.D[k % 6] + MapCtrl.D[(k + 1) % 6]) * (scale / 3);
	}

	private Vector3 lift(Vector2 ij) {
		return GameCtrl.me.map.HexPosition3D(ij) + 0.1f * Vector3.up;
	}

	private void drawHex(LineRenderer l, Vector2 centre, Color c) {
		l.SetVertexCount(7);
		for (int k = 0; k <= 6; k++) {
			l.SetPosition(k, lift(centre + corner(k, 0.9f)));
		}
		l.material.color = c;
		l.enabled = true;
	}

	/// <summary>
	/// The edge of tile p toward p+d runs between corners k-1 and k, where d = D[k].
	/// </summary>
	private void drawEdge(LineRenderer l, Point p, Point d, Color c) {
		int k = System.Array.IndexOf(MapCtrl.D, d);
		l.SetVertexCount(2);
		l.SetPosition(0, lift((Vector2)p + corner(k + 5, 1)));
		l.SetPosition(1, lift((Vector2)p + corner(k, 1)));
		l.material.color = c;
		l.enabled = true;
	}
}
