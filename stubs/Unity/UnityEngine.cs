// Stand-in for the Unity engine (UnityEngine): objects, components, transforms, the frame loop with
// coroutines, math types, textures and audio. Only the members this project calls.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        public string name;
        internal bool destroyed;

        static bool Gone(Object o) => ReferenceEquals(o, null) || o.destroyed;
        public static bool operator ==(Object a, Object b) => Gone(a) && Gone(b) || ReferenceEquals(a, b);
        public static bool operator !=(Object a, Object b) => !(a == b);
        internal Object Clone() => (Object)MemberwiseClone();

        public static GameObject Instantiate(GameObject original, Transform parent)
        {
            var map = new Dictionary<Object, Object>();
            // Components are MemberwiseClone copies, so list and event fields stay shared with the
            // original, and a copied started flag skips Start; Unity gives each copy its own
            // serialized data and starts it.
            GameObject copy = original.Copy(map);
            foreach (var c in map.Values.OfType<Component>())
                for (Type t = c.GetType(); t != typeof(Object); t = t.BaseType)
                    foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                        if (f.GetValue(c) is Object o && map.TryGetValue(o, out var m)) f.SetValue(c, m);
            copy.transform.SetParent(parent);
            foreach (var c in map.Values.OfType<Component>()) Engine.Added(c);
            return copy;
        }

        public static void Destroy(Object obj) => Engine.destroyQueue.Add(obj);
    }

    public class GameObject : Object
    {
        internal List<Component> components = new List<Component>();
        public bool activeSelf { get; private set; } = true;
        public bool activeInHierarchy => activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        public GameObject(string _name)
        {
            name = _name;
            // Every object gets a RectTransform as its first component, where Unity gives non-UI
            // objects a plain Transform; transform relies on that index.
            components.Add(new RectTransform { gameObject = this });
        }

        public Transform transform => (Transform)components[0];
        /// <summary>
        /// Only the flag changes: no OnEnable or OnDisable is called and running coroutines
        /// continue, whereas Unity calls both and stops coroutines on deactivation.
        /// </summary>
        public void SetActive(bool _value) => activeSelf = _value;
        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();
        public T[] GetComponents<T>() => components.OfType<T>().ToArray();
        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type _type)
        {
            var c = (Component)Activator.CreateInstance(_type);
            c.gameObject = this;
            components.Add(c);
            Engine.Added(c);
            return c;
        }

        internal GameObject Copy(Dictionary<Object, Object> _map)
        {
            var go = (GameObject)Clone();
            _map[this] = go;
            go.components = components.Select(c => { var cc = (Component)c.Clone(); cc.gameObject = go; _map[c] = cc; return cc; }).ToList();
            go.transform.children = new List<Transform>();
            foreach (var child in transform.children) child.gameObject.Copy(_map).transform.SetParent(go.transform);
            return go;
        }

        internal void MarkDestroyed()
        {
            destroyed = true;
            foreach (var c in components) { c.destroyed = true; Engine.behaviours.Remove(c as MonoBehaviour); }
            foreach (var child in transform.children) child.gameObject.MarkDestroyed();
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public virtual string Describe() => null;
    }

    public class Behaviour : Component { }

    public class Transform : Component
    {
        internal List<Transform> children = new List<Transform>();
        private Transform parentTransform;
        public Vector3 localPosition;

        public Transform parent { get => parentTransform; set => SetParent(value); }
        public int childCount => children.Count;
        public Transform GetChild(int _index) => children[_index];

        public void SetParent(Transform _parent)
        {
            parentTransform?.children.Remove(this);
            parentTransform = _parent;
            _parent?.children.Add(this);
        }

        internal Vector2 Position() => new Vector2(localPosition.x, localPosition.y) + (parent == null ? new Vector2(0, 0) : parent.Position());
    }

    public class RectTransform : Transform
    {
        public Vector2 sizeDelta;
        public Vector2 anchorMin = new Vector2(0.5f, 0.5f);
        public Vector2 anchorMax = new Vector2(0.5f, 0.5f);

        public Rect rect
        {
            get
            {
                // Only the size is derived, with the pivot fixed at the centre: parent 800x600,
                // anchors 0 to 1 and sizeDelta (-20, -20) give 780x580; a parentless transform
                // counts as zero-sized.
                Rect p = parent is RectTransform r ? r.rect : new Rect(0, 0, 0, 0);
                float w = p.width * (anchorMax.x - anchorMin.x) + sizeDelta.x;
                float h = p.height * (anchorMax.y - anchorMin.y) + sizeDelta.y;
                return new Rect(-w / 2, -h / 2, w, h);
            }
        }
    }

    public class Camera : Component { }

    public static class RectTransformUtility
    {
        public static bool ScreenPointToLocalPointInRectangle(RectTransform _rect, Vector2 _screenPoint, Camera _cam, out Vector2 _localPoint)
        {
            // Subtracts summed localPositions, ignoring camera, scale, anchors and pivot, and
            // always reports success.
            _localPoint = _screenPoint - _rect.Position();
            return true;
        }
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool started;
        private readonly List<Coroutine> coroutines = new List<Coroutine>();

        internal void Call(string _method)
        {
            for (Type t = GetType(); t != typeof(MonoBehaviour); t = t.BaseType)
            {
                var m = t.GetMethod(_method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, Type.EmptyTypes);
                if (m == null) { continue; }
                try { m.Invoke(this, null); } catch (TargetInvocationException e) { Debug.LogException(e.InnerException); }
                return;
            }
        }

        public Coroutine StartCoroutine(IEnumerator _routine)
        {
            if (!gameObject.activeInHierarchy)
            {
                Debug.LogError($"Coroutine couldn't be started because the game object '{gameObject.name}' is inactive!");
                return null;
            }
            var c = new Coroutine { routine = _routine };
            coroutines.Add(c);
            c.Step();
            if (c.done) { coroutines.Remove(c); }
            return c;
        }

        public void StopCoroutine(Coroutine _routine)
        {
            if (_routine == null) { throw new NullReferenceException("routine is null"); }
            _routine.done = true;
            coroutines.Remove(_routine);
        }

        public void StopAllCoroutines()
        {
            foreach (var c in coroutines) c.done = true;
            coroutines.Clear();
        }

        internal void StepCoroutines()
        {
            foreach (var c in coroutines.ToArray())
            {
                if (c.done || c.current is YieldInstruction y && y.Waiting) { continue; }
                c.Step();
                if (c.done) { coroutines.Remove(c); }
            }
        }
    }

    public class YieldInstruction
    {
        internal virtual bool Waiting => false;
    }

    public class Coroutine : YieldInstruction
    {
        internal IEnumerator routine;
        internal object current;
        internal bool done;
        internal override bool Waiting => !done;

        internal void Step()
        {
            try
            {
                if (routine.MoveNext()) { current = routine.Current; } else { done = true; }
            }
            catch (Exception e) { done = true; Debug.LogException(e); }
        }
    }

    public class WaitForFixedUpdate : YieldInstruction { }

    public class WaitForSeconds : YieldInstruction
    {
        private readonly float until;
        public WaitForSeconds(float _seconds) { until = Time.time + _seconds; }
        /// <summary>
        /// The deadline is fixed when the object is built, not when it is yielded as in Unity; the
        /// 0.001 slack absorbs float drift, since fifty 0.02 steps may sum to just under 1.
        /// </summary>
        internal override bool Waiting => Time.time < until - 0.001f;
    }

    public class WaitUntil : YieldInstruction
    {
        private readonly Func<bool> predicate;
        public WaitUntil(Func<bool> _predicate) { predicate = _predicate; }
        internal override bool Waiting => !predicate();
    }

    public class AsyncOperation : YieldInstruction
    {
        public bool isDone { get; internal set; }
        internal override bool Waiting => !isDone;
    }

    // The host's side of the engine: Awake when created (or when a scene has been loaded), Start before the
    // first frame, one coroutine step a frame, Destroy at the end of the frame.
    public static class Engine
    {
        internal static List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        internal static List<Object> destroyQueue = new List<Object>();
        private static List<MonoBehaviour> loading;

        internal static void Added(Component _component)
        {
            if (_component is not MonoBehaviour m) { return; }
            behaviours.Add(m);
            // Awake runs here for every new component, even on an inactive object, while Unity
            // waits until the object is active.
            if (loading != null) { loading.Add(m); } else { m.Call("Awake"); }
        }

        public static void LoadScene(Action _build)
        {
            foreach (var m in behaviours.ToArray()) m.gameObject.MarkDestroyed();
            behaviours.Clear();
            destroyQueue.Clear();
            loading = new List<MonoBehaviour>();
            _build();
            var awake = loading;
            loading = null;
            foreach (var m in awake) m.Call("Awake");
        }

        public static void Frame()
        {
            foreach (var m in behaviours.ToArray())
            {
                // Start runs for every listed behaviour, active or not; no Update is called here,
                // and destruction calls no OnDestroy.
                if (!m.started) { m.started = true; m.Call("Start"); }
            }
            foreach (var m in behaviours.ToArray()) m.StepCoroutines();
            foreach (var o in destroyQueue.ToArray())
            {
                // Only GameObjects are destroyed; Destroy on a component is dropped, unlike Unity,
                // which removes that component.
                if (o is not GameObject go || go.destroyed) { continue; }
                go.transform.SetParent(null);
                go.MarkDestroyed();
            }
            destroyQueue.Clear();
            Time.time += Time.fixedDeltaTime;
        }
    }

    public static class Time
    {
        public static float fixedDeltaTime = 0.02f;
        public static float time;
    }

    public static class Debug
    {
        public static void Log(object _message) => Console.WriteLine(_message);
        public static void LogWarning(object _message) => Console.WriteLine("Warning: " + _message);
        public static void LogError(object _message) => Console.WriteLine("Error: " + _message);
        public static void LogException(Exception _e) => Console.WriteLine("Exception: " + _e);
    }

    public static class Application
    {
        public static string persistentDataPath => Environment.GetEnvironmentVariable("QUIZ_DATA_PATH")
            ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".buzzerquiz");
    }

    public static class Mathf
    {
        public static float Sqrt(float _f) => MathF.Sqrt(_f);
        public static float Pow(float _f, float _p) => MathF.Pow(_f, _p);
        public static float Ceil(float _f) => MathF.Ceiling(_f);
        public static int Clamp(int _value, int _min, int _max) => _value < _min ? _min : _value > _max ? _max : _value;
    }

    public struct Vector2
    {
        public float x, y;
        public Vector2(float _x, float _y) { x = _x; y = _y; }
        public static Vector2 operator +(Vector2 a, Vector2 b) => new Vector2(a.x + b.x, a.y + b.y);
        public static Vector2 operator -(Vector2 a, Vector2 b) => new Vector2(a.x - b.x, a.y - b.y);
        public override string ToString() => $"({x:0.##}; {y:0.##})";
    }

    public struct Vector3
    {
        public float x, y, z;
        public Vector3(float _x, float _y, float _z = 0) { x = _x; y = _y; z = _z; }
    }

    public struct Rect
    {
        public float x, y, width, height;
        public Rect(float _x, float _y, float _width, float _height) { x = _x; y = _y; width = _width; height = _height; }
    }

    public struct Color
    {
        public float r, g, b, a;
        public Color(float _r, float _g, float _b, float _a = 1f) { r = _r; g = _g; b = _b; a = _a; }
        public static Color red => new Color(1, 0, 0);
        public static Color black => new Color(0, 0, 0);
        public override string ToString() => $"RGBA({r:0.000}; {g:0.000}; {b:0.000}; {a:0.000})";
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class SerializeField : Attribute { }

    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
    public class HeaderAttribute : Attribute
    {
        public readonly string header;
        public HeaderAttribute(string _header) { header = _header; }
    }

    public class Texture : Object
    {
        public int width { get; protected set; }
        public int height { get; protected set; }
    }

    public class Texture2D : Texture
    {
        public Texture2D(int _width, int _height) { width = _width; height = _height; }

        public bool LoadImage(byte[] _data)
        {
            try
            {
                // Only the size is kept; the decoded pixels are dropped, while Unity loads them
                // into the texture.
                var image = StbImageSharp.ImageResult.FromMemory(_data);
                width = image.Width;
                height = image.Height;
                return true;
            }
            catch (Exception) { return false; }
        }
    }

    public enum AudioType { MPEG, WAV }

    public class AudioClip : Object
    {
        public int samples { get; private set; }
        public int channels { get; private set; }
        public int frequency { get; private set; }
        public float length => frequency == 0 ? 0 : (float)samples / frequency;
        internal float[] data;

        public static AudioClip Create(string _name, int _lengthSamples, int _channels, int _frequency, bool _stream) =>
            new AudioClip { name = _name, samples = _lengthSamples, channels = _channels, frequency = _frequency };

        public bool SetData(float[] _data, int _offsetSamples)
        {
            // Keeps the caller's array itself and ignores the offset, where Unity copies the
            // samples into the clip.
            data = _data;
            return true;
        }
    }

    // The speaker's stand-in: prints what starts and stops playing.
    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public bool isPlaying { get; private set; }

        public void Play()
        {
            if (clip == null) { return; }
            // isPlaying stays true until Stop, even past the clip's length, unlike Unity.
            isPlaying = true;
            Debug.Log($"[audio] playing {clip.name} ({clip.length:0.##} s)");
        }

        public void Stop()
        {
            if (isPlaying) { Debug.Log($"[audio] stopped {clip.name}"); }
            isPlaying = false;
        }

        public void PlayOneShot(AudioClip _clip) => Debug.Log($"[audio] playing once {_clip.name} ({_clip.length:0.##} s)");
        public override string Describe() => isPlaying ? $"playing {clip.name}" : null;
    }
}

