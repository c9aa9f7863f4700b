/*
 * Three MonoBehaviours and an abstract Task share this file. MessageCtrl takes text through
 * addMessage into a pending list and moves it into on-screen slots in Update, at most one per
 * frame. OnGUI then fades each slot in and out and drifts it upward, and draws a turn banner and a
 * fixed centered message on top. QueueCtrl runs Tasks one after another: each frame it drops
 * finished tasks from the head and starts the task behind them. SelectionCtrl turns map clicks
 * into selection, moves, attacks, spell targets or wall placement, depending on its mode, and it
 * owns the occupancy grid and the wall dictionary that the lookup methods read.
 */
using System.Collections.Generic;
using System.Linq;
using System;
using UnityEngine;

public class MessageCtrl : MonoBehaviour
{

	public GUIStyle gsText;
	public GUIStyle gsShadow;
    
	/// <summary>
	/// Scratch copy of offsets[i]. A list element cannot be passed by ref to messageShadow.
	/// </summary>
	private float offset;
	private float alpha;	
	private const float BIG_PIXELS = 1.5f;
	/// <summary>
	/// Messages waiting to be shown. display, times and offsets are parallel lists that are always
	/// added to and removed from together, so index i describes one visible message.
	/// </summary>
	private List<string> messages;
    private List<string> display;
    private List<float> times;
	private List<float> offsets;
	private float stickTime;
	private float waitTime;
    /// <summary>
    /// Once set, it is drawn every frame and any key press loads the main menu.
    /// </summary>
    private string killMsg;

	void Start()
	{
		gsText = new GUIStyle();
		gsShadow = new GUIStyle();
		// Both styles share the same font, size and alignment, so the shadow sits exactly under
		// the text.
		gsText.font = gsShadow.font = (Font)Resources.Load("Fonts/Apple Chancery"); 
		gsText.normal.textColor = Color.white;
		gsShadow.normal.textColor = Color.black;
		gsText.fontSize = gsShadow.fontSize = 40;
		gsText.alignment = gsShadow.alignment = TextAnchor.MiddleCenter;
		messages = new List<string>();
		display = new List<string>();
		times = new List<float>();
		offsets = new List<float>();
        stickTime = 2f;
        waitTime = 1.9f;
	}

    /// <summary>
    /// With stickTime 2 and waitTime 1.9, a message shown at t stores t+1. The next one waits until
    /// stored+0.9 &lt; now, which is 1.9 s after the last one appeared.
    /// </summary>
    void Update()
    {
        if (messages.Count > 0)
        {
            if (display.Count == 0) //add one immediately
            {
                var msg = messages[0];
                display.Add(msg);
                times.Add(Time.time + stickTime / 2);
                offsets.Add(0);
                messages.RemoveAt(0);
            }
            else if (times[times.Count - 1] + (waitTime - stickTime / 2) < Time.time) //following messages wait half their stick time
            {
                var msg = messages[0];
                display.Add(msg);
                times.Add(Time.time + stickTime / 2);
                offsets.Add(0);
                messages.RemoveAt(0);
            }
        }
        // Entries expire 4 s after their stored time, so 5 s after they appear. Only the oldest
        // entry is removed in a frame.
        if (times.Count > 0 && times[0] + 4 < Time.time)
        {
            display.RemoveAt(0);
            times.RemoveAt(0);
            offsets.RemoveAt(0);
        }
        if (killMsg != null && Input.anyKeyDown)
            Application.LoadLevel("MainMenu");
    }

