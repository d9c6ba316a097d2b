/*
 * Shows armor as a four-digit label and a bar scaled so that a full value fills maxProgress of the
 * image; it redraws only when the current value changes.
 */
using UnityEngine;
using UnityEngine.UI;

namespace EvmeTra.UI.Game.Common
{
	public class ArmorController : MonoBehaviour
	{
		[SerializeField]
		private Text _lblCount;

		[SerializeField]
		private Image _progress;

        [SerializeField]
        private float maxProgress = 0.624f;

        [SerializeField]
        private Color normalColor = Color.white;

        [SerializeField]
        private Color zeroColor = Color.white;

        /// <summary>
        /// Starts at -1 so the first call redraws; a change in max alone does not trigger a redraw.
        /// </summary>
        float CurrentValue = -1;

        public void SetArmor(float current, float max)
        {
            if (CurrentValue != current)
            {
                CurrentValue = current;
                _lblCount.color = current == 0 ? zeroColor : normalColor;
                max = Mathf.Max(max, 1f);
                _lblCount.text = Mathf.RoundToInt(current).ToString("D4");
                // Example: current 50 and max 200 give (1 - 150/200) * 0.624 = 0.156 with the
                // default maxProgress.
                _progress.fillAmount = (1.0f - ((max - current) / max)) * maxProgress;
            }

		}
	}
}
