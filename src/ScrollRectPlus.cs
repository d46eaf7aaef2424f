/*
 * Extends the UI scroll view so that other code can listen for drag begin, drag move and drag end.
 * Each override first runs the base scrolling, then raises its matching serialized event with the
 * same pointer data. The three events are exposed as read-only properties.
 */
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class ScrollRectPlus : ScrollRect
{
    [SerializeField]
    private DragEvent _onDragMove = new DragEvent();

    [SerializeField]
    private DragEvent _onDragBegin = new DragEvent();

    [SerializeField]
    private DragEvent _onDragEnd = new DragEvent();

    [System.Serializable]
    public class DragEvent : UnityEvent<PointerEventData>
    {

    }


    public override void OnBeginDrag(PointerEventData eventData)
    {
        // Base handling runs before each event is raised, so listeners fire after the scroll view
        // has processed the pointer.
        base.OnBeginDrag(eventData);
        _onDragBegin.Invoke(eventData);
    }

    public override void OnDrag(PointerEventData eventData)
    {
        base.OnDrag(eventData);
        _onDragMove.Invoke(eventData);
    }

    public override void OnEndDrag(PointerEventData eventData)
    {
        base.OnEndDrag(eventData);
        _onDragEnd.Invoke(eventData);
    }

    public DragEvent OnDragMove
    {
        get { return _onDragMove; }
    }

    public DragEvent OnDragBegin
    {
        get { return _onDragBegin; }
    }

    public DragEvent OnDragEnd
    {
        get { return _onDragEnd; }
    }
}
