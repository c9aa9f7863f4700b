// Stand-in for the Unity engine: the player at the keyboard. Runs the levels that the start registers and reads the
// typed commands of the README, one a line; each command runs at least one frame.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;

namespace UnityEngine {

	/// <summary>
	/// Drives the game in place of a person at the keyboard. Start resets Engine, loads a
	/// registered level and runs a frame. Each typed command fakes mouse or keyboard input through
	/// Input and GUI.click, then advances Engine by at least one frame. Reports go to output: shown
	/// texts, GUI textures and the last GUI items, clickable objects labelled name#id, and the
	/// public fields of behaviours. A bare name prefers an active object with an enabled collider.
	/// wait counts 30 frames a second, so 0.5 gives 15 frames, and a tiny or negative value still
	/// gives one.
	/// </summary>
	public static class Player {
		public static TextWriter output { get; set; } = Console.Out;

		/// <summary>Registers the method that creates a level's objects.</summary>
		public static void Level(string name, Action build) { Engine.levels[name] = build; }

		/// <summary>Starts afresh at a level: every object goes, the level's objects are created.</summary>
		public static void Start(string level) {
			Engine.Reset();
			Application.LoadLevel(level);
			Engine.Frame();
		}

		/// <summary>Reads commands until "quit", Application.Quit or the end of input.</summary>
		public static void Run(TextReader input) {
			string line;
			while (!Engine.quit && (line = input.ReadLine()) != null) {
				if (!Execute(line)) break;
			}
		}
		public static bool quitting { get { return Engine.quit; } }

		/// <summary>Runs one command; false for quit.</summary>
		public static bool Execute(string line) {
			string[] w = line.Trim().Split(new[] { ' ' }, 2, StringSplitOptions.RemoveEmptyEntries);
			if (w.Length == 0) return true;
			string arg = w.Length > 1 ? w[1].Trim() : "";
			GameObject g;
			switch (w[0]) {
				case "quit": return false;
				case "screen":
					Engine.Frame();
					foreach (GameObject o in Engine.objects.ToArray()) {
						TextMesh t = o.GetComponent<TextMesh>();
						if (t != null && o.activeInHierarchy && !o.asset && (o.renderer == null || o.renderer.enabled)) output.WriteLine("text \"" + t.text + "\" " + Label(o));
					}
					foreach (GameObject o in Engine.objects.ToArray()) {
						GUITexture t = o.GetComponent<GUITexture>();
						if (t != null && t.enabled && o.activeInHierarchy && !o.asset) output.WriteLine("guitexture " + Label(o) + " " + t.color);
					}
					foreach (GUIItem item in GUI.last) output.WriteLine(item);
					break;
				case "objects":
					Engine.Frame();
					foreach (GameObject o in Clickable())
						if (arg == "" || o.name == arg) output.WriteLine(Label(o) + " " + o.transform.position);
					break;
				case "inspect":
					Engine.Frame();
					g = Find(arg);
					if (g != null) Inspect(g);
					break;
				case "hover":
					g = Find(arg);
					if (g != null) { MoveTo(g); Input.Hover(g); }
					Engine.Frame();
					break;
				case "click":
				case "rclick":
					if (arg == "" && w[0] == "click") {
						GUI.click = new Vector2(Input.mouse.x, Screen.height - Input.mouse.y);
						Input.Click(0);
						Engine.Frame();
						break;
					}
					g = Find(arg);
					if (g != null) {
						MoveTo(g);
						Input.Hover(g);
						Input.clicked = g;
						Input.Click(w[0] == "click" ? 0 : 1);
					}
					Engine.Frame();
					break;
				case "press":
					Rect? r = Button(arg);
					if (r == null) output.WriteLine("no button " + arg);
					else {
						Vector2 c = new Vector2(r.Value.x + r.Value.width / 2, r.Value.y + r.Value.height / 2);
						Input.Hover(null);
						Input.mouse = new Vector3(c.x, Screen.height - c.y, 0);
						GUI.click = c;
						Input.Click(0);
					}
					Engine.Frame();
					break;
				case "mouse":
					string[] xy = arg.Split(' ');
					Input.Hover(null);
					Input.mouse = new Vector3(float.Parse(xy[0], CultureInfo.InvariantCulture), Screen.height - float.Parse(xy[1], CultureInfo.InvariantCulture), 0);
					Engine.Frame();
					break;
				case "key":
				case "hold":
					Input.Press(Key(arg), w[0] == "key");
					Engine.Frame();
					break;
				case "release":
					Input.Release(Key(arg));
					Engine.Frame();
					break;
				case "type":
					Input.Type(arg);
					Engine.Frame();
					break;
				case "wait":
					int frames = Math.Max(1, (int)Math.Round(double.Parse(arg, CultureInfo.InvariantCulture) * 30));
					for (int i = 0; i < frames && !Engine.quit; i++) Engine.Frame();
					break;
				default:
					output.WriteLine("unknown command " + w[0]);
					break;
			}
			return !Engine.quit;
		}

