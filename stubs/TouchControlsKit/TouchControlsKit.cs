// Stand-in for TouchControlsKit: a controller can be switched off (isEnable), and the touchpad
// follows one touch, passing its drag (PointerEventData.delta) on as the look input through
// CrossPlatformInputManager._updateTouchPad. The pointer handlers take the BaseEventData that
// an EventTrigger entry hands on.
using UnityEngine;
using UnityEngine.EventSystems;
using UnityStandardAssets.CrossPlatformInput;

namespace TouchControlsKit
{
    public class ControllerBase : MonoBehaviour
    {
        private bool _isEnable = true;

        /// <summary>Off, the controller ignores touches and lets go of the one it follows.</summary>
        public bool isEnable
        {
            get { return _isEnable; }
            set
            {
                _isEnable = value;
                if (!value) Release();
            }
        }

        internal virtual void Release() { }
    }

    public class TCKTouchpad : ControllerBase
    {
        private int _pointer = -1;

        public void OnPointerDown(BaseEventData data)
        {
            var p = data as PointerEventData;
            if (p == null || !Usable || _pointer >= 0) return;
            _pointer = p.pointerId;
        }

        public void OnDrag(BaseEventData data)
        {
            var p = data as PointerEventData;
            if (p == null || !Usable || p.pointerId != _pointer) return;
            CrossPlatformInputManager.UpdateTouchPad(p.delta.x, p.delta.y);
        }

        public void OnPointerUp(BaseEventData data)
        {
            var p = data as PointerEventData;
            if (p != null && p.pointerId == _pointer) Release();
        }

        private bool Usable { get { return isEnable && isActiveAndEnabled; } }

        private void OnDisable() { Release(); }

        internal override void Release() { _pointer = -1; }
    }
}
