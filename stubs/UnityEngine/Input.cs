// Stand-in for the Unity engine: input from the player's typed commands, and the Input Manager's names.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine {

	public static class Input {
		static HashSet<KeyCode> held = new HashSet<KeyCode>(), down = new HashSet<KeyCode>(), releaseAfter = new HashSet<KeyCode>();
		static bool[] mouseDown = new bool[3];
		static string typed = "";
		internal static Vector3 mouse;
		internal static GameObject hovered, clicked;
		static Dictionary<string, KeyCode[][]> axes;

		internal static void Reset() {
			held.Clear(); down.Clear(); releaseAfter.Clear(); typed = ""; mouseDown = new bool[3];
			hovered = hoverNext = clicked = null; mouse = new Vector3(Screen.width / 2, Screen.height / 2, 0);
		}

		/// <summary>A key goes down; with once it is released after this frame.</summary>
		internal static void Press(KeyCode k, bool once) {
			down.Add(k); held.Add(k);
			if (once) releaseAfter.Add(k);
			if (k == KeyCode.Return || k == KeyCode.KeypadEnter) typed += "\n";
			if (k == KeyCode.Backspace) typed += "\b";
		}
		internal static void Release(KeyCode k) { held.Remove(k); }
		internal static void Type(string text) { typed += text; }
		internal static void Click(int button) { mouseDown[button] = true; }
		internal static bool Clicking { get { return mouseDown[0] || mouseDown[1]; } }
		internal static KeyCode? FirstDown { get { foreach (KeyCode k in down) return k; return null; } }

		/// <summary>Moves the mouse over an object; its messages come in the next frame.</summary>
		internal static void Hover(GameObject g) { hoverNext = g; }
		static GameObject hoverNext;
		/// <summary>After Start and Update, OnMouseExit and OnMouseEnter as the hover changes, OnMouseDown on a clicked
		/// object, OnMouseOver on the hovered one.</summary>
		internal static void MouseMessages() {
			if (hovered != hoverNext) {
				GameObject old = hovered;
				hovered = hoverNext;
				if (old != null && !old.destroyed) Engine.SendTo(old, "OnMouseExit");
				if (hovered != null) Engine.SendTo(hovered, "OnMouseEnter");
			}
			if (clicked != null && !clicked.destroyed && mouseDown[0]) Engine.SendTo(clicked, "OnMouseDown");
			clicked = null;
			if (hovered != null && !hovered.destroyed && hovered.activeInHierarchy) Engine.SendTo(hovered, "OnMouseOver");
		}
		internal static void Forget(GameObject g) { if (hovered == g) hovered = null; if (hoverNext == g) hoverNext = null; }

		internal static void EndFrame() {
			down.Clear();
			foreach (KeyCode k in releaseAfter) held.Remove(k);
			releaseAfter.Clear();
			typed = "";
			mouseDown = new bool[3];
		}

		public static bool anyKeyDown { get { return down.Count > 0 || Clicking; } }
		public static string inputString { get { return typed; } }
		public static Vector3 mousePosition { get { return mouse; } }
		public static bool GetKey(KeyCode k) { return held.Contains(k); }
		public static bool GetKeyDown(KeyCode k) { return down.Contains(k); }
		public static bool GetKeyDown(string name) { return down.Contains(KeyByName(name)); }
		public static bool GetMouseButtonDown(int button) { return mouseDown[button]; }

		public static bool GetButtonDown(string name) {
			foreach (KeyCode[] keys in Axis(name)) foreach (KeyCode k in keys) if (down.Contains(k)) return true;
			return false;
		}
		public static float GetAxis(string name) { return GetAxisRaw(name); }
		public static float GetAxisRaw(string name) {
			KeyCode[][] a = Axis(name);
			float v = 0;
			foreach (KeyCode k in a[0]) if (held.Contains(k)) { v -= 1; break; }
			foreach (KeyCode k in a[1]) if (held.Contains(k)) { v += 1; break; }
			return v;
		}

		/// <summary>Unity's key names: "a", "1", "return", "space", "escape", "left ctrl".</summary>
		internal static KeyCode KeyByName(string name) {
			if (name.Length == 1 && char.IsDigit(name[0])) return (KeyCode)Enum.Parse(typeof(KeyCode), "Alpha" + name);
			string n = name.Replace(" ", "");
			if (n.StartsWith("left") || n.StartsWith("right")) n = n.Replace("ctrl", "control");
			return (KeyCode)Enum.Parse(typeof(KeyCode), n, true);
		}

		/// <summary>ProjectSettings/InputManager.txt: "Name: negative keys | positive keys".</summary>
		static KeyCode[][] Axis(string name) {
			if (axes == null) {
				axes = new Dictionary<string, KeyCode[][]>();
				foreach (string line in File.ReadAllLines(Path.Combine(Engine.ProjectRoot, "ProjectSettings", "InputManager.txt"))) {
					int colon = line.IndexOf(':');
					if (line.StartsWith("#") || colon < 0) continue;
					string[] sides = line.Substring(colon + 1).Split('|');
					axes[line.Substring(0, colon).Trim()] = new[] { Keys(sides[0]), Keys(sides[1]) };
				}
			}
			KeyCode[][] a;
			if (!axes.TryGetValue(name, out a)) throw new ArgumentException("Input Axis " + name + " is not setup.");
			return a;
		}
		static KeyCode[] Keys(string s) {
			List<KeyCode> list = new List<KeyCode>();
			foreach (string k in s.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries)) list.Add((KeyCode)Enum.Parse(typeof(KeyCode), k));
			return list.ToArray();
		}
	}
}
