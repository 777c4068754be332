// Stand-in for the Unity engine: a plain, headless scene graph with frames on a simulated clock,
// only the members that src/, the example and the tests call. It is not a rebuild of Unity.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using NAudio.Wave;
using StbImageSharp;

namespace UnityEngine
{
    /// <summary>The host's side: one world per process. Frames run only when the host asks.</summary>
    public static class Frames
    {
        public const float step = 0.02f;
        internal static int frame;
        internal static readonly List<Transform> roots = new List<Transform>();
        internal static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        internal static readonly List<Coroutine> coroutines = new List<Coroutine>();

        public static void Run(float seconds)
        {
            for (int n = (int)Math.Round(seconds / step); n > 0; n--) Step();
        }

        /// <summary>Start, then every Update, then the coroutines that are due, as in Unity.</summary>
        public static void Step()
        {
            frame++;
            foreach (var b in behaviours.ToArray())
                if (b && !b.started && b.gameObject.activeInHierarchy)
                {
                    b.started = true;
                    if (b.Call("Start") is IEnumerator routine) b.StartCoroutine(routine);
                }
            foreach (var b in behaviours.ToArray())
                if (b && b.gameObject.activeInHierarchy) b.Call("Update");
            foreach (var c in coroutines.ToArray())
                if (!c.done && c.owner && c.frame < frame && c.Ready) c.Advance();
            behaviours.RemoveAll(b => !b);
            coroutines.RemoveAll(c => c.done || !c.owner);
        }

        public static void Reset()
        {
            foreach (var t in roots.ToArray()) Object.DestroyImmediate(t.gameObject);
            behaviours.Clear();
            coroutines.Clear();
        }
    }

    public class Object
    {
        internal bool destroyed;
        public virtual string name { get; set; }
        public static implicit operator bool(Object o) => o is not null && !o.destroyed;
        public static Object Instantiate(Object original) => ((GameObject)original).Copy(null, original.name + "(Clone)");
        public static void DestroyImmediate(Object obj) => ((GameObject)obj).Destroy();
    }

    public class GameObject : Object
    {
        readonly List<Component> components = new List<Component>();
        public Transform transform { get; }
        public GameObject gameObject => this;
        public bool activeSelf { get; private set; } = true;
        public bool activeInHierarchy => activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        public GameObject(string name)
        {
            this.name = name;
            transform = (Transform)Attach(new Transform());
            Frames.roots.Add(transform);
        }

        /// <summary>
        /// Only the flag changes here, unlike Unity, which also calls OnEnable or OnDisable on the
        /// object's behaviours.
        /// </summary>
        public void SetActive(bool value) => activeSelf = value;
        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();
        public T AddComponent<T>() where T : Component, new() => (T)Attach(new T());

        public void SendMessage(string methodName, object value = null)
        {
            // A message that no behaviour handles is skipped silently, unlike Unity's default,
            // which logs an error when a message has no receiver.
            foreach (var b in components.OfType<MonoBehaviour>().ToArray()) b.Call(methodName, value);
        }

        /// <summary>Finds an object active in the hierarchy; "a/b" is a "b" whose parent is "a".</summary>
        public static GameObject Find(string name) => Find(Frames.roots, name.Split('/'));

        static GameObject Find(List<Transform> list, string[] path)
        {
            foreach (var t in list)
            {
                if (!t.gameObject.activeSelf) continue;
                var p = t;
                int i = path.Length - 1;
                while (i >= 0 && p != null && p.name == path[i]) { p = p.parent; i--; }
                if (i < 0) return t.gameObject;
                var found = Find(t.children, path);
                if (found != null) return found;
            }
            return null;
        }

        Component Attach(Component c)
        {
            c.gameObject = this;
            components.Add(c);
            if (c is MonoBehaviour b)
            {
                b.started = false;
                Frames.behaviours.Add(b);
                // Awake runs at once even on an inactive object, unlike Unity, which calls it only
                // when the object first becomes active.
                b.Call("Awake");
            }
            return c;
        }

        internal GameObject Copy(Transform parent, string name)
        {
            var copy = new GameObject(name) { activeSelf = activeSelf };
            copy.transform.parent = parent;
            copy.transform.localPosition = transform.localPosition;
            copy.transform.localScale = transform.localScale;
            copy.transform.rotation = transform.rotation;
            foreach (var c in components)
                if (!(c is Transform)) copy.Attach(c.Clone());
            foreach (var child in transform.children.ToArray()) child.gameObject.Copy(copy.transform, child.name);
            return copy;
        }

