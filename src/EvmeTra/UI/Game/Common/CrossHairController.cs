/*
 * Moves the crosshair by setting its anchored position, snapping it back to the anchor when it
 * strays too far.
 */
using CytaVan.Common.UI;
using UnityEngine;

namespace EvmeTra.UI.Game.Common
{
    public class CrossHairController : UIController<CrossHairView>
    {
        RectTransform crossRoot;

        protected override void OnCreate()
        {
            base.OnCreate();
            crossRoot = GetComponent<RectTransform>();
        }

        public void ResetPosition()
        {
            crossRoot.anchoredPosition = Vector2.zero;
        }

        public bool UpdatePosition(Vector2 position, float maxDistance)
        {
            crossRoot.anchoredPosition = position;
            // Example: (30, 40) with maxDistance 50 has magnitude 50, so it resets and returns
            // false.
            if (crossRoot.anchoredPosition.magnitude >= maxDistance)
            {
                ResetPosition();
                return false;
            }
            return true;
        }
    }
}
