/*
 * Moves a UI button onto the fire button's anchored position while auto-attack is on, and returns
 * it to its starting position when auto-attack is off.
 */
using UnityEngine;
using UnityEngine.UI;

namespace EvmeTra.PlayerControls
{
    public class MeleeButtonAutoPosition : MonoBehaviour
    {
        [SerializeField] private GameObject fireButton;
        private RectTransform rectTransform;
        private Vector2 originalPosition = Vector3.zero;

        private void Awake()
        {
            Init();
        }

        /// <summary>
        /// The starting position is captured once, by whichever of Awake or UpdatePosition runs
        /// first, and is never refreshed.
        /// </summary>
        private void Init()
        {
            if (rectTransform == null)
            {
                rectTransform = GetComponent<RectTransform>();
                originalPosition = rectTransform.anchoredPosition;
            }
        }

        public void UpdatePosition(bool autoAttack)
        {
            if (rectTransform == null)
            {
                Init();
            }

            if (autoAttack)
            {
                rectTransform.anchoredPosition = fireButton.GetComponent<RectTransform>().anchoredPosition;
            }
            else
            {
                rectTransform.anchoredPosition = originalPosition;
            }
        }
    }
}
