// Stand-in for UnityEngine.Input: the host sets the mouse, keys, axes and touches, which the scripts read from the next frame on.
using System.Collections.Generic;

namespace UnityEngine
{
    public static partial class Input
    {
        static readonly HashSet<KeyCode> keysSet = new HashSet<KeyCode>();
        static HashSet<KeyCode> keysNow = new HashSet<KeyCode>();
        static HashSet<KeyCode> keysBefore = new HashSet<KeyCode>();
        static readonly bool[] buttonsSet = new bool[3];
        static readonly bool[] buttonsNow = new bool[3];
        static readonly bool[] buttonsBefore = new bool[3];
        static readonly Dictionary<string, float> axes = new Dictionary<string, float>();
        static readonly SortedDictionary<int, Vector2> fingersSet = new SortedDictionary<int, Vector2>();
        static readonly Dictionary<int, Touch> touchesBefore = new Dictionary<int, Touch>();
        static readonly List<Touch> touchList = new List<Touch>();
        static Vector3 mouseSet;
        static Vector2 scrollSet;

        public static Vector3 mousePosition { get; private set; }

        public static Vector2 mouseScrollDelta { get; private set; }

        public static int touchCount
        {
            get { return touchList.Count; }
        }

        public static Touch[] touches
        {
            get { return touchList.ToArray(); }
        }

        public static bool GetMouseButton(int button)
        {
            return buttonsNow[button];
        }

        public static bool GetMouseButtonDown(int button)
        {
            return buttonsNow[button] && !buttonsBefore[button];
        }

        public static bool GetMouseButtonUp(int button)
        {
            return !buttonsNow[button] && buttonsBefore[button];
        }

        public static bool GetKeyDown(KeyCode key)
        {
            return keysNow.Contains(key) && !keysBefore.Contains(key);
        }

        public static float GetAxis(string axisName)
        {
            // Unity throws an ArgumentException for an axis that is not set up in the Input
            // Manager, and it smooths keyboard axes. Here an unknown name gives 0, and a set value
            // is read at once rather than from the next frame.
            return axes.TryGetValue(axisName, out float v) ? v : 0f;
        }

        public static void SetMousePosition(Vector2 position)
        {
            mouseSet = position;
        }

        /// <summary>The wheel's scroll for the next frame only.</summary>
        public static void SetMouseScroll(Vector2 delta)
        {
            scrollSet = delta;
        }

        public static void SetMouseButton(int button, bool down)
        {
            buttonsSet[button] = down;
        }

        public static void SetKey(KeyCode key, bool down)
        {
            if (down)
            {
                keysSet.Add(key);
            }
            else
            {
                keysSet.Remove(key);
            }
        }

        public static void SetAxis(string axisName, float value)
        {
            axes[axisName] = value;
        }

        public static void SetTouch(int fingerId, Vector2 position)
        {
            fingersSet[fingerId] = position;
        }

        public static void ReleaseTouch(int fingerId)
        {
            fingersSet.Remove(fingerId);
        }

        internal static void Reset()
        {
            keysSet.Clear();
            keysNow.Clear();
            keysBefore.Clear();
            for (int i = 0; i < 3; i++)
            {
                buttonsSet[i] = buttonsNow[i] = buttonsBefore[i] = false;
            }
            axes.Clear();
            fingersSet.Clear();
            touchesBefore.Clear();
            touchList.Clear();
            mouseSet = Vector3.zero;
            mousePosition = Vector3.zero;
            scrollSet = mouseScrollDelta = Vector2.zero;
        }

        internal static void BeginFrame()
        {
            keysBefore = keysNow;
            keysNow = new HashSet<KeyCode>(keysSet);
            for (int i = 0; i < 3; i++)
            {
                buttonsBefore[i] = buttonsNow[i];
                buttonsNow[i] = buttonsSet[i];
            }
            mousePosition = mouseSet;
            mouseScrollDelta = scrollSet;
            scrollSet = Vector2.zero;
            touchList.Clear();
            foreach (var f in fingersSet)
            {
                // tapCount is always 1 here, while Unity counts quick repeated taps on the same
                // spot.
                var t = new Touch { fingerId = f.Key, position = f.Value, phase = TouchPhase.Began, tapCount = 1 };
                if (touchesBefore.TryGetValue(f.Key, out Touch old) && old.phase != TouchPhase.Ended)
                {
                    t.deltaPosition = f.Value - old.position;
                    t.phase = t.deltaPosition == Vector2.zero ? TouchPhase.Stationary : TouchPhase.Moved;
                }
                touchList.Add(t);
            }
            foreach (Touch old in touchesBefore.Values)
            {
                if (!fingersSet.ContainsKey(old.fingerId) && old.phase != TouchPhase.Ended)
                {
                    touchList.Add(new Touch { fingerId = old.fingerId, position = old.position, phase = TouchPhase.Ended, tapCount = 1 });
                }
            }
            touchesBefore.Clear();
            foreach (Touch t in touchList)
            {
                touchesBefore[t.fingerId] = t;
            }
        }
    }

    public partial struct Touch
    {
        public int fingerId { get; set; }
        public Vector2 position { get; set; }
        public Vector2 deltaPosition { get; set; }
        public TouchPhase phase { get; set; }
        public int tapCount { get; set; }
    }

    public enum TouchPhase
    {
        Began,
        Moved,
        Stationary,
        Ended,
        Canceled
    }

    public enum KeyCode
    {
        None = 0,
        Backspace = 8,
        Tab = 9,
        Return = 13,
        Escape = 27,
        Space = 32,
        Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        Delete = 127,
        UpArrow = 273, DownArrow, RightArrow, LeftArrow,
        F1 = 282, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12,
        LeftShift = 304,
        LeftControl = 306,
        Mouse0 = 323, Mouse1, Mouse2
    }
}
