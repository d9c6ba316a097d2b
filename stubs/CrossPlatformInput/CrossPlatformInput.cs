// Stand-in for Unity Standard Assets' CrossPlatformInput: virtual buttons and axes by name that
// the touch controls (ButtonHandler, LeftTouchPad, the TouchControlsKit touchpad) or a test press;
// a button pressed or released is down or up in the next frame, as a key is. The touchpad's drags
// reach _updateTouchPad. No gamepad is connected unless a test says so.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.StandIn;

namespace UnityStandardAssets.CrossPlatformInput
{
    public static class CrossPlatformInputManager
    {
        private sealed class VirtualButton
        {
            public bool Pressed;
            public int DownFrame = -1, UpFrame = -1;
        }

        private static readonly Dictionary<string, VirtualButton> Buttons = new Dictionary<string, VirtualButton>();
        private static readonly Dictionary<string, float> Axes = new Dictionary<string, float>();

        static CrossPlatformInputManager()
        {
            Engine.ResetHook += () =>
            {
                Buttons.Clear();
                Axes.Clear();
                IsGamePadConnected = false;
                _updateTouchPad = null;
            };
        }

        /// <summary>Raised with the horizontal and vertical drag of the touchpad.</summary>
        public static event System.Action<float, float> _updateTouchPad;

        public static bool IsGamePadConnected { get; set; }

        public static bool GetButton(string name) { return Button(name).Pressed; }
        public static bool GetButtonDown(string name) { return Button(name).DownFrame == Time.frameCount; }
        public static bool GetButtonUp(string name) { return Button(name).UpFrame == Time.frameCount; }

        public static float GetAxis(string name)
        {
            float v;
            return Axes.TryGetValue(name, out v) ? v : 0f;
        }

        public static void SetButtonDown(string name)
        {
            var b = Button(name);
            if (b.Pressed) return;
            b.Pressed = true;
            b.DownFrame = Time.frameCount + 1;
        }

        public static void SetButtonUp(string name)
        {
            var b = Button(name);
            if (!b.Pressed) return;
            b.Pressed = false;
            b.UpFrame = Time.frameCount + 1;
        }

        public static void SetAxis(string name, float value) { Axes[name] = value; }

        internal static void UpdateTouchPad(float horizontal, float vertical)
        {
            var handler = _updateTouchPad;
            if (handler != null) handler(horizontal, vertical);
        }

        private static VirtualButton Button(string name)
        {
            VirtualButton b;
            if (!Buttons.TryGetValue(name, out b)) Buttons[name] = b = new VirtualButton();
            return b;
        }
    }

    /// <summary>An on-screen button: pressing and releasing it presses the virtual button Name.</summary>
    public class ButtonHandler : MonoBehaviour
    {
        public string Name;

        public void SetDownState() { CrossPlatformInputManager.SetButtonDown(Name); }
        public void SetUpState() { CrossPlatformInputManager.SetButtonUp(Name); }
    }

    /// <summary>The movement pad: dragging from where it was touched sets the Horizontal and
    /// Vertical axes (a full axis at Range pixels); letting go or disabling it zeroes them.</summary>
    public class LeftTouchPad : MonoBehaviour
    {
        private const float Range = 100f;
        private int _pointer = -1;
        private Vector2 _start;

        public void OnPointerDown(PointerEventData data)
        {
            if (!isActiveAndEnabled || _pointer >= 0) return;
            _pointer = data.pointerId;
            _start = data.position;
        }

        public void OnDrag(PointerEventData data)
        {
            if (!isActiveAndEnabled || data.pointerId != _pointer) return;
            var offset = (data.position - _start) / Range;
            CrossPlatformInputManager.SetAxis("Horizontal", Mathf.Clamp(offset.x, -1f, 1f));
            CrossPlatformInputManager.SetAxis("Vertical", Mathf.Clamp(offset.y, -1f, 1f));
        }

        public void OnPointerUp(PointerEventData data) { if (data.pointerId == _pointer) Release(); }

        private void OnDisable() { if (_pointer >= 0) Release(); }

        private void Release()
        {
            _pointer = -1;
            CrossPlatformInputManager.SetAxis("Horizontal", 0f);
            CrossPlatformInputManager.SetAxis("Vertical", 0f);
        }
    }
}
