// Stand-in for Unity's player loop, Time, coroutines (yield instructions, AsyncOperation), its SynchronizationContext, Application paths and Screen.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;

namespace UnityEngine
{
    public static partial class Engine
    {
        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
        static readonly List<KeyValuePair<Object, float>> pendingDestroys = new List<KeyValuePair<Object, float>>();
        static readonly Dictionary<string, MethodInfo> methods = new Dictionary<string, MethodInfo>();
        static readonly LoopContext context = new LoopContext();
        public static readonly List<Action> UpdateHooks = new List<Action>();
        public static readonly List<Action> ResetHooks = new List<Action>();
        public static float FrameTime = 0.02f;
        public static string DataPath;
        public static string PersistentDataPath;
        public static string ResourcesPath;
        public static readonly List<string> Log = new List<string>();
        public static Action<string> LogWriter;
        public static bool QuitRequested;

        static Engine()
        {
            ResetSettings();
        }

        public static void Reset()
        {
            foreach (GameObject go in objects.ToArray())
            {
                go.destroyed = true;
                foreach (Component c in go.components)
                {
                    c.destroyed = true;
                }
            }
            objects.Clear();
            behaviours.Clear();
            coroutines.Clear();
            pendingDestroys.Clear();
            context.Clear();
            Time.Reset();
            Input.Reset();
            Random.generator = new System.Random(0);
            Log.Clear();
            GUI.Reset();
            Gizmos.Drawn.Clear();
            Debug.Lines.Clear();
            Application.ResetEvents();
            Resources.Reset();
            UpdateHooks.Clear();
            LogWriter = null;
            QuitRequested = false;
            ResetSettings();
            foreach (Action a in ResetHooks.ToArray())
            {
                a();
            }
        }

        static void ResetSettings()
        {
            FrameTime = 0.02f;
            DataPath = Environment.GetEnvironmentVariable("GAME_DATA_PATH") ?? FindSourceFolder();
            ResourcesPath = Environment.GetEnvironmentVariable("GAME_RESOURCES_PATH") ?? Path.Combine(FindSourceFolder(), "Resources");
            PersistentDataPath = Environment.GetEnvironmentVariable("GAME_PERSISTENT_DATA_PATH") ?? Path.Combine(Path.GetTempPath(), "GameClient", "persistent");
            Screen.SetResolution(1280, 720, false);
        }

        static string FindSourceFolder()
        {
            foreach (string start in new[] { Directory.GetCurrentDirectory(), AppContext.BaseDirectory })
            {
                for (var d = new DirectoryInfo(start); d != null; d = d.Parent)
                {
                    if (File.Exists(Path.Combine(d.FullName, "src", "GameClient.csproj")))
                    {
                        return Path.Combine(d.FullName, "src");
                    }
                }
            }
            return Directory.GetCurrentDirectory();
        }

        public static void RunFrames(int n)
        {
            for (int i = 0; i < n && !QuitRequested; i++)
            {
                Frame();
            }
        }

        public static void UseLoopContext()
        {
            SynchronizationContext.SetSynchronizationContext(context);
        }

        public static void Frame()
        {
            UseLoopContext();
            // Time advances by the fixed FrameTime every frame, not by measured real time as in
            // Unity.
            Time.Advance(FrameTime);
            if (Time.frameCount == 1)
            {
                Application.PlayStart();
            }
            Input.BeginFrame();
            Debug.Lines.Clear();
            MonoBehaviour[] order = Ordered();
            foreach (MonoBehaviour b in order)
            {
                if (!b.started && Runs(b))
                {
                    b.started = true;
                    object r = Call(b, "Start");
                    if (r is IEnumerator e)
                    {
                        b.StartCoroutine(e);
                    }
                }
            }
            // FixedUpdate runs exactly once per frame here; Unity runs it zero or more times per
            // frame to keep a fixed timestep.
            Each(order, "FixedUpdate");
            Each(order, "Update");
            foreach (Action hook in UpdateHooks.ToArray())
            {
                Guard(hook);
            }
            StepCoroutines(false);
            context.Drain();
            Each(order, "LateUpdate");
            GUI.Reset();
            Gizmos.Drawn.Clear();
            Each(order, "OnGUI");
            // Gizmos are drawn every frame here, also for behaviours not yet started; Unity calls
            // OnDrawGizmos only in the Editor.
            Each(order, "OnDrawGizmos");
            StepCoroutines(true);
            ApplyDestroys();
        }

