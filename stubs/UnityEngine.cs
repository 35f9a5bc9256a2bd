// Unity engine stand-in: not Unity. The engine cannot be had here, so this is a plain headless
// replacement holding only the members that src/, the example and the tests call, and the part of
// the engine that runs a level (Engine). There is no renderer, physics or sound device: colliders
// are spheres, and Play, Stop and PlayOneShot print a line of what would be heard.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using N = System.Numerics;

namespace UnityEngine.Rendering {
	public enum ShadowCastingMode { Off, On }
}

namespace UnityEngine {
	public enum PrimitiveType { Plane }

	public struct Vector3 {
		public float x, y, z;
		public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
		public static Vector3 operator +(Vector3 a, Vector3 b) => (N.Vector3)a + (N.Vector3)b;
		public static Vector3 operator -(Vector3 a, Vector3 b) => (N.Vector3)a - (N.Vector3)b;
		public static Vector3 operator *(Vector3 a, float f) => (N.Vector3)a * f;
		public static float Distance(Vector3 a, Vector3 b) => N.Vector3.Distance(a, b);
		public static implicit operator N.Vector3(Vector3 v) => new N.Vector3(v.x, v.y, v.z);
		public static implicit operator Vector3(N.Vector3 v) => new Vector3(v.X, v.Y, v.Z);
		public override string ToString() => $"({x:F2}, {y:F2}, {z:F2})";
	}

	public struct Quaternion {
		N.Quaternion q;
		public static Quaternion identity => N.Quaternion.Identity;
		// Unity turns about Z, then X, then Y: roll, pitch, then yaw.
		public static Quaternion Euler(float x, float y, float z) =>
			N.Quaternion.CreateFromYawPitchRoll(y * MathF.PI / 180, x * MathF.PI / 180, z * MathF.PI / 180);
		public static Quaternion Inverse(Quaternion r) => N.Quaternion.Inverse(r.q);
		public Vector3 eulerAngles {
			get {
				float x = q.X, y = q.Y, z = q.Z, w = q.W;
				float pitch = MathF.Asin(Math.Clamp(2 * (w * x - y * z), -1, 1));
				float yaw = MathF.Atan2(2 * (x * z + w * y), 1 - 2 * (x * x + y * y));
				float roll = MathF.Atan2(2 * (x * y + w * z), 1 - 2 * (x * x + z * z));
				return new Vector3(Degrees(pitch), Degrees(yaw), Degrees(roll));
			}
		}
		static float Degrees(float radians) => (radians * 180 / MathF.PI + 360) % 360;
		public static Quaternion operator *(Quaternion a, Quaternion b) => a.q * b.q;
		public static Vector3 operator *(Quaternion r, Vector3 v) => N.Vector3.Transform(v, r.q);
		public static implicit operator Quaternion(N.Quaternion q) => new Quaternion { q = q };
	}

	public struct Color {
		public float r, g, b, a;
		public Color(float r, float g, float b, float a) { this.r = r; this.g = g; this.b = b; this.a = a; }
	}

	public class Object {
		public string name = "";
		internal bool destroyed;
		public static implicit operator bool(Object o) => o != null && !o.destroyed;
		public static void Destroy(Object o) => Engine.doomed.Add(o);
		public static T Instantiate<T>(T original) where T : Object => (T)original.Copy();
		public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object {
			T copy = Instantiate(original);
			Transform t = ((GameObject)(Object)copy).transform;
			t.position = position;
			t.rotation = rotation;
			return copy;
		}
		public static T[] FindObjectsOfType<T>() where T : Object =>
			Engine.objects.Where(g => g).SelectMany(g => g.components).OfType<T>().ToArray();
		internal virtual Object Copy() => (Object)MemberwiseClone();
	}

	public class GameObject : Object {
		public string tag = "Untagged";
		public bool isStatic;
		internal readonly List<Component> components = new List<Component>();
		public Transform transform { get; }

		public GameObject(string name = "GameObject") {
			this.name = name;
			transform = new Transform();
			Attach(transform);
			Engine.objects.Add(this);
		}
		/// <summary>Finds a live object by name, or by a "Parent/Child" path.</summary>
		public static GameObject Find(string path) {
			string[] names = path.Split('/');
			return Engine.objects.FirstOrDefault(g => g && Ends(g.transform, names, names.Length - 1));
		}
		static bool Ends(Transform t, string[] names, int i) =>
			t != null && t.gameObject.name == names[i] && (i == 0 || Ends(t.parent, names, i - 1));
		public static GameObject CreatePrimitive(PrimitiveType type) {
			var g = new GameObject(type.ToString());
			g.AddComponent<MeshRenderer>().material = new Material();
			g.AddComponent<Collider>();
			return g;
		}
		public T AddComponent<T>() where T : Component, new() {
			var c = new T();
			Attach(c);
			return c;
		}
		void Attach(Component c) {
			c.gameObject = this;
			components.Add(c);
			if (c is MonoBehaviour b) Engine.behaviours.Add(b);
		}
		public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();
		public T[] GetComponents<T>() => components.OfType<T>().ToArray();

