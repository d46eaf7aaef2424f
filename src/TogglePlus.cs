/*
 * Extends a toggle with a numeric id, a click cooldown and extra events. Clicks that arrive within
 * the cooldown of the last accepted click are dropped before the base toggle sees them. On every
 * value change, listeners get the new on state, its inverse, and the id. The id defaults to the
 * sibling index set in Awake unless Init overrides it.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class TogglePlus:Toggle
{
    /// <summary>
    /// 当前Toggle的ID :
    /// 默认值为 兄弟节点排序的下标
    /// 调用 Init 时
    /// 值为 用户传入的值 允许重复值
    /// </summary>
    public int toggleId;

    private long LastClickTime = 0;

    /// <summary>
    /// 在防止连续点击时的冷却时间
    /// </summary>
    public static int DisabledCD = 618;

    /// <summary>
    /// Callback when Toggle Selected
    /// </summary>
    public TogglePlusSelectedEvent onTogglePlusSelectedEvent = new TogglePlusSelectedEvent();

    /// <summary>
    /// Callback when Toggle Selected
    /// </summary>
    [System.Serializable]
    public class TogglePlusSelectedEvent : UnityEvent<int> { }


    public GameObjectShowEvent showEvent = new GameObjectShowEvent();
    public GameObjectHideEvent hideEvent = new GameObjectHideEvent();
    [System.Serializable]
    public class GameObjectShowEvent : UnityEvent<bool> { }
    [System.Serializable]
    public class GameObjectHideEvent : UnityEvent<bool> { }

    /// <summary>
    /// 冷却时间内控件不可被点击
    /// </summary>
    /// <param name="eventData"></param>
    public override void OnPointerClick(PointerEventData eventData)
    {
        if (DateTimeExtension.Now.HighAccuracyTimestamp() - LastClickTime > DisabledCD)
        {
            // Only accepted clicks refresh the timestamp, so rejected clicks do not extend the
            // cooldown.
            LastClickTime = DateTimeExtension.Now.HighAccuracyTimestamp();
            base.OnPointerClick(eventData);
        }
    }

    protected override void Awake()
    {
        base.Awake();
        // If Init is called after Awake, it replaces this sibling-index default.
        toggleId = transform.GetSiblingIndex();
        onValueChanged.AddListener(OnToggleChanged);
    }

    public void Init(int id)
    {
        toggleId = id;
    }

    public void OnToggleChanged(bool isActive)
    {
        // These events read isOn, not the isActive argument.
        showEvent.Invoke(isOn);
        hideEvent.Invoke(!isOn);
        // 将当前Toggle ID 传出去 
        onTogglePlusSelectedEvent.Invoke(toggleId);
    }

    private void SetGameObjectsActive(GameObject[] objs, bool active)
    {
        for (int i = 0, count = objs.Length; i < count; i++)
        {
            objs[i].SetActive(active);
        }
    }
}
