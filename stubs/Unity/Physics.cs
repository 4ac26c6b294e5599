// UnityEngine stand-in: rigid bodies, box colliders with triggers, raycasts, and plain stand-ins for the
// renderer (cameras, meshes, materials, texts), the speaker (clips and sources that print what they play)
// and the legacy particle and animation components. Written for this project; nothing is drawn or heard.
using System;
using System.Collections.Generic;

namespace UnityEngine {

	/// <summary>
	/// Moves rigid bodies by simple Euler steps, raises OnTriggerEnter when a trigger box starts to
	/// overlap a box with a body, and casts rays against collider boxes. The camera, mesh,
	/// material, animation and audio classes only keep values or print. Unlike Unity, colliders
	/// never block one another.
	/// </summary>
	public enum ForceMode { Force = 0, Impulse = 1, VelocityChange = 2, Acceleration = 5 }

	[Flags]
	public enum RigidbodyConstraints {
		None = 0, FreezePositionX = 2, FreezePositionY = 4, FreezePositionZ = 8,
		FreezeRotationX = 16, FreezeRotationY = 32, FreezeRotationZ = 64,
		FreezePosition = 14, FreezeRotation = 112, FreezeAll = 126
	}

	public enum RigidbodyInterpolation { None, Interpolate, Extrapolate }

	public class Rigidbody : Component {
		public float mass = 1, drag;
		public Vector3 velocity;
		public bool useGravity = true;
		public RigidbodyConstraints constraints;
		public RigidbodyInterpolation interpolation;
		[NonSerialized] internal Vector3 acceleration;
		[NonSerialized] internal bool sleeping;

		public void AddForce(Vector3 force) { AddForce(force, ForceMode.Force); }
		public void AddForce(Vector3 force, ForceMode mode) {
			sleeping = false;
			switch (mode) {
				case ForceMode.Force: acceleration += force / mass; break;
				case ForceMode.Acceleration: acceleration += force; break;
				case ForceMode.Impulse: velocity += force / mass; break;
				case ForceMode.VelocityChange: velocity += force; break;
			}
		}
		public void Sleep() { sleeping = true; }
		public void WakeUp() { sleeping = false; }

		internal void Step(float dt) {
			Vector3 v = velocity + (acceleration + (useGravity ? Physics.gravity : Vector3.zero)) * dt;
			acceleration = Vector3.zero;
			v *= Math.Max(0, 1 - drag * dt);
			if ((constraints & RigidbodyConstraints.FreezePositionX) != 0) v.x = 0;
			if ((constraints & RigidbodyConstraints.FreezePositionY) != 0) v.y = 0;
			if ((constraints & RigidbodyConstraints.FreezePositionZ) != 0) v.z = 0;
			velocity = v;
			transform.position += v * dt;
		}
	}

	// a box: centre and size in the object's space
	public class Collider : Component {
		public bool enabled = true, isTrigger;
		public Vector3 center;
		public Vector3 size = Vector3.one;

		public Rigidbody attachedRigidbody {
			get {
				for (Transform t = transform; t != null; t = t.parent) if (t.gameObject.rigidbody) return t.gameObject.rigidbody;
				return null;
			}
		}
		/// <summary>
		/// The box is scaled but not rotated, so a turned object keeps an axis-aligned box of its
		/// unturned size. Unity's bounds enclose the rotated collider.
		/// </summary>
		internal Bounds bounds {
			get {
				Vector3 s = Vector3.Scale(transform.lossyScale, size);
				return new Bounds(transform.TransformPoint(center), new Vector3(Math.Abs(s.x), Math.Abs(s.y), Math.Abs(s.z)));
			}
		}
	}

	public struct RaycastHit {
		public float distance;
	}

	public static class Physics {
		public static Vector3 gravity = new Vector3(0, -9.81f, 0);
		static HashSet<KeyValuePair<Collider, Collider>> touching = new HashSet<KeyValuePair<Collider, Collider>>();

		static List<Collider> Colliders() {
			List<Collider> list = new List<Collider>();
			foreach (Component c in Engine.LiveComponents(typeof(Collider))) if (((Collider)c).enabled) list.Add((Collider)c);
			return list;
		}

