// Stand-in for UnityEngine.Events (UnityEvent), UnityEngine.EventSystems (pointer events and handlers) and UnityEngine.UI (Toggle, Button, Slider, ScrollRect, Text, Image, RawImage).
using System;
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public delegate void UnityAction<T0>(T0 arg0);

    public abstract partial class UnityEventBase
    {
        protected readonly List<Delegate> listeners = new List<Delegate>();

        public void RemoveAllListeners()
        {
            listeners.Clear();
        }
    }

    [Serializable]
    public partial class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call) { listeners.Add(call); }
        public void Invoke() { foreach (UnityAction d in listeners.ToArray()) d(); }
    }

    [Serializable]
    public abstract partial class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call) { listeners.Add(call); }
        public void Invoke(T0 arg0) { foreach (UnityAction<T0> d in listeners.ToArray()) d(arg0); }
    }
}

namespace UnityEngine.EventSystems
{
    public abstract partial class UIBehaviour : MonoBehaviour
    {
        protected virtual void Awake() { }
        protected virtual void OnEnable() { }
        protected virtual void Start() { }
        protected virtual void OnDisable() { }
        protected virtual void OnDestroy() { }

        public virtual bool IsActive()
        {
            return isActiveAndEnabled;
        }
    }

    public partial class EventSystem : UIBehaviour
    {
        public static EventSystem current { get; set; }
    }

    public partial class BaseEventData
    {
        /// <summary>
        /// The event system argument is dropped, whereas Unity keeps it on the event data.
        /// </summary>
        public BaseEventData(EventSystem eventSystem)
        {
        }
    }

    public partial class PointerEventData : BaseEventData
    {
        public enum InputButton
        {
            Left = 0,
            Right = 1,
            Middle = 2
        }

        public PointerEventData(EventSystem eventSystem) : base(eventSystem)
        {
        }

        public Vector2 position { get; set; }
        public Vector2 delta { get; set; }
        public Vector2 pressPosition { get; set; }
        public InputButton button { get; set; }
        public bool dragging { get; set; }

        public override string ToString()
        {
            return "position " + position + " delta " + delta + " button " + button;
        }
    }

    public interface IEventSystemHandler { }
    public interface IPointerClickHandler : IEventSystemHandler { void OnPointerClick(PointerEventData eventData); }
    public interface IBeginDragHandler : IEventSystemHandler { void OnBeginDrag(PointerEventData eventData); }
    public interface IDragHandler : IEventSystemHandler { void OnDrag(PointerEventData eventData); }
    public interface IEndDragHandler : IEventSystemHandler { void OnEndDrag(PointerEventData eventData); }
}

namespace UnityEngine.UI
{
    using UnityEngine.Events;

    public partial class Selectable : UIBehaviour
    {
        public bool interactable = true;

        /// <summary>
        /// Only the interactable field is read here. Unity also returns false when a parent
        /// CanvasGroup disallows interaction.
        /// </summary>
        public virtual bool IsInteractable()
        {
            return interactable;
        }
    }

    public partial class Toggle : Selectable, IPointerClickHandler
    {
        [Serializable]
        public class ToggleEvent : UnityEvent<bool> { }

        public ToggleEvent onValueChanged = new ToggleEvent();

        [SerializeField]
        bool m_IsOn;

