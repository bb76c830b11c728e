// Stand-in for the Unity engine (UnityEngine): a small working replacement holding only the members
// that the game's scripts call, written for this project from those calls. Not Unity's code.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

namespace UnityEngine
{
    /// <summary>
    /// Base of every engine object. A destroyed object compares equal to null, as in Unity.
    /// </summary>
    public class Object
    {
        private string objectName;
        internal bool destroyed;

        public virtual string name { get => objectName; set => objectName = value; }

        private static bool IsNull(Object o) => ReferenceEquals(o, null) || o.destroyed;

        public static bool operator ==(Object a, Object b)
        {
            bool aNull = IsNull(a), bNull = IsNull(b);
            if (aNull || bNull) return aNull && bNull;
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) => !(a == b);
        public static implicit operator bool(Object o) => !IsNull(o);

        /// <summary>
        /// Destruction takes effect at the end of the current frame, when OnDestroy runs.
        /// </summary>
        public static void Destroy(Object obj) => EngineHost.Destroy(obj);

        public static T[] FindObjectsByType<T>(FindObjectsInactive findObjectsInactive, FindObjectsSortMode sortMode) where T : Object
            => EngineHost.FindObjects<T>(findObjectsInactive == FindObjectsInactive.Include);

        /// <summary>
        /// Gives the bare name; Unity's Object.ToString adds the type in brackets after it.
        /// </summary>
        public override string ToString() => name;
    }

    public enum FindObjectsInactive { Exclude, Include }
    /// <summary>
    /// Only None is defined here; Unity also offers InstanceID sorting.
    /// </summary>
    public enum FindObjectsSortMode { None }

    /// <summary>
    /// A named node of the scene with its components and an active flag.
    /// </summary>
    public sealed class GameObject : Object
    {
        private readonly List<Component> components = new List<Component>();
        internal bool isActive = true;

        public Transform transform { get; }
        public bool activeSelf => isActive;
        public bool activeInHierarchy => isActive && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        /// <summary>
        /// Passing typeof(RectTransform) gives the object a RectTransform, as a UI object has.
        /// </summary>
        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            transform = components.Contains(typeof(RectTransform)) ? new RectTransform() : new Transform();
            transform.Attach(this);
            this.components.Add(transform);
            EngineHost.Register(this);
            foreach (var type in components)
            {
                if (!typeof(Transform).IsAssignableFrom(type)) AddComponent(type);
            }
        }