	void OnGUI()
	{
		if (GameCtrl.me.loading) //hide messages during loading
			return;
		// Sets the drawing order of this GUI.
		GUI.depth = 2; //inconsistent Z shifts text over tilemap.
        // The banner changes the shared styles for its own size and colour, then puts the size
        // back to 40 and the text back to white for the messages.
        if (GameCtrl.me.currentPlayer != GameCtrl.me.activePlayer)
        {
            gsText.fontSize = gsShadow.fontSize = 30;
            gsText.normal.textColor = GameProperties.selColors[GameCtrl.me.currentPlayer];
            gsShadow.normal.textColor = Color.black;
            var content = "Waiting for player "+ (GameCtrl.me.currentPlayer+1) + "...";
            var rect = new Rect(Screen.width / 2 - 250, 0, 500, 50);
            GUI.Label(rect, content, gsShadow);
            // Drawing the text 2 px up and left of the black copy makes the black copy read as a
            // drop shadow.
            rect.x -= 2;
            rect.y -= 2;
            GUI.Label(rect, content, gsText);
            gsText.fontSize = gsShadow.fontSize = 40;
            gsText.normal.textColor = Color.white;
        }
		for (int i = 0; i < display.Count; i++)
		{
			offset = offsets[i];
			messageShadow(display[i], ref offset, times[i]);
			offsets[i] = offset;
		}
        // Drawn after the messages, so it appears on top of them at 50 px.
        if (killMsg != null)
        {
            gsText.fontSize = gsShadow.fontSize = 50;
            gsText.normal.textColor = Color.white;
            gsShadow.normal.textColor = Color.black;
            var content = killMsg;
            var rect = new Rect(Screen.width / 2 - 250, Screen.height / 2 - 25, 500, 50);
            GUI.Label(rect, content, gsShadow);
            rect.x -= 2;
            rect.y -= 2;
            GUI.Label(rect, content, gsText);
        }
	}
	
	/// <summary>
	/// t = now - time starts at -1 because time was stored one second ahead. Each frame adds 1.5·t⁶
	/// pixels, so the label moves fastest near t = ±1 and barely moves near 0. Because offset
	/// accumulates per frame, the total drift depends on frame rate.
	/// </summary>
	void messageShadow(string message, ref float offset, float time)
	{

        offset += BIG_PIXELS * Mathf.Pow(Time.time - time, 6);
        // Divisor is (2/2)² = 1. At t=-1 alpha is 0, at t=0 it is 1, at t=1 it is 0 again, and
        // after that it goes negative and the label stays invisible until it expires.
        alpha = 1 - Mathf.Pow(Time.time - time, 6) / Mathf.Pow(stickTime / 2, 2);
		Color text = new Color(1, 1, 1, alpha);
		Color shadow = new Color(0, 0, 0, alpha);
		gsText.normal.textColor = text;
		gsShadow.normal.textColor = shadow;
        var rect = new Rect(Screen.width / 2 - 250, Screen.height / 4 - offset, 500, 50);
		GUI.Label(rect, message, gsShadow);
		rect.x -= 2;
		rect.y -= 2;
		GUI.Label(rect, message, gsText);
	}

    /// <summary>
    /// Fades with alpha 1 - t²/4, which is opaque at t=0 and transparent at t=±2. It draws four
    /// black copies before the text.
    /// </summary>
    void messageOutline(string message, ref float offset, float time)
    {
        offset += Mathf.Pow(Time.time - time, 2) / 5;
        alpha = 1 - Mathf.Pow(Time.time - time, 2) / 4;
        Color text = new Color(1, 1, 1, alpha);
        Color shadow = new Color(0, 0, 0, alpha);
        gsText.normal.textColor = text;
        gsShadow.normal.textColor = shadow;
        var rect = new Rect(Screen.width / 2 - 250, Screen.height / 5 - offset, 500, 50);
        // Shadow copies land at (+1,+1), (-1,+1), (-1,-1) and (+1,-1) from the base rect. The text
        // then lands at (0,-2).
        rect.x += 1;
        rect.y += 1;
        GUI.Label(rect, message, gsShadow);
        rect.x -= 2;
        GUI.Label(rect, message, gsShadow);
        rect.y -= 2;
        GUI.Label(rect, message, gsShadow);
        rect.x += 2;
        GUI.Label(rect, message, gsShadow);
        rect.y -= 1;
        rect.x -= 1;
        GUI.Label(rect, message, gsText);
    }

