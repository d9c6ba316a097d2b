using UnityEngine;

namespace EvmeTra.App
{
    /// <summary>
    /// Keeps a full-screen UI panel within the widest aspect the layout is made for: on a wider
    /// screen the panel is narrowed and centred, otherwise it fills the screen. Registered with
    /// AppController, which calls ResetCanvasScaler again after the resolution changes.
    /// </summary>
    public class SetCanvasBounds : MonoBehaviour
    {
        /// <summary>
        /// Widest width:height the panel may take.
        /// </summary>
        [SerializeField]
        private float maxAspect = 16f / 9f;

        private void Start()
        {
            AppController.Instance.AddSetCanvasBounds(this);
            ResetCanvasScaler();
        }

        public void ResetCanvasScaler()
        {
            var rect = transform as RectTransform;
            if (rect == null || Screen.height <= 0)
            {
                return;
            }
            float aspect = (float)Screen.width / Screen.height;
            // Each side gives up half of the width beyond maxAspect, e.g. 2:1 keeps 8/9 of it.
            float inset = aspect > maxAspect ? (1f - maxAspect / aspect) * 0.5f : 0f;
            rect.anchorMin = new Vector2(inset, 0f);
            rect.anchorMax = new Vector2(1f - inset, 1f);
            rect.offsetMin = Vector2.zero;
            rect.offsetMax = Vector2.zero;
        }
    }
}
