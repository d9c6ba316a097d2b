// Stand-in for UnityEngine.Canvas, CanvasGroup and RectTransformUtility: state holders for the UI
// root and for a group's alpha; nothing is rendered. A screen point comes from the camera.
namespace UnityEngine
{
    public class Canvas : Behaviour
    {
        public int sortingOrder { get; set; }
        public bool overrideSorting { get; set; }
        public Camera worldCamera { get; set; }
        public float scaleFactor { get; set; } = 1f;
        public float planeDistance { get; set; } = 100f;
    }

    public class CanvasGroup : Behaviour
    {
        private float _alpha = 1f;

        public float alpha { get { return _alpha; } set { _alpha = Mathf.Clamp01(value); } }
    }

    public static class RectTransformUtility
    {
        /// <summary>Where the camera shows the point; without a camera (an overlay canvas) the
        /// world point is the screen point. The camera is reached late-bound, as its projection
        /// is the engine part's (Camera.WorldToScreenPoint).</summary>
        public static Vector2 WorldToScreenPoint(Camera cam, Vector3 worldPoint)
        {
            if (cam == null) return new Vector2(worldPoint.x, worldPoint.y);
            Vector3 screen = cam.WorldToScreenPoint(worldPoint);
            return new Vector2(screen.x, screen.y);
        }
    }
}