    public string addMessage(string message)
    {
        // Ignored while the current player is AI-controlled.
        if (!GameProperties.isAi[GameCtrl.me.currentPlayer])
        {
            // Drops a message only when it matches the last pending one. Text already moved to
            // display can be queued again.
            if (messages.Count == 0 || messages[messages.Count-1] != message)
                this.messages.Add(message);
        }
        // Returns its argument so a caller can use the message inline.
        return message;
    }

    public void showDisconnected()
    {
        killMsg = "Disconnected";
    }

    public void showFortressFail()
    {
        killMsg = "Could not place fortresses on map";
    }
}
public class QueueCtrl : MonoBehaviour
{
	Queue<Task> q = new Queue<Task>();
    Queue<Task> defer = new Queue<Task>();
	
	public void clearQueue()
	{
		// Setting done to true calls finish on each task before it leaves the queue.
		while (q.Count > 0)
			q.Dequeue().done = true;
	}

	public void deferQueue()
	{
		while (q.Count > 0)
			defer.Enqueue(q.Dequeue());
	}

	/// <summary>
	/// Only after a done head is removed does the next task get start(). The loop can pass through
	/// several tasks in one frame if they finish inside start.
	/// </summary>
	void Update()
	{
		while (q.Count > 0 && q.Peek().done)
		{
			q.Dequeue();
			if (q.Count > 0)
				q.Peek().start();
		}
	}
}
public abstract class Task
{
	bool _done = false;
	public abstract void start();
	public virtual void skipToEnd()
	{
		finish();
	}
	protected virtual void finish()
	{
		_done = true;
	}
	/// <summary>
	/// Setting true calls finish. Setting false calls start again. Neither touches _done directly.
	/// </summary>
	public bool done //use me.done = value
	{
		set
		{
			if (value == true)
				finish();
			else start();
		}
		get
		{
			return _done;
		}
	}
	/// <summary>
	/// Empty by default, and the setter ignores its value.
	/// </summary>
	public virtual int[] serial
	{
		set { }
		get { return new int[0]; }
	}
}
public class SelectionCtrl : MonoBehaviour
{
	Texture2D attackCursor;
	Texture2D normalCursor;
	Texture2D selectingCursor;
	public Entity selected;
	public Entity[,] occupied;
	public Dictionary<Point, List<SiegeWalls>> walls;

	public Entity requestor;
	public RequestType requestType;
	public Spells requestSpell;
	public FortressUpgrades? requestWall;

	SelectionMode _mode;

	public SelectionMode mode
	{
		get
		{
			return _mode;
		}
		set
		{
			// Reads the old mode before assigning, so the tile highlight is cleared whenever a
			// non-NONE mode is left.
			if (mode != SelectionMode.NONE)
				GameCtrl.me.selectionIcon.switchTargetTile(null, RequestType.TILE);
			_mode = value;
			switch (_mode)
			{
				case SelectionMode.NONE:
					Cursor.SetCursor(normalCursor, Vector2.zero, CursorMode.Auto);
					break;
				case SelectionMode.ATTACK:
					Cursor.SetCursor(attackCursor, Vector2.zero, CursorMode.ForceSoftware);
					break;
				default:
					// The hotspot is (16,16) here, while the other cursors use (0,0).
					Cursor.SetCursor(selectingCursor, Vector2.one * 16, CursorMode.ForceSoftware);
					break;
			}
		}
	}

	void Awake()
	{
		normalCursor = (Texture2D)Resources.Load("Textures/mouse/mouseNormal");
		selectingCursor = (Texture2D)Resources.Load("Textures/mouse/mouseSelecting");
		attackCursor = (Texture2D)Resources.Load("Textures/mouse/mouseAttack");
		// Cursor textures must load first, because the mode setter uses them.
		mode = SelectionMode.NONE;
	}

