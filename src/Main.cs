using UnityEngine;

/// <summary>
/// The start: registers the levels that the code loads by name, each creating the objects that level
/// holds, then starts at the logos and reads the player's typed commands.
/// </summary>
public static class Levels {

	static void Main() {
		Register();
		Player.Start("Logos");
		Player.Run(System.Console.In);
	}

	public static void Register() {
		Player.Level("Logos", Logos);
		Player.Level("MainMenu", MainMenu);
		Player.Level("MainGame", MainGame);
	}

	/// <summary>
	/// Two logos, each shown for four seconds.
	/// </summary>
	public static void Logos() {
		CycleLogos cycle = new GameObject("Logos").AddComponent<CycleLogos>();
		cycle.logos = new GUITexture[2];
		for (int i = 0; i < cycle.logos.Length; i++) {
			GameObject logo = new GameObject("Logo" + i, typeof(GUITexture));
			logo.transform.parent = cycle.transform;
			cycle.logos[i] = logo.GetComponent<GUITexture>();
		}
		cycle.times = new float[] { 4, 4 };
	}

	/// <summary>
	/// The menu root "MainMenu" and its pages "n_Name": 3D text entries, each with a collider and the
	/// component that carries its cmd and index.
	/// </summary>
	public static void MainMenu() {
		GameObject root = new GameObject("MainMenu");
		Camera cam = new GameObject("MenuCamera", typeof(Camera), typeof(AudioListener), typeof(AudioSource)).GetComponent<Camera>();
		cam.transform.parent = root.transform;
		cam.audio.clip = (AudioClip)Resources.Load("Sounds/menu");

		Transform page = Page(root, "0_Main");
		Goto(page, "single", "Single Player", 1);
		Goto(page, "host", "Host Game", 5);
		Goto(page, "join", "Join Game", 2);
		Goto(page, "load", "Load Game", 3);
		Goto(page, "settings", "Settings", 6);
		Goto(page, "quit", "Quit", 0).cmd = "quit";

		page = Page(root, "1_Single");
		Goto(page, "startAI", "Versus AI", 4).cmd = "startAI";
		Goto(page, "starthotseat", "Hot Seat", 4).cmd = "starthotseat";
		Back(page);

		page = Page(root, "2_Join");
		page.gameObject.AddComponent<JoinGameMenu>();
		Back(page);

		page = Page(root, "3_Load");
		page.gameObject.AddComponent<LoadFiles>();
		Back(page);

		page = Page(root, "4_Play");
		Text(page, "loading", "Loading...");
		page.gameObject.AddComponent<LevelLoader>().progress = Text(page, "progress", "").gameObject;

		page = Page(root, "5_Host");
		page.gameObject.AddComponent<BoxCollider>();
		page.gameObject.AddComponent<HostGameMenu>();
		Text(page, "editname", "").gameObject.AddComponent<TextField>();
		Text(page, "editport", "").gameObject.AddComponent<TextField>();
		Goto(page, "server", "Host", 10).cmd = "server";
		Back(page);

		page = Page(root, "6_Settings");
		string[] options = { "mapsize", "height", "terrain", "sense", "mVol", "effects", "voice" };
		string[] displays = { "size", "height", "terrain", "sensitivity", "musicVol", "effectsVol", "voiceVol" };
		for (int i = 0; i < options.Length; i++) {
			Text(page, displays[i], "");
			Entry<SettingsMenu>(page, options[i] + "_down", "<").cmd = options[i] + "_down";
			Entry<SettingsMenu>(page, options[i] + "_up", ">").cmd = options[i] + "_up";
		}
		Text(page, "FoWToggle", "");
		Entry<SettingsMenu>(page, "FoW", "Fog of War").cmd = "FoW";
		Back(page);

		page = Page(root, "10_Lobby");
		Text(page, "hostname", "");
		Text(page, "opponentname", "");
		Goto(page, "settingsbtn", "Settings", 6);
		Lobby start = Entry<Lobby>(page, "startbtn", "Start");
		start.cmd = "start";
		// Hidden until an opponent joins the host: Lobby only ever shows it.
		start.renderer.enabled = false;
		start.collider.enabled = false;
		Entry<Lobby>(page, "leave", "Leave").cmd = "leave";

		MainMenuScript menu = root.AddComponent<MainMenuScript>();
		menu.cam = cam;
		menu.music = cam.audio;
		menu.clickSound = (AudioClip)Resources.Load("Sounds/click");
	}

	static Transform Page(GameObject root, string name) {
		Transform page = new GameObject(name).transform;
		page.parent = root.transform;
		return page;
	}

	static TextMesh Text(Transform page, string name, string text) {
		GameObject g = new GameObject(name, typeof(MeshRenderer));
		g.transform.parent = page;
		TextMesh t = g.AddComponent<TextMesh>();
		t.text = text;
		t.fontSize = 30;
		t.anchor = TextAnchor.MiddleCenter;
		return t;
	}

	static T Entry<T>(Transform page, string name, string text) where T : Component {
		GameObject g = Text(page, name, text).gameObject;
		g.AddComponent<BoxCollider>();
		return g.AddComponent<T>();
	}

	static MouseSelector Goto(Transform page, string name, string text, int index) {
		MouseSelector m = Entry<MouseSelector>(page, name, text);
		m.index = index;
		return m;
	}

	static void Back(Transform page) {
		Goto(page, "back", "Back", 0).cmd = "back";
	}

	/// <summary>
	/// The game's controller, which builds everything else, and the main camera.
	/// </summary>
	public static void MainGame() {
		new GameObject("Main Camera", typeof(Camera));
		new GameObject("GameCtrl").AddComponent<GameCtrl>();
	}
}
