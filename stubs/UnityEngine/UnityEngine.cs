// A plain stand-in of the Unity engine, not the engine: only what the scripts, the example and the tests call.
using System.Collections;
using System.Reflection;

namespace UnityEngine;

public enum KeyCode { BackQuote, Escape }
public enum SendMessageOptions { DontRequireReceiver }
public class RangeAttribute : Attribute { public RangeAttribute(float min, float max) { } }
public record struct Vector2(float x, float y);
public record struct Vector3(float x, float y, float z) {
  public static Vector3 zero => default;
  public float this[int i] => i == 0 ? x : i == 1 ? y : z;
  public static implicit operator Vector3(Vector2 v) => new(v.x, v.y, 0);
  public static Vector3 operator +(Vector3 a, Vector3 b) => new(a.x + b.x, a.y + b.y, a.z + b.z);
  public static Vector3 operator -(Vector3 a, Vector3 b) => new(a.x - b.x, a.y - b.y, a.z - b.z);
  public static Vector3 operator *(Vector3 a, float f) => new(a.x * f, a.y * f, a.z * f);
}
public struct Quaternion { public float w; public static Quaternion identity => new() { w = 1 }; }
public record struct Color(float r, float g, float b, float a) { public static Color white => new(1, 1, 1, 1); }

public static class Mathf { public static int FloorToInt(float f) => (int)Math.Floor(f); }
public static class Random {
  static System.Random r = new();
  public static int seed { set => r = new System.Random(value); }
  public static float Range(float min, float max) => min + (max - min) * r.Next((1 << 24) + 1) / (1 << 24);
  public static int Range(int min, int max) => r.Next(min, max);
}
/// <summary>
/// deltaTime is fixed at one sixtieth here, unlike Unity, where it follows the real length of each
/// frame.
/// </summary>
public static class Time { public const float deltaTime = 1f / 60; public static float time; }
public static class Debug { public static void Log(object message) => Console.WriteLine(message); }
public static class Application { public static bool quit; public static void Quit() => quit = true; }
public static class PlayerPrefs {
  internal static Dictionary<string, float> all = new();
  /// <summary>
  /// Values live only in memory and are wiped by Engine.Clear, unlike Unity, which keeps them
  /// between runs.
  /// </summary>
  public static float GetFloat(string key, float value) => all.GetValueOrDefault(key, value);
  public static void SetFloat(string key, float value) => all[key] = value;
}
public static class Input {
  static HashSet<string> held = new(), was = new();
  static Dictionary<string, float> axes = new();
  public static void Set(IEnumerable<string> words) {
    was = held; held = new(); axes.Clear();
    foreach (var w in words) if (w.Split('=') is [var n, var v]) axes[n] = float.Parse(v); else held.Add(w);
  }
  public static float GetAxisRaw(string name) => axes.GetValueOrDefault(name);
  public static bool GetButton(string name) => held.Contains(name);
  public static bool GetButtonDown(string name) => held.Contains(name) && !was.Contains(name);
  public static bool GetKeyDown(KeyCode key) => GetButtonDown(key.ToString());
}

public class GameObject {
  internal static List<GameObject> all = new();
  internal List<Component> parts = new();
  internal bool gone;
  internal float born = Time.time;
  public string name, tag;
  public bool activeSelf = true;
  public Transform transform;
  public GameObject(string name) { this.name = name; transform = AddComponent<Transform>(); all.Add(this); }
  public T AddComponent<T>() where T : Component, new() { var c = new T { gameObject = this }; parts.Add(c); return c; }
  public T GetComponent<T>() => parts.OfType<T>().FirstOrDefault();
  public void SetActive(bool value) => activeSelf = value;
  internal bool dead => gone || transform.parent != null && transform.parent.gameObject.dead;
  internal bool live => activeSelf && !dead;
  /// <summary>
  /// Inactive objects, and destroyed ones not yet removed, are found here too, unlike Unity, which
  /// returns only an active object.
  /// </summary>
  public static GameObject FindGameObjectWithTag(string tag) => all.Find(g => g.tag == tag);
  public static implicit operator bool(GameObject g) => g != null && !g.dead;
}