        public bool isOn
        {
            get { return m_IsOn; }
            set
            {
                if (m_IsOn == value)
                {
                    return;
                }
                m_IsOn = value;
                onValueChanged.Invoke(m_IsOn);
            }
        }

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left || !IsActive() || !IsInteractable())
            {
                return;
            }
            isOn = !isOn;
        }
    }

    public partial class Button : Selectable, IPointerClickHandler
    {
        [Serializable]
        public class ButtonClickedEvent : UnityEvent { }

        public ButtonClickedEvent onClick = new ButtonClickedEvent();

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (eventData.button == PointerEventData.InputButton.Left && IsActive() && IsInteractable())
            {
                onClick.Invoke();
            }
        }
    }

    public partial class Slider : Selectable
    {
        [Serializable]
        public class SliderEvent : UnityEvent<float> { }

        public SliderEvent onValueChanged = new SliderEvent();
        /// <summary>
        /// The range bounds are plain fields, so changing them leaves a value outside the new range
        /// unclamped, unlike Unity, whose setters re-clamp the value. There is no whole-number
        /// rounding either.
        /// </summary>
        public float minValue = 0f;
        public float maxValue = 1f;

        [SerializeField]
        float m_Value;

        public float value
        {
            get { return m_Value; }
            set
            {
                float v = Mathf.Clamp(value, minValue, maxValue);
                if (v != m_Value)
                {
                    m_Value = v;
                    onValueChanged.Invoke(v);
                }
            }
        }
    }

    public partial class ScrollRect : UIBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler
    {
        public RectTransform content;
        public bool horizontal = true;
        public bool vertical = true;

        Vector2 m_PointerStart;
        Vector2 m_ContentStartPosition;
        bool m_Dragging;

        public virtual void OnBeginDrag(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left || !IsActive())
            {
                return;
            }
            m_PointerStart = eventData.position;
            m_ContentStartPosition = content == null ? Vector2.zero : content.anchoredPosition;
            m_Dragging = true;
        }

        public virtual void OnDrag(PointerEventData eventData)
        {
            if (!m_Dragging || eventData.button != PointerEventData.InputButton.Left || !IsActive() || content == null)
            {
                return;
            }
            // Content moves by the raw pointer travel in screen units. Nothing is converted into
            // local coordinates and nothing is clamped to the viewport. There is no elasticity or
            // inertia, unlike Unity's ScrollRect. A drag from (0, 0) to (30, -10) shifts content
            // by exactly (30, -10).
            Vector2 travel = eventData.position - m_PointerStart;
            Vector2 p = m_ContentStartPosition + travel;
            content.anchoredPosition = new Vector2(horizontal ? p.x : content.anchoredPosition.x, vertical ? p.y : content.anchoredPosition.y);
        }

        public virtual void OnEndDrag(PointerEventData eventData)
        {
            if (eventData.button == PointerEventData.InputButton.Left)
            {
                m_Dragging = false;
            }
        }
    }

    [RequireComponent(typeof(RectTransform))]
    public partial class Graphic : UIBehaviour
    {
        [SerializeField]
        Color m_Color = Color.white;

        public virtual Color color
        {
            get { return m_Color; }
            set { m_Color = value; }
        }

        public RectTransform rectTransform
        {
            get { return transform as RectTransform; }
        }
    }

    public partial class Text : Graphic
    {
        [SerializeField]
        string m_Text = "";

        public virtual string text
        {
            get { return m_Text; }
            set { m_Text = value; }
        }
    }

    public partial class Image : Graphic
    {
    }

    public partial class RawImage : Graphic
    {
        public Texture texture;

        public void SetNativeSize()
        {
            if (texture != null && rectTransform != null)
            {
                rectTransform.sizeDelta = new Vector2(texture.width, texture.height);
            }
        }
    }
}

namespace UnityEngine
{
    public static partial class Engine
    {
        public static void PointerClick(GameObject go, Vector2 position, PointerEventData.InputButton button = PointerEventData.InputButton.Left)
        {
            var data = new PointerEventData(EventSystems.EventSystem.current) { position = position, pressPosition = position, button = button };
            GameObject target = HandlerOf<IPointerClickHandler>(go);
            foreach (IPointerClickHandler h in Handlers<IPointerClickHandler>(target))
            {
                Guard(() => h.OnPointerClick(data));
            }
        }

        public static void PointerDrag(GameObject go, Vector2 from, Vector2 to, int steps)
        {
            var data = new PointerEventData(EventSystems.EventSystem.current) { position = from, pressPosition = from, button = PointerEventData.InputButton.Left, dragging = true };
            GameObject target = HandlerOf<IDragHandler>(go);
            foreach (IBeginDragHandler h in Handlers<IBeginDragHandler>(target))
            {
                Guard(() => h.OnBeginDrag(data));
            }
            for (int i = 1; i <= steps; i++)
            {
                Vector2 p = from + (to - from) * ((float)i / steps);
                data.delta = p - data.position;
                data.position = p;
                foreach (IDragHandler h in Handlers<IDragHandler>(target))
                {
                    Guard(() => h.OnDrag(data));
                }
            }
            data.dragging = false;
            foreach (IEndDragHandler h in Handlers<IEndDragHandler>(target))
            {
                Guard(() => h.OnEndDrag(data));
            }
        }

        static GameObject HandlerOf<T>(GameObject go)
        {
            for (Transform t = go.transform; t != null; t = t.parent)
            {
                if (Handlers<T>(t.gameObject).Length > 0)
                {
                    return t.gameObject;
                }
            }
            return null;
        }

        static T[] Handlers<T>(GameObject go)
        {
            var list = new List<T>();
            if (go != null && go.activeInHierarchy)
            {
                foreach (Component c in go.GetComponents<Component>())
                {
                    if (c is T h && (!(c is Behaviour b) || b.enabled))
                    {
                        list.Add(h);
                    }
                }
            }
            return list.ToArray();
        }
    }
}
