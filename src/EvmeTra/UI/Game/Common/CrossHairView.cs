/*
 * Each frame, draws the crosshair from values pushed in through write-only properties. The rhombus
 * colour blends toward redColor by Redness and is scaled by Alpha, its size is Spread by Spread,
 * and a second image's alpha follows LooAlpha. When rhombusActive is assigned, a positive redness
 * shows it in place of the plain rhombus.
 */
using CytaVan.Common.UI;
using EvmeTra;
using EvmeTra.Game;
using UnityEngine;
using UnityEngine.UI;

namespace EvmeTra.UI.Game.Common
{
    public class CrossHairView : UIView
    {
        [SerializeField]
        private Image rhombusActive;
        [SerializeField]
        private Image rhombus;
        [SerializeField]
        private Image _loo;

        float spread;
        [SerializeField]
        private Color redColor = new Color(1.0f, 0.0f, 0.23f);
        Color originalColor = Color.white;
        Color originalLooColor = Color.white;
        /// <summary>
        /// alpha and looAlpha start at 0, so the images are fully transparent until callers set
        /// them.
        /// </summary>
        float redness, alpha, looAlpha;

        public float Spread { set => spread = value; }
        public float Redness { set => redness = value; }
        public float Alpha { set => alpha = value; }
        public float LooAlpha { set => looAlpha = value; }

        protected override void OnStart()
        {
            base.OnStart();
            // Base colours are read from the images here; before OnStart they are white.
            originalColor = rhombus.color;
            originalLooColor = _loo.color;
        }

        void Update()
        {
            // Color.Lerp clamps redness to 0..1; redness 0.5 gives the midpoint between the
            // original colour and redColor.
            Color forSet = Color.Lerp(originalColor, redColor, redness);
            forSet.a *= alpha;
            if (rhombusActive != null)
            {
                if (redness > 0 && !rhombusActive.gameObject.activeSelf)
                {
                    rhombusActive.gameObject.SetActive(true);
                    rhombus.gameObject.SetActive(false);
                }
                else if (redness == 0 && !rhombus.gameObject.activeSelf)
                {
                    rhombusActive.gameObject.SetActive(false);
                    rhombus.gameObject.SetActive(true);
                }

                if (rhombusActive.gameObject.activeSelf)
                {
                    rhombusActive.color = forSet;
                    rhombusActive.rectTransform.sizeDelta = new Vector2(spread, spread);
                }
            }
            if (rhombus.gameObject.activeSelf)
            {
                rhombus.color = forSet;
                rhombus.rectTransform.sizeDelta = new Vector2(spread, spread);
            }

            forSet = originalLooColor;
            forSet.a *= looAlpha;
            _loo.color = forSet;
        }
    }
}