        internal IReadOnlyList<Component> Components => components;

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type type)
        {
            var component = (Component)Activator.CreateInstance(type, true);
            component.Attach(this);
            components.Add(component);
            EngineHost.ComponentAdded(component);
            return component;
        }

        /// <summary>
        /// A component removed by Destroy stays in the list with its destroyed flag set, so this
        /// can still return it, though it compares equal to null; in Unity it is gone once the
        /// frame ends.
        /// </summary>
        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();

        public T[] GetComponents<T>() => components.OfType<T>().ToArray();

        public T GetComponentInChildren<T>(bool includeInactive = false) => GetComponentsInChildren<T>(includeInactive).FirstOrDefault();

        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            var found = new List<T>();
            Collect(this, includeInactive, found);
            return found.ToArray();
        }

        private static void Collect<T>(GameObject go, bool includeInactive, List<T> found)
        {
            if (!includeInactive && !go.activeInHierarchy) return;
            found.AddRange(go.components.OfType<T>());
            foreach (var child in go.transform.Children) Collect(child.gameObject, includeInactive, found);
        }

        public T GetComponentInParent<T>()
        {
            for (var t = transform; t != null; t = t.parent)
            {
                var c = t.gameObject.GetComponent<T>();
                if (c != null) return c;
            }
            return default;
        }

        /// <summary>
        /// Reactivating runs Awake only on scripts that never had it and never calls OnEnable;
        /// Unity calls OnEnable on each enabled script whenever its object becomes active.
        /// </summary>
        public void SetActive(bool value) => EngineHost.SetActive(this, value);
    }

    /// <summary>
    /// Anything attached to a GameObject.
    /// </summary>
    public class Component : Object
    {
        public GameObject gameObject { get; private set; }
        public Transform transform => gameObject.transform;

        internal void Attach(GameObject owner) => gameObject = owner;

        public override string name { get => gameObject.name; set => gameObject.name = value; }

        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public T[] GetComponents<T>() => gameObject.GetComponents<T>();
        public T GetComponentInChildren<T>(bool includeInactive = false) => gameObject.GetComponentInChildren<T>(includeInactive);
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => gameObject.GetComponentsInChildren<T>(includeInactive);
        public T GetComponentInParent<T>() => gameObject.GetComponentInParent<T>();
    }

    /// <summary>
    /// Position, rotation and scale, plus the parent and children that make the hierarchy.
    /// </summary>
    public class Transform : Component
    {
        private Transform parentTransform;
        private readonly List<Transform> children = new List<Transform>();

        /// <summary>
        /// A plain stored value that ignores the parent, and localRotation just aliases rotation;
        /// in Unity position and rotation are world values derived from the parent chain.
        /// </summary>
        public Vector3 position { get; set; }
        public Vector3 localScale { get; set; } = Vector3.one;
        public Quaternion rotation { get; set; } = Quaternion.identity;
        public Quaternion localRotation { get => rotation; set => rotation = value; }

        public Transform parent { get => parentTransform; set => SetParent(value); }
        internal IReadOnlyList<Transform> Children => children;
        public int childCount => children.Count;
        public Transform GetChild(int index) => children[index];

        public void SetParent(Transform newParent)
        {
            parentTransform?.children.Remove(this);
            parentTransform = newParent;
            newParent?.children.Add(this);
        }
    }

    /// <summary>
    /// The transform of a UI object: an anchored position and a size.
    /// </summary>
    public class RectTransform : Transform
    {
        public Vector2 anchoredPosition { get; set; }
        public Vector2 sizeDelta { get; set; } = new Vector2(100f, 100f);
        /// <summary>
        /// Centred on the object as if the pivot were always the middle; Unity places the rect by
        /// the pivot.
        /// </summary>
        public Rect rect => new Rect(-sizeDelta.x / 2f, -sizeDelta.y / 2f, sizeDelta.x, sizeDelta.y);
    }

    public class Behaviour : Component
    {
        /// <summary>
        /// A plain flag: changing it calls neither OnEnable nor OnDisable, which Unity calls on a
        /// script.
        /// </summary>
        public bool enabled { get; set; } = true;
    }

    /// <summary>
    /// A script; EngineHost calls the lifecycle methods it declares (Awake, Start, FixedUpdate,
    /// OnDisable, OnDestroy).
    /// </summary>
    public class MonoBehaviour : Behaviour
    {
        internal bool awoken;
        internal bool started;
    }

    public class ScriptableObject : Object
    {
        /// <summary>
        /// Unlike Unity, no Awake or OnEnable is called on the new instance.
        /// </summary>
        public static T CreateInstance<T>() where T : ScriptableObject
        {
            var instance = (T)Activator.CreateInstance(typeof(T), true);
            instance.name = typeof(T).Name;
            return instance;
        }
    }

    public static class Time
    {
        public static float deltaTime { get; internal set; }
        public static float unscaledDeltaTime { get; internal set; }
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static float timeScale { get; set; } = 1f;
    }

    /// <summary>
    /// Seeded xorshift generator; value covers 0 to 1 with both ends included.
    /// </summary>
    public static class Random
    {
        private static uint x, y, z, w;

        static Random() => InitState(Environment.TickCount);

        public static void InitState(int seed)
        {
            uint state = (uint)seed;
            x = Mix(ref state);
            y = Mix(ref state);
            z = Mix(ref state);
            w = Mix(ref state) | 1u;
        }

        // Spreads the seed's bits over the whole state.
        private static uint Mix(ref uint state)
        {
            uint m = state += 0x9E3779B9u;
            m = (m ^ (m >> 16)) * 0x85EBCA6Bu;
            m = (m ^ (m >> 13)) * 0xC2B2AE35u;
            return m ^ (m >> 16);
        }

        private static uint Next()
        {
            uint t = x ^ (x << 11);
            x = y; y = z; z = w;
            return w = w ^ (w >> 19) ^ t ^ (t >> 8);
        }

        public static float value => (Next() & 0x7FFFFFu) / (float)0x7FFFFF;

        /// <summary>
        /// The max is excluded.
        /// </summary>
        public static int Range(int minInclusive, int maxExclusive)
            => maxExclusive <= minInclusive ? minInclusive : minInclusive + (int)(Next() % (uint)(maxExclusive - minInclusive));
    }

    public static class Mathf
    {
        public static float Max(float a, float b) => a > b ? a : b;
        public static int Max(int a, int b) => a > b ? a : b;
        public static float Min(float a, float b) => a < b ? a : b;
        public static int Min(int a, int b) => a < b ? a : b;
        public static float Clamp01(float value) => value < 0f ? 0f : value > 1f ? 1f : value;
        public static float Lerp(float a, float b, float t) => a + (b - a) * Clamp01(t);
        public static float LerpUnclamped(float a, float b, float t) => a + (b - a) * t;
        public static int RoundToInt(float f) => (int)Math.Round(f, MidpointRounding.ToEven);
    }

    public struct Vector2
    {
        public float x, y;
        public Vector2(float x, float y) { this.x = x; this.y = y; }
        public static Vector2 zero => new Vector2(0f, 0f);
        public static Vector2 up => new Vector2(0f, 1f);
        public static Vector2 down => new Vector2(0f, -1f);
        public static Vector2 left => new Vector2(-1f, 0f);
        public static Vector2 right => new Vector2(1f, 0f);
        public static Vector2 operator +(Vector2 a, Vector2 b) => new Vector2(a.x + b.x, a.y + b.y);
        public static Vector2 operator -(Vector2 a, Vector2 b) => new Vector2(a.x - b.x, a.y - b.y);
        public static Vector2 operator *(Vector2 a, float d) => new Vector2(a.x * d, a.y * d);
        /// <summary>
        /// Exact comparison of each part; Unity's == treats vectors that differ by a tiny amount as
        /// equal.
        /// </summary>
        public static bool operator ==(Vector2 a, Vector2 b) => a.x == b.x && a.y == b.y;
        public static bool operator !=(Vector2 a, Vector2 b) => !(a == b);
        public override bool Equals(object other) => other is Vector2 v && v == this;
        public override int GetHashCode() => HashCode.Combine(x, y);
        public static Vector2 LerpUnclamped(Vector2 a, Vector2 b, float t) => a + (b - a) * t;
        public override string ToString() => string.Format(CultureInfo.InvariantCulture, "({0:F2}, {1:F2})", x, y);
    }

    public struct Vector3
    {
        public float x, y, z;
        public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
        public static Vector3 zero => new Vector3(0f, 0f, 0f);
        public static Vector3 one => new Vector3(1f, 1f, 1f);
        public static Vector3 up => new Vector3(0f, 1f, 0f);
        public static Vector3 down => new Vector3(0f, -1f, 0f);
        public static Vector3 left => new Vector3(-1f, 0f, 0f);
        public static Vector3 right => new Vector3(1f, 0f, 0f);
        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
        public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
        public static Vector3 operator *(Vector3 a, float d) => new Vector3(a.x * d, a.y * d, a.z * d);
        public static Vector3 operator /(Vector3 a, float d) => new Vector3(a.x / d, a.y / d, a.z / d);
        /// <summary>
        /// Exact comparison, unlike Unity's approximate ==.
        /// </summary>
        public static bool operator ==(Vector3 a, Vector3 b) => a.x == b.x && a.y == b.y && a.z == b.z;
        public static bool operator !=(Vector3 a, Vector3 b) => !(a == b);
        public override bool Equals(object other) => other is Vector3 v && v == this;
        public override int GetHashCode() => HashCode.Combine(x, y, z);
        public static Vector3 Lerp(Vector3 a, Vector3 b, float t) => LerpUnclamped(a, b, Mathf.Clamp01(t));
        public static Vector3 LerpUnclamped(Vector3 a, Vector3 b, float t) => a + (b - a) * t;
        public override string ToString() => string.Format(CultureInfo.InvariantCulture, "({0:F2}, {1:F2}, {2:F2})", x, y, z);
    }

    /// <summary>
    /// Kept as Euler angles in degrees, which is all the game reads and writes.
    /// </summary>
    public struct Quaternion
    {
        /// <summary>
        /// Returned exactly as set, so Euler(0, 0, -90) reads back as -90 here, where Unity would
        /// give 270.
        /// </summary>
        public Vector3 eulerAngles;
        public static Quaternion identity => default;
        public static Quaternion Euler(Vector3 euler) => new Quaternion { eulerAngles = euler };
    }

    public struct Color
    {
        public float r, g, b, a;
        public Color(float r, float g, float b, float a = 1f) { this.r = r; this.g = g; this.b = b; this.a = a; }
        public static Color white => new Color(1f, 1f, 1f, 1f);
        public static Color red => new Color(1f, 0f, 0f, 1f);
        public static Color LerpUnclamped(Color x, Color y, float t)
            => new Color(x.r + (y.r - x.r) * t, x.g + (y.g - x.g) * t, x.b + (y.b - x.b) * t, x.a + (y.a - x.a) * t);
        public override string ToString() => string.Format(CultureInfo.InvariantCulture, "RGBA({0:F2}, {1:F2}, {2:F2}, {3:F2})", r, g, b, a);
    }

    public struct Rect
    {
        public float x, y, width, height;
        public Rect(float x, float y, float width, float height) { this.x = x; this.y = y; this.width = width; this.height = height; }
    }

    /// <summary>
    /// Writes to the console, leaving out the colour tags that Unity's console would render.
    /// </summary>
    public static class Debug
    {
        private static string Plain(object message) => Regex.Replace(message?.ToString() ?? "Null", "</?color[^>]*>", "");
        public static void Log(object message) => Console.WriteLine(Plain(message));
        public static void LogWarning(object message) => Console.WriteLine("Warning: " + Plain(message));
        public static void LogError(object message) => Console.WriteLine("Error: " + Plain(message));
        public static void LogException(Exception exception) => Console.WriteLine("Exception: " + exception);
    }

    /// <summary>
    /// Preferences kept in a text file of key=value lines, so they survive a restart.
    /// </summary>
    public static class PlayerPrefs
    {
        private static string filePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "unity-prefs", "PlayerPrefs.txt");
        private static Dictionary<string, string> values;

        /// <summary>
        /// Stand-in only: where the preferences file lives. Setting it drops what was loaded.
        /// </summary>
        public static string FilePath { get => filePath; set { filePath = value; values = null; } }

        private static Dictionary<string, string> Values
        {
            get
            {
                if (values != null) return values;
                values = new Dictionary<string, string>();
                if (!File.Exists(filePath)) return values;
                foreach (var line in File.ReadAllLines(filePath))
                {
                    int split = line.IndexOf('=');
                    if (split > 0) values[line.Substring(0, split)] = line.Substring(split + 1);
                }
                return values;
            }
        }

        public static float GetFloat(string key, float defaultValue = 0f)
            => Values.TryGetValue(key, out var text) && float.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out var value) ? value : defaultValue;

        public static void SetFloat(string key, float value) => Values[key] = value.ToString("R", CultureInfo.InvariantCulture);

        /// <summary>
        /// Nothing reaches the file unless this is called; Unity also writes preferences when the
        /// application quits.
        /// </summary>
        public static void Save()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(filePath)));
            File.WriteAllLines(filePath, Values.Select(kv => kv.Key + "=" + kv.Value));
        }
    }

    public static class Application
    {
        /// <summary>
        /// Ends the host's frame loop.
        /// </summary>
        public static void Quit() => EngineHost.QuitRequested = true;
    }

    public static class Screen
    {
        /// <summary>
        /// Fixed at 1920 by 1080 whatever the display; Unity reports the real size.
        /// </summary>
        public static int width => 1920;
        public static int height => 1080;
    }

    public class Camera : Behaviour
    {
        public float fieldOfView { get; set; } = 60f;

        /// <summary>
        /// The first enabled camera of the scene.
        /// </summary>
        public static Camera main => EngineHost.FindObjects<Camera>(false).FirstOrDefault(c => c.enabled);
    }

    /// <summary>
    /// Blank art: a named texture with nothing drawn in it.
    /// </summary>
    public class Texture : Object { }

    public class Texture2D : Texture
    {
        /// <summary>
        /// The size is dropped, so the texture keeps no width or height; Unity's does.
        /// </summary>
        public Texture2D(int width, int height) { }
    }

    /// <summary>
    /// Blank art placeholder.
    /// </summary>
    public sealed class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        /// <summary>
        /// rect and pivot are ignored; the sprite just wraps the texture.
        /// </summary>
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) => new Sprite { texture = texture, name = texture?.name };
    }

    /// <summary>
    /// Blank sound placeholder: a name and a length, no samples.
    /// </summary>
    public sealed class AudioClip : Object
    {
        /// <summary>
        /// Only the name is kept; length, channels, frequency and stream are dropped, whereas
        /// Unity's clip keeps them.
        /// </summary>
        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
            => new AudioClip { name = name };
    }

    public class Material : Object
    {
        private readonly Dictionary<string, Texture> textures = new Dictionary<string, Texture>();
        public void SetTexture(string name, Texture value) => textures[name] = value;
        public Texture GetTexture(string name) => textures.TryGetValue(name, out var t) ? t : null;
    }

    public class Renderer : Component
    {
        private Material ownMaterial;
        public Material material { get => ownMaterial ??= new Material { name = name + " (Instance)" }; set => ownMaterial = value; }
    }

    public class SpriteRenderer : Renderer
    {
        public Sprite sprite { get; set; }
        public Color color { get; set; } = Color.white;
    }

    /// <summary>
    /// Plays nothing aloud; it records the clip it was told to play and its volume.
    /// </summary>
    public class AudioSource : Behaviour
    {
        public AudioClip clip { get; set; }
        public float volume { get; set; } = 1f;
        public bool isPlaying { get; private set; }
        /// <summary>
        /// isPlaying stays true until Stop, since there is no clip length to end it; in Unity it
        /// turns false when the clip finishes.
        /// </summary>
        public void Play() => isPlaying = clip != null;
        public void Stop() => isPlaying = false;
    }

    public enum ParticleSystemStopBehavior { StopEmittingAndClear, StopEmitting }

    /// <summary>
    /// Emits nothing visible; it keeps the settings the game gives it and whether it plays.
    /// </summary>
    public class ParticleSystem : Component
    {
        public class MainModule
        {
            public Color startColor { get; set; } = Color.white;
            public float simulationSpeed { get; set; } = 1f;
        }

        public class EmissionModule
        {
            public float rateOverTime { get; set; } = 10f;
        }

        public class TextureSheetAnimationModule
        {
            private readonly Dictionary<int, Sprite> sprites = new Dictionary<int, Sprite>();
            public bool enabled { get; set; }
            public void SetSprite(int index, Sprite sprite) => sprites[index] = sprite;
        }

        public MainModule main { get; } = new MainModule();
        public EmissionModule emission { get; } = new EmissionModule();
        public TextureSheetAnimationModule textureSheetAnimation { get; } = new TextureSheetAnimationModule();
        public bool isPlaying { get; private set; }

        /// <summary>
        /// withChildren and stopBehavior are ignored; only the flag changes.
        /// </summary>
        public void Play(bool withChildren = true) => isPlaying = true;
        public void Stop(bool withChildren = true, ParticleSystemStopBehavior stopBehavior = ParticleSystemStopBehavior.StopEmitting) => isPlaying = false;
    }

    public class ParticleSystemRenderer : Renderer { }

    public class CanvasGroup : Behaviour
    {
        public float alpha { get; set; } = 1f;
        public bool interactable { get; set; } = true;
        public bool blocksRaycasts { get; set; } = true;
    }

    public class Canvas : Behaviour { }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute { }

    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
    public class HeaderAttribute : Attribute
    {
        public readonly string header;
        public HeaderAttribute(string header) => this.header = header;
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class TooltipAttribute : Attribute
    {
        public readonly string tooltip;
        public TooltipAttribute(string tooltip) => this.tooltip = tooltip;
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class TextAreaAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class CreateAssetMenuAttribute : Attribute
    {
        public string fileName { get; set; }
        public string menuName { get; set; }
    }
}