		/// <summary>
		/// Only OnTriggerEnter is sent, once when a pair starts to overlap. Unlike Unity, there is
		/// no OnTriggerStay, no OnTriggerExit and no collision message.
		/// </summary>
		internal static void Step(float dt) {
			foreach (Component c in Engine.LiveComponents(typeof(Rigidbody))) {
				if (!((Rigidbody)c).sleeping) ((Rigidbody)c).Step(dt);
			}
			List<Collider> cols = Colliders();
			List<KeyValuePair<Collider, Collider>> now = new List<KeyValuePair<Collider, Collider>>();
			for (int i = 0; i < cols.Count; i++) {
				for (int j = i + 1; j < cols.Count; j++) {
					Collider a = cols[i], b = cols[j];
					Rigidbody ra = a.attachedRigidbody, rb = b.attachedRigidbody;
					if (!(a.isTrigger || b.isTrigger) || (ra == null && rb == null) || ReferenceEquals(ra, rb)) continue;
					if (Overlap(a.bounds, b.bounds)) now.Add(new KeyValuePair<Collider, Collider>(a, b));
				}
			}
			foreach (KeyValuePair<Collider, Collider> p in now) {
				if (touching.Contains(p)) continue;
				p.Key.gameObject.SendMessage("OnTriggerEnter", p.Value);
				p.Value.gameObject.SendMessage("OnTriggerEnter", p.Key);
			}
			touching = new HashSet<KeyValuePair<Collider, Collider>>(now);
		}

		static bool Overlap(Bounds a, Bounds b) {
			Vector3 amin = a.min, amax = a.max, bmin = b.min, bmax = b.max;
			return amin.x < bmax.x && bmin.x < amax.x && amin.y < bmax.y && bmin.y < amax.y && amin.z < bmax.z && bmin.z < amax.z;
		}

		/// <summary>
		/// Only distance is filled in. A ray that starts inside a box hits it at distance 0,
		/// whereas Unity ignores colliders that contain the origin.
		/// </summary>
		public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float distance, int layerMask) {
			hitInfo = new RaycastHit();
			direction = direction.normalized;
			bool hit = false;
			foreach (Collider c in Colliders()) {
				if ((layerMask & (1 << c.gameObject.layer)) == 0) continue;
				Bounds b = c.bounds;
				float near = 0, far = distance;
				if (Slab(origin.x, direction.x, b.min.x, b.max.x, ref near, ref far)
					&& Slab(origin.y, direction.y, b.min.y, b.max.y, ref near, ref far)
					&& Slab(origin.z, direction.z, b.min.z, b.max.z, ref near, ref far)
					&& (!hit || near < hitInfo.distance)) {
					hit = true;
					hitInfo.distance = near;
				}
			}
			return hit;
		}

