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

	public static void MainMenu() {
	}

	public static void MainGame() {
	}
}
