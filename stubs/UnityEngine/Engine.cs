// Stand-in for the Unity engine: the frame loop, engine messages, coroutines, levels and time.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;

namespace UnityEngine {

	internal static class Engine {
		internal static List<GameObject> objects = new List<GameObject>();
		internal static List<KeyValuePair<Object, double>> destroyQueue = new List<KeyValuePair<Object, double>>();
		internal static List<Coroutine> coroutines = new List<Coroutine>();
		internal static Dictionary<string, Action> levels = new Dictionary<string, Action>();
		internal static string loadedLevel = "", pendingLevel;
		internal static bool pendingAdditive, quit;
		internal static long frame;
		internal static double time;
		internal const float delta = 1f / 30;
		static Dictionary<string, MethodInfo> methods = new Dictionary<string, MethodInfo>();

		internal static void Reset() {
			Network.Close();
			foreach (GameObject g in objects.ToArray()) DestroyObject(g); destroyQueue.Clear(); coroutines.Clear();
			loadedLevel = ""; pendingLevel = null; quit = false; frame = 0; time = 0;
			Input.Reset(); GUI.Reset(); PlayerPrefs.Reload();
		}

		internal static Type FindType(string name) {
			foreach (Assembly a in AppDomain.CurrentDomain.GetAssemblies()) {
				Type t = a.GetType(name) ?? a.GetType("UnityEngine." + name);
				if (t != null && typeof(Component).IsAssignableFrom(t)) return t;
			}
			throw new ArgumentException("No component class named " + name);
		}

		static MethodInfo Method(Type t, string name) {
			string key = t.FullName + "." + name;
			MethodInfo m;
			if (methods.TryGetValue(key, out m)) return m;
			for (Type b = t; b != null && m == null; b = b.BaseType) {
				m = b.GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
			}
			methods[key] = m;
			return m;
		}

