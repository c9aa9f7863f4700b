// Stand-in for the Unity engine: cameras, renderers, lights, sound, animation, text and colliders. Rendering, sound output
// and animation playback are not simulated: these members keep their values and do nothing else.
using System.Collections.Generic;

namespace UnityEngine {

	public class Animation : Behaviour, IClonable {
		Dictionary<string, AnimationState> states = new Dictionary<string, AnimationState>();
		public AnimationClip clip { get; set; }
		/// <summary>A clip of any name exists and plays for 1 second.</summary>
		public AnimationState this[string name] {
			get {
				AnimationState s;
				// Unity's indexer gives null for a name with no clip, but here an unknown name
				// makes a new state and never gives null.
				if (!states.TryGetValue(name, out s)) states[name] = s = new AnimationState { clip = new AnimationClip { name = name } };
				return s;
			}
		}
		public bool Play(string name) { clip = this[name].clip; return true; }
		public void CrossFade(string name) { Play(name); }
		public void CrossFade(string name, float fadeLength) { Play(name); }
		public AnimationState CrossFadeQueued(string name) { return this[name]; }
		public AnimationState PlayQueued(string name) { return this[name]; }
		void IClonable.Cloned() { states = new Dictionary<string, AnimationState>(); }
	}
	public class AnimationState {
		public AnimationClip clip { get; internal set; }
		public float length { get { return clip.length; } }
		public float speed { get; set; } = 1;
		public WrapMode wrapMode { get; set; }
	}

	public class AudioSource : Behaviour {
		float endsAt = -1;
		public AudioClip clip { get; set; }
		public bool isPlaying { get { return clip != null && Time.time < endsAt; } }
		public bool loop { get; set; }
		public bool playOnAwake { get; set; } = true;
		public float maxDistance { get; set; } = 500;
		public float minDistance { get; set; } = 1;
		public float panLevel { get; set; } = 1;
		public float volume { get; set; } = 1;
		public void Play() { endsAt = clip == null ? -1 : Time.time + clip.length; }
		public void Pause() { endsAt = -1; }
		/// <summary>
		/// Nothing is played and isPlaying does not change, whereas Unity plays the clip once at
		/// the scaled volume.
		/// </summary>
		public void PlayOneShot(AudioClip clip, float volumeScale) { }
	}
	public sealed class AudioListener : Behaviour { }

	public class Camera : Behaviour {
		public CameraClearFlags clearFlags { get; set; }
		public Color backgroundColor { get; set; }
		public float depth { get; set; }
		public float nearClipPlane { get; set; } = 0.3f;
		public float fieldOfView { get; set; } = 60;
		public int cullingMask { get; set; } = -1;
		public Rect pixelRect { get; set; } = new Rect(0, 0, Screen.width, Screen.height);

		/// <summary>The enabled camera on the object named "Main Camera".</summary>
		public static Camera main {
			get {
				foreach (GameObject g in Engine.objects) {
					Camera c = g.name == "Main Camera" && g.activeInHierarchy ? g.GetComponent<Camera>() : null;
					if (c != null && c.enabled) return c;
				}
				return null;
			}
		}
		/// <summary>Perspective projection: pixels from the bottom left of the screen, z the distance in front.</summary>
		public Vector3 WorldToScreenPoint(Vector3 p) {
			Vector3 v = Quaternion.Inverse(transform.rotation) * (p - transform.position);
			float f = 1 / (float)System.Math.Tan(fieldOfView * Mathf.Deg2Rad / 2), aspect = pixelRect.width / pixelRect.height;
			float z = v.z == 0 ? 1e-6f : v.z;
			return new Vector3(pixelRect.x + (v.x / z * f / aspect + 1) / 2 * pixelRect.width, pixelRect.y + (v.y / z * f + 1) / 2 * pixelRect.height, v.z);
		}
	}

	public class Light : Behaviour {
		public Color color { get; set; } = Color.white;
		public float intensity { get; set; } = 1;
		public float shadowSoftness { get; set; }
		public float shadowSoftnessFade { get; set; }
		public int cullingMask { get; set; } = -1;
		public LightShadows shadows { get; set; }
		public LightType type { get; set; }
	}

	public class Renderer : Component, IClonable {
		public bool enabled { get; set; } = true;
		public bool castShadows { get; set; } = true;
		public bool receiveShadows { get; set; } = true;
		public Material material { get; set; } = new Material(Shader.Find("Diffuse"));
		void IClonable.Cloned() { material = (Material)Object.Instantiate(material); }
	}
	public class MeshRenderer : Renderer { }
	public sealed class ParticleRenderer : Renderer { }
	public class LineRenderer : Renderer {
		internal Vector3[] positions = new Vector3[0];
		public void SetVertexCount(int count) { System.Array.Resize(ref positions, count); }
		public void SetPosition(int index, Vector3 position) { positions[index] = position; }
		/// <summary>
		/// Both widths are ignored and not stored, whereas Unity draws the line with them.
		/// </summary>
		public void SetWidth(float start, float end) { }
	}
	public sealed class ParticleEmitter : Component {
		public bool emit { get; set; } = true;
	}
	public sealed class ParticleSystem : Component {
		public void Play() { }
		public void Stop() { }
	}

	public class MeshFilter : Component {
		public Mesh mesh { get; set; } = new Mesh();
	}
	public class Collider : Component {
		public bool enabled { get; set; } = true;
	}
	public class BoxCollider : Collider {
		public Vector3 center { get; set; }
		public Vector3 size { get; set; } = Vector3.one;
	}
	public class MeshCollider : Collider {
		public Mesh sharedMesh { get; set; }
	}
	public struct RaycastHit {
		public Vector3 point { get; set; }
	}
	public static class Physics {
		/// <summary>Hits the nearest enabled collider on the mask's layers whose object lies within a hex's radius of the ray.</summary>
		public static bool Raycast(Ray ray, out RaycastHit hit, float distance, int layerMask) {
			hit = new RaycastHit();
			float best = distance;
			bool found = false;
			foreach (GameObject g in Engine.objects) {
				Collider c = g.GetComponent<Collider>();
				if (c == null || !c.enabled || !g.activeInHierarchy || (layerMask & (1 << g.layer)) == 0) continue;
				Vector3 p = g.transform.position, d = ray.direction.normalized;
				float along = Vector3.Dot(p - ray.origin, d);
				if (along < 0 || along > best || (ray.origin + d * along - p).magnitude > 1.16f) continue;
				best = along;
				// The hit point is the point on the ray closest to the object's position, not a
				// point on the collider's surface as in Unity, and no other field of the hit is
				// filled.
				hit.point = ray.origin + d * along;
				found = true;
			}
			return found;
		}
	}

	public class TextMesh : Component {
		public Font font { get; set; }
		public int fontSize { get; set; }
		public string text { get; set; } = "";
		public TextAnchor anchor { get; set; }
	}
	public class GUIElement : Behaviour { }
	public class GUITexture : GUIElement {
		public Color color { get; set; } = new Color(0.5f, 0.5f, 0.5f, 0.5f);
	}
	public class GUILayer : Behaviour { }

	public sealed class Terrain : Behaviour {
		public TerrainData terrainData { get; set; } = new TerrainData();
	}
	public sealed class TerrainData : Object {
		public Vector3 size { get; set; }
	}
}
