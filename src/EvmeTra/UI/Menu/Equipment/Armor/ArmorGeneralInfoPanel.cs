/*
 * Base for the armor info panels: fills an optional preview image and optional current and maximum
 * progress texts, skipping any that are not assigned in the inspector.
 */
using UnityEngine;
using UnityEngine.UI;

namespace EvmeTra.UI.Menu.Equipment.Armor
{
    public class ArmorGeneralInfoPanel : MonoBehaviour
    {
        [SerializeField]
        private Image previewIcon;
        [SerializeField]
        private Text currentProgressText;
        [SerializeField]
        private Text maxProgressText;

        public void UpdateView(Sprite preview, int curProgress, int maxProgress)
        {
            if (previewIcon != null)
            {
                previewIcon.sprite = preview;
            }
            // Clamps only the displayed progress to the maximum; for example, 7 of 5 displays as 5
            // of 5.
            if (curProgress > maxProgress) curProgress = maxProgress;
            if (currentProgressText != null)
            {                
                currentProgressText.text = curProgress.ToString();
            }
            if (maxProgressText != null)
            {                
                maxProgressText.text = maxProgress.ToString();
            }
        }
    }
}