        static MonoBehaviour[] Ordered()
        {
            return behaviours.OrderBy(b => b.GetType().GetCustomAttribute<DefaultExecutionOrder>()?.order ?? 0).ToArray();
        }

        static bool Runs(MonoBehaviour b)
        {
            return !b.destroyed && b.isActiveAndEnabled;
        }

        static void Each(MonoBehaviour[] order, string message)
        {
            foreach (MonoBehaviour b in order)
            {
                if (Runs(b) && (b.started || message == "OnDrawGizmos"))
                {
                    Call(b, message);
                }
            }
        }

        public static object Call(MonoBehaviour b, string message, params object[] args)
        {
            MethodInfo m = FindMethod(b.GetType(), message, args.Length);
            if (m == null)
            {
                return null;
            }
            try
            {
                return m.Invoke(b, m.GetParameters().Length == 0 ? null : args);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException);
            }
            return null;
        }

        static MethodInfo FindMethod(Type type, string message, int argCount)
        {
            string key = type.FullName + ":" + message + ":" + argCount;
            if (methods.TryGetValue(key, out MethodInfo found))
            {
                return found;
            }
            for (Type t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
            {
                found = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .FirstOrDefault(mi => mi.Name == message && (mi.GetParameters().Length == argCount || mi.GetParameters().Length == 0));
                if (found != null)
                {
                    break;
                }
            }
            methods[key] = found;
            return found;
        }

        internal static void Guard(Action a)
        {
            try
            {
                a();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }

        internal static void Refresh(MonoBehaviour b)
        {
            if (b.destroyed || !b.gameObject.inScene)
            {
                return;
            }
            bool active = b.gameObject.activeInHierarchy;
            if (active && !b.awoken)
            {
                b.awoken = true;
                Call(b, "Awake");
            }
            bool on = active && b.enabledFlag && !b.destroyed;
            if (on && !b.enableCalled)
            {
                b.enableCalled = true;
                Call(b, "OnEnable");
            }
            else if (!on && b.enableCalled)
            {
                b.enableCalled = false;
                Call(b, "OnDisable");
            }
        }

        internal static void RefreshHierarchy(Transform t)
        {
            foreach (Component c in t.gameObject.components.ToArray())
            {
                if (c is MonoBehaviour b)
                {
                    Refresh(b);
                }
            }
            foreach (Transform child in t.children.ToArray())
            {
                RefreshHierarchy(child);
            }
        }

        internal static IEnumerable<Object> FindObjects(Type type)
        {
            foreach (GameObject go in objects.ToArray())
            {
                if (!go.activeInHierarchy)
                {
                    continue;
                }
                if (type.IsInstanceOfType(go))
                {
                    yield return go;
                }
                foreach (Component c in go.components.ToArray())
                {
                    if (type.IsInstanceOfType(c) && !c.destroyed)
                    {
                        yield return c;
                    }
                }
            }
        }

        public static List<Transform> Roots()
        {
            return objects.Where(go => go.transform.parent == null).Select(go => go.transform).ToList();
        }

        internal static void ScheduleDestroy(Object o, float when)
        {
            pendingDestroys.Add(new KeyValuePair<Object, float>(o, when));
        }

        static void ApplyDestroys()
        {
            foreach (var p in pendingDestroys.ToArray())
            {
                if (p.Value <= Time.time + 1e-6f)
                {
                    pendingDestroys.Remove(p);
                    if (Object.IsAlive(p.Key))
                    {
                        Guard(p.Key.DestroyNow);
                    }
                }
            }
        }

        static void StepCoroutines(bool endOfFrame)
        {
            foreach (Coroutine co in coroutines.ToArray())
            {
                if (!co.finished && (co.owner.destroyed || !co.owner.gameObject.activeInHierarchy))
                {
                    co.finished = true;
                }
                if (!co.finished && co.Ready(endOfFrame))
                {
                    co.Step();
                }
            }
            coroutines.RemoveAll(c => c.finished);
        }

        sealed class LoopContext : SynchronizationContext
        {
            readonly Queue<KeyValuePair<SendOrPostCallback, object>> queue = new Queue<KeyValuePair<SendOrPostCallback, object>>();

            public override void Post(SendOrPostCallback d, object state)
            {
                lock (queue)
                {
                    queue.Enqueue(new KeyValuePair<SendOrPostCallback, object>(d, state));
                }
            }

            public override void Send(SendOrPostCallback d, object state)
            {
                d(state);
            }

            public override SynchronizationContext CreateCopy()
            {
                return this;
            }

            internal void Clear()
            {
                lock (queue)
                {
                    queue.Clear();
                }
            }

            internal void Drain()
            {
                int n;
                lock (queue)
                {
                    n = queue.Count;
                }
                for (int i = 0; i < n; i++)
                {
                    KeyValuePair<SendOrPostCallback, object> item;
                    lock (queue)
                    {
                        item = queue.Dequeue();
                    }
                    Guard(() => item.Key(item.Value));
                }
            }
        }
    }

    public static partial class Time
    {
        public static float time { get; private set; }
        public static float deltaTime { get; private set; }
        public static int frameCount { get; private set; }

        internal static void Reset()
        {
            time = 0;
            deltaTime = 0;
            frameCount = 0;
        }

        internal static void Advance(float step)
        {
            deltaTime = step;
            time += step;
            frameCount++;
        }
    }

    public partial class YieldInstruction
    {
    }

    public partial class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;

        public WaitForSeconds(float seconds)
        {
            this.seconds = seconds;
        }
    }