	public void Init()
	{
		// The grid side is 2·(mapsize-1)+1, for example 9 when mapsize is 5.
		int arrSize = 2 * (GameProperties.mapsize - 1) + 1;
		occupied = new Entity[arrSize, arrSize];
		walls = new Dictionary<Point, List<SiegeWalls>>();
	}

	//clicked is called by all raycasts on the mesh collider
	public void clicked(Point p, ClickType type)
	{
		clicked(p, type, Point.zero);
	}
	/// <summary>
	/// A non-zero dir means an edge between p and p+dir was clicked. Tile clicks use Point.zero.
	/// </summary>
	public void clicked(Point p, ClickType type, Point dir)
	{

		// Clicks over the castle or unit camera viewports are swallowed.
		if (GameCtrl.me.castleCam.camera.pixelRect.Contains(Input.mousePosition)
			|| GameCtrl.me.unitCam.camera.pixelRect.Contains(Input.mousePosition))
			return;
		else if (GameCtrl.me.minimap.camera.pixelRect.Contains(Input.mousePosition) && mode != SelectionMode.MOVE)
		{
			// On the minimap, a left click pans the camera and selects any visible entity there. A
			// right click falls through to normal handling, and other click types are ignored.
			if (type == ClickType.LEFT)
			{
				GameCtrl.me.cam.goal = MapCtrl.HexPosition(p);
				var e = p.index(occupied);
				if (e != null && e.visible)
					Select(e);
				return;
			}
			else if (type != ClickType.RIGHT)
				return;
		}

		switch (mode)
		{
			case SelectionMode.NONE: //select
				if (type == ClickType.LEFT)
				{
					var c = getObjectAt(p, dir);
					// Clicking empty ground or a hidden entity passes null, which deselects.
					Select((c != null) && c.visible ? c : null);
				}

				else if (selected is Unit && type == ClickType.RIGHT) //initiate a move
				{
					var u = (Unit)selected;
					var o = getObjectAt(p, dir);
					// Only entities of another player count as targets.
					bool hasObj = o != null && o.player != u.player;
					//if selected object is a mine and mine is hovered, move to it
					if (hasObj && o is Mine)
					{
						if (u is Worker)
						{
							// An adjacent worker captures the mine instead of moving, but only on
							// its own turn. The break skips the move.
							if (u.p.Distance(p) == 1)
							{
								if (u.player == GameCtrl.me.activePlayer)
									u.cast((Mine)o, Spells.captureMine);
								break;
							}
						}
						GameCtrl.me.units.Move(p);
					}
					else
					{
						// Both p and p+dir must be in range, so a wall edge is attackable only if
						// both of its tiles are in reach. For a tile, p+dir equals p.
						hasObj &= u.p.Distance(p) <= u.attackRange && u.p.Distance(p + dir) <= u.attackRange //upper bound
							&& u.player == GameCtrl.me.activePlayer;
						if (hasObj) //attack
						{
							if (GameProperties.networked)
								if (GameCtrl.me.activePlayer != GameCtrl.me.currentPlayer)
								{
									GameCtrl.me.msg.addMessage("It is not your turn");
									return;
								}
							u.attack(o, false);
						}
						else if (u.p.Distance(p) > u.p.Distance(p + dir))
							GameCtrl.me.units.Move(p + dir);
						else GameCtrl.me.units.Move(p);

					}

				}
				break;
			case SelectionMode.MOVE:
				if (selected is Unit && type == ClickType.LEFT)
				{
					GameCtrl.me.units.Move(p);
					GameCtrl.me.selectionIcon.switchTargetTile(null, RequestType.TILE);
					mode = SelectionMode.NONE;
				}
				else if (selected is Unit && type == ClickType.ENTER) //hover
				{
					GameCtrl.me.selectionIcon.switchTargetTile(p.index(GameCtrl.me.map.tilearray), RequestType.TILE, (Unit)selected);
				}
				else if (selected is Unit && type == ClickType.EXIT)
				{
					GameCtrl.me.selectionIcon.switchTargetTile(null, RequestType.TILE);
				}
				else //click other, deselect, exit select mode
				{
					GameCtrl.me.selectionIcon.switchTargetTile(null, RequestType.TILE);
					mode = SelectionMode.NONE;
				}
				break;
			case SelectionMode.TARGET:
				if (type == ClickType.LEFT)
				{
					if (requestWall != null)
					{
						// With no edge direction, the icon picks one from the tile. This branch
						// leaves mode at TARGET.
						GameCtrl.me.str.fortress[GameCtrl.me.activePlayer].BuildWall(p, dir == Point.zero ? GameCtrl.me.selectionIcon.getDirection(p) : dir, requestWall.Value);
					}
					else
					{
						castSpell(p);
					}
				}
				else if (type == ClickType.ENTER)
				{
					GameCtrl.me.selectionIcon.switchTargetTile(p.index(GameCtrl.me.map.tilearray), requestType);
				}
				else if (type == ClickType.EXIT)
				{
					GameCtrl.me.selectionIcon.switchTargetTile(null, RequestType.TILE);
				}
				else
				{
					GameCtrl.me.selectionIcon.switchTargetTile(null, RequestType.TILE);
					mode = SelectionMode.NONE;
				}
				break;
			case SelectionMode.ATTACK:
				if (selected is Unit && type == ClickType.LEFT)
				{
					if (GameProperties.networked)
						if (GameCtrl.me.activePlayer != GameCtrl.me.currentPlayer)
						{
							GameCtrl.me.msg.addMessage("It is not your turn");
							GameCtrl.me.selectionIcon.switchTargetTile(null, RequestType.TILE);
							mode = SelectionMode.NONE;
							return;
						}
					GameCtrl.me.units.attack(p, dir);
					GameCtrl.me.selectionIcon.switchTargetTile(null, RequestType.TILE);
					mode = SelectionMode.NONE;
				}
				else if (selected is Unit && type == ClickType.ENTER) //hover
				{
					GameCtrl.me.selectionIcon.switchTargetTile(p.index(GameCtrl.me.map.tilearray), RequestType.TILE);
				}
				else if (selected is Unit && type == ClickType.EXIT)
				{
					GameCtrl.me.selectionIcon.switchTargetTile(null, RequestType.TILE);
				}
				else //click other, deselect, exit select mode
				{
					GameCtrl.me.selectionIcon.switchTargetTile(null, RequestType.TILE);
					mode = SelectionMode.NONE;
				}
				break;

		}
	}
	/// <summary>
	/// Uses the old selected to decide which manager to clear, so it must run before selected
	/// changes.
	/// </summary>
	void sendDeselect()
	{
		GameCtrl.me.unitGUI.CloseUnitFrame();
		GameCtrl.me.strGUI.SetFrame(false);
		GameCtrl.me.selectionIcon.switchTargetTile(null, RequestType.TILE);
		GameCtrl.me.cam.follow(null);
		if (selected is Unit)
			GameCtrl.me.units.Select((Unit)null);
		else
			GameCtrl.me.str.Select(null);

	}
	/// <summary>
	/// Unlike sendDeselect, this clears both managers and the target unit, resets mode and nulls
	/// selected.
	/// </summary>
	public void deselectAll()
	{
		mode = SelectionMode.NONE;
		GameCtrl.me.unitGUI.CloseUnitFrame();
		GameCtrl.me.strGUI.SetFrame(false);
		GameCtrl.me.selectionIcon.switchTargetTile(null, RequestType.TILE);
		GameCtrl.me.units.Select((Unit)null);
		GameCtrl.me.str.Select(null);
		GameCtrl.me.selectionIcon.switchTargetUnit(null);
		selected = null;
	}
	void sendSelect()
	{
		if (selected is Unit)
		{
			GameCtrl.me.unitGUI.OpenUnitFrame();
			GameCtrl.me.units.Select((Unit)selected);
		}
		else if (selected is Structure)
		{
			GameCtrl.me.strGUI.SetFrame(true);
			GameCtrl.me.str.Select((Structure)selected);
		}
	}

