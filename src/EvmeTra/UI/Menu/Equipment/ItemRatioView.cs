/*
 * Shows one numeric value of an item in either a locked or an unlocked layout, with indicators
 * showing whether it is more or less than a comparison.
 */
using UnityEngine;
using UnityEngine.UI;

#pragma warning disable 0649

namespace EvmeTra.UI.Menu.Equipment
{
    public class ItemRatioView : MonoBehaviour
    {
        [Header("States")]
        [SerializeField]
        private GameObject lockedState;
        [SerializeField]
        private GameObject unlockedState;

        [Header("Labels")]
        [SerializeField]
        private Text unlockedRatioText;
        [SerializeField]
        private Text lockedRatioText;
        [SerializeField]
        private GameObject moreIndicator;
        [SerializeField]
        private GameObject lessIndicator;
        [SerializeField]
        private GameObject unlockedTitle;
        [SerializeField]
        private GameObject lockedTitle;

        /// <summary>
        /// Toggles the two states, writes current into the label of the visible one, and shows the
        /// more or less indicator by the sign of indication; e.g. -3 shows only the less indicator,
        /// and 0 shows neither. Titles are only switched on here.
        /// </summary>
        public void UpdateView(int current, int indication, bool locked)
        {
            lockedState.SetActive(locked);
            unlockedState.SetActive(!locked);

            if (locked)
            {
                lockedRatioText.text = current.ToString();
                lockedTitle.SetActive(true);
            }
            else
            {
                unlockedRatioText.text = current.ToString();
                unlockedTitle.SetActive(true);
            }

            moreIndicator.SetActive(indication > 0);
            lessIndicator.SetActive(indication < 0);
        }
    }
}