		static bool Slab(float o, float d, float min, float max, ref float near, ref float far) {
			if (Math.Abs(d) < 1e-7f) return o >= min && o <= max;
			float t1 = (min - o) / d, t2 = (max - o) / d;
			near = Math.Max(near, Math.Min(t1, t2));
			far = Math.Min(far, Math.Max(t1, t2));
			return near <= far;
		}
	}

	public struct LayerMask {
		public static int NameToLayer(string layerName) { return Array.IndexOf(Engine.layers, layerName); }
	}

	// renderer stand-ins: cameras project, nothing is drawn
	public class Camera : Behaviour {
		public float fieldOfView = 60;
		public bool orthographic;
		public float orthographicSize = 5;

		public float aspect { get { return (float)Screen.width / Screen.height; } }

		public static Camera main {
			get {
				foreach (Camera c in allCameras) if (c.tag == "MainCamera") return c;
				return null;
			}
		}
		public static Camera[] allCameras {
			get {
				List<Camera> list = new List<Camera>();
				foreach (Component c in Engine.LiveComponents(typeof(Camera))) if (((Camera)c).enabled) list.Add((Camera)c);
				return list.ToArray();
			}
		}

		float HalfHeight(float depth) {
			return orthographic ? orthographicSize : depth * (float)Math.Tan(fieldOfView * Math.PI / 360.0);
		}
		public Vector3 ScreenToWorldPoint(Vector3 p) {
			float hh = HalfHeight(p.z), hw = hh * aspect;
			Vector3 local = new Vector3((p.x / Screen.width * 2 - 1) * hw, (p.y / Screen.height * 2 - 1) * hh, p.z);
			return transform.position + transform.rotation * local;
		}
		public Vector3 WorldToScreenPoint(Vector3 p) {
			Vector3 l = Quaternion.Inverse(transform.rotation) * (p - transform.position);
			float hh = HalfHeight(l.z), hw = hh * aspect;
			return new Vector3((l.x / hw + 1) / 2 * Screen.width, (l.y / hh + 1) / 2 * Screen.height, l.z);
		}
	}

	public class Mesh : Object {
		Vector3[] _vertices = new Vector3[0];
		public Vector2[] uv = new Vector2[0];
		public int[] triangles = new int[0];
		public Bounds bounds { get; private set; }

		public Vector3[] vertices {
			get { return _vertices; }
			set {
				_vertices = value;
				if (value.Length == 0) { bounds = new Bounds(); return; }
				Vector3 min = value[0], max = value[0];
				foreach (Vector3 v in value) {
					min = new Vector3(Math.Min(min.x, v.x), Math.Min(min.y, v.y), Math.Min(min.z, v.z));
					max = new Vector3(Math.Max(max.x, v.x), Math.Max(max.y, v.y), Math.Max(max.z, v.z));
				}
				bounds = new Bounds((min + max) / 2, max - min);
			}
		}
		public void Clear() {
			vertices = new Vector3[0];
			uv = new Vector2[0];
			triangles = new int[0];
		}
	}

	public class MeshFilter : Component {
		public Mesh mesh;
	}

	public class Material : Object {
		Dictionary<string, float> floats = new Dictionary<string, float>();
		public Material(string name) { this.name = name; }
		/// <summary>
		/// This is true only for names set through SetFloat, and GetFloat gives 0 for any other
		/// name. Unity answers from the shader's properties.
		/// </summary>
		public bool HasProperty(string propertyName) { return floats.ContainsKey(propertyName); }
		public void SetFloat(string propertyName, float value) { floats[propertyName] = value; }
		public float GetFloat(string propertyName) { float v; return floats.TryGetValue(propertyName, out v) ? v : 0; }
	}

	public class Renderer : Component {
		public bool enabled = true, castShadows = true, receiveShadows = true;
		public Material material;

		public Bounds bounds {
			get {
				MeshFilter f = GetComponent<MeshFilter>();
				if (f == null || f.mesh == null) return new Bounds(transform.position, Vector3.zero);
				Bounds m = f.mesh.bounds;
				Vector3 s = Vector3.Scale(transform.lossyScale, m.size);
				return new Bounds(transform.TransformPoint(m.center), new Vector3(Math.Abs(s.x), Math.Abs(s.y), Math.Abs(s.z)));
			}
		}
	}

	public class MeshRenderer : Renderer {}

	public class GUIText : Behaviour {
		public string text = "";
	}

	public class ParticleEmitter : Component {
		public bool emit;
	}

	public class AnimationClip : Object {
		public float length;
		public AnimationClip(string name, float length) { this.name = name; this.length = length; }
	}

	public class Animation : Behaviour {
		public AnimationClip clip;
		/// <summary>
		/// Nothing is animated; the result only says whether a clip is set.
		/// </summary>
		public bool Play() { return clip != null; }
	}

	// speaker stand-ins: every sound played prints "sound: <clip>"
	public class AudioClip : Object {
		public float length;
		public AudioClip(string name, float length) { this.name = name; this.length = length; }
	}

	public class AudioSource : Behaviour {
		AudioClip _clip;
		public bool loop, playOnAwake = true;
		[NonSerialized] float started = -1;

		// a new clip stops the one playing
		public AudioClip clip {
			get { return _clip; }
			set { if (value != _clip) started = -1; _clip = value; }
		}

		public bool isPlaying {
			get { return clip != null && started >= 0 && (loop || Time.time - started < clip.length); }
		}
		public void Play() {
			started = Time.time;
			if (clip != null) Console.WriteLine("sound: " + clip.name);
		}
		public void PlayOneShot(AudioClip oneShot) { PlayOneShot(oneShot, 1); }
		/// <summary>
		/// volumeScale is ignored; only the clip's name is printed.
		/// </summary>
		public void PlayOneShot(AudioClip oneShot, float volumeScale) {
			if (oneShot != null) Console.WriteLine("sound: " + oneShot.name);
		}
		public void Pause() { started = -1; }
		public void Stop() { started = -1; }
	}

	public class TextAsset : Object {
		public string text { get; private set; }
		public TextAsset(string text) { this.text = text; }
	}
}
