// Stand-in for Lean.Touch: LeanTouch turns the engine's touches (or the held mouse) into fingers and raises its events each frame; LeanGesture measures them.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Lean.Touch
{
    public partial class LeanFinger
    {
        public int Index;
        public bool Set;
        public bool Down;
        public bool Up;
        public float Age;
        public int TapCount;
        public Vector2 StartScreenPosition;
        public Vector2 LastScreenPosition;
        public Vector2 ScreenPosition;

        public Vector2 ScreenDelta
        {
            get { return ScreenPosition - LastScreenPosition; }
        }

        public Ray GetRay(Camera camera = null)
        {
            return (camera ?? Camera.main).ScreenPointToRay(ScreenPosition);
        }
    }

    public partial class LeanSelectable : MonoBehaviour
    {
    }

    [DefaultExecutionOrder(-100)]
    public partial class LeanTouch : MonoBehaviour
    {
        public static float TapThreshold = 0.2f;
        public static float SwipeThreshold = 50f;

        public static List<LeanFinger> Fingers = new List<LeanFinger>();

        public static event Action<LeanFinger> OnFingerDown;
        public static event Action<LeanFinger> OnFingerSet;
        public static event Action<LeanFinger> OnFingerUp;
        public static event Action<LeanFinger> OnFingerTap;
        public static event Action<LeanFinger> OnFingerSwipe;
        public static event Action<List<LeanFinger>> OnGesture;

        static readonly Dictionary<int, (float At, int Count)> lastTap = new Dictionary<int, (float At, int Count)>();

        /// <summary>
        /// Both ignoreStartedOverGui and requiredSelectable are ignored in this stub, so fingers
        /// are never dropped for starting over the GUI or for the selectable; Lean Touch filters
        /// out fingers that started over the GUI when the flag is true.
        /// </summary>
        public static List<LeanFinger> GetFingers(bool ignoreStartedOverGui, int requiredFingerCount = 0, LeanSelectable requiredSelectable = null)
        {
            List<LeanFinger> held = Fingers.FindAll(f => f.Set);
            if (requiredFingerCount > 0 && held.Count != requiredFingerCount)
            {
                held.Clear();
            }
            return held;
        }

        void Update()
        {
            Fingers.RemoveAll(f => f.Up);
            foreach (LeanFinger f in Fingers)
            {
                f.LastScreenPosition = f.ScreenPosition;
                f.Down = false;
            }
            var seen = new HashSet<int>();
            if (Input.touchCount > 0)
            {
                foreach (UnityEngine.Touch t in Input.touches)
                {
                    if (t.phase != TouchPhase.Ended && t.phase != TouchPhase.Canceled)
                    {
                        Press(t.fingerId, t.position);
                        seen.Add(t.fingerId);
                    }
                }
            }
            else if (Input.GetMouseButton(0) || Input.GetMouseButton(1) || Input.GetMouseButton(2))
            {
                Press(-1, Input.mousePosition);
                seen.Add(-1);
            }
            foreach (LeanFinger f in Fingers)
            {
                if (!seen.Contains(f.Index))
                {
                    f.Set = false;
                    f.Up = true;
                }
            }
            Raise();
        }

        void Press(int index, Vector2 position)
        {
            LeanFinger f = Fingers.Find(x => x.Index == index);
            if (f == null)
            {
                f = new LeanFinger { Index = index, Down = true, StartScreenPosition = position, LastScreenPosition = position };
                Fingers.Add(f);
            }
            else
            {
                f.Age += Time.deltaTime;
            }
            f.Set = true;
            f.ScreenPosition = position;
        }

        static void Raise()
        {
            foreach (LeanFinger f in Fingers.ToArray())
            {
                if (f.Down)
                {
                    OnFingerDown?.Invoke(f);
                }
                if (f.Set)
                {
                    OnFingerSet?.Invoke(f);
                }
                if (f.Up)
                {
                    OnFingerUp?.Invoke(f);
                    if (f.Age <= TapThreshold)
                    {
                        if ((f.ScreenPosition - f.StartScreenPosition).magnitude < SwipeThreshold)
                        {
                            bool again = lastTap.TryGetValue(f.Index, out var last) && Time.time - last.At <= TapThreshold * 2;
                            f.TapCount = again ? last.Count + 1 : 1;
                            lastTap[f.Index] = (Time.time, f.TapCount);
                            OnFingerTap?.Invoke(f);
                        }
                        else
                        {
                            OnFingerSwipe?.Invoke(f);
                        }
                    }
                }
            }
            List<LeanFinger> held = GetFingers(false);
            if (held.Count > 0)
            {
                OnGesture?.Invoke(held);
            }
        }
    }

    public static partial class LeanGesture
    {
        public static Vector2 GetScreenCenter(List<LeanFinger> fingers)
        {
            return Center(fingers, false);
        }

        public static Vector2 GetLastScreenCenter(List<LeanFinger> fingers)
        {
            return Center(fingers, true);
        }

        static Vector2 Center(List<LeanFinger> fingers, bool last)
        {
            Vector2 sum = Vector2.zero;
            foreach (LeanFinger f in fingers)
            {
                sum += last ? f.LastScreenPosition : f.ScreenPosition;
            }
            return fingers.Count == 0 ? Vector2.zero : sum / fingers.Count;
        }

        public static Vector2 GetScreenDelta(List<LeanFinger> fingers)
        {
            return GetScreenCenter(fingers) - GetLastScreenCenter(fingers);
        }

        static float Spread(List<LeanFinger> fingers, bool last)
        {
            Vector2 c = Center(fingers, last);
            float sum = 0;
            foreach (LeanFinger f in fingers)
            {
                sum += ((last ? f.LastScreenPosition : f.ScreenPosition) - c).magnitude;
            }
            return sum / fingers.Count;
        }

        /// <summary>The change of the fingers' spread since the last frame; each notch of the mouse wheel scrolled up
        /// multiplies it by 1 + wheelSensitivity (a notch down divides by it).</summary>
        public static float GetPinchScale(List<LeanFinger> fingers, float wheelSensitivity = 0f)
        {
            float scale = 1f;
            if (fingers.Count >= 2)
            {
                float now = Spread(fingers, false), last = Spread(fingers, true);
                scale = now > 0 && last > 0 ? now / last : 1f;
            }
            if (wheelSensitivity != 0f)
            {
                scale *= (float)Math.Pow(1f + wheelSensitivity, Input.mouseScrollDelta.y);
            }
            return scale;
        }

        public static float GetPinchRatio(List<LeanFinger> fingers, float wheelSensitivity = 0f)
        {
            return 1f / GetPinchScale(fingers, wheelSensitivity);
        }

        public static float GetTwistDegrees(List<LeanFinger> fingers)
        {
            if (fingers.Count < 2)
            {
                return 0f;
            }
            Vector2 c = Center(fingers, false), lc = Center(fingers, true);
            float sum = 0;
            foreach (LeanFinger f in fingers)
            {
                Vector2 a = f.LastScreenPosition - lc, b = f.ScreenPosition - c;
                sum += Mathf.DeltaAngle(Mathf.Atan2(a.y, a.x) * Mathf.Rad2Deg, Mathf.Atan2(b.y, b.x) * Mathf.Rad2Deg);
            }
            return sum / fingers.Count;
        }

        public static float GetTwistRadians(List<LeanFinger> fingers)
        {
            return GetTwistDegrees(fingers) * Mathf.Deg2Rad;
        }
    }
}