public class Component {
  internal const BindingFlags Any = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance;
  public GameObject gameObject;
  public Transform transform => gameObject.transform;
  public T GetComponent<T>() => gameObject.GetComponent<T>();
  public void SendMessage(string method) => send(method, null);
  public void SendMessageUpwards(string method, SendMessageOptions options) => send(method, null, true);
  public void SendMessageUpwards(string method, object value, SendMessageOptions options) => send(method, value, true);
  internal void send(string method, object value, bool upwards = false) {
    for (var t = transform; t != null; t = upwards ? t.parent : null)
      foreach (var c in t.gameObject.parts)
        if (c.GetType().GetMethod(method, Any) is { } m) m.Invoke(c, m.GetParameters().Length == 0 ? null : [value]);
  }
  public static void Destroy(GameObject g) => g.gone = true;
  public static GameObject Instantiate(GameObject original) => Instantiate(original, original.transform.position, original.transform.rotation);
  public static GameObject Instantiate(GameObject original, Vector3 position, Quaternion rotation) {
    // The copy is always active, unlike Unity, where a clone of an inactive prototype stays
    // inactive.
    var copy = new GameObject(original.name + "(Clone)") { tag = original.tag };
    foreach (var c in original.parts.Skip(1)) {
      var k = (Component)c.MemberwiseClone();
      k.gameObject = copy;
      copy.parts.Add(k);
    }
    copy.transform.position = position;
    copy.transform.rotation = rotation;
    return copy;
  }
  public static T[] FindObjectsOfType<T>() => GameObject.all.Where(g => g.live).SelectMany(g => g.parts.OfType<T>()).ToArray();
}
public class MonoBehaviour : Component { internal bool started; internal IEnumerator routine; }
/// <summary>
/// position is not relative to parent, so children do not follow a moving parent as they would in
/// Unity.
/// </summary>
public class Transform : Component { public Vector3 position; public Quaternion rotation = Quaternion.identity; public Transform parent; }
/// <summary>
/// No gravity is applied in this stub, unlike Unity's Rigidbody, which uses gravity by default.
/// </summary>
public class Rigidbody : Component { public Vector3 velocity; }
public class Collider : Component { public bool isTrigger; }
public class Collision { public ContactPoint[] contacts; }
public struct ContactPoint { public Vector3 normal; }
public class MeshRenderer : Component { public bool enabled = true; }
public class AudioClip { public string name; }
public class AudioSource : Component { public void PlayOneShot(AudioClip clip) => Console.WriteLine("sound: " + clip.name); }
/// <summary>
/// Alive for one second after its object was made, whatever the particles do, unlike Unity.
/// </summary>
public class ParticleSystem : Component { public bool IsAlive() => Time.time - gameObject.born < 1; }
public class Camera : Component {
  public bool orthographic;
  public static Camera main => GameObject.FindGameObjectWithTag("MainCamera")?.GetComponent<Camera>();
}
public class WWW(string url) {
  static HttpClient http = new();
  Task<string> request = http.GetStringAsync(url);
  public bool isDone => request.IsCompleted;
  public string text => request.IsCompletedSuccessfully ? request.Result : "";
}

public static class Physics {
  /// <summary>
  /// Every solid collider counts as a unit cube around its position, unlike Unity, which uses the
  /// collider's real shape.
  /// </summary>
  public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance) =>
    Component.FindObjectsOfType<Collider>().Any(c => !c.isTrigger && hits(origin, direction, maxDistance, c.transform.position));
  static bool hits(Vector3 o, Vector3 d, float max, Vector3 centre) {
    float near = 0, far = max;
    for (int i = 0; i < 3; i++) {
      float a = centre[i] - 0.5f - o[i], b = centre[i] + 0.5f - o[i];
      if (d[i] == 0) {
        if (a > 0 || b < 0) return false;
      } else {
        near = Math.Max(near, Math.Min(a / d[i], b / d[i]));
        far = Math.Min(far, Math.Max(a / d[i], b / d[i]));
      }
    }
    return near <= far;
  }
}

// The host's side: a fresh world, and one frame of it.
public static class Engine {
  public static void Clear() {
    GameObject.all.Clear();
    PlayerPrefs.all.Clear();
    Input.Set([]);
    (Time.time, Application.quit) = (0, false);
  }
  public static void RunFrame() {
    var behaviours = Component.FindObjectsOfType<MonoBehaviour>();
    foreach (var b in behaviours.Where(b => !b.started)) {
      b.started = true;
      // The Start coroutine's code before its first yield runs here only after this frame's
      // Update, unlike Unity, which runs it at once within Start.
      b.routine = call(b, "Start") as IEnumerator;
    }
    foreach (var b in behaviours.Where(b => b.gameObject.live)) {
      call(b, "Update");
      resume(b);
    }
    step();
    GameObject.all.RemoveAll(g => g.dead);
    Time.time += Time.deltaTime;
  }
  static HashSet<(Rigidbody, Collider)> inside = new();
  // Bodies move; a trigger entered gets OnTriggerEnter; a solid box pushes the body out.
  static void step() {
    var colliders = Component.FindObjectsOfType<Collider>();
    foreach (var body in Component.FindObjectsOfType<Rigidbody>()) {
      body.transform.position += body.velocity * Time.deltaTime;
      foreach (var c in colliders.Where(c => c.gameObject != body.gameObject)) {
        var d = body.transform.position - c.transform.position;
        int axis = Enumerable.Range(0, 3).MaxBy(i => Math.Abs(d[i]));
        float depth = 1 - Math.Abs(d[axis]), s = Math.Sign(d[axis]);
        if (depth <= 0) {
          inside.Remove((body, c));
        } else if (c.isTrigger) {
          if (inside.Add((body, c))) c.send("OnTriggerEnter", body.GetComponent<Collider>());
        } else {
          var normal = new Vector3(axis == 0 ? s : 0, axis == 1 ? s : 0, axis == 2 ? s : 0);
          body.transform.position += normal * depth;
          body.velocity -= normal * Math.Min(0, body.velocity[axis] * s);
          body.send("OnCollisionStay", new Collision { contacts = [new ContactPoint { normal = normal }] });
        }
      }
    }
  }
  static object call(object o, string method) => o.GetType().GetMethod(method, Component.Any)?.Invoke(o, null);
  static void resume(MonoBehaviour b) {
    if (b.routine != null && !(b.routine.Current is WWW w && !w.isDone) && !b.routine.MoveNext()) b.routine = null;
  }
}
