// Stand-in for the Unity engine, with only the members the plugin and the game's types call:
// objects and components in a scene, cloning and destroying, key input, time scale, coroutines
// stepped frame by frame on a simulated real-time clock, and an asset bundle read from a placeholder
// text file. Nothing is rendered; sounds and logs are printed. EngineLoop is the host's part.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public enum KeyCode { None, A, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z }

    public struct Vector2
    {
        public float x, y;
        public Vector2(float x, float y) { this.x = x; this.y = y; }
    }

    public struct Vector3
    {
        public float x, y, z;
        public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
        public static Vector3 operator *(Vector3 v, float f) => new Vector3(v.x * f, v.y * f, v.z * f);
    }

    public struct Color
    {
        public float r, g, b, a;
        public Color(float r, float g, float b, float a) { this.r = r; this.g = g; this.b = b; this.a = a; }
    }

    public static class Mathf
    {
        public static float Sqrt(float f) => (float)Math.Sqrt(f);
    }

    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine("[Log] " + message);
        public static void LogWarning(object message) => Console.WriteLine("[Warning] " + message);
        public static void LogError(object message) => Console.WriteLine("[Error] " + message);
    }

    public static class Time
    {
        public static float timeScale = 1f;
    }

    public static class Input
    {
        internal static HashSet<KeyCode> down = new HashSet<KeyCode>();
        public static bool GetKeyDown(KeyCode key) => down.Contains(key);
    }

    public class Object
    {
        /// <summary>Root objects of the scene; assets loaded from a bundle are not in it.</summary>
        internal static readonly List<GameObject> roots = new List<GameObject>();

        public virtual string name { get; set; }

        public static T Instantiate<T>(T original) where T : Object
        {
            var go = (GameObject)(Object)original;
            GameObject clone = Clone(go);
            clone.name = go.name + "(Clone)";
            roots.Add(clone);
            return (T)(Object)clone;
        }

        static GameObject Clone(GameObject go)
        {
            var clone = new GameObject(go.name, false) { layer = go.layer, activeSelf = go.activeSelf };
            clone.transform.localScale = go.transform.localScale;
            foreach (Component c in go.components.Skip(1))
            {
                var copy = (Component)c.MemberwiseClone();
                copy.gameObject = clone;
                clone.components.Add(copy);
            }
            foreach (Transform child in go.transform) Clone(child.gameObject).transform.SetParent(clone.transform, false);
            return clone;
        }

        public static void Destroy(Object obj)
        {
            if (obj is Component c) c.gameObject.components.Remove(c);
            else if (obj is GameObject go)
            {
                go.transform.SetParent(null, false);
                roots.Remove(go);
            }
        }

        public static T FindFirstObjectByType<T>() where T : Object =>
            roots.SelectMany(go => Scene(go)).SelectMany(go => go.components).OfType<T>().FirstOrDefault();

        /// <summary>The object and everything below it; with activeOnly, inactive objects and their children are left out.</summary>
        internal static IEnumerable<GameObject> Scene(GameObject go, bool activeOnly = false) =>
            activeOnly && !go.activeSelf ? new GameObject[0]
                : new[] { go }.Concat(go.transform.children.SelectMany(t => Scene(t.gameObject, activeOnly)));
    }

    public class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        public int layer;
        public bool activeSelf { get; internal set; } = true;
        public Transform transform => (Transform)components[0];

        public GameObject(string name) : this(name, true) { }

        internal GameObject(string name, bool inScene)
        {
            this.name = name;
            components.Add(new Transform { gameObject = this });
            if (inScene) roots.Add(this);
        }

        public void SetActive(bool value) => activeSelf = value;

        public T AddComponent<T>() where T : Component, new()
        {
            var c = new T { gameObject = this };
            components.Add(c);
            // As in the engine, Awake runs as soon as the component is added.
            c.GetType().GetMethod("Awake", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.Invoke(c, null);
            return c;
        }

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public override string name { get => gameObject.name; set => gameObject.name = value; }
    }

    public class Transform : Component, IEnumerable
    {
        internal readonly List<Transform> children = new List<Transform>();
        Transform parent;
        public Vector3 localScale = new Vector3(1, 1, 1);

        public Transform Find(string n) => children.FirstOrDefault(t => t.name == n);

        public void SetParent(Transform p, bool worldPositionStays)
        {
            parent?.children.Remove(this);
            roots.Remove(gameObject);
            parent = p;
            p?.children.Add(this);
        }

        public IEnumerator GetEnumerator() => children.ToList().GetEnumerator();
    }

    public class Behaviour : Component
    {
        public bool enabled = true;
    }

    public class MonoBehaviour : Behaviour
    {
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            var co = new Coroutine { routine = routine };
            if (co.Step()) EngineLoop.coroutines.Add(co);
            return co;
        }
    }

    public class Coroutine
    {
        internal IEnumerator routine;

        /// <summary>Runs to the next yield; false when the routine has ended.</summary>
        internal bool Step() => routine.MoveNext();

        internal bool Waiting => routine.Current is WaitForSecondsRealtime w && EngineLoop.realtime < w.until;
    }

    public class WaitForSecondsRealtime
    {
        internal readonly double until;
        public WaitForSecondsRealtime(float time) { until = EngineLoop.realtime + time; }
    }

    /// <summary>The host's part: runs one frame, as the engine's player loop does.</summary>
    public static class EngineLoop
    {
        internal static double realtime;
        internal static readonly List<Coroutine> coroutines = new List<Coroutine>();

        public static void Frame(float realSeconds, params KeyCode[] keysDown)
        {
            realtime += realSeconds;
            Input.down = new HashSet<KeyCode>(keysDown);
            // Coroutines started during this frame's Updates wait for the next frame.
            var running = coroutines.ToList();
            // Update is called through reflection, as the engine does, on active objects' enabled behaviours.
            var active = Object.roots.ToList().SelectMany(go => Object.Scene(go, true)).SelectMany(go => go.components).OfType<MonoBehaviour>().Where(b => b.enabled).ToList();
            foreach (MonoBehaviour b in active)
                b.GetType().GetMethod("Update", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.Invoke(b, null);
            foreach (Coroutine co in running)
                if (!co.Waiting && !co.Step()) coroutines.Remove(co);
        }
    }

    public class AudioSource : Behaviour
    {
        public float pitch = 1f;
        public float volume = 1f;
        public bool isPlaying { get; private set; }

        public void Play()
        {
            isPlaying = true;
            Console.WriteLine($"[Audio] {name} plays (pitch {pitch:0.##}, volume {volume:0.##})");
        }

        public void Stop() => isPlaying = false;
    }

    public class SpriteRenderer : Component
    {
        public Color color = new Color(1, 1, 1, 1);
    }

    public class Collider2D : Behaviour
    {
        public bool isTrigger;
        public Vector2 offset;
    }

    public class CircleCollider2D : Collider2D
    {
        public float radius = 0.5f;
    }

    /// <summary>
    /// Reads the placeholder bundle: a first line "placeholder-bundle", then one object a line, its
    /// depth by leading spaces, its name, and the names of the components it carries.
    /// </summary>
    public class AssetBundle : Object
    {
        static readonly HashSet<string> loaded = new HashSet<string>();
        readonly List<GameObject> assets = new List<GameObject>();

        public static AssetBundle LoadFromStream(Stream stream)
        {
            string[] lines = new StreamReader(stream).ReadToEnd().Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
            if (lines.Length < 2 || lines[0] != "placeholder-bundle") return null;
            // As in the engine, a bundle cannot be opened twice before it is unloaded.
            string root = lines[1].Trim();
            if (!loaded.Add(root)) return null;
            var bundle = new AssetBundle { name = root };
            var path = new List<GameObject>();
            foreach (string line in lines.Skip(1))
            {
                int depth = line.Length - line.TrimStart(' ').Length;
                string[] words = line.Trim().Split(' ');
                var go = new GameObject(words[0], false);
                foreach (string c in words.Skip(1))
                    go.components.Add((Component)Activator.CreateInstance(Type.GetType("UnityEngine." + c, true)));
                go.components.ForEach(c => c.gameObject = go);
                path.RemoveRange(depth, path.Count - depth);
                if (depth == 0) bundle.assets.Add(go);
                else go.transform.SetParent(path[depth - 1].transform, false);
                path.Add(go);
            }
            return bundle;
        }

        public T LoadAsset<T>(string assetName) where T : Object => assets.FirstOrDefault(a => a.name == assetName) as T;

        public void Unload(bool unloadAllLoadedObjects) => loaded.Remove(name);
    }
}
