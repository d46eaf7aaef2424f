/*
 * Turns LeanTouch finger events into tap, drag and pinch callbacks that carry raycast results. The
 * component stores itself as Instance in Awake and is hooked to LeanTouch only while enabled. A
 * finger down records the object under the finger as StartObject in all three payloads. Each
 * finger event then refreshes the shared drag payload through GetDragEventData before invoking its
 * callback. Pinch is polled in Update. Only one payload of each kind exists and it is reused on
 * every call, so a subscriber that keeps a reference will see later values.
 */
using Lean.Touch;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace GameModel
{
    public class GestureEventSystem : MonoBehaviour
    {
        private static GestureEventSystem _instance;
        /// <summary>
        /// Returns whichever instance ran Awake last, or null before any has.
        /// </summary>
        public static GestureEventSystem Instance
        {
            get
            {
                return _instance;
            }
        }

        /// <summary>
        /// These payloads are reused for every event instead of being allocated per call.
        /// </summary>
        TapGestureEventData tapGestureEventData = new TapGestureEventData();

        DragGestureEventData dragGestureEventData = new DragGestureEventData();

        PinchGestureEventData pinchGestureEventData = new PinchGestureEventData();

        public Action<TapGestureEventData> OnTap { get; set; }

        public Action<DragGestureEventData> OnDragBegin { get; set; }
        public Action<DragGestureEventData> OnDragMove { get; set; }
        public Action<DragGestureEventData> OnDragEnd { get; set; }

        public Action<PinchGestureEventData> OnPinch { get; set; }

        /// <summary>
        /// -1 sets every bit, so the raycast tests all layers by default.
        /// </summary>
        public LayerMask mask = -1;
        public float wheelSensitivity = -0.4f;

        /// <summary>The fingers count.</summary>
        public int fingersCount;
        /// <summary>The pinch scale.</summary>
        public float pinchScale;
        /// <summary>The pinch ratio.</summary>
        public float pinchRatio;
        /// <summary>The screen delta.</summary>
        public Vector2 screenDelta = Vector2.zero;
        /// <summary>The twist degrees.</summary>
        public float twistDegrees;
        /// <summary>The twist radians.</summary>
        public float twistRadians;

        void Awake()
        {
            // A later Awake on another instance replaces this reference.
            _instance = this;
        }

        /// <summary>This subscribes to the events.</summary>
        protected virtual void OnEnable()
        {
            LeanTouch.OnFingerDown += OnFingerDown;
            LeanTouch.OnFingerSet += OnFingerSet;
            LeanTouch.OnFingerUp += OnFingerUp;
            LeanTouch.OnFingerTap += OnFingerTap;           
            LeanTouch.OnFingerSwipe += OnFingerSwipe;
            LeanTouch.OnGesture += OnGesture;
        }

        /// <summary>This unsubscribes from the events.</summary>
        protected virtual void OnDisable()
        {
            LeanTouch.OnFingerDown -= OnFingerDown;
            LeanTouch.OnFingerSet -= OnFingerSet;
            LeanTouch.OnFingerUp -= OnFingerUp;
            LeanTouch.OnFingerTap -= OnFingerTap;
            LeanTouch.OnFingerSwipe -= OnFingerSwipe;
            LeanTouch.OnGesture -= OnGesture;
        }

        /// <summary>This method returns the object that the finger's ray hits within the layer mask.</summary>
        private GameObject GetHitObject(LeanFinger finger, GestureEventData ged)
        {
            var ray = finger.GetRay();
            // On a miss, this default RaycastHit is what gets stored in ged.Hit.
            var hit = new RaycastHit();

            // Something hit?
            if (Physics.Raycast(ray, out hit, float.PositiveInfinity, mask))
            {
                var gameObject = hit.transform.gameObject;
                // A null ged makes this a plain lookup with no side effects, which is how
                // OnFingerDown uses it.
                if(ged != null)
                {
                    ged.Selection = gameObject;
                    ged.Hit = hit;
                }
                return gameObject;
            }

            if(ged != null)
            {
                ged.Selection = null;
                ged.Hit = hit;
            }
            return null;
        }

        private DragGestureEventData GetDragEventData(LeanFinger finger)
        {
            // The returned object is ignored, because the hit result is already written into the
            // payload.
            GetHitObject(finger, dragGestureEventData);
            dragGestureEventData.DeltaMove = finger.ScreenDelta;
            // This counts every finger LeanTouch tracks, not only the finger that raised the
            // event.
            dragGestureEventData.FingerCount = LeanTouch.Fingers.Count;
            return dragGestureEventData;
        }

        private void OnFingerDown(LeanFinger finger)
        {
            // A press on empty space sets StartObject to null.
            var gameObject = GetHitObject(finger, null);
            tapGestureEventData.StartObject = gameObject;
            dragGestureEventData.StartObject = gameObject;
            pinchGestureEventData.StartObject = gameObject;
            // When a drag subscriber exists, the raycast runs a second time, this time into the
            // drag payload. StartPosition is set only here.
            if (OnDragBegin != null)
            {
                GetDragEventData(finger);
                dragGestureEventData.StartPosition = finger.StartScreenPosition;
                OnDragBegin?.Invoke(dragGestureEventData);
            }
        }

        private void OnFingerSet(LeanFinger finger)
        {
            if (OnDragMove != null)
            {
                GetDragEventData(finger);
                // LastPosition and Position are updated only on move events, so OnDragEnd reports
                // whatever the last move left in them.
                dragGestureEventData.LastPosition = finger.LastScreenPosition;
                dragGestureEventData.Position = finger.ScreenPosition;
                OnDragMove(dragGestureEventData);
            }
        }

        private void OnFingerUp(LeanFinger finger)
        {
            if (OnDragEnd != null)
            {
                GetDragEventData(finger);
                OnDragEnd(dragGestureEventData);
                
            }
        }

        private void OnFingerTap(LeanFinger finger)
        {
            // This will be called for every tap
            if (OnTap != null)
            {
                GetHitObject(finger, tapGestureEventData);
                // For taps, FingerCount holds the finger's tap count, so a double tap gives 2.
                tapGestureEventData.FingerCount = finger.TapCount;
                OnTap(tapGestureEventData);
            }
        }

        private void OnFingerSwipe(LeanFinger finger)
        {
            // This will be called for every swipe
        }

        private void OnGesture(List<LeanFinger> fingers)
        {
            // These public fields only mirror the current gesture and are not passed to any
            // callback.
            fingersCount = fingers.Count;
            twistDegrees = LeanGesture.GetTwistDegrees(fingers);
            twistRadians = LeanGesture.GetTwistRadians(fingers);

            screenDelta = LeanGesture.GetScreenDelta(fingers);
        }

        private void Update()
        {
            if (OnPinch != null)
            {
                var fingers = LeanTouch.GetFingers(true, 0, null);
                pinchScale = LeanGesture.GetPinchScale(fingers, wheelSensitivity);
                pinchRatio = LeanGesture.GetPinchRatio(fingers, wheelSensitivity);
                // A scale of exactly 1 means no pinch this frame. A value such as 1.1 fires
                // OnPinch with Value set to 1.1, while pinchRatio is computed but not sent.
                if (pinchScale != 1.0f)
                {
                    pinchGestureEventData.Value = pinchScale;
                    OnPinch(pinchGestureEventData);
                }
            }
        }
    }

}
