// Plain stand-in for the Unity engine: only the members the game's scripts call, and Engine.step,
// which the host's part calls to run one frame.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine {
	public class Object {
		internal bool destroyed;
		public virtual string name { get; set; }
		static bool alive(Object o) { return !ReferenceEquals(o, null) && !o.destroyed; }
		public static bool operator ==(Object a, Object b) { return alive(a) ? ReferenceEquals(a, b) : !alive(b); }
		public static bool operator !=(Object a, Object b) { return !(a == b); }
		public static implicit operator bool(Object o) { return alive(o); }
		public static T Instantiate<T>(T original) where T : Object { return Instantiate(original, Vector3.zero, Quaternion.identity); }
		public static T Instantiate<T>(T original, Vector3 pos, Quaternion rot) where T : Object {
			GameObject src = original as GameObject ?? ((Component)(Object)original).gameObject;
			GameObject go = new GameObject(src.name + "(Clone)");
			go.layer = src.layer;
			// Components are copied field by field with MemberwiseClone, and the next lines give
			// the clone no children. Unity copies the whole hierarchy.
			go.components = src.components.Select(c => (Component)c.MemberwiseClone()).ToList();
			foreach (Component c in go.components) { c.gameObject = go; c.awoken = c.started = false; }
			go.transform.children = new List<Transform>();
			go.transform.parent = null;
			go.transform.position = pos;
			go.transform.rotation = rot;
			// The clone is always active here, even if the source is inactive. Unity keeps the
			// source's active state.
			go.SetActive(true);
			return original is GameObject ? (T)(Object)go : (T)(Object)go.components[src.components.IndexOf((Component)(Object)original)];
		}
		public static void Destroy(Object o) { Engine.doomed.Add(o); }
		public static T FindObjectOfType<T>() where T : Component {
			return Engine.objects.Where(g => g.active).Select(g => g.GetComponent<T>()).FirstOrDefault(c => c != null);
		}
	}

	public class GameObject : Object {
		public int layer;
		internal bool active = true;
		internal List<Component> components = new List<Component>();
		public GameObject(string name) {
			this.name = name;
			AddComponent<Transform>();
			Engine.objects.Add(this);
		}
		public Transform transform { get { return (Transform)components[0]; } }
		public T AddComponent<T>() where T : Component {
			T c = (T)Activator.CreateInstance(typeof(T));
			c.gameObject = this;
			components.Add(c);
			if (active) Engine.wake(c);
			return c;
		}
		public T GetComponent<T>() where T : class { return components.OfType<T>().FirstOrDefault(); }
		// Awake runs when an inactive object first becomes active, as for a scene's objects in Unity.
		public void SetActive(bool v) {
			active = v;
			if (v) foreach (Component c in components.ToList()) Engine.wake(c);
		}
	}

	public class Component : Object {
		public GameObject gameObject { get; internal set; }
		internal bool awoken, started;
		public override string name { get { return gameObject.name; } set { gameObject.name = value; } }
		public Transform transform { get { return gameObject.transform; } }
		public T GetComponent<T>() where T : class { return gameObject.GetComponent<T>(); }
		public T GetComponentInChildren<T>() where T : class {
			return GetComponent<T>() ?? transform.children.Select(t => t.GetComponentInChildren<T>()).FirstOrDefault(c => c != null);
		}
	}
	public class Behaviour : Component {}
	public class MonoBehaviour : Behaviour {
		public void InvokeRepeating(string method, float delay, float rate) { Engine.invokes.Add(new Engine.Invoke { owner = this, method = method, next = Time.time + delay, rate = rate }); }
		public void CancelInvoke() { Engine.invokes.RemoveAll(i => i.owner == this); }
	}

	public class Transform : Component {
		public Vector3 position, localScale = new Vector3(1, 1, 1);
		public Quaternion rotation = Quaternion.identity;
		internal List<Transform> children = new List<Transform>();
		Transform parentT;
		public Transform parent {
			get { return parentT; }
			set {
				if (parentT != null) parentT.children.Remove(this);
				parentT = value;
				if (value != null) value.children.Add(this);
			}
		}
	}
	public class Collider : Component {
		public float radius = 1;
	}
	public class Collision {
		public Collider collider;
	}
	public class Material {
		public Color color;
	}
	public class MeshRenderer : Component {
		public Material material = new Material();
	}
	public class Canvas : Behaviour {}
	public struct Color {
		public float r, g, b, a;
		public static Color green = new Color { g = 1, a = 1 };
	}

	public struct Vector2 {
		public float x, y;
		public static Vector2 zero = new Vector2(0, 0);
		public Vector2(float x, float y) { this.x = x; this.y = y; }
		public static Vector2 operator +(Vector2 a, Vector2 b) { return new Vector2(a.x + b.x, a.y + b.y); }
		public static Vector2 operator *(Vector2 a, float f) { return new Vector2(a.x * f, a.y * f); }
		public static bool operator ==(Vector2 a, Vector2 b) { return a.x == b.x && a.y == b.y; }
		public static bool operator !=(Vector2 a, Vector2 b) { return !(a == b); }
		public override string ToString() { return "(" + x.ToString("0.0") + ", " + y.ToString("0.0") + ")"; }
	}
	public struct Vector3 {
		public float x, y, z;
		public static Vector3 zero = new Vector3(0, 0, 0), up = new Vector3(0, 1, 0), forward = new Vector3(0, 0, 1);
		public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
		public float magnitude { get { return (float)Math.Sqrt(Dot(this, this)); } }
		public static float Dot(Vector3 a, Vector3 b) { return a.x * b.x + a.y * b.y + a.z * b.z; }
		public static float Distance(Vector3 a, Vector3 b) { return (a - b).magnitude; }
		public static Vector3 operator +(Vector3 a, Vector3 b) { return new Vector3(a.x + b.x, a.y + b.y, a.z + b.z); }
		public static Vector3 operator -(Vector3 a, Vector3 b) { return new Vector3(a.x - b.x, a.y - b.y, a.z - b.z); }
		public static Vector3 operator *(Vector3 a, float f) { return new Vector3(a.x * f, a.y * f, a.z * f); }
		/// <summary>
		/// Prints only x and z, unlike Unity, which prints all three components.
		/// </summary>
		public override string ToString() { return "(" + x.ToString("0.0") + ", " + z.ToString("0.0") + ")"; }
	}
	// Only turns about the up axis: the game is played on the ground plane.
	public struct Quaternion {
		public float x, y, z, w;
		public static Quaternion identity = new Quaternion { w = 1 };
		public static Quaternion LookRotation(Vector3 forward, Vector3 up) {
			double half = Math.Atan2(forward.x, forward.z) / 2;
			return new Quaternion { y = (float)Math.Sin(half), w = (float)Math.Cos(half) };
		}
		public static Vector3 operator *(Quaternion q, Vector3 v) {
			float c = q.w * q.w - q.y * q.y, s = 2 * q.w * q.y;
			return new Vector3(c * v.x + s * v.z, v.y, c * v.z - s * v.x);
		}
	}

	public static class Random {
		static System.Random rng = new System.Random();
		public static int Range(int min, int max) { return max <= min ? min : rng.Next(min, max); }
		public static float Range(float min, float max) { return min + (float)rng.NextDouble() * (max - min); }
		public static float value { get { return (float)rng.NextDouble(); } }
	}
	public static class Mathf {
		public static float PingPong(float t, float length) { t %= 2 * length; return t > length ? 2 * length - t : t; }
		public static float Clamp(float v, float min, float max) { return Math.Max(min, Math.Min(max, v)); }
		public static float Pow(float f, float p) { return (float)Math.Pow(f, p); }
		public static float Abs(float f) { return Math.Abs(f); }
	}
	public static class Time {
		/// <summary>
		/// These never advance on their own here, unlike Unity: only Engine.step sets deltaTime and
		/// adds it to time.
		/// </summary>
		public static float time, deltaTime;
	}
	public static class Physics {
		public static Collider[] OverlapSphere(Vector3 center, float radius) {
			// Tests only each collider's center against the radius and ignores the collider's own
			// size. Unity returns any collider that touches the sphere.
			return Engine.colliders().Where(c => Vector3.Distance(c.transform.position, center) <= radius).ToArray();
		}
	}
	public static class Debug {
		public static void Log(object o) { Console.WriteLine(o); }
		public static void LogException(Exception e) { Console.Error.WriteLine(e); }
	}

	public static class Engine {
		internal class Invoke { internal MonoBehaviour owner; internal string method; internal float next, rate; }
		internal static List<GameObject> objects = new List<GameObject>();
		internal static List<Object> doomed = new List<Object>();
		internal static List<Invoke> invokes = new List<Invoke>();
		static HashSet<(Collider, Collider)> touching = new HashSet<(Collider, Collider)>();

		internal static IEnumerable<Collider> colliders() {
			return objects.Where(g => g.active).SelectMany(g => g.components).OfType<Collider>().Where(c => c != null);
		}
		internal static void wake(Component c) {
			if (!c.awoken) { c.awoken = true; call(c, "Awake"); }
		}
		// Finds a script's method by name, private ones too, as Unity does; an exception is logged and the frame goes on.
		static void call(object o, string method, params object[] args) {
			Type[] types = args.Select(a => a.GetType()).ToArray();
			MethodInfo m = null;
			for (Type t = o.GetType(); m == null && t != null; t = t.BaseType) {
				m = t.GetMethod(method, BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, types, null);
			}
			try { m?.Invoke(o, args); } catch (TargetInvocationException e) { Debug.LogException(e.InnerException); }
		}

		public static void step(float dt) {
			Time.deltaTime = dt;
			Time.time += dt;
			List<MonoBehaviour> live = objects.Where(g => g.active).SelectMany(g => g.components).OfType<MonoBehaviour>().ToList();
			foreach (MonoBehaviour b in live.Where(b => !b.started && b != null)) { b.started = true; call(b, "Start"); }
			foreach (MonoBehaviour b in live.Where(b => b != null)) call(b, "FixedUpdate");
			foreach (MonoBehaviour b in live.Where(b => b != null)) call(b, "Update");
			foreach (Invoke i in invokes.ToList()) {
				if (invokes.Contains(i) && i.owner != null && i.owner.gameObject.active && Time.time >= i.next) { i.next += i.rate; call(i.owner, i.method); }
			}
			List<Collider> cs = colliders().ToList();
			foreach (Collider a in cs) foreach (Collider b in cs) {
				if (a == b) continue;
				bool now = Vector3.Distance(a.transform.position, b.transform.position) < a.radius + b.radius;
				if (now == touching.Contains((a, b))) continue;
				if (now) touching.Add((a, b)); else touching.Remove((a, b));
				foreach (MonoBehaviour m in a.gameObject.components.OfType<MonoBehaviour>()) call(m, now ? "OnCollisionEnter" : "OnCollisionExit", new Collision { collider = b });
			}
			while (doomed.Count > 0) {
				Object o = doomed[0];
				doomed.RemoveAt(0);
				if (o.destroyed) continue;
				GameObject g = o as GameObject;
				foreach (Component c in g != null ? g.components.ToList() : new List<Component> { (Component)o }) {
					if (c.destroyed) continue;
					c.destroyed = true;
					if (g == null) c.gameObject.components.Remove(c);
					invokes.RemoveAll(i => i.owner == c);
					call(c, "OnDestroy");
				}
				if (g != null) { g.destroyed = true; objects.Remove(g); }
			}
		}
		// A new scene: drops every object and restarts the clock.
		public static void reset() {
			objects.Clear(); doomed.Clear(); invokes.Clear(); touching.Clear();
			Time.time = 0;
		}
	}
}

namespace UnityEngine.UI {
	public class Text : Behaviour {
		public string text;
	}
	public class CanvasScaler : Behaviour {}
}
