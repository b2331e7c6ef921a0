// Stand-in for the Unity engine (not Unity's code): static services (Time, Input, Application,
// Screen, Debug, QualitySettings), their enums, and the script attributes.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>Simulated time: every frame advances by 1/60 s times timeScale.</summary>
    public static class Time
    {
        /// <summary>
        /// Every frame counts as exactly 1/60 s, so deltaTime, time and unscaledDeltaTime are fixed
        /// steps. Unity measures the real duration of each frame.
        /// </summary>
        internal const double FrameSeconds = 1.0 / 60.0;
        internal static double timeValue;
        internal static double unscaledTimeValue;
        static double levelLoadTime;
        static float delta;
        static float scale = 1f;
        static int frames;

        public static float time => (float)timeValue;
        public static float deltaTime => delta;
        public static float unscaledDeltaTime => (float)FrameSeconds;
        public static float timeSinceLevelLoad => (float)(timeValue - levelLoadTime);
        public static int frameCount => frames;

        public static float timeScale
        {
            get => scale;
            set => scale = value < 0f ? 0f : value;
        }

        internal static void Advance()
        {
            frames++;
            double step = FrameSeconds * scale;
            delta = (float)step;
            timeValue += step;
            unscaledTimeValue += FrameSeconds;
        }

        internal static void LevelLoaded() => levelLoadTime = timeValue;

        internal static void Reset()
        {
            timeValue = 0;
            unscaledTimeValue = 0;
            levelLoadTime = 0;
            delta = 0f;
            scale = 1f;
            frames = 0;
        }
    }

    /// <summary>
    /// Only Began is defined. Unity's TouchPhase also has Moved, Stationary, Ended and Canceled.
    /// </summary>
    public enum TouchPhase { Began }

    public struct Touch
    {
        public Vector2 position { get; set; }
        public TouchPhase phase { get; set; }
    }

    /// <summary>
    /// Only two keys, numbered 0 and 1. Unity's KeyCode has many more, with Escape at 27 and S at
    /// 115, so int casts give other values than in Unity.
    /// </summary>
    public enum KeyCode { Escape, S }

    /// <summary>Input driven by what the host queued (EngineHost.Click, EngineHost.PressKey); there are never touches.</summary>
    public static class Input
    {
        struct FrameInput
        {
            public bool down, hasPosition;
            public Vector2 position;
            public KeyCode? key;
        }

        static readonly Queue<FrameInput> queued = new Queue<FrameInput>();
        static FrameInput current;
        static Vector3 mouse;

        public static int touchCount => 0;
        public static Touch GetTouch(int index) => throw new ArgumentException("Index out of bounds.");

        public static Vector3 mousePosition => mouse;
        public static bool GetMouseButtonDown(int button) => button == 0 && current.down;
        public static bool GetKeyDown(KeyCode key) => current.key == key;

        internal static void QueueClick(Vector2 position)
        {
            queued.Enqueue(new FrameInput { down = true, hasPosition = true, position = position });
            queued.Enqueue(new FrameInput { hasPosition = true, position = position });
        }

        internal static void QueueKey(KeyCode key) => queued.Enqueue(new FrameInput { key = key });

        internal static void BeginFrame()
        {
            current = queued.Count > 0 ? queued.Dequeue() : default;
            if (current.hasPosition) mouse = current.position;
        }

        internal static void Reset()
        {
            queued.Clear();
            current = default;
            mouse = Vector3.zero;
        }
    }

    public enum RuntimePlatform { OSXPlayer, IPhonePlayer, Android }

    /// <summary>
    /// Unity's enum also has ReachableViaCarrierDataNetwork, and ReachableViaLocalAreaNetwork is 2
    /// there but 1 here.
    /// </summary>
    public enum NetworkReachability { NotReachable, ReachableViaLocalAreaNetwork }

    /// <summary>Fixed answers of an Android player, version 1.0.0.</summary>
    public static class Application
    {
        public static string version => "1.0.0";
        public static RuntimePlatform platform => RuntimePlatform.Android;
        public static bool isEditor => false;
        public static bool isPlaying => true;
        public static int targetFrameRate { get; set; } = -1;
        public static NetworkReachability internetReachability => NetworkReachability.ReachableViaLocalAreaNetwork;

        public static void OpenURL(string url) => Debug.Log("OpenURL: " + url);

        /// <summary>
        /// Does nothing and writes no file.
        /// </summary>
        public static void CaptureScreenshot(string filename) { }
    }

    public static class Screen
    {
        public static int height => 1024;
    }

    public static class QualitySettings
    {
        public static int vSyncCount { get; set; }
    }

    /// <summary>Log lines on standard output; warnings and errors carry a prefix.</summary>
    public static class Debug
    {
        public static void Log(object message) => Write("", message);
        public static void LogWarning(object message) => Write("[Warning] ", message);
        public static void LogError(object message) => Write("[Error] ", message);

        static void Write(string prefix, object message) => Console.Out.WriteLine(prefix + (message == null ? "Null" : message.ToString()));
    }

    // ---- attributes -------------------------------------------------------------------------

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute { }

    [AttributeUsage(AttributeTargets.Field, Inherited = true, AllowMultiple = false)]
    public abstract class PropertyAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.Field, Inherited = true, AllowMultiple = false)]
    public sealed class RangeAttribute : PropertyAttribute
    {
        /// <summary>
        /// The bounds are discarded, while Unity keeps them in public min and max fields.
        /// HeaderAttribute and TooltipAttribute below likewise drop their text, which Unity stores
        /// in header and tooltip.
        /// </summary>
        public RangeAttribute(float min, float max) { }
    }

    [AttributeUsage(AttributeTargets.Field, Inherited = true, AllowMultiple = true)]
    public class HeaderAttribute : PropertyAttribute
    {
        public HeaderAttribute(string header) { }
    }

    [AttributeUsage(AttributeTargets.Field, Inherited = true, AllowMultiple = false)]
    public class TooltipAttribute : PropertyAttribute
    {
        public TooltipAttribute(string tooltip) { }
    }

    /// <summary>Components listed here are added (if missing) before the script itself, so they exist in its Awake.</summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = true)]
    public sealed class RequireComponent : Attribute
    {
        public Type m_Type0;
        public Type m_Type1;

        public RequireComponent(Type requiredComponent) { m_Type0 = requiredComponent; }
        /// <summary>
        /// Unity also has a three-type constructor and an m_Type2 field.
        /// </summary>
        public RequireComponent(Type requiredComponent, Type requiredComponent2) { m_Type0 = requiredComponent; m_Type1 = requiredComponent2; }

        internal IEnumerable<Type> Types()
        {
            if (m_Type0 != null) yield return m_Type0;
            if (m_Type1 != null) yield return m_Type1;
        }
    }

    [AttributeUsage(AttributeTargets.Class, Inherited = false)]
    public sealed class CreateAssetMenuAttribute : Attribute
    {
        public string fileName { get; set; }
        public string menuName { get; set; }
        public int order { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ExecuteInEditMode : Attribute { }
}