		/// <summary>A copy with the same field values in its components, and copies of its children.</summary>
		internal override Object Copy() => Copy(null, name + "(Clone)");
		GameObject Copy(Transform parent, string copyName) {
			var g = new GameObject(copyName) { tag = tag, isStatic = isStatic };
			g.transform.parent = parent;
			g.transform.localPosition = parent == null ? transform.position : transform.localPosition;
			g.transform.localRotation = parent == null ? transform.rotation : transform.localRotation;
			g.transform.localScale = transform.localScale;
			// Copied behaviours keep the original's awoken and started flags, so a copy of one
			// that has already run gets no Awake or Start here; Unity calls both on an
			// instantiated copy.
			foreach (Component c in components.Where(c => !(c is Transform))) g.Attach((Component)c.Copy());
			foreach (Transform child in transform) child.gameObject.Copy(g.transform, child.gameObject.name);
			return g;
		}
	}

	public class Component : Object {
		public GameObject gameObject { get; internal set; }
		public Transform transform => gameObject.transform;
		public T GetComponent<T>() => gameObject.GetComponent<T>();
	}

	/// <summary>Local values are kept under the parent; world position and rotation come through the parents.</summary>
	public class Transform : Component, IEnumerable {
		public Vector3 localPosition;
		public Quaternion localRotation = Quaternion.identity;
		public Vector3 localScale = new Vector3(1, 1, 1);
		Transform parentTransform;
		readonly List<Transform> children = new List<Transform>();

		/// <summary>Keeps the world position and rotation, as Unity does.</summary>
		public Transform parent {
			get => parentTransform;
			set {
				Vector3 p = position;
				Quaternion r = rotation;
				parentTransform?.children.Remove(this);
				parentTransform = value;
				value?.children.Add(this);
				position = p;
				rotation = r;
			}
		}
		public Vector3 position {
			get => parentTransform == null ? localPosition : parentTransform.position + parentTransform.rotation * localPosition;
			set => localPosition = parentTransform == null ? value : Quaternion.Inverse(parentTransform.rotation) * (value - parentTransform.position);
		}
		public Quaternion rotation {
			get => parentTransform == null ? localRotation : parentTransform.rotation * localRotation;
			set => localRotation = parentTransform == null ? value : Quaternion.Inverse(parentTransform.rotation) * value;
		}
		public Vector3 up => rotation * new Vector3(0, 1, 0);
		/// <summary>Turns in local space.</summary>
		public void Rotate(float x, float y, float z) => localRotation = localRotation * Quaternion.Euler(x, y, z);
		public IEnumerator GetEnumerator() => children.ToList().GetEnumerator();
	}

	public class MonoBehaviour : Component {
		internal bool awoken, started;
	}

	public class Renderer : Component {
		public bool enabled = true;
		public Material material;
	}

	public class MeshRenderer : Renderer {
		public Rendering.ShadowCastingMode shadowCastingMode = Rendering.ShadowCastingMode.On;
	}

	/// <summary>A sphere around the object's position.</summary>
	public class Collider : Component {
		public float radius = 0.5f;
	}

	public class Shader : Object {
		/// <summary>
		/// Any name gives a new shader here, while Unity returns null for a shader it cannot find.
		/// </summary>
		public static Shader Find(string name) => new Shader { name = name };
	}

	public class Material : Object {
		public Shader shader;
		readonly Dictionary<string, Color> colors = new Dictionary<string, Color>();
		public void SetColor(string property, Color color) => colors[property] = color;
		public Color GetColor(string property) => colors.GetValueOrDefault(property);
	}

	public class AudioClip : Object { }

	public class AudioSource : Component {
		/// <summary>
		/// playOnAwake is never read by this stub, so a source plays only when Play is called.
		/// </summary>
		public bool playOnAwake = true, loop;
		public float volume = 1;
		public AudioClip clip;
		public bool isPlaying { get; private set; }
		public void Play() {
			isPlaying = clip != null;
			if (isPlaying) Say("play", clip);
		}
		public void Stop() {
			if (isPlaying) Say("stop", clip);
			isPlaying = false;
		}
		public void PlayOneShot(AudioClip once) => Say("play once", once);
		void Say(string what, AudioClip heard) => Console.WriteLine($"{Time.time,6:F2}s sound: {what} {heard.name} at volume {volume:F2}");
	}