    public sealed partial class WaitForEndOfFrame : YieldInstruction
    {
    }

    public sealed partial class Coroutine : YieldInstruction
    {
        internal readonly MonoBehaviour owner;
        readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal bool finished;
        object waitFor;
        float resumeAt;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            this.owner = owner;
            stack.Push(routine);
        }

        internal bool Ready(bool endOfFrame)
        {
            if (waitFor is WaitForEndOfFrame)
            {
                return endOfFrame;
            }
            if (endOfFrame)
            {
                return false;
            }
            if (waitFor is WaitForSeconds)
            {
                return Time.time + 1e-6f >= resumeAt;
            }
            if (waitFor is Coroutine co)
            {
                return co.finished;
            }
            if (waitFor is AsyncOperation op)
            {
                return op.isDone;
            }
            return true;
        }

        internal void Step()
        {
            waitFor = null;
            while (stack.Count > 0)
            {
                IEnumerator top = stack.Peek();
                bool more;
                try
                {
                    more = top.MoveNext();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    finished = true;
                    return;
                }
                if (!more)
                {
                    stack.Pop();
                    continue;
                }
                object y = top.Current;
                if (y is IEnumerator nested)
                {
                    stack.Push(nested);
                    continue;
                }
                waitFor = y;
                if (y is WaitForSeconds w)
                {
                    resumeAt = Time.time + w.seconds;
                }
                return;
            }
            finished = true;
        }
    }

    public partial class AsyncOperation : YieldInstruction
    {
        bool done;

        public bool isDone
        {
            get { return done; }
        }

        /// <summary>
        /// Handlers added after completion are never called here; Unity calls a handler added to an
        /// already completed operation at once.
        /// </summary>
        public event Action<AsyncOperation> completed;

        internal void Complete()
        {
            done = true;
            completed?.Invoke(this);
        }
    }

    public static partial class Application
    {
        /// <summary>
        /// Comes from GAME_DATA_PATH or the src folder found by FindSourceFolder, not from the
        /// player's data folder or the project's Assets folder as in Unity.
        /// </summary>
        public static string dataPath
        {
            get { return Engine.DataPath; }
        }

        /// <summary>
        /// Comes from GAME_PERSISTENT_DATA_PATH or a folder under the system temp path, not a
        /// per-application user folder as in Unity.
        /// </summary>
        public static string persistentDataPath
        {
            get { return Engine.PersistentDataPath; }
        }

        public static string streamingAssetsPath
        {
            get { return Path.Combine(Engine.DataPath, "StreamingAssets"); }
        }

        public delegate void LogCallback(string condition, string stackTrace, LogType type);

        public static event LogCallback logMessageReceived;

        internal static void RaiseLog(string condition, string stackTrace, LogType type)
        {
            logMessageReceived?.Invoke(condition, stackTrace, type);
        }

        internal static void ResetEvents()
        {
            logMessageReceived = null;
        }
    }

    public static partial class Screen
    {
        public static int width { get; private set; }
        public static int height { get; private set; }

        /// <summary>
        /// Only stores width and height; fullscreen is ignored and no display or window changes,
        /// unlike Unity.
        /// </summary>
        public static void SetResolution(int width, int height, bool fullscreen)
        {
            Screen.width = width;
            Screen.height = height;
        }
    }
}
