// Stand-in for the Unity engine: assets loaded from the blank placeholders in Assets/Resources, and PlayerPrefs kept in a file.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

namespace UnityEngine {

	public static class Resources {
		static Dictionary<string, Object> loaded = new Dictionary<string, Object>();

		/// <summary>The placeholder's extension tells its kind; null where none exists, as in Unity.</summary>
		public static Object Load(string path) {
			Object o;
			if (loaded.TryGetValue(path, out o)) return o;
			string dir = Path.Combine(Application.dataPath, "Resources", Path.GetDirectoryName(path) ?? "");
			string file = null;
			if (Directory.Exists(dir))
				foreach (string f in Directory.GetFiles(dir))
					if (Path.GetFileNameWithoutExtension(f) == Path.GetFileName(path)) file = f;
			if (file != null) {
				switch (Path.GetExtension(file)) {
					// Every .png placeholder loads as a 1 by 1 texture, whereas Unity loads the
					// image at its stored width and height.
					case ".png": o = new Texture2D(1, 1); break;
					case ".ttf": o = new Font(); break;
					case ".mat": o = new Material((Shader)null); break;
					case ".ogg": o = new AudioClip(); break;
					case ".prefab": o = Prefab(file); break;
				}
				if (o != null) o.name = Path.GetFileName(path);
			}
			loaded[path] = o;
			return o;
		}

		/// <summary>A prefab placeholder: lines "child/path: Component Component", "." for the root.</summary>
		static GameObject Prefab(string file) {
			GameObject root = new GameObject(Path.GetFileNameWithoutExtension(file));
			root.asset = true;
			Engine.objects.Remove(root);
			foreach (string line in File.ReadAllLines(file)) {
				int colon = line.IndexOf(':');
				if (line.StartsWith("#") || colon < 0) continue;
				Transform t = root.transform;
				string path = line.Substring(0, colon).Trim();
				if (path != ".") {
					foreach (string part in path.Split('/')) {
						Transform next = t.Find(part);
						if (next == null) {
							GameObject child = new GameObject(part);
							child.asset = true;
							Engine.objects.Remove(child);
							child.transform.parentT = t;
							t.children.Add(child.transform);
							next = child.transform;
						}
						t = next;
					}
				}
				foreach (string c in line.Substring(colon + 1).Split(new[] { ' ', ',' }, StringSplitOptions.RemoveEmptyEntries))
					t.gameObject.AddComponent(c);
			}
			return root;
		}
	}

	public class Texture : Object {
		public int width { get; set; }
		public int height { get; set; }
		public TextureWrapMode wrapMode { get; set; }
	}
	public class Texture2D : Texture {
		public Texture2D(int width, int height) { this.width = width; this.height = height; }
		/// <summary>
		/// The pixel is dropped and nothing is stored, whereas Unity sets it in the texture's pixel
		/// data.
		/// </summary>
		public void SetPixel(int x, int y, Color color) { }
	}
	public sealed class RenderTexture : Texture {
		public RenderTexture(int width, int height, int depth) { this.width = width; this.height = height; }
		/// <summary>
		/// Nothing is created and the result is always false, whereas Unity returns true once the
		/// render texture exists.
		/// </summary>
		public bool Create() { return false; }
	}
	public class Font : Object { }
	public class AudioClip : Object {
		public float length { get; set; }
	}
	public sealed class AnimationClip : Object {
		public float length { get { return 1; } }
	}
	public class Shader : Object {
		/// <summary>
		/// Any name gives a new shader here, while Unity returns null when no shader of that name
		/// is found.
		/// </summary>
		public static Shader Find(string name) { return new Shader { name = name }; }
	}
	public class Material : Object {
		public Material(Shader shader) { this.shader = shader; }
		public Color color { get; set; } = Color.white;
		public Shader shader { get; set; }
		public Texture mainTexture { get; set; }
		public Vector2 mainTextureOffset { get; set; }
		public Vector2 mainTextureScale { get; set; } = Vector2.one;
		public void SetColor(string property, Color c) { if (property == "_Color") color = c; }
		public void SetFloat(string property, float v) { }
		public void SetTextureOffset(string property, Vector2 offset) { if (property == "_MainTex") mainTextureOffset = offset; }
	}
	public sealed class Mesh : Object {
		public Vector3[] vertices { get; set; } = new Vector3[0];
		public void RecalculateBounds() { }
		public void RecalculateNormals() { }
	}

	public static class RenderSettings {
		public static Material skybox { get; set; }
	}

	public sealed class WWW : IDisposable {
		string path;
		public WWW(string url) { path = url.StartsWith("file://") ? url.Substring(7) : url; }
		public string error { get { return File.Exists(path) ? null : "Couldn't open file " + path; } }
		/// <summary>
		/// The clip is empty and its length stays 0, unlike Unity, which decodes the file and gives
		/// the clip its real length.
		/// </summary>
		public AudioClip GetAudioClip(bool threeD, bool stream, AudioType type) { return new AudioClip { name = Path.GetFileNameWithoutExtension(path) }; }
		public void Dispose() { }
	}

	public static class PlayerPrefs {
		static Dictionary<string, string> prefs;

		static string FilePath { get { return Path.Combine(Application.persistentDataPath, "PlayerPrefs.txt"); } }
		internal static void Reload() { prefs = null; }
		static Dictionary<string, string> Prefs {
			get {
				if (prefs == null) {
					prefs = new Dictionary<string, string>();
					if (File.Exists(FilePath))
						foreach (string line in File.ReadAllLines(FilePath)) {
							int tab = line.IndexOf('\t');
							if (tab > 0) prefs[line.Substring(0, tab)] = line.Substring(tab + 1);
						}
				}
				return prefs;
			}
		}
		/// <summary>
		/// Every change rewrites the whole file at once, whereas Unity keeps changes in memory
		/// until PlayerPrefs.Save is called or the application quits.
		/// </summary>
		static void Set(string key, string value) {
			if (value == null) Prefs.Remove(key); else Prefs[key] = value;
			List<string> lines = new List<string>();
			foreach (KeyValuePair<string, string> p in Prefs) lines.Add(p.Key + "\t" + p.Value);
			File.WriteAllLines(FilePath, lines);
		}
		static string Get(string key) { string v; return Prefs.TryGetValue(key, out v) ? v : null; }

		public static bool HasKey(string key) { return Prefs.ContainsKey(key); }
		public static void DeleteKey(string key) { Set(key, null); }
		public static float GetFloat(string key) { float f; return float.TryParse(Get(key), NumberStyles.Float, CultureInfo.InvariantCulture, out f) ? f : 0; }
		public static int GetInt(string key) { int i; return int.TryParse(Get(key), out i) ? i : 0; }
		public static string GetString(string key) { return Get(key) ?? ""; }
		public static void SetFloat(string key, float v) { Set(key, v.ToString("R", CultureInfo.InvariantCulture)); }
		public static void SetInt(string key, int v) { Set(key, v.ToString()); }
		public static void SetString(string key, string v) { Set(key, v); }
	}
}
