// Stand-in for the Unity engine, not Unity itself: the player loop, time, input, logging and a
// text renderer for gizmos. Engine is the host's part: it plays the scene that the host builds.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public static class Engine
    {
        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
        internal static readonly HashSet<KeyCode> keysDown = new HashSet<KeyCode>();
        private static readonly HashSet<KeyCode> keysPressed = new HashSet<KeyCode>();
        internal static int frameCount;
        internal static double time;
        private static double fixedTime;

        // Awake, then OnEnable, for each behaviour on an active object.
        public static void Play()
        {
            Application.isPlaying = true;
            foreach (MonoBehaviour behaviour in Behaviours()) Wake(behaviour);
        }

        // One frame: the fixed steps that fall in it, Start and Update, then the due coroutines.
        public static void Frame(float deltaTime)
        {
            frameCount++;
            keysDown.UnionWith(keysPressed);
            keysPressed.Clear();
            while (fixedTime + Time.fixedDeltaTime <= time + deltaTime + 1e-6)
            {
                fixedTime += Time.fixedDeltaTime;
                Time.deltaTime = Time.fixedDeltaTime;
                foreach (MonoBehaviour behaviour in Behaviours()) SendIfEnabled(behaviour, "FixedUpdate");
                foreach (Rigidbody body in Object.FindObjectsOfType<Rigidbody>().Where(b => !b.isKinematic))
                {
                    body.position += body.linearVelocity * Time.fixedDeltaTime;
                }
                foreach (Coroutine coroutine in coroutines.ToArray().Where(c => c.waitFor is WaitForFixedUpdate)) coroutine.Step();
            }
            time += deltaTime;
            Time.deltaTime = deltaTime;
            foreach (MonoBehaviour behaviour in Behaviours().Where(b => b.enabled && !b.started))
            {
                behaviour.started = true;
                SendIfEnabled(behaviour, "Start");
            }
            foreach (MonoBehaviour behaviour in Behaviours()) SendIfEnabled(behaviour, "Update");
            foreach (Coroutine coroutine in coroutines.ToArray())
            {
                // Any other yielded value, such as a number or a nested Coroutine, never resumes
                // here; Unity resumes a number on the next frame and a nested Coroutine when it
                // finishes.
                bool due = coroutine.waitFor is WaitForSeconds ? time >= coroutine.resumeTime
                    : coroutine.waitFor == null && coroutine.yieldFrame < frameCount;
                if (due) coroutine.Step();
            }
            coroutines.RemoveAll(c => c.done);
            keysDown.Clear();
        }

        // Input.GetKeyDown is true for this key during the next frame.
        public static void PressKey(KeyCode key) => keysPressed.Add(key);

        public static void DrawGizmos()
        {
            foreach (MonoBehaviour behaviour in Behaviours()) SendIfEnabled(behaviour, "OnDrawGizmos");
        }

        // Sets a serialized field, private or not, as a scene file does; Get reads one.
        public static void Set(object target, string field, object value) => Field(target, field).SetValue(target, value);

        public static object Get(object target, string field) => Field(target, field).GetValue(target);

        // Forgets every object and resets time.
        public static void Clear()
        {
            objects.Clear();
            coroutines.Clear();
            keysDown.Clear();
            keysPressed.Clear();
            frameCount = 0;
            time = fixedTime = 0;
            Application.isPlaying = false;
            Gizmos.matrix = Matrix4x4.identity;
        }

        internal static void Wake(MonoBehaviour behaviour)
        {
            if (!behaviour.awoken)
            {
                behaviour.awoken = true;
                Send(behaviour, "Awake");
            }
            SendIfEnabled(behaviour, "OnEnable");
        }

        // Messages are called by name, at any visibility; an exception thrown in one reaches the caller.
        internal static void Send(MonoBehaviour behaviour, string message, object value = null)
        {
            MethodInfo method = behaviour.GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            object[] arguments = method?.GetParameters().Length == 1 ? new[] { value } : null;
            method?.Invoke(behaviour, BindingFlags.DoNotWrapExceptions, null, arguments, null);
        }

        private static void SendIfEnabled(MonoBehaviour behaviour, string message)
        {
            if (behaviour.enabled && behaviour.gameObject.activeInHierarchy) Send(behaviour, message);
        }

        private static MonoBehaviour[] Behaviours() => Object.FindObjectsOfType<MonoBehaviour>();

        private static FieldInfo Field(object target, string name)
        {
            for (Type type = target.GetType(); type != null; type = type.BaseType)
            {
                FieldInfo field = type.GetField(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                if (field != null) return field;
            }
            throw new MissingFieldException(target.GetType().Name, name);
        }
    }

    public static class Application
    {
        public static bool isPlaying { get; internal set; }
    }

    public static class Time
    {
        public static float deltaTime { get; internal set; }
        /// <summary>
        /// Fixed at 0.02 with no setter, whereas Unity's Time.fixedDeltaTime defaults to 0.02 but
        /// can be set.
        /// </summary>
        public static float fixedDeltaTime { get; } = 0.02f;
    }

    /// <summary>
    /// Only two members, unlike Unity's full KeyCode enum.
    /// </summary>
    public enum KeyCode
    {
        None = 0,
        R = 114,
    }

    public static class Input
    {
        public static bool GetKeyDown(KeyCode key) => Engine.keysDown.Contains(key);
    }

    public static class Debug
    {
        /// <summary>
        /// Writes to standard output, where Unity writes to its Console window and log file;
        /// LogError here only adds a text prefix.
        /// </summary>
        public static void Log(object message) => Console.WriteLine(message);
        public static void LogError(object message) => Console.WriteLine($"Error: {message}");
    }

    // A renderer: each shape is written as one line, in world coordinates under matrix.
    public static class Gizmos
    {
        public static Color color { get; set; } = Color.white;
        public static Matrix4x4 matrix { get; set; } = Matrix4x4.identity;

        public static void DrawWireCube(Vector3 center, Vector3 size) =>
            Draw($"WireCube center {matrix.MultiplyPoint(center)} size {matrix.MultiplyVector(size)}");

        public static void DrawWireSphere(Vector3 center, float radius) =>
            Draw($"WireSphere center {matrix.MultiplyPoint(center)} radius {radius}");

        public static void DrawLine(Vector3 from, Vector3 to) =>
            Draw($"Line {matrix.MultiplyPoint(from)} to {matrix.MultiplyPoint(to)}");

        public static void DrawRay(Vector3 from, Vector3 direction) => DrawLine(from, from + direction);

        private static void Draw(string shape) => Console.WriteLine($"Gizmo {color} {shape}");
    }
}
