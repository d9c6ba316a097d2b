// Stand-in for the UnityEngine.UI controls: Selectable, Button, Toggle, ToggleGroup, InputField,
// Slider and Scrollbar keep their state and raise their events when a user acts on them.
using System;
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class Selectable : UIBehaviour
    {
        public bool interactable { get; set; } = true;
        public Graphic targetGraphic { get; set; }
        public Image image { get { return targetGraphic as Image; } set { targetGraphic = value; } }
        /// <summary>
        /// Does nothing here; Unity makes this the EventSystem's selected object.
        /// </summary>
        public virtual void Select() { }
        public bool IsInteractable() { return interactable && isActiveAndEnabled; }
    }

    public class Button : Selectable
    {
        [Serializable]
        public class ButtonClickedEvent : UnityEvent { }

        private ButtonClickedEvent _onClick = new ButtonClickedEvent();

        public ButtonClickedEvent onClick { get { return _onClick; } set { _onClick = value; } }

        /// <summary>What a user's tap does: nothing when the button is hidden or not interactable.</summary>
        public virtual void OnPointerClick(PointerEventData eventData)
        {
            // The pointer button is ignored here; Unity reacts only to the left button.
            if (!IsInteractable()) return;
            _onClick.Invoke();
        }
    }

    public class Toggle : Selectable
    {
        [Serializable]
        public class ToggleEvent : UnityEvent<bool> { }

        public ToggleEvent onValueChanged = new ToggleEvent();
        private bool _isOn;
        private ToggleGroup _group;

        public Graphic graphic;

        public ToggleGroup group
        {
            get { return _group; }
            set
            {
                if (_group != null) _group.UnregisterToggle(this);
                _group = value;
                if (_group != null) _group.RegisterToggle(this);
            }
        }

        public bool isOn
        {
            get { return _isOn; }
            set { Set(value, true); }
        }

        internal void Set(bool value, bool notify)
        {
            if (_isOn == value) return;
            if (!value && _group != null && !_group.allowSwitchOff && _group.OnlyOne(this)) return;
            _isOn = value;
            if (value && _group != null) _group.NotifyToggleOn(this);
            if (notify) onValueChanged.Invoke(value);
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            // Any pointer button toggles here; Unity toggles only on the left button.
            if (IsInteractable()) isOn = !isOn;
        }
    }

    public class ToggleGroup : UIBehaviour
    {
        private readonly List<Toggle> _toggles = new List<Toggle>();
        public bool allowSwitchOff { get; set; }

        internal void RegisterToggle(Toggle t) { if (!_toggles.Contains(t)) _toggles.Add(t); }
        public void UnregisterToggle(Toggle t) { _toggles.Remove(t); }
        public void RegisterToggle(Toggle t, bool unused) { RegisterToggle(t); }
        internal bool OnlyOne(Toggle t) { return _toggles.TrueForAll(o => o == t || !o.isOn); }

        public void NotifyToggleOn(Toggle toggle)
        {
            foreach (var t in _toggles.ToArray()) if (t != toggle) t.Set(false, true);
        }

        public bool AnyTogglesOn() { return _toggles.Exists(t => t.isOn); }
        public IEnumerable<Toggle> ActiveToggles() { return _toggles.FindAll(t => t.isOn); }
        public void SetAllTogglesOff() { foreach (var t in _toggles.ToArray()) t.Set(false, true); }
    }

    public class InputField : Selectable
    {
        [Serializable]
        public class OnChangeEvent : UnityEvent<string> { }

        [Serializable]
        public class SubmitEvent : UnityEvent<string> { }

        private string _text = string.Empty;
        private OnChangeEvent _onValueChanged = new OnChangeEvent();
        private SubmitEvent _onEndEdit = new SubmitEvent();

        public Text textComponent;
        public Graphic placeholder;
        public int characterLimit { get; set; }
        public bool readOnly { get; set; }
        public bool isFocused { get; private set; }
        public bool wasCanceled { get; private set; }
        public ContentType contentType { get; set; }

        public OnChangeEvent onValueChanged { get { return _onValueChanged; } set { _onValueChanged = value; } }
        public OnChangeEvent onValueChange { get { return _onValueChanged; } }
        public SubmitEvent onEndEdit { get { return _onEndEdit; } set { _onEndEdit = value; } }

        public string text
        {
            get { return _text; }
            set
            {
                var v = value ?? string.Empty;
                if (characterLimit > 0 && v.Length > characterLimit) v = v.Substring(0, characterLimit);
                if (v == _text) return;
                _text = v;
                if (textComponent != null) textComponent.text = v;
                _onValueChanged.Invoke(v);
            }
        }

        /// <summary>What a user's typing does: the text changes, then editing ends; a read-only
        /// field takes nothing.</summary>
        public void Type(string value)
        {
            if (readOnly) return;
            isFocused = true;
            text = value;
            isFocused = false;
            _onEndEdit.Invoke(_text);
        }

        public void ActivateInputField() { isFocused = true; }
        public void DeactivateInputField() { isFocused = false; }

        public enum ContentType { Standard, Autocorrected, IntegerNumber, DecimalNumber, Alphanumeric, Name, EmailAddress, Password, Pin, Custom }
    }

    public class Slider : Selectable
    {
        [Serializable]
        public class SliderEvent : UnityEvent<float> { }

        private float _value;
        private SliderEvent _onValueChanged = new SliderEvent();

        public float minValue { get; set; }
        public float maxValue { get; set; } = 1f;
        public bool wholeNumbers { get; set; }
        public SliderEvent onValueChanged { get { return _onValueChanged; } set { _onValueChanged = value; } }
        public float normalizedValue
        {
            get { return Mathf.Approximately(minValue, maxValue) ? 0f : Mathf.InverseLerp(minValue, maxValue, value); }
            set { this.value = Mathf.Lerp(minValue, maxValue, value); }
        }

        public float value
        {
            get { return _value; }
            set { Set(value, true); }
        }

        public void SetValueWithoutNotify(float input) { Set(input, false); }

        private void Set(float input, bool notify)
        {
            float v = Mathf.Clamp(input, Math.Min(minValue, maxValue), Math.Max(minValue, maxValue));
            if (wholeNumbers) v = Mathf.Round(v);
            if (v == _value) return;
            _value = v;
            if (notify) _onValueChanged.Invoke(v);
        }
    }

    public class Scrollbar : Selectable
    {
        [Serializable]
        public class ScrollEvent : UnityEvent<float> { }

        private float _value;
        private ScrollEvent _onValueChanged = new ScrollEvent();

        public float size { get { return _size; } set { _size = Mathf.Clamp01(value); } }
        private float _size = 0.2f;
        public int numberOfSteps { get; set; }
        public RectTransform handleRect { get; set; }
        public ScrollEvent onValueChanged { get { return _onValueChanged; } set { _onValueChanged = value; } }

        public float value
        {
            get { return _value; }
            set
            {
                var v = Mathf.Clamp01(value);
                // numberOfSteps never snaps the value here, unlike Unity, whose value is rounded
                // to the nearest step.
                if (v == _value) return;
                _value = v;
                _onValueChanged.Invoke(v);
            }
        }
    }
}