		/// <summary>Calls an engine message on one behaviour; an exception is logged as Unity does.</summary>
		internal static void Send(MonoBehaviour b, string message, params object[] args) {
			MethodInfo m = args.Length == 0 ? Method(b.GetType(), message) : FindWithArgs(b.GetType(), message, args.Length);
			if (m == null) return;
			try {
				object r = m.Invoke(b, args);
				if (r is IEnumerator) StartCoroutine(b, (IEnumerator)r);
			} catch (TargetInvocationException e) {
				LogException(e.InnerException);
			}
		}
		static MethodInfo FindWithArgs(Type t, string name, int n) {
			for (Type b = t; b != null; b = b.BaseType)
				foreach (MethodInfo m in b.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					if (m.Name == name && m.GetParameters().Length == n) return m;
			return null;
		}
		internal static void LogException(Exception e) { Console.Error.WriteLine(e); }

		/// <summary>Sends a message to every behaviour of one object.</summary>
		internal static void SendTo(GameObject g, string message, params object[] args) {
			foreach (Component c in g.components.ToArray())
				if (c is MonoBehaviour && !c.destroyed && !g.destroyed) Send((MonoBehaviour)c, message, args);
		}
		/// <summary>Sends a message to every behaviour of every active object.</summary>
		internal static void Broadcast(string message, params object[] args) {
			foreach (MonoBehaviour b in Behaviours()) Send(b, message, args);
		}

		internal static void Awake(MonoBehaviour b) {
			if (b.awoken) return;
			b.awoken = true;
			Send(b, "Awake");
		}
		internal static void AwakeAll(GameObject g) {
			if (g.asset || !g.activeInHierarchy) return;
			foreach (Component c in g.components.ToArray()) if (c is MonoBehaviour) Awake((MonoBehaviour)c);
			foreach (Transform t in g.transform) AwakeAll(t.gameObject);
		}

		internal static List<MonoBehaviour> Behaviours() {
			List<MonoBehaviour> list = new List<MonoBehaviour>();
			foreach (GameObject g in objects.ToArray()) {
				if (g.destroyed || g.asset || !g.activeInHierarchy) continue;
				foreach (Component c in g.components) if (c is MonoBehaviour && ((MonoBehaviour)c).enabled && !c.destroyed) list.Add((MonoBehaviour)c);
			}
			return list;
		}

		/// <summary>One frame: Start, FixedUpdate, Update, coroutines, OnGUI, then destruction and level loads.</summary>
		internal static void Frame() {
			Network.Pump();
			List<MonoBehaviour> all = Behaviours();
			foreach (MonoBehaviour b in all) {
				if (!b.started && Live(b)) { b.started = true; Send(b, "Start"); }
			}
			foreach (MonoBehaviour b in all) if (Live(b)) Send(b, "FixedUpdate");
			foreach (MonoBehaviour b in all) if (Live(b)) Send(b, "Update");
			Input.MouseMessages();
			foreach (Coroutine c in coroutines.ToArray()) {
				if (!c.done && Ready(c)) Step(c);
			}
			coroutines.RemoveAll(c => c.done);
			GUI.BeginFrame();
			foreach (MonoBehaviour b in Behaviours()) if (Live(b)) Send(b, "OnGUI");
			GUI.EndFrame();
			DestroyDue();
			if (pendingLevel != null) LoadPending();
			Input.EndFrame();
			frame++;
			time = frame * (double)delta;
		}

		static bool Live(MonoBehaviour b) { return !b.destroyed && b.enabled && b.gameObject.activeInHierarchy; }

		internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine) {
			Coroutine c = new Coroutine { routine = routine, owner = owner };
			coroutines.Add(c);
			Step(c);
			return c;
		}
		static bool Ready(Coroutine c) {
			if (c.owner.destroyed || !c.owner.gameObject.activeInHierarchy) { c.done = true; return false; }
			if (c.waitingOn is Coroutine) return ((Coroutine)c.waitingOn).done;
			return time >= c.resumeAt;
		}
		static void Step(Coroutine c) {
			bool more;
			try {
				more = c.routine.MoveNext();
			} catch (Exception e) {
				LogException(e);
				more = false;
			}
			if (!more) {
				c.done = true;
				if (c.parent != null && !c.parent.done) { Coroutine p = c.parent; c.parent = null; Step(p); }
				return;
			}
			object y = c.routine.Current;
			c.waitingOn = y;
			c.resumeAt = y is WaitForSeconds ? time + ((WaitForSeconds)y).seconds : time + delta / 2;
			if (y is Coroutine) {
				Coroutine child = (Coroutine)y;
				if (child.done) c.resumeAt = time + delta / 2; else child.parent = c;
			}
		}

		static void DestroyDue() {
			foreach (KeyValuePair<Object, double> d in destroyQueue.ToArray()) {
				if (d.Value > time + delta / 2) continue;
				destroyQueue.Remove(d);
				if (d.Key is GameObject) DestroyObject((GameObject)d.Key);
				else if (d.Key is Component) {
					Component c = (Component)d.Key;
					c.destroyed = true;
					if (c.go != null) c.go.components.Remove(c);
				} else d.Key.destroyed = true;
			}
		}
		internal static void DestroyObject(GameObject g) {
			foreach (Transform t in g.transform) DestroyObject(t.gameObject);
			g.destroyed = true;
			foreach (Component c in g.components) c.destroyed = true;
			if (g.transform.parentT != null) g.transform.parentT.children.Remove(g.transform);
			objects.Remove(g);
			Input.Forget(g);
		}

		static void LoadPending() {
			string name = pendingLevel;
			pendingLevel = null;
			if (!pendingAdditive) {
				foreach (GameObject g in objects.ToArray())
					if (!g.destroyed && !g.asset && g.transform.parent == null && !g.keep) DestroyObject(g);
			}
			loadedLevel = name;
			levels[name]();
		}

