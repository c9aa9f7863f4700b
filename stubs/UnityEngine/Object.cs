// Stand-in for the Unity engine: objects, components, transforms and behaviours.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine {

	/// <summary>
	/// Imitates Unity's object model. Equality treats a destroyed object as null. A GameObject
	/// registers itself in Engine.objects and keeps a component list that starts with its
	/// Transform. A Transform keeps parent and child links and builds world values through its
	/// parents. Adding a behaviour to an active object, or activating an object, hands it to Engine
	/// for awakening.
	/// </summary>
	public class Object {
		static int nextId = 1;
		internal int id = nextId++;
		internal bool destroyed;
		public string name { get; set; }

		public static bool operator ==(Object a, Object b) {
			bool an = (object)a == null || a.destroyed, bn = (object)b == null || b.destroyed;
			if (an || bn) return an && bn;
			return ReferenceEquals(a, b);
		}
		public static bool operator !=(Object a, Object b) { return !(a == b); }
		public static implicit operator bool(Object o) { return o != null; }
		public override bool Equals(object o) { return o is Object ? this == (Object)o : o == null && this == null; }
		public override int GetHashCode() { return id; }
		public override string ToString() { return name + " (" + GetType().Name + ")"; }

		public static Object Instantiate(Object original) { return Engine.Clone(original, null, null); }
		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation) { return Engine.Clone(original, position, rotation); }
		public static void Destroy(Object obj) { Destroy(obj, 0); }
		public static void Destroy(Object obj, float t) { if (obj != null) Engine.destroyQueue.Add(new KeyValuePair<Object, double>(obj, Engine.time + t)); }
		public static void DontDestroyOnLoad(Object obj) {
			GameObject go = obj is Component ? ((Component)obj).gameObject : obj as GameObject;
			if (go != null) go.transform.root.gameObject.keep = true;
		}
		internal Object ShallowCopy() { Object o = (Object)MemberwiseClone(); o.id = nextId++; return o; }
	}

	public class Component : Object {
		internal GameObject go;
		public GameObject gameObject { get { return go; } }
		public Transform transform { get { return go.transform; } }
		public new string name { get { return go.name; } set { go.name = value; } }
		public T GetComponent<T>() where T : Component { return go.GetComponent<T>(); }
		public Animation animation { get { return GetComponent<Animation>(); } }
		public AudioSource audio { get { return GetComponent<AudioSource>(); } }
		public Camera camera { get { return GetComponent<Camera>(); } }
		public Light light { get { return GetComponent<Light>(); } }
		public NetworkView networkView { get { return GetComponent<NetworkView>(); } }
		public ParticleEmitter particleEmitter { get { return GetComponent<ParticleEmitter>(); } }
		public ParticleSystem particleSystem { get { return GetComponent<ParticleSystem>(); } }
		public Renderer renderer { get { return GetComponent<Renderer>(); } }
		public Collider collider { get { return GetComponent<Collider>(); } }
	}

	public class Behaviour : Component {
		public bool enabled { get; set; } = true;
	}

	public class YieldInstruction { }
	public sealed class WaitForSeconds : YieldInstruction {
		internal float seconds;
		public WaitForSeconds(float seconds) { this.seconds = seconds; }
	}
	public sealed class Coroutine : YieldInstruction {
		internal IEnumerator routine;
		internal MonoBehaviour owner;
		internal object waitingOn;
		internal double resumeAt;
		internal bool done;
		internal Coroutine parent;
	}

	public class MonoBehaviour : Behaviour {
		internal bool awoken, started;
		public Coroutine StartCoroutine(IEnumerator routine) { return Engine.StartCoroutine(this, routine); }
		public static void print(object message) { Debug.Log(message); }
	}

	public sealed class GameObject : Object {
		internal List<Component> components = new List<Component>();
		internal bool activeSelf = true, keep, asset;
		public int layer { get; set; }
		public Transform transform { get; private set; }

		public GameObject() : this("New Game Object") { }
		public GameObject(string name, params Type[] types) {
			this.name = name;
			transform = new Transform();
			transform.go = this;
			components.Add(transform);
			Engine.objects.Add(this);
			foreach (Type t in types) AddComponent(t);
		}

		public bool activeInHierarchy { get { return activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); } }
		public void SetActive(bool value) {
			activeSelf = value;
			if (activeInHierarchy) Engine.AwakeAll(this);
		}

		public Animation animation { get { return GetComponent<Animation>(); } }
		public AudioSource audio { get { return GetComponent<AudioSource>(); } }
		public Collider collider { get { return GetComponent<Collider>(); } }
		public Light light { get { return GetComponent<Light>(); } }
		public Renderer renderer { get { return GetComponent<Renderer>(); } }
		public Camera camera { get { return GetComponent<Camera>(); } }

		public T GetComponent<T>() where T : Component {
			foreach (Component c in components) if (c is T && !c.destroyed) return (T)c;
			return null;
		}
		public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }
		public Component AddComponent(string className) {
			return AddComponent(Engine.FindType(className));
		}
		internal Component AddComponent(Type t) {
			Component c = (Component)Activator.CreateInstance(t);
			c.go = this;
			components.Add(c);
			if (!asset && activeInHierarchy && c is MonoBehaviour) Engine.Awake((MonoBehaviour)c);
			return c;
		}

		public static GameObject Find(string name) {
			foreach (GameObject g in Engine.objects) {
				// Only whole names are compared in this stub, so a name with '/' finds nothing,
				// unlike Unity, which treats such a name as a hierarchy path.
				if (!g.destroyed && !g.asset && g.name == name && g.activeInHierarchy) return g;
			}
			return null;
		}
		public static GameObject CreatePrimitive(PrimitiveType type) {
			GameObject g = new GameObject(type.ToString());
			// Every primitive gets an empty Mesh and a MeshCollider here, unlike Unity, which
			// gives each type its own mesh and a cube, sphere or capsule its matching collider.
			g.AddComponent<MeshFilter>().mesh = new Mesh();
			g.AddComponent<MeshRenderer>();
			g.AddComponent<MeshCollider>();
			return g;
		}
	}

	public class Transform : Component, IEnumerable {
		internal Transform parentT;
		internal List<Transform> children = new List<Transform>();
		public Vector3 localPosition { get; set; }
		public Quaternion localRotation { get; set; } = Quaternion.identity;
		public Vector3 localScale { get; set; } = Vector3.one;

		public Transform parent {
			get { return parentT; }
			set {
				Vector3 p = position; Quaternion r = rotation;
				if (parentT != null) parentT.children.Remove(this);
				parentT = value;
				if (value != null) value.children.Add(this);
				// Only world position and rotation survive reparenting in this stub, whereas
				// Unity's parent setter also keeps the world scale.
				position = p; rotation = r;
				if (value != null && gameObject.activeInHierarchy) Engine.AwakeAll(gameObject);
			}
		}
		public Transform root { get { return parentT == null ? this : parentT.root; } }
		public int childCount { get { return children.Count; } }
		public Transform GetChild(int i) { return children[i]; }
		public IEnumerator GetEnumerator() { return new List<Transform>(children).GetEnumerator(); }

		public Vector3 position {
			get { return parentT == null ? localPosition : parentT.TransformPoint(localPosition); }
			set { localPosition = parentT == null ? value : parentT.InverseTransformPoint(value); }
		}
		public Quaternion rotation {
			get { return parentT == null ? localRotation : parentT.rotation * localRotation; }
			set { localRotation = parentT == null ? value : Quaternion.Inverse(parentT.rotation) * value; }
		}
		public Vector3 forward {
			get { return rotation * Vector3.forward; }
			set { rotation = Quaternion.LookRotation(value); }
		}
		public Vector3 TransformPoint(Vector3 p) {
			Vector3 s = localScale;
			Vector3 local = localRotation * new Vector3(p.x * s.x, p.y * s.y, p.z * s.z) + localPosition;
			return parentT == null ? local : parentT.TransformPoint(local);
		}
		public Vector3 InverseTransformPoint(Vector3 p) {
			if (parentT != null) p = parentT.InverseTransformPoint(p);
			Vector3 s = localScale, q = Quaternion.Inverse(localRotation) * (p - localPosition);
			return new Vector3(s.x == 0 ? 0 : q.x / s.x, s.y == 0 ? 0 : q.y / s.y, s.z == 0 ? 0 : q.z / s.z);
		}
		public void LookAt(Vector3 target) {
			if ((target - position).sqrMagnitude > 0) rotation = Quaternion.LookRotation(target - position);
		}
		public void Rotate(float x, float y, float z) { localRotation = localRotation * Quaternion.Euler(x, y, z); }

		public Transform FindChild(string name) { return Find(name); }
		public Transform Find(string path) {
			Transform t = this;
			foreach (string part in path.Split('/')) {
				Transform next = null;
				foreach (Transform c in t.children) if (c.gameObject.name == part && !c.destroyed) { next = c; break; }
				if (next == null) return null;
				t = next;
			}
			return t;
		}
	}
}
