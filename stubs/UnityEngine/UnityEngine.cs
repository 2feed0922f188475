// A plain stand-in for the Unity engine, not the engine: only the members that the game's scripts
// call, plus a frame loop, scene builders and assets for the host (the example and the tests).
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	public class Object
	{
		public string name;

		// As in Unity, the copy comes back as the type of the original.
		public static T Instantiate<T> (T original) where T : Object
		{
			// Only a GameObject can be copied here: a component passed in leaves source null and
			// fails, while Unity copies the component's object.
			var source = original as GameObject;
			var copy = new GameObject (source.name + "(Clone)") { tag = source.tag };
			copy.parts.Clear ();
			foreach (var part in source.parts) copy.Add (part.Copy ());
			return copy as T;
		}

		// The object is neither updated, found nor hit from now on; the frame's end takes it out.
		public static void Destroy (Object obj) => ((GameObject)obj).live = false;

		// The object stays when a scene loads.
		public static void DontDestroyOnLoad (Object target) => ((GameObject)target).kept = true;
	}

	public class GameObject : Object
	{
		public string tag = "";
		internal List<Component> parts = new List<Component> ();
		internal bool live = true, kept;

		public GameObject (string name)
		{
			this.name = name;
			Add (new Transform ());
			Engine.Live.Add (this);
		}

		public Transform transform => GetComponent<Transform> ();
		public T GetComponent<T> () => parts.OfType<T> ().FirstOrDefault ();
		public T AddComponent<T> () where T : Component, new() => (T)Add (new T ());

		internal Component Add (Component part)
		{
			part.gameObject = this;
			parts.Add (part);
			return part;
		}

		public static GameObject[] FindGameObjectsWithTag (string tag) =>
			Engine.Live.Where (g => g.live && g.tag == tag).ToArray ();
	}

	public class Component : Object
	{
		public GameObject gameObject;
		public Transform transform => gameObject.transform;
		public T GetComponent<T> () => gameObject.GetComponent<T> ();
		internal Component Copy () => (Component)MemberwiseClone ();
	}

	public class MonoBehaviour : Component
	{
		public void StartCoroutine (IEnumerator routine) => Engine.Run (this, routine);
	}

	public class Transform : Component
	{
		public Vector3 position, localScale = new Vector3 (1, 1, 1);
		public float angle;
		public Vector3 localPosition { get => position; set => position = value; }
		/// <summary>
		/// Only the z angle is kept and x and y are ignored, unlike Unity's full rotation.
		/// </summary>
		public void Rotate (float x, float y, float z) => angle += z;
	}

	public class Rigidbody2D : Component
	{
		/// <summary>
		/// Engine.Step only moves a body by its velocity, with no gravity and no collisions; a
		/// default Unity body falls under gravity.
		/// </summary>
		public Vector2 velocity;
	}

	public class Collider2D : Component
	{
	}

	public class CircleCollider2D : Collider2D
	{
		public float radius = 0.5f;
	}

	public struct RaycastHit2D
	{
		public Collider2D collider;
	}

	/// <summary>
	/// Raycast ignores its direction and tests only the point itself, while Unity casts a ray along
	/// the direction.
	/// </summary>
	public static class Physics2D
	{
		// The live circle that holds the point and whose centre is nearest to it.
		public static RaycastHit2D Raycast (Vector2 point, Vector2 direction) => new RaycastHit2D {
			collider = Engine.Live.Where (g => g.live).Select (g => g.GetComponent<CircleCollider2D> ())
				.Where (c => c != null && Vector2.Distance (c.transform.position, point) <= c.radius)
				.OrderBy (c => Vector2.Distance (c.transform.position, point)).FirstOrDefault ()
		};
	}

	public class Camera
	{
		public static readonly Camera main = new Camera ();
		// The stand-in's screen is the world.
		public Vector3 ScreenToWorldPoint (Vector3 point) => point;
	}

	public static class Input
	{
		public static Vector3 mousePosition;
		public static bool held;
		internal static bool heldBefore;
		/// <summary>
		/// The button number is ignored and every button shares one held state, unlike Unity, which
		/// tracks each button.
		/// </summary>
		public static bool GetMouseButtonDown (int button) => held && !heldBefore;
		public static bool GetMouseButton (int button) => held;
		public static bool GetMouseButtonUp (int button) => !held && heldBefore;
	}

	public static class Resources
	{
		public static readonly Dictionary<string, Object> Assets = new Dictionary<string, Object> ();
		/// <summary>
		/// A path with no asset throws here, while Unity's Resources.Load returns null.
		/// </summary>
		public static Object Load (string path) => Assets[path];
	}

	public class AudioSource : Component
	{
		// The stand-in's sound device.
		public void Play () => System.Console.WriteLine ("sound " + gameObject.name);
	}

	public class Sprite : Object
	{
	}

	public class SpriteRenderer : Component
	{
		public Sprite sprite;
		public Color color = new Color (1, 1, 1);
	}

	public struct Color
	{
		public float r, g, b, a;
		public Color (float r, float g, float b, float a = 1) { this.r = r; this.g = g; this.b = b; this.a = a; }
	}

	public struct Vector2
	{
		public float x, y;
		public static readonly Vector2 zero = new Vector2 ();
		public float magnitude => System.MathF.Sqrt (x * x + y * y);
		public Vector2 normalized => magnitude == 0 ? zero : this * (1 / magnitude);
		public static Vector2 operator * (Vector2 v, float k) => new Vector2 { x = v.x * k, y = v.y * k };
		public static float Distance (Vector2 a, Vector2 b) => new Vector2 { x = a.x - b.x, y = a.y - b.y }.magnitude;
		public static implicit operator Vector2 (Vector3 v) => new Vector2 { x = v.x, y = v.y };
		public static implicit operator Vector3 (Vector2 v) => new Vector3 (v.x, v.y, 0);
	}

	public struct Vector3
	{
		public float x, y, z;
		public Vector3 (float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
		public static Vector3 operator * (Vector3 v, float k) => new Vector3 (v.x * k, v.y * k, v.z * k);
	}

	public static class Mathf
	{
		public const float PI = System.MathF.PI;
		public static float Sin (float f) => System.MathF.Sin (f);
		public static float Cos (float f) => System.MathF.Cos (f);
	}

	public static class Random
	{
		static readonly System.Random random = new System.Random ();
		// Both ends can come out.
		public static float Range (float min, float max) => min + (max - min) * random.Next (16777217) / 16777216f;
		public static int Range (int min, int max) => random.Next (min, max);
	}

	public class WaitForSeconds
	{
		internal readonly float seconds;
		public WaitForSeconds (float seconds) => this.seconds = seconds;
	}

	// For the host only: the scene, the frame loop and the coroutines.
	public static class Engine
	{
		public static readonly List<GameObject> Live = new List<GameObject> ();
		public static readonly Dictionary<string, System.Action> Scenes = new Dictionary<string, System.Action> ();
		public static string Scene;
		internal static string next;
		static double time;
		static readonly List<(MonoBehaviour owner, IEnumerator routine, double until)> routines = new ();
		static readonly HashSet<MonoBehaviour> started = new HashSet<MonoBehaviour> ();

		// Takes an object out of the scene as a prefab: never started, updated, found or hit.
		public static GameObject Asset (GameObject prefab)
		{
			prefab.live = false;
			Live.Remove (prefab);
			return prefab;
		}

		public static void Load (string scene)
		{
			foreach (var g in Live) g.live &= g.kept;
			Live.RemoveAll (g => !g.live);
			Scene = scene;
			next = null;
			Scenes[scene] ();
		}

		internal static void Run (MonoBehaviour owner, IEnumerator routine)
		{
			if (routine.MoveNext ())
				routines.Add ((owner, routine, time + ((routine.Current as WaitForSeconds)?.seconds ?? 0)));
		}

		static object Call (MonoBehaviour b, string method) =>
			b.GetType ().GetMethod (method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.Invoke (b, null);

		public static void Step (double seconds)
		{
			time += seconds;
			var now = Live.ToArray ();
			var behaviours = now.SelectMany (g => g.parts.OfType<MonoBehaviour> ()).ToArray ();
			foreach (var b in behaviours)
				if (b.gameObject.live && started.Add (b) && Call (b, "Start") is IEnumerator routine)
					Run (b, routine);
			foreach (var b in behaviours)
				if (b.gameObject.live)
					Call (b, "Update");
			foreach (var body in now.Where (g => g.live).Select (g => g.GetComponent<Rigidbody2D> ()).Where (b => b != null)) {
				var v = body.velocity * (float)seconds;
				var t = body.transform;
				t.position = new Vector3 (t.position.x + v.x, t.position.y + v.y, 0);
			}
			foreach (var r in routines.ToArray ())
				if (r.owner.gameObject.live && r.until <= time + 1e-6) {
					routines.Remove (r);
					Run (r.owner, r.routine);
				}
			routines.RemoveAll (r => !r.owner.gameObject.live);
			Live.RemoveAll (g => !g.live);
			Input.heldBefore = Input.held;
			if (next != null) Load (next);
		}
	}
}

namespace UnityEngine.UI
{
	public class Text : Component
	{
		public string text;
	}

	public class Slider : Component
	{
		float current;
		public float maxValue = 1;
		// As in Unity, the value stays between 0 and the maximum.
		public float value { get => current; set => current = System.Math.Clamp (value, 0, maxValue); }
	}

	public class Image : Component
	{
		public Color color;
	}
}

namespace UnityEngine.SceneManagement
{
	public static class SceneManager
	{
		// The scene goes and the next is built at the end of the frame.
		public static void LoadScene (string scene) => Engine.next = scene;
	}
}