	public static class Time {
		/// <summary>
		/// Unlike Unity, time can be written, and deltaTime is always the fixed 0.02.
		/// </summary>
		public static float time, deltaTime = Engine.Step;
	}

	public static class Random {
		static readonly System.Random random = new System.Random();
		/// <summary>The max is excluded.</summary>
		public static int Range(int min, int max) => random.Next(min, max);
	}

	public static class Mathf {
		public static float Abs(float f) => Math.Abs(f);
	}

	/// <summary>Set by the host while a key is pressed.</summary>
	public static class Input {
		public static bool anyKey;
	}

	public static class Application {
		public static int loadedLevel { get; internal set; }
		/// <summary>Takes effect at the end of the frame.</summary>
		public static void LoadLevel(int index) => Engine.levelToLoad = index;
	}

	/// <summary>Runs a level: registers live objects and calls the behaviours' private lifecycle methods by name.</summary>
	public static class Engine {
		public const float Step = 0.02f;
		/// <summary>The host's part: builds the objects of level n.</summary>
		public static Action<int> BuildLevel;
		internal static readonly List<GameObject> objects = new List<GameObject>();
		internal static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
		internal static readonly List<Object> doomed = new List<Object>();
		internal static int? levelToLoad;
		static readonly List<(MonoBehaviour owner, IEnumerator routine)> coroutines = new List<(MonoBehaviour, IEnumerator)>();
		static readonly HashSet<(Collider, Collider)> overlaps = new HashSet<(Collider, Collider)>();

		/// <summary>Destroys the level's objects and has the host build level n; Time.time goes on.</summary>
		public static void LoadLevel(int index) {
			foreach (GameObject g in objects.ToList()) Remove(g);
			coroutines.Clear();
			overlaps.Clear();
			doomed.Clear();
			Application.loadedLevel = index;
			BuildLevel(index);
		}

		/// <summary>One frame: Awake, Start, FixedUpdate, triggers, Update, coroutines, then Destroy and LoadLevel.</summary>
		public static void Frame() {
			Time.time += Step;
			// Unity calls Awake as soon as a component is added; this stub waits for the next
			// Frame.
			foreach (MonoBehaviour b in Live().Where(b => !b.awoken)) {
				b.awoken = true;
				Call(b, "Awake");
			}
			foreach (MonoBehaviour b in Live().Where(b => !b.started)) {
				b.started = true;
				if (Call(b, "Start") is IEnumerator routine && routine.MoveNext()) coroutines.Add((b, routine));
			}
			// FixedUpdate runs exactly once per frame here, while Unity runs it zero or more times
			// a frame at its fixed rate.
			foreach (MonoBehaviour b in Live()) Call(b, "FixedUpdate");
			Triggers();
			foreach (MonoBehaviour b in Live()) Call(b, "Update");
			// Whatever a coroutine yields, it waits one frame here; yield instructions such as
			// WaitForSeconds are not honoured as Unity honours them.
			coroutines.RemoveAll(c => !c.owner || !c.routine.MoveNext());
			foreach (Object o in doomed) Remove(o);
			doomed.Clear();
			if (levelToLoad is int index) {
				levelToLoad = null;
				LoadLevel(index);
			}
		}

		static IEnumerable<MonoBehaviour> Live() => behaviours.ToList().Where(b => b);

		static object Call(MonoBehaviour b, string method, params object[] args) =>
			b.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.Invoke(b, args);

		/// <summary>OnTriggerEnter goes to both objects on the frame that their colliders start to overlap.</summary>
		static void Triggers() {
			Collider[] colliders = Object.FindObjectsOfType<Collider>();
			for (int i = 0; i < colliders.Length; i++)
				for (int j = i + 1; j < colliders.Length; j++) {
					Collider a = colliders[i], b = colliders[j];
					// Any two overlapping colliders raise OnTriggerEnter here; Unity also needs a
					// Rigidbody and a collider marked as a trigger.
					if (Vector3.Distance(a.transform.position, b.transform.position) > a.radius + b.radius) overlaps.Remove((a, b));
					else if (overlaps.Add((a, b))) {
						Send(a, b);
						Send(b, a);
					}
				}
		}

		static void Send(Collider to, Collider other) {
			foreach (MonoBehaviour b in to.gameObject.components.OfType<MonoBehaviour>().ToList())
				if (b) Call(b, "OnTriggerEnter", other);
		}

		static void Remove(Object o) {
			o.destroyed = true;
			if (o is Component c) {
				c.gameObject.components.Remove(c);
				if (c is MonoBehaviour b) behaviours.Remove(b);
			}
			if (o is GameObject g) {
				objects.Remove(g);
				foreach (Component part in g.components.ToList()) Remove(part);
				foreach (Transform child in g.transform) Remove(child.gameObject);
			}
		}
	}
}