namespace UnityEngine.Events
{
    public class UnityEvent<T>
    {
        private readonly List<Action<T>> listeners = new List<Action<T>>();
        public void AddListener(Action<T> _call) => listeners.Add(_call);
        public void Invoke(T _arg) { foreach (var l in listeners.ToArray()) l(_arg); }
    }
}

namespace UnityEngine.EventSystems
{
    public class BaseEventData { }
}

namespace UnityEngine.SceneManagement
{
    public static class SceneManager
    {
        public static int? requestedScene;
        public static void LoadScene(int _sceneBuildIndex) => requestedScene = _sceneBuildIndex;
    }
}

namespace UnityEngine.InputSystem
{
    public class Mouse
    {
        public static Mouse current { get; } = new Mouse();
        public Vector2Control position { get; } = new Vector2Control();
    }

    public class Vector2Control
    {
        public Vector2 value;
        public Vector2 ReadValue() => value;
    }
}

namespace UnityEngine.Networking
{
    public class UnityWebRequest : IDisposable
    {
        public enum Result { InProgress, Success, ConnectionError, ProtocolError, DataProcessingError }
        public Result result { get; private set; }
        public string error { get; private set; }
        internal string url;
        internal AudioClip clip;

        // Decodes a local mp3 file into a clip (NLayer).
        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            // Runs synchronously and decodes only mp3, whatever AudioType was asked for; Unity's
            // request completes asynchronously.
            string path = url.StartsWith("file://") ? url.Substring(7) : url;
            if (!File.Exists(path))
            {
                result = Result.ConnectionError;
                error = "Cannot connect to destination host: " + path;
                return new UnityWebRequestAsyncOperation { isDone = true };
            }
            try
            {
                using var mp3 = new NLayer.MpegFile(path);
                var samples = new List<float>();
                float[] buffer = new float[4096];
                for (int n; (n = mp3.ReadSamples(buffer, 0, buffer.Length)) > 0;) samples.AddRange(buffer.Take(n));
                clip = AudioClip.Create(Path.GetFileNameWithoutExtension(path), samples.Count / mp3.Channels, mp3.Channels, mp3.SampleRate, false);
                clip.SetData(samples.ToArray(), 0);
                result = Result.Success;
            }
            catch (InvalidDataException e)
            {
                result = Result.DataProcessingError;
                error = "Error while decoding audio: " + e.Message;
            }
            return new UnityWebRequestAsyncOperation { isDone = true };
        }

        public void Dispose() { }
    }

    public class UnityWebRequestAsyncOperation : AsyncOperation { }

    public static class UnityWebRequestMultimedia
    {
        public static UnityWebRequest GetAudioClip(string _uri, AudioType _audioType) => new UnityWebRequest { url = _uri };
    }

    public static class DownloadHandlerAudioClip
    {
        public static AudioClip GetContent(UnityWebRequest _www) => _www.clip;
    }
}
