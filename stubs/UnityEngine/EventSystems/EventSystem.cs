// Stand-in for UnityEngine.EventSystems: the pointer events, the handler interfaces that scripts
// implement, the event system objects, and EventTrigger, whose entries' listeners are called when
// a pointer event of their type reaches it. Nothing is raycast: a user's action calls the handler.
using System;
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine.EventSystems
{
    public class BaseEventData
    {
        /// <summary>
        /// The event system passed in is dropped here. Unity's event data keeps it.
        /// </summary>
        public BaseEventData(EventSystem eventSystem) { }
        public bool used { get; private set; }
        public void Use() { used = true; }
    }

    public class PointerEventData : BaseEventData
    {
        public PointerEventData(EventSystem eventSystem) : base(eventSystem) { }
        public Vector2 position { get; set; }
        public Vector2 delta { get; set; }
        public Vector2 pressPosition { get; set; }
        public GameObject pointerPress { get; set; }
        public int pointerId { get; set; }
        public int clickCount { get; set; } = 1;
        public bool dragging { get; set; }
    }

    public interface IPointerClickHandler { void OnPointerClick(PointerEventData eventData); }
    public interface IPointerDownHandler { void OnPointerDown(PointerEventData eventData); }
    public interface IPointerUpHandler { void OnPointerUp(PointerEventData eventData); }
    public interface IBeginDragHandler { void OnBeginDrag(PointerEventData eventData); }
    public interface IDragHandler { void OnDrag(PointerEventData eventData); }
    public interface IEndDragHandler { void OnEndDrag(PointerEventData eventData); }

    public class EventSystem : UIBehaviour
    {
        public static EventSystem current { get; set; }
    }

    public class StandaloneInputModule : UIBehaviour { }

    public enum EventTriggerType { PointerEnter, PointerExit, PointerDown, PointerUp, Drag }

    /// <summary>
    /// Only down, up and drag come in through handler interfaces here, and EventTriggerType has
    /// just five values. Unity's EventTrigger handles enter, exit, click, scroll, select and more
    /// through its interfaces.
    /// </summary>
    public class EventTrigger : MonoBehaviour, IPointerDownHandler, IPointerUpHandler, IDragHandler
    {
        [Serializable]
        public class TriggerEvent : UnityEvent<BaseEventData> { }

        [Serializable]
        public class Entry
        {
            public EventTriggerType eventID = EventTriggerType.PointerDown;
            public TriggerEvent callback = new TriggerEvent();
        }

        private List<Entry> _triggers = new List<Entry>();

        public List<Entry> triggers { get { return _triggers; } set { _triggers = value ?? new List<Entry>(); } }

        public virtual void OnPointerEnter(PointerEventData eventData) { Raise(EventTriggerType.PointerEnter, eventData); }
        public virtual void OnPointerExit(PointerEventData eventData) { Raise(EventTriggerType.PointerExit, eventData); }
        public virtual void OnPointerDown(PointerEventData eventData) { Raise(EventTriggerType.PointerDown, eventData); }
        public virtual void OnPointerUp(PointerEventData eventData) { Raise(EventTriggerType.PointerUp, eventData); }
        public virtual void OnDrag(PointerEventData eventData) { Raise(EventTriggerType.Drag, eventData); }

        private void Raise(EventTriggerType type, BaseEventData eventData)
        {
            foreach (var e in _triggers.ToArray())
                if (e.eventID == type && e.callback != null) e.callback.Invoke(eventData);
        }
    }
}
