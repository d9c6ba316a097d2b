// Stand-in for UnityEngine.UI.ScrollRect: a scroll view that keeps its content, its scroll
// position (normalized, 0 to 1) and its velocity. Setting a position moves the content by that
// part of the size it has beyond the view, as a drag would, and raises onValueChanged.
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class ScrollRect : UIBehaviour
    {
        private RectTransform _content;
        private float _horizontal;
        private float _vertical = 1f;

        public bool horizontal = true;
        public bool vertical = true;

        public Vector2 velocity { get; set; }

        [Serializable]
        public class ScrollRectEvent : UnityEvent<Vector2> { }

        public ScrollRectEvent onValueChanged { get; set; } = new ScrollRectEvent();

        /// <summary>The scrolled child; a scene links it, so one is made when none was.</summary>
        public RectTransform content
        {
            get
            {
                if (_content == null)
                {
                    var go = new GameObject("Content");
                    go.transform.SetParent(transform, false);
                    _content = (RectTransform)go.transform;
                }
                return _content;
            }
            set { _content = value; }
        }

        public float horizontalNormalizedPosition
        {
            get { return _horizontal; }
            set
            {
                _horizontal = Mathf.Clamp01(value);
                var pos = content.anchoredPosition;
                pos.x = -Hidden(0) * _horizontal;
                content.anchoredPosition = pos;
                onValueChanged.Invoke(new Vector2(_horizontal, _vertical));
            }
        }

        public float verticalNormalizedPosition
        {
            get { return _vertical; }
            set
            {
                _vertical = Mathf.Clamp01(value);
                var pos = content.anchoredPosition;
                pos.y = Hidden(1) * (1f - _vertical);
                content.anchoredPosition = pos;
                onValueChanged.Invoke(new Vector2(_horizontal, _vertical));
            }
        }

        private float Hidden(int axis)
        {
            var view = ((RectTransform)transform).rect.size;
            return Mathf.Max(0f, content.rect.size[axis] - view[axis]);
        }
    }
}
