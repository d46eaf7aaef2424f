/*
 * Holds the payloads that GestureEventSystem fills and passes to its callbacks: a shared base with
 * the raycast hit, the selected and starting objects and a finger count, plus subclasses that add
 * drag positions and a pinch value.
 */
using UnityEngine;

namespace GameModel
{

    public abstract class GestureEventData
    {
        public GameObject Selection { get; set; }

        public GameObject StartObject { get; set; }
        /// <summary>射线检测</summary>
        public RaycastHit Hit { get; set; }
        /// <summary>手指数</summary>
        public int FingerCount { get; set; }

    }


    public class TapGestureEventData : GestureEventData
    {

    }

    public class DragGestureEventData : GestureEventData
    {
        public Vector2 DeltaMove { get; set; }
        public Vector2 StartPosition { get; set; }
        public Vector2 LastPosition { get; set; }
        public Vector2 Position { get; set; }
    }

    public class PinchGestureEventData : GestureEventData
    {
        public float Value { get; set; }
    }
}