        internal void Destroy()
        {
            (transform.parent?.children ?? Frames.roots).Remove(transform);
            // Marks the object, its components and all its descendants destroyed without calling
            // OnDestroy, which Unity sends.
            Mark(this);
        }

        static void Mark(GameObject go)
        {
            go.destroyed = true;
            go.components.ForEach(c => c.destroyed = true);
            go.transform.children.ForEach(c => Mark(c.gameObject));
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public override string name { get => gameObject.name; set => gameObject.name = value; }
        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public void SendMessage(string methodName, object value = null) => gameObject.SendMessage(methodName, value);
        internal Component Clone() => (Component)MemberwiseClone();
    }

    public class Transform : Component
    {
        Transform _parent;
        internal readonly List<Transform> children = new List<Transform>();
        internal (float x, float y, float z, float w) rotation = (0, 0, 0, 1);
        public Vector3 localPosition;
        public Vector3 localScale = Vector3.one;

        public Transform parent
        {
            get => _parent;
            // Local position, rotation and scale are kept as they are, unlike Unity's parent
            // setter, which keeps the world position instead.
            set
            {
                (_parent?.children ?? Frames.roots).Remove(this);
                _parent = value;
                (value?.children ?? Frames.roots).Add(this);
            }
        }

        public int childCount => children.Count;
        public Transform GetChild(int index) => children[index];

        /// <summary>A relative path; inactive children are found too.</summary>
        public Transform FindChild(string path)
        {
            var t = this;
            foreach (var n in path.Split('/'))
                if ((t = t.children.Find(c => c.name == n)) == null) break;
            return t;
        }

        /// <summary>Kept as a quaternion (Z, then X, then Y) and read back as Unity gives it.</summary>
        public Vector3 localEulerAngles
        {
            get
            {
                var (x, y, z, w) = rotation;
                float sx = Math.Clamp(-2 * (y * z - w * x), -1, 1);
                return new Vector3(Degrees(MathF.Asin(sx)),
                    Degrees(MathF.Atan2(2 * (x * z + w * y), 1 - 2 * (x * x + y * y))),
                    Degrees(MathF.Atan2(2 * (x * y + w * z), 1 - 2 * (x * x + z * z))));
            }
            set
            {
                float h = MathF.PI / 360;
                float cx = MathF.Cos(value.x * h), sx = MathF.Sin(value.x * h);
                float cy = MathF.Cos(value.y * h), sy = MathF.Sin(value.y * h);
                float cz = MathF.Cos(value.z * h), sz = MathF.Sin(value.z * h);
                rotation = (cy * sx * cz + sy * cx * sz, sy * cx * cz - cy * sx * sz,
                    cy * cx * sz - sy * sx * cz, cy * cx * cz + sy * sx * sz);
            }
        }

        static float Degrees(float radians) => (radians * 180 / MathF.PI % 360 + 360) % 360;
    }

    public class MonoBehaviour : Component
    {
        internal bool started;

        internal object Call(string method, object value = null)
        {
            var m = GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            try
            {
                return m?.Invoke(this, m.GetParameters().Length == 1 ? new[] { value } : null);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException);
                return null;
            }
        }

        public Coroutine StartCoroutine(IEnumerator routine) => Run(routine, null);
        public Coroutine StartCoroutine(string methodName, object value = null) => Run((IEnumerator)Call(methodName, value), methodName);

        public void StopCoroutine(string methodName)
        {
            foreach (var c in Frames.coroutines)
                if (c.owner == this && c.method == methodName) c.done = true;
        }

        public void InvokeRepeating(string methodName, float time, float repeatRate) =>
            Run(Repeat(methodName, time, repeatRate), "Invoke " + methodName);

        public void CancelInvoke(string methodName) => StopCoroutine("Invoke " + methodName);

        IEnumerator Repeat(string methodName, float time, float repeatRate)
        {
            yield return new WaitForSeconds(time);
            while (true)
            {
                Call(methodName);
                yield return new WaitForSeconds(repeatRate);
            }
        }

