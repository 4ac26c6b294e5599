// UnityEngine stand-in: objects, game objects, components, the transform hierarchy, MonoBehaviour with its
// coroutines, and Engine, the host's side (scene registry, loading, waking, the frame). A plain replacement of
// the Unity 4 engine, written for this project from what the game's scripts call; nothing is drawn.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine {

	public enum Space { World, Self }

	public class Object {
		[NonSerialized] internal bool destroyed;
		[NonSerialized] string _name;

		public virtual string name { get { return _name; } set { _name = value; } }

		static bool IsNull(Object o) { return ReferenceEquals(o, null) || o.destroyed; }
		public static implicit operator bool(Object o) { return !IsNull(o); }
		public static bool operator ==(Object a, Object b) {
			bool an = IsNull(a), bn = IsNull(b);
			return (an || bn) ? an && bn : ReferenceEquals(a, b);
		}
		public static bool operator !=(Object a, Object b) { return !(a == b); }

		public static void Destroy(Object obj) { Destroy(obj, 0); }
		public static void Destroy(Object obj, float t) { if (obj) Engine.destroys.Add(new KeyValuePair<Object, float>(obj, Time.time + t)); }
		public static void DestroyImmediate(Object obj) { if (obj) Engine.DestroyNow(obj); }
		public static Object Instantiate(Object original) { return Engine.Instantiate(original); }
		public static void DontDestroyOnLoad(Object target) {
			GameObject go = target is Component ? ((Component)target).gameObject : target as GameObject;
			if (go) go.keep = true;
		}

		public static Object FindObjectOfType(Type type) {
			foreach (Component c in Engine.LiveComponents(type)) return c;
			return null;
		}
		public static Object[] FindObjectsOfType(Type type) {
			List<Component> found = new List<Component>(Engine.LiveComponents(type));
			Array a = Array.CreateInstance(type, found.Count);
			for (int i = 0; i < found.Count; i++) a.SetValue(found[i], i);
			return (Object[])a;
		}
	}

	public class GameObject : Object {
		[NonSerialized] internal List<Component> components = new List<Component>();
		[NonSerialized] internal bool activeSelf = true, prefab, keep;
		public int layer;
		public string tag = "Untagged";
		public Transform transform { get; private set; }

		public GameObject(string name) {
			this.name = name;
			transform = new Transform();
			transform.gameObject = this;
			components.Add(transform);
			Engine.objects.Add(this);
		}
		public GameObject() : this("New Game Object") {}

		public bool activeInHierarchy {
			get { return activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); }
		}
		// Unity 3's flag, kept by Unity 4 as obsolete: the object's own state
		public bool active {
			get { return activeSelf; }
			set { SetActive(value); }
		}
		/// <summary>
		/// Only the flag changes here, and Awake follows on activation. No OnEnable or OnDisable is
		/// ever sent in this stub, unlike Unity, which sends them when an object's active state
		/// changes.
		/// </summary>
		public void SetActive(bool value) {
			activeSelf = value;
			if (value) Engine.Wake(this);
		}
		public void SetActiveRecursively(bool value) {
			activeSelf = value;
			foreach (Transform child in transform) child.gameObject.SetActiveRecursively(value);
			if (value) Engine.Wake(this);
		}

		public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }
		internal Component AddComponent(Type type) {
			foreach (RequireComponent r in type.GetCustomAttributes(typeof(RequireComponent), true)) {
				if (GetComponent(r.type) == null) AddComponent(r.type);
			}
			Component c = (Component)Activator.CreateInstance(type, true);
			c.gameObject = this;
			components.Add(c);
			Engine.Wake(this);
			return c;
		}

		internal Component GetComponent(Type type) {
			foreach (Component c in components) if (!c.destroyed && type.IsInstanceOfType(c)) return c;
			return null;
		}
		public T GetComponent<T>() where T : class { return GetComponent(typeof(T)) as T; }
		public T GetComponentInChildren<T>() where T : class {
			T[] all = GetComponentsInChildren<T>();
			return all.Length > 0 ? all[0] : null;
		}
		public T[] GetComponentsInChildren<T>() where T : class {
			List<T> found = new List<T>();
			Collect(this, found);
			return found.ToArray();
		}
		static void Collect<T>(GameObject go, List<T> found) where T : class {
			if (!go.activeInHierarchy) return;
			foreach (Component c in go.components) if (!c.destroyed && c is T) found.Add(c as T);
			foreach (Transform child in go.transform) Collect(child.gameObject, found);
		}

		/// <summary>
		/// A method name that no behaviour has is silently ignored here, unlike Unity, whose
		/// default SendMessage logs an error when there is no receiver.
		/// </summary>
		public void SendMessage(string methodName) { Send(methodName, null, false); }
		public void SendMessage(string methodName, object value) { Send(methodName, value, true); }
		void Send(string methodName, object value, bool hasValue) {
			foreach (Component c in components.ToArray()) {
				if (c is MonoBehaviour && !c.destroyed) Engine.Call(c, methodName, value, hasValue);
			}
		}

		public Rigidbody rigidbody { get { return GetComponent<Rigidbody>(); } }
		public AudioSource audio { get { return GetComponent<AudioSource>(); } }
		public Renderer renderer { get { return GetComponent<Renderer>(); } }
		public Collider collider { get { return GetComponent<Collider>(); } }
		public Camera camera { get { return GetComponent<Camera>(); } }
		public GUIText guiText { get { return GetComponent<GUIText>(); } }
	}

	public class Component : Object {
		[field: NonSerialized] public GameObject gameObject { get; internal set; }
		public Transform transform { get { return gameObject.transform; } }
		public override string name { get { return gameObject.name; } set { gameObject.name = value; } }
		public string tag { get { return gameObject.tag; } set { gameObject.tag = value; } }

		public T GetComponent<T>() where T : class { return gameObject.GetComponent<T>(); }
		public T GetComponentInChildren<T>() where T : class { return gameObject.GetComponentInChildren<T>(); }
		public T[] GetComponentsInChildren<T>() where T : class { return gameObject.GetComponentsInChildren<T>(); }
		public void SendMessage(string methodName) { gameObject.SendMessage(methodName); }
		public void SendMessage(string methodName, object value) { gameObject.SendMessage(methodName, value); }

		public Rigidbody rigidbody { get { return gameObject.rigidbody; } }
		public AudioSource audio { get { return gameObject.audio; } }
		public Renderer renderer { get { return gameObject.renderer; } }
		public Collider collider { get { return gameObject.collider; } }
		public Camera camera { get { return gameObject.camera; } }
		public GUIText guiText { get { return gameObject.guiText; } }
	}

	public class Behaviour : Component {
		/// <summary>
		/// This is a plain field in this stub, so setting it sends nothing, unlike Unity's enabled
		/// property, which sends OnEnable or OnDisable.
		/// </summary>
		public bool enabled = true;
	}

	public class MonoBehaviour : Behaviour {
		[NonSerialized] internal bool awoken, started;

		public Coroutine StartCoroutine(IEnumerator routine) { return Engine.StartCoroutine(this, routine, null); }
		public Coroutine StartCoroutine(string methodName) { return StartCoroutine(methodName, null); }
		public Coroutine StartCoroutine(string methodName, object value) {
			IEnumerator routine = Engine.Call(this, methodName, value, value != null) as IEnumerator;
			return routine == null ? null : Engine.StartCoroutine(this, routine, methodName);
		}
		public void StopCoroutine(string methodName) {
			foreach (Coroutine c in Engine.coroutines) if (c.owner == this && c.name == methodName) c.done = true;
		}
	}

	public class YieldInstruction {}

	public sealed class Coroutine : YieldInstruction {
		internal MonoBehaviour owner;
		internal string name;
		internal IEnumerator routine;
		internal object wait;
		internal int waitFrame;
		internal float waitUntil;
		internal bool done;
	}

	public sealed class WaitForSeconds : YieldInstruction {
		internal float seconds;
		public WaitForSeconds(float seconds) { this.seconds = seconds; }
	}

	public class Transform : Component, IEnumerable {
		public Vector3 localPosition;
		public Quaternion localRotation = Quaternion.identity;
		public Vector3 localScale = Vector3.one;
		[NonSerialized] Transform _parent;
		[NonSerialized] internal List<Transform> children = new List<Transform>();

		public Transform parent {
			get { return _parent; }
			set { SetParent(value, true); }
		}
		internal void SetParent(Transform p, bool keepWorld) {
			Vector3 wp = position, ws = lossyScale;
			Quaternion wr = rotation;
			if (_parent != null) _parent.children.Remove(this);
			_parent = p;
			if (p != null) p.children.Add(this);
			if (!keepWorld) return;
			position = wp;
			rotation = wr;
			localScale = p == null ? ws : Divide(ws, p.lossyScale);
		}

		public Vector3 position {
			get { return _parent == null ? localPosition : _parent.TransformPoint(localPosition); }
			set { localPosition = _parent == null ? value : _parent.InverseTransformPoint(value); }
		}
		public Quaternion rotation {
			get { return _parent == null ? localRotation : _parent.rotation * localRotation; }
			set { localRotation = _parent == null ? value : Quaternion.Inverse(_parent.rotation) * value; }
		}
		public Vector3 lossyScale {
			get { return _parent == null ? localScale : Vector3.Scale(_parent.lossyScale, localScale); }
		}
		public Vector3 right {
			get { return rotation * Vector3.right; }
			set { rotation = Quaternion.FromToRotation(Vector3.right, value); }
		}

		public Vector3 TransformPoint(Vector3 p) { return position + rotation * Vector3.Scale(lossyScale, p); }
		public Vector3 InverseTransformPoint(Vector3 p) { return Divide(Quaternion.Inverse(rotation) * (p - position), lossyScale); }
		static Vector3 Divide(Vector3 a, Vector3 b) {
			return new Vector3(b.x == 0 ? 0 : a.x / b.x, b.y == 0 ? 0 : a.y / b.y, b.z == 0 ? 0 : a.z / b.z);
		}

		public void Translate(Vector3 translation) { Translate(translation, Space.Self); }
		public void Translate(Vector3 translation, Space relativeTo) {
			position += relativeTo == Space.Self ? rotation * translation : translation;
		}
		public void Translate(float x, float y, float z) { Translate(new Vector3(x, y, z), Space.Self); }
		public void Translate(float x, float y, float z, Space relativeTo) { Translate(new Vector3(x, y, z), relativeTo); }

		public void Rotate(Vector3 eulerAngles) { Rotate(eulerAngles, Space.Self); }
		public void Rotate(Vector3 eulerAngles, Space relativeTo) { Turn(Quaternion.Euler(eulerAngles), relativeTo); }
		public void Rotate(Vector3 axis, float angle) { Rotate(axis, angle, Space.Self); }
		public void Rotate(Vector3 axis, float angle, Space relativeTo) { Turn(Quaternion.AngleAxis(angle, axis), relativeTo); }
		void Turn(Quaternion q, Space relativeTo) {
			if (relativeTo == Space.Self) localRotation = localRotation * q;
			else rotation = q * rotation;
		}

		public IEnumerator GetEnumerator() { return children.ToArray().GetEnumerator(); }
	}

	// The host's side of the engine: what Unity's player does around the game's scripts.
	public static class Engine {
		internal static List<GameObject> objects = new List<GameObject>();
		internal static List<Coroutine> coroutines = new List<Coroutine>();
		internal static List<KeyValuePair<Object, float>> destroys = new List<KeyValuePair<Object, float>>();
		static Dictionary<string, Action> scenes = new Dictionary<string, Action>();
		static Dictionary<string, MethodInfo[]> methods = new Dictionary<string, MethodInfo[]>();
		static bool building;
		static float fixedTime;
		internal static string pendingScene;

		public static string[] layers = new string[32];
		public static string loadedScene { get; private set; }
		public static string loadingScene { get { return pendingScene; } }
		public static bool quitRequested { get; internal set; }
		public static List<Exception> errors = new List<Exception>();

		public static void Register(string sceneName, Action build) { scenes[sceneName] = build; }

		// starts afresh: no objects, game time 0, preferences read again, then the scene
		public static void Start(string sceneName) {
			foreach (GameObject go in objects.ToArray()) go.keep = false;
			coroutines.Clear();
			destroys.Clear();
			Time.time = fixedTime = 0;
			Time.frameCount = 0;
			Time.timeScale = 1;
			Time.fixedDeltaTime = 0.02f;
			quitRequested = false;
			errors.Clear();
			PlayerPrefs.Reload();
			Load(sceneName);
		}

		static void Load(string sceneName) {
			pendingScene = null;
			foreach (GameObject go in objects.ToArray()) {
				if (!go.destroyed && go.transform.parent == null && !go.keep) DestroyNow(go);
			}
			building = true;
			try { scenes[sceneName](); } finally { building = false; }
			loadedScene = sceneName;
			foreach (GameObject go in objects.ToArray()) Wake(go);
		}

		// a builder marks a prefab: it stays out of the scene until instantiated
		public static void MarkPrefab(GameObject go) {
			go.prefab = true;
			foreach (Transform child in go.transform) MarkPrefab(child.gameObject);
		}

		public static IEnumerable<GameObject> Live() {
			foreach (GameObject go in objects.ToArray()) if (!go.destroyed && !go.prefab) yield return go;
		}

		internal static IEnumerable<Component> LiveComponents(Type type) {
			foreach (GameObject go in Live()) {
				if (!go.activeInHierarchy) continue;
				foreach (Component c in go.components.ToArray()) if (!c.destroyed && type.IsInstanceOfType(c)) yield return c;
			}
		}

		internal static void Wake(GameObject go) {
			if (building || go.prefab || go.destroyed || !go.activeInHierarchy) return;
			foreach (Component c in go.components.ToArray()) {
				MonoBehaviour b = c as MonoBehaviour;
				if (b != null && !b.awoken && !b.destroyed) {
					b.awoken = true;
					Call(b, "Awake", null, false);
				}
			}
			foreach (Transform child in go.transform) Wake(child.gameObject);
		}

		// calls a method by name, as Unity's messages do: any visibility, with the argument when it takes one
		internal static object Call(object target, string methodName, object value, bool hasValue) {
			string key = target.GetType().FullName + "." + methodName;
			MethodInfo[] found;
			if (!methods.TryGetValue(key, out found)) {
				List<MethodInfo> list = new List<MethodInfo>();
				for (Type t = target.GetType(); t != null; t = t.BaseType) {
					foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)) {
						if (m.Name == methodName) list.Add(m);
					}
				}
				methods[key] = found = list.ToArray();
			}
			MethodInfo call = null;
			object[] args = null;
			foreach (MethodInfo m in found) {
				ParameterInfo[] p = m.GetParameters();
				if (hasValue && p.Length == 1 && (value == null ? !p[0].ParameterType.IsValueType : p[0].ParameterType.IsInstanceOfType(value))) {
					call = m; args = new object[] { value }; break;
				}
				if (p.Length == 0 && call == null) call = m;
			}
			if (call == null) return null;
			try {
				return call.Invoke(target, args);
			} catch (TargetInvocationException e) {
				Fail(e.InnerException);
				return null;
			}
		}

		internal static void Fail(Exception e) {
			errors.Add(e);
			string[] trace = (e.StackTrace ?? "").Split('\n');
			Console.WriteLine("Exception: " + e.GetType().Name + ": " + e.Message + " " + trace[0].Trim());
		}

		internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine, string name) {
			Coroutine c = new Coroutine { owner = owner, routine = routine, name = name };
			coroutines.Add(c);
			Step(c);
			return c;
		}

		static void Step(Coroutine c) {
			try {
				if (!c.routine.MoveNext()) { c.done = true; return; }
			} catch (Exception e) {
				c.done = true;
				Fail(e);
				return;
			}
			c.wait = c.routine.Current;
			c.waitFrame = Time.frameCount;
			WaitForSeconds w = c.wait as WaitForSeconds;
			if (w != null) c.waitUntil = Time.time + w.seconds;
		}

		static bool Ready(Coroutine c) {
			if (c.wait is Coroutine) return ((Coroutine)c.wait).done;
			if (c.wait is WWW) return ((WWW)c.wait).isDone;
			if (Time.frameCount <= c.waitFrame) return false;
			return !(c.wait is WaitForSeconds) || Time.time >= c.waitUntil - 1e-4f;
		}

		internal static Object Instantiate(Object original) {
			GameObject src = original is Component ? ((Component)original).gameObject : (GameObject)original;
			Dictionary<Object, Object> map = new Dictionary<Object, Object>();
			List<Component> sources = new List<Component>();
			GameObject copy = Clone(src, map, sources);
			copy.name = src.name + "(Clone)";
			copy.transform.localPosition = src.transform.position;
			copy.transform.localRotation = src.transform.rotation;
			foreach (Component c in sources) CopyFields(c, (Component)map[c], map);
			Wake(copy);
			return map[original];
		}

		static GameObject Clone(GameObject src, Dictionary<Object, Object> map, List<Component> sources) {
			GameObject go = new GameObject(src.name);
			go.activeSelf = src.activeSelf;
			go.layer = src.layer;
			go.tag = src.tag;
			map[src] = go;
			map[src.transform] = go.transform;
			go.transform.localPosition = src.transform.localPosition;
			go.transform.localRotation = src.transform.localRotation;
			go.transform.localScale = src.transform.localScale;
			foreach (Component c in src.components) {
				if (c is Transform || c.destroyed) continue;
				Component n = (Component)Activator.CreateInstance(c.GetType(), true);
				n.gameObject = go;
				go.components.Add(n);
				map[c] = n;
				sources.Add(c);
			}
			foreach (Transform child in src.transform) Clone(child.gameObject, map, sources).transform.SetParent(go.transform, false);
			return go;
		}

		// copies the serialized fields; references into the copied tree point at the copies
		static void CopyFields(Component src, Component dst, Dictionary<Object, Object> map) {
			// Private fields are copied too unless marked NonSerialized, unlike Unity, which
			// copies only public fields and fields marked SerializeField.
			for (Type t = src.GetType(); t != typeof(Component); t = t.BaseType) {
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)) {
					if (f.IsNotSerialized) continue;
					object v = f.GetValue(src);
					Array a = v as Array;
					if (a != null) {
						a = (Array)a.Clone();
						for (int i = 0; i < a.Length; i++) if (a.GetValue(i) is Object) a.SetValue(Map((Object)a.GetValue(i), map), i);
						v = a;
					} else if (v is Object) {
						v = Map((Object)v, map);
					}
					f.SetValue(dst, v);
				}
			}
		}
		static Object Map(Object o, Dictionary<Object, Object> map) {
			Object m;
			return !ReferenceEquals(o, null) && map.TryGetValue(o, out m) ? m : o;
		}

		/// <summary>
		/// No OnDestroy is sent in this stub, unlike Unity, which sends it to each destroyed
		/// behaviour. A Transform passed on its own is skipped without a message, where Unity
		/// refuses it with an error.
		/// </summary>
		internal static void DestroyNow(Object obj) {
			if (obj.destroyed) return;
			GameObject go = obj as GameObject;
			if (go != null) {
				foreach (Transform child in go.transform) DestroyNow(child.gameObject);
				if (go.transform.parent != null) go.transform.parent.children.Remove(go.transform);
				foreach (Component c in go.components) c.destroyed = true;
				go.destroyed = true;
				objects.Remove(go);
			} else if (!(obj is Transform)) {
				Component c = (Component)obj;
				c.gameObject.components.Remove(c);
				c.destroyed = true;
			}
		}

		static IEnumerable<MonoBehaviour> Behaviours() {
			List<MonoBehaviour> list = new List<MonoBehaviour>();
			foreach (GameObject go in Live()) foreach (Component c in go.components) if (c is MonoBehaviour) list.Add((MonoBehaviour)c);
			return list;
		}
		static bool Running(MonoBehaviour b) { return !b.destroyed && b.enabled && b.gameObject.activeInHierarchy; }

		static void CallAll(string message) {
			foreach (MonoBehaviour b in Behaviours()) if (b.started && Running(b)) Call(b, message, null, false);
		}

		// one frame of 1/60 s game time: Start, FixedUpdate and physics, Update, coroutines, LateUpdate,
		// due destroys, a due scene load
		public static void Frame() {
			// deltaTime is always timeScale / 60 here, one step per call, unlike Unity, where it
			// follows the real time the frame took. OnGUI is never sent, although Unity sends it
			// every frame.
			Time.frameCount++;
			float dt = Time.timeScale / 60f;
			Time.deltaTime = dt;
			Time.time += dt;
			foreach (MonoBehaviour b in Behaviours()) {
				if (!b.started && Running(b)) {
					b.started = true;
					Call(b, "Start", null, false);
				}
			}
			if (Time.fixedDeltaTime > 0) {
				while (fixedTime + Time.fixedDeltaTime <= Time.time + 1e-5f) {
					fixedTime += Time.fixedDeltaTime;
					Time.deltaTime = Time.fixedDeltaTime;
					CallAll("FixedUpdate");
					Physics.Step(Time.fixedDeltaTime);
				}
				Time.deltaTime = dt;
			} else {
				fixedTime = Time.time;
			}
			CallAll("Update");
			foreach (Coroutine c in coroutines.ToArray()) {
				if (c.done) continue;
				if (!c.owner || !c.owner.gameObject.activeInHierarchy) c.done = true;
				else if (Ready(c)) Step(c);
			}
			coroutines.RemoveAll(c => c.done);
			CallAll("LateUpdate");
			foreach (KeyValuePair<Object, float> d in destroys.ToArray()) {
				if (d.Value <= Time.time + 1e-4f) {
					destroys.Remove(d);
					if (d.Key) DestroyNow(d.Key);
				}
			}
			if (pendingScene != null) Load(pendingScene);
		}

		public static void Run(float seconds) {
			for (int n = (int)Math.Round(seconds * 60); n > 0 && !quitRequested; n--) Frame();
		}

		// the window gains or loses focus
		public static void Focus(bool hasFocus) {
			foreach (MonoBehaviour b in Behaviours()) if (b.gameObject.activeInHierarchy) Call(b, "OnApplicationFocus", hasFocus, true);
		}
	}
}