		/// <summary>Instantiate: copies an object, or a GameObject with its children and components.</summary>
		internal static Object Clone(Object original, Vector3? position, Quaternion? rotation) {
			GameObject src = original is Component ? ((Component)original).gameObject : original as GameObject;
			if (src == null) return original.ShallowCopy();
			Dictionary<Object, Object> map = new Dictionary<Object, Object>(new RefEq());
			GameObject copy = CopyTree(src, map);
			copy.name = src.name + "(Clone)";
			copy.transform.parent = null;
			copy.transform.localPosition = position ?? src.transform.localPosition;
			copy.transform.localRotation = rotation ?? src.transform.localRotation;
			foreach (Object o in map.Values) {
				if (!(o is Component)) continue;
				for (Type t = o.GetType(); t != typeof(Component) && t != null; t = t.BaseType)
					foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)) {
						object v = f.GetValue(o);
						Object mapped;
						if (v is Object && map.TryGetValue((Object)v, out mapped)) f.SetValue(o, mapped);
					}
			}
			AwakeAll(copy);
			return original is Component ? (Object)copy.components[src.components.IndexOf((Component)original)] : copy;
		}
		static GameObject CopyTree(GameObject src, Dictionary<Object, Object> map) {
			GameObject g = new GameObject(src.name);
			map[src] = g;
			g.layer = src.layer;
			g.activeSelf = src.activeSelf;
			map[src.transform] = g.transform;
			g.transform.localPosition = src.transform.localPosition;
			g.transform.localRotation = src.transform.localRotation;
			g.transform.localScale = src.transform.localScale;
			foreach (Component c in src.components) {
				if (c is Transform) continue;
				Component n = (Component)c.ShallowCopy();
				n.go = g;
				if (n is MonoBehaviour) { ((MonoBehaviour)n).awoken = false; ((MonoBehaviour)n).started = false; }
				if (n is IClonable) ((IClonable)n).Cloned();
				g.components.Add(n);
				map[c] = n;
			}
			foreach (Transform t in src.transform) {
				GameObject child = CopyTree(t.gameObject, map);
				child.transform.parentT = g.transform;
				g.transform.children.Add(child.transform);
			}
			return g;
		}
		class RefEq : IEqualityComparer<Object> {
			public bool Equals(Object a, Object b) { return ReferenceEquals(a, b); }
			public int GetHashCode(Object o) { return o.id; }
		}

		/// <summary>The folder that holds Assets/ and ProjectSettings/, found upward from the program.</summary>
		internal static string ProjectRoot {
			get {
				if (root == null) {
					foreach (string start in new[] { AppContext.BaseDirectory, Directory.GetCurrentDirectory() }) {
						for (DirectoryInfo d = new DirectoryInfo(start); d != null; d = d.Parent)
							if (Directory.Exists(Path.Combine(d.FullName, "Assets")) && Directory.Exists(Path.Combine(d.FullName, "ProjectSettings"))) { root = d.FullName; break; }
						if (root != null) break;
					}
					if (root == null) root = Directory.GetCurrentDirectory();
				}
				return root;
			}
		}
		static string root;
	}

	/// <summary>Components whose copy needs its own state after Instantiate.</summary>
	internal interface IClonable { void Cloned(); }

	public static class Time {
		public static float time { get { return (float)Engine.time; } }
		public static float deltaTime { get { return Engine.delta; } }
	}

	public static class Application {
		public static bool isLoadingLevel { get { return Engine.pendingLevel != null; } }
		public static RuntimePlatform platform { get { return RuntimePlatform.LinuxPlayer; } }
		public static string dataPath { get { return Path.Combine(Engine.ProjectRoot, "Assets"); } }
		public static string persistentDataPath {
			get {
				string p = Environment.GetEnvironmentVariable("GAME_DATA_PATH");
				if (string.IsNullOrEmpty(p)) p = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create), "hexgame");
				Directory.CreateDirectory(p);
				return p;
			}
		}
		public static string loadedLevelName { get { return Engine.loadedLevel; } }
		public static void LoadLevel(string name) { Engine.pendingLevel = name; Engine.pendingAdditive = false; }
		public static void LoadLevelAdditive(string name) { Engine.pendingLevel = name; Engine.pendingAdditive = true; }
		public static void Quit() { Engine.quit = true; }
	}

	public static class Debug {
		public static void Log(object message) { Player.output.WriteLine(message); }
		public static void LogError(object message) { Player.output.WriteLine(message); }
	}
}
