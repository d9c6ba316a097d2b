/*
 * Shared base for the weapon info panels. UpdateView sets the preview sprite and the current and
 * maximum progress texts, skipping any unassigned field and capping the shown current value at the
 * maximum, so 7 of 5 displays as 5 and 5.
 */
using UnityEngine;
using UnityEngine.UI;

namespace EvmeTra.UI.Menu.Equipment.Weapon
{
    public class WeaponGeneralInfoPanel : MonoBehaviour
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

            if (curProgress > maxProgress)
            {
                curProgress = maxProgress;
            }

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