        Coroutine Run(IEnumerator routine, string method)
        {
            var c = new Coroutine { routine = routine, owner = this, method = method };
            Frames.coroutines.Add(c);
            c.Advance();
            return c;
        }
    }

    public sealed class Coroutine
    {
        internal IEnumerator routine;
        internal MonoBehaviour owner;
        internal string method;
        internal object wait;
        internal float until;
        internal int frame;
        internal bool done;

        internal bool Ready => wait is Coroutine c ? c.done : Time.time >= until - 1e-4f;

        internal void Advance()
        {
            frame = Frames.frame;
            try
            {
                if (!routine.MoveNext()) { done = true; return; }
                wait = routine.Current is IEnumerator nested ? owner.StartCoroutine(nested) : routine.Current;
                until = Time.time + ((wait as WaitForSeconds)?.seconds ?? 0);
            }
            catch (Exception e)
            {
                Debug.LogException(e);
                done = true;
            }
        }
    }

    public class WaitForSeconds
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) => this.seconds = seconds;
    }

    /// <summary>
    /// file:// reads the file; http(s) makes a real GET, done by the next frame. FLIPBOOK_API_URL
    /// sends the code's host to the server stand-in.
    /// </summary>
    public class WWW
    {
        const string ApiHost = "https://api.flipcards.example";
        static readonly HttpClient http = new HttpClient();
        readonly string path, body;
        Texture2D _texture;
        public readonly string error;

        public WWW(string url)
        {
            if (url.StartsWith("file://"))
            {
                path = url.Substring("file://".Length);
                if (!File.Exists(path)) error = "Couldn't open file " + path;
                return;
            }
            var api = Environment.GetEnvironmentVariable("FLIPBOOK_API_URL");
            if (api != null && url.StartsWith(ApiHost)) url = api + url.Substring(ApiHost.Length);
            if (Application.internetReachability == NetworkReachability.NotReachable) { error = "no network"; return; }
            try
            {
                // The request blocks here in the constructor, unlike Unity's WWW, which downloads
                // in the background. A yield on it resumes on the next frame.
                var response = http.GetAsync(url).Result;
                body = response.Content.ReadAsStringAsync().Result;
                if (!response.IsSuccessStatusCode) error = (int)response.StatusCode + " " + response.ReasonPhrase;
            }
            catch (Exception e)
            {
                error = e.GetBaseException().Message;
            }
        }

        public string text => path == null ? body : error == null ? File.ReadAllText(path) : null;
        /// <summary>
        /// Gives the same cached texture on every read, unlike Unity, where each read of texture
        /// makes a new one. Only the image's size is loaded.
        /// </summary>
        public Texture2D texture => path == null || error != null ? null : _texture ??= new Texture2D(path);
    }

    public enum TextureWrapMode { Repeat, Clamp }

    public class Texture2D : Object
    {
        public readonly int width, height;
        public TextureWrapMode wrapMode;

        internal Texture2D(string file)
        {
            name = Path.GetFileNameWithoutExtension(file);
            using var stream = File.OpenRead(file);
            var info = ImageInfo.FromStream(stream).Value;
            width = info.Width;
            height = info.Height;
        }
    }

    public class Material : Object
    {
        public Texture2D mainTexture;
        public Material() { }
        public Material(Material source) => mainTexture = source.mainTexture;
    }

    public class AudioClip : Object
    {
        public float length { get; internal set; }
    }

    /// <summary>Each Play prints one line naming the clip: that is how a run hears its sound.</summary>
    public class AudioSource : MonoBehaviour
    {
        public AudioClip clip;
        public bool loop;
        public float volume = 1;
        float end = -1;
        public bool isPlaying => Time.time < end;

        public void Play()
        {
            end = loop ? float.MaxValue : Time.time + (clip?.length ?? 0);
            Debug.Log("sound: " + clip?.name);
        }

        public void Stop() => end = -1;
    }

    public static class Resources
    {
        /// <summary>Audio clips from the Resources folder shipped beside the program.</summary>
        public static T Load<T>(string path) where T : Object
        {
            // Only .wav files load, always as an AudioClip, so a type that an AudioClip is not
            // gives null. Unity loads any asset type.
            var file = Path.Combine(AppContext.BaseDirectory, "Resources", path + ".wav");
            if (!File.Exists(file)) return null;
            using var reader = new WaveFileReader(file);
            return new AudioClip { name = Path.GetFileName(path), length = (float)reader.TotalTime.TotalSeconds } as T;
        }

        /// <summary>
        /// Does nothing in this stub. Unity frees unused assets and returns an AsyncOperation.
        /// </summary>
        public static void UnloadUnusedAssets() { }
    }

    /// <summary>Kept in a file (FLIPBOOK_PREFS, else PlayerPrefs.txt beside the program).</summary>
    public static class PlayerPrefs
    {
        static string FilePath => Environment.GetEnvironmentVariable("FLIPBOOK_PREFS") ?? Path.Combine(AppContext.BaseDirectory, "PlayerPrefs.txt");

        static Dictionary<string, string> Load() => File.Exists(FilePath)
            ? File.ReadAllLines(FilePath).Select(l => l.Split('=', 2)).ToDictionary(p => p[0], p => p[1])
            : new Dictionary<string, string>();

        public static int GetInt(string key, int defaultValue) => Load().TryGetValue(key, out var v) ? int.Parse(v) : defaultValue;

        /// <summary>
        /// Each call writes the file at once, unlike Unity, which keeps changes in memory until
        /// PlayerPrefs.Save or quitting.
        /// </summary>
        public static void SetInt(string key, int value)
        {
            var prefs = Load();
            prefs[key] = value.ToString();
            File.WriteAllLines(FilePath, prefs.Select(p => p.Key + "=" + p.Value));
        }
    }

    public enum NetworkReachability { NotReachable, ReachableViaLocalAreaNetwork }

    public static class Application
    {
        public static string streamingAssetsPath => Path.Combine(AppContext.BaseDirectory, "StreamingAssets");

        /// <summary>FLIPBOOK_OFFLINE=1 makes the network unreachable.</summary>
        public static NetworkReachability internetReachability =>
            Environment.GetEnvironmentVariable("FLIPBOOK_OFFLINE") == "1" ? NetworkReachability.NotReachable : NetworkReachability.ReachableViaLocalAreaNetwork;
    }

    public static class Screen
    {
        /// <summary>
        /// A fixed height in this stub, unlike Unity, which reports the real screen.
        /// </summary>
        public static int height => 768;
    }

    public static class Time
    {
        /// <summary>
        /// Time rises by 0.02 seconds a frame whatever the real clock says, so 50 frames make one
        /// second. Unity's time follows real time.
        /// </summary>
        public static float time => Frames.frame * Frames.step;
    }

    public static class Input
    {
        /// <summary>
        /// Settable in this stub, unlike Unity's read-only mousePosition, so the host can move the
        /// pointer through it.
        /// </summary>
        public static Vector3 mousePosition { get; set; }
    }

    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);
        public static void LogException(Exception exception) => Console.WriteLine("Exception: " + exception);
    }

    public static class Mathf
    {
        public static float Abs(float f) => Math.Abs(f);
    }

    public class GUILayoutOption { }

    public static class GUILayout
    {
        /// <summary>
        /// Draws nothing and returns the text unchanged, unlike Unity, where it shows an editable
        /// field.
        /// </summary>
        public static string TextField(string text, params GUILayoutOption[] options) => text;
        public static GUILayoutOption Height(float height) => new GUILayoutOption();
    }

    public struct Vector3
    {
        public float x, y, z;
        public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
        public static Vector3 zero => new Vector3(0, 0, 0);
        public static Vector3 one => new Vector3(1, 1, 1);
        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
        public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
        public static Vector3 operator *(Vector3 a, float d) => new Vector3(a.x * d, a.y * d, a.z * d);
        public override string ToString() => $"({x:0.##}, {y:0.##}, {z:0.##})";
    }
}

namespace UnityEngine.UI
{
    public class InputField : MonoBehaviour
    {
        public string text = "";
        /// <summary>
        /// Settable here, unlike Unity's read-only isFocused.
        /// </summary>
        public bool isFocused { get; set; }
        public SubmitEvent onEndEdit = new SubmitEvent();

        public class SubmitEvent
        {
            readonly List<Action<string>> listeners = new List<Action<string>>();
            public void AddListener(Action<string> call) => listeners.Add(call);

            public void Invoke(string value)
            {
                foreach (var l in listeners.ToArray()) l(value);
            }
        }
    }
}
