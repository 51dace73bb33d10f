// Stand-in for the Unity engine's UI: events, Text, Image, Button, Slider, Toggle, Scrollbar, EventTrigger.
// Nothing is drawn; each control keeps its state and fires its events as Unity's do.
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);

    public abstract class UnityEventBase { }

    public class UnityEvent : UnityEventBase
    {
        readonly List<UnityAction> listeners = new List<UnityAction>();
        public void AddListener(UnityAction call) { listeners.Add(call); }
        public void RemoveAllListeners() { listeners.Clear(); }
        public void Invoke() { foreach (var l in listeners.ToArray()) l(); }
    }

    public class UnityEvent<T0> : UnityEventBase
    {
        readonly List<UnityAction<T0>> listeners = new List<UnityAction<T0>>();
        public void AddListener(UnityAction<T0> call) { listeners.Add(call); }
        public void RemoveAllListeners() { listeners.Clear(); }
        public void Invoke(T0 arg0) { foreach (var l in listeners.ToArray()) l(arg0); }
    }
}

namespace UnityEngine.UI
{
    public class Graphic : Behaviour
    {
        public Color color = Color.white;
    }

    public class Text : Graphic
    {
        public string text = "";
    }

    public class Image : Graphic
    {
    }

    public class Selectable : Behaviour
    {
        public bool interactable = true;
        /// <summary>
        /// Canvas groups are not consulted here. In Unity a parent CanvasGroup with interactable
        /// off also makes this false.
        /// </summary>
        public bool IsInteractable() { return interactable && enabled; }
    }

    public class Button : Selectable
    {
        public class ButtonClickedEvent : UnityEvent { }
        public ButtonClickedEvent onClick = new ButtonClickedEvent();
    }

    public class Slider : Selectable
    {
        public class SliderEvent : UnityEvent<float> { }
        public SliderEvent onValueChanged = new SliderEvent();
        /// <summary>
        /// These are plain fields here, so changing minValue or maxValue does not re-clamp the
        /// current value, as Unity's property setters do.
        /// </summary>
        public float minValue = 0f;
        public float maxValue = 1f;
        public bool wholeNumbers;
        float current;

        /// <summary>Clamped to the range; onValueChanged fires only when the value changes.</summary>
        public float value
        {
            get { return current; }
            set
            {
                float v = Mathf.Clamp(value, minValue, maxValue);
                if (wholeNumbers) v = Mathf.Round(v);
                if (v == current) return;
                current = v;
                onValueChanged.Invoke(v);
            }
        }
    }

    public class Scrollbar : Selectable
    {
        public class ScrollEvent : UnityEvent<float> { }
        public ScrollEvent onValueChanged = new ScrollEvent();
        public float size = 0.2f;
        float current;

        public float value
        {
            get { return current; }
            set
            {
                float v = Mathf.Clamp01(value);
                if (v == current) return;
                current = v;
                onValueChanged.Invoke(v);
            }
        }
    }

    public class ToggleGroup : Behaviour
    {
        public bool allowSwitchOff;
        internal readonly List<Toggle> toggles = new List<Toggle>();
    }

    public class Toggle : Selectable
    {
        public class ToggleEvent : UnityEvent<bool> { }
        public ToggleEvent onValueChanged = new ToggleEvent();
        ToggleGroup toggleGroup;
        bool on;

        public ToggleGroup group
        {
            get { return toggleGroup; }
            set
            {
                if (toggleGroup != null) toggleGroup.toggles.Remove(this);
                toggleGroup = value;
                if (value != null) value.toggles.Add(this);
            }
        }

        /// <summary>Turning one toggle of a group on turns the others off.</summary>
        public bool isOn
        {
            get { return on; }
            set
            {
                if (on == value) return;
                if (!value && toggleGroup != null && !toggleGroup.allowSwitchOff && toggleGroup.toggles.TrueForAll(t => t == this || !t.on)) return;
                on = value;
                if (value && toggleGroup != null)
                    foreach (var other in toggleGroup.toggles.ToArray()) if (other != this && other.on) { other.on = false; other.onValueChanged.Invoke(false); }
                onValueChanged.Invoke(value);
            }
        }

        internal override void OnCloned() { var g = toggleGroup; toggleGroup = null; group = g; }
    }
}

namespace UnityEngine.EventSystems
{
    public enum EventTriggerType { PointerEnter, PointerExit, PointerDown, PointerUp, PointerClick }

    public class BaseEventData { }
    public class PointerEventData : BaseEventData { }

    public class EventTrigger : MonoBehaviour
    {
        public class TriggerEvent : UnityEvent<BaseEventData> { }
        public class Entry
        {
            public EventTriggerType eventID = EventTriggerType.PointerClick;
            public TriggerEvent callback = new TriggerEvent();
        }
        public List<Entry> triggers = new List<Entry>();

        void Execute(EventTriggerType id, BaseEventData data)
        {
            foreach (var e in triggers.ToArray()) if (e.eventID == id) e.callback.Invoke(data);
        }
        public virtual void OnPointerDown(PointerEventData eventData) { Execute(EventTriggerType.PointerDown, eventData); }
        /// <summary>
        /// Only pointer down and up reach the triggers here, so PointerEnter, PointerExit and
        /// PointerClick entries never fire. Unity's EventTrigger handles those events too.
        /// </summary>
        public virtual void OnPointerUp(PointerEventData eventData) { Execute(EventTriggerType.PointerUp, eventData); }
    }
}
