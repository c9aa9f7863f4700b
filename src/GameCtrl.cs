/*
 * Runs one match: Awake starts the Init coroutine, which creates the map, selection, message,
 * structure, unit, camera, audio and GUI components, then either reads a save through loadGame or
 * sets up a fresh game, and finally lights the fog, places the cameras and starts the first turn.
 * Init and loadGame call checkpoint between steps and yield a frame when it returns true, so
 * loading is spread over many frames. Update runs the loading fade, the hotkeys and the
 * turn-change splash. ChangeTurn and ClearSplash advance currentPlayer and activePlayer and hand
 * the turn to map, units, structures and AI. saveGame and loadGame must keep the same field order.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using System.IO;
using System.Diagnostics;

public class GameCtrl : MonoBehaviour {
	private const float fadeRate = 1f;
	/// <summary>
	/// currentPlayer is whose turn is running; activePlayer is whose view, selection and fog are
	/// shown here, and in local games it only follows currentPlayer onto human players.
	/// </summary>
	public int turn;
	public int currentPlayer;
	public int activePlayer;
	/// <summary>
	/// unitpops, unitcaps, gold and walkRate are indexed by player number, 0 to nPlayers-1.
	/// </summary>
	public int[] unitpops;
	public int[] unitcaps;
	public int[] gold;
	public float[] walkRate;
	public Entity[] lastSelection;
	public bool paused;
	public bool optionsPaused;
	/// <summary>
	/// Set in Awake; read through the me property by the rest of the game.
	/// </summary>
	private static GameCtrl _me = null;
	public AudioCtrl aud;
	public MapCtrl map;
	public UnitCtrl units;
	public StructureCtrl str;
	public AICtrl[] enemyAi;
	public MessageCtrl msg;
	public GameObject MapFrame;
	public UnitGUI unitGUI;
	public StructureGUI strGUI;
	public FortressGUI fortressGUI;
	public MapGUI mapGUI;
	public WorldGUI worldGUI;
	public PauseGUI pause;
	public CameraCtrl cam;
	public SelectionCtrl selector;
	public Minigames minigames;
	/// <summary>
	/// Each player's camera goal, saved when their turn ends and restored when their view comes
	/// back.
	/// </summary>
	private Vector3[] camLoc;
	private bool AIDone;
	private bool highSeas = false;

	public List<Entity> entities;

	public FocusCamera castleCam;
	public FocusCamera unitCam;
	public MinimapCam minimap;
	public SelectionIcon selectionIcon;

	public bool focused;
	public bool loading;
	public int cpNum;
	public int localNum;
	/// <summary>
	/// Alpha of the full-screen black overlay drawn in OnGUI, kept between 0 and 1.
	/// </summary>
	private float fade;

	public Texture2D splash;
	public Texture2D blackbg;
	public bool splashup;
	public GUIStyle font;
	public Material pathMaterial;
	private List<string> gamedata;
	/// <summary>
	/// Written after the magic text in each save; loadGame only prints a message when a save's byte
	/// differs.
	/// </summary>
	private byte version = 3;

	/// <summary>
	/// If no instance exists while the MainGame scene is loaded and an object named "GUI" is
	/// present, this starts loading the main menu and returns a fresh paused GameCtrl so callers
	/// get a non-null object.
	/// </summary>
	public static GameCtrl me {
		get {
			if (_me == null && Application.loadedLevelName == "MainGame" && GameObject.Find("GUI") != null) {
				Application.LoadLevel("MainMenu");
				_me = new GameObject().AddComponent<GameCtrl>();
				_me.paused = true;
			}
			return _me;
		}
	}
	
	void Awake () {
		_me = this;
		loading = true;
		// With no main menu behind us the screen starts black and fades in; otherwise Update
		// raises the fade over the menu.
		fade = MainMenuScript.me == null ? 1 : 0;
		watch = Stopwatch.StartNew();
		// _me is already set on the line above, so going through me here reaches this instance.
		lastElapsed = me.watch.ElapsedMilliseconds;
		cpNum = localNum = 0;
		StartCoroutine(Init());
	}

	private IEnumerator Init() {
		paused = false;
		optionsPaused = false;
		focused = true;
		entities = new List<Entity>();
		pathMaterial = new Material(Shader.Find("Diffuse"));
		Entity._entityID = 0;
		// Humans walk at 1.5 and AI players at 2; the fresh-game branch and loadGame overwrite the
		// AI entries.
		walkRate = new float[GameProperties.nPlayers];
		for (int i = 0; i < GameProperties.nPlayers; i++) {
			walkRate[i] = 1.5f;
		}
		
		//create game-components
		GameObject temp = new GameObject("MapCtrl");
		temp.transform.parent = transform;
		map = temp.AddComponent<MapCtrl>();
		// checkpoint returns true once enough time has passed, and yielding null then hands the
		// rest of Init to the next frame.
		if (checkpoint())
			yield return null;
		yield return StartCoroutine(map.Init());

		selector = gameObject.AddComponent<SelectionCtrl>();
		selectionIcon = gameObject.AddComponent<SelectionIcon>();
		selector.Init();

		temp = new GameObject("MessageCtrl");
		temp.transform.parent = transform;
		msg = temp.AddComponent<MessageCtrl>();

		temp = new GameObject("StructureCtrl");
		temp.transform.parent = transform;
		str = temp.AddComponent<StructureCtrl>();
		
		temp = new GameObject("UnitCtrl");
		temp.transform.parent = transform;
		units = temp.AddComponent<UnitCtrl>();
		if (checkpoint())
			yield return null;

		minigames = gameObject.AddComponent<Minigames>();
		if (checkpoint())
			yield return null;

		castleCam = new GameObject("CastleCam", typeof(Camera)).AddComponent<FocusCamera>();
		castleCam.castleCam = true;
		unitCam = new GameObject("UnitCam", typeof(Camera)).AddComponent<FocusCamera>();
		unitCam.castleCam = false;
		minimap = new GameObject("Minimap", typeof(Camera)).AddComponent<MinimapCam>().Init();
		minimap.camera.depth = 1;
		if (checkpoint())
			yield return null;

		temp = new GameObject("Spotlight", typeof(Light));
		temp.light.type = LightType.Spot;
		temp.light.intensity = 0.1f;
		temp.transform.parent = unitCam.transform;

		Camera.main.backgroundColor = Color.black;
		cam = Camera.main.gameObject.AddComponent<CameraCtrl>();

		// The menu camera's listener is removed so that only the listener added next on the main
		// camera remains.
		if (MainMenuScript.me != null) {
			Destroy(MainMenuScript.me.cam.GetComponent<AudioListener>());
		}

		cam.gameObject.AddComponent<AudioListener>();
		aud = new GameObject("AudioCtrl").AddComponent<AudioCtrl>();
		aud.transform.parent = cam.transform;
		aud.transform.rotation = Quaternion.Euler(300, 90, 0);
		aud.Init();

		if (checkpoint())
			yield return null;
		
		int guiLayer = LayerMask.NameToLayer("GUI");
		
		// This camera draws only the GUI layer and clears nothing, so it renders over the scene;
		// its object name "GUI" is what the me property looks for.
		pause = new GameObject("GUI", typeof(Camera), typeof(GUILayer)).AddComponent<PauseGUI>();
		pause.gameObject.layer = guiLayer;
		pause.camera.clearFlags = CameraClearFlags.Nothing;
		pause.camera.cullingMask = 1 << guiLayer;

		fortressGUI = new GameObject("FortressGUI").AddComponent<FortressGUI>();
		fortressGUI.transform.parent = pause.transform;		
		
		temp = new GameObject("CreationGUI");
		temp.transform.parent = fortressGUI.transform;
		fortressGUI.menus = temp.AddComponent<CreationMenu>();
		if (checkpoint())
			yield return null;

		splash = (Texture2D)Resources.Load("Textures/ChangeTurnScreen");
		blackbg = (Texture2D)Resources.Load("Textures/whitepixel");
		blackbg.wrapMode = TextureWrapMode.Repeat;
		splashup = false;
		font = new GUIStyle();
		font.font = (Font)Resources.Load("Fonts/Apple Chancery");
		font.fontSize = 30;
		font.normal.textColor = Color.black;
		font.alignment = TextAnchor.MiddleCenter;
		
		mapGUI = new GameObject("MapGUI").AddComponent<MapGUI>();
		mapGUI.transform.parent = pause.transform;
		unitGUI = new GameObject("UnitGUI").AddComponent<UnitGUI>();
		unitGUI.transform.parent = pause.transform;
		strGUI = new GameObject("StructureGUI").AddComponent<StructureGUI>();
		strGUI.transform.parent = pause.transform;
		worldGUI = new GameObject("WorldGUI").AddComponent<WorldGUI>();
		worldGUI.transform.parent = pause.transform;
		if (checkpoint())
			yield return null;

		RenderSettings.skybox = (Material)Resources.Load("Standard Assets/Skyboxes/Sky");
		if (checkpoint())
			yield return null;

		// Preloads the red and blue model of every unit class, with a checkpoint after each load.
		foreach (UnitClass u in Enum.GetValues(typeof(UnitClass))) {
			Resources.Load("Models/Units/" + EntityStats.name(u) + " Red");
			if (checkpoint("load " + EntityStats.name(u) + " Red"))
				yield return null;

			Resources.Load("Models/Units/" + EntityStats.name(u) + " Blue");
			if (checkpoint("load " + EntityStats.name(u) + " Blue"))
				yield return null;
		}

		if (GameProperties.loadGame) {
			yield return StartCoroutine(loadGame());
		} else {
			turn = 0;
			unitpops = new int[GameProperties.nPlayers];
			unitcaps = new int[GameProperties.nPlayers];
			for (int i = 0; i < unitcaps.Length; i++) {
				unitcaps[i] = 50;
			}
			// A networked client plays the first turn's viewer as player 1 while the server's turn
			// runs.
			if (GameProperties.networked && !Network.isServer) {
				currentPlayer = 0;
				activePlayer = 1; //server is "player 2"
			} else {
				currentPlayer = activePlayer = 0;
			}

			//create AIs
			enemyAi = new AICtrl[GameProperties.nPlayers];
			for (int i = 0; i < GameProperties.nPlayers; i++) {
				if (GameProperties.isAi[i]) {
					temp = new GameObject("AICtrl");
					temp.transform.parent = transform;
					enemyAi[i] = temp.AddComponent<AICtrl>();
					enemyAi[i].player = i;
					walkRate[i] = 2f;
				}
			}
			if (checkpoint())
				yield return null;

			gold = new int[GameProperties.nPlayers];
			for (int i = 0; i < GameProperties.nPlayers; i++) {
				gold[i] = 210;
			}
			
			//generate the map
			if (!GameProperties.networked) {
				GameProperties.seed = UnityEngine.Random.seed;
			}
			if (checkpoint())
				yield return null;

			yield return StartCoroutine(map.NewGame());
			if (checkpoint())
				yield return null;

			yield return StartCoroutine(map.GenerateMap());
			if (checkpoint("map.GenerateMap"))
				yield return null;

			yield return StartCoroutine(str.GenerateFortresses());
			if (checkpoint())
				yield return null;

			// Integer division: with mapsize 20 this asks for 20*2/5-1 = 7 mines.
			yield return StartCoroutine(map.addMines(GameProperties.mapsize * 2 / 5 - 1));
			if (checkpoint())
				yield return null;
		}
		// Sized after the branch because loadGame may change nPlayers.
		lastSelection = new Entity[GameProperties.nPlayers];

		// A loaded game makes the sea as soon as its map is read, before its units light their tiles.
		if (!GameProperties.loadGame)
			map.CreateTerrain();
		if (checkpoint("map.CreateTerrain"))
			yield return null;

		minigames.Init();
		worldGUI.Init();
		if (checkpoint())
			yield return null;

		yield return StartCoroutine(map.SmoothTerrain());

		//remove the fog around the player
		if (str.fortress != null) {
			for (int i = 0; i < GameProperties.nPlayers; i++) {
				foreach (Point p in Point.HexSurrounding(str.fortress[i].p, 3)) {
					map.Illuminate(p, i);
				}
			}
		}
		if (checkpoint())
			yield return null;

		// No fortresses means a networked client still waiting for the server, so the cameras
		// start at Point.zero.
		if (str.fortress == null) {
			castleCam.enabled = false;
			cam.Init(Point.zero, Vector3.right);
		} else {
			castleCam.switchTarget(str.fortress[activePlayer]);
			cam.Init(str.fortress[activePlayer].p, Vector3.right); //hex position 2d of first fortress
		}
		if (checkpoint())
			yield return null;

		unitCam.switchTarget(null);

		camLoc = new Vector3[GameProperties.nPlayers];
		for (int i = 0; i < GameProperties.nPlayers; i++) {
			if (str.fortress == null) {
				camLoc[i] = map.HexPosition3D(Point.zero, true);
			} else {
				camLoc[i] = str.fortress[i].transform.position;
			}
		}
		if (checkpoint())
			yield return null;

		if (str.fortress == null) {
			bool t = GameProperties.fog;
			GameProperties.fog = false;
			//immediately accurate fog of war, because of multiplayer sync hack
			map.applyFoW();
			GameProperties.fog = t;
		} else {
			map.applyFoW();
		}
		if (checkpoint())
			yield return null;

		// A loaded game goes on in the turn it was saved in, which has already started.
		if (!GameProperties.loadGame)
			units.StartTurn();

		if (str.fortress == null) {
			msg.showFortressFail();
		}
		if (checkpoint())
			yield return null;

		// cpNum is set to -1 so later checkpoint calls in play count from zero.
		print("loading finished in " + cpNum + " checkpoints");
		cpNum = -1;
		// With a main menu up, Update ends loading once its fade completes.
		if (MainMenuScript.me == null)
			loading = false;
	}

	private void Update () {
		if (loading) {
			if (MainMenuScript.me != null) {
				// Fade only starts past the halfway point of progress: at 0.75 progress target is
				// 1.5, so fade is capped at 0.5.
				float target = 2 * LevelLoader.interpCP();
				if (target > 1) {
					fade = Mathf.Min(fade + fadeRate * Time.deltaTime, target - 1);

					if (fade >= 1) {
						loading = false;
						Destroy(GameObject.Find("MainMenu"));
						MainMenuScript.me = null;
					} else {
						// Menu music drops to zero as fade reaches 1, scaled by 0.3 and the music
						// volume setting.
						MainMenuScript.me.music.volume = 0.3f * (1 - fade) * GameProperties.musicVolume;
					}
				}
			}
		} else {
			if (fade > 0) {
				// At fadeRate 1 the overlay clears from full black in one second.
				fade -= fadeRate * Time.deltaTime;
				if (fade < 0)
					fade = 0;
			}

			if (!splashup) {
				// Keys 1 to 9 create units of UnitClass 0 to 8.
				for (int i = 0; i < 9; i++) {
					if (Input.GetKeyDown("" + (i + 1))) {
						units.CreateUnit((UnitClass)i);
					}
				}
				if (Input.GetKeyDown(KeyCode.Space) && !paused && !splashup) {
					if (me.activePlayer != me.currentPlayer) {
						me.msg.addMessage("It is not your turn");
					} else {
						ChangeTurn();
					}
				}
				if (Input.GetKeyDown(KeyCode.Equals) && (Input.GetKey(KeyCode.RightControl))) {
					// Passing -100 always passes the check for non-negative gold and subtracting
					// it adds 100 gold.
					NeedGold(activePlayer, -100);
				}
				if(Input.GetKeyDown(KeyCode.H))
				{
					if(Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.RightControl))
						GameProperties.showHealthBars = !GameProperties.showHealthBars;
				}
				if (Input.GetKeyDown(KeyCode.Slash) && Input.GetKey(KeyCode.RightShift))
				{
					highSeas = !highSeas;
				}
			} else {
				if (Input.anyKeyDown)
					ClearSplash();
			}

			// Rocks tiles near player 0's fortress each frame by a sine of time, then smooths a
			// ring one hex wider.
			if(highSeas) {
				float up = 0.01f * Mathf.Sin(Time.time);
				foreach(Point p in Point.HexSurrounding(str.fortress[0].p, 2)) {
					// The offset is scaled by 3 minus distance: the centre moves three times as
					// far as tiles two hexes out.
					p.index<Tile>(map.tilearray).height += up * (3 - str.fortress[0].p.Distance(p));
				}
				foreach(Point p in Point.HexSurrounding(str.fortress[0].p, 3)) {
					map.SmoothHex(p, 0.1f);
				}
			}
		}
	}
	
	private void OnGUI() {
		if (fade != 0) {
			GUI.depth = 1;
			GUI.color = new Color(0, 0, 0, fade);
			GUI.DrawTexture(new Rect(0, 0, Screen.width, Screen.height),
				(Texture2D)Resources.Load("Textures/whitepixel"));
		}
		if (splashup) {
			GUI.depth = 1;
			GUI.color = Color.black;
			GUI.color = Color.white;
			GUI.DrawTexture(new Rect(Screen.width/2-256,
			                         Screen.height/2-204,
			                         512,
			                         409),
			                splash);
			// Shows the next player's 1-based number, since currentPlayer has not advanced yet:
			// with 2 players and currentPlayer 1 it prints Player 1.
			GUI.Label(new Rect(Screen.width / 2 - 300, Screen.height / 2 - 200, 600, 400),
			          "Player " + (currentPlayer+1<GameProperties.nPlayers?currentPlayer+2:currentPlayer+2-GameProperties.nPlayers) + "'s Turn\nPress Any Key\nto Continue",
			          font);
		}
	}
	
	private void OnApplicationFocus(bool focus) {
		focused = focus;
		
		// Music pauses while the window is out of focus and resumes on return.
		if (aud != null && aud.music != null) {
			if (focus)
				aud.music.Play();
			else
				aud.music.Pause();
		}
	}
	
	public void ChangeTurn() {
		splashup = false;

		fortressGUI.menus.SetMenu(false, false);
		fortressGUI.menus.SetMenu(true, false); //any time something is selected, auto turbo must be set to false on that UI

		mapGUI.FlipHourglass();
		// Stores the outgoing viewer's selection and camera goal for when their view comes back.
		lastSelection[activePlayer] = selector.selected;
		camLoc[activePlayer] = cam.goal;
		
		if (!GameProperties.networked) {
			//if no human players on next, skip splash
			int nextTurn = (currentPlayer + 1) % GameProperties.nPlayers;
			if (!GameProperties.isAi[nextTurn]) {
				int count = 0;
				foreach (bool b in GameProperties.isAi) {
					if (!b)
						count++;
				}
				splashup = count > 1;
			}
		}

		// Without a splash the turn advances at once; with one, ClearSplash runs on the next key
		// press.
		if(!splashup)
			ClearSplash(); //we aren't showing the splash, so clear it now
		else
			selector.deselectAll(); //if we clear the splash, we'll deselect as "other player"
	}
	
	private void ClearSplash() {
		// No fortresses means a networked client is still waiting for the server, so the turn does
		// not advance.
		if(str.fortress == null) {
			//multiplayer - waiting for server
			return;
		}
		print("Turn changing!");
		splashup = false;
		int prevPlayer = currentPlayer;
		int prevActivePlayer = activePlayer;
		
		// Wrapping back to player 0 starts a new round and increments turn.
		currentPlayer += 1;
		if (currentPlayer == GameProperties.nPlayers) {
			currentPlayer = 0;
			turn += 1;
		}
		
		// Only the local game or the server rolls the 15% chance of placing a random buff, and
		// clients receive it by RPC.
		if (!GameProperties.networked || Network.isServer) {
			float randomBuffPossibility = UnityEngine.Random.Range(0f, 1f);
			if (randomBuffPossibility <= .15f) {
				bool placed = false;
				Point p = new Point(0,0);
				Tile t = p.index<Tile>(me.map.tilearray);
				//don't place it where a unit already is or in water
				for(int i = 0; i < 30; i++) {
					p = Point.random(GameProperties.mapsize-1);
					t = p.index<Tile>(me.map.tilearray);
					if (p.index<Entity>(me.selector.occupied) == null
					    && !t.hasMountain && !GameProperties.isWater(t.terrain)) {
						placed = true;
						break;
					}
				}
				
				if(placed) {
					//load the buff
					Spells[] buffValues = new Spells[] { Spells.RBxp, Spells.RBbp, Spells.RBworker, Spells.RBxpmultiplier, Spells.RBhealth, Spells.RBmana, Spells.RBgold };
					Buff b = new Buff();
					b.spell = buffValues[UnityEngine.Random.Range(0,buffValues.Length)];
					t.buffs.Add(b);
					
					//change in model
					GameObject prefab = (GameObject)GameObject.Instantiate(Resources.Load("Models/RandomBuff"), me.map.HexPosition3D(t.p, true) + Vector3.up * 0.2f, Quaternion.Euler(0, 360 * UnityEngine.Random.value, 0));
					prefab.name = "RB";
					prefab.transform.parent = t.transform;
					t.UpdateIllumination(activePlayer, true);
					
					if (GameProperties.networked) {
						// Buffered so clients that join later also get the buff.
						NetworkCtrl.me.networkView.RPC("placeRandomBuff", RPCMode.OthersBuffered, new object[] { p.i, p.j, (int)b.spell });
					}
				}
			}
		}
		
		minigames.clearState();
		selector.mode = SelectionMode.NONE;

		if (GameProperties.networked) {
			// Only the side that ended its own turn, or the server ending an AI's turn, tells the
			// others to change turn.
			if (prevPlayer == activePlayer || (GameProperties.isAi[prevPlayer] && Network.isServer)) //either it is my turn or I am host and they're AI
				NetworkCtrl.me.networkView.RPC("changeTurn", RPCMode.OthersBuffered);
		} else {
			// During AI turns activePlayer stays on the last human, whose view stays on screen.
			if (!GameProperties.isAi[currentPlayer]) {
				activePlayer = currentPlayer;
			}
		}
		
		if (prevActivePlayer != activePlayer) {
			print("Active player: " + activePlayer + "|Turn: " + turn);
			// The saved selection is restored only if that entity still has health and is visible
			// to the new viewer; otherwise the camera returns to the saved spot.
			if (lastSelection[activePlayer] != null && lastSelection[activePlayer].health > 0
			    && me.map.isIlluminated(lastSelection[activePlayer].p, activePlayer)) {
				selector.Select(lastSelection[activePlayer]);
				cam.follow(selector.selected.transform);
			} else {
				selector.Select(null);
				cam.goal = camLoc[activePlayer];
			}
			cam.snapToGoal();
			castleCam.switchTarget(str.fortress[activePlayer]);
			map.applyFoW();
		}

		// Map, units and structures are told in this order, after the players have advanced; the
		// AI then starts its turn if the new player is AI.
		map.ChangeTurn(prevPlayer, prevActivePlayer);
		units.ChangeTurn(prevPlayer, prevActivePlayer);
		str.ChangeTurn(prevPlayer, prevActivePlayer);
		//AI
		if (GameProperties.isAi[currentPlayer])
			enemyAi[currentPlayer].StartTurn();
	}
	
	/// <summary>
	/// Takes money only when the player has at least that much; returns false and changes nothing
	/// otherwise.
	/// </summary>
	public bool NeedGold(int player, int money) {
		if (gold[player] >= money) {
			gold[player] -= money;
			return true;
		} else {
			return false;
		}
	}

	public Color getCurColor() {
		return GameProperties.uiColors[activePlayer];
	}
	
	/// <summary>
	/// True only when the given player both has the turn and is the one viewing.
	/// </summary>
	public bool activeAndCurrent(int player) {
		return player==activePlayer && player==currentPlayer;
	}
	
	public bool IsOccupied(Point p, Unit u) {
		return selector.isOccupied(p) && selector.getObjectAt(p) != u;
	}
	
	/// <summary>
	/// Tiles a and b count as free regardless of what stands on them.
	/// </summary>
	public bool IsOccupiedExcept(Point p, Point a, Point b) {
		return p != a && p != b && p.index<Entity>(selector.occupied) != null;
	}
	
	//called on a Unit when the player intends to move it
	public void Select(Unit selected) {
		
	}

	public bool willOverwriteSave(string name) {
		string fname = name + ".rok";
		string path = Application.persistentDataPath + "/saves/";
		return File.Exists(path + fname);
	}

	/// <summary>
	/// Saves go under the persistent data path in a saves folder as name.rok, and an existing file
	/// of that name is replaced.
	/// </summary>
	public void saveGame(string name) {
		string fname = name + ".rok";
		string path = Application.persistentDataPath + "/saves/";
		print(path);
		print(fname);
		Directory.CreateDirectory(path);
		BinaryWriter bw = new BinaryWriter(File.Create(path + fname));

		// Seven magic characters then the version byte; loadGame reads them back in this order.
		bw.Write("Kaodith".ToCharArray(), 0, 7);
		bw.Write(version);

		bw.Write((sbyte)GameProperties.nPlayers);
		bw.Write((short)GameProperties.mapsize);
		bw.Write(GameProperties.fog);
		bw.Write(GameProperties.terrainFactor);
		bw.Write(GameProperties.seed);
		bw.Write((short)GameProperties.distributionType);
		for (int i = 0; i < GameProperties.nPlayers; i++) {
			bw.Write(GameProperties.isAi[i]);
			if (GameProperties.isAi[i])
				enemyAi[i].save(bw);
		}

		bw.Write(turn);
		bw.Write((sbyte)currentPlayer);
		bw.Write((sbyte)activePlayer);
		foreach (int i in gold) {
			bw.Write(i);
		}
		foreach (int i in unitpops) {
			bw.Write(i);
		}
		foreach (int i in unitcaps) {
			bw.Write(i);
		}
		// Written as the entity count and read back by loadGame as Entity._entityID.
		bw.Write(entities.Count);
		map.saveGame(bw);
		units.saveGame(bw);
		str.saveGame(bw);
		bw.Close();
	}

	/// <summary>
	/// Reads fields in exactly the order saveGame writes them.
	/// </summary>
	public IEnumerator loadGame() {
		FileStream fs = File.OpenRead(GameProperties.loadFile);
		BinaryReader br = new BinaryReader(fs);

		try {
			char[] c = new char[7];
			br.Read(c, 0, 7);
			// A wrong magic or version is only printed; reading goes on.
			if (new string(c) != "Kaodith") {
				print("incorrect magic");
			}
			byte temp = br.ReadByte();
			if (temp != version)
				print("expected version " + version + ", found " + temp);

			GameProperties.nPlayers = br.ReadSByte();
			// map.Init, the selector and the minimap are rebuilt here because the save's map size
			// may differ from the current setting.
			GameProperties.mapsize = br.ReadInt16();
			// Init sized the map, the selector's grids and the minimap from the setting; the save's size
			// may differ.
			yield return StartCoroutine(map.Init());
			selector.Init();
			minimap.Init();
			GameProperties.fog = br.ReadBoolean();
			GameProperties.terrainFactor = br.ReadSingle();
			GameProperties.seed = br.ReadInt32();
			GameProperties.distributionType = br.ReadInt16();
			enemyAi = new AICtrl[GameProperties.nPlayers];
			GameProperties.isAi = new bool[GameProperties.nPlayers];
			// Init sized walkRate for the player count then in effect; the save's count may differ.
			walkRate = new float[GameProperties.nPlayers];
			for (int i = 0; i < GameProperties.nPlayers; i++) {
				walkRate[i] = 1.5f;
				if ((GameProperties.isAi[i] = br.ReadBoolean())) {
					GameObject aiObject = new GameObject("AICtrl");
					aiObject.transform.parent = transform;
					enemyAi[i] = aiObject.AddComponent<AICtrl>();
					enemyAi[i].player = i;
					walkRate[i] = 2f;
					enemyAi[i].load(br);
				}
				if (checkpoint())
					yield return null;
			}

			// Loaded games always run locally.
			GameProperties.networked = false;
			turn = br.ReadInt32();
			currentPlayer = br.ReadSByte();
			activePlayer = br.ReadSByte();
			gold = new int[GameProperties.nPlayers];
			for (int i = 0; i < GameProperties.nPlayers; i++) {
				gold[i] = br.ReadInt32();
			}
			unitpops = new int[GameProperties.nPlayers];
			for (int i = 0; i < GameProperties.nPlayers; i++) {
				unitpops[i] = br.ReadInt32();
			}
			unitcaps = new int[GameProperties.nPlayers];
			for (int i = 0; i < GameProperties.nPlayers; i++) {
				unitcaps[i] = br.ReadInt32();
			}
			Entity._entityID = br.ReadInt32(); //this is where the id should be when loaded games
			// Entities starts with one null slot per counted ID.
			entities = new List<Entity>(Entity._entityID);
			for (int i = 0; i < Entity._entityID; i++) {
				entities.Add(null);
			}

			// The map is read and its terrain built before units, then structures, then buff IDs
			// are resolved.
			yield return StartCoroutine(map.loadGame(br));
			map.CreateTerrain();
			yield return StartCoroutine(units.loadGame(br));
			yield return StartCoroutine(str.loadGame(br));
			Buff.resolveIDs();
		} finally {
			// The reader and file are closed even if reading throws.
			br.Close();
		}
	}

	/// <summary>
	/// Logs an error when the next string in the stream is not s, and a note when it is.
	/// </summary>
	public static void testString(BinaryReader br, string s) {
		if (br.ReadString() != s) {
			UnityEngine.Debug.LogError("expected " + s);
		} else {
			UnityEngine.Debug.Log("seen " + s);
		}
	}

	private Stopwatch watch;
	private long lastElapsed;
	/// <summary>
	/// Counts calls and returns true once more than 33 ms have passed since the watch was last
	/// reset, then resets it, so callers yield about every 33 ms of work.
	/// </summary>
	public static bool checkpoint(string msg = null) {
		me.cpNum++;
		me.localNum++;
		long curElapsed = me.watch.ElapsedMilliseconds;
		// Steps of 100 ms or more are printed with msg or the checkpoint number.
		if (curElapsed - me.lastElapsed >= 100)
			print("cp " + (msg == null ? me.cpNum + "" : msg) + " took " + (curElapsed - me.lastElapsed) + " ms");
		if (curElapsed > 33) {
			// Also reports when more than 30 checkpoints ran before a frame was yielded.
			if (me.localNum > 30) {
				print("cp " + (msg == null ? me.cpNum + "" : msg) + " took " + (curElapsed - me.lastElapsed) + " ms, last of " + me.localNum);
			}
			me.watch.Reset();
			me.watch.Start();
			me.lastElapsed = 0;
			me.localNum = 0;
			return true;
		}
		me.lastElapsed = curElapsed;
		return false;
	}
}