		static KeyCode Key(string name) { return (KeyCode)Enum.Parse(typeof(KeyCode), name, true); }
		static string Label(GameObject g) { return g.name + "#" + g.id; }

		static List<GameObject> Clickable() {
			List<GameObject> list = new List<GameObject>();
			foreach (GameObject o in Engine.objects.ToArray()) {
				Collider c = o.GetComponent<Collider>();
				if (c != null && c.enabled && o.activeInHierarchy && !o.destroyed && !o.asset) list.Add(o);
			}
			return list;
		}
		/// <summary>NAME#N is the object with that number; NAME alone the first active one with a collider, else any.</summary>
		static GameObject Find(string arg) {
			int hash = arg.LastIndexOf('#'), id = -1;
			string name = arg;
			if (hash > 0 && int.TryParse(arg.Substring(hash + 1), out id)) name = arg.Substring(0, hash);
			foreach (GameObject o in Clickable()) if (o.name == name && (id < 0 || o.id == id)) return o;
			foreach (GameObject o in Engine.objects.ToArray()) if (o.name == name && (id < 0 || o.id == id) && o.activeInHierarchy) return o;
			output.WriteLine("no object " + arg);
			return null;
		}
		static void MoveTo(GameObject g) {
			Camera cam = Camera.main;
			Vector3 p = cam == null ? new Vector3(-1, -1, -1) : cam.WorldToScreenPoint(g.transform.position);
			if (p.z <= 0 || p.x < 0 || p.y < 0 || p.x >= Screen.width || p.y >= Screen.height) p = new Vector3(Screen.width / 2, Screen.height / 2, 0);
			Input.mouse = new Vector3(p.x, p.y, 0);
		}

		/// <summary>The button drawn with that text, else the one under a label with that text.</summary>
		static Rect? Button(string name) {
			foreach (GUIItem i in GUI.last) if (i.kind == "button" && i.text == name) return i.rect;
			foreach (GUIItem i in GUI.last) if (i.kind == "field" && i.text == name) return i.rect;
			foreach (GUIItem l in GUI.last) {
				if (l.kind != "label" || l.text != name) continue;
				Vector2 c = new Vector2(l.rect.x + l.rect.width / 2, l.rect.y + l.rect.height / 2);
				foreach (GUIItem i in GUI.last) if (i.kind == "button" && i.rect.Contains(c)) return i.rect;
			}
			return null;
		}

		static void Inspect(GameObject g) {
			output.WriteLine(Label(g) + " " + g.transform.position + (g.activeInHierarchy ? "" : " inactive"));
			foreach (Component c in g.components) {
				output.WriteLine("  " + c.GetType().Name);
				if (!(c is MonoBehaviour)) continue;
				foreach (FieldInfo f in c.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public)) {
					object v = f.GetValue(c);
					if (v is Array) v = "[" + string.Join(", ", ToStrings((Array)v)) + "]";
					output.WriteLine("    " + f.Name + " = " + v);
				}
			}
		}
		static IEnumerable<string> ToStrings(Array a) { foreach (object o in a) yield return o == null ? "null" : o.ToString(); }
	}
}