	void Update()
	{
		if (Input.GetButtonDown("SelectUnit"))
		{
			// Shift cycles through structures instead of units. Both cycles are limited to the
			// active player's own entities.
			bool onlyStr = Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift);
			if (onlyStr)
				Select(
					traverseArrayQ(
				GameCtrl.me.str.structures,
						Input.GetAxisRaw("SelectUnit") > 0 ? 1 : -1,
						selected is Structure ? (Structure)selected : null,
						(Structure e) => { return e.player == GameCtrl.me.activePlayer; })
				);
			else Select(
				traverseArrayQ(
				GameCtrl.me.units.units,
					Input.GetAxisRaw("SelectUnit") > 0 ? 1 : -1,
						selected is Unit ? (Unit)selected : null,
						(Unit e) => { return e.player == GameCtrl.me.activePlayer; }));
			if (selected != null)
				GameCtrl.me.cam.follow(selected.transform);
		}

	}

	/// <summary>
	/// Steps at most Count times and returns the first item that passes test, or default if none
	/// does. For example, [A,B,C] with start B, dir 1 and only A passing goes B→C (fails), then C→A
	/// (passes).
	/// </summary>
	T traverseArrayQ<T>(List<T> arr, int dir, T start, Func<T, bool> test)
	{
		var q = start;
		for(int i = 0;i < arr.Count; i++)
		{
			q = traverseArray(arr, dir, q);
			if (test(q))
				return q;
		}
		return default(T);
	}

	T traverseArray<T>(List<T> arr, int dir, T start)
	{
		if (arr.Count == 0)
			return default(T);
		int N = arr.Count;
		// IndexOf gives -1 for null or an unlisted start. With dir 1 the next index is 0. With dir
		// -1 it is (N-2)%N.
		int index = start == null ? -1 : arr.IndexOf(start);
		// Adding N keeps the sum non-negative, for example index 0 with dir -1 gives N-1.
		index = (index + dir + N) % N;
		return arr[index];
	}

	public void getTargetForSpell(Entity req, RequestType type, Spells spell)
	{
		mode = SelectionMode.TARGET;
		requestor = req;
		requestType = type;
		requestSpell = spell;
		// Clearing requestWall sends the next left click to castSpell.
		requestWall = null;
	}

	public void getWallTarget(FortressUpgrades wall)
	{
		mode = SelectionMode.TARGET;
		requestor = null;
		// The wall branch in clicked never reads requestor, so it is left null.
		requestType = RequestType.EDGE;
		requestWall = wall;
	}

	void castSpell(Point p)
	{
		var e = p.index(occupied);
		// RequestType is used as bit flags. When both flags are set, an entity on the tile takes
		// priority over the tile.
		if (((requestType & RequestType.ENTITY) != 0) && e != null)
		{
			requestor.cast(e, requestSpell);
		}
		else if ((requestType & RequestType.TILE) != 0)
			requestor.cast(p.index(GameCtrl.me.map.tilearray), requestSpell);
		// Targeting ends after one attempt, even if neither flag matched.
		GameCtrl.me.selectionIcon.switchTargetTile(null, RequestType.TILE);
		mode = SelectionMode.NONE;
	}

	public bool isOccupied(Point p)
	{
		return p.index(occupied) != null;
	}

	public bool VisiblyOccupied(Point p, int player)
	{
		// Under fog, an unrevealed tile reports free, so a player cannot read hidden units from
		// it. Mountains and water always count as occupied.
		if (GameProperties.fog)
     			if (!GameCtrl.me.map.isRevealed(p, player))
				return false;
		Tile t = p.index(GameCtrl.me.map.tilearray);
		return p.index(occupied) != null || t.hasMountain || GameProperties.isWater(t.terrain);
	}
	public bool VisiblyOccupiedExcept(Point p, Point a, Point b, int player)
	{
		if (GameProperties.fog)
			if (!GameCtrl.me.map.isRevealed(p, player))
				return false;
		Tile c = p.index(GameCtrl.me.map.tilearray);
		// Entities on a and b are ignored, but terrain on those points still blocks.
		return c.hasMountain || GameProperties.isWater(c.terrain) || (p != a && p != b && p.index(occupied) != null);
	}
	public void updateVisible(Point p)
	{
		// Assumes an entity stands at p. Structures stay visible once their tile is revealed,
		// while other entities need illumination.
		Entity e = p.index(GameCtrl.me.selector.occupied);
		e.setVisible(GameCtrl.me.map.isIlluminated(p, GameCtrl.me.activePlayer) || (e is Structure && GameCtrl.me.map.isRevealed(p, GameCtrl.me.activePlayer)));
	}

    public bool unitAtPoint(Point p) {
		if (!isOccupied(p))
			return false;
	    return p.index(occupied) is Unit;
    }

    public bool structureAtPoint(Point p) {
	    if (!isOccupied(p))
		    return false;
	    return p.index(occupied) is Structure;
    }

	public Entity getObjectAt(Point p)
	{
		return getObjectAt(p, Point.zero);
	}

	public Entity getObjectAt(Point p, Point dir)
	{
		// A non-zero dir selects a wall on that edge, checked from both sides, instead of the
		// grid.
		if (dir == Point.zero)
			return p.index(occupied);
		bool rev;
		return getWallBoth(p, dir, out rev);
	}

	public SiegeWalls getWall(Point p, Point dir)
	{
		List<SiegeWalls> list;
		// Each wall is stored under one tile with its direction, so an edge may sit under p or
		// under p+dir.
		if (walls.TryGetValue(p, out list))
		{
			foreach (var wall in list)
				if (wall.dir == dir)
					return wall;
		}
		return null;
	}
	public SiegeWalls getWallBoth(Point p, Point dir, out bool rev)
	{
		var wall = getWall(p, dir);
		// rev is true when no wall was stored on the p side. The wall, or null, then comes from
		// p+dir looking back along -dir.
		if (rev = (wall == null))
			return getWall(p + dir, -dir);
		else
			return wall;
	}

	public bool replaceWall(Point p, Point dir, SiegeWalls wall)
	{
		List<SiegeWalls> list;
		// Removing a wall where none is listed creates no list. Removing the last wall leaves an
		// empty list in place.
		if (!walls.TryGetValue(p, out list))
		{
			if (wall == null)
				return false;
			list = new List<SiegeWalls>();
			walls.Add(p, list);
		}
		bool existed = false;
		foreach (var w in list)
			if (w.dir == dir)
			{
				list.Remove(w);
				existed = true;
				break;
			}
		if (wall != null)
			list.Add(wall);
		// Reports whether a wall with this dir was there before.
		return existed;
	}
	public bool replaceWallBoth(Point p, Point dir, SiegeWalls wall)
	{
		bool rev;
		var old = getWallBoth(p, dir, out rev);
		bool existed = false;
		// A wall stored from the neighbour side is removed there first, so the edge is never held
		// under both tiles.
		if (old != null && rev)
		{
			existed = replaceWall(p + dir, -dir, null);
		}
		return replaceWall(p, dir, wall) || existed;
	}

	public void Select(Entity e)
	{
		// Re-clicking the current selection does nothing, so frames and the camera follow are not
		// reset.
		if (e == selected) //same selection. reselect not allowed.
			return;
		sendDeselect();
		selected = e;
		if (e != null)
			sendSelect();
	}
}
