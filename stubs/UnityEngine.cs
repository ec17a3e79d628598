// Stand-in for the Unity engine, which can't be had here: the UnityEngine members that src/ calls,
// and the engine's part (Engine: the scene of GameObjects and the frame step). Nothing is drawn,
// heard or filmed; the state is kept for the example and the tests to read. Images are decoded
// with StbImageSharp. Cameras and displays are what the host attached: none unless it sets them.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using StbImageSharp;

namespace UnityEngine
{
    /// <summary>
    /// The engine's part: the scene, which is global as in the engine, and the frame step.
    /// </summary>
    public static class Engine
    {
        internal static readonly List<GameObject> scene = new List<GameObject>();
        static readonly List<IEnumerator> coroutines = new List<IEnumerator>();

        public static IReadOnlyList<GameObject> objects => scene;

        public static void Reset()
        {
            scene.Clear();
            coroutines.Clear();
            Time.time = 0;
        }

        /// <summary>
        /// One frame at the given time: the coroutines started before it go on, then each script
        /// gets Start before its first Update, and Update. A script's exception is logged.
        /// </summary>
        public static void Step(float time)
        {
            Time.time = time;
            foreach (IEnumerator routine in coroutines.ToArray())
            {
                bool more = false;
                try
                {
                    more = routine.MoveNext();
                }
                catch (Exception e)
                {
                    Debug.Log(e);
                }
                if (!more)
                {
                    coroutines.Remove(routine);
                }
            }
            foreach (GameObject gameObject in scene.ToArray())
            {
                foreach (MonoBehaviour script in gameObject.components.OfType<MonoBehaviour>().ToArray())
                {
                    if (!script.started)
                    {
                        script.started = true;
                        Call(script, "Start");
                    }
                    Call(script, "Update");
                }
            }
        }

        // As in the engine, a coroutine runs at once up to its first yield.
        internal static void StartCoroutine(IEnumerator routine)
        {
            if (routine.MoveNext())
            {
                coroutines.Add(routine);
            }
        }

        internal static void Call(MonoBehaviour script, string message)
        {
            MethodInfo method = script.GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            try
            {
                method?.Invoke(script, null);
            }
            catch (TargetInvocationException e)
            {
                Debug.Log(e.InnerException);
            }
        }
    }

    public class Object
    {
        bool destroyed;

        public string name { get; set; }

        /// <summary>A destroyed object equals null, as in the engine.</summary>
        public static void Destroy(Object obj)
        {
            if (obj is not null)
            {
                obj.destroyed = true;
            }
            if (obj is GameObject gameObject)
            {
                Engine.scene.Remove(gameObject);
            }
        }

        public static bool operator ==(Object a, Object b) => ReferenceEquals(a?.destroyed == true ? null : a, b?.destroyed == true ? null : b);

        public static bool operator !=(Object a, Object b) => !(a == b);

        public override bool Equals(object other) => ReferenceEquals(this, other);

        public override int GetHashCode() => base.GetHashCode();
    }

    public class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();

        public Transform transform { get; } = new Transform();

        public GameObject(string name)
        {
            this.name = name;
            Engine.scene.Add(this);
        }

        public static GameObject Find(string name) => Engine.scene.Find(gameObject => gameObject.name == name);

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type type)
        {
            Component component = (Component)Activator.CreateInstance(type);
            component.gameObject = this;
            components.Add(component);
            if (component is MonoBehaviour script)
            {
                Engine.Call(script, "Awake");
            }
            return component;
        }

        public T GetComponent<T>() where T : Component => components.OfType<T>().FirstOrDefault();
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }

        public T GetComponent<T>() where T : Component => gameObject.GetComponent<T>();
    }

    public class MonoBehaviour : Component
    {
        internal bool started;

        public void StartCoroutine(IEnumerator routine) => Engine.StartCoroutine(routine);
    }

    public class SerializeField : Attribute
    {
    }

    public class Transform
    {
        public Vector3 position { get; set; }
        public Vector3 localScale { get; set; } = new Vector3(1, 1, 1);
    }

    public record struct Vector3(float x, float y, float z);

    public record struct Vector2Int(int x, int y);

    public static class Time
    {
        public static float time { get; internal set; }
    }

    public static class Mathf
    {
        public static int FloorToInt(float f) => (int)Math.Floor(f);
    }

    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);
    }

    public class Renderer : Component
    {
        public bool enabled { get; set; } = true;
        public Material material { get; } = new Material();
    }

    public class Material
    {
        public Texture mainTexture { get; set; }
    }

    public class Texture : Object
    {
    }

    public class Texture2D : Texture
    {
        public int width { get; private set; }
        public int height { get; private set; }

        public Texture2D(int width, int height)
        {
            this.width = width;
            this.height = height;
        }

        /// <summary>Decodes PNG or JPEG data and takes its size; false when it can't.</summary>
        public bool LoadImage(byte[] data)
        {
            try
            {
                ImageResult image = ImageResult.FromMemory(data);
                width = image.Width;
                height = image.Height;
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }

    public struct WebCamDevice
    {
        public string name { get; set; }
    }

    public class WebCamTexture : Texture
    {
        /// <summary>The cameras that the host attached.</summary>
        public static WebCamDevice[] devices { get; set; } = new WebCamDevice[0];

        public string deviceName { get; }
        public int requestedWidth { get; }
        public int requestedHeight { get; }
        public float requestedFPS { get; }
        public bool isPlaying { get; private set; }

        public WebCamTexture(string deviceName, int requestedWidth, int requestedHeight, int requestedFPS)
        {
            this.deviceName = deviceName;
            this.requestedWidth = requestedWidth;
            this.requestedHeight = requestedHeight;
            this.requestedFPS = requestedFPS;
        }

        public void Play() => isPlaying = true;
    }

    public struct DisplayInfo
    {
        public string name;
        public int width;
        public int height;
    }

    public class AsyncOperation
    {
    }

    public static class Screen
    {
        /// <summary>The displays that the host attached.</summary>
        public static List<DisplayInfo> displayLayout { get; set; } = new List<DisplayInfo>();

        public static DisplayInfo mainWindowDisplayInfo { get; private set; }
        public static Vector2Int mainWindowPosition { get; private set; }

        public static void GetDisplayLayout(List<DisplayInfo> layout)
        {
            layout.Clear();
            layout.AddRange(displayLayout);
        }

        public static AsyncOperation MoveMainWindowTo(ref DisplayInfo display, Vector2Int position)
        {
            mainWindowDisplayInfo = display;
            mainWindowPosition = position;
            return new AsyncOperation();
        }
    }

    public class Animator : Component
    {
        public RuntimeAnimatorController runtimeAnimatorController { get; set; }
        public bool applyRootMotion { get; set; }

        /// <summary>The state last played, which the renderer would show.</summary>
        public string state { get; private set; }

        public void Play(string stateName) => state = stateName;
    }

    public class RuntimeAnimatorController : Object
    {
    }

    public class AnimatorOverrideController : RuntimeAnimatorController
    {
    }

    public enum AudioType
    {
        MPEG,
        WAV
    }

    public enum AudioDataLoadState
    {
        Loaded,
        Failed
    }

    public class AudioClip : Object
    {
        public float length { get; internal set; }
        public AudioDataLoadState loadState { get; internal set; }
    }

    /// <summary>Plays nothing aloud: a clip plays from Play at Time.time for its length.</summary>
    public class AudioSource : Component
    {
        bool playing;
        float startTime;

        public AudioClip clip { get; set; }
        public bool isPlaying => playing && Time.time - startTime < clip.length;
        public float time => isPlaying ? Time.time - startTime : 0;

        public void Play()
        {
            playing = clip != null;
            startTime = Time.time;
        }

        public void Stop() => playing = false;
    }
}
